/*
 * Wraps a native reprojection band that the constructor builds in fixed-size native memory. This
 * class only stores and returns an XBandParamMapConv and has no run method of its own.
 */
namespace Elnovex.NXDL.NRS
{
    /// <summary>
    /// Wraps a native reprojection band; SetInputParam gives it its parameters.
    /// </summary>
    public class XDMBandMapConv : XDMBand
    {
        private XBandParamMapConv m_InputParam;

        public unsafe XDMBandMapConv()
        {
            try
            {
                Elnovex.XDL.RS.XDMBandMapConv* nativeMemory = (Elnovex.XDL.RS.XDMBandMapConv*)global::Module1.AllocateMemory(9304ul);
                Elnovex.XDL.RS.XDMBandMapConv* dataBand;
                try
                {
                    // If the build throws, the block is deleted with the same byte count it was
                    // allocated with, and the outer catch hands the object to base disposal before
                    // rethrowing. A null allocation leaves m_pBand null.
                    dataBand = nativeMemory != null ? global::Module1.CloneMapConv(nativeMemory) : null;
                }
                catch
                {
                    global::Module1.delete(nativeMemory, 9304ul);
                    throw;
                }
                base.m_pBand = (Elnovex.XDL.RS.XDMBand*)dataBand;
                base.RegisterUnmanedObj();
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

        public bool SetInputParam(ref XBandParamMapConv param)
        {
            return BindInputParam(param, ref m_InputParam);
        }

        public XBandParamMapConv GetInputParam()
        {
            return this.m_InputParam;
        }
    }
}
