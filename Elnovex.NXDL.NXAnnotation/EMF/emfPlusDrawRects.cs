/*
 * Holds a draw-rectangles record and reads rectangle i from RectData as four 16-bit integers or
 * four floats; the struct does not choose between them, and an index outside 0..Count-1 gives an
 * all-zero rectangle.
 */
namespace Elnovex.NXDL.NXAnnotation.EMF
{
    internal struct emfPlusDrawRects
    {
        public ushort Type;
        public ushort Flags;
        public bool ObjectReserved0;
        public bool ObjectIsCompressed;
        public byte ObjectID;
        public uint RecordSize;
        public uint DataSize;
        public uint Count;
        public byte[] RectData;

        public emfRECTS GetRectS(int index)
        {
            emfRECTS retObj = new emfRECTS() { };
            if (index < 0 || index >= this.Count)
            {
                return retObj;
            }

            // Eight bytes per rectangle: index 2 starts at byte 16, with X, Y, Width and Height at
            // 16, 18, 20 and 22.
            int j = index * sizeof(short) * 4;

            retObj.X = BitConverterWithLimitCheck.ToInt16(this.RectData, j + 0);
            retObj.Y = BitConverterWithLimitCheck.ToInt16(this.RectData, j + sizeof(short));
            retObj.Width = BitConverterWithLimitCheck.ToInt16(this.RectData, j + (sizeof(short) * 2));
            retObj.Height = BitConverterWithLimitCheck.ToInt16(this.RectData, j + (sizeof(short) * 3));

            return retObj;
        }

        public emfRECTF GetRectF(int index)
        {
            emfRECTF retObj = new emfRECTF() { };
            if (index < 0 || index >= this.Count)
            {
                return retObj;
            }

            // Sixteen bytes per rectangle: index 2 starts at byte 32, with fields at 32, 36, 40
            // and 44.
            int j = index * sizeof(float) * 4;

            retObj.X = BitConverterWithLimitCheck.ToSingle(this.RectData, j + 0);
            retObj.Y = BitConverterWithLimitCheck.ToSingle(this.RectData, j + sizeof(float));
            retObj.Width = BitConverterWithLimitCheck.ToSingle(this.RectData, j + (sizeof(float) * 2));
            retObj.Height = BitConverterWithLimitCheck.ToSingle(this.RectData, j + (sizeof(float) * 3));

            return retObj;
        }
    }
}
