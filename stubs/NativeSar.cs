// Stand-in for the native core's SAR grid routines (NativeSar, called by 007's SarProcessor). The
// sensor model behind Elnovex.XDL.SM.XSarSensor is not rebuilt, so what needs its geometry is
// refused or left blank: the incidence-angle map is refused (false), and of the backscatter
// coefficients only beta is computed, the calibrated power of each pixel, (rescaling factor x
// value)^2 / calibration constant (in dB when asked, not below the low limit); sigma and gamma,
// which need the incidence angle, are NaN. What the grids alone give is computed: the ACCC, the
// correlation coefficient of samples step lines apart in azimuth (down the rows), and InSAR
// preprocessing, A as it is and B co-registered onto it by the whole-pixel shift of best
// correlation.
using System;
using Elnovex.XDL;
using Elnovex.XDL.RS;
using Elnovex.XDL.SM;

internal static unsafe class NativeSar
{
    private static bool Sized(XGrid* grid, int rows, int cols)
    {
        grid->DataType = 8;
        return XdlNative.XGridReform(grid, rows, cols);
    }

    internal static bool GenerateIncidenceAngleMap(XSarSensor* sensor, XGrid* grid, int nXSize, int nYSize, double refHeight, XThread* thd)
    {
        return false;
    }

    /// <summary>
    /// The sum of a(r, c) b(r + dr, c + dc) where both are in their grids, over the root of the
    /// product of the two sums of squares there; NaN where either has no energy.
    /// </summary>
    private static double Correlation(XGrid* a, XGrid* b, int dr, int dc)
    {
        double ab = 0, aa = 0, bb = 0;
        for (int r = Math.Max(0, -dr); r < Math.Min(a->Rows, b->Rows - dr); r++)
        {
            for (int c = Math.Max(0, -dc); c < Math.Min(a->Cols, b->Cols - dc); c++)
            {
                double va = a->GetValue(r, c), vb = b->GetValue(r + dr, c + dc);
                ab += va * vb;
                aa += va * va;
                bb += vb * vb;
            }
        }
        return aa * bb > 0 ? ab / Math.Sqrt(aa * bb) : double.NaN;
    }

    /// <summary>
    /// The correlation of each sample with the one step lines on in azimuth; 0 for a grid with no
    /// such pair or no energy. prf would turn the phase of complex samples into a Doppler
    /// centroid; the grid's samples are real.
    /// </summary>
    internal static double CalcACCC(XGrid* raw, double prf, int step)
    {
        double accc = raw->Data == null ? double.NaN : Correlation(raw, raw, step, 0);
        return double.IsNaN(accc) ? 0.0 : accc;
    }

    internal static bool CalcBackscatterCoefficient(XGrid* slc, XSarSensor* sensor, double lineSpacing, double columnSpacing,
        XGrid* sigma, XGrid* gamma, XGrid* beta, double calibrationConstant, double rescalingFactor, double refHeight,
        int sarType, bool bOutputScaleInDb, float dbScaleLowLimit, XThread* thd)
    {
        if (slc->Data == null || !Sized(sigma, slc->Rows, slc->Cols) || !Sized(gamma, slc->Rows, slc->Cols) || !Sized(beta, slc->Rows, slc->Cols))
        {
            return false;
        }
        for (int r = 0; r < slc->Rows; r++)
        {
            for (int c = 0; c < slc->Cols; c++)
            {
                double v = rescalingFactor * slc->GetValue(r, c);
                v = v * v / (calibrationConstant == 0 ? 1 : calibrationConstant);
                if (bOutputScaleInDb)
                {
                    v = v > 0 ? Math.Max(10 * Math.Log10(v), dbScaleLowLimit) : dbScaleLowLimit;
                }
                sigma->SetValue(r, c, double.NaN);
                gamma->SetValue(r, c, double.NaN);
                beta->SetValue(r, c, v);
            }
        }
        return true;
    }

    /// <summary>
    /// outA is A; outB, of A's size, is B moved by the shift (up to a quarter of A's size each
    /// way) at which B correlates best with A, 0 where B has no pixel.
    /// </summary>
    internal static bool PreprocessInSAR(XSarParameters* paramA, XOrbit* orbitA, XGrid* slcA, XSarParameters* paramB, XOrbit* orbitB, XGrid* slcB,
        XGrid* outA, XGrid* outB, XThread* thd)
    {
        if (slcA->Data == null || slcB->Data == null || !XdlNative.XGridSubset(slcA, outA, 0, slcA->Rows - 1, 0, slcA->Cols - 1))
        {
            return false;
        }
        int rows = slcA->Rows, cols = slcA->Cols, dr = 0, dc = 0;
        double best = double.MinValue;
        for (int r = -rows / 4; r <= rows / 4; r++)
        {
            for (int c = -cols / 4; c <= cols / 4; c++)
            {
                double cc = Correlation(slcA, slcB, r, c);
                if (cc > best)
                {
                    best = cc;
                    dr = r;
                    dc = c;
                }
            }
        }
        outB->DataType = slcB->DataType;
        if (!XdlNative.XGridReform(outB, rows, cols))
        {
            return false;
        }
        for (int r = 0; r < rows; r++)
        {
            for (int c = 0; c < cols; c++)
            {
                bool inside = r + dr >= 0 && c + dc >= 0 && r + dr < slcB->Rows && c + dc < slcB->Cols;
                outB->SetValue(r, c, inside ? slcB->GetValue(r + dr, c + dc) : 0.0);
            }
        }
        return true;
    }
}
