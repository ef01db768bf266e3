/*
 * Round-trips rasters through XRasterIO. WriteTiff makes a 4 x 3 TIFF with LibTiff, Load opens it,
 * SaveFileOf puts its bands on a 10 m UTM grid in an XRSSaveFile, and ExportAndLoad writes that as
 * GTiff and opens the result. The tests then check pixels, bounds, spatial reference, corners and
 * saved SAR data. Other tests cover metadata sections, region statistics and warp coefficients
 * fitted to control points. Each instance gets its own temporary directory, made by the
 * constructor and deleted with its contents by Dispose, so file names can repeat across tests.
 */
using System;
using System.IO;
using BitMiracle.LibTiff.Classic;
using Elnovex.NXDL;
using Elnovex.NXDL.NCC;
using Elnovex.NXDL.NIO;
using Elnovex.NXDL.NRS;
using Xunit;

namespace Elnovex.Tests
{
    /// <summary>
    /// Parts 004 and 005: raster files and bands, their metadata, SAR parameters and orbit.
    /// </summary>
    public class RasterTests : IDisposable
    {
        /// <summary>
        /// A new GUID in the name keeps each test instance's files apart from every other's.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "elnovex-" + Guid.NewGuid().ToString("N"));
        private readonly XRasterIO m_io = new XRasterIO();

        public RasterTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// Encodes band, row and column in the value so that a misplaced pixel shows, e.g. Pixel(1,
        /// 2, 1) = 100 + 10 + 2 = 112. On a 4 x 3 image it stays below 256 for bands 0 to 2, so it
        /// fits 8-bit samples.
        /// </summary>
        internal static double Pixel(int band, int x, int y)
        {
            return band * 100 + y * 10 + x;
        }

        /// <summary>
        /// A 4 x 3 TIFF as another program writes it: interleaved bands, no georeferencing. In a
        /// COMPLEXINT TIFF, bits and bands count the parts: band 2k is sample k's real part, 2k + 1
        /// its imaginary part.
        /// </summary>
        internal string WriteTiff(string name, int bands, int bits, SampleFormat format, Func<int, int, int, double> pixel)
        {
            string path = PathOf(name);
            using (Tiff tif = Tiff.Open(path, "w"))
            {
                tif.SetField(TiffTag.IMAGEWIDTH, 4);
                tif.SetField(TiffTag.IMAGELENGTH, 3);
                // For complex samples each TIFF sample holds two parts, so SAMPLESPERPIXEL is
                // halved and BITSPERSAMPLE doubled. For example, 2 bands of 16 bits become 1
                // sample of 32 bits.
                int parts = format == SampleFormat.COMPLEXINT ? 2 : 1;
                tif.SetField(TiffTag.SAMPLESPERPIXEL, bands / parts);
                tif.SetField(TiffTag.BITSPERSAMPLE, bits * parts);
                tif.SetField(TiffTag.SAMPLEFORMAT, format);
                tif.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                tif.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
                MemoryStream row = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(row);
                for (int y = 0; y < 3; y++)
                {
                    // The row stream is reused, and clearing it keeps the previous row's bytes out
                    // of this scanline.
                    row.SetLength(0);
                    for (int x = 0; x < 4; x++)
                    {
                        for (int b = 0; b < bands; b++)
                        {
                            double v = pixel(b, x, y);
                            // The width follows bits and format: 8 gives byte, 16 with any format
                            // but UINT gives short, 16 UINT gives ushort, and anything else gives
                            // 32-bit float. Casting drops the fraction for the integer types.
                            if (bits == 8) writer.Write((byte)v);
                            else if (bits == 16 && format != SampleFormat.UINT) writer.Write((short)v);
                            else if (bits == 16) writer.Write((ushort)v);
                            else writer.Write((float)v);
                        }
                    }
                    // Flush pushes the writer's buffered bytes into row before ToArray reads it.
                    writer.Flush();
                    tif.WriteScanline(row.ToArray(), y);
                }
            }
            return path;
        }

        internal string PathOf(string name)
        {
            return Path.Combine(m_dir, name);
        }

        internal XRSLoadFile Load(string path)
        {
            string error;
            // LoadFile returns null and fills error on failure, and the assert shows that message.
            XRSLoadFile file = m_io.LoadFile(path, out error, false, eIOCreateXLDMode.None);
            Assert.True(file != null, error);
            return file;
        }

