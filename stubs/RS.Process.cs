// Stand-in for the native core's band processors (Elnovex.XDL.RS.XDMBandFlip ... XDMBandUnSuperClass,
// the mask and raster-to-vector blocks). Each processor is a band (RsBand) whose pixels are
// computed, in the plainest form of what its name and parameters say, from its source bands when
// its parameters are set (SetBandParam) or when its compute step runs: flip, rotate, resize and
// affine transform (nearest pixel), tile merge, points to grid, data-type conversion, complex parts,
// binary, 3 x 3 filters, band math (expressions through System.Data), mask, index transform,
// fusion, sharpening, enhancement, histogram matching, plateau equalization, GIS classes, land
// cover, regions, rivers, change detection, supervised classification and clustering. The
// sensor-model work (geocorrection, map conversion, epipolar images, topographic model, SAR slant
// to ground, shadow enhancement) is a plain stand-in: the output is the source's pixels, placed as
// the source; an epipolar DEM is flat at the predefined height.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Elnovex.XDL;
using Elnovex.XDL.CC;
using Elnovex.XDL.RS;
using N = Elnovex.NXDL.NRS;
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
    /// Each output pixel takes the source pixel nearest to where(column, row), or blank outside.
    /// </summary>
    private static bool Warp(RsBand o, RsBand s, int nx, int ny, double blank, Func<int, int, double[]> where)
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
                double v = s[(int)Math.Floor(at[0] + 0.5), (int)Math.Floor(at[1] + 0.5)];
                o[x, y] = v == 1.7E+308 ? blank : v;
            }
        }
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

    private static double Mean(RsBand s)
    {
        double sum = 0;
        foreach (double v in s.Pixels)
        {
            sum += v;
        }
        return s.Pixels.Length == 0 ? 0 : sum / s.Pixels.Length;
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
                return s != null && Warp(o, s, s.XSize, s.YSize, 0, (x, y) => new double[]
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
                return s != null && Warp(o, s, s.XSize, s.YSize, p.BlankValue, (x, y) => Rotated(x - ox, y - oy, p.CenterPos.X, p.CenterPos.Y, angle));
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
                return Warp(o, s, nx, ny, p.BlankValue, (x, y) => new[] { (x + 0.5) * s.XSize / nx - 0.5, (y + 0.5) * s.YSize / ny - 0.5 });
            }
            case N.XBandParamAffineTransform p:
            {
                RsBand s = Source(p.SrcBand);
                double ox = p.Offset == null ? 0 : p.Offset.x, oy = p.Offset == null ? 0 : p.Offset.y;
                double sx = p.Scale == null || p.Scale.x == 0 ? 1 : p.Scale.x, sy = p.Scale == null || p.Scale.y == 0 ? 1 : p.Scale.y;
                double angle = p.RotateAngle == null ? 0 : p.RotateAngle.rad;
                return s != null && Warp(o, s, s.XSize, s.YSize, p.BlankValue, (x, y) =>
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
                double min = p.CutMin, max = p.CutMax;
                if (p.CutType != N.eCompCutType.CUT_DEFAULT || max <= min)
                {
                    MinMax(s, out min, out max);
                }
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
                // Mean and spread of the source become the reference's, cut to MinOut..MaxOut.
                RsBand s = Source(p.SrcBand), r = Source(p.RefBand);
                if (s == null || r == null)
                {
                    return false;
                }
                Func<double, double> matching = Matching(s, r);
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
            case N.XBandParamEpipolar p:
            {
                RsBand s = Source(p.LeftImageFlag ? p.SrcBandL : p.SrcBandR);
                return Map(o, s, (x, y) => s[x, y]);
            }
            case N.XBandParamGeoCorrect p:
            {
                RsBand s = Source(p.SrcBand);
                return Map(o, s, (x, y) => s[x, y]);
            }
            case N.XBandParamMapConv p:
            {
                RsBand s = Source(p.SrcBand);
                return Map(o, s, (x, y) => s[x, y]);
            }
            case N.XBandParamTopoModel p:
            {
                RsBand s = Source(p.SrcBand);
                return Map(o, s, (x, y) => s[x, y]);
            }
        }
        return true;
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

    private static double Spread(RsBand s, double mean)
    {
        double sum = 0;
        foreach (double v in s.Pixels)
        {
            sum += (v - mean) * (v - mean);
        }
        return s.Pixels.Length == 0 ? 0 : Math.Sqrt(sum / s.Pixels.Length);
    }

    /// <summary>
    /// Histogram matching: the map that gives values of s the mean and spread of r (a spread of
    /// s of 0 keeps the distances from the mean).
    /// </summary>
    private static Func<double, double> Matching(RsBand s, RsBand r)
    {
        double ms = Mean(s), mr = Mean(r), ss = Spread(s, ms), sr = Spread(r, mr);
        return v => mr + (v - ms) * (ss > 0 ? sr / ss : 1);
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
    /// A 3 x 3 neighbourhood (edges repeat the nearest pixel) through the method.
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
            double[] n = new double[9];
            for (int k = 0; k < 9; k++)
            {
                n[k] = s[Math.Max(0, Math.Min(s.XSize - 1, x + k % 3 - 1)), Math.Max(0, Math.Min(s.YSize - 1, y + k / 3 - 1))];
            }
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
    /// K-means (also for ISODATA and fuzzy) from centres spread evenly between each band's minimum
    /// and maximum, or sequential clustering (a pixel farther than MaxRadiusCluster from every
    /// centre starts a new cluster while there is room). Pixels get cluster number + 1, 0 when the
    /// first band holds NullValue.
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
        bool sequential = param.Method == N.eUnSuperClassMethod.Sequential;
        if (!sequential)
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
        }
        int iterations = sequential ? 1 : Math.Max(1, param is N.XBandParamUnSuperClassKMeans ? ((N.XBandParamUnSuperClassKMeans)param).MaxIteration
            : param is N.XBandParamUnSuperClassIsodata ? ((N.XBandParamUnSuperClassIsodata)param).MaxIteration : 10);
        int exitPercent = param is N.XBandParamUnSuperClassKMeans ? ((N.XBandParamUnSuperClassKMeans)param).ExitPercentOfChange : 0;
        for (int it = 0; it < iterations; it++)
        {
            int changed = 0;
            long[] count = new long[k];
            double[,] sum = new double[k, bands.Length];
            for (int i = 0; i < pixels.Count; i++)
            {
                double[] v = pixels[i];
                int best = -1;
                if (v[0] != param.NullValue)
                {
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
                    if (sequential && (best < 0 || bestD > param.MaxRadiusCluster) && centres.Count < k)
                    {
                        centres.Add((double[])v.Clone());
                        best = centres.Count - 1;
                    }
                    count[best]++;
                    for (int b = 0; b < v.Length; b++)
                    {
                        sum[best, b] += v[b];
                        if (sequential)
                        {
                            centres[best][b] = sum[best, b] / count[best];
                        }
                    }
                }
                changed += label[i] != best + 1 ? 1 : 0;
                label[i] = best + 1;
            }
            for (int c = 0; c < centres.Count && !sequential; c++)
            {
                for (int b = 0; b < bands.Length && count[c] > 0; b++)
                {
                    centres[c][b] = sum[c, b] / count[c];
                }
            }
            if (thd != null)
            {
                thd->Percent = 100 * (it + 1) / iterations;
            }
            if (it > 0 && changed * 100 <= exitPercent * pixels.Count)
            {
                break;
            }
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
        double mean = Mean(high);
        RsBand o = RsBand.Of((XDMBand*)p);
        return Map(o, high, (x, y) =>
        {
            double m = Under(o, ms, x, y), h = high[x, y];
            m = m == 1.7E+308 ? 0 : m;
            return param.FusionType == N.eFusionType.Multiplicative ? m * h : param.FusionType == N.eFusionType.Average ? (m + h) / 2 : (mean == 0 ? 0 : m * h / mean);
        });
    }

    /// <summary>
    /// DoPCASharpenPreProcess: the red band sharpened by the high-resolution one (Brovey: red times
    /// high over the mean of red, green and blue), on the high band's grid.
    /// </summary>
    internal static bool RunImageSharpen(XDMBandImageSharpen* p, Elnovex.XDL.XThread* thd)
    {
        N.XBandParamImageSharpen param = RsProcess.Of(p).Param as N.XBandParamImageSharpen;
        RsBand r = param == null ? null : Source(param.SrcBandInputR), g = param == null ? null : Source(param.SrcBandInputG);
        RsBand b = param == null ? null : Source(param.SrcBandInputB), high = param == null ? null : Source(param.SrcBandHigh);
        if (r == null || g == null || b == null || high == null)
        {
            return false;
        }
        RsBand o = RsBand.Of((XDMBand*)p);
        return Map(o, high, (x, y) =>
        {
            double vr = Under(o, r, x, y), sum = vr + Under(o, g, x, y) + Under(o, b, x, y);
            return sum == 0 || vr == 1.7E+308 ? 0 : vr * high[x, y] * 3 / sum;
        });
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
    /// DoHDRC: whether the compression has run.
    /// </summary>
    internal static bool IsHdrReady(XDMBandHDRC* p, Elnovex.XDL.XThread* thd) => RsProcess.Of(p).Done;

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
    /// SetInputParam's first band (the class band before).
    /// </summary>
    internal static void UnbindChangeSignatureBand(XDMBandChangeDetectSig* p, XDMBand* band) => Bind(RsProcess.Of(p), 0, band);

    /// <summary>
    /// SetInputParam's second band (the class band after).
    /// </summary>
    internal static void BindChangeSignatureBand(XDMBandChangeDetectSig* p, XDMBand* band) => Bind(RsProcess.Of(p), 1, band);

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

    // ---- sensor-model processors: plain stand-ins ----

    /// <summary>
    /// SetInputParam's source band: the ground-range image is the slant-range one.
    /// </summary>
    internal static void RunSarS2G(XDMBandSarS2G* p, XDMBand* src)
    {
        RsBand s = RsBand.Of(src);
        Map(RsBand.Of((XDMBand*)p), s, (x, y) => s[x, y]);
    }

    internal static void SetSarSensor(XDMBandSarS2G* p, Elnovex.XDL.SM.XSarSensor* sensor) => RsProcess.Of(p).Bands.Add((IntPtr)sensor);

    /// <summary>
    /// The shadow-enhanced band is the source's pixels.
    /// </summary>
    internal static void dtp(Elnovex.XDL.RSEX.XDMBandShadowEnhance* p, XDMBand* src)
    {
        RsBand s = RsBand.Of(src);
        Map(RsBand.Of((XDMBand*)p), s, (x, y) => s[x, y]);
    }

    /// <summary>
    /// No epipolar sensor model is computed: none is given back.
    /// </summary>
    internal static Elnovex.XDL.SM.XRpc* GetEpipolarSensor(XDMBandEpipolar* p) => null;

    internal static Elnovex.XDL.SM.XRpc* GetEpipolarRpc(XDMBandEpipolar* p) => null;

    /// <summary>
    /// Generate: a flat DEM at the parameters' predefined height (BlankValue) over the window of
    /// the left band, at the pixel sizes asked.
    /// </summary>
    internal static bool ComputeEpipolarDem(XDMBandEpipolarDEM* p, int skip, int x1, int x2, int y1, int y2, double psx, double psy, Elnovex.XDL.XThread* thd)
    {
        N.XBandParamEpipolarDEM param = RsProcess.Of(p).Param as N.XBandParamEpipolarDEM;
        RsBand s = param == null ? null : Source(param.SrcBandL);
        if (s == null || psx <= 0 || psy <= 0 || x2 <= x1 || y2 <= y1)
        {
            return false;
        }
        RsBand o = RsBand.Of((XDMBand*)p);
        CcNative.SRCopy(o.SR, s.SR);
        o.XSize = o.YSize = 0;
        o.Place(s.ULX + x1 * s.XPixelSize, s.ULY - y1 * s.YPixelSize, psx, psy);
        o.Resize((int)Math.Ceiling((x2 - x1) * s.XPixelSize / psx), (int)Math.Ceiling((y2 - y1) * s.YPixelSize / psy));
        for (int i = 0; i < o.Pixels.Length; i++)
        {
            o.Pixels[i] = param.BlankValue;
        }
        o.DataType = 8;
        return true;
    }
}
