/*
 * Holds the fields of a draw-string record: brush id or color, format id, string length, layout
 * rectangle and character data; two static offsets locate the brush and format fields inside the
 * raw record.
 */
namespace Elnovex.NXDL.NXAnnotation.EMF
{
    internal struct emfPlusDrawString
    {
        public ushort Type;
        public ushort Flags;
        public bool ObjectIsRgb;
        public byte ObjectID;
        public uint RecordSize;
        public uint DataSize;
        public uint BrushIDOrColor;
        public byte FormatID;
        public uint Length;
        public emfRECTF LayoutRect;
        public char[] StringData;
        public char[] AlignmentPadding;

        // location of brushIDOrColor in Gdip_Record.DrawString
        public static int Index_BrushIDOrColor = 16;
        // location of formatID in Gdip_Record.DrawString
        public static int Index_FormatID = 20;
    }
}
