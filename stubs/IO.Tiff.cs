// Stand-in for the native core's file input/output behind XRasterIO and XVectorIO. Raster files
// are TIFF, read and written through LibTiff.NET: one sample per band (8-, 16-, 32-bit integers,
// 32- and 64-bit floats; bands of mixed types are written as 64-bit floats; a complex band is a
// sample of two parts, 16- or 32-bit integers or 32- or 64-bit floats, and a file with one is
// written complex, in 64-bit floats where its type has no complex form). What TIFF has no tag
// for here, the stand-in keeps as "KEY=value" lines in the ImageDescription tag: the upper-left
// corner and pixel sizes (ULX, ULY, XPIXELSIZE, YPIXELSIZE), the spatial reference as WKT (SR),
// the SAR parameters (SAR) and the orbit (ORBIT: degree, count, then time, position and velocity
// of each state vector). A TIFF without them is in pixel coordinates: the upper-left corner at
// (0, rows), pixels 1 x 1. Statistics and overview (.xld) files are not made. Vector files
// (shapefiles) are read by XVectorIO itself (004), not here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BitMiracle.LibTiff.Classic;
using Elnovex.XDL;
using Elnovex.XDL.CC;
using Elnovex.XDL.RS;

internal unsafe partial class Module1
{
    // Index: eDataType
    private static readonly int[] s_tiffBits = { 0, 8, 8, 16, 16, 32, 32, 32, 64 };
    private static readonly SampleFormat[] s_tiffFormats = { 0, SampleFormat.UINT, SampleFormat.INT, SampleFormat.UINT, SampleFormat.INT, SampleFormat.UINT, SampleFormat.INT, SampleFormat.IEEEFP, SampleFormat.IEEEFP };
    // Index: eDataType of each part; 0 where there is no complex form
    private static readonly SampleFormat[] s_tiffComplexFormats = { 0, 0, 0, 0, SampleFormat.COMPLEXINT, 0, SampleFormat.COMPLEXINT, SampleFormat.COMPLEXIEEEFP, SampleFormat.COMPLEXIEEEFP };

    private sealed class TiffErrors : TiffErrorHandler
    {
        private static readonly TiffErrors s_instance = new TiffErrors();

        [ThreadStatic]
        internal static string Last;

        /// <summary>
        /// From here on LibTiff's errors go to Last instead of the console.
        /// </summary>
        internal static void Listen()
        {
            Last = null;
            Tiff.SetErrorHandler(s_instance);
        }

        public override void ErrorHandler(Tiff tif, string method, string format, params object[] args)
        {
            Last = string.Format(CultureInfo.InvariantCulture, format, args);
        }

        public override void WarningHandler(Tiff tif, string method, string format, params object[] args)
        {
        }
    }

    /// <summary>
    /// XVectorIO's start: XVectorIO reads its shapefiles itself, so there is nothing to register.
    /// </summary>
    internal static void InitVectorIO()
    {
    }

    private static bool IsTiffKey(string key, ref string error)
    {
        string[] keys = { "GTiff", "TIFF", "XDM" };
        if (string.IsNullOrEmpty(key) || keys.Contains(key, StringComparer.OrdinalIgnoreCase))
        {
            return true;
        }
        error = "The format " + key + " is not supported.";
        return false;
    }

