using System.Runtime.CompilerServices;
using System;
using System.Runtime;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.Versioning;
using Elnovex.NXDL;
using Elnovex.NXDL.NSM;
using Elnovex.NXDL.NRS;
using Elnovex.NXDL.NGR;
using NativeGrid = Elnovex.XDL.XGrid;
using NativeSarSensor = Elnovex.XDL.SM.XSarSensor;
using NativeSarParameters = Elnovex.XDL.RS.XSarParameters;
using NativeOrbit = Elnovex.XDL.RS.XOrbit;
using NativeThread = Elnovex.XDL.XThread;

/// <summary>
/// SAR 對象 (物件)
/// </summary>
public class SarProcessor : IDisposable
{
    /// <summary>
    /// 生成入射角影像
    /// </summary>
    /// <param name="sm">[in] SAR 的SM 資訊</param>
    /// <param name="nXSize">[in] X 大小</param>
    /// <param name="nYSize">[in] Y 大小</param>
    /// <param name="refHeight">[in] 參考高</param>
    /// <param name="incAng">[output] 入射角影像 (XGrid)</param>
    /// <returns>True：成功
    /// False：不成功，可以透過 XError.GetLastError() 看詳細原因</returns>
    public static unsafe bool GenerateIncidenceAngleMap(XSarSensor sm, int nXSize, int nYSize, double refHeight, out XGrid incAng)
    {
        if (sm == null)
        {
            incAng = null;
            return false;
        }
        // From here on, a false result leaves incAng as a new empty grid rather than null. Callers
        // must check the return value, not the grid.
        incAng = new XGrid();

        // sm is known to be non-null here; the cast to XSensorModel exposes the native sensor
        // pointer.
        IntPtr sensorPtr = ((XSensorModel)sm).GetNativePtr();
        NativeSarSensor* sensor = (NativeSarSensor*)sensorPtr.ToPointer();
        IntPtr gridPtr = incAng.NativePtr;
        NativeGrid* grid = (NativeGrid*)gridPtr.ToPointer();
        if (sensor != null && grid != null)
        {
            // nXSize and nYSize are not range-checked here and go straight to the native routine.
            // No progress thread is offered for this call.
            return NativeSar.GenerateIncidenceAngleMap(sensor, grid, nXSize, nYSize, refHeight, null);
        }
        return false;
    }

    /// <summary>
    /// 計算 ACCC Constant
    /// </summary>
    /// <param name="rawImg">[in] Raw Image</param>
    /// <param name="prf">[in] PRF</param>
    /// <returns>ACCC Constant</returns>
    public static unsafe double CalcACCC(XGrid rawImg, double prf)
    {
        // rawImg is not null-checked, so a null grid throws instead of returning a value. The last
        // native argument is fixed at 1 and cannot be set by callers.
        IntPtr rawPtr = rawImg.NativePtr;
        return NativeSar.CalcACCC((NativeGrid*)rawPtr.ToPointer(), prf, 1);
    }

