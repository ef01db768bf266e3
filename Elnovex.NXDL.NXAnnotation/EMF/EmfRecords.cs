/*
 * Plain value types that hold EMF and EMF+ records once they are read. EmfRecord carries one raw
 * record with its payload bytes. The tag*, emr* and emfPlus* structs give the fields of particular
 * records, nesting the small point, rectangle, colour and font structs inside the larger ones. The
 * enumerations name the numeric codes those fields hold, such as pen style bits, stock object
 * handles and map modes. Apart from the header offsets and the version split, the types hold data
 * only.
 */
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

// EMF and EMF+ records and enumerations as the parsers read them: the field layouts of the
// public EMF (MS-EMF) and EMF+ (MS-EMFPLUS) specifications, holding only what is read.
namespace Elnovex.NXDL.NXAnnotation.EMF
{
    /// <summary>One record of the file: its type, total length, data after the 8-byte header, file position.</summary>
    internal struct EmfRecord
    {
        /// <summary>
        /// EmfPlusRecordType lists both the plain EMF record types and the EMF+ ones, so one field
        /// can name either kind of record.
        /// </summary>
        public EmfPlusRecordType recordType;
        /// <summary>
        /// Counts the 8 header bytes as well, so a record of length 20 carries 12 bytes in data.
        /// </summary>
        public int length;
        public byte[] data;
        public long filePos;
    }

    /// <summary>
    /// 16-bit points, as the *16 records store them; tagPOINTL below is the 32-bit form used by the
    /// other polyline records.
    /// </summary>
    internal struct tagPOINTS { public short X; public short Y; }
    internal struct tagPOINTL { public int X; public int Y; }
    internal struct tagSIZEL { public int Width; public int Height; }
    internal struct tagRECTL { public int Left; public int Top; public int Right; public int Bottom; }
    /// <summary>
    /// Float forms used by EMF+ records, such as the clip rectangle of emfPlusSetClipRect.
    /// </summary>
    internal struct emfPOINTF { public float X; public float Y; }
    internal struct emfRECTS { public short X; public short Y; public short Width; public short Height; }
    internal struct emfRECTF { public float X; public float Y; public float Width; public float Height; }
    /// <summary>
    /// A GDI world transform: a point (x, y) maps to (x*M11 + y*M21 + Dx, x*M12 + y*M22 + Dy).
    /// </summary>
    internal struct tagXFORM { public float M11; public float M12; public float M21; public float M22; public float Dx; public float Dy; }
    /// <summary>
    /// tagCOLOR puts red first while tagLOGPALENTRY puts it last, each following its own stored
    /// byte order, so the two are not interchangeable.
    /// </summary>
    internal struct tagCOLOR { public byte Red; public byte Green; public byte Blue; public byte Reserved; }
    internal struct tagLOGPALENTRY { public byte Reserved; public byte Blue; public byte Green; public byte Red; }

    /// <summary>
    /// Style takes a BrushStyle value; Hatch means a HatchStyle2 only when Style is BS_HATCHED.
    /// </summary>
    internal struct tagLOGBRUSH
    {
        public uint Style;
        public tagCOLOR ColorRef;
        public uint Hatch;
    }

    internal struct tagLOGPENEX
    {
        public uint Style;
        public uint Width;
        public uint BrushStyle;
        public tagCOLOR ColorRef;
        public uint Hatch;
        /// <summary>
        /// StyleEntriesN is the count stored in the record; StyleEntries holds the dash and gap
        /// lengths, which GDI uses only with PS_USERSTYLE.
        /// </summary>
        public uint StyleEntriesN;
        public uint[] StyleEntries;
    }

    internal struct tagLOGFONT
    {
        public int Height;
        public int Width;
        public int Escapement;
        public int Orientation;
        public int Weight;
        public byte Italic;
        public byte Underline;
        public byte StrikeOut;
        public byte CharSet;
        public byte OutPrecision;
        public byte ClipPrecision;
        public byte Quality;
        public byte PitchAndFamily;
        /// <summary>
        /// In the stored record the face name takes 32 UTF-16 characters, padded with zeros after
        /// the name.
        /// </summary>
        public char[] Facename;
    }

