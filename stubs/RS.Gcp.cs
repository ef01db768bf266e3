// Stand-in for the native core's regions of interest, signatures and GCP warp fitting. A region
// keeps its vertices (world coordinates of the bands) and, once computed over a list of bands,
// each band's statistics of the pixels whose centres lie inside it (or under the vertices of a
// region of fewer than three): minimum, maximum, mean, standard deviation, sums, a histogram of
// the values rounded to 0..255, and the covariance, its inverse and the correlation between bands.
// Module1's region functions give the meaning their managed callers give them, whatever their
// names say. Warp coefficients are fitted by least squares as polynomials of order 1 to 3.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Elnovex.XDL;
using Elnovex.XDL.RS;

namespace Elnovex.XDL.RS
{
    [StructLayout(LayoutKind.Sequential, Size = 256)]
    public struct XROI
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 256)]
    public struct XRSSIG
    {
    }

    internal sealed unsafe class RsRoi
    {
        internal List<double[]> Vertices = new List<double[]>();
        internal int Bands;
        internal double[] Min, Max, Mean, Std, Sum, SumSquare;
        internal double[,] SumProduct, Covariance, CovarianceInverse, Correlation;
        internal ulong[,] Histogram;

        internal static RsRoi Of(XROI* roi)
        {
            return NativeHeap.State<RsRoi>(roi);
        }

        /// <summary>
        /// Even-odd rule on the vertices' x and y.
        /// </summary>
        internal bool Contains(double x, double y)
        {
            bool inside = false;
            for (int i = 0, j = Vertices.Count - 1; i < Vertices.Count; j = i++)
            {
                double[] a = Vertices[i], b = Vertices[j];
                if ((a[1] > y) != (b[1] > y) && x < (b[0] - a[0]) * (y - a[1]) / (b[1] - a[1]) + a[0])
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        /// <summary>
        /// The (column, row) pixels of the first band that the region covers.
        /// </summary>
        internal List<int[]> Pixels(RsBand band)
        {
            List<int[]> pixels = new List<int[]>();
            if (Vertices.Count < 3)
            {
                foreach (double[] v in Vertices)
                {
                    int c, r;
                    if (band.PixelAt(v[0], v[1], out c, out r))
                    {
                        pixels.Add(new[] { c, r });
                    }
                }
                return pixels;
            }
            for (int r = 0; r < band.YSize; r++)
            {
                for (int c = 0; c < band.XSize; c++)
                {
                    if (Contains(band.ULX + (c + 0.5) * band.XPixelSize, band.ULY - (r + 0.5) * band.YPixelSize))
                    {
                        pixels.Add(new[] { c, r });
                    }
                }
            }
            return pixels;
        }
    }
}

namespace Elnovex.XDL.CG
{
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    public struct tagXTINData
    {
    }
}

internal unsafe partial class Module1
{
    internal static XROI* CloneRoi(XROI* p)
    {
        RsRoi.Of(p);
        return p;
    }

    internal static void CombineRoi(XROI* dst, XROI* src)
    {
        RsRoi.Of(dst).Vertices.AddRange(RsRoi.Of(src).Vertices);
    }

    internal static void DeleteRoi(XROI* p)
    {
        NativeHeap.Free(p);
    }

    /// <summary>
    /// AddVert: adds a vertex and returns the vertex count.
    /// </summary>
    internal static int TestRoiPoint(XROI* p, double x, double y, double z)
    {
        RsRoi roi = RsRoi.Of(p);
        roi.Vertices.Add(new[] { x, y, z });
        return roi.Vertices.Count;
    }

    internal static int GetRoiSize(XROI* p)
    {
        return RsRoi.Of(p).Vertices.Count;
    }

    internal static void ResetRoi(XROI* p)
    {
        NativeHeap.DropState(p);
    }

    /// <summary>
    /// Computes the statistics of each band over the region's pixels, taken from the first band;
    /// false when the region covers none.
    /// </summary>
    internal static bool CalcRoiStatistics(XROI* p, XDMBand** bands, int nBands, Elnovex.XDL.XThread* thd)
    {
        RsRoi roi = RsRoi.Of(p);
        RsBand[] b = new RsBand[nBands];
        for (int i = 0; i < nBands; i++)
        {
            b[i] = RsBand.Of(bands[i]);
        }
        List<int[]> pixels = roi.Pixels(b[0]);
        int n = pixels.Count;
        if (n == 0)
        {
            return false;
        }
        roi.Bands = nBands;
        roi.Min = new double[nBands];
        roi.Max = new double[nBands];
        roi.Mean = new double[nBands];
        roi.Std = new double[nBands];
        roi.Sum = new double[nBands];
        roi.SumSquare = new double[nBands];
        roi.SumProduct = new double[nBands, nBands];
        roi.Covariance = new double[nBands, nBands];
        roi.Correlation = new double[nBands, nBands];
        roi.Histogram = new ulong[nBands, 256];
        for (int i = 0; i < nBands; i++)
        {
            roi.Min[i] = double.MaxValue;
            roi.Max[i] = double.MinValue;
            foreach (int[] px in pixels)
            {
                double v = b[i][px[0], px[1]];
                roi.Min[i] = Math.Min(roi.Min[i], v);
                roi.Max[i] = Math.Max(roi.Max[i], v);
                roi.Sum[i] += v;
                roi.SumSquare[i] += v * v;
                int bin = (int)Math.Round(v);
                if (bin >= 0 && bin < 256)
                {
                    roi.Histogram[i, bin]++;
                }
                for (int j = 0; j < nBands; j++)
                {
                    roi.SumProduct[i, j] += v * b[j][px[0], px[1]];
                }
            }
            roi.Mean[i] = roi.Sum[i] / n;
            if (thd != null)
            {
                thd->Percent = 100 * (i + 1) / nBands;
            }
        }
        for (int i = 0; i < nBands; i++)
        {
            for (int j = 0; j < nBands; j++)
            {
                roi.Covariance[i, j] = roi.SumProduct[i, j] / n - roi.Mean[i] * roi.Mean[j];
            }
            roi.Std[i] = Math.Sqrt(Math.Max(roi.Covariance[i, i], 0.0));
        }
        for (int i = 0; i < nBands; i++)
        {
            for (int j = 0; j < nBands; j++)
            {
                double s = roi.Std[i] * roi.Std[j];
                roi.Correlation[i, j] = s > 0.0 ? roi.Covariance[i, j] / s : 0.0;
            }
        }
        double det;
        roi.CovarianceInverse = XdlNative.Inverted(roi.Covariance, out det) ?? new double[nBands, nBands];
        return true;
    }

    private static double RoiStat(XROI* p, Func<RsRoi, double[]> stat, int band)
    {
        RsRoi roi = RsRoi.Of(p);
        return (roi.Min != null && band >= 0 && band < roi.Bands) ? stat(roi)[band] : 0.0;
    }

    private static double RoiStat(XROI* p, Func<RsRoi, double[,]> stat, int a, int b)
    {
        RsRoi roi = RsRoi.Of(p);
        return (roi.Min != null && a >= 0 && b >= 0 && a < roi.Bands && b < roi.Bands) ? stat(roi)[a, b] : 0.0;
    }

    /// <summary>GetMin.</summary>
    internal static double GetRoiCentroid(XROI* p, int band) { return RoiStat(p, r => r.Min, band); }

    /// <summary>GetMax.</summary>
    internal static double GetRoiPerimeter(XROI* p, int band) { return RoiStat(p, r => r.Max, band); }

    /// <summary>GetMean.</summary>
    internal static double GetRoiArea(XROI* p, int band) { return RoiStat(p, r => r.Mean, band); }

    /// <summary>GetStd.</summary>
    internal static double GetRoiSum(XROI* p, int band) { return RoiStat(p, r => r.Std, band); }

    /// <summary>GetSum.</summary>
    internal static double GetRoiColumnValue(XROI* p, int band) { return RoiStat(p, r => r.Sum, band); }

    /// <summary>GetSumSquare.</summary>
    internal static double GetRoiRowValue(XROI* p, int band) { return RoiStat(p, r => r.SumSquare, band); }

    /// <summary>GetCovariance.</summary>
    internal static double GetRoiMax(XROI* p, int a, int b) { return RoiStat(p, r => r.Covariance, a, b); }

    /// <summary>GetCovarianceInverse.</summary>
    internal static double GetRoiMin(XROI* p, int a, int b) { return RoiStat(p, r => r.CovarianceInverse, a, b); }

    /// <summary>GetCorrelation.</summary>
    internal static double GetRoiMean(XROI* p, int a, int b) { return RoiStat(p, r => r.Correlation, a, b); }

    /// <summary>GetSumProduct.</summary>
    internal static double GetRoiValue(XROI* p, int a, int b) { return RoiStat(p, r => r.SumProduct, a, b); }

    /// <summary>GetHistogram: the pixels of the band whose value rounds to index.</summary>
    internal static ulong GetRoiCount(XROI* p, int band, int index)
    {
        RsRoi roi = RsRoi.Of(p);
        return (roi.Histogram != null && band >= 0 && band < roi.Bands && index >= 0 && index < 256) ? roi.Histogram[band, index] : 0ul;
    }

    internal static XRSSIG* CloneSignature(XRSSIG* p)
    {
        return p;
    }

    private static double[] WarpTerms(int order, double x, double y)
    {
        List<double> terms = new List<double>();
        for (int k = 0; k <= order; k++)
        {
            for (int j = 0; j <= k; j++)
            {
                terms.Add(Math.Pow(x, k - j) * Math.Pow(y, j));
            }
        }
        return terms.ToArray();
    }

    /// <summary>
    /// Least-squares polynomial of the order from (sx, sy) to (tx, ty); false for an order out of
    /// 1..3, too few points or a degenerate set.
    /// </summary>
    internal static bool FitWarpCoeff(XWarpCoeff* p, int order, double* sx, double* sy, double* tx, double* ty, int n)
    {
        int nTerms = (order + 1) * (order + 2) / 2;
        if (order < 1 || order > 3 || n < nTerms)
        {
            return false;
        }
        double[,] a = new double[n, nTerms];
        double[,] t = new double[n, 2];
        for (int i = 0; i < n; i++)
        {
            double[] terms = WarpTerms(order, sx[i], sy[i]);
            for (int k = 0; k < nTerms; k++)
            {
                a[i, k] = terms[k];
            }
            t[i, 0] = tx[i];
            t[i, 1] = ty[i];
        }
        double[,] at = XdlNative.Transposed(a);
        double det;
        double[,] inv = XdlNative.Inverted(XdlNative.Product(at, a), out det);
        if (inv == null)
        {
            return false;
        }
        double[,] c = XdlNative.Product(inv, XdlNative.Product(at, t));
        ConstructWarpCoeff(p);
        p->Order = order;
        for (int k = 0; k < nTerms; k++)
        {
            p->X[k] = c[k, 0];
            p->Y[k] = c[k, 1];
        }
        return true;
    }

    internal static void ApplyWarpCoeff(XWarpCoeff* p, double x, double y, out double tx, out double ty)
    {
        double[] terms = WarpTerms(p->Order, x, y);
        tx = 0.0;
        ty = 0.0;
        for (int k = 0; k < terms.Length; k++)
        {
            tx += p->X[k] * terms[k];
            ty += p->Y[k] * terms[k];
        }
    }
}