    /// <summary>
    /// SAR 影像計算 後向散射系數
    /// </summary>
    /// <param name="slc">[in] SLC影像(是XGrid，可以是 complex)</param>
    /// <param name="sm">[in] SAR 的SM 資訊</param>
    /// <param name="lineSpacing">[in] SLC 影像 line spacing</param>
    /// <param name="columnSpacing">[in] SLC 影像 column spacing</param>
    /// <param name="sigma">[out] Sigma Naught</param>
    /// <param name="gamma">[out] Gamma Naught</param>
    /// <param name="beta">[out] Beta Naught</param>
    /// <param name="calibrationConstant">[in] from LEADER file </param>
    /// <param name="rescalingFactor">[in] 重新縮放係數</param>
    /// <param name="refHeight">[in] 參考高</param>
    /// <param name="eSarType">[in] 指定衛星型態</param>
    /// <param name="bOutputScaleInDb">[in] 是否輸出分貝單位</param>
    /// <param name="dbScaleLowLimit">[in] 若輸出分貝，最低值設多少</param>
    /// <param name="thd">[in] 進度執行緒，可為 null</param>
    /// <returns>True：成功
    /// False：不成功，可以透過 XError.GetLastError() 看詳細原因</returns>
    public static unsafe bool CalcBackscatterCoefficient(
        XGrid slc,
        XSarSensor sm,
        double lineSpacing,
        double columnSpacing,
        out XGrid sigma,
        out XGrid gamma,
        out XGrid beta,
        double calibrationConstant,
        double rescalingFactor,
        double refHeight,
        eSarSensor eSarType,
        bool bOutputScaleInDb,
        float dbScaleLowLimit,
        XThread thd)
    {
        // Only slc is checked here. A null sm still reaches the cast and GetNativePtr below and
        // throws instead of returning false.
        if (slc == null)
        {
            sigma = null;
            gamma = null;
            beta = null;
            return false;
        }
        // The three outputs are created before the pointer checks. On a false result they are
        // empty grids, not null.
        sigma = new XGrid();
        gamma = new XGrid();
        beta = new XGrid();

        IntPtr slcPtr = slc.NativePtr;
        NativeGrid* slcGrid = (NativeGrid*)slcPtr.ToPointer();
        IntPtr sensorPtr = ((XSensorModel)sm).GetNativePtr();
        NativeSarSensor* sensor = (NativeSarSensor*)sensorPtr.ToPointer();
        if (slcGrid != null && sensor != null)
        {
            bool result;
            // Without a progress thread, the native routine gets a null thread pointer.
            if (thd != null)
            {
                IntPtr threadPtr = thd.GetPercentThread();
                IntPtr betaPtr = beta.NativePtr;
                IntPtr gammaPtr = gamma.NativePtr;
                IntPtr sigmaPtr = sigma.NativePtr;
                // Outputs are passed as sigma, gamma, beta in that order, matching the out
                // parameters. The order in which their pointers are read does not matter. eSarType
                // goes across as its integer value.
                result = NativeSar.CalcBackscatterCoefficient(slcGrid, sensor, lineSpacing, columnSpacing,
                    (NativeGrid*)sigmaPtr.ToPointer(), (NativeGrid*)gammaPtr.ToPointer(), (NativeGrid*)betaPtr.ToPointer(),
                    calibrationConstant, rescalingFactor, refHeight, (int)eSarType, bOutputScaleInDb, dbScaleLowLimit,
                    (NativeThread*)threadPtr.ToPointer());
            }
            else
            {
                IntPtr betaPtr = beta.NativePtr;
                IntPtr gammaPtr = gamma.NativePtr;
                IntPtr sigmaPtr = sigma.NativePtr;
                result = NativeSar.CalcBackscatterCoefficient(slcGrid, sensor, lineSpacing, columnSpacing,
                    (NativeGrid*)sigmaPtr.ToPointer(), (NativeGrid*)gammaPtr.ToPointer(), (NativeGrid*)betaPtr.ToPointer(),
                    calibrationConstant, rescalingFactor, refHeight, (int)eSarType, bOutputScaleInDb, dbScaleLowLimit,
                    null);
            }
            return result;
        }
        return false;
    }

