// Stand-in for the native core's extended raster objects (Elnovex.XDL.RSEX, called through 006's
// short Module1 names): the mosaic helper (files grouped by band count into mosaic managers; each
// manager's band i is really merged from band i of its files over the rectangle that holds them
// all, later files covering earlier ones except where a band's transparent value is; histogram
// matching gives each later file the first one's mean and spread, transparent pixels left out of
// both and still let through), the shadow-enhancement band's
// block (its pixels: RS.Process.cs) and the mask's polygon mode (it holds no polygons). Automatic GCP generation (XGenPMAG) is a plain stand-in: it keeps the
// control points and search range it is given, holds an empty image and reference band, and
// generates no new points.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Elnovex.XDL;
using Elnovex.XDL.RS;
using Elnovex.XDL.RSEX;

namespace Elnovex.XDL.RSEX
{
    [StructLayout(LayoutKind.Sequential, Size = 9000)]
    public struct XDMBandMosaicLT
    {
        public XDMBand Band;
    }

    [StructLayout(LayoutKind.Sequential, Size = 9000)]
    public struct XDMBandShadowEnhance
    {
        public XDMBand Band;
    }

    [StructLayout(LayoutKind.Sequential, Size = 464)]
    public struct XMosaicHelper
    {
        public long Reserved;
    }

    [StructLayout(LayoutKind.Sequential, Size = 1192)]
    public struct XGenPMAG
    {
        public int Reserved;
    }

    internal sealed unsafe class RsMosaic
    {
        internal sealed class Manager
        {
            internal readonly List<IntPtr> Files = new List<IntPtr>();
            internal readonly List<IntPtr> Mosaics = new List<IntPtr>();
            internal readonly Dictionary<IntPtr, double> Transparent = new Dictionary<IntPtr, double>();
            internal int Histogram;
            internal bool Matched;
        }

        internal readonly List<Manager> Managers = new List<Manager>();

        internal static RsMosaic Of(XMosaicHelper* p)
        {
            return NativeHeap.State<RsMosaic>(p);
        }

        internal Manager At(int index)
        {
            return index >= 0 && index < Managers.Count ? Managers[index] : null;
        }
    }

    internal sealed class RsPmag
    {
        internal readonly List<double[]> BaseGcps = new List<double[]>();
        internal int[] SearchRange = new int[4];
        internal IntPtr Image, Reference;
    }
}

internal unsafe partial class Module1
{
    internal static XMosaicHelper* CloneMosaicHelper(XMosaicHelper* p)
    {
        RsMosaic.Of(p);
        return p;
    }

    /// <summary>
    /// Frees the mosaic bands; the files stay their owners'.
    /// </summary>
    internal static void duo(XMosaicHelper* p)
    {
        foreach (RsMosaic.Manager m in RsMosaic.Of(p).Managers)
        {
            foreach (IntPtr band in m.Mosaics)
            {
                DeleteBand((XDMBand*)band);
            }
        }
        NativeHeap.DropState(p);
    }

    /// <summary>
    /// AddXRSFile: the file joins the first manager whose files have as many bands, or a new one;
    /// its bands take the transparent value given.
    /// </summary>
    internal static bool dun(XMosaicHelper* p, XRSFile* file, double transparent)
    {
        RsFile f = RsFile.Of(file);
        if (f.Bands.Count == 0)
        {
            return false;
        }
        RsMosaic mosaic = RsMosaic.Of(p);
        RsMosaic.Manager m = mosaic.Managers.Find(x => RsFile.Of((XRSFile*)x.Files[0]).Bands.Count == f.Bands.Count);
        if (m == null)
        {
            m = new RsMosaic.Manager();
            mosaic.Managers.Add(m);
            for (int i = 0; i < f.Bands.Count; i++)
            {
                m.Mosaics.Add((IntPtr)NativeHeap.Allocate((ulong)sizeof(XDMBandMosaicLT)));
            }
        }
        m.Files.Add((IntPtr)file);
        foreach (IntPtr band in f.Bands)
        {
            m.Transparent[band] = transparent;
        }
        Remosaic(m);
        return true;
    }

    private static void Remosaic(RsMosaic.Manager m)
    {
        for (int i = 0; i < m.Mosaics.Count; i++)
        {
            List<RsBand> bands = new List<RsBand>();
            List<double> transparent = new List<double>();
            foreach (IntPtr file in m.Files)
            {
                IntPtr band = RsFile.Of((XRSFile*)file).Bands[i];
                RsBand b = RsBand.Of((XDMBand*)band);
                if (m.Matched && bands.Count > 0)
                {
                    b = Matched(b, m.Transparent[band], bands[0], transparent[0]);
                }
                bands.Add(b);
                transparent.Add(m.Transparent[band]);
            }
            RsProcess.Of((XDMBand*)m.Mosaics[i]).Mosaic = m;
            Merge(RsBand.Of((XDMBand*)m.Mosaics[i]), bands, transparent, 0);
        }
    }

    /// <summary>
    /// A copy of b with the mean and spread of reference, each without its transparent pixels;
    /// b's transparent pixels stay as they are.
    /// </summary>
    private static RsBand Matched(RsBand b, double transparent, RsBand reference, double referenceTransparent)
    {
        Func<double, double> matching = Matching(Array.FindAll(b.Pixels, v => v != transparent), Array.FindAll(reference.Pixels, v => v != referenceTransparent));
        RsBand copy = new RsBand { XSize = b.XSize, YSize = b.YSize, DataType = b.DataType, Pixels = new double[b.Pixels.Length] };
        copy.Place(b.ULX, b.ULY, b.XPixelSize, b.YPixelSize);
        for (int i = 0; i < copy.Pixels.Length; i++)
        {
            copy.Pixels[i] = b.Pixels[i] == transparent ? transparent : matching(b.Pixels[i]);
        }
        return copy;
    }

