// Stand-in for the native core's raster band (Elnovex.XDL.RS.XDMBand, and the in-memory band
// XDMBand2DMem built on it). A band's pixels, size, data type, upper-left corner, pixel sizes and
// spatial reference live in NativeHeap's table as an RsBand, reached through RsBand.Of(band): the
// one place where other stand-ins read or fill a band. Module1's band functions give the meaning
// their managed callers give them, whatever their names say.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Elnovex.XDL;
using Elnovex.XDL.CC;
using Elnovex.XDL.RS;

namespace Elnovex.XDL
{
    /// <summary>
    /// The base of the native objects that wrappers hand over to the library.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    public struct XObject
    {
        public long Reserved;
    }
}

namespace Elnovex.XDL.RS
{
    /// <summary>
    /// The native band, as large as the smallest block a band class allocates.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 9000)]
    public struct XDMBand
    {
        public long Reserved;
    }

    [StructLayout(LayoutKind.Sequential, Size = 9048)]
    public struct XDMBand2DMem
    {
        public XDMBand Band;
    }

    /// <summary>
    /// A band's state: XSize x YSize pixels held as doubles, row by row from the top, in one data
    /// type (eDataType numbering, as XGrid; in a complex band, the type of each of a pixel's two
    /// parts), placed on the map by the upper-left corner and the pixel sizes (north up: y falls
    /// by YPixelSize a row).
    /// </summary>
    internal sealed unsafe class RsBand
    {
        internal int XSize;
        internal int YSize;
        internal int DataType = 8;
        internal double[] Pixels = new double[0];
        /// <summary>
        /// The imaginary parts of a complex band, laid out as Pixels (which hold the real parts);
        /// null for a real band.
        /// </summary>
        internal double[] Imag;
        internal double ULX;
        internal double ULY;
        internal double XPixelSize = 1.0;
        internal double YPixelSize = 1.0;
        /// <summary>
        /// What a processing band keeps besides its pixels (RS.Process.cs).
        /// </summary>
        internal object Process;
        /// <summary>
        /// The band's own spatial reference block, made on first use, freed with the band.
        /// </summary>
        private XSpatialReference* m_pSR;

        internal static RsBand Of(XDMBand* band)
        {
            return NativeHeap.State<RsBand>(band);
        }

        internal XSpatialReference* SR
        {
            get
            {
                if (m_pSR == null)
                {
                    m_pSR = (XSpatialReference*)NativeHeap.Allocate((ulong)sizeof(XSpatialReference));
                }
                return m_pSR;
            }
        }

        /// <summary>
        /// The value at column x, row y; 1.7E+308 outside the band, as for a missing band.
        /// </summary>
        internal double this[int x, int y]
        {
            get
            {
                return (x < 0 || y < 0 || x >= XSize || y >= YSize) ? 1.7E+308 : Pixels[y * XSize + x];
            }
            set
            {
                Pixels[y * XSize + x] = value;
            }
        }

        /// <summary>
        /// The imaginary part at column x, row y: 0 in a real band.
        /// </summary>
        internal double Im(int x, int y)
        {
            return Imag == null ? 0.0 : Imag[y * XSize + x];
        }

        /// <summary>
        /// The world rectangle the bands cover together; with no band, minx and miny stay
        /// double.MaxValue and maxx and maxy double.MinValue.
        /// </summary>
        internal static void Cover(IEnumerable<RsBand> bands, out double minx, out double miny, out double maxx, out double maxy)
        {
            minx = miny = double.MaxValue;
            maxx = maxy = double.MinValue;
            foreach (RsBand b in bands)
            {
                minx = Math.Min(minx, b.ULX);
                maxx = Math.Max(maxx, b.ULX + b.XSize * b.XPixelSize);
                miny = Math.Min(miny, b.ULY - b.YSize * b.YPixelSize);
                maxy = Math.Max(maxy, b.ULY);
            }
        }

        /// <summary>
        /// The pixel (column, row) whose area holds the world point (x, y); false outside the band.
        /// </summary>
        internal bool PixelAt(double x, double y, out int col, out int row)
        {
            double c = Math.Floor((x - ULX) / XPixelSize);
            double r = Math.Floor((ULY - y) / YPixelSize);
            bool inside = c >= 0 && r >= 0 && c < XSize && r < YSize;
            col = inside ? (int)c : -1;
            row = inside ? (int)r : -1;
            return inside;
        }

        internal void Place(double ulx, double uly, double psx, double psy)
        {
            ULX = ulx;
            ULY = uly;
            XPixelSize = psx;
            YPixelSize = psy;
        }

