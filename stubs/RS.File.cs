// Stand-in for the native core's raster file object (Elnovex.XDL.RS.XRSFile): the file holds its
// spatial reference, SAR parameters and orbit in its block, and its bands and path in NativeHeap's
// table (RsFile). A loaded file owns its bands; a file being saved only refers to the bands bound
// to it. The file's pixel sizes are band 0's. Reading and writing are in IO.Tiff.cs.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Elnovex.XDL;
using Elnovex.XDL.CC;
using Elnovex.XDL.RS;

namespace Elnovex.XDL.RS
{
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct XRSFile
    {
        public XSpatialReference* SR;
        public XSarParameters* SarParameters;
        public XOrbit* Orbit;
    }

    internal sealed unsafe class RsFile
    {
        internal readonly List<IntPtr> Bands = new List<IntPtr>();
        internal bool OwnsBands;
        /// <summary>
        /// Set once the file is read from or written to disk.
        /// </summary>
        internal string Path;

        internal static RsFile Of(XRSFile* file)
        {
            return NativeHeap.State<RsFile>(file);
        }

        internal RsBand Band(int i)
        {
            return RsBand.Of((XDMBand*)Bands[i]);
        }
    }
}

internal unsafe partial class Module1
{
    internal static XRSFile* NewRsFile()
    {
        XRSFile* file = (XRSFile*)NativeHeap.Allocate((ulong)sizeof(XRSFile));
        file->SR = (XSpatialReference*)NativeHeap.Allocate((ulong)sizeof(XSpatialReference));
        return file;
    }

    internal static void DeleteRsFile(XRSFile* file)
    {
        RsFile f = RsFile.Of(file);
        if (f.OwnsBands)
        {
            foreach (IntPtr band in f.Bands)
            {
                DeleteBand((XDMBand*)band);
            }
        }
        BindFileSarParameters(file, null);
        BindFileOrbit(file, null);
        NativeHeap.Free(file->SR);
        NativeHeap.Free(file);
    }

    /// <summary>
    /// The band stays its owner's; the file only refers to it. A missing file is ignored.
    /// </summary>
    internal static void BindFileBand(XRSFile* file, XDMBand* band)
    {
        if (file != null && band != null)
        {
            RsFile.Of(file).Bands.Add((IntPtr)band);
        }
    }

    /// <summary>
    /// The file takes the block over and frees the one it held; null only frees that.
    /// </summary>
    internal static void BindFileSarParameters(XRSFile* file, XSarParameters* p)
    {
        if (file->SarParameters != p)
        {
            NativeHeap.Free(file->SarParameters);
        }
        file->SarParameters = p;
    }

    internal static void BindFileOrbit(XRSFile* file, XOrbit* p)
    {
        if (file->Orbit != p)
        {
            NativeHeap.Free(file->Orbit);
        }
        file->Orbit = p;
    }

    internal static XSpatialReference* GetRsFileSpatialRef(XRSFile* file) => file->SR;

    internal static void SetRsFileSpatialRefValue(XRSFile* file, XSpatialReference* pSR) => CcNative.SRCopy(file->SR, pSR);

    // XRSLoadFile/XRSSaveFile.XPixelSize and YPixelSize: band 0's, -1 with no band.
    internal static double GetRsFileXPixelSize(XRSFile* file) => RsFile.Of(file).Bands.Count == 0 ? -1.0 : RsFile.Of(file).Band(0).XPixelSize;

    internal static double GetRsFileYPixelSize(XRSFile* file) => RsFile.Of(file).Bands.Count == 0 ? -1.0 : RsFile.Of(file).Band(0).YPixelSize;

    internal static bool IsRsFileOpen(XRSFile* file) => RsFile.Of(file).Path != null;

    internal static string GetRsFilePath(XRSFile* file) => RsFile.Of(file).Path;

    internal static int GetRsFileBandCount(XRSFile* file) => RsFile.Of(file).Bands.Count;

    /// <summary>
    /// Null outside 0 .. count - 1.
    /// </summary>
    internal static XDMBand* GetRsFileBand(XRSFile* file, int index)
    {
        List<IntPtr> bands = RsFile.Of(file).Bands;
        return index < 0 || index >= bands.Count ? null : (XDMBand*)bands[index];
    }
}
