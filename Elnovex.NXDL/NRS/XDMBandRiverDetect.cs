/*
 * Wraps a native river-detection band. The constructor allocates and registers the native object.
 * SetInputParam checks the parameter, the native band and the NDWI source band, then binds the
 * source band's native pointer to the detector and keeps the parameter. Detect then runs the
 * native detection at a given level and can report progress through a thread object. Both methods
 * return false when m_pBand is null, which happens if the allocation in the constructor returned
 * null.
 */
using System;
using Elnovex.XDL.RS;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NRS
{
    public class XBandParamRiverDetect : XBandParamBase
    {
        private System.Collections.ArrayList m_arrIntervalInfo;

        /// <summary>
        /// Must be non-null before SetInputParam is called, or that method rejects the parameter.
        /// </summary>
        private XDMBand m_SrcNDWIBand;
        
        public XDMBand SrcNDWIBand
        {
            get
            {
                return m_SrcNDWIBand;
            }
            set
            {
                m_SrcNDWIBand=value;
            }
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

    //* 하천추출을 위한 클래스
    public class XDMBandRiverDetect : XDMBand
    {
        private XBandParamRiverDetect m_InputParam;

        public unsafe XDMBandRiverDetect()
        {
            bool bConstructed = false;
            try
            {
                // The 9056-byte count is repeated in the delete call below.
                XDL.RS.XDMBandRiverDetect* pAlloc = (XDL.RS.XDMBandRiverDetect*)Module1.AllocateMemory(9056ul);
                XDL.RS.XDMBandRiverDetect* pBand = null;
                bool bCreated = false;
                try
                {
                    if (pAlloc != null)
                        pBand = Module1.CloneRiverDetect(pAlloc);
                    bCreated = true;
                }
                finally
                {
                    if (!bCreated)
                        Module1.delete(pAlloc, 9056ul);
                }

                m_pBand = (XDL.RS.XDMBand*)pBand;
                RegisterUnmanedObj();
                m_InputParam = null;
                bConstructed = true;
            }
            finally
            {
                if (!bConstructed)
                    base.Dispose(true);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SetInputParam(ref XBandParamRiverDetect param)
        {
            XBandParamRiverDetect paramTemp = param;
            // The three checks run in order: null parameter, null native band, null NDWI source;
            // each one returns false and leaves any earlier m_InputParam unchanged.
            if (paramTemp == null)
                return false;

            XDL.RS.XDMBand* pBand = m_pBand;

            if (pBand == null)
                return false;

            if (paramTemp.SrcNDWIBand == null)
            {
                // Keeps this object from being collected before this point.
                System.GC.KeepAlive(this);
                return false;
            }

            //* Native pointer            
            IntPtr srcBandPtr = param.SrcNDWIBand.GetNativePtr();
            // The native band is bound first, and the parameter is stored only once BindRiverBand
            // has returned.
            Module1.BindRiverBand((XDL.RS.XDMBandRiverDetect*)pBand, (XDL.RS.XDMBand*)srcBandPtr.ToPointer());
            this.m_InputParam = param;

            return true;

        }

        public unsafe XBandParamRiverDetect GetInputParam()
        {
            return this.m_InputParam;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Detect(int nLevel, XThread thd)
        {
            bool bResult;

            XDL.RS.XDMBand* pBand = m_pBand;

            if (pBand == null)
                return false;

            // With no thread object a null progress pointer is passed; otherwise GetPercentThread
            // supplies the native thread pointer. Example: Detect(3, null) calls
            // RunRiverDetect(band, 3, null).
            if (thd == null)
            {
                bResult = Module1.RunRiverDetect((XDL.RS.XDMBandRiverDetect*)pBand, nLevel, null);
            }

            else
            {
                IntPtr threadPtr = thd.GetPercentThread();
                bResult = Module1.RunRiverDetect((XDL.RS.XDMBandRiverDetect*)m_pBand, nLevel, (XDL.XThread*)threadPtr.ToPointer());
            }

            // Keeps this wrapper reachable until the native call has returned, so it cannot be
            // collected while RunRiverDetect is using m_pBand.
            GC.KeepAlive(this);
            return bResult;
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