    /// <summary>
    /// SAR 影像計算 後向散射系數
    /// </summary>
    /// <param name="slc">[in] SLC影像(是XGrid，可以是 complex)</param>
    /// <param name="sm">[in] SAR 的SM 資訊</param>
    /// <param name="lineSpacing">[in] SLC 影像 line spacing</param>
    /// <param name="columnSpacing">[in] SLC 影像 column spacing</param>
    /// <param name="sigma">[out] Sigma Naught</param>
    /// <param name="gamma">[out] Gamma Naught</param>
    /// <param name="beta">[out] Beta Naught</param>
    /// <param name="calibrationConstant">[in] from LEADER file </param>
    /// <param name="rescalingFactor">[in] 重新縮放係數</param>
    /// <param name="refHeight">[in] 參考高</param>
    /// <param name="bOutputScaleInDb">[in] 是否輸出分貝單位</param>
    /// <param name="dbScaleLowLimit">[in] 若輸出分貝，最低值設多少</param>
    /// <param name="thd">[in] 進度執行緒，可為 null</param>
    /// <returns>True：成功
    /// False：不成功，可以透過 XError.GetLastError() 看詳細原因</returns>
    public static unsafe bool CalcBackscatterCoefficient(
        XGrid slc,
        XSarSensor sm,
        double lineSpacing,
        double columnSpacing,
        out XGrid sigma,
        out XGrid gamma,
        out XGrid beta,
        double calibrationConstant,
        double rescalingFactor,
        double refHeight,
        bool bOutputScaleInDb,
        float dbScaleLowLimit,
        XThread thd)
    {
        // Only slc is checked here. A null sm still reaches the cast and GetNativePtr below and
        // throws instead of returning false.
        if (slc == null)
        {
            sigma = null;
            gamma = null;
            beta = null;
            return false;
        }
        // The three outputs are created before the pointer checks. On a false result they are
        // empty grids, not null.
        sigma = new XGrid();
        gamma = new XGrid();
        beta = new XGrid();

        IntPtr slcPtr = slc.NativePtr;
        NativeGrid* slcGrid = (NativeGrid*)slcPtr.ToPointer();
        IntPtr sensorPtr = ((XSensorModel)sm).GetNativePtr();
        NativeSarSensor* sensor = (NativeSarSensor*)sensorPtr.ToPointer();
        if (slcGrid != null && sensor != null)
        {
            bool result;
            if (thd != null)
            {
                IntPtr threadPtr = thd.GetPercentThread();
                IntPtr betaPtr = beta.NativePtr;
                IntPtr gammaPtr = gamma.NativePtr;
                IntPtr sigmaPtr = sigma.NativePtr;
                // This overload always passes 1 as the sensor type code where the other overload
                // passes the caller's eSarSensor value. Otherwise the two calls are identical.
                result = NativeSar.CalcBackscatterCoefficient(slcGrid, sensor, lineSpacing, columnSpacing,
                    (NativeGrid*)sigmaPtr.ToPointer(), (NativeGrid*)gammaPtr.ToPointer(), (NativeGrid*)betaPtr.ToPointer(),
                    calibrationConstant, rescalingFactor, refHeight, 1, bOutputScaleInDb, dbScaleLowLimit,
                    (NativeThread*)threadPtr.ToPointer());
            }
            else
            {
                IntPtr betaPtr = beta.NativePtr;
                IntPtr gammaPtr = gamma.NativePtr;
                IntPtr sigmaPtr = sigma.NativePtr;
                // Same sensor type code of 1 as above, with a null progress thread.
                result = NativeSar.CalcBackscatterCoefficient(slcGrid, sensor, lineSpacing, columnSpacing,
                    (NativeGrid*)sigmaPtr.ToPointer(), (NativeGrid*)gammaPtr.ToPointer(), (NativeGrid*)betaPtr.ToPointer(),
                    calibrationConstant, rescalingFactor, refHeight, 1, bOutputScaleInDb, dbScaleLowLimit,
                    null);
            }
            return result;
        }
        return false;
    }

