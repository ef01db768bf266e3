/*
 * Holds a fill-polygon record's brush id or color, point count and raw point bytes, and decodes
 * point i as relative deltas, 16-bit integer pairs or float pairs, as the caller picks.
 */
namespace Elnovex.NXDL.NXAnnotation.EMF
{
    internal struct emfPlusFillPolygon
    {
        public ushort Type;
        public ushort Flags;
        public bool ObjectIsRgb;
        public bool ObjectIsCompressed;
        public bool ObjectIsRelative;
        public uint RecordSize;
        public uint DataSize;
        public uint BrushIDOrColor;
        public uint Count;
        public byte[] PointData;

        /// <summary>
        /// Points are deltas summed from (0,0) into the int totals x and y, each taking one or two
        /// bytes, so decoding always starts at the first point; an index outside 0..Count-1 gives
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
            int x = 0, y = 0, d;
            for (int i = 0; i < this.Count; i++)
            {
                // low bit 0, take 7 bit
                if ((this.PointData[j] & 0x80) == 0)
                {
                    // Bit 7 clear: one byte with a 7-bit signed value; subtracting 0x80 when bit 6
                    // is set turns 0x7F into -1.
                    d = this.PointData[j] & 0x7f;
                    if ((d & 0x40) != 0) { d -= 0x80; }
                    j += 1;
                }
                else
                {
                    // Bit 7 set: a 15-bit signed value over two bytes; if bit 14 is set, 0x8000 is
                    // subtracted, so 0xC0 0x00 gives 0x4000 - 0x8000 = -16384.
                    d = (this.PointData[j] & 0x7f) * 256 + this.PointData[j + 1];
                    if ((d & 0x4000) != 0) { d -= 0x8000; }
                    j += 2;
                }
                x += d;
                // The int total is truncated to short, so sums past the 16-bit range wrap.
                retObj.X = (short)x;

                // low bit 0, take 7 bit
                if ((this.PointData[j] & 0x80) == 0)
                {
                    d = this.PointData[j] & 0x7f;
                    if ((d & 0x40) != 0) { d -= 0x80; }
                    j += 1;
                }
                else
                {
                    d = (this.PointData[j] & 0x7f) * 256 + this.PointData[j + 1];
                    if ((d & 0x4000) != 0) { d -= 0x8000; }
                    j += 2;
                }
                y += d;
                retObj.Y = (short)y;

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

            // Four bytes per point; index 2 starts at byte 8.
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

            // Eight bytes per point; index 2 starts at byte 16.
            int j = index * sizeof(float) * 2;

            retObj.X = BitConverterWithLimitCheck.ToSingle(this.PointData, j + 0);
            retObj.Y = BitConverterWithLimitCheck.ToSingle(this.PointData, j + sizeof(float));

            return retObj;
        }
    }
}
