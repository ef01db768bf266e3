/*
 * Configures and wraps a native SAR slant-to-ground band. XBandParamSarS2G only stores a source
 * band and a sensor model. XDMBandSarS2G allocates its native band in the constructor, and
 * SetInputParam pushes each non-null part of the parameter into that native band before keeping
 * the parameter object, which GetInputParam then returns.
 */
using System;
using Elnovex.NXDL.NSM;
using Elnovex.XDL.RS;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;


namespace Elnovex.NXDL.NRS
{
    //* SAR Slant to Ground 보정 Parameter
    public class XBandParamSarS2G: XBandParamBase
    {
        private XDMBand m_SrcBand;
        private XSarSensor m_SensorModel;

        /// <summary>
        /// Source band
        /// </summary>
        public XDMBand SrcBand
        {
            get
            {
                return m_SrcBand;
            }
            set
            {
                m_SrcBand=value;
            }
        }

        /// <summary>
        /// SAR Sensor model
        /// </summary>
        public XSarSensor SensorModel
        {
            get
            {
                return m_SensorModel;
            }
            set
            {
                m_SensorModel=value;
            }
        }

        /// <summary>
        /// Only passes the flag to the base class; the source band and sensor model references are
        /// left as they are.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool bDispose)
        {
            if (bDispose)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }

    //* SAR Slant to Ground 보정 Operator
    public class XDMBandSarS2G : XDMBand
    {
        private XBandParamSarS2G m_InputParam = null;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public unsafe XDMBandSarS2G()
        {
            bool bConstructed = false;
            try
            {
                // The 9040-byte count must stay equal to the one given to Module1.delete below.
                XDL.RS.XDMBandSarS2G* pAlloc = (XDL.RS.XDMBandSarS2G*)Module1.AllocateMemory(9040ul);
                XDL.RS.XDMBandSarS2G* pBand = null;
                bool bCreated = false;
                try
                {
                    if (pAlloc != null)
                        pBand = Module1.CloneSarS2G(pAlloc);
                    bCreated = true;
                }
                finally
                {
                    if (!bCreated)
                        Module1.delete(pAlloc, 9040ul);
                }
                // If the allocation returned null, m_pBand stays null and SetInputParam later
                // returns false.
                m_pBand = (XDL.RS.XDMBand*)pBand;
                RegisterUnmanedObj();
                bConstructed = true;
            }
            finally
            {
                // Runs the base cleanup only when construction threw.
                if (!bConstructed)
                    base.Dispose(true);
            }
        }

        /// <summary>
        /// 입력 파라미터를 설정한다. XBandParamSarS2G 에 의해 설정 됨
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SetInputParam(ref XBandParamSarS2G param)
        {
            XBandParamSarS2G paramTemp = param;
            if (paramTemp == null)
                return false;

            // A null native band ends the call with false, and nothing is stored.
            XDL.RS.XDMBand* pvBand = m_pBand;

            if (pvBand == null)
                return false;

            XDL.RS.XDMBandSarS2G* pNative = ((XDL.RS.XDMBandSarS2G*)pvBand);

            IntPtr pArg1;

            // A null SrcBand is skipped, leaving whatever source the native band already had. A
            // non-null one must be accepted by SetSarS2GSource, or the method returns false
            // without storing param or touching the sensor.
            if (paramTemp.SrcBand != null)
            {
                pArg1 = param.SrcBand.GetNativePtr();
                if (!Module1.SetSarS2GSource(pNative, (XDL.RS.XDMBand*)pArg1.ToPointer()))
                    return false;
            }

            if (param.SensorModel != null)
            {
                // The sensor is cast to XSensorModel to reach GetNativePtr; the result of
                // SetSarSensor does not affect the return value.
                pArg1 = ((XSensorModel)param.SensorModel).GetNativePtr();
                Module1.SetSarSensor(pNative, (XDL.SM.XSarSensor*)pArg1.ToPointer());
            }

            // Reached even when both SrcBand and SensorModel are null, so an empty parameter still
            // returns true and replaces the stored one.
            m_InputParam = param;

            return true;
        }


        public XBandParamSarS2G GetInputParam()
        {
            return this.m_InputParam;
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool bDispose)
        {
            if (bDispose)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }


}