        /// <summary>
        /// The bands of the file at path, placed on the map at (500000, 4000000) with 10 m pixels,
        /// bound to a new file to save, with the spatial reference sr.
        /// </summary>
        private static XRSSaveFile SaveFileOf(XRSLoadFile source, XSpatialReference sr)
        {
            XRSSaveFile save = new XRSSaveFile();
            for (int i = 0; i < source.NumBand; i++)
            {
                XDMBand band = source.GetBandAt(i);
                // Arguments are minx, maxx, miny, maxy, then the size. 40 m over 4 columns and 30
                // m over 3 rows give 10 m pixels, with the top-left corner at (500000, 4000000).
                band.SetBoundRect(500000, 500040, 3999970, 4000000, 4, 3);
                save.AddBand(ref band);
            }
            save.SR = sr;
            return save;
        }

        internal XRSLoadFile ExportAndLoad(XRSSaveFile save, string name)
        {
            string path = PathOf(name);
            string error;
            // Reloading the written file makes the checks see what was saved rather than the
            // in-memory bands.
            Assert.True(m_io.Export(ref save, path, "GTiff", out error, null), error);
            return Load(path);
        }

        private static XSpatialReference Utm52N()
        {
            XSpatialReference sr = new XSpatialReference();
            sr.importFromEPSG(32652);
            return sr;
        }

        [Fact]
        public void ExportedRasterLoadsBackWithItsPixelsSizeBoundAndSpatialReference()
        {
            XRSLoadFile source = Load(WriteTiff("plain.tif", 2, 16, SampleFormat.UINT, Pixel));
            XSpatialReference utm = Utm52N();
            // This is the same path ExportAndLoad builds, kept to compare with FilePath.
            string path = Path.Combine(m_dir, "utm.tif");

            XRSLoadFile back = ExportAndLoad(SaveFileOf(source, utm), "utm.tif");

            Assert.Equal(2, back.NumBand);
            Assert.Equal(path, back.FilePath);
            Assert.Equal(10.0, back.XPixelSize);
            Assert.True(back.SR.IsSame(utm));
            for (int b = 0; b < 2; b++)
            {
                XDMBand band = back.GetBandAt(b);
                Assert.Equal(4, band.XSize);
                Assert.Equal(3, band.YSize);
                Assert.Equal(10.0, band.XPixelSize);
                Assert.Equal(10.0, band.YPixelSize);
                Assert.True(band.SR.IsSame(utm));
                double minx = 0, maxx = 0, miny = 0, maxy = 0;
                band.GetBoundRect(ref minx, ref maxx, ref miny, ref maxy);
                Assert.Equal(new[] { 500000.0, 500040.0, 3999970.0, 4000000.0 }, new[] { minx, maxx, miny, maxy });
                for (int y = 0; y < 3; y++)
                {
                    for (int x = 0; x < 4; x++)
                    {
                        Assert.Equal(Pixel(b, x, y), band.ReadPixel(x, y));
                    }
                }
            }
            // An index past the last band gives null.
            Assert.Null(back.GetBandAt(2));
            double px = 500015, py = 3999985;
            // Map to pixel: (500015 - 500000) / 10 = 1.5 columns, and (4000000 - 3999985) / 10 =
            // 1.5 rows counted down from the top edge.
            back.GetBandAt(0).WorldToPixel(ref px, ref py);
            Assert.Equal(new[] { 1.5, 1.5 }, new[] { px, py });
        }

        [Fact]
        public void EachPixelTypeKeepsItsValues()
        {
            Func<int, int, int, double> signed = (b, x, y) => x - 2 * y;
            Func<int, int, int, double> fraction = (b, x, y) => x / 4.0 - y;
            foreach (Tuple<int, SampleFormat, Func<int, int, int, double>> type in new[]
            {
                Tuple.Create(8, SampleFormat.UINT, (Func<int, int, int, double>)Pixel),
                Tuple.Create(16, SampleFormat.INT, signed),
                Tuple.Create(32, SampleFormat.IEEEFP, fraction),
            })
            {
                string name = type.Item1 + type.Item2.ToString() + ".tif";
                // Each type is written, loaded, placed on UTM, exported and loaded again. The bit
                // count and format go into the file name so the files do not collide.
                XRSLoadFile back = ExportAndLoad(SaveFileOf(Load(WriteTiff(name, 1, type.Item1, type.Item2, type.Item3)), Utm52N()), "out" + name);
                // At (3, 2) the three generators give 23, 3 - 4 = -1 and 0.75 - 2 = -1.25, one
                // value each for the unsigned, signed and fractional case.
                Assert.Equal(type.Item3(0, 3, 2), back.GetBandAt(0).ReadPixel(3, 2));
                Assert.Equal(type.Item3(0, 1, 0), back.GetBandAt(0).ReadPixel(1, 0));
            }
        }

