/*
 * Holds a draw-lines record and decodes point i from PointData in one of three encodings the
 * caller picks: relative deltas of one or two bytes, 16-bit integer pairs, or float pairs.
 */
namespace Elnovex.NXDL.NXAnnotation.EMF
{
    internal struct emfPlusDrawLines
    {
        public ushort Type;
        public ushort Flags;
        public bool ObjectIsCompressed;
        public bool ObjectIsClosed;
        public bool ObjectIsRelative;
        public uint RecordSize;
        public uint DataSize;
        public uint Count;
        public byte[] PointData;

        /// <summary>
        /// Points are deltas from the previous point, starting at (0,0), and vary in size, so every
        /// point up to index is decoded from the first byte; an index outside 0..Count-1 gives
        /// (0,0).
        /// </summary>
        public tagPOINTS GetPointR(int index)
        {
            tagPOINTS retObj = new tagPOINTS() { };
            if (index < 0 || index >= this.Count)
            {
                return retObj;
            }

            int j = 0;
            for (int i = 0; i < this.Count; i++)
            {
                // low bit 0, take 7 bit
                if ((this.PointData[j] & 0x80) == 0)
                {
                    // Bit 7 clear: one byte holding a 7-bit signed value; XOR 0x40 then minus 0x40
                    // sign-extends it, so 0x7F gives -1 and 0x05 gives 5.
                    retObj.X = (short)(retObj.X + (((this.PointData[j] & 0x7f) ^ 0x40) - 0x40));
                    j += 1;
                }
                else
                {
                    // Bit 7 set: two bytes holding a 15-bit signed value, sign-extended the same
                    // way, so 0xFF 0xFF gives -1 and 0x80 0x10 gives 16.
                    retObj.X = (short)(retObj.X + ((((this.PointData[j] & 0x7f) * 256 + this.PointData[j + 1]) ^ 0x4000) - 0x4000));
                    j += 2;
                }

                // low bit 0, take 7 bit
                if ((this.PointData[j] & 0x80) == 0)
                {
                    retObj.Y = (short)(retObj.Y + (((this.PointData[j] & 0x7f) ^ 0x40) - 0x40));
                    j += 1;
                }
                else
                {
                    retObj.Y = (short)(retObj.Y + ((((this.PointData[j] & 0x7f) * 256 + this.PointData[j + 1]) ^ 0x4000) - 0x4000));
                    j += 2;
                }

                if (i == index) { return retObj; }
            }

            return retObj;
        }

        public tagPOINTS GetPointS(int index)
        {
            tagPOINTS retObj = new tagPOINTS() { };
            if (index < 0 || index >= this.Count)
            {
                return retObj;
            }

            // Four bytes per point, so index 3 starts at byte 12.
            int j = index * sizeof(short) * 2;

            retObj.X = BitConverterWithLimitCheck.ToInt16(this.PointData, j + 0);
            retObj.Y = BitConverterWithLimitCheck.ToInt16(this.PointData, j + sizeof(short));

            return retObj;
        }

        public emfPOINTF GetPointF(int index)
        {
            emfPOINTF retObj = new emfPOINTF() { };
            if (index < 0 || index >= this.Count)
            {
                return retObj;
            }

            int j = index * sizeof(float) * 2;

            retObj.X = BitConverterWithLimitCheck.ToSingle(this.PointData, j + 0);
            retObj.Y = BitConverterWithLimitCheck.ToSingle(this.PointData, j + sizeof(float));

            return retObj;
        }
    }
}