        /// <summary>
        /// A new size; the pixels both sizes share keep their values (both parts), the others are
        /// zero.
        /// </summary>
        internal void Resize(int nx, int ny)
        {
            nx = Math.Max(nx, 0);
            ny = Math.Max(ny, 0);
            Pixels = Resized(Pixels, nx, ny);
            Imag = Imag == null ? null : Resized(Imag, nx, ny);
            XSize = nx;
            YSize = ny;
        }

        private double[] Resized(double[] values, int nx, int ny)
        {
            double[] pixels = new double[nx * ny];
            for (int y = 0; y < Math.Min(ny, YSize); y++)
            {
                Array.Copy(values, y * XSize, pixels, y * nx, Math.Min(nx, XSize));
            }
            return pixels;
        }

        internal void Free()
        {
            NativeHeap.Free(m_pSR);
            m_pSR = null;
        }
    }
}

internal unsafe partial class Module1
{
    internal static XDMBand2DMem* CloneMemBand(XDMBand2DMem* p)
    {
        RsBand.Of((XDMBand*)p);
        return p;
    }

    /// <summary>
    /// Hands the object over to the library's map of raster objects; the wrapper that registered
    /// it frees it (DeleteBand), so there is nothing to count here.
    /// </summary>
    internal static void ReleaseObject(XObject* p)
    {
    }

    internal static void DeleteBand(XDMBand* band)
    {
        RsBand.Of(band).Free();
        NativeHeap.Free(band);
    }

    internal static void SetBandWindow(XDMBand* band, double minx, double maxx, double miny, double maxy, int nXSize, int nYSize)
    {
        RsBand b = RsBand.Of(band);
        b.Place(minx, maxy, (maxx - minx) / nXSize, (maxy - miny) / nYSize);
        b.Resize(nXSize, nYSize);
    }

    /// <summary>
    /// The rectangle with these pixel sizes; the band takes as many pixels as fit in it.
    /// </summary>
    internal static void SetBandTransform(XDMBand* band, double minx, double maxx, double miny, double maxy, double psx, double psy)
    {
        RsBand b = RsBand.Of(band);
        b.Place(minx, maxy, psx, psy);
        b.Resize((int)Math.Round((maxx - minx) / psx), (int)Math.Round((maxy - miny) / psy));
    }

    /// <summary>
    /// XDMBand.RemoveGISAt and RemoveAllGIS: a stand-in band holds no vector (GIS) overlays, so
    /// there is nothing to remove.
    /// </summary>
    internal static void SetBandIndex(XDMBand* band, int index)
    {
    }

    internal static void ResetBand(XDMBand* band)
    {
    }

    /// <summary>
    /// XDMBand.ForceFreeTempMemory: a stand-in band keeps no temporary memory.
    /// </summary>
    internal static void SetBandForceFreeTempMemory(XDMBand* band, bool value)
    {
    }

    /// <summary>
    /// XDMBand.IsDataTypeComplex: whether the band keeps imaginary parts.
    /// </summary>
    internal static bool IsBandComplex(XDMBand* band)
    {
        return RsBand.Of(band).Imag != null;
    }

    internal static double GetBandValue(XDMBand* band, int x, int y)
    {
        return RsBand.Of(band)[x, y];
    }

    // XDMBand.ULX, ULY, XPixelSize and YPixelSize read these four.
    internal static double GetBandULX(XDMBand* band) => RsBand.Of(band).ULX;

    internal static double GetBandULY(XDMBand* band) => RsBand.Of(band).ULY;

    internal static double GetBandXPixelSize(XDMBand* band) => RsBand.Of(band).XPixelSize;

    internal static double GetBandYPixelSize(XDMBand* band) => RsBand.Of(band).YPixelSize;

    internal static void SetBandULX(XDMBand* band, double value) => RsBand.Of(band).ULX = value;

    internal static void SetBandULY(XDMBand* band, double value) => RsBand.Of(band).ULY = value;

    internal static void SetBandXPixelSize(XDMBand* band, double value) => RsBand.Of(band).XPixelSize = value;

    internal static void SetBandYPixelSize(XDMBand* band, double value) => RsBand.Of(band).YPixelSize = value;

    internal static int GetBandXSize(XDMBand* band) => RsBand.Of(band).XSize;

    internal static int GetBandYSize(XDMBand* band) => RsBand.Of(band).YSize;

    internal static void SetBandXSize(XDMBand* band, int value) => RsBand.Of(band).Resize(value, RsBand.Of(band).YSize);

    internal static void SetBandYSize(XDMBand* band, int value) => RsBand.Of(band).Resize(RsBand.Of(band).XSize, value);

    internal static XSpatialReference* GetBandSpatialRef(XDMBand* band) => RsBand.Of(band).SR;

    internal static void SetBandSpatialRefValue(XDMBand* band, XSpatialReference* pSR) => CcNative.SRCopy(RsBand.Of(band).SR, pSR);
}
