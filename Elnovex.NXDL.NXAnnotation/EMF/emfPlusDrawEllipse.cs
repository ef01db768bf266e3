/*
 * Holds a draw-ellipse record's header fields and the raw bytes of one bounding rectangle, which
 * can be read as four 16-bit integers or four floats; the struct does not choose between them.
 */
namespace Elnovex.NXDL.NXAnnotation.EMF
{
    internal struct emfPlusDrawEllipse
    {
        public ushort Type;
        public ushort Flags;
        public bool ObjectReserved0;
        public bool ObjectIsCompressed;
        public byte ObjectID;
        public uint RecordSize;
        public uint DataSize;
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