        [Fact]
        public void CornersOfAUtmFileComeOutInWgs84()
        {
            XRSLoadFile file = ExportAndLoad(SaveFileOf(Load(WriteTiff("plain.tif", 1, 8, SampleFormat.UINT, Pixel)), Utm52N()), "utm.tif");

            // The checks show the corner order: 0 is top-left, 1 is top-right (same latitude,
            // further east) and 3 is bottom-left (still on 129 E, further south).
            XGeoPoint[] corners = file.GetGeographicBound();

            // 500000 E is zone 52's central meridian, 129 E, where 4000000 N is 36.144718 N.
            Assert.Equal(129.0, corners[0].LongitudeDegrees, 9);
            Assert.Equal(36.144718, corners[0].LatitudeDegrees, 6);
            Assert.Equal(129.0, corners[3].LongitudeDegrees, 9);
            Assert.True(corners[1].LongitudeDegrees > 129.0 && corners[2].LongitudeDegrees > 129.0);
            Assert.True(corners[3].LatitudeDegrees < corners[0].LatitudeDegrees);
            Assert.Equal(corners[1].LatitudeDegrees, corners[0].LatitudeDegrees, 6);
        }

        [Fact]
        public void GeographicBoundNeedsAProjectedBand()
        {
            // The TIFF as written carries no georeferencing, so there are no geographic corners to
            // give.
            Assert.Null(Load(WriteTiff("plain.tif", 1, 8, SampleFormat.UINT, Pixel)).GetGeographicBound());
        }

        [Fact]
        public void MetaDataKeepsValuesBySection()
        {
            XRSMetaData meta = new XRSMetaData();
            // Without a section the value goes to a default section kept apart from the named
            // ones, which is why GAIN is found only under RADIOMETRY.
            meta.SetValue("SENSOR", "K3A");
            meta.SetValue("GAIN", "2.5", "RADIOMETRY");
            meta.SetValue("BIAS", "0.1", "RADIOMETRY");

            Assert.Equal("K3A", meta.GetValue("SENSOR"));
            Assert.Equal("2.5", meta.GetValue("GAIN", "RADIOMETRY"));
            Assert.Equal("", meta.GetValue("GAIN"));
            // Keys come back as BIAS, GAIN, not in the order they were set.
            Assert.Equal(new[] { "BIAS", "GAIN" }, meta.GetKeyList("RADIOMETRY"));
            Assert.Equal(new[] { "SENSOR" }, meta.GetKeyList());
            meta.Dispose();
            // After Dispose, lookups give the empty string, the same as for a missing key.
            Assert.Equal("", meta.GetValue("SENSOR"));
        }

        [Fact]
        public unsafe void SarParametersAndOrbitAreSavedWithTheFile()
        {
            XSarParameters sar = new XSarParameters();
            ((Elnovex.XDL.RS.XSarParameters*)sar.DataPtr)->Values[0] = 0.0555;
            // Four state vectors 10 s apart, of a constant acceleration (0, 3, 0).
            XOrbit orbit = new XOrbit();
            // DataPtr points at the native structure, which is written directly. Position and
            // Velocity are flat arrays with three components per state.
            Elnovex.XDL.RS.XOrbit* state = (Elnovex.XDL.RS.XOrbit*)orbit.DataPtr;
            state->Count = 4;
            for (int i = 0; i < 4; i++)
            {
                // The states fall at times 0, 10, 20 and 30 s. y follows 2000 t + 1.5 t², so the
                // velocity is 2000 + 3 t and the acceleration 3.
                double t = 10 * i;
                state->Time[i] = t;
                state->Position[3 * i] = 7e6 + 100 * t;
                state->Position[3 * i + 1] = 2000 * t + 1.5 * t * t;
                state->Velocity[3 * i] = 100;
                state->Velocity[3 * i + 1] = 2000 + 3 * t;
            }
            // Degree 2 matches the quadratic motion, and the state checks after export rely on
            // that.
            orbit.DegreeOfModeling = 2;
            XRSSaveFile save = SaveFileOf(Load(WriteTiff("plain.tif", 1, 8, SampleFormat.UINT, Pixel)), Utm52N());
            save.SarParameters = sar;
            save.Orbit = orbit;

            XRSLoadFile back = ExportAndLoad(save, "sar.tif");

            // The saved SAR parameters and orbit are reached through the loaded file's native
            // structure and then wrapped again.
            Elnovex.XDL.RS.XRSFile* file = (Elnovex.XDL.RS.XRSFile*)back.GetNativePtr();
            XSarParameters keptSar = new XSarParameters((IntPtr)file->SarParameters);
            Assert.Equal(0.0555, ((Elnovex.XDL.RS.XSarParameters*)keptSar.DataPtr)->Values[0]);
            XOrbit kept = new XOrbit((IntPtr)file->Orbit);
            Assert.Equal(2, kept.DegreeOfModeling);
            XVertex3d pos, vel, acc;
            // At t = 15: x = 7e6 + 100 × 15 = 7001500, y = 30000 + 337.5 = 30337.5, vy = 2000 + 45
            // = 2045 and ay = 3.
            Assert.True(kept.GetState(15, out pos, out vel, out acc));
            Assert.Equal(7e6 + 1500, pos.x, 6);
            Assert.Equal(2000 * 15 + 1.5 * 225, pos.y, 6);
            Assert.Equal(2045.0, vel.y, 9);
            Assert.Equal(3.0, acc.y, 9);
            // t = 31 lies past the last state at 30 s, so no state is given.
            Assert.False(kept.GetState(31, out pos, out vel, out acc));
        }

