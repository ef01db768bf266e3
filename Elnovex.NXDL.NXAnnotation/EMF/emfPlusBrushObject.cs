/*
 * Holds a brush record's version, type and raw bytes, and reads a solid brush's color from the
 * start of those bytes.
 */
namespace Elnovex.NXDL.NXAnnotation.EMF
{
    internal struct emfPlusBrushObject
    {
        public uint Version;
        public uint Type;
        public byte[] BrushData;

        public tagCOLOR SolidBrushColor
        {
            get
            {
                return BitConverterWithLimitCheck.MsbByteArrayToCOLOR(this.BrushData, 0);
            }
        }
    }
}
