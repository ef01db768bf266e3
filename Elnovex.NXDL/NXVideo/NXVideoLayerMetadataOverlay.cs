namespace Elnovex.NXDL.NXVideo
{
    /// <summary>
    /// The view's built-in metadata overlay (NXVideoView.DefaultMetadataOverlay); the view owns
    /// the native layer.
    /// </summary>
    public class NXVideoLayerMetadataOverlay
    {
        protected unsafe Elnovex.XDL.VD.XVideoLayerMetadataOverlay* m_pNativeLayer;

        public unsafe NXVideoLayerMetadataOverlay(Elnovex.XDL.VD.XVideoLayerMetadataOverlay* pLayer)
        {
            m_pNativeLayer = pLayer;
        }
    }
}