        [Fact]
        public void LoadingAFileThatDoesNotExistGivesNullAndAnError()
        {
            string error;
            Assert.Null(m_io.LoadFile(Path.Combine(m_dir, "none.tif"), out error, false, eIOCreateXLDMode.None));
            // The error names the missing file. A file that exists but is not a raster also gives
            // null, with a non-empty error.
            Assert.Contains("none.tif", error);

            string text = Path.Combine(m_dir, "text.tif");
            File.WriteAllText(text, "not a raster");
            Assert.Null(m_io.LoadFile(text, out error, false, eIOCreateXLDMode.None));
            Assert.NotEqual("", error);
        }

        [Fact]
        public void ExportRefusesWhatItCannotWrite()
        {
            string error;
            XRSSaveFile empty = new XRSSaveFile();
            // A save file with no bands is refused with an error.
            Assert.False(m_io.Export(ref empty, Path.Combine(m_dir, "empty.tif"), "GTiff", out error, null));
            Assert.NotEqual("", error);

            XRSSaveFile save = SaveFileOf(Load(WriteTiff("plain.tif", 1, 8, SampleFormat.UINT, Pixel)), Utm52N());
            // The JPEG format is refused, the error names it, and no output file is left.
            Assert.False(m_io.Export(ref save, Path.Combine(m_dir, "out.jpg"), "JPEG", out error, null));
            Assert.Contains("JPEG", error);
            Assert.False(File.Exists(Path.Combine(m_dir, "out.jpg")));

            // One band with no size makes the whole export fail, even next to valid bands.
            XDMBand unsized = new XDMBand2DMem();
            save.AddBand(ref unsized);
            Assert.False(m_io.Export(ref save, Path.Combine(m_dir, "out.tif"), "GTiff", out error, null));
            Assert.NotEqual("", error);
        }

        private static XROI Roi(params double[] xy)
        {
            XROI roi = new XROI();
            // Arguments are read as x, y pairs, so their count must be even.
            for (int i = 0; i < xy.Length; i += 2)
            {
                roi.AddVert(new XVertex3d(xy[i], xy[i + 1], 0));
            }
            return roi;
        }

