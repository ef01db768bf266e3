/*
 * Checks two NGR pieces: a frame capture buffer that wraps another buffer's native object without
 * owning its pixels, and Delaunay triangulation that returns triangles as vertex-index triples
 * together with WKT.
 */
using System;
using System.Linq;
using Elnovex.NXDL;
using Elnovex.NXDL.NGR;
using Xunit;

namespace Elnovex.Tests
{
    /// <summary>
    /// Part 003: frame capture and triangulation.
    /// </summary>
    public class NgrTests
    {
        [Fact]
        public void BorrowedBufferIsNeverFreed()
        {
            XFrameCaptureBuffer owner = new XFrameCaptureBuffer();
            owner.SetSize(4, 2, true);
            IntPtr pixels = owner.RGBPtr;

            // This buffer borrows the owner's native object, so releasing it must leave the
            // owner's pixel pointer and line size intact.
            XFrameCaptureBuffer borrowed = new XFrameCaptureBuffer(owner.GetNativeFBO());
            borrowed.Release();
            Assert.Equal(pixels, owner.RGBPtr);
            Assert.Equal(24, owner.RGBDataLineSize);
            owner.Release();
        }

        [Fact]
        public void DelaunayTrianglesCoverTheHullAndSkipRepeats()
        {
            XVertex3d[] square = { new XVertex3d(0, 0, 0), new XVertex3d(2, 0, 0), new XVertex3d(2, 2, 0), new XVertex3d(0, 2, 0), new XVertex3d(1, 1, 5), new XVertex3d(0, 0, 0) };
            XVertex3d[] triangles = null;
            string wkt = null;
            // The repeat of vertex 0 is skipped, so the four corners plus the centre (index 4)
            // make four triangles covering the 2 x 2 square. Each triangle's x, y and z hold
            // indices into the input array.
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
            // Collinear points form no triangle, which gives false, an empty array and
            // MULTIPOLYGON EMPTY.
            Assert.False(XGraphics.TriangulateDelaunay(line, ref triangles, ref wkt));
            Assert.Empty(triangles);
            Assert.Equal("MULTIPOLYGON EMPTY", wkt);
        }
    }
}
