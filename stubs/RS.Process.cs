// Stand-in for the native core's band processors (Elnovex.XDL.RS.XDMBandFlip ... XDMBandUnSuperClass,
// the mask and raster-to-vector blocks). Each processor is a band (RsBand) whose pixels are
// computed, in the plainest form of what its name and parameters say, from its source bands when
// its parameters are set (SetBandParam) or when its compute step runs: flip, rotate, resize and
// affine transform (nearest pixel, bilinear or cubic convolution as ResampleMethod says), tile
// merge, points to grid, data-type conversion, complex parts, binary, 3 x 3 filters, band math
// (expressions through System.Data), mask, index transform, fusion, sharpening (Brovey, IHS, PCA),
// enhancement (min/max or Gaussian cut), cumulative histogram matching, plateau equalization,
// multi-scale tone compression, GIS classes, land cover, regions, rivers, change detection,
// supervised classification and clustering; geocorrection (the GCP sets' first-order warp:
// WarpMethod has no setter) and map conversion (into OutSR through the coordinate transforms)
// sample the source on a new grid; the topographic model shades the DEM by the sun; shadow
// enhancement gives the source's darker class (Otsu's threshold) the mean and spread of the
// brighter. Epipolar images, the epipolar DEM and SAR slant to ground need sensor models that are
// not here: they refuse.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Elnovex.XDL;
using Elnovex.XDL.CC;
using Elnovex.XDL.RS;
using N = Elnovex.NXDL.NRS;
using NCC = Elnovex.NXDL.NCC;
using XVertex2d = Elnovex.NXDL.XVertex2d;
using XVertex3d = Elnovex.NXDL.XVertex3d;

namespace Elnovex.XDL.RS
{
    [StructLayout(LayoutKind.Sequential, Size = 9584)] public struct XDMBandAffineTransform { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 9192)] public struct XDMBandChangeDetect { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 9368)] public struct XDMBandChangeDetectSig { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 9552)] public struct XDMBandChangeDetectSpecAng { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 9168)] public struct XDMBandComplex { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 9072)] public struct XDMBandConvDataType { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 9000)] public struct XDMBandData2Binary { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 9152)] public struct XDMBandData2GIS { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 9408)] public struct XDMBandEnhance { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 11744)] public struct XDMBandEpipolar { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 12064)] public struct XDMBandEpipolarDEM { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 9056)] public struct XDMBandFlip { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 10552)] public struct XDMBandFusion { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 9448)] public struct XDMBandGeoCorrect { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 9744)] public struct XDMBandHDRC { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 11096)] public struct XDMBandHistogramMatching { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 10768)] public struct XDMBandImageSharpen { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 9456)] public struct XDMBandIndexTrans { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 10880)] public struct XDMBandLandCover2GIS { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 9304)] public struct XDMBandMapConv { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 9152)] public struct XDMBandMask { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 9280)] public struct XDMBandMath { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 9712)] public struct XDMBandPointsToGrid { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 9072)] public struct XDMBandRegionGen { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 9032)] public struct XDMBandResize { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 9056)] public struct XDMBandRiverDetect { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 9080)] public struct XDMBandRotate { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 9040)] public struct XDMBandSarS2G { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 9192)] public struct XDMBandSpatialFilter { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 9688)] public struct XDMBandSuperClass { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 9184)] public struct XDMBandTileMerge { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 9016)] public struct XDMBandTopoModel { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 50328)] public struct XDMBandUnSuperClass { public XDMBand Band; }
    [StructLayout(LayoutKind.Sequential, Size = 152)] public struct XMask { public int Mode; }
    [StructLayout(LayoutKind.Sequential, Size = 144)] public struct XRas2Vec { public long Reserved; }

    /// <summary>
    /// Colour tables, numbered as eColorTable.
    /// </summary>
    public enum _XCOLORTABLE
    {
        Gray = 0,
        Rainbow = 1,
        RedBlue = 2
    }

    /// <summary>
    /// What a processing band keeps besides its pixels: its parameters, the bands handed to it,
    /// the colours and statistics of its compute step.
    /// </summary>
    internal sealed class RsProcess
    {
        internal object Param;
        /// <summary>
        /// The mosaic manager a mosaic band belongs to (RSEX.cs).
        /// </summary>
        internal object Mosaic;
        internal readonly List<IntPtr> Bands = new List<IntPtr>();
        internal readonly Dictionary<uint, uint> Colors = new Dictionary<uint, uint>();
        internal readonly Dictionary<uint, long> Counts = new Dictionary<uint, long>();
        internal double Min, Max;
        internal bool Done;
        internal long[] Population;
        internal double[,] Sum, Sum2;

        internal static unsafe RsProcess Of(void* band)
        {
            RsBand b = RsBand.Of((XDMBand*)band);
            return (RsProcess)(b.Process ?? (b.Process = new RsProcess()));
        }
    }
}

internal unsafe partial class Module1
{
    private static T* Processor<T>(T* p) where T : unmanaged
    {
        RsProcess.Of(p);
        return p;
    }

    internal static XDMBandAffineTransform* CloneAffineTransform(XDMBandAffineTransform* p) => Processor(p);
    internal static XDMBandChangeDetect* CloneChangeDetect(XDMBandChangeDetect* p) => Processor(p);
    internal static XDMBandChangeDetectSig* CloneChangeSignature(XDMBandChangeDetectSig* p) => Processor(p);
    internal static XDMBandChangeDetectSpecAng* CloneSpecAng(XDMBandChangeDetectSpecAng* p) => Processor(p);
    internal static XDMBandComplex* CloneComplex(XDMBandComplex* p) => Processor(p);
    internal static XDMBandConvDataType* CloneConvDataType(XDMBandConvDataType* p) => Processor(p);
    internal static XDMBandData2Binary* CloneBinaryData(XDMBandData2Binary* p) => Processor(p);
    internal static XDMBandData2GIS* CloneGisData(XDMBandData2GIS* p) => Processor(p);
    internal static XDMBandEnhance* CloneEnhance(XDMBandEnhance* p) => Processor(p);
    internal static XDMBandEpipolar* CloneEpipolar(XDMBandEpipolar* p) => Processor(p);
    internal static XDMBandEpipolarDEM* CloneEpipolarDem(XDMBandEpipolarDEM* p) => Processor(p);
    internal static XDMBandFlip* CloneFlip(XDMBandFlip* p) => Processor(p);
    internal static XDMBandFusion* CloneFusion(XDMBandFusion* p) => Processor(p);
    internal static XDMBandGeoCorrect* CloneGeoCorrect(XDMBandGeoCorrect* p) => Processor(p);
    internal static XDMBandHDRC* CloneHdr(XDMBandHDRC* p) => Processor(p);
    internal static XDMBandHistogramMatching* CloneHistogramMatching(XDMBandHistogramMatching* p) => Processor(p);
    internal static XDMBandIndexTrans* CloneIndexTrans(XDMBandIndexTrans* p) => Processor(p);
    internal static XDMBandLandCover2GIS* CloneLandCover(XDMBandLandCover2GIS* p) => Processor(p);
    internal static XDMBandMapConv* CloneMapConv(XDMBandMapConv* p) => Processor(p);
    internal static XDMBandMask* CloneBandMask(XDMBandMask* p) => Processor(p);
    internal static XDMBandMath* CloneMath(XDMBandMath* p) => Processor(p);
    internal static XDMBandPointsToGrid* ClonePointsToGrid(XDMBandPointsToGrid* p) => Processor(p);
    internal static XDMBandRegionGen* CloneRegionGen(XDMBandRegionGen* p) => Processor(p);
    internal static XDMBandResize* CloneResize(XDMBandResize* p) => Processor(p);
    internal static XDMBandRiverDetect* CloneRiverDetect(XDMBandRiverDetect* p) => Processor(p);
    internal static XDMBandRotate* CloneRotate(XDMBandRotate* p) => Processor(p);
    internal static XDMBandSarS2G* CloneSarS2G(XDMBandSarS2G* p) => Processor(p);
    internal static XDMBandSpatialFilter* CloneSpatialFilter(XDMBandSpatialFilter* p) => Processor(p);
    internal static XDMBandSuperClass* CloneSuperClass(XDMBandSuperClass* p) => Processor(p);
    internal static XDMBandTileMerge* CloneTileMerge(XDMBandTileMerge* p) => Processor(p);
    internal static XDMBandTopoModel* CloneTopoModel(XDMBandTopoModel* p) => Processor(p);
    internal static XDMBandUnSuperClass* CloneUnSuperClass(XDMBandUnSuperClass* p) => Processor(p);
    internal static Elnovex.XDL.RSEX.XDMBandShadowEnhance* CloneShadowEnhance(Elnovex.XDL.RSEX.XDMBandShadowEnhance* p) => Processor(p);

    /// <summary>
    /// A sharpening band that takes over the master's parameters, if there is one.
    /// </summary>
    internal static XDMBandImageSharpen* CopySharpenSettings(XDMBandImageSharpen* p, XDMBandImageSharpen* master)
    {
        RsProcess.Of(p).Param = master == null ? null : RsProcess.Of(master).Param;
        return p;
    }

    internal static XMask* CloneMask(XMask* p) => p;

    internal static XRas2Vec* CloneRas2Vec(XRas2Vec* p) => p;

    internal static void DeleteRas2Vec(XRas2Vec* p) => NativeHeap.Free(p);

    // ---- sources and outputs ----

    private static RsBand Source(N.XDMBand band)
    {
        return (band == null || band.GetNativePtr() == IntPtr.Zero) ? null : RsBand.Of((XDMBand*)band.GetNativePtr());
    }

    private static RsBand[] Sources(IEnumerable bands)
    {
        List<RsBand> list = new List<RsBand>();
        foreach (object band in bands ?? new ArrayList())
        {
            RsBand b = Source(band as N.XDMBand);
            if (b == null)
            {
                return null;
            }
            list.Add(b);
        }
        return list.Count == 0 ? null : list.ToArray();
    }

    /// <summary>
    /// The output takes nx x ny pixels over the source's rectangle, its data type and spatial
    /// reference.
    /// </summary>
    private static RsBand Output(RsBand o, RsBand s, int nx, int ny)
    {
        o.XSize = nx;
        o.YSize = ny;
        o.Pixels = new double[nx * ny];
        o.DataType = s.DataType;
        o.Place(s.ULX, s.ULY, s.XPixelSize * s.XSize / Math.Max(nx, 1), s.YPixelSize * s.YSize / Math.Max(ny, 1));
        CcNative.SRCopy(o.SR, s.SR);
        return o;
    }