    /// <summary>LogFontEx: the font and its 64-character full name.</summary>
    internal struct tagLOGFONTW
    {
        public tagLOGFONT LogFont;
        public char[] Fullname;
    }

    /// <summary>BITMAPINFOHEADER, 40 bytes as stored.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct tagBITMAPINFOHEADER
    {
        /// <summary>
        /// Sequential layout with Pack = 1 keeps the eleven fields at their stored offsets with no
        /// padding: 4+4+4+2+2+4+4+4+4+4+4 = 40 bytes, the size that Size holds.
        /// </summary>
        public uint Size;
        public int Width;
        /// <summary>
        /// A positive Height stores rows bottom-up, a negative one top-down.
        /// </summary>
        public int Height;
        public ushort Planes;
        public ushort BitCount;
        public uint Compression;
        public uint SizeImage;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public uint ClrUsed;
        public uint ClrImportant;
    }

    internal struct emrEMFHEADER
    {
        /// <summary>
        /// Byte offsets from the start of Bounds, the data after the record header. Bounds and
        /// Frame take 16 bytes each, then Signature, Version and Bytes take 4 each, so Records sits
        /// at 44 = 0x2C. Records plus the two ushorts add 8 more, putting DescriptionN at 0x34 and
        /// DescriptionOff at 0x38.
        /// </summary>
        public static int Index_Records = 0x2C;
        public static int Index_DescriptionN = 0x34;
        public static int Index_DescriptionOff = 0x38;

        public tagRECTL Bounds;
        public tagRECTL Frame;
        public uint Signature;
        public uint Version;
        public uint Bytes;
        public uint Records;
        public ushort Handles;
        public ushort Reserved;
        public uint DescriptionN;
        public uint DescriptionOff;
        public uint PalEntriesN;
        public tagSIZEL Device;
        public tagSIZEL Millimeters;
        public uint PixelFormatCB;
        public uint PixelFormatOff;
        public uint OpenGL;
        public tagSIZEL Micrometers;

        /// <summary>
        /// Version keeps the major number in the high 16 bits: 0x00010000 gives major 1 and minor
        /// 0.
        /// </summary>
        public uint VersionMajor { get { return Version >> 16; } }
        public uint VersionMinor { get { return Version & 0xFFFF; } }
    }

    internal struct emrEXTCREATEPEN
    {
        /// <summary>
        /// The index in the object table that later records use to select this pen.
        /// </summary>
        public uint IhPen;
        public uint DibHeaderOff;
        public uint DibHeaderSize;
        public uint DibBitsOff;
        public uint DibBitsSize;
        public tagLOGPENEX LogPen;
    }

    internal struct emrCREATEBRUSHINDIRECT
    {
        public uint IhBrush;
        public tagLOGBRUSH LogBrush;
    }

    internal struct emrEXTCREATEFONTINDIRECTW
    {
        public uint IhFont;
        public uint ElwSize;
        public tagLOGFONT LogFontRef;
    }

    /// <summary>
    /// StringOff and DxOff count bytes from the start of the record, and CharsN counts characters,
    /// not bytes.
    /// </summary>
    internal struct emrTEXT
    {
        public tagPOINTL Reference;
        public uint CharsN;
        public uint StringOff;
        public uint Options;
        public tagRECTL ClipBounds;
        public uint DxOff;
        public char[] UnusedChars;
        public char[] Chars;
    }

    internal struct emrEXTTEXTOUTW
    {
        public tagRECTL Bounds;
        public uint GraphicsMode;
        /// <summary>
        /// ExScale and EyScale apply only when GraphicsMode is GM_COMPATIBLE.
        /// </summary>
        public float ExScale;
        public float EyScale;
        public emrTEXT Text;
    }

    internal struct emrEOF
    {
        public uint PalEntriesN;
        public uint PalEntriesOff;
        public tagLOGPALENTRY[] PaletteBuffer;
        /// <summary>
        /// SizeLast repeats the record's size, so a reader can find the start of this last record
        /// from the end of the file.
        /// </summary>
        public uint SizeLast;
    }

    internal struct emrPOLYLINE
    {
        public tagRECTL Bounds;
        public uint Count;
        public tagPOINTL[] Points;
    }

