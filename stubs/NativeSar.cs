// Stand-in for the native core's SAR grid routines (NativeSar, called by 007's SarProcessor). The
// sensor model behind Elnovex.XDL.SM.XSarSensor is not rebuilt, so these are plain stand-ins that
// let the code run: the incidence-angle map is a zero grid of the size asked, the ACCC constant
// is 0, the backscatter coefficients are the calibrated power of each pixel, (rescaling factor x
// value)^2 / calibration constant, the same for sigma, gamma and beta (no incidence angle; in dB
// when asked, not below the low limit), and InSAR preprocessing hands back copies of the two SLCs.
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
        return Sized(grid, nYSize, nXSize);
    }

    internal static double CalcACCC(XGrid* raw, double prf, int step)
    {
        return 0.0;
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
                    v = v > 0 ? System.Math.Max(10 * System.Math.Log10(v), dbScaleLowLimit) : dbScaleLowLimit;
                }
                sigma->SetValue(r, c, v);
                gamma->SetValue(r, c, v);
                beta->SetValue(r, c, v);
            }
        }
        return true;
    }

    internal static bool PreprocessInSAR(XSarParameters* paramA, XOrbit* orbitA, XGrid* slcA, XSarParameters* paramB, XOrbit* orbitB, XGrid* slcB,
        XGrid* outA, XGrid* outB, XThread* thd)
    {
        return slcA->Data != null && slcB->Data != null
            && XdlNative.XGridSubset(slcA, outA, 0, slcA->Rows - 1, 0, slcA->Cols - 1)
            && XdlNative.XGridSubset(slcB, outB, 0, slcB->Rows - 1, 0, slcB->Cols - 1);
    }
}
