/*
 * Wraps a native fusion band. The constructor builds the band in native memory, SetInputParam
 * attaches an XBandParamFusion, and DoFusion runs the native fusion on the band, optionally with a
 * thread object. The parameter field starts null, so GetInputParam returns null until a parameter
 * has been bound.
 */
using System;

namespace Elnovex.NXDL.NRS
{
    /// <summary>
    /// Wraps a native fusion band; SetInputParam gives it its parameters.
    /// </summary>
    public class XDMBandFusion : XDMBand
    {
        private XBandParamFusion m_InputParam;

        public unsafe XDMBandFusion()
        {
            try
            {
                Elnovex.XDL.RS.XDMBandFusion* nativeMemory = (Elnovex.XDL.RS.XDMBandFusion*)global::Module1.AllocateMemory(10552ul);
                Elnovex.XDL.RS.XDMBandFusion* dataBand;
                try
                {
                    // If building the band throws, the block is deleted with the same size it was
                    // allocated with. The exception then reaches the outer catch, which hands the
                    // object to base disposal and rethrows.
                    dataBand = nativeMemory != null ? global::Module1.CloneFusion(nativeMemory) : null;
                }
                catch
                {
                    global::Module1.delete(nativeMemory, 10552ul);
                    throw;
                }
                base.m_pBand = (Elnovex.XDL.RS.XDMBand*)dataBand;
                base.RegisterUnmanedObj();
                this.m_InputParam = null;
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public bool SetInputParam(ref XBandParamFusion param)
        {
            return BindInputParam(param, ref m_InputParam);
        }

        public XBandParamFusion GetInputParam()
        {
            return this.m_InputParam;
        }

        public unsafe bool DoFusion(XThread thd)
        {
            bool flag = true;
            Elnovex.XDL.RS.XDMBand* pBand = this.m_pBand;
            // A null m_pBand, as left when allocation returned null, makes DoFusion return false
            // without calling native code.
            if (pBand == null)
            {
                return false;
            }
            if (thd != null)
            {
                // The thread's IntPtr is converted to the native thread pointer that the fusion
                // routine takes. Without thd, the routine gets null instead.
                IntPtr percentThread = thd.GetPercentThread();
                Elnovex.XDL.RS.XDMBandFusion* obj = (Elnovex.XDL.RS.XDMBandFusion*)pBand;
                Elnovex.XDL.XThread* arg = (Elnovex.XDL.XThread*)percentThread.ToPointer();
                // The native result is compared with true. GC.KeepAlive keeps this wrapper
                // reachable until the native call returns, so it is not collected while its
                // pointer is still in use.
                bool result = global::Module1.RunBandFusion(obj, arg) == flag;
                System.GC.KeepAlive(this);
                return result;
            }
            bool result2 = global::Module1.RunBandFusion((Elnovex.XDL.RS.XDMBandFusion*)pBand, null) == flag;
            System.GC.KeepAlive(this);
            return result2;
        }
    }
}