    internal struct emrPOLYLINE16
    {
        public tagRECTL Bounds;
        public uint Count;
        public tagPOINTS[] Points;
    }

    /// <summary>
    /// aPolyCounts has nPolys entries that add up to cptl. Counts {3, 2} give cptl 5, with
    /// aptl[0..2] as the first polyline and aptl[3..4] as the second.
    /// </summary>
    internal struct emrPOLYPOLYLINE
    {
        public tagRECTL Bounds;
        public uint nPolys;
        public uint cptl;
        public uint[] aPolyCounts;
        public tagPOINTL[] aptl;
    }

    internal struct emrPOLYPOLYLINE16
    {
        public tagRECTL Bounds;
        public uint nPolys;
        public uint cpts;
        public uint[] aPolyCounts;
        public tagPOINTS[] apts;
    }

    internal struct emrBITBLT
    {
        public tagRECTL Bounds;
        public int xDest;
        public int yDest;
        public int cxDest;
        public int cyDest;
        public uint bitBltRasterOperation;
        public int xSrc;
        public int ySrc;
        public tagXFORM transform;
        public tagCOLOR bkColorSrc;
        public uint usageSrc;
        /// <summary>
        /// The source bitmap header and bits sit at offBmiSrc and offBitsSrc within this record,
        /// cbBmiSrc and cbBitsSrc bytes long.
        /// </summary>
        public uint offBmiSrc;
        public uint cbBmiSrc;
        public uint offBitsSrc;
        public uint cbBitsSrc;
    }

    internal struct emfPlusObject
    {
        public ushort Type;
        /// <summary>
        /// Flags packs the next three fields: bit 15 is Continued, bits 8 to 14 are ObjectType and
        /// the low byte is ObjectID, so 0x8203 means continued, type 2, ID 3.
        /// </summary>
        public ushort Flags;
        public bool Continued;
        public byte ObjectType;
        public byte ObjectID;
        public uint RecordSize;
        /// <summary>
        /// Stored only in continued records, where one object spans several records.
        /// </summary>
        public uint TotalObjectSize;
        public uint DataSize;
        public byte[] ObjectData;
    }

    internal struct emfPlusEndOfFile
    {
        public ushort Type;
        public ushort Flags;
        /// <summary>
        /// RecordSize counts the 12-byte EMF+ header and DataSize only what follows; for a
        /// translate record that is 20 and 8, the two floats.
        /// </summary>
        public uint RecordSize;
        public uint DataSize;
    }

    internal struct emfPlusTranslateWorldTransform
    {
        public ushort Type;
        public ushort Flags;
        public uint RecordSize;
        public uint DataSize;
        public float Dx;
        public float Dy;
    }

    internal struct emfPlusScaleWorldTransform
    {
        public ushort Type;
        public ushort Flags;
        public uint RecordSize;
        public uint DataSize;
        public float Sx;
        public float Sy;
    }

    internal struct emfPlusSetClipRect
    {
        public ushort Type;
        public ushort Flags;
        public uint RecordSize;
        public uint DataSize;
        public emfRECTF ClipRect;
    }

    internal enum MapMode
    {
        /// <summary>
        /// Size of one logical unit: MM_TEXT one device pixel, LOMETRIC 0.1 mm, HIMETRIC 0.01 mm,
        /// LOENGLISH 0.01 in, HIENGLISH 0.001 in, TWIPS 1/1440 in. ISOTROPIC and ANISOTROPIC take
        /// their scale from the window and viewport extents, and ISOTROPIC keeps both axes equal.
        /// </summary>
        MM_TEXT = 1, MM_LOMETRIC = 2, MM_HIMETRIC = 3, MM_LOENGLISH = 4, MM_HIENGLISH = 5,
        MM_TWIPS = 6, MM_ISOTROPIC = 7, MM_ANISOTROPIC = 8
    }

