/*
 * Tests that build canvas headers, enhancement and drawing settings, packages, view mappings and
 * EMF+ records, write or parse them, then read them back and compare field by field. Refusals
 * (licence, wrong extension, missing file) are checked by their exact error text. Each test writes
 * under the folder of its own RasterTests, reached through PathOf. One test calls another
 * directly, so that the same write-and-read runs under another culture.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Elnovex.NXDL;
using Elnovex.NXDL.NCC;
using Elnovex.NXDL.NIO;
using Elnovex.NXDL.NRS;
using Elnovex.NXDL.NXAnnotation;
using Elnovex.NXDL.NXAnnotation.EMF;
using Elnovex.NXDL.NXAnnotation.NAnnotation;
using Elnovex.NXDL.NXAnnotation.NIO;
using Xunit;

namespace Elnovex.Tests
{
    /// <summary>
    /// Part 001's jobs that need no WPF at run time: canvas headers, image enhancement and
    /// drawing settings in XML, canvas packages, the view's world/screen mapping, EMF+ records.
    /// </summary>
    public class AnnotationFileTests : IDisposable
    {
        /// <summary>
        /// Compared whole, line break included, so any change to its wording fails every save check
        /// below.
        /// </summary>
        private const string LicenceMessage = "This license is not valid for save data.\nPlease check the XDL license type or expiration date.";

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own RasterTests, and
        /// Dispose runs after that test.
        /// </summary>
        private readonly RasterTests m_raster = new RasterTests();

        public void Dispose()
        {
            m_raster.Dispose();
        }

        [Fact]
        public void EveryCanvasSaveIsRefusedWithTheLicenceMessage()
        {
            string xml = m_raster.PathOf("h.xml"), nvmz = m_raster.PathOf("v.nvmz"), nemz = m_raster.PathOf("c.nemz");
            XRasterIO io = new XRasterIO();
            XRSSaveFile save = new XRSSaveFile();
            NCanvasFile canvas = new NCanvasFile();
            // Each save has its own error variable, so a save that never sets its message stays
            // null and fails the final check.
            string e1 = null, e2 = null, e3 = null, e4 = null, e5 = null;
            Assert.False(NCanvasFileIO.SaveXRSFile(ref save, m_raster.PathOf("i.tif"), io, "GTiff", ref e1, null));
            Assert.False(NCanvasFileIO.SaveFileHeader(new NCanvasFileHeader(), xml, ref e2));
            Assert.False(NCanvasFileIO.SaveCanvasImage(null, new NCanvasFileHeader(), m_raster.PathOf("i.jpg"), io, ref e3, null));
            Assert.False(NCanvasFileIO.SaveCanvasVector(new NanBase(), nvmz, new XSpatialReference(), ref e4));
            Assert.False(NCanvasFileIO.SaveCanvasFile(ref canvas, nemz, io, ref e5, null));
            Assert.All(new[] { e1, e2, e3, e4, e5 }, e => Assert.Equal(LicenceMessage, e));
            // Directory.GetFiles lists only the top level, so this proves no refused save left a
            // file, even a partial one, directly in the test folder.
            Assert.Empty(Directory.GetFiles(m_raster.PathOf("")));
        }

        /// <summary>
        /// What SaveFileHeader guards, then LoadFileHeader: the numbers, and the spatial
        /// reference as its kind.
        /// </summary>
        [Fact]
        public void CanvasHeaderWrittenAsXmlLoadsBack()
        {
            NCanvasFileHeader header = new NCanvasFileHeader { NX = 4, NY = 3, ULX = 500000, ULY = 4000000, XPixelSize = 10, YPixelSize = 10 };
            // EPSG 32652 is a projected UTM system, so the written XML must record the kind as
            // PROJ.
            header.SR.importFromEPSG(32652);
            string path = m_raster.PathOf("h.xml"), error = string.Empty;
            // Writes through the header itself rather than the licence-guarded save, which would
            // refuse; on success the error must stay empty.
            header.WriteXML(path, ref error);
            Assert.Equal(string.Empty, error);
            Assert.Contains("<Projection>PROJ</Projection>", File.ReadAllText(path));

            NCanvasFileHeader read = NCanvasFileIO.LoadFileHeader(path, ref error);
            Assert.True(read != null, error);
            // Object arrays compare boxed values with Equals, so the literals must match the
            // property types: 500000.0 rather than 500000, because a boxed int never equals a
            // boxed double.
            Assert.Equal(new object[] { 4, 3, 500000.0, 4000000.0, 10.0, 10.0, eCoordType.PROJ },
                new object[] { read.NX, read.NY, read.ULX, read.ULY, read.XPixelSize, read.YPixelSize, read.SR.CoordType });

        }

        /// <summary>
        /// A canvas image in XDM (the image file stand-in writes it as TIFF): LoadCanvasImage
        /// gives the image and a header taken from its first band.
        /// </summary>
        [Fact]
        public void CanvasImageLoadsWithAHeaderFromItsBand()
        {
            XSpatialReference utm = new XSpatialReference();
            utm.importFromEPSG(32652);
            XDMBand band = m_raster.Load(m_raster.WriteTiff("ramp.tif", 1, 8, BitMiracle.LibTiff.Classic.SampleFormat.UINT, RasterTests.Pixel)).GetBandAt(0);
            // 500000 to 500040 over 4 columns and 3999970 to 4000000 over 3 rows gives 10-unit
            // pixels; the header's ULY is the top edge, 4000000.
            band.SetBoundRect(500000, 500040, 3999970, 4000000, 4, 3);
            XRSSaveFile image = new XRSSaveFile { SR = utm };
            image.AddBand(ref band);
            XRasterIO io = new XRasterIO();
            string path = m_raster.PathOf("canvas.xdm"), error;
            Assert.True(io.Export(ref image, path, "XDM", out error, null), error);

            using (NCanvasFile canvas = NCanvasFileIO.LoadCanvasImage(path, io, ref error, false, eIOCreateXLDMode.None))
            {
                Assert.True(canvas != null, error);
                NCanvasFileHeader h = canvas.Header;
                Assert.Equal(new object[] { 4, 3, 500000.0, 4000000.0, 10.0, 10.0, true }, new object[] { h.NX, h.NY, h.ULX, h.ULY, h.XPixelSize, h.YPixelSize, h.SR.IsSame(utm) });
                // (3, 2) is the bottom-right pixel, so it must equal what Pixel gives for band 0
                // at that place in the written TIFF.
                Assert.Equal(RasterTests.Pixel(0, 3, 2), canvas.ImgFile.GetBandAt(0).ReadPixel(3, 2));
            }
            // The TIFF exists and loads elsewhere in this class, yet LoadCanvasImage refuses it
            // with this exact message.
            Assert.Null(NCanvasFileIO.LoadCanvasImage(m_raster.PathOf("ramp.tif"), io, ref error, false, eIOCreateXLDMode.None));
            Assert.Equal("이미지 파일은 JPG 또는 XDM 파일이어야 합니다.", error);
        }

        /// <summary>
        /// A vector package that fails to open leaves the folder the last Load extracted into,
        /// whose resources the loaded layers still use.
        /// </summary>
        [Fact]
        public void VectorLoadThatFailsKeepsThePreviousPackage()
        {
            // The package is named after the test folder, so the folder Load extracts it into
            // (that name plus "_" and a suffix, in the system temp folder) matches a pattern no
            // other test uses.
            string name = Path.GetFileName(m_raster.PathOf("")), error = string.Empty;
            Directory.CreateDirectory(m_raster.PathOf("pkg"));
            File.WriteAllText(m_raster.PathOf("pkg/Contents.nvml"), "<NanBase Version=\"NVC2.0\" name=\"v\" Hide=\"False\" />");
            // CreateFromDirectory puts Contents.nvml at the archive's root, beside no other entry.
            System.IO.Compression.ZipFile.CreateFromDirectory(m_raster.PathOf("pkg"), m_raster.PathOf(name + ".nvmz"));
            File.WriteAllText(m_raster.PathOf("bad.nvmz"), "not a package");
            using (NanBase vector = new NanBase())
            {
                Assert.True(vector.Load(m_raster.PathOf(name + ".nvmz"), ref error), error);
                // Single fails if the load made no matching folder or more than one.
                string extracted = Directory.GetDirectories(Path.GetTempPath(), name + "_*").Single();
                Assert.False(vector.Load(m_raster.PathOf("bad.nvmz"), ref error));
                Assert.True(Directory.Exists(extracted));
                // The extraction folder lies outside the test folder, so it is removed here rather
                // than left in the system temp folder.
                Directory.Delete(extracted, true);
            }
        }

        [Fact]
        public void CanvasHeaderLoadRefusesOtherFilesAndMissingOnes()
        {
            string error = string.Empty;
            Assert.Null(NCanvasFileIO.LoadFileHeader(m_raster.PathOf("h.txt"), ref error));
            Assert.Equal("XML 파일을 입력하세요.", error);
            Assert.Null(NCanvasFileIO.LoadFileHeader(m_raster.PathOf("none.xml"), ref error));
            // For a missing file only the presence of a message is pinned, not its wording.
            Assert.NotEqual(string.Empty, error);
        }

        [Fact]
        public void ImageEnhancementReadsBackItsCutsAndStretches()
        {
            // Each comma-separated list holds one entry a band, three here; the cut values mix
            // whole and fractional numbers, so their parsing is tested too.
            NCanvasFileImageEnhance enhance = new NCanvasFileImageEnhance
            {
                Brightness = 10, Contrast = -5, ColorBalance = "10, -5, 0", Coverage = "eVisible",
                CutType = "eMinMax,eGaussian95,eMinMax", StretchType = "eLinear,eEqualize,eSquareRoot",
                CutMin = "0,1.5,2", CutMax = "255,200.25,100", IntensityMin = "0,0,1", IntensityMax = "255,254,253"
            };
            string path = m_raster.PathOf("Enhance.xml"), error = string.Empty;
            enhance.WriteXML(path, ref error);
            NCanvasFileImageEnhance read = NCanvasFileImageEnhance.ReadXML(path, ref error);
            Assert.True(read != null, error);

            int r = 0, g = 0, b = 0;
            read.GetColorBalanceValue(ref r, ref g, ref b);
            Assert.Equal(new[] { 10, -5, 0 }, new[] { r, g, b });
            eCompStretchCoverage coverage = eCompStretchCoverage.eAll;
            eCompCutType[] cut = new eCompCutType[3];
            eCompStretchType[] stretch = new eCompStretchType[3];
            double[] min = new double[3], max = new double[3];
            // These receive IntensityMin and IntensityMax, one byte a band.
            byte[] i000 = new byte[3], i255 = new byte[3];
            read.GetHistogramValue(ref coverage, ref cut, ref stretch, ref min, ref max, ref i000, ref i255);
            Assert.Equal(eCompStretchCoverage.eVisible, coverage);
            Assert.Equal(new[] { eCompCutType.eMinMax, eCompCutType.eGaussian95, eCompCutType.eMinMax }, cut);
            Assert.Equal(new[] { eCompStretchType.eLinear, eCompStretchType.eEqualize, eCompStretchType.eSquareRoot }, stretch);
            Assert.Equal(new[] { 0, 1.5, 2 }, min);
            Assert.Equal(new[] { 255, 200.25, 100 }, max);
            Assert.Equal(new byte[] { 0, 0, 1 }, i000);
            Assert.Equal(new byte[] { 255, 254, 253 }, i255);
            Assert.Equal(10, read.Brightness);
        }

        /// <summary>
        /// Under a comma-decimal culture, the enhancement settings (cut values saved with dots)
        /// and a vertex as the shapes write it ("x,y,z") load back unchanged.
        /// </summary>
        [Fact]
        public void NumbersLoadBackUnderACommaDecimalCulture()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // de-DE writes decimals with a comma, so "1.5" read with the current culture would
                // come back wrong, and the commas in "x,y,z" would clash with decimal commas.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                // Runs the other test's whole write and read under the changed culture.
                ImageEnhancementReadsBackItsCutsAndStretches();

                string vertex = Nan.XVertex3dToString(new XVertex3d(127.5, 37.25, 0));
                double x = 0, y = 0, z = 0;
                Assert.True(Nan.GetPosFromString(vertex, ref x, ref y, ref z), vertex);
                Assert.Equal(new[] { 127.5, 37.25, 0 }, new[] { x, y, z });
            }
            finally
            {
                // Restores the culture, so later tests on this thread do not run under de-DE.
                CultureInfo.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// The drawing settings as NObjectManager.SaveDefaultDrawInfo fills them (colours as
        /// "R,G,B,A", enums by name) are written and read back unchanged.
        /// </summary>
        [Fact]
        public void DrawingSettingsWrittenAsXmlReadBack()
        {
            NAnnoationConfig config = new NAnnoationConfig
            {
                LineColor = "255,255,0,255", TextColor = "0,0,255,127", LineStyle = "Dash", FillStyle = "Solid",
                LineThick = 2.5, DefaultFontFamily = "Arial", IsBold = true, HorizontalAlignment = "Center",
                VerticalAlignment = "Bottom", UseSizeUnit = true, ThickUnit = 5, PointType = "Circle", PointSize = 3
            };
            // The file sits in its own subfolder, which is created before WriteXML is called.
            string path = Path.Combine(m_raster.PathOf("DrawShapeProperties"), "DrawShapeProperties.xml"), error = null;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            Assert.True(NAnnoationConfig.WriteXML(config, path, ref error), error);

            NAnnoationConfig read = NAnnoationConfig.ReadXML(path, ref error);
            Assert.True(read != null, error);
            // Both sequences come from GetProperties on the same type, so they line up property by
            // property, and a property added to the class is compared without changing the test.
            Assert.Equal(typeof(NAnnoationConfig).GetProperties().Select(p => p.GetValue(config)), typeof(NAnnoationConfig).GetProperties().Select(p => p.GetValue(read)));
        }

        [Fact]
        public void DrawingSettingsRefuseOtherFilesAndMissingOnes()
        {
            string error = null;
            Assert.False(NAnnoationConfig.WriteXML(new NAnnoationConfig(), m_raster.PathOf("s.txt"), ref error));
            Assert.Equal("XML 파일을 입력하세요.", error);
            // A null configuration is refused with its own message, distinct from the extension
            // one.
            Assert.False(NAnnoationConfig.WriteXML(null, m_raster.PathOf("s.xml"), ref error));
            Assert.Equal("메타정보 입력 오류", error);
            // Both writes above were refused, so s.xml does not exist and the read must fail.
            Assert.Null(NAnnoationConfig.ReadXML(m_raster.PathOf("s.xml"), ref error));
            Assert.Equal("XML 이 없습니다.", error);
        }

        /// <summary>
        /// A 1000 x 500 world area on an 800 x 800 canvas: 1.25 world units a pixel on both
        /// axes, centred, with screen y growing downwards.
        /// </summary>
        [Fact]
        public void ViewMapsWorldAndScreenBothWays()
        {
            NDrawArgs args = new NDrawArgs { CanvasWidth = 800, CanvasHeight = 800 };
            // Fitting 1000 by 500 into 800 by 800 takes the larger ratio, 1000 / 800 = 1.25, for
            // both axes, so the shapes keep their proportions.
            args.ZoomFit(0, 1000, 0, 500);
            Assert.Equal(1.25, args.GetWorldPerScreenX());
            Assert.Equal(1.25, args.GetWorldPerScreenY());

            double x = 0, y = 500;
            args.WorldToScreen(ref x, ref y);
            // The canvas spans 800 x 1.25 = 1000 world units in height; the 500 units of data
            // leave 250 units (200 px) above them, so world y 500, the top, maps to screen y 200.
            // World x 0 maps to 0 because the width fits exactly.
            Assert.Equal(new[] { 0.0, 200.0 }, new[] { x, y });
            args.ScreenToWorld(ref x, ref y);
            Assert.Equal(new[] { 0.0, 500.0 }, new[] { x, y });

            double lx = 100, ly = 50;
            args.ConvWorldToPixelLength(ref lx, ref ly);
            // Lengths only scale, with no offset: 100 / 1.25 = 80 and 50 / 1.25 = 40.
            Assert.Equal(new[] { 80.0, 40.0 }, new[] { lx, ly });
            args.ConvPixelToWorldLength(ref lx, ref ly);
            Assert.Equal(new[] { 100.0, 50.0 }, new[] { lx, ly });
        }

        /// <summary>
        /// An EMR_COMMENT holding "EMF+" and then one EMF+ record (type, flags, size, data size,
        /// data), as the record parsers read it.
        /// </summary>
        private static emrCOMMENT EmfPlusComment(ushort type, ushort flags, params byte[][] data)
        {
            byte[] body = data.SelectMany(d => d).ToArray();
            MemoryStream s = new MemoryStream();
            BinaryWriter w = new BinaryWriter(s);
            // The comment identifier: written little-endian as a uint, its bytes spell "EMF+".
            w.Write(0x2B464D45u);
            w.Write(type);
            w.Write(flags);
            // The record size counts its 12-byte header (type 2, flags 2, size 4, data size 4)
            // plus the data.
            w.Write((uint)(12 + body.Length));
            w.Write((uint)body.Length);
            w.Write(body);
            // DataSize covers the whole comment, the 4-byte identifier included.
            return new emrCOMMENT { CommentData = s.ToArray(), DataSize = (uint)s.Length };
        }

        private static byte[] Bytes(params object[] values)
        {
            // Floats and uints keep their own 4-byte encodings; any other value is unboxed as int,
            // so passing a long or double would throw.
            return values.SelectMany(v => v is float f ? BitConverter.GetBytes(f) : v is uint u ? BitConverter.GetBytes(u) : BitConverter.GetBytes((int)v)).ToArray();
        }

        [Fact]
        public void EmfPlusRecordsAreParsedFromTheirBytes()
        {
            // The signature fills the high 20 bits and the graphics version 2 the low 12; the
            // shifted int constant wraps negative, but its bytes equal those of the uint
            // 0xDBC01002.
            emrCOMMENT header = EmfPlusComment(0x4001, 1, Bytes(0xDBC01 << 12 | 2, 1, 96, 120));
            Assert.True(header.CommentIdentifierIsEmfPlus);
            emfPlusHeader h = header.EmfPlusHeader(0);
            Assert.Equal(new uint[] { 0xDBC01, 2, 96, 120 }, new[] { h.MetafileSignature, (uint)h.GraphicsVersion, h.LogicalDpiX, h.LogicalDpiY });
            Assert.True(h.IsVideoDisplay);

            // A pen (object type 2) with ID 5: the type sits in the flags' high byte, the ID in the low one.
            emfPlusObject pen = EmfPlusComment(0x4008, 0x0205, Bytes(0xDBC01002, 0, 0, 0, 1.5f)).EmfPlusObject(0);
            // Five 4-byte values give 20 bytes of object data, and the clear high flag bit means
            // the object is not continued.
            Assert.Equal(new object[] { (byte)2, (byte)5, false, 20u }, new object[] { pen.ObjectType, pen.ObjectID, pen.Continued, (uint)pen.ObjectData.Length });
            // A continued object's record: its total size, then this record's part of the object.
            emfPlusObject part = EmfPlusComment(0x4008, 0x8205, Bytes(100u, 1, 2)).EmfPlusObject(0);
            // Flag bit 0x8000 marks a continued object: the first uint is the total size, 100, and
            // the remaining two ints give 8 bytes of data.
            Assert.Equal(new object[] { true, 100u, 8 }, new object[] { part.Continued, part.TotalObjectSize, part.ObjectData.Length });
            // Its pen data (after version and type): flags, unit, then the width as a float.
            Assert.Equal(0.5f, new emfPlusPenObject { PenAndBrushData = Bytes(0, 0, 0.5f) }.PenWidth);

            // Flag 0x2000 sets the closed bit; with neither the compressed nor the relative bit
            // set, the points after the count of 2 are read as float pairs.
            emfPlusDrawLines lines = EmfPlusComment(0x400D, 0x2000, Bytes(2, 1.5f, 2.5f, -3f, 4f)).EmfPlusDrawLines(0);
            Assert.True(lines.ObjectIsClosed);
            Assert.Equal(new[] { 1.5f, 2.5f, -3f, 4f }, new[] { lines.GetPointF(0).X, lines.GetPointF(0).Y, lines.GetPointF(1).X, lines.GetPointF(1).Y });

        }

        [Fact]
        public void EmfPlusRelativePointsAreSignedDeltasFromThePreviousPoint()
        {
            // 7-bit deltas: (10, 20), then (-3, 5).
            emfPlusDrawLines lines = EmfPlusComment(0x400D, 0x0800, Bytes(2), new byte[] { 10, 20, 0x7D, 5 }).EmfPlusDrawLines(0);
            // 0x7D is 125, which is -3 as a 7-bit signed value, so the second point is (10 - 3, 20
            // + 5) = (7, 25).
            Assert.Equal(new short[] { 10, 20, 7, 25 }, new[] { lines.GetPointR(0).X, lines.GetPointR(0).Y, lines.GetPointR(1).X, lines.GetPointR(1).Y });
            // Three points take six bytes, padded to eight.
            emfPlusDrawLines three = EmfPlusComment(0x400D, 0x0800, Bytes(3), new byte[] { 1, 2, 3, 4, 5, 6, 0, 0 }).EmfPlusDrawLines(0);
            // Deltas accumulate: (1, 2), then (4, 6), then (9, 12).
            Assert.Equal(new short[] { 9, 12 }, new[] { three.GetPointR(2).X, three.GetPointR(2).Y });

            // 15-bit deltas (high bit set, high byte first): (1000, 5), (-10, -200), (1, 1).
            emfPlusFillPolygon polygon = EmfPlusComment(0x400C, 0x0800, Bytes(0, 3), new byte[] { 0x83, 0xE8, 5, 0x76, 0xFF, 0x38, 1, 1 }).EmfPlusFillPolygon(0);
            // The leading 0 is the brush. 0x83E8 with its top bit cleared is 1000; 0x76 as a 7-bit
            // value is -10; 0xFF38 leaves 0x7F38 = 32568, which is -200 as a 15-bit value. That
            // gives (990, -195), then (991, -194).
            Assert.Equal(new short[] { 1000, 5, 990, -195, 991, -194 }, new[] { polygon.GetPointR(0).X, polygon.GetPointR(0).Y,
                polygon.GetPointR(1).X, polygon.GetPointR(1).Y, polygon.GetPointR(2).X, polygon.GetPointR(2).Y });
        }

        [Fact]
        public void EmfPlusRecordsWhoseSizesDisagreeAreRefused()
        {
            // Two points announced, one given.
            Assert.Throws<DataMisalignedException>(() => EmfPlusComment(0x400D, 0, Bytes(2, 1.5f, 2.5f)).EmfPlusDrawLines(0));
            emrCOMMENT shortObject = EmfPlusComment(0x4008, 0x0205, Bytes(0));
            // Byte 12 is the low byte of the data-size field (after identifier 4, type 2, flags 2,
            // size 4), so the record claims 99 data bytes while its size allows only 4.
            shortObject.CommentData[12] = 99;
            Assert.Throws<DataMisalignedException>(() => shortObject.EmfPlusObject(0));
        }
    }
}
