using System;
using System.Drawing;
using System.Linq;
using BitMiracle.LibTiff.Classic;
using Elnovex.NXDL.NRS;
using Xunit;

namespace Elnovex.Tests
{
    /// <summary>
    /// Part 005: display composites of bands, and the manager that finds one under a point.
    /// </summary>
    public class CompositeTests : IDisposable
    {
        private readonly RasterTests m_files = new RasterTests();
        private int m_count;

        public void Dispose()
        {
            m_files.Dispose();
        }

        /// <summary>
        /// The bands of a 4 x 3 file whose band b has pixel(b, k) at pixel k = 4 y + x, each
        /// placed with 10 m pixels from (100, 230) to (140, 200).
        /// </summary>
        private XDMBand[] Bands(int count, Func<int, int, double> pixel)
        {
            string path = m_files.WriteTiff("bands" + m_count++ + ".tif", count, 8, SampleFormat.UINT, (b, x, y) => pixel(b, 4 * y + x));
            XRSLoadFile file = m_files.Load(path);
            XDMBand[] bands = new XDMBand[count];
            for (int b = 0; b < count; b++)
            {
                bands[b] = file.GetBandAt(b);
                bands[b].SetBoundRect(100, 140, 200, 230, 4, 3);
            }
            return bands;
        }

        internal static XDMComposite GrayOf(XDMBand band)
        {
            XDMComposite comp = new XDMComposite();
            comp.Mode = eCompMode.COMP_GRAY;
            comp.SetBand(ref band, 0);
            return comp;
        }

        /// <summary>
        /// The blue bytes of the band's rows from y = miny up to 230, one output pixel a band pixel.
        /// </summary>
        private static byte[] Blue(XDMComposite comp, double miny, int rows)
        {
            int bytesPerLine = 0;
            return comp.GetDIBits(100, miny, 140, 230, 4, rows, ref bytesPerLine, Color.Black).Where((v, i) => i % 4 == 0).ToArray();
        }

        [Fact]
        public void RgbCompositeOfThreeBandsGivesTheBitsItsCutAndStretchSay()
        {
            // Pixel k of band 0 runs from 100 down to 50 and again, band 1 up from 90 by 10,
            // band 2 through the squares 0 to 25 and again.
            XDMBand[] bands = Bands(3, (b, k) => b == 0 ? 100 - 10 * (k % 6) : b == 1 ? 90 + 10 * k : (k % 6) * (k % 6));
            XDMComposite comp = new XDMComposite();
            comp.Mode = eCompMode.COMP_RGB;
            // As the annotation editor does: the file's band 1 shows as red, in channel 2.
            comp.SetBand(ref bands[2], 0);
            comp.SetBand(ref bands[1], 1);
            comp.SetBand(ref bands[0], 2);
            comp.SetCutType(eCompCutType.eMinMax, 2);
            comp.SetStretchType(eCompStretchType.eLinear, 2);
            comp.SetCutType(eCompCutType.CUT_DEFAULT, 1);
            comp.SetCutMin(100, 1);
            comp.SetCutMax(151, 1);
            comp.SetCutType(eCompCutType.eMinMax, 0);
            comp.SetStretchType(eCompStretchType.eSquareRoot, 0);

            int bytesPerLine = 0;
            byte[] bits = comp.GetDIBits(100, 200, 140, 230, 4, 3, ref bytesPerLine, Color.White);

            Assert.Equal(16, bytesPerLine);
            Assert.Equal(48, bits.Length);
            for (int k = 0; k < 12; k++)
            {
                int j = k % 6;
                // Blue: sqrt(j^2 / 25); green: 100..151 cut; red: 50..100 cut, linear.
                byte[] bgra = { (byte)(51 * j), (byte)Math.Max(0, Math.Min(255, 50 * k - 50)), (byte)(255 - 51 * j), 255 };
                Assert.Equal(bgra, bits.Skip(4 * k).Take(4).ToArray());
            }
        }

        [Fact]
        public void GrayModeShowsChannel0InAllThreeAndTheBackgroundOutsideItsBand()
        {
            XDMBand[] bands = Bands(2, (b, k) => b == 0 ? 20 * k : 255);
            XDMComposite comp = GrayOf(bands[0]);
            comp.SetBand(ref bands[1], 1);

            // Two 10 m pixels west of the band, then its top row; the cut is 0..255 until set.
            int bytesPerLine = 0;
            byte[] bits = comp.GetDIBits(80, 220, 140, 230, 6, 1, ref bytesPerLine, Color.FromArgb(10, 20, 30, 40));

            Assert.Equal(new byte[] { 40, 30, 20, 10, 40, 30, 20, 10, 0, 0, 0, 255, 20, 20, 20, 255, 40, 40, 40, 255, 60, 60, 60, 255 }, bits);
        }

