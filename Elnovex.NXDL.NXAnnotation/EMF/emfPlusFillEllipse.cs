/*
 * Holds a fill-ellipse record's flags, its brush id or color, and the raw bytes of one bounding
 * rectangle, which can be read as four 16-bit integers or four floats.
 */
namespace Elnovex.NXDL.NXAnnotation.EMF
{
    internal struct emfPlusFillEllipse
    {
        public ushort Type;
        public ushort Flags;
        public bool ObjectIsRgb;
        public bool ObjectIsCompressed;
        public bool Reserved3;
        public bool Reserved4;
        public byte Reserved5;
        public uint RecordSize;
        public uint DataSize;
        public uint BrushIDOrColor;
        public byte[] RectData;

        /// <summary>
        /// X, Y, Width and Height are 16-bit values at byte offsets 0, 2, 4 and 6.
        /// </summary>
        public emfRECTS GetRectS()
        {
            return new emfRECTS()
            {
                X = BitConverterWithLimitCheck.ToInt16(RectData, 0),
                Y = BitConverterWithLimitCheck.ToInt16(RectData, 2),
                Width = BitConverterWithLimitCheck.ToInt16(RectData, 4),
                Height = BitConverterWithLimitCheck.ToInt16(RectData, 6)
            };
        }

        /// <summary>
        /// Same fields as 32-bit floats at byte offsets 0, 4, 8 and 12.
        /// </summary>
        public emfRECTF GetRectF()
        {
            return new emfRECTF()
            {
                X = BitConverterWithLimitCheck.ToSingle(RectData, 0),
                Y = BitConverterWithLimitCheck.ToSingle(RectData, 4),
                Width = BitConverterWithLimitCheck.ToSingle(RectData, 8),
                Height = BitConverterWithLimitCheck.ToSingle(RectData, 12)
            };
        }
    }
}
