using System;
using System.Drawing;
using System.Linq;
using Elnovex.NXDL;
using Elnovex.NXDL.NGR;
using Xunit;
using GR = Elnovex.XDL.GR.Native;

namespace Elnovex.Tests
{
    /// <summary>
    /// Part 003: frame capture, textures, text printing and triangulation. GR.LiveObjects counts
    /// the native graphics objects not yet deleted; only these tests make them.
    /// </summary>
    public class NgrTests
    {
        [Fact]
        public void CaptureBufferHoldsThePixelsOfItsSizeAndFreesThemOnce()
        {
            int live = GR.LiveObjects;
            XFrameCaptureBuffer fbo = new XFrameCaptureBuffer(XFrameCaptureBuffer.eCaptureMode.MANUAL, false, false, 1, 4);
            fbo.SetSize(5, 3, true);
            // 5 pixels a line, each line at a 4-byte step: RGB 15 -> 16 bytes, gray 5 -> 8,
            // positions (3 floats) 60.
            Assert.Equal(16, fbo.RGBDataLineSize);
            Assert.Equal(8, fbo.DataLineSize);
            Assert.Equal(60, fbo.PosDataLineSize);
            Assert.True(fbo.Capture(true, true, true));
            Assert.True(fbo.Captured);
            Assert.NotEqual(IntPtr.Zero, fbo.RGBPtr);
            Assert.NotEqual(IntPtr.Zero, fbo.GrayscalePtr);
            Assert.Equal(live + 1, GR.LiveObjects);
            fbo.Release();
            fbo.Release();
            Assert.Equal(live, GR.LiveObjects);
        }

        [Fact]
        public void BorrowedBufferIsNeverFreed()
        {
            XFrameCaptureBuffer owner = new XFrameCaptureBuffer();
            owner.SetSize(4, 2, true);
            IntPtr pixels = owner.RGBPtr;
            int live = GR.LiveObjects;

            XFrameCaptureBuffer borrowed = new XFrameCaptureBuffer(owner.GetNativeFBO());
            borrowed.Release();
            Assert.Equal(live, GR.LiveObjects);
            Assert.Equal(pixels, owner.RGBPtr);
            Assert.Equal(24, owner.RGBDataLineSize);
            owner.Release();
            Assert.Equal(live - 1, GR.LiveObjects);
        }

        [Fact]
        public void ReleasedBufferGivesDefaultsAndIgnoresCalls()
        {
            XFrameCaptureBuffer fbo = new XFrameCaptureBuffer(XFrameCaptureBuffer.eCaptureMode.BASE, false, false);
            fbo.CapturePosition = true;
            fbo.SetSize(4, 4, true);
            Assert.True(fbo.Capture(true, false, true));
            fbo.Release();

            fbo.SetSize(8, 8, true);
            Assert.False(fbo.Capture(true, true, true));
            Assert.False(fbo.Captured);
            Assert.False(fbo.CapturePosition);
            Assert.True(fbo.VerticalFlip);
            Assert.Equal(IntPtr.Zero, fbo.RGBPtr);
            Assert.Equal(0u, fbo.ColorTextureID);
            Assert.Null(fbo.CopyColorTexture());
            Assert.False(fbo.BeginPixelProcessingMode(false));
        }

        [Fact]
        public void CopiedTexturesBelongToTheirWrappers()
        {
            XFrameCaptureBuffer fbo = new XFrameCaptureBuffer();
            fbo.SetSize(2, 2, true);
            Assert.True(fbo.Capture(true, true, false));
            int live = GR.LiveObjects;
            XTexture color = fbo.CopyColorTexture();
            XResourceObject gray = fbo.CopyGrayscaleTexture();
            Assert.Equal(live + 2, GR.LiveObjects);
            color.Release();
            color.Release();
            gray.Release();
            Assert.Equal(live, GR.LiveObjects);
            fbo.Release();
        }

        [Fact]
        public void TextPrinterKeepsOneNativePrinter()
        {
            int live = GR.LiveObjects;
            using (XTextPrinter printer = new XTextPrinter())
            using (Font font = new Font(FontFamily.GenericSansSerif, 12))
            {
                Assert.True(printer.Initialize(font));
                Assert.True(printer.Initialize(font, true));
                Assert.Equal(live + 1, GR.LiveObjects);
                Assert.False(printer.Initialize(null));
                Assert.Equal(live, GR.LiveObjects);
            }
            Assert.Equal(live, GR.LiveObjects);
        }

        [Fact]
        public void DelaunayTrianglesCoverTheHullAndSkipRepeats()
        {
            XVertex3d[] square = { new XVertex3d(0, 0, 0), new XVertex3d(2, 0, 0), new XVertex3d(2, 2, 0), new XVertex3d(0, 2, 0), new XVertex3d(1, 1, 5), new XVertex3d(0, 0, 0) };
            XVertex3d[] triangles = null;
            string wkt = null;
            Assert.True(XGraphics.TriangulateDelaunay(square, ref triangles, ref wkt));
            Assert.Equal(4, triangles.Length);
            double area = triangles.Sum(t =>
            {
                XVertex3d a = square[(int)t.x], b = square[(int)t.y], c = square[(int)t.z];
                return Math.Abs((b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x)) / 2;
            });
            Assert.Equal(4.0, area, 12);
            Assert.All(triangles, t => Assert.Contains(4.0, new[] { t.x, t.y, t.z }));
            Assert.StartsWith("MULTIPOLYGON (((", wkt);

            XVertex3d[] line = { new XVertex3d(0, 0, 0), new XVertex3d(1, 1, 0), new XVertex3d(2, 2, 0) };
            Assert.False(XGraphics.TriangulateDelaunay(line, ref triangles, ref wkt));
            Assert.Empty(triangles);
            Assert.Equal("MULTIPOLYGON EMPTY", wkt);
        }
    }
}
