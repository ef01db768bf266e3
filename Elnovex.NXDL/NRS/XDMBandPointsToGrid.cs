/*
 * Wraps a native points-to-grid band. The constructor builds the band in native memory,
 * SetInputParam attaches an XBandParamPointsToGrid, and GenerateOutput runs the native routine,
 * passing a thread pointer when one is given. The parameter field starts null, so GetInputParam
 * returns null until a parameter has been bound.
 */
using System;

namespace Elnovex.NXDL.NRS
{
    public class XDMBandPointsToGrid : XDMBand
    {
        private XBandParamPointsToGrid m_InputParam;

        public unsafe XDMBandPointsToGrid()
        {
            try
            {
                Elnovex.XDL.RS.XDMBandPointsToGrid* nativeMemory = (Elnovex.XDL.RS.XDMBandPointsToGrid*)global::Module1.AllocateMemory(9712ul);
                Elnovex.XDL.RS.XDMBandPointsToGrid* dataBand;
                try
                {
                    // If the build throws, the block is deleted with its allocation size and the
                    // outer catch passes the object to base disposal. A null allocation leaves
                    // m_pBand null, which GenerateOutput turns into a false result.
                    dataBand = nativeMemory != null ? global::Module1.ClonePointsToGrid(nativeMemory) : null;
                }
                catch
                {
                    global::Module1.delete(nativeMemory, 9712ul);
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

        public bool SetInputParam(ref XBandParamPointsToGrid param)
        {
            return BindInputParam(param, ref m_InputParam);
        }

        public XBandParamPointsToGrid GetInputParam()
        {
            return this.m_InputParam;
        }

        public unsafe bool GenerateOutput(XThread thd)
        {
            Elnovex.XDL.RS.XDMBand* pBand = this.m_pBand;
            if (pBand == null)
            {
                return false;
            }
            if (thd != null)
            {
                IntPtr percentThread = thd.GetPercentThread();
                // Unlike the fusion and sharpen wrappers, this one returns the native bool as is,
                // without comparing it to true. GC.KeepAlive keeps this wrapper reachable until
                // the call has returned.
                bool result = global::Module1.RunPointsToGrid((Elnovex.XDL.RS.XDMBandPointsToGrid*)pBand, (Elnovex.XDL.XThread*)percentThread.ToPointer());
                GC.KeepAlive(this);
                return result;
            }
            bool result2 = global::Module1.RunPointsToGrid((Elnovex.XDL.RS.XDMBandPointsToGrid*)pBand, null);
            GC.KeepAlive(this);
            return result2;
        }
    }
}