        [Fact]
        public void NoBitsWithoutABandForEachShownChannelOrWithoutPixels()
        {
            XDMBand[] bands = Bands(1, (b, k) => k);
            XDMComposite comp = new XDMComposite();
            comp.SetBand(ref bands[0], 0);
            int bytesPerLine = -1;

            Assert.Null(comp.GetDIBits(100, 200, 140, 230, 4, 3, ref bytesPerLine, Color.Black));
            comp.Mode = eCompMode.COMP_GRAY;
            Assert.Null(comp.GetDIBits(100, 200, 140, 230, 0, 3, ref bytesPerLine, Color.Black));
            Assert.Equal(-1, bytesPerLine);
            Assert.NotNull(comp.GetDIBits(100, 200, 140, 230, 4, 3, ref bytesPerLine, Color.Black));
            comp.Dispose();
            Assert.Null(comp.GetBand(0));
            Assert.Null(comp.GetDIBits(100, 200, 140, 230, 4, 3, ref bytesPerLine, Color.Black));
        }

        [Fact]
        public void GaussianCutsEqualizationAndTheVisibleCoverageFollowTheStatistics()
        {
            // Band 0: six 0s then six 100s (mean 50, standard deviation 50); band 1: k; band 2:
            // two 0s, two 1s and eight 2s.
            XDMBand[] bands = Bands(3, (b, k) => b == 0 ? (k < 6 ? 0 : 100) : b == 1 ? k : (k < 2 ? 0 : k < 4 ? 1 : 2));
            XDMComposite comp = GrayOf(bands[0]);

            comp.SetCutType(eCompCutType.eGaussian95, 0);
            Assert.Equal(new byte[] { 62, 62, 62, 62, 62, 62, 193, 193, 193, 193, 193, 193 }, Blue(comp, 200, 3));
            comp.SetCutType(eCompCutType.eGaussian98, 0);
            Assert.Equal(new byte[] { 73, 73, 73, 73, 73, 73, 182, 182, 182, 182, 182, 182 }, Blue(comp, 200, 3));

            // The top row's cut: 0..11 over the whole band, 0..3 over the window alone.
            comp.SetBand(ref bands[1], 0);
            comp.SetCutType(eCompCutType.eMinMax, 0);
            Assert.Equal(new byte[] { 0, 23, 46, 70 }, Blue(comp, 220, 1));
            comp.SetStretchCoverage(eCompStretchCoverage.eVisible, 0);
            Assert.Equal(new byte[] { 0, 85, 170, 255 }, Blue(comp, 220, 1));

            // 1 stands a fifth of the way from the 0s to the rest.
            comp.SetBand(ref bands[2], 0);
            comp.SetStretchCoverage(eCompStretchCoverage.STRETCH_BAND_INDEPENDENT, 0);
            comp.SetStretchType(eCompStretchType.eEqualize, 0);
            Assert.Equal(new byte[] { 0, 0, 51, 51, 255, 255, 255, 255, 255, 255, 255, 255 }, Blue(comp, 200, 3));
        }

        [Fact]
        public void OutputRangeThenContrastBrightnessAndColourBalanceGiveTheBytes()
        {
            XDMComposite comp = GrayOf(Bands(1, (b, k) => k < 6 ? 0 : 255)[0]);
            comp.SetIntensity000(100, 0);
            comp.SetIntensity255(155, 0);
            comp.SetContrast(100);
            comp.SetBrightness(10);
            comp.SetColorBalance(5, 0, -5);

            int bytesPerLine = 0;
            byte[] bits = comp.GetDIBits(100, 200, 140, 230, 4, 3, ref bytesPerLine, Color.Black);

            // 0 -> 100 -> 128 + 2 (100 - 128) = 72 -> 82; 255 -> 155 -> 182 -> 192; then blue -5, red +5.
            Assert.Equal(new byte[] { 77, 82, 87, 255 }, bits.Take(4).ToArray());
            Assert.Equal(new byte[] { 187, 192, 197, 255 }, bits.Skip(44).ToArray());
        }

        [Fact]
        public unsafe void ManagerHitTestGivesTheLastAddedCompositeUnderThePoint()
        {
            XDMBand[] bands = Bands(2, (b, k) => k);
            bands[1].SetBoundRect(130, 170, 200, 230, 4, 3);
            XDMComposite west = GrayOf(bands[0]);
            XDMComposite east = GrayOf(bands[1]);
            XDMComposite none = null;
            // The manager that a native layer owns.
            void* native = Module1.@new((ulong)sizeof(Elnovex.XDL.RS.XDMCompManager));
            try
            {
                XDMCompManager manager = new XDMCompManager(new IntPtr(native));
                Assert.True(manager.AddXDMComposite(ref west));
                Assert.True(manager.AddXDMComposite(ref east));
                Assert.False(manager.AddXDMComposite(ref none));

                Assert.True(manager.HitTest(105, 225).GetBand(0).IsEqual(bands[0]));
                Assert.True(manager.HitTest(135, 205).GetBand(0).IsEqual(bands[1]));
                Assert.Null(manager.HitTest(175, 225));
                Assert.Null(manager.HitTest(105, 235));
                east.Dispose();
                Assert.True(manager.HitTest(135, 205).GetBand(0).IsEqual(bands[0]));

                XDMCompManager missing = new XDMCompManager(IntPtr.Zero);
                Assert.False(missing.AddXDMComposite(ref west));
                Assert.Null(missing.HitTest(105, 225));
            }
            finally
            {
                Module1.delete(native, (ulong)sizeof(Elnovex.XDL.RS.XDMCompManager));
            }
        }
    }
}
