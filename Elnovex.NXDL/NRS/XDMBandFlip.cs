/*
 * The constructor allocates a fixed-size native block, builds the band in it, stores the pointer
 * in the base class and registers it. GetInputParam returns whatever SetInputParam bound, or null
 * before any call.
 */
namespace Elnovex.NXDL.NRS
{
    /// <summary>
    /// Wraps a native flip band; SetInputParam gives it its parameters.
    /// </summary>
    public class XDMBandFlip : XDMBand
    {
        private XBandParamFlip m_InputParam;

        public unsafe XDMBandFlip()
        {
            try
            {
                // The same byte count is passed to delete in the inner catch, so the block is
                // freed with the size it was allocated with. If allocation returns null, m_pBand
                // is left null.
                Elnovex.XDL.RS.XDMBandFlip* nativeMemory = (Elnovex.XDL.RS.XDMBandFlip*)global::Module1.AllocateMemory(9056ul);
                Elnovex.XDL.RS.XDMBandFlip* dataBand;
                try
                {
                    dataBand = nativeMemory != null ? global::Module1.CloneFlip(nativeMemory) : null;
                }
                catch
                {
                    global::Module1.delete(nativeMemory, 9056ul);
                    throw;
                }
                base.m_pBand = (Elnovex.XDL.RS.XDMBand*)dataBand;
                base.RegisterUnmanedObj();
            }
            catch
            {
                // Any failure, including one rethrown from the inner catch, hands the partly built
                // object to base disposal before it propagates.
                base.Dispose(true);
                throw;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// Passes the backing field by ref, so the field holds whatever the base helper stores
        /// there. The returned bool comes from that helper.
        /// </summary>
        public bool SetInputParam(ref XBandParamFlip param)
        {
            return BindInputParam(param, ref m_InputParam);
        }

        public XBandParamFlip GetInputParam()
        {
            return this.m_InputParam;
        }
    }
}