    internal static int duk(XMosaicHelper* p) => RsMosaic.Of(p).Managers.Count;

    internal static int duh(XMosaicHelper* p, int m) => RsMosaic.Of(p).At(m)?.Mosaics.Count ?? 0;

    /// <summary>
    /// GetBand: band i of manager m's mosaic; null out of range.
    /// </summary>
    internal static XDMBandMosaicLT* dui(XMosaicHelper* p, int m, int i, bool copy)
    {
        RsMosaic.Manager manager = RsMosaic.Of(p).At(m);
        return manager != null && i >= 0 && i < manager.Mosaics.Count ? (XDMBandMosaicLT*)manager.Mosaics[i] : null;
    }

    /// <summary>
    /// GetDisplayBand: the first band of manager m's mosaic.
    /// </summary>
    internal static XDMBandMosaicLT* duj(XMosaicHelper* p, int m, bool copy) => dui(p, m, 0, copy);

    /// <summary>
    /// ApplyMask: the mosaic again over the files' masks (a stand-in mask holds no polygons).
    /// </summary>
    internal static bool dug(XMosaicHelper* p, int m)
    {
        RsMosaic.Manager manager = RsMosaic.Of(p).At(m);
        if (manager != null)
        {
            Remosaic(manager);
        }
        return manager != null;
    }

    internal static bool duf(XMosaicHelper* p, int m, int type)
    {
        RsMosaic.Manager manager = RsMosaic.Of(p).At(m);
        if (manager != null)
        {
            manager.Histogram = type;
        }
        return manager != null;
    }

    /// <summary>
    /// DoRunHistogramMatching: later files take the first one's mean and spread, unless the
    /// histogram type is 0 (none).
    /// </summary>
    internal static bool due(XMosaicHelper* p, int m)
    {
        RsMosaic.Manager manager = RsMosaic.Of(p).At(m);
        if (manager == null)
        {
            return false;
        }
        manager.Matched = manager.Histogram != 0;
        Remosaic(manager);
        return true;
    }

    /// <summary>
    /// SetBandTransparent: the value of a file band that the mosaic lets through; false when the
    /// band is not in the mosaic.
    /// </summary>
    internal static bool dtc(XDMBandMosaicLT* p, XDMBand* band, double transparent)
    {
        RsMosaic.Manager m = RsProcess.Of(p).Mosaic as RsMosaic.Manager;
        if (m == null || !m.Transparent.ContainsKey((IntPtr)band))
        {
            return false;
        }
        m.Transparent[(IntPtr)band] = transparent;
        Remosaic(m);
        return true;
    }

    // A mask keeps the polygon mode last set; it holds no polygons.
    internal static void dsz(XMask* mask, XRSFile* file, int mode) => mask->Mode = mode;

    internal static void dtb(XMask* mask, XRSFile* file)
    {
    }

    // ---- automatic GCP generation ----

    internal static XGenPMAG* dub(XGenPMAG* p)
    {
        RsPmag pmag = NativeHeap.State<RsPmag>(p);
        pmag.Image = (IntPtr)NativeHeap.Allocate((ulong)sizeof(XDMBand));
        pmag.Reference = (IntPtr)NativeHeap.Allocate((ulong)sizeof(XDMBand));
        return p;
    }

    internal static void DeletePmag(XGenPMAG* p)
    {
        RsPmag pmag = NativeHeap.State<RsPmag>(p);
        DeleteBand((XDMBand*)pmag.Image);
        DeleteBand((XDMBand*)pmag.Reference);
        NativeHeap.Free(p);
    }

    internal static XDMBand* GetPmagImageBand(XGenPMAG* p) => (XDMBand*)NativeHeap.State<RsPmag>(p).Image;

    internal static XDMBand* GetPmagReferenceBand(XGenPMAG* p) => (XDMBand*)NativeHeap.State<RsPmag>(p).Reference;

    internal static void dua(XGenPMAG* p, int x1, int x2, int y1, int y2) => NativeHeap.State<RsPmag>(p).SearchRange = new[] { x1, x2, y1, y2 };

    internal static void dtx(XGenPMAG* p, double xi, double yi, double xr, double yr) => NativeHeap.State<RsPmag>(p).BaseGcps.Add(new[] { xi, yi, xr, yr });

    internal static int dtv(XGenPMAG* p) => NativeHeap.State<RsPmag>(p).BaseGcps.Count;

    internal static void dtu(XGenPMAG* p) => NativeHeap.State<RsPmag>(p).BaseGcps.Clear();

    internal static void dts(XGenPMAG* p) => NativeHeap.State<RsPmag>(p).BaseGcps.Clear();

    /// <summary>
    /// RemoveAllTriWarp: the stand-in builds no triangle warps.
    /// </summary>
    internal static void dty(XGenPMAG* p)
    {
    }

    /// <summary>
    /// GenerateGCP: no matching is done; true when there are base points to start from.
    /// </summary>
    internal static bool dtt(XGenPMAG* p, XThread* thd) => NativeHeap.State<RsPmag>(p).BaseGcps.Count > 0;
}
