/*
 * Wraps a native geo-correction band: the constructor allocates a native block, hands it to
 * CloneGeoCorrect, stores the result in m_pBand and registers it, while the input parameter is
 * kept on the managed side through BindInputParam.
 */
using Elnovex.XDL.RS;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NRS
{
    public class XDMBandGeoCorrect: XDMBand
    {
        private XBandParamGeoCorrect m_InputParam = null;

        public unsafe XDMBandGeoCorrect()
        {
            bool bConstructed = false;
            try
            {
                // The same byte count is given to Module1.delete below, so change both together.
                XDL.RS.XDMBandGeoCorrect* pAlloc = (XDL.RS.XDMBandGeoCorrect*)Module1.AllocateMemory(9448ul);
                XDL.RS.XDMBandGeoCorrect* pBand = null;
                bool bCreated = false;
                try
                {
                    // On a null allocation CloneGeoCorrect is skipped and m_pBand ends up null
                    // without an exception; if CloneGeoCorrect throws, bCreated stays false and
                    // the finally releases the block.
                    if (pAlloc != null)
                        pBand = Module1.CloneGeoCorrect(pAlloc);
                    bCreated = true;
                }
                finally
                {
                    if (!bCreated)
                        Module1.delete(pAlloc, 9448ul);
                }
            
                m_pBand = (XDL.RS.XDMBand*)pBand;
                RegisterUnmanedObj();
            
                m_InputParam = null;
                bConstructed = true;
            }
            finally
            {
                // Runs only if something above threw, and it hands cleanup to
                // XDMBand.Dispose(true) before the exception leaves the constructor.
                if (!bConstructed)
                    base.Dispose(true);
            }
        }

        public bool SetInputParam(ref XBandParamGeoCorrect param)
        {
            // m_InputParam is passed by reference, so whatever BindInputParam stores there is what
            // GetInputParam returns.
            return BindInputParam(param, ref m_InputParam);
        }

        public unsafe XBandParamGeoCorrect GetInputParam()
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