        [Fact]
        public void SignatureStatisticsOfARegionComeFromItsPixels()
        {
            XRSLoadFile file = Load(WriteTiff("roi.tif", 2, 8, SampleFormat.UINT, Pixel));
            // Unreferenced: the corner is (0, 3) and pixels are 1 x 1, so this square covers
            // columns 1-2 of rows 0-1: band 0 holds 1, 2, 11, 12 there, band 1 the same plus 100.
            XROI roi = Roi(1, 1, 3, 1, 3, 3, 1, 3);
            XSIG sig = new XSIG();
            sig.AddROI(roi);
            XSIGSet set = new XSIGSet();
            set.AddSIG(sig);
            // Statistics are computed per band over the pixels inside each ROI and stored on the
            // ROI itself.
            Assert.True(set.CalcStatistics(new System.Collections.ArrayList { file.GetBandAt(0), file.GetBandAt(1) }, null));

            Assert.Equal(1.0, roi.GetMin(0));
            Assert.Equal(112.0, roi.GetMax(1));
            // Band 0 holds 1, 2, 11 and 12 here, giving sum 26 and mean 6.5. The deviations -5.5,
            // -4.5, 4.5 and 5.5 square to a total of 101, and 101 / 4 = 25.25. Band 1 is band 0
            // plus 100, so the covariance equals band 1's variance and the correlation is 1.
            Assert.Equal(6.5, roi.GetMean(0));
            Assert.Equal(26.0, roi.GetSum(0));
            Assert.Equal(25.25, roi.GetCovariance(0, 1), 9);
            Assert.Equal(Math.Sqrt(25.25), roi.GetStd(1), 9);
            Assert.Equal(1.0, roi.GetCorrelation(0, 1), 9);
            // Exactly one pixel of band 1 holds 111.
            Assert.Equal(1L, roi.GetHistogram(1, 111));

            XSIG outside = new XSIG();
            outside.AddROI(Roi(10, 10, 12, 10, 12, 12));
            // A triangle beyond the 4 x 3 raster covers no pixels, and an empty band list gives
            // nothing to measure, so both calls return false.
            Assert.False(outside.CalcStatistics(new System.Collections.ArrayList { file.GetBandAt(0) }, null));
            Assert.False(sig.CalcStatistics(new System.Collections.ArrayList(), null));
            roi.Dispose();
            // Dispose also drops the ROI's vertices.
            Assert.Equal(0, roi.GetVertSize());
        }

        [Fact]
        public unsafe void WarpCoefficientsFitControlPointsOfAnAffineTransform()
        {
            // Reference = (500000 + 10 x + 2 y, 4000000 + x - 10 y).
            XGCPSets gcps = new XGCPSets();
            // These are the four corners of a 100 x 80 image, each given its exact reference
            // coordinates.
            foreach (double[] xy in new[] { new[] { 0.0, 0 }, new[] { 100.0, 0 }, new[] { 0.0, 80 }, new[] { 100.0, 80 } })
            {
                GroundControlPoint gcp = new GroundControlPoint();
                gcp.imgCoord = new XVertex2d(xy[0], xy[1]);
                gcp.refCoord = new XVertex3d(500000 + 10 * xy[0] + 2 * xy[1], 4000000 + xy[0] - 10 * xy[1], 0);
                gcps.AddGCP(ref gcp);
            }
            // Polynomial1 coefficients are read as constant, x term and y term, so the fit should
            // recover 500000, 10, 2 and 4000000, 1, -10.
            Elnovex.XDL.XWarpCoeff c = *(Elnovex.XDL.XWarpCoeff*)gcps.GetWarpCoeffImg2Map(eWarpMethod.Polynomial1).NativePtr;
            Assert.Equal(new[] { 500000.0, 10, 2 }, new[] { Math.Round(c.X[0], 6), Math.Round(c.X[1], 6), Math.Round(c.X[2], 6) });
            Assert.Equal(new[] { 4000000.0, 1, -10 }, new[] { Math.Round(c.Y[0], 6), Math.Round(c.Y[1], 6), Math.Round(c.Y[2], 6) });

            double rmsX = -1, rmsY = -1, rms = -1;
            // The inverse fit also gives per-point residuals and RMS values, and with exact points
            // the RMS is near zero.
            XWarpCoeff back = gcps.GetWarpCoeffMap2Img(eWarpMethod.Polynomial1, out double[] errX, out double[] errY, ref rmsX, ref rmsY, ref rms);
            Assert.Equal(4, errX.Length);
            Assert.True(rms < 1E-6);
            Elnovex.XDL.XWarpCoeff b = *(Elnovex.XDL.XWarpCoeff*)back.NativePtr;
            // Image point (100, 0) maps to (501000, 4000100), so the inverse X polynomial must
            // give 100 there.
            Assert.Equal(100.0, b.X[0] + b.X[1] * 501000 + b.X[2] * 4000100, 6);

            // Four points are too few for a second-order fit, which returns null.
            Assert.Null(gcps.GetWarpCoeffImg2Map(eWarpMethod.Polynomial2));
            // Turning points off drops them from the fit. Three still fix a first-order fit and
            // give three residuals; two do not, so the fit returns null.
            gcps.GetGCP(0).Used = false;
            Assert.NotNull(gcps.GetWarpCoeffImg2Map(eWarpMethod.Polynomial1, out errX, out errY, ref rmsX, ref rmsY, ref rms));
            Assert.Equal(3, errX.Length);
            gcps.GetGCP(1).Used = false;
            Assert.Null(gcps.GetWarpCoeffImg2Map(eWarpMethod.Polynomial1));
        }
    }
}
