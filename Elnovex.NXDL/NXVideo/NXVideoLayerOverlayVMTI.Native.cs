namespace Elnovex.NXDL.NXVideo
{
    public partial class NXVideoLayerOverlayVMTI
    {
        /// <summary>
        /// The moving-target overlay is the content of this overlay's native bridge.
        /// </summary>
        public unsafe NXVideoLayerOverlayVMTI()
        {
            if (m_pNativeLayer != null)
                m_pNativeContentLayer = Module1.NewVideoLayerOverlayVMTI(m_pNativeLayer);
        }
    }
}