    /// <summary>Pen style bits: the line style in the low byte, end cap, join and pen type above.</summary>
    internal enum PenStyle : uint
    {
        /// <summary>
        /// Zero, which has no member, means solid with a round end cap and a round join. The groups
        /// combine, so 0x12201 is geometric, miter join, flat cap, dashed.
        /// </summary>
        PS_DASH = 0x1, PS_DOT = 0x2, PS_DASHDOT = 0x3, PS_DASHDOTDOT = 0x4, PS_NULL = 0x5,
        PS_INSIDEFRAME = 0x6, PS_USERSTYLE = 0x7, PS_ALTERNATE = 0x8,
        PS_ENDCAP_SQUARE = 0x100, PS_ENDCAP_FLAT = 0x200, PS_JOIN_BEVEL = 0x1000, PS_JOIN_MITER = 0x2000,
        PS_GEOMETRIC = 0x10000
    }

    internal enum BrushStyle : uint
    {
        /// <summary>
        /// Only BS_HATCHED reads the brush's Hatch field.
        /// </summary>
        BS_SOLID = 0, BS_NULL = 1, BS_HATCHED = 2, BS_PATTERN = 3, BS_INDEXED = 4, BS_DIBPATTERN = 5,
        BS_DIBPATTERNPT = 6
    }

    /// <summary>EMF+ hatch styles (the first six match the GDI ones).</summary>
    internal enum HatchStyle : uint
    {
        /// <summary>
        /// Values 0 to 3 and 5 match HatchStyle2 by name, but at 4 LargeGrid stands against
        /// HS_CROSS.
        /// </summary>
        HatchStyleHorizontal = 0, HatchStyleVertical = 1, HatchStyleForwardDiagonal = 2,
        HatchStyleBackwardDiagonal = 3, HatchStyleLargeGrid = 4, HatchStyleDiagonalCross = 5
    }

    /// <summary>GDI hatch styles of a logical brush.</summary>
    internal enum HatchStyle2 : uint
    {
        HS_HORIZONTAL = 0, HS_VERTICAL = 1, HS_FDIAGONAL = 2, HS_BDIAGONAL = 3, HS_CROSS = 4, HS_DIAGCROSS = 5
    }

    internal enum StockObjects : uint
    {
        /// <summary>
        /// The high bit marks a stock object, so a handle with it set names one of these instead of
        /// an entry in the object table; HOLLOW_BRUSH is the same value as NULL_BRUSH.
        /// </summary>
        WHITE_BRUSH = 0x80000000, LTGRAY_BRUSH = 0x80000001, GRAY_BRUSH = 0x80000002,
        DKGRAY_BRUSH = 0x80000003, BLACK_BRUSH = 0x80000004, NULL_BRUSH = 0x80000005,
        HOLLOW_BRUSH = NULL_BRUSH, WHITE_PEN = 0x80000006, BLACK_PEN = 0x80000007,
        NULL_PEN = 0x80000008, OEM_FIXED_FONT = 0x8000000A, ANSI_FIXED_FONT = 0x8000000B,
        ANSI_VAR_FONT = 0x8000000C, SYSTEM_FONT = 0x8000000D, DEVICE_DEFAULT_FONT = 0x8000000E,
        SYSTEM_FIXED_FONT = 0x80000010, DEFAULT_GUI_FONT = 0x80000011
    }

    /// <summary>
    /// ALTERNATE fills by the even-odd rule, WINDING by the nonzero rule.
    /// </summary>
    internal enum PolygonFillMode { ALTERNATE = 1, WINDING = 2 }

    internal enum GraphicsMode { GM_COMPATIBLE = 1, GM_ADVANCED = 2 }

    internal enum BackgroundMode { TRANSPARENT = 1, OPAQUE = 2 }

    internal enum GraphicsVersion { GraphicsVersion1 = 1, GraphicsVersion1_1 = 2 }

    /// <summary>GDI text alignment bits (TA_*); inside this namespace it stands for the EMF meaning.</summary>
    internal enum TextAlignment : uint
    {
        /// <summary>
        /// The values overlap, so test the wider mask first: (a &amp; 6) == 6 is center, == 2 is
        /// right and 0 is left; (a &amp; 24) == 24 is baseline, == 8 is bottom and 0 is top.
        /// TA_NOUPDATECP shares 0 with left and top.
        /// </summary>
        TA_NOUPDATECP = 0, TA_RIGHT = 2, TA_CENTER = 6, TA_BOTTOM = 8, TA_BASELINE = 24
    }
}