    /// <summary>
    /// The file at path as a new file object that owns its bands; null, with error set, when it
    /// is missing or not a TIFF this stand-in reads. key names the format, or is empty.
    /// </summary>
    internal static XRSFile* LoadRsFile(string key, string path, ref string error, bool calcStatistics, int createXLD)
    {
        if (!IsTiffKey(key, ref error))
        {
            return null;
        }
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            error = "The file " + path + " does not exist.";
            return null;
        }
        TiffErrors.Listen();
        using (Tiff tif = Tiff.Open(path, "r"))
        {
            if (tif == null)
            {
                error = TiffErrors.Last ?? "The file " + path + " is not a TIFF file.";
                return null;
            }
            int w = tif.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
            int h = tif.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
            int spp = tif.GetFieldDefaulted(TiffTag.SAMPLESPERPIXEL)[0].ToInt();
            int bits = tif.GetFieldDefaulted(TiffTag.BITSPERSAMPLE)[0].ToInt();
            SampleFormat format = (SampleFormat)tif.GetFieldDefaulted(TiffTag.SAMPLEFORMAT)[0].ToInt();
            int parts = format == SampleFormat.COMPLEXINT || format == SampleFormat.COMPLEXIEEEFP ? 2 : 1;
            int type = Enumerable.Range(1, 8).FirstOrDefault(t => s_tiffBits[t] * parts == bits && (parts == 1 ? s_tiffFormats : s_tiffComplexFormats)[t] == format);
            if (type == 0 || tif.IsTiled())
            {
                error = "The pixels of " + path + " are not in a form this reader takes (tiles, or " + bits + "-bit " + format + ").";
                return null;
            }
            XRSFile* file = NewRsFile();
            RsFile f = RsFile.Of(file);
            f.OwnsBands = true;
            f.Path = path;
            RsBand[] bands = new RsBand[spp];
            for (int b = 0; b < spp; b++)
            {
                XDMBand* band = (XDMBand*)NativeHeap.Allocate((ulong)sizeof(XDMBand));
                bands[b] = RsBand.Of(band);
                bands[b].DataType = type;
                bands[b].Resize(w, h);
                bands[b].Imag = parts == 1 ? null : new double[w * h];
                f.Bands.Add((IntPtr)band);
            }
            bool contig = tif.GetFieldDefaulted(TiffTag.PLANARCONFIG)[0].ToInt() == (int)PlanarConfig.CONTIG;
            int planes = contig ? 1 : spp;
            int perRow = contig ? spp : 1;
            byte[] buf = new byte[tif.ScanlineSize()];
            for (int p = 0; p < planes; p++)
            {
                for (int y = 0; y < h; y++)
                {
                    if (!tif.ReadScanline(buf, y, (short)p))
                    {
                        DeleteRsFile(file);
                        error = TiffErrors.Last ?? "The pixels of " + path + " cannot be read.";
                        return null;
                    }
                    XGrid row = RowOf(buf, w * perRow * parts, type);
                    fixed (byte* data = buf)
                    {
                        row.Data = data;
                        for (int x = 0; x < w; x++)
                        {
                            for (int s = 0; s < perRow; s++)
                            {
                                bands[p + s][x, y] = row.GetValue(0, (x * perRow + s) * parts);
                                if (parts == 2)
                                {
                                    bands[p + s].Imag[y * w + x] = row.GetValue(0, (x * perRow + s) * parts + 1);
                                }
                            }
                        }
                    }
                }
            }
            FieldValue[] description = tif.GetField(TiffTag.IMAGEDESCRIPTION);
            ReadDescription(file, description == null ? string.Empty : description[0].ToString());
            return file;
        }
    }

    private static XGrid RowOf(byte[] buf, int count, int type)
    {
        XGrid row = default(XGrid);
        row.Rows = 1;
        row.Cols = count;
        row.DataType = type;
        return row;
    }

    /// <summary>
    /// Writes the file's bands, with band 0's corner and pixel sizes and the file's spatial
    /// reference (band 0's when the file has none), to path as TIFF. key names the format.
    /// </summary>
    internal static bool ExportRsFile(XRSFile* file, string path, string key, ref string error, Elnovex.XDL.XThread* thd)
    {
        if (!IsTiffKey(key, ref error))
        {
            return false;
        }
        RsFile f = RsFile.Of(file);
        List<RsBand> bands = Enumerable.Range(0, f.Bands.Count).Select(f.Band).ToList();
        if (bands.Count == 0 || bands.Any(b => b.XSize != bands[0].XSize || b.YSize != bands[0].YSize || b.XSize == 0 || b.YSize == 0))
        {
            error = "The file has no band, or bands of different or no size.";
            return false;
        }
        int w = bands[0].XSize;
        int h = bands[0].YSize;
        int type = bands.All(b => b.DataType == bands[0].DataType) ? bands[0].DataType : 8;
        int parts = bands.Any(b => b.Imag != null) ? 2 : 1;
        if (parts == 2 && s_tiffComplexFormats[type] == 0)
        {
            type = 8;
        }
        TiffErrors.Listen();
        using (Tiff tif = string.IsNullOrEmpty(path) ? null : Tiff.Open(path, "w"))
        {
            if (tif == null)
            {
                error = TiffErrors.Last ?? "The file " + path + " cannot be written.";
                return false;
            }
            tif.SetField(TiffTag.IMAGEWIDTH, w);
            tif.SetField(TiffTag.IMAGELENGTH, h);
            tif.SetField(TiffTag.SAMPLESPERPIXEL, bands.Count);
            tif.SetField(TiffTag.BITSPERSAMPLE, s_tiffBits[type] * parts);
            tif.SetField(TiffTag.SAMPLEFORMAT, (parts == 1 ? s_tiffFormats : s_tiffComplexFormats)[type]);
            tif.SetField(TiffTag.PLANARCONFIG, PlanarConfig.SEPARATE);
            tif.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
            tif.SetField(TiffTag.ROWSPERSTRIP, h);
            if (bands.Count > 1)
            {
                tif.SetField(TiffTag.EXTRASAMPLES, bands.Count - 1, new short[bands.Count - 1]);
            }
            tif.SetField(TiffTag.IMAGEDESCRIPTION, WriteDescription(file));
            byte[] buf = new byte[w * parts * s_tiffBits[type] / 8];
            for (int b = 0; b < bands.Count; b++)
            {
                for (int y = 0; y < h; y++)
                {
                    XGrid row = RowOf(buf, w * parts, type);
                    fixed (byte* data = buf)
                    {
                        row.Data = data;
                        for (int x = 0; x < w; x++)
                        {
                            row.SetValue(0, x * parts, bands[b][x, y]);
                            if (parts == 2)
                            {
                                row.SetValue(0, x * parts + 1, bands[b].Im(x, y));
                            }
                        }
                    }
                    if (!tif.WriteScanline(buf, y, (short)b))
                    {
                        error = TiffErrors.Last ?? "The file " + path + " cannot be written.";
                        return false;
                    }
                }
                if (thd != null)
                {
                    thd->Percent = 100 * (b + 1) / bands.Count;
                }
            }
        }
        f.Path = path;
        return true;
    }

    private static string WriteDescription(XRSFile* file)
    {
        RsFile f = RsFile.Of(file);
        RsBand band = f.Band(0);
        StringBuilder text = new StringBuilder();
        text.Append("ULX=").Append(Num(band.ULX)).Append("\nULY=").Append(Num(band.ULY));
        text.Append("\nXPIXELSIZE=").Append(Num(band.XPixelSize)).Append("\nYPIXELSIZE=").Append(Num(band.YPixelSize));
        string wkt = null;
        if (CcNative.SRExportToWkt(file->SR, ref wkt, false) == CcNative.ErrNone || CcNative.SRExportToWkt(band.SR, ref wkt, false) == CcNative.ErrNone)
        {
            text.Append("\nSR=").Append(wkt);
        }
        if (file->SarParameters != null)
        {
            text.Append("\nSAR=").Append(Nums(file->SarParameters->Values, XSarParameters.Count));
        }
        XOrbit* orbit = file->Orbit;
        if (orbit != null)
        {
            text.Append("\nORBIT=").Append(orbit->Degree).Append(' ').Append(orbit->Count);
            for (int i = 0; i < orbit->Count; i++)
            {
                text.Append(' ').Append(Num(orbit->Time[i])).Append(' ').Append(Nums(orbit->Position + 3 * i, 3)).Append(' ').Append(Nums(orbit->Velocity + 3 * i, 3));
            }
        }
        return text.ToString();
    }

    private static void ReadDescription(XRSFile* file, string description)
    {
        Dictionary<string, string> values = new Dictionary<string, string>();
        foreach (string line in description.Split('\n'))
        {
            int eq = line.IndexOf('=');
            if (eq > 0)
            {
                values[line.Substring(0, eq)] = line.Substring(eq + 1);
            }
        }
        string text;
        if (values.TryGetValue("SR", out text))
        {
            CcNative.SRImportFromWkt(file->SR, text);
        }
        RsFile f = RsFile.Of(file);
        for (int b = 0; b < f.Bands.Count; b++)
        {
            RsBand band = f.Band(b);
            band.Place(Num(values, "ULX", 0.0), Num(values, "ULY", band.YSize), Num(values, "XPIXELSIZE", 1.0), Num(values, "YPIXELSIZE", 1.0));
            CcNative.SRCopy(band.SR, file->SR);
        }
        if (values.TryGetValue("SAR", out text))
        {
            XSarParameters* sar = CloneSarParameters((XSarParameters*)NativeHeap.Allocate((ulong)sizeof(XSarParameters)));
            double[] v = Nums(text);
            for (int i = 0; i < Math.Min(v.Length, XSarParameters.Count); i++)
            {
                sar->Values[i] = v[i];
            }
            BindFileSarParameters(file, sar);
        }
        if (values.TryGetValue("ORBIT", out text))
        {
            XOrbit* orbit = CloneOrbit((XOrbit*)NativeHeap.Allocate((ulong)sizeof(XOrbit)));
            double[] v = Nums(text + " 0 0");
            orbit->Degree = (int)v[0];
            orbit->Count = Math.Min(Math.Min((int)v[1], (v.Length - 4) / 7), XOrbit.MaxCount);
            for (int i = 0; i < orbit->Count; i++)
            {
                orbit->Time[i] = v[2 + 7 * i];
                for (int k = 0; k < 3; k++)
                {
                    orbit->Position[3 * i + k] = v[3 + 7 * i + k];
                    orbit->Velocity[3 * i + k] = v[6 + 7 * i + k];
                }
            }
            BindFileOrbit(file, orbit);
        }
    }

    private static string Num(double v)
    {
        return v.ToString("R", CultureInfo.InvariantCulture);
    }

    private static string Nums(double* v, int count)
    {
        StringBuilder text = new StringBuilder();
        for (int i = 0; i < count; i++)
        {
            text.Append(i == 0 ? "" : " ").Append(Num(v[i]));
        }
        return text.ToString();
    }

    private static double Num(Dictionary<string, string> values, string key, double fallback)
    {
        string text;
        double v;
        return values.TryGetValue(key, out text) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : fallback;
    }

    /// <summary>
    /// The space-separated numbers of text; one that does not read is 0.
    /// </summary>
    private static double[] Nums(string text)
    {
        string[] parts = text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        double[] v = new double[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]);
        }
        return v;
    }
}
