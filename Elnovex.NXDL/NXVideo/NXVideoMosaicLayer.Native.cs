using System;
using System.Runtime.InteropServices;
using Elnovex.XDL.VD;

namespace Elnovex.NXDL.NXVideo
{
    public partial class NXVideoMosaicLayer
    {
        /// <summary>
        /// Makes the native mosaic layer, which hands its updates to OnMosaicUpdate once the layer
        /// is added to a playing video view and started. A designer gets none.
        /// </summary>
        public unsafe NXVideoMosaicLayer()
        {
            lblName.Text = "Video Mosaic Layer";
            Name = "NXVideoMosaicLayer";
            if (!DesignHelper.DesignMode)
            {
                OnMosaicUpdateInner = MosaicUpdateInner;
                gchMosaicUpdateInner = GCHandle.Alloc(OnMosaicUpdateInner);
                m_pNativeLayer = XVideoMosaicLayer.Create((XVideoMosaicLayer*)Module1.@new((ulong)sizeof(XVideoMosaicLayer)), OnMosaicUpdateInner);
                m_pLayerBase = (XVideoLayer*)m_pNativeLayer;
            }
        }

        /// <summary>
        /// Copies the native planes into the layer's R, G and B buffers and raises OnMosaicUpdate.
        /// </summary>
        private unsafe void MosaicUpdateInner(long nPts, int nWidth, int nHeight, byte* R, byte* G, byte* B, eVideoMosaicMode mode)
        {
            int n = nWidth * nHeight;
            if (m_R == null || m_R.Length != n)
            {
                m_R = new byte[n];
                m_G = new byte[n];
                m_B = new byte[n];
            }
            Marshal.Copy((IntPtr)R, m_R, 0, n);
            Marshal.Copy((IntPtr)G, m_G, 0, n);
            Marshal.Copy((IntPtr)B, m_B, 0, n);
            raise_OnMosaicUpdate(nPts, nWidth, nHeight, m_R, m_G, m_B, mode);
        }

        private unsafe void ReleaseNative()
        {
            DesignHelper.Free(ref gchMosaicUpdateInner);
            if (m_pNativeLayer != null)
            {
                m_VidView?.RemoveRenderLayer(this);
                Module1.delete(m_pNativeLayer, (ulong)sizeof(XVideoMosaicLayer));
            }
            m_pNativeLayer = null;
            m_pLayerBase = null;
        }
    }
}