    /// <summary>
    /// Each output pixel (column, row) from value(column, row); false without a source.
    /// </summary>
    private static bool Map(RsBand o, RsBand s, Func<int, int, double> value)
    {
        if (s == null)
        {
            return false;
        }
        Output(o, s, s.XSize, s.YSize);
        for (int y = 0; y < o.YSize; y++)
        {
            for (int x = 0; x < o.XSize; x++)
            {
                o[x, y] = value(x, y);
            }
        }
        return true;
    }

    /// <summary>
    /// Each output pixel takes the source sampled at where(column, row) (source pixel centres at
    /// whole numbers), or blank outside the source or where where gives null.
    /// </summary>
    private static bool Warp(RsBand o, RsBand s, int nx, int ny, double blank, N.eResampleMethod method, Func<int, int, double[]> where)
    {
        if (s == null || nx <= 0 || ny <= 0)
        {
            return false;
        }
        Output(o, s, nx, ny);
        for (int y = 0; y < ny; y++)
        {
            for (int x = 0; x < nx; x++)
            {
                double[] at = where(x, y);
                double v = at == null ? 1.7E+308 : Sample(s, at[0], at[1], method);
                o[x, y] = v == 1.7E+308 ? blank : v;
            }
        }
        return true;
    }

    /// <summary>
    /// The source at (fx, fy), pixel centres at whole numbers: the nearest pixel, or the 2 x 2
    /// (bilinear) or 4 x 4 (cubic convolution) neighbours weighted by distance, edge pixels
    /// repeated; 1.7E+308 where the nearest pixel is outside the band.
    /// </summary>
    private static double Sample(RsBand s, double fx, double fy, N.eResampleMethod method)
    {
        double nearest = s[(int)Math.Floor(fx + 0.5), (int)Math.Floor(fy + 0.5)];
        if (method == N.eResampleMethod.NearestNeighbor || nearest == 1.7E+308)
        {
            return nearest;
        }
        bool cubic = method == N.eResampleMethod.CubicConvolution;
        int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy), first = cubic ? -1 : 0, last = cubic ? 2 : 1;
        double v = 0;
        for (int j = first; j <= last; j++)
        {
            for (int i = first; i <= last; i++)
            {
                double w = Kernel(cubic, fx - x0 - i) * Kernel(cubic, fy - y0 - j);
                v += w * s[Math.Max(0, Math.Min(s.XSize - 1, x0 + i)), Math.Max(0, Math.Min(s.YSize - 1, y0 + j))];
            }
        }
        return v;
    }

    /// <summary>
    /// The weight of a neighbour at distance d: linear, or Keys' cubic convolution (a = -0.5).
    /// </summary>
    private static double Kernel(bool cubic, double d)
    {
        d = Math.Abs(d);
        if (!cubic)
        {
            return Math.Max(0, 1 - d);
        }
        return d <= 1 ? (1.5 * d - 2.5) * d * d + 1 : d < 2 ? ((-0.5 * d + 2.5) * d - 4) * d + 2 : 0;
    }

    /// <summary>
    /// The rectangle (minx, miny, maxx, maxy) that toMap gives the source's border, walked at its
    /// pixel corners ((column, row), corners at whole numbers); points toMap gives null for are left
    /// out.
    /// </summary>
    private static double[] Bounds(RsBand s, Func<double, double, double[]> toMap)
    {
        double[] bound = { double.MaxValue, double.MaxValue, double.MinValue, double.MinValue };
        for (int r = 0; r <= s.YSize; r++)
        {
            for (int c = 0; c <= s.XSize; c += r == 0 || r == s.YSize || c == s.XSize ? 1 : s.XSize)
            {
                double[] at = toMap(c, r);
                if (at != null)
                {
                    bound = new[] { Math.Min(bound[0], at[0]), Math.Min(bound[1], at[1]), Math.Max(bound[2], at[0]), Math.Max(bound[3], at[1]) };
                }
            }
        }
        return bound;
    }

    /// <summary>
    /// A north-up grid of psx x psy pixels over the rectangle (minx, miny, maxx, maxy), each pixel
    /// sampled from the source where toSource puts its centre ((column, row), corners at whole
    /// numbers); false without a source, pixel sizes or rectangle.
    /// </summary>
    private static bool Regrid(RsBand o, RsBand s, double[] bound, double psx, double psy, double blank, N.eResampleMethod method, Func<double, double, double[]> toSource)
    {
        if (s == null || !(psx > 0 && psy > 0 && bound[2] > bound[0] && bound[3] > bound[1]))
        {
            return false;
        }
        int nx = (int)Math.Ceiling((bound[2] - bound[0]) / psx - 1E-9), ny = (int)Math.Ceiling((bound[3] - bound[1]) / psy - 1E-9);
        if (!Warp(o, s, nx, ny, blank, method, (x, y) =>
        {
            double[] at = toSource(bound[0] + (x + 0.5) * psx, bound[3] - (y + 0.5) * psy);
            return at == null ? null : new[] { at[0] - 0.5, at[1] - 0.5 };
        }))
        {
            return false;
        }
        o.Place(bound[0], bound[3], psx, psy);
        return true;
    }

    private static double[] Rotated(double x, double y, double cx, double cy, double angle)
    {
        double dx = x - cx, dy = y - cy, cos = Math.Cos(angle), sin = Math.Sin(angle);
        return new[] { cx + dx * cos - dy * sin, cy + dx * sin + dy * cos };
    }

    private static void TypeRange(int type, out double min, out double max)
    {
        double[] ranges = { 0, 255, -128, 127, 0, 65535, -32768, 32767, 0, uint.MaxValue, int.MinValue, int.MaxValue };
        min = type >= 1 && type <= 6 ? ranges[2 * type - 2] : double.MinValue;
        max = type >= 1 && type <= 6 ? ranges[2 * type - 1] : double.MaxValue;
    }

    private static void MinMax(RsBand s, out double min, out double max)
    {
        min = double.MaxValue;
        max = double.MinValue;
        foreach (double v in s.Pixels)
        {
            min = Math.Min(min, v);
            max = Math.Max(max, v);
        }
    }

    private static double Mean(double[] values)
    {
        double sum = 0;
        foreach (double v in values)
        {
            sum += v;
        }
        return values.Length == 0 ? 0 : sum / values.Length;
    }

    private static double[] Sorted(double[] values)
    {
        double[] sorted = (double[])values.Clone();
        Array.Sort(sorted);
        return sorted;
    }

    /// <summary>
    /// The pixel of s under the centre of o's pixel (x, y); 1.7E+308 outside s.
    /// </summary>
    private static double Under(RsBand o, RsBand s, int x, int y)
    {
        int c, r;
        return s.PixelAt(o.ULX + (x + 0.5) * o.XPixelSize, o.ULY - (y + 0.5) * o.YPixelSize, out c, out r) ? s[c, r] : 1.7E+308;
    }

    /// <summary>
    /// The bands over the rectangle that holds them all, at the first one's pixel size; later
    /// bands cover earlier ones except where their value is their transparent value.
    /// </summary>
    private static void Merge(RsBand o, List<RsBand> bands, List<double> transparent, double blank)
    {
        if (bands.Count == 0)
        {
            return;
        }
        double minx, miny, maxx, maxy;
        RsBand.Cover(bands, out minx, out miny, out maxx, out maxy);
        RsBand first = bands[0];
        Output(o, first, (int)Math.Round((maxx - minx) / first.XPixelSize), (int)Math.Round((maxy - miny) / first.YPixelSize));
        o.Place(minx, maxy, first.XPixelSize, first.YPixelSize);
        for (int i = 0; i < o.Pixels.Length; i++)
        {
            o.Pixels[i] = blank;
        }
        for (int i = 0; i < bands.Count; i++)
        {
            for (int y = 0; y < o.YSize; y++)
            {
                for (int x = 0; x < o.XSize; x++)
                {
                    double v = Under(o, bands[i], x, y);
                    if (v != 1.7E+308 && v != transparent[i])
                    {
                        o[x, y] = v;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Whether (x, y) lies in one of the polygons, by the even-odd rule, trying them in order.
    /// regions holds the polygons' regions built so far for one mask computation: a polygon's
    /// region is built the first time a point reaches it and reused for the points after.
    /// </summary>
    private static bool InPolygons(IEnumerable polygons, List<RsRoi> regions, double x, double y)
    {
        int i = 0;
        foreach (object polygon in polygons ?? new ArrayList())
        {
            if (i == regions.Count)
            {
                RsRoi roi = new RsRoi();
                foreach (object v in (IEnumerable)polygon)
                {
                    roi.Vertices.Add(v is XVertex3d ? new[] { ((XVertex3d)v).x, ((XVertex3d)v).y } : new[] { ((XVertex2d)v).x, ((XVertex2d)v).y });
                }
                regions.Add(roi);
            }
            if (regions[i++].Contains(x, y))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Hands the band its parameters. Bands computed on demand compute their pixels now; the others
    /// keep them for their compute step. False when a source the processing needs is missing.
    /// </summary>
    internal static bool SetBandParam(XDMBand* band, N.XBandParamBase param)
    {
        RsBand o = RsBand.Of(band);
        RsProcess.Of(band).Param = param;
        switch (param)
        {
            case N.XBandParamFlip p:
            {
                RsBand s = Source(p.SrcBand);
                return s != null && Warp(o, s, s.XSize, s.YSize, 0, N.eResampleMethod.NearestNeighbor, (x, y) => new double[]
                {
                    p.Direction == N.eFlipDirection.Vertical ? x : s.XSize - 1 - x,
                    p.Direction == N.eFlipDirection.Horizontal ? y : s.YSize - 1 - y
                });
            }
            case N.XBandParamRotate p:
            {
                RsBand s = Source(p.SrcBand);
                double ox = p.Offset == null ? 0 : p.Offset.x, oy = p.Offset == null ? 0 : p.Offset.y;
                double angle = p.RotateAngle == null ? 0 : p.RotateAngle.rad;
                return s != null && Warp(o, s, s.XSize, s.YSize, p.BlankValue, p.Resamplemethod, (x, y) => Rotated(x - ox, y - oy, p.CenterPos.X, p.CenterPos.Y, angle));
            }
            case N.XBandParamResize p:
            {
                RsBand s = Source(p.SrcBand);
                if (s == null)
                {
                    return false;
                }
                int nx = p.ResizeBySize ? p.XSize : (int)Math.Round(s.XSize * s.XPixelSize / p.PixelSizeX);
                int ny = p.ResizeBySize ? p.YSize : (int)Math.Round(s.YSize * s.YPixelSize / p.PixelSizeY);
                return Warp(o, s, nx, ny, p.BlankValue, p.ResampleMethod, (x, y) => new[] { (x + 0.5) * s.XSize / nx - 0.5, (y + 0.5) * s.YSize / ny - 0.5 });
            }
            case N.XBandParamAffineTransform p:
            {
                RsBand s = Source(p.SrcBand);
                double ox = p.Offset == null ? 0 : p.Offset.x, oy = p.Offset == null ? 0 : p.Offset.y;
                double sx = p.Scale == null || p.Scale.x == 0 ? 1 : p.Scale.x, sy = p.Scale == null || p.Scale.y == 0 ? 1 : p.Scale.y;
                double angle = p.RotateAngle == null ? 0 : p.RotateAngle.rad;
                return s != null && Warp(o, s, s.XSize, s.YSize, p.BlankValue, p.Resamplemethod, (x, y) =>
                {
                    if (p.UseWarpCoeff && p.WarpCoeffX != null && p.WarpCoeffY != null)
                    {
                        return new[] { Polynomial(p.WarpCoeffX, x, y), Polynomial(p.WarpCoeffY, x, y) };
                    }
                    double[] r = Rotated(x - ox, y - oy, p.CenterPos.X, p.CenterPos.Y, angle);
                    return new[] { p.CenterPos.X + (r[0] - p.CenterPos.X) / sx, p.CenterPos.Y + (r[1] - p.CenterPos.Y) / sy };
                });
            }
            case N.XBandParamConvDataType p:
            {
                RsBand s = Source(p.SrcBand);
                if (s == null)
                {
                    return false;
                }
                double tmin, tmax, smin = p.DataRangeMin, smax = p.DataRangeMax;
                TypeRange((int)p.DataType, out tmin, out tmax);
                if (p.ConvMethod == N.eConvDataType.LinearMinMax)
                {
                    MinMax(s, out smin, out smax);
                }
                bool integer = tmax != double.MaxValue;
                Map(o, s, (x, y) =>
                {
                    double v = s[x, y];
                    if (p.ConvMethod != N.eConvDataType.Clip && integer && smax > smin)
                    {
                        v = tmin + (v - smin) * (tmax - tmin) / (smax - smin);
                    }
                    return integer ? Math.Max(tmin, Math.Min(tmax, Math.Round(v))) : v;
                });
                o.DataType = (int)p.DataType;
                return true;
            }
            case N.XBandParamComplex p:
            {
                // A real band's imaginary parts are zero. Magnitude, phase and power are floats.
                RsBand s = Source(p.SrcBand);
                bool done = Map(o, s, (x, y) =>
                {
                    double re = s[x, y], im = s.Im(x, y);
                    switch (p.OutputType)
                    {
                        case N.eComplexOutType.Imaginary: return im;
                        case N.eComplexOutType.Magnitude: return Math.Sqrt(re * re + im * im);
                        case N.eComplexOutType.Phase: return Math.Atan2(im, re);
                        case N.eComplexOutType.Power: return re * re + im * im;
                        default: return re;
                    }
                });
                if (done && p.OutputType > N.eComplexOutType.Imaginary)
                {
                    o.DataType = Math.Max(o.DataType, 7);
                }
                return done;
            }
            case N.XBandParamData2Binary p:
                RsProcess.Of(band).Min = p.ValidDataMin;
                RsProcess.Of(band).Max = p.ValidDataMax;
                return Binary(band);
            case N.XBandParamSpatialFilter p:
                return Filter(o, Source(p.SrcBand), p);
            case N.XBandParamMath p:
                return BandMath(o, p);
            case N.XBandParamMask p:
            {
                RsBand s = Source(p.SrcBand);
                List<RsRoi> regions = new List<RsRoi>();
                return Map(o, s, (x, y) =>
                {
                    bool inside = InPolygons(p.ListMaskPolygon, regions, s.ULX + (x + 0.5) * s.XPixelSize, s.ULY - (y + 0.5) * s.YPixelSize);
                    return inside == (p.MaskPolygonMode == N.eMaskPolygonMode.MaskInside) ? p.BlankValue : s[x, y];
                });
            }
            case N.XBandParamIndexTransform p:
            {
                // Bands in the order blue, green, red, near infrared.
                if (p.SrcFile == null || p.SrcFile.NumBand < 4)
                {
                    return false;
                }
                RsBand g = Source(p.SrcFile.GetBandAt(1)), r = Source(p.SrcFile.GetBandAt(2)), n = Source(p.SrcFile.GetBandAt(3));
                Map(o, r, (x, y) =>
                {
                    double a = p.IndexTransMethod == N.eIndexTransMethod.NDWI ? g[x, y] : n[x, y];
                    double b = p.IndexTransMethod == N.eIndexTransMethod.NDWI ? n[x, y] : r[x, y];
                    double d = p.IndexTransMethod == N.eIndexTransMethod.RatioVegetation ? b : a + b;
                    double u = p.IndexTransMethod == N.eIndexTransMethod.RatioVegetation ? a : a - b;
                    return d == 0 ? 0.0 : u / d;
                });
                o.DataType = 7;
                return true;
            }
            case N.XBandParamEnhance p:
            {
                RsBand s = Source(p.SrcBand);
                if (s == null)
                {
                    return false;
                }
                // The cut as a composite channel's (the user's min/max unless they are unset).
                double min, max;
                RsChannel.Cut(p.CutType == N.eCompCutType.CUT_DEFAULT && p.CutMax <= p.CutMin ? 1 : (int)p.CutType, p.CutMin, p.CutMax, Sorted(s.Pixels), out min, out max);
                double gamma = p.Gamma > 0 ? p.Gamma : 1.0;
                Map(o, s, (x, y) =>
                {
                    double t = max > min ? Math.Max(0, Math.Min(1, (s[x, y] - min) / (max - min))) : 0;
                    double v = p.Intensity000 + Math.Pow(t, 1 / gamma) * (p.Intensity255 - p.Intensity000);
                    return Math.Max(0, Math.Min(255, Math.Round((v - 127.5) * (1 + p.ValueContrast / 100.0) + 127.5 + p.ValueBrightness)));
                });
                o.DataType = 1;
                return true;
            }
            case N.XBandParamHM p:
            {
                // The source's cumulative histogram becomes the reference's, cut to MinOut..MaxOut.
                RsBand s = Source(p.SrcBand), r = Source(p.RefBand);
                if (s == null || r == null)
                {
                    return false;
                }
                Func<double, double> matching = CumulativeMatching(s.Pixels, r.Pixels);
                return Map(o, s, (x, y) =>
                {
                    double v = matching(s[x, y]);
                    return p.MaxOut > p.MinOut ? Math.Max(p.MinOut, Math.Min(p.MaxOut, v)) : v;
                });
            }
            case N.XBandParamHDRC p:
            {
                RsBand s = Source(p.SrcBand);
                return Map(o, s, (x, y) => s[x, y]);
            }
            case N.XBandParamData2GIS p:
            {
                // The ID of the interval that holds the value, 0 in none.
                RsBand s = Source(p.SrcBand);
                return Map(o, s, (x, y) =>
                {
                    foreach (N.XBandParamData2GIS_IntervalInfo info in p.ArrInvtervalInfo)
                    {
                        if (s[x, y] >= info.Min && s[x, y] <= info.Max)
                        {
                            return info.ID;
                        }
                    }
                    return 0;
                });
            }
            case N.XBandParamLandCover2GIS p:
            {
                // 1 where the type's colour is the strongest of the three, else 0.
                RsBand r = Source(p.BandR), g = Source(p.BandG), b = Source(p.BandB);
                if (r == null || g == null || b == null)
                {
                    return false;
                }
                return Map(o, r, (x, y) =>
                {
                    double[] c = { r[x, y], g[x, y], b[x, y] };
                    int k = p.LandCoverType == N.eLandCoverType.Vegetation ? 1 : p.LandCoverType == N.eLandCoverType.Water ? 2 : 0;
                    return c[k] > c[(k + 1) % 3] && c[k] > c[(k + 2) % 3] ? 1.0 : 0.0;
                });
            }
            case N.XBandParamChangeDetect p:
            {
                // The difference (or ratio) of the second band to the first; with BinaryFlag, 1
                // where it is outside AngleUnchangeMin..AngleUnchangeMax and the pixels are
                // brighter than DarknessLevel, else 0.
                RsBand a = Source(p.SrcBand1), b = Source(p.SrcBand2);
                if (a == null || b == null)
                {
                    return false;
                }
                return Map(o, a, (x, y) =>
                {
                    double v1 = a[x, y], v2 = Under(o, b, x, y);
                    double d = p.ChangeDetectType == N.eChangeDetectType.Ratio ? (v1 == 0 ? 0 : v2 / v1)
                        : p.ChangeDetectType == N.eChangeDetectType.SpectralAngle ? Angle(new[] { 1, v1 }, new[] { 1, v2 }) : v2 - v1;
                    if (!p.BinaryFlag)
                    {
                        return d;
                    }
                    return (v1 > p.DarknessLevel || v2 > p.DarknessLevel) && (d < p.AngleUnchangeMin || d > p.AngleUnchangeMax) ? 1.0 : 0.0;
                });
            }
            case N.XBandParamChangeDetectSpecAng p:
            {
                // The angle in degrees between the pixel's vectors in the two band lists; with
                // BinaryFlag, 1 where it lies in CutMinAnlge..CutMaxAngle.
                RsBand[] a = Sources(p.ArrBandList1), b = Sources(p.ArrBandList2);
                if (a == null || b == null || a.Length != b.Length)
                {
                    return false;
                }
                return Map(o, a[0], (x, y) =>
                {
                    double[] v1 = Vector(a, x, y), v2 = Vector(b, x, y);
                    if (Norm(v1) <= p.DarknessLevel1 || Norm(v2) <= p.DarknessLevel2)
                    {
                        return 0.0;
                    }
                    double deg = Angle(v1, v2) * 180 / Math.PI;
                    return !p.BinaryFlag ? deg : (deg >= p.CutMinAnlge && deg <= p.CutMaxAngle ? 1.0 : 0.0);
                });
            }
            case N.XBandParamSuperClass p:
                return Classify(o, p);
            case N.XBandParamEpipolar _:
                // Resampling along epipolar lines needs the pair's sensor models: refused.
                return false;
            case N.XBandParamGeoCorrect p:
            {
                // Image coordinates (column, row) of the GCPs to map and back; WarpMethod has no
                // setter (0), which is taken as the first order.
                N.eWarpMethod order = p.WarpMethod == 0 ? N.eWarpMethod.Polynomial1 : p.WarpMethod;
                using (Elnovex.NXDL.XWarpCoeff toMap = p.GcpSets?.GetWarpCoeffImg2Map(order), toImage = p.GcpSets?.GetWarpCoeffMap2Img(order))
                {
                    RsBand s = Source(p.SrcBand);
                    if (toMap == null || toImage == null || s == null
                        || !Regrid(o, s, Bounds(s, (c, r) => Warped(toMap, c, r)), p.PixelSizeX, p.PixelSizeY, p.BlankValue, p.ResampleMethod, (x, y) => Warped(toImage, x, y)))
                    {
                        return false;
                    }
                    CcNative.SRCopy(o.SR, p.GcpSets.SR == null ? s.SR : (XSpatialReference*)p.GcpSets.SR.NativePtr);
                    return true;
                }
            }
            case N.XBandParamMapConv p:
            {
                // Each point through the transform (UseWCFlag and WarpMethod, which has no setter,
                // are kept unread).
                RsBand s = Source(p.SrcBand);
                NCC.XSpatialReference from = s == null ? null : p.SrcBand.SR, to = p.OutSR;
                using (NCC.XCoordinateTransformation there = new NCC.XCoordinateTransformation(), back = new NCC.XCoordinateTransformation())
                {
                    if (s == null || !there.CreateCoordinateTransform(ref from, ref to) || !back.CreateCoordinateTransform(ref to, ref from)
                        || !Regrid(o, s, Bounds(s, (c, r) => Transformed(there, s.ULX + c * s.XPixelSize, s.ULY - r * s.YPixelSize)), p.PixelSizeX, p.PixelSizeY, p.BlankValue, p.ResampleMethod, (x, y) =>
                        {
                            double[] at = Transformed(back, x, y);
                            return at == null ? null : new[] { (at[0] - s.ULX) / s.XPixelSize, (s.ULY - at[1]) / s.YPixelSize };
                        }))
                    {
                        return false;
                    }
                    CcNative.SRCopy(o.SR, (XSpatialReference*)to.NativePtr);
                    return true;
                }
            }
            case N.XBandParamTopoModel p:
            {
                // The surface's slope and aspect from the 3 x 3 neighbours (Horn's gradients, edges
                // repeated) over the pixel sizes; the shading is Lambert's cosine of the sun on it
                // (azimuth from north, clockwise), or with Slope the cosine of the slope alone;
                // times 255, or with bMixOrg times the source's value.
                RsBand s = Source(p.SrcBand);
                double az = p.SunAzimuth == null ? 0 : p.SunAzimuth.rad, el = p.SunElevation == null ? 0 : p.SunElevation.rad;
                if (!Map(o, s, (x, y) =>
                {
                    double[] n = Neighbours(s, x, y);
                    double east = (n[2] + 2 * n[5] + n[8] - n[0] - 2 * n[3] - n[6]) / (8 * s.XPixelSize);
                    double north = (n[0] + 2 * n[1] + n[2] - n[6] - 2 * n[7] - n[8]) / (8 * s.YPixelSize);
                    double cosSlope = 1 / Math.Sqrt(1 + east * east + north * north);
                    double shade = p.TopoModelType == N.eTopoModelType.Slope ? cosSlope
                        : Math.Max(0, cosSlope * (Math.Sin(el) - Math.Cos(el) * (east * Math.Sin(az) + north * Math.Cos(az))));
                    return shade * (p.bMixOrg ? s[x, y] : 255);
                }))
                {
                    return false;
                }
                o.DataType = 7;
                return true;
            }
        }
        return true;
    }

    private static double[] Warped(Elnovex.NXDL.XWarpCoeff coeff, double x, double y)
    {
        double tx, ty;
        ApplyWarpCoeff((XWarpCoeff*)coeff.NativePtr, x, y, out tx, out ty);
        return new[] { tx, ty };
    }

    /// <summary>
    /// (x, y) through the transform; null where it has no image.
    /// </summary>
    private static double[] Transformed(NCC.XCoordinateTransformation transform, double x, double y)
    {
        return transform.TransformPt(ref x, ref y) ? new[] { x, y } : null;
    }

    private static double Polynomial(double[] c, double x, double y)
    {
        double v = 0;
        int k = 0;
        for (int order = 0; k < c.Length; order++)
        {
            for (int j = 0; j <= order && k < c.Length; j++, k++)
            {
                v += c[k] * Math.Pow(x, order - j) * Math.Pow(y, j);
            }
        }
        return v;
    }

    private static double Spread(double[] values, double mean)
    {
        double sum = 0;
        foreach (double v in values)
        {
            sum += (v - mean) * (v - mean);
        }
        return values.Length == 0 ? 0 : Math.Sqrt(sum / values.Length);
    }

    /// <summary>
    /// The map that gives values of s the mean and spread of r (a spread of s of 0 keeps the
    /// distances from the mean).
    /// </summary>
    private static Func<double, double> Matching(double[] s, double[] r)
    {
        double ms = Mean(s), mr = Mean(r), ss = Spread(s, ms), sr = Spread(r, mr);
        return v => mr + (v - ms) * (ss > 0 ? sr / ss : 1);
    }

    /// <summary>
    /// Histogram matching: the map that gives a value of s the lowest value of r whose share of r
    /// at or below it reaches the share of s at or below the value.
    /// </summary>
    private static Func<double, double> CumulativeMatching(double[] s, double[] r)
    {
        double[] a = Sorted(s), b = Sorted(r);
        return v =>
        {
            int j = (int)Math.Ceiling((double)RsChannel.AtOrBelow(a, v) * b.Length / a.Length) - 1;
            return b.Length == 0 ? v : b[Math.Max(0, Math.Min(b.Length - 1, j))];
        };
    }

    private static double[] Vector(RsBand[] bands, int x, int y)
    {
        double[] v = new double[bands.Length];
        for (int i = 0; i < bands.Length; i++)
        {
            v[i] = bands[i][x, y];
        }
        return v;
    }

    private static double Norm(double[] v)
    {
        double sum = 0;
        foreach (double d in v)
        {
            sum += d * d;
        }
        return Math.Sqrt(sum);
    }

    private static double Distance(double[] a, double[] b)
    {
        double sum = 0;
        for (int i = 0; i < a.Length; i++)
        {
            sum += (a[i] - b[i]) * (a[i] - b[i]);
        }
        return Math.Sqrt(sum);
    }

    /// <summary>
    /// The angle in radians between two vectors; 0 when either is zero.
    /// </summary>
    private static double Angle(double[] a, double[] b)
    {
        double dot = 0, na = Norm(a), nb = Norm(b);
        for (int i = 0; i < a.Length; i++)
        {
            dot += a[i] * b[i];
        }
        return na == 0 || nb == 0 ? 0 : Math.Acos(Math.Max(-1, Math.Min(1, dot / (na * nb))));
    }

    // ---- binary, filter, band math ----

    private static bool Binary(void* band)
    {
        RsProcess process = RsProcess.Of(band);
        N.XBandParamData2Binary p = process.Param as N.XBandParamData2Binary;
        RsBand s = p == null ? null : Source(p.SrcBand);
        if (!Map(RsBand.Of((XDMBand*)band), s, (x, y) => s[x, y] >= process.Min && s[x, y] <= process.Max ? 1.0 : 0.0))
        {
            return false;
        }
        RsBand.Of((XDMBand*)band).DataType = 1;
        return true;
    }

    /// <summary>
    /// UpdateValidDataRange: new thresholds, and the binary pixels again.
    /// </summary>
    internal static void SetBinaryThresholds(XDMBandData2Binary* p, double min, double max)
    {
        RsProcess.Of(p).Min = min;
        RsProcess.Of(p).Max = max;
        Binary(p);
    }

    /// <summary>
    /// The 3 x 3 neighbourhood of (x, y), row by row from the top; edges repeat the nearest pixel.
    /// </summary>
    private static double[] Neighbours(RsBand s, int x, int y)
    {
        double[] n = new double[9];
        for (int k = 0; k < 9; k++)
        {
            n[k] = s[Math.Max(0, Math.Min(s.XSize - 1, x + k % 3 - 1)), Math.Max(0, Math.Min(s.YSize - 1, y + k / 3 - 1))];
        }
        return n;
    }

    /// <summary>
    /// A 3 x 3 neighbourhood through the method.
    /// </summary>
    private static bool Filter(RsBand o, RsBand s, N.XBandParamSpatialFilter p)
    {
        double[] kernel = null;
        if (p.FilterMethod == N.eSpatialFilterMethod.UserKernel)
        {
            MatrixHandle* m = p.KernelValue == null ? null : (MatrixHandle*)p.KernelValue.GetNativeMatrix();
            if (m == null || m->Rows * m->Cols != 9)
            {
                return false;
            }
            kernel = new double[9];
            Marshal.Copy((IntPtr)m->Data, kernel, 0, 9);
        }
        return Map(o, s, (x, y) =>
        {
            double[] n = Neighbours(s, x, y);
            double sum = 0;
            foreach (double v in n)
            {
                sum += v;
            }
            switch (p.FilterMethod)
            {
                case N.eSpatialFilterMethod.Median: Array.Sort(n); return n[4];
                case N.eSpatialFilterMethod.Max: Array.Sort(n); return n[8];
                case N.eSpatialFilterMethod.Min: Array.Sort(n); return n[0];
                case N.eSpatialFilterMethod.Laplacian: return 4 * n[4] - n[1] - n[3] - n[5] - n[7];
                case N.eSpatialFilterMethod.Sobel:
                    double gx = n[2] + 2 * n[5] + n[8] - n[0] - 2 * n[3] - n[6];
                    double gy = n[6] + 2 * n[7] + n[8] - n[0] - 2 * n[1] - n[2];
                    return Math.Sqrt(gx * gx + gy * gy);
                case N.eSpatialFilterMethod.HighPass: return 9 * n[4] - sum;
                case N.eSpatialFilterMethod.UserKernel:
                    double k2 = 0;
                    for (int k = 0; k < 9; k++)
                    {
                        k2 += kernel[k] * n[k];
                    }
                    return k2;
                default: return sum / 9;
            }
        });
    }

    /// <summary>
    /// THEN where IF holds (or with no IF), else ELSE, over the bands b1, b2, ... of the list, in
    /// System.Data's expression syntax; a division by zero gives ValueForDivideByZero, and UseClip
    /// cuts to the first band's data type.
    /// </summary>
    private static bool BandMath(RsBand o, N.XBandParamMath p)
    {
        RsBand[] bands = Sources(p.ArrBandList);
        if (bands == null || string.IsNullOrEmpty(p.ExpressionTHEN))
        {
            return false;
        }
        System.Data.DataTable table = new System.Data.DataTable();
        for (int i = 0; i < bands.Length; i++)
        {
            table.Columns.Add("b" + (i + 1), typeof(double));
        }
        string expression = string.IsNullOrEmpty(p.ExpressionIF) ? p.ExpressionTHEN
            : "IIF(" + p.ExpressionIF + ", " + p.ExpressionTHEN + ", " + (string.IsNullOrEmpty(p.ExpressionELSE) ? "0" : p.ExpressionELSE) + ")";
        foreach (double[] v in EachPixel(bands))
        {
            table.Rows.Add(Array.ConvertAll(v, d => (object)d));
        }
        try
        {
            table.Columns.Add("result", typeof(double), expression);
        }
        catch (Exception)
        {
            return false;
        }
        double min, max;
        TypeRange(bands[0].DataType, out min, out max);
        Output(o, bands[0], bands[0].XSize, bands[0].YSize);
        o.DataType = p.UseClip ? bands[0].DataType : 8;
        for (int i = 0; i < o.Pixels.Length; i++)
        {
            double v = (double)table.Rows[i]["result"];
            v = double.IsInfinity(v) || double.IsNaN(v) ? p.ValueForDivideByZero : v;
            o.Pixels[i] = p.UseClip ? Math.Max(min, Math.Min(max, v)) : v;
        }
        return true;
    }

    private static IEnumerable<double[]> EachPixel(RsBand[] bands)
    {
        for (int y = 0; y < bands[0].YSize; y++)
        {
            for (int x = 0; x < bands[0].XSize; x++)
            {
                yield return Vector(bands, x, y);
            }
        }
    }

    // ---- supervised classification ----

    private sealed class Signature
    {
        internal double[] Mean, Std;
        internal double[,] Inverse;
        internal double Det;
    }

    /// <summary>
    /// The statistics of the pixels under a signature's regions.
    /// </summary>
    private static Signature SignatureOf(N.XSIG sig, RsBand[] bands)
    {
        List<double[]> pixels = new List<double[]>();
        for (int i = 0; i < sig.GetROISize(); i++)
        {
            foreach (int[] px in RsRoi.Of((XROI*)sig.GetROIAt(i).GetUnmannedObj()).Pixels(bands[0]))
            {
                pixels.Add(Vector(bands, px[0], px[1]));
            }
        }
        int n = bands.Length;
        if (pixels.Count == 0)
        {
            return null;
        }
        Signature s = new Signature { Mean = new double[n], Std = new double[n] };
        double[,] cov = new double[n, n];
        foreach (double[] v in pixels)
        {
            for (int i = 0; i < n; i++)
            {
                s.Mean[i] += v[i] / pixels.Count;
            }
        }
        foreach (double[] v in pixels)
        {
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    cov[i, j] += (v[i] - s.Mean[i]) * (v[j] - s.Mean[j]) / pixels.Count;
                }
            }
        }
        for (int i = 0; i < n; i++)
        {
            s.Std[i] = Math.Sqrt(cov[i, i]);
        }
        s.Inverse = XdlNative.Inverted(cov, out s.Det);
        return s;
    }

    /// <summary>
    /// Each pixel gets the number (1, 2, ...) of the signature the method picks, 0 for none or for
    /// a pixel whose first band holds NullValue.
    /// </summary>
    private static bool Classify(RsBand o, N.XBandParamSuperClass p)
    {
        RsBand[] bands = Sources(p.ArrBandList);
        if (bands == null || p.SigSet == null || p.SigSet.GetSIGSize() == 0)
        {
            return false;
        }
        Signature[] sigs = new Signature[p.SigSet.GetSIGSize()];
        for (int i = 0; i < sigs.Length; i++)
        {
            sigs[i] = SignatureOf(p.SigSet.GetSIGAt(i), bands);
        }
        Map(o, bands[0], (x, y) =>
        {
            double[] v = Vector(bands, x, y);
            if (v[0] == p.NullValue)
            {
                return 0.0;
            }
            int best = 0;
            double bestScore = double.MaxValue;
            for (int i = 0; i < sigs.Length; i++)
            {
                double score = Score(p, sigs[i], v, i);
                if (score < bestScore)
                {
                    best = i + 1;
                    bestScore = score;
                }
            }
            return best;
        });
        o.DataType = 1;
        return true;
    }

    /// <summary>
    /// The lower the nearer; MaxValue where the method rules the signature out.
    /// </summary>
    private static double Score(N.XBandParamSuperClass p, Signature s, double[] v, int index)
    {
        if (s == null)
        {
            return double.MaxValue;
        }
        switch (p)
        {
            case N.XBandParamSuperClassMinDist m:
            {
                double distance = Distance(v, s.Mean);
                return distance > m.MaximumDist ? double.MaxValue : distance;
            }
            case N.XBandParamSuperClassParallel m:
                for (int i = 0; i < v.Length; i++)
                {
                    if (Math.Abs(v[i] - s.Mean[i]) > m.Range * s.Std[i])
                    {
                        return double.MaxValue;
                    }
                }
                return m.UseMinDist ? Distance(v, s.Mean) : index;
            case N.XBandParamSuperClassMahalanobis m:
            {
                if (s.Inverse == null)
                {
                    return double.MaxValue;
                }
                double d2 = SquaredMahalanobis(s, v);
                return Math.Sqrt(d2) > m.MaximumDist ? double.MaxValue : d2;
            }
            case N.XBandParamSuperClassMaxLike m:
                double prior = index < m.PriorProbability.Count ? Convert.ToDouble(m.PriorProbability[index]) : 1.0;
                return s.Inverse == null || s.Det <= 0 || prior <= 0 ? double.MaxValue : 0.5 * Math.Log(s.Det) + 0.5 * SquaredMahalanobis(s, v) - Math.Log(prior);
            case N.XBandParamSuperClassSpecAngle m:
                double angle = Angle(v, s.Mean);
                return m.MaxSpecAngle != null && m.MaxSpecAngle.rad > 0 && angle > m.MaxSpecAngle.rad ? double.MaxValue : angle;
            default:
                return Distance(v, s.Mean);
        }
    }

    /// <summary>
    /// (v - mean) times the inverse covariance times (v - mean); the signature has an inverse.
    /// </summary>
    private static double SquaredMahalanobis(Signature s, double[] v)
    {
        double d2 = 0;
        for (int i = 0; i < v.Length; i++)
        {
            for (int j = 0; j < v.Length; j++)
            {
                d2 += (v[i] - s.Mean[i]) * s.Inverse[i, j] * (v[j] - s.Mean[j]);
            }
        }
        return d2;
    }

    // ---- clustering ----

    /// <summary>
    /// Clustering into at most MaxNumberCluster clusters. Sequential: a pixel farther than
    /// MaxRadiusCluster from every centre starts a new cluster while there is room. The others
    /// start from centres spread evenly between each band's minimum and maximum. K-means moves each
    /// centre to the mean of its pixels and re-seeds an empty one with the pixel farthest from its
    /// centre; ISODATA moves them too, then drops clusters of fewer than MinNumPixelsInCluster
    /// pixels (or none), splits those spread more than MaxStdDevCluster in a band while there is
    /// room, and merges centres closer than MinDistanceCluster; both stop after MaxIteration rounds
    /// or when at most ExitPercentOfChange per cent of the pixels changed. Fuzzy c-means: see
    /// FuzzyCentres. Pixels get their cluster's number + 1 (the nearest final centre's, but for
    /// sequential clustering), 0 when the first band holds NullValue.
    /// </summary>
    internal static bool RunUnSuperClass(XDMBandUnSuperClass* p, Elnovex.XDL.XThread* thd)
    {
        RsProcess process = RsProcess.Of(p);
        N.XBandParamUnSuperClass param = process.Param as N.XBandParamUnSuperClass;
        RsBand[] bands = param == null ? null : Sources(param.ArrBandList);
        int k = param == null ? 0 : param.MaxNumberCluster;
        if (bands == null || k < 1)
        {
            return false;
        }
        RsBand o = RsBand.Of((XDMBand*)p);
        Output(o, bands[0], bands[0].XSize, bands[0].YSize);
        List<double[]> pixels = new List<double[]>(EachPixel(bands));
        List<double[]> centres = new List<double[]>();
        int[] label = new int[pixels.Count];
        N.XBandParamUnSuperClassKMeans kmeans = param as N.XBandParamUnSuperClassKMeans;
        N.XBandParamUnSuperClassIsodata isodata = param as N.XBandParamUnSuperClassIsodata;
        N.XBandParamUnSuperClassFuzzy fuzzy = param as N.XBandParamUnSuperClassFuzzy;
        if (param.Method == N.eUnSuperClassMethod.Sequential)
        {
            Sequential(pixels, centres, label, param, k);
        }
        else
        {
            double[] min = new double[bands.Length], max = new double[bands.Length];
            for (int i = 0; i < bands.Length; i++)
            {
                MinMax(bands[i], out min[i], out max[i]);
            }
            for (int c = 0; c < k; c++)
            {
                double[] centre = new double[bands.Length];
                for (int i = 0; i < bands.Length; i++)
                {
                    centre[i] = min[i] + (max[i] - min[i]) * (c + 0.5) / k;
                }
                centres.Add(centre);
            }
            if (fuzzy != null)
            {
                FuzzyCentres(pixels, centres, param.NullValue, fuzzy.FuzzyPrecision);
            }
            int iterations = fuzzy != null ? 0 : Math.Max(1, kmeans != null ? kmeans.MaxIteration : isodata != null ? isodata.MaxIteration : 10);
            int exitPercent = kmeans != null ? kmeans.ExitPercentOfChange : isodata != null ? isodata.ExitPercentOfChange : 0;
            long[] count;
            double[,] sum, sum2;
            for (int it = 0; it < iterations; it++)
            {
                int changed = Assign(pixels, centres, param.NullValue, label, out count, out sum, out sum2);
                bool moved = Recentre(pixels, centres, label, count, sum, isodata == null);
                moved = (isodata != null && IsodataStep(centres, count, sum2, isodata, k)) || moved;
                if (thd != null)
                {
                    thd->Percent = 100 * (it + 1) / iterations;
                }
                if (it > 0 && !moved && changed * 100 <= exitPercent * pixels.Count)
                {
                    break;
                }
            }
            Assign(pixels, centres, param.NullValue, label, out count, out sum, out sum2);
        }
        process.Population = new long[centres.Count];
        process.Sum = new double[centres.Count, bands.Length];
        process.Sum2 = new double[centres.Count, bands.Length];
        for (int i = 0; i < pixels.Count; i++)
        {
            o.Pixels[i] = label[i];
            if (label[i] > 0)
            {
                process.Population[label[i] - 1]++;
                for (int b = 0; b < bands.Length; b++)
                {
                    process.Sum[label[i] - 1, b] += pixels[i][b];
                    process.Sum2[label[i] - 1, b] += pixels[i][b] * pixels[i][b];
                }
            }
        }
        return true;
    }

    /// <summary>
    /// One pass of sequential clustering: each pixel joins its nearest centre, which moves to the
    /// mean of its pixels so far, or starts a new one farther than MaxRadiusCluster while there is room.
    /// </summary>
    private static void Sequential(List<double[]> pixels, List<double[]> centres, int[] label, N.XBandParamUnSuperClass param, int k)
    {
        List<long> count = new List<long>();
        List<double[]> sum = new List<double[]>();
        for (int i = 0; i < pixels.Count; i++)
        {
            double[] v = pixels[i];
            if (v[0] == param.NullValue)
            {
                continue;
            }
            int best = Nearest(v, centres);
            if ((best < 0 || Distance(v, centres[best]) > param.MaxRadiusCluster) && centres.Count < k)
            {
                centres.Add((double[])v.Clone());
                count.Add(0);
                sum.Add(new double[v.Length]);
                best = centres.Count - 1;
            }
            count[best]++;
            for (int b = 0; b < v.Length; b++)
            {
                sum[best][b] += v[b];
                centres[best][b] = sum[best][b] / count[best];
            }
            label[i] = best + 1;
        }
    }

    /// <summary>
    /// The index of the centre nearest to v, -1 with none.
    /// </summary>
    private static int Nearest(double[] v, List<double[]> centres)
    {
        int best = -1;
        double bestD = double.MaxValue;
        for (int c = 0; c < centres.Count; c++)
        {
            double d = Distance(v, centres[c]);
            if (d < bestD)
            {
                bestD = d;
                best = c;
            }
        }
        return best;
    }

    /// <summary>
    /// Each pixel's label becomes its nearest centre's number + 1 (0 for NullValue); the count,
    /// sum and sum of squares of each cluster's pixels. The number of labels that changed.
    /// </summary>
    private static int Assign(List<double[]> pixels, List<double[]> centres, double nullValue, int[] label, out long[] count, out double[,] sum, out double[,] sum2)
    {
        int changed = 0, n = centres.Count == 0 ? 0 : centres[0].Length;
        count = new long[centres.Count];
        sum = new double[centres.Count, n];
        sum2 = new double[centres.Count, n];
        for (int i = 0; i < pixels.Count; i++)
        {
            double[] v = pixels[i];
            int best = v[0] == nullValue ? -1 : Nearest(v, centres);
            if (best >= 0)
            {
                count[best]++;
                for (int b = 0; b < n; b++)
                {
                    sum[best, b] += v[b];
                    sum2[best, b] += v[b] * v[b];
                }
            }
            changed += label[i] != best + 1 ? 1 : 0;
            label[i] = best + 1;
        }
        return changed;
    }

    /// <summary>
    /// The centres move to the means of their pixels; with reseed, an empty cluster's centre moves
    /// to the pixel farthest from its own centre. True when one was re-seeded.
    /// </summary>
    private static bool Recentre(List<double[]> pixels, List<double[]> centres, int[] label, long[] count, double[,] sum, bool reseed)
    {
        bool moved = false;
        for (int c = 0; c < centres.Count; c++)
        {
            for (int b = 0; b < centres[c].Length && count[c] > 0; b++)
            {
                centres[c][b] = sum[c, b] / count[c];
            }
        }
        for (int c = 0; c < centres.Count && reseed; c++)
        {
            int far = -1;
            double farD = 0;
            for (int i = 0; i < pixels.Count && count[c] == 0; i++)
            {
                double d = label[i] > 0 ? Distance(pixels[i], centres[label[i] - 1]) : 0;
                if (d > farD)
                {
                    farD = d;
                    far = i;
                }
            }
            if (far >= 0)
            {
                centres[c] = (double[])pixels[far].Clone();
                label[far] = c + 1;
                moved = true;
            }
        }
        return moved;
    }

    /// <summary>
    /// ISODATA's step after the centres moved: clusters of fewer than MinNumPixelsInCluster pixels
    /// (or none) are dropped; while there is room, one whose spread in a band exceeds
    /// MaxStdDevCluster, with pixels enough for two, is split at its mean -/+ that spread; then
    /// pairs of centres closer than MinDistanceCluster are merged at their mean weighted by their
    /// pixels. True when the centres changed.
    /// </summary>
    private static bool IsodataStep(List<double[]> centres, long[] count, double[,] sum2, N.XBandParamUnSuperClassIsodata p, int k)
    {
        long least = Math.Max(1, p.MinNumPixelsInCluster);
        List<double[]> kept = new List<double[]>();
        List<long> n = new List<long>();
        List<int> from = new List<int>();
        for (int c = 0; c < centres.Count; c++)
        {
            if (count[c] >= least)
            {
                kept.Add(centres[c]);
                n.Add(count[c]);
                from.Add(c);
            }
        }
        bool moved = kept.Count < centres.Count;
        for (int i = 0, m = kept.Count; i < m && kept.Count < k; i++)
        {
            int widest = 0;
            double sd = 0;
            for (int b = 0; b < kept[i].Length; b++)
            {
                double s = Math.Sqrt(Math.Max(0, sum2[from[i], b] / n[i] - kept[i][b] * kept[i][b]));
                if (s > sd)
                {
                    sd = s;
                    widest = b;
                }
            }
            if (sd > p.MaxStdDevCluster && n[i] >= 2 * least)
            {
                double[] twin = (double[])kept[i].Clone();
                kept[i][widest] -= sd;
                twin[widest] += sd;
                n[i] /= 2;
                kept.Add(twin);
                n.Add(n[i]);
                moved = true;
            }
        }
        centres.Clear();
        bool[] merged = new bool[kept.Count];
        for (int i = 0; i < kept.Count; i++)
        {
            for (int j = i + 1; j < kept.Count && !merged[i]; j++)
            {
                if (!merged[j] && Distance(kept[i], kept[j]) < p.MinDistanceCluster)
                {
                    for (int b = 0; b < kept[i].Length; b++)
                    {
                        kept[i][b] = (kept[i][b] * n[i] + kept[j][b] * n[j]) / (n[i] + n[j]);
                    }
                    n[i] += n[j];
                    merged[i] = merged[j] = true;
                    kept[j] = null;
                    moved = true;
                }
            }
            if (kept[i] != null)
            {
                centres.Add(kept[i]);
            }
        }
        return moved;
    }

    /// <summary>
    /// Fuzzy c-means (exponent 2) from the centres given: a pixel's membership of a cluster is 1
    /// over the sum, over all clusters, of its squared distance to that one over its squared
    /// distance to each; the centres move to the pixels' means weighted by the squared memberships,
    /// until no membership changes by FuzzyPrecision or more (at most 100 rounds).
    /// </summary>
    private static void FuzzyCentres(List<double[]> pixels, List<double[]> centres, double nullValue, double precision)
    {
        int n = centres[0].Length;
        double[,] u = new double[pixels.Count, centres.Count];
        for (int it = 0; it < 100; it++)
        {
            double most = 0;
            double[] weight = new double[centres.Count];
            double[,] sum = new double[centres.Count, n];
            for (int i = 0; i < pixels.Count; i++)
            {
                double[] v = pixels[i];
                double[] d2 = centres.ConvertAll(c => Math.Pow(Distance(v, c), 2)).ToArray();
                int zeros = Array.FindAll(d2, d => d == 0).Length;
                for (int c = 0; c < centres.Count && v[0] != nullValue; c++)
                {
                    double m = 0;
                    foreach (double d in d2)
                    {
                        m += zeros > 0 ? 0 : d2[c] / d;
                    }
                    m = zeros > 0 ? (d2[c] == 0 ? 1.0 / zeros : 0) : 1 / m;
                    most = Math.Max(most, Math.Abs(m - u[i, c]));
                    u[i, c] = m;
                    weight[c] += m * m;
                    for (int b = 0; b < n; b++)
                    {
                        sum[c, b] += m * m * v[b];
                    }
                }
            }
            for (int c = 0; c < centres.Count; c++)
            {
                for (int b = 0; b < n && weight[c] > 0; b++)
                {
                    centres[c][b] = sum[c, b] / weight[c];
                }
            }
            if (most < precision)
            {
                break;
            }
        }
    }

    private static double ClusterStat(XDMBandUnSuperClass* p, int c, int b, Func<RsProcess, double> stat)
    {
        RsProcess process = RsProcess.Of(p);
        return process.Population != null && c >= 0 && c < process.Population.Length && b >= 0 && b < process.Sum.GetLength(1) ? stat(process) : 0.0;
    }

    internal static int GetUnSuperClassCount(XDMBandUnSuperClass* p, int c)
    {
        RsProcess process = RsProcess.Of(p);
        return process.Population != null && c >= 0 && c < process.Population.Length ? (int)process.Population[c] : 0;
    }

    private static double ClusterMean(RsProcess r, int c, int b) => r.Population[c] == 0 ? 0 : r.Sum[c, b] / r.Population[c];

    /// <summary>GetClusterSum.</summary>
    internal static double GetUnSuperClassDeviation(XDMBandUnSuperClass* p, int c, int b) => ClusterStat(p, c, b, r => r.Sum[c, b]);

    /// <summary>GetClusterSum2.</summary>
    internal static double GetUnSuperClassMean(XDMBandUnSuperClass* p, int c, int b) => ClusterStat(p, c, b, r => r.Sum2[c, b]);

    /// <summary>GetClusterMean.</summary>
    internal static double GetUnSuperClassMax(XDMBandUnSuperClass* p, int c, int b) => ClusterStat(p, c, b, r => ClusterMean(r, c, b));

    /// <summary>GetClusterVariance.</summary>
    internal static double GetUnSuperClassMin(XDMBandUnSuperClass* p, int c, int b)
        => ClusterStat(p, c, b, r => r.Population[c] == 0 ? 0 : r.Sum2[c, b] / r.Population[c] - ClusterMean(r, c, b) * ClusterMean(r, c, b));

    /// <summary>GetClusterDistance: between the two clusters' means.</summary>
    internal static double GetUnSuperClassValue(XDMBandUnSuperClass* p, int a, int b)
    {
        RsProcess r = RsProcess.Of(p);
        if (r.Population == null || a < 0 || b < 0 || a >= r.Population.Length || b >= r.Population.Length)
        {
            return 0.0;
        }
        double sum = 0;
        for (int i = 0; i < r.Sum.GetLength(1); i++)
        {
            sum += (ClusterMean(r, a, i) - ClusterMean(r, b, i)) * (ClusterMean(r, a, i) - ClusterMean(r, b, i));
        }
        return Math.Sqrt(sum);
    }

    // ---- steps of the other processors ----

    /// <summary>
    /// AddBand: the bands so far, merged; the parameters' transparent value is left through.
    /// </summary>
    internal static void RunTileMerge(XDMBandTileMerge* p, XDMBand* band)
    {
        RsProcess process = RsProcess.Of(p);
        N.XBandParamTileMerge param = process.Param as N.XBandParamTileMerge;
        process.Bands.Add((IntPtr)band);
        List<RsBand> bands = process.Bands.ConvertAll(b => RsBand.Of((XDMBand*)b));
        double transparent = param != null && param.UseTransparent ? param.TransparentValue : double.NaN;
        Merge(RsBand.Of((XDMBand*)p), bands, bands.ConvertAll(b => transparent), param != null && param.UseTransparent ? transparent : 0);
    }

    /// <summary>
    /// GenerateOutput: each cell of PixelSizeX x PixelSizeY over the points' rectangle holds the
    /// mean height of the points in it, BlankValue where there are none.
    /// </summary>
    internal static bool RunPointsToGrid(XDMBandPointsToGrid* p, Elnovex.XDL.XThread* thd)
    {
        N.XBandParamPointsToGrid param = RsProcess.Of(p).Param as N.XBandParamPointsToGrid;
        if (param == null || param.ArrPoint.Count == 0 || param.PixelSizeX <= 0 || param.PixelSizeY <= 0)
        {
            return false;
        }
        double minx = double.MaxValue, maxx = double.MinValue, miny = double.MaxValue, maxy = double.MinValue;
        foreach (XVertex3d v in param.ArrPoint)
        {
            minx = Math.Min(minx, v.x);
            maxx = Math.Max(maxx, v.x);
            miny = Math.Min(miny, v.y);
            maxy = Math.Max(maxy, v.y);
        }
        RsBand o = RsBand.Of((XDMBand*)p);
        o.Place(minx, maxy, param.PixelSizeX, param.PixelSizeY);
        o.XSize = o.YSize = 0;
        o.Resize((int)Math.Floor((maxx - minx) / param.PixelSizeX) + 1, (int)Math.Floor((maxy - miny) / param.PixelSizeY) + 1);
        int[] count = new int[o.Pixels.Length];
        foreach (XVertex3d v in param.ArrPoint)
        {
            int c, r;
            o.PixelAt(v.x, v.y, out c, out r);
            o[c, r] += v.z;
            count[r * o.XSize + c]++;
        }
        for (int i = 0; i < count.Length; i++)
        {
            o.Pixels[i] = count[i] == 0 ? param.BlankValue : o.Pixels[i] / count[i];
        }
        return true;
    }

    /// <summary>
    /// DoFusion: on the second (high-resolution) band's grid, the first band's pixel under it
    /// times the high one (multiplicative), their mean (average), or the first scaled by the
    /// high one over its mean (Brovey).
    /// </summary>
    internal static bool RunBandFusion(XDMBandFusion* p, Elnovex.XDL.XThread* thd)
    {
        N.XBandParamFusion param = RsProcess.Of(p).Param as N.XBandParamFusion;
        RsBand ms = param == null ? null : Source(param.SrcBand1), high = param == null ? null : Source(param.SrcBand2);
        if (ms == null || high == null)
        {
            return false;
        }
        double mean = Mean(high.Pixels);
        RsBand o = RsBand.Of((XDMBand*)p);
        return Map(o, high, (x, y) =>
        {
            double m = Under(o, ms, x, y), h = high[x, y];
            m = m == 1.7E+308 ? 0 : m;
            return param.FusionType == N.eFusionType.Multiplicative ? m * h : param.FusionType == N.eFusionType.Average ? (m + h) / 2 : (mean == 0 ? 0 : m * h / mean);
        });
    }

    /// <summary>
    /// DoPCASharpenPreProcess: the red band sharpened by the high-resolution one, on the high
    /// band's grid, the high band weighted by WeightHigh (0 unless set: the red band as it is)
    /// against the component it stands in for. Brovey: red times the weighted high band over the
    /// intensity (the mean of red, green and blue). IHS: red plus the weighted difference of the
    /// high band, given the intensity's mean and spread, and the intensity. PCA: the same along the
    /// first principal component of red, green and blue.
    /// </summary>
    internal static bool RunImageSharpen(XDMBandImageSharpen* p, Elnovex.XDL.XThread* thd)
    {
        N.XBandParamImageSharpen param = RsProcess.Of(p).Param as N.XBandParamImageSharpen;
        RsBand[] ms = param == null ? null : Sources(new[] { param.SrcBandInputR, param.SrcBandInputG, param.SrcBandInputB });
        RsBand high = param == null ? null : Source(param.SrcBandHigh);
        if (ms == null || high == null)
        {
            return false;
        }
        RsBand o = RsBand.Of((XDMBand*)p);
        Output(o, high, high.XSize, high.YSize);
        double[][] v = new double[o.Pixels.Length][];
        for (int i = 0; i < v.Length; i++)
        {
            v[i] = Array.ConvertAll(ms, s => Under(o, s, i % o.XSize, i / o.XSize));
            v[i] = Array.ConvertAll(v[i], d => d == 1.7E+308 ? 0 : d);
        }
        bool pca = param.ImageSharpenType == N.eImageSharpenType.PCA;
        double[] e = pca ? FirstComponent(v, ms.Length) : new[] { 1 / 3.0, 1 / 3.0, 1 / 3.0 };
        double[] c = Array.ConvertAll(v, u => u[0] * e[0] + u[1] * e[1] + u[2] * e[2]);
        Func<double, double> matching = Matching(high.Pixels, c);
        double w = param.WeightHigh;
        for (int i = 0; i < v.Length; i++)
        {
            double h = high.Pixels[i];
            o.Pixels[i] = param.ImageSharpenType == N.eImageSharpenType.Brovey ? (c[i] == 0 ? 0 : v[i][0] * (w * h + (1 - w) * c[i]) / c[i])
                : v[i][0] + w * (pca ? e[0] : 1) * (matching(h) - c[i]);
        }
        return true;
    }

    /// <summary>
    /// The unit axis of the vectors' widest spread (power iteration on their covariance from the
    /// diagonal, so its components sum to more than 0).
    /// </summary>
    private static double[] FirstComponent(double[][] v, int n)
    {
        double[] mean = new double[n], e = new double[n];
        double[,] cov = new double[n, n];
        foreach (double[] u in v)
        {
            for (int i = 0; i < n; i++)
            {
                mean[i] += u[i] / v.Length;
            }
        }
        foreach (double[] u in v)
        {
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    cov[i, j] += (u[i] - mean[i]) * (u[j] - mean[j]);
                }
            }
        }
        for (int i = 0; i < n; i++)
        {
            e[i] = 1 / Math.Sqrt(n);
        }
        for (int it = 0; it < 100; it++)
        {
            double[] next = new double[n];
            for (int i = 0; i < n; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    next[i] += cov[i, j] * e[j];
                }
            }
            double norm = Norm(next);
            if (norm == 0)
            {
                break;
            }
            e = Array.ConvertAll(next, d => d / norm);
        }
        return e;
    }

    /// <summary>
    /// PreProcessPlateaueq: histogram equalization of the values rounded to 0..255, each level's
    /// count cut at contrast times the mean count.
    /// </summary>
    internal static bool RunHdrCompression(XDMBandHDRC* p, float contrast, Elnovex.XDL.XThread* thd)
    {
        RsProcess process = RsProcess.Of(p);
        N.XBandParamHDRC param = process.Param as N.XBandParamHDRC;
        RsBand s = param == null ? null : Source(param.SrcBand);
        if (s == null || s.Pixels.Length == 0)
        {
            return false;
        }
        double[] hist = new double[256];
        foreach (double v in s.Pixels)
        {
            hist[(int)Math.Max(0, Math.Min(255, Math.Round(v)))]++;
        }
        double plateau = contrast > 0 ? contrast * s.Pixels.Length / 256.0 : double.MaxValue, total = 0;
        for (int i = 0; i < 256; i++)
        {
            hist[i] = Math.Min(hist[i], plateau);
            total += hist[i];
        }
        double[] cdf = new double[256];
        double run = 0;
        for (int i = 0; i < 256; i++)
        {
            run += hist[i];
            cdf[i] = 255.0 * run / total;
        }
        Map(RsBand.Of((XDMBand*)p), s, (x, y) => Math.Round(cdf[(int)Math.Max(0, Math.Min(255, Math.Round(s[x, y])))]));
        RsBand.Of((XDMBand*)p).DataType = 1;
        process.Done = true;
        return true;
    }

    /// <summary>
    /// DoHDRC: multi-scale tone compression runs now; for plateau equalization, whether it has run.
    /// </summary>
    internal static bool IsHdrReady(XDMBandHDRC* p, Elnovex.XDL.XThread* thd)
    {
        N.XBandParamHDRC param = RsProcess.Of(p).Param as N.XBandParamHDRC;
        return param != null && param.HdrcType == N.eHDRCType.MultiScaleTone ? ToneCompression(RsBand.Of((XDMBand*)p), param) : RsProcess.Of(p).Done;
    }

    /// <summary>
    /// Multi-scale tone compression in log(1 + value): the base (the mean of the 3 x 3, 5 x 5 and
    /// 9 x 9 means around the pixel, edges repeating) times DrcMtConstrast plus the detail (the
    /// rest) times DrcMtDetail, stretched to 0..255. Both are 0 unless set (all 0).
    /// </summary>
    private static bool ToneCompression(RsBand o, N.XBandParamHDRC param)
    {
        RsBand s = Source(param.SrcBand);
        if (s == null || s.Pixels.Length == 0)
        {
            return false;
        }
        Func<int, int, double> log = (x, y) => Math.Log(1 + Math.Max(0, s[Math.Max(0, Math.Min(s.XSize - 1, x)), Math.Max(0, Math.Min(s.YSize - 1, y))]));
        Map(o, s, (x, y) =>
        {
            double sum = 0;
            foreach (int r in new[] { 1, 2, 4 })
            {
                for (int k = 0; k < (2 * r + 1) * (2 * r + 1); k++)
                {
                    sum += log(x + k % (2 * r + 1) - r, y + k / (2 * r + 1) - r) / ((2 * r + 1) * (2 * r + 1) * 3);
                }
            }
            return param.DrcMtConstrast * sum + param.DrcMtDetail * (log(x, y) - sum);
        });
        double min, max;
        MinMax(o, out min, out max);
        for (int i = 0; i < o.Pixels.Length; i++)
        {
            o.Pixels[i] = max > min ? Math.Round(255 * (o.Pixels[i] - min) / (max - min)) : 0;
        }
        o.DataType = 1;
        return true;
    }

    /// <summary>
    /// The column and row offsets of a pixel's four neighbours: right, left, below, above.
    /// </summary>
    private static readonly int[][] FourNeighbours = { new[] { 1, 0 }, new[] { -1, 0 }, new[] { 0, 1 }, new[] { 0, -1 } };

    /// <summary>
    /// GenerateRegions: the 4-connected areas of values in ValidAreaMin..ValidAreaMax, numbered 1,
    /// 2, ... from the top left; areas outside FilterAreaMin..FilterAreaMax pixels (where set) and
    /// other pixels are 0.
    /// </summary>
    internal static void RunRegionGen(XDMBandRegionGen* p, int level, Elnovex.XDL.XThread* thd)
    {
        N.XBandParamRegionGen param = RsProcess.Of(p).Param as N.XBandParamRegionGen;
        RsBand s = param == null ? null : Source(param.SrcBand);
        RsBand o = RsBand.Of((XDMBand*)p);
        if (!Map(o, s, (x, y) => 0.0))
        {
            return;
        }
        int next = 1;
        for (int i = 0; i < o.Pixels.Length; i++)
        {
            if (o.Pixels[i] != 0 || s.Pixels[i] < param.ValidAreaMin || s.Pixels[i] > param.ValidAreaMax)
            {
                continue;
            }
            List<int> area = new List<int> { i };
            o.Pixels[i] = next;
            for (int a = 0; a < area.Count; a++)
            {
                int x = area[a] % o.XSize, y = area[a] / o.XSize;
                foreach (int[] d in FourNeighbours)
                {
                    int nx = x + d[0], ny = y + d[1], j = ny * o.XSize + nx;
                    if (nx >= 0 && ny >= 0 && nx < o.XSize && ny < o.YSize && o.Pixels[j] == 0 && s.Pixels[j] >= param.ValidAreaMin && s.Pixels[j] <= param.ValidAreaMax)
                    {
                        o.Pixels[j] = next;
                        area.Add(j);
                    }
                }
            }
            bool keep = (param.FilterAreaMin <= 0 || area.Count >= param.FilterAreaMin) && (param.FilterAreaMax <= 0 || area.Count <= param.FilterAreaMax);
            foreach (int j in area)
            {
                o.Pixels[j] = keep ? next : -1;
            }
            next += keep ? 1 : 0;
        }
        for (int i = 0; i < o.Pixels.Length; i++)
        {
            o.Pixels[i] = Math.Max(o.Pixels[i], 0);
        }
    }

    internal static void BindRiverBand(XDMBandRiverDetect* p, XDMBand* ndwi)
    {
        RsProcess.Of(p).Bands.Clear();
        RsProcess.Of(p).Bands.Add((IntPtr)ndwi);
    }

    /// <summary>
    /// Detect: 1 where the NDWI band is above zero (water), else 0.
    /// </summary>
    internal static bool RunRiverDetect(XDMBandRiverDetect* p, int level, Elnovex.XDL.XThread* thd)
    {
        RsProcess process = RsProcess.Of(p);
        RsBand s = process.Bands.Count == 0 ? null : RsBand.Of((XDMBand*)process.Bands[0]);
        return Map(RsBand.Of((XDMBand*)p), s, (x, y) => s[x, y] > 0 ? 1.0 : 0.0);
    }

    // ---- change detection by signatures ----

    /// <summary>
    /// Binds SetInputParam's SrcBand1 (slot 0, the class band before).
    /// </summary>
    internal static void BindChangeSignatureBand1(XDMBandChangeDetectSig* p, XDMBand* band) => Bind(RsProcess.Of(p), 0, band);

    /// <summary>
    /// Binds SetInputParam's SrcBand2 (slot 1, the class band after).
    /// </summary>
    internal static void BindChangeSignatureBand2(XDMBandChangeDetectSig* p, XDMBand* band) => Bind(RsProcess.Of(p), 1, band);

    private static void Bind(RsProcess process, int index, XDMBand* band)
    {
        while (process.Bands.Count <= index)
        {
            process.Bands.Add(IntPtr.Zero);
        }
        process.Bands[index] = (IntPtr)band;
    }

    internal static void ReleaseChangeSignature(XDMBandChangeDetectSig* p) => RsProcess.Of(p).Colors.Clear();

    internal static void SetChangeSignature(XDMBandChangeDetectSig* p, ushort from, ushort to, uint color) => RsProcess.Of(p).Colors[(uint)from << 16 | to] = color;

    /// <summary>
    /// Clears the counts of the pairs (CalcChangeStatistics computes them).
    /// </summary>
    internal static void ResetChangeSignature(XDMBandChangeDetectSig* p) => RsProcess.Of(p).Counts.Clear();

    /// <summary>
    /// Counts the pixels of the window (columns x1..x2, rows y1..y2) whose classes go from one to
    /// the other of a pair set; the band shows the pair's colour there, else 0. 1 when done.
    /// </summary>
    internal static int ComputeChangeSignature(XDMBandChangeDetectSig* p, int x1, int x2, int y1, int y2, Elnovex.XDL.XThread* thd)
    {
        RsProcess process = RsProcess.Of(p);
        if (process.Bands.Count < 2 || process.Bands[0] == IntPtr.Zero || process.Bands[1] == IntPtr.Zero)
        {
            return 0;
        }
        RsBand a = RsBand.Of((XDMBand*)process.Bands[0]), b = RsBand.Of((XDMBand*)process.Bands[1]);
        RsBand o = RsBand.Of((XDMBand*)p);
        Map(o, a, (x, y) => 0.0);
        process.Counts.Clear();
        for (int y = Math.Max(0, y1); y <= Math.Min(y2, a.YSize - 1); y++)
        {
            for (int x = Math.Max(0, x1); x <= Math.Min(x2, a.XSize - 1); x++)
            {
                uint key = (uint)a[x, y] << 16 | (uint)b[x, y];
                uint color;
                if (process.Colors.TryGetValue(key, out color))
                {
                    long n;
                    process.Counts.TryGetValue(key, out n);
                    process.Counts[key] = n + 1;
                    o[x, y] = color;
                }
            }
        }
        return 1;
    }

    internal static long GetChangeSignature(XDMBandChangeDetectSig* p, ushort from, ushort to)
    {
        long n;
        RsProcess.Of(p).Counts.TryGetValue((uint)from << 16 | to, out n);
        return n;
    }

    // Display colours of the change bands: kept for the display.
    internal static void SetChangeColorTable(XDMBandChangeDetect* p, _XCOLORTABLE table) => RsProcess.Of(p).Min = (int)table;

    internal static void SetChangeThreshold(XDMBandChangeDetect* p, int index, uint color) => RsProcess.Of(p).Colors[(uint)index] = color;

    internal static void SetSpecAngColorTable(XDMBandChangeDetectSpecAng* p, _XCOLORTABLE table) => RsProcess.Of(p).Min = (int)table;

    internal static void SetSpecAngThreshold(XDMBandChangeDetectSpecAng* p, int index, uint color) => RsProcess.Of(p).Colors[(uint)index] = color;

    // ---- sensor-model processors and shadow enhancement ----

    /// <summary>
    /// SetInputParam's source band: slant to ground range needs the SAR sensor model, which is not
    /// here; refused, the band left as it was.
    /// </summary>
    internal static bool SetSarS2GSource(XDMBandSarS2G* p, XDMBand* src) => false;

    internal static void SetSarSensor(XDMBandSarS2G* p, Elnovex.XDL.SM.XSarSensor* sensor) => RsProcess.Of(p).Bands.Add((IntPtr)sensor);

    /// <summary>
    /// The shadow-enhanced band: the parameters give the source alone, so the shadow mask is the
    /// source's darker class by Otsu's threshold; its pixels take the mean and spread of the pixels
    /// outside it, the others stay. A band of one value has no shadow.
    /// </summary>
    internal static void dtp(Elnovex.XDL.RSEX.XDMBandShadowEnhance* p, XDMBand* src)
    {
        RsBand s = RsBand.Of(src);
        double[] v = Sorted(s.Pixels);
        double total = 0, run = 0, best = 0, cut = double.MinValue;
        foreach (double d in v)
        {
            total += d;
        }
        for (int i = 0; i + 1 < v.Length; i++)
        {
            run += v[i];
            double n1 = i + 1, n2 = v.Length - n1, between = n1 * n2 * Math.Pow(run / n1 - (total - run) / n2, 2);
            if (v[i] < v[i + 1] && between > best)
            {
                best = between;
                cut = v[i];
            }
        }
        Func<double, double> matching = Matching(Array.FindAll(s.Pixels, d => d <= cut), Array.FindAll(s.Pixels, d => d > cut));
        Map(RsBand.Of((XDMBand*)p), s, (x, y) => s[x, y] > cut ? s[x, y] : matching(s[x, y]));
    }

    /// <summary>
    /// No epipolar sensor model is computed: none is given back.
    /// </summary>
    internal static Elnovex.XDL.SM.XRpc* GetEpipolarSensor(XDMBandEpipolar* p) => null;

    internal static Elnovex.XDL.SM.XRpc* GetEpipolarRpc(XDMBandEpipolar* p) => null;

    /// <summary>
    /// Generate: heights from an epipolar pair need its sensor models, which are not here; refused.
    /// </summary>
    internal static bool ComputeEpipolarDem(XDMBandEpipolarDEM* p, int skip, int x1, int x2, int y1, int y2, double psx, double psy, Elnovex.XDL.XThread* thd) => false;
}
