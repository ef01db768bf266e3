/*
 * Holds a pen record's version, type and raw data, reading flags, unit and width from the first
 * twelve data bytes as two 32-bit unsigned integers and one float.
 */
namespace Elnovex.NXDL.NXAnnotation.EMF
{
    internal struct emfPlusPenObject
    {
        public uint Version;
        public uint Type;
        public byte[] PenAndBrushData;

        public uint PenDataFlags
        {
            get { return BitConverterWithLimitCheck.ToUInt32(this.PenAndBrushData, 0); }
        }

        public uint PenUnit
        {
            get { return BitConverterWithLimitCheck.ToUInt32(this.PenAndBrushData, 4); }
        }

        public float PenWidth
        {
            get { return BitConverterWithLimitCheck.ToSingle(this.PenAndBrushData, 8); }
        }
    }
}