    /// <summary>
    /// InSAR 前處理
    /// </summary>
    /// <param name="paramA">[in] 影像 A 的 SAR 參數</param>
    /// <param name="orbitA">[in] 影像 A 的軌道</param>
    /// <param name="slcA">[in] 影像 A 的 SLC 影像</param>
    /// <param name="paramB">[in] 影像 B 的 SAR 參數</param>
    /// <param name="orbitB">[in] 影像 B 的軌道</param>
    /// <param name="slcB">[in] 影像 B 的 SLC 影像</param>
    /// <param name="outA">[out] 影像 A 的結果</param>
    /// <param name="outB">[out] 影像 B 的結果</param>
    /// <param name="thd">[in] 進度執行緒，可為 null</param>
    /// <returns>True：成功
    /// False：不成功，可以透過 XError.GetLastError() 看詳細原因</returns>
    public static unsafe bool PreprocessInSAR(
        XSarParameters paramA,
        XOrbit orbitA,
        XGrid slcA,
        XSarParameters paramB,
        XOrbit orbitB,
        XGrid slcB,
        out XGrid outA,
        out XGrid outB,
        XThread thd)
    {
        // Both outputs stay null unless all six native pointers are non-null. The managed
        // arguments are not null-checked themselves, so a null grid, parameter set or orbit throws
        // on its pointer access instead of returning false.
        outA = null;
        outB = null;

        IntPtr slcAPtr = slcA.NativePtr;
        NativeGrid* slcAGrid = (NativeGrid*)slcAPtr.ToPointer();
        IntPtr slcBPtr = slcB.NativePtr;
        NativeGrid* slcBGrid = (NativeGrid*)slcBPtr.ToPointer();
        IntPtr paramAPtr = paramA.DataPtr;
        NativeSarParameters* paramAData = (NativeSarParameters*)paramAPtr.ToPointer();
        IntPtr paramBPtr = paramB.DataPtr;
        NativeSarParameters* paramBData = (NativeSarParameters*)paramBPtr.ToPointer();
        IntPtr orbitAPtr = orbitA.DataPtr;
        NativeOrbit* orbitAData = (NativeOrbit*)orbitAPtr.ToPointer();
        IntPtr orbitBPtr = orbitB.DataPtr;
        NativeOrbit* orbitBData = (NativeOrbit*)orbitBPtr.ToPointer();

        if (slcAGrid != null && slcBGrid != null)
        {
            if (paramAData != null && paramBData != null)
            {
                if (orbitAData != null && orbitBData != null)
                {
                    // The outputs are created only after every check passes, so a false result
                    // from the checks never hands back empty grids.
                    outA = new XGrid();
                    outB = new XGrid();

                    bool result;
                    // Without a progress thread, the native routine gets a null thread pointer.
                    if (thd != null)
                    {
                        IntPtr threadPtr = thd.GetPercentThread();
                        IntPtr outBPtr = outB.NativePtr;
                        IntPtr outAPtr = outA.NativePtr;
                        // Image A's parameters, orbit and grid go first and B's second. outA and
                        // outB follow the same order, so swapping inputs swaps the outputs.
                        result = NativeSar.PreprocessInSAR(paramAData, orbitAData, slcAGrid, paramBData, orbitBData, slcBGrid,
                            (NativeGrid*)outAPtr.ToPointer(), (NativeGrid*)outBPtr.ToPointer(),
                            (NativeThread*)threadPtr.ToPointer());
                    }
                    else
                    {
                        IntPtr outBPtr = outB.NativePtr;
                        IntPtr outAPtr = outA.NativePtr;
                        result = NativeSar.PreprocessInSAR(paramAData, orbitAData, slcAGrid, paramBData, orbitBData, slcBGrid,
                            (NativeGrid*)outAPtr.ToPointer(), (NativeGrid*)outBPtr.ToPointer(),
                            null);
                    }
                    return result;
                }
                return false;
            }
            return false;
        }
        return false;
    }

    #region " IDisposable Support "

    /// <summary>
    /// private constructor, prevent to create object directly
    /// </summary>
    private SarProcessor()
    { }

    /// <summary>
    /// Do nothing in this Dispose, beacuse
    /// this object can only be created by other object internal
    /// </summary>
    /// <param name="disposing"></param>
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose(bool disposing)
    {
    }

    /// <summary>
    /// 物件註銷
    /// </summary>
    public void Dispose()
    {
        // Do not change this code.  Put clean-up code in Dispose(ByVal disposing As Boolean) above.
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion

}
