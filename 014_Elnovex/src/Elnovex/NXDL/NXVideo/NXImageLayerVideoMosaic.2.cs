using System;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NXVideo
{
    public partial class NXImageLayerVideoMosaic
    {
        /// <summary>
        /// Makes the native mosaic layer; it hands each frame of the channel set by
        /// SetVideoChannel to the OnRenderFrame bridge. A designer gets none.
        /// </summary>
        public unsafe NXImageLayerVideoMosaic()
        {
            lblName.Text = "Video Mosaic Layer";
            Name = "NXImageLayerVideoMosaic";
            if (!DesignHelper.DesignMode)
            {
                OnRenderFrame_Inner = Bridge_OnRenderFrame;
                gchRenderFrameInner = GCHandle.Alloc(OnRenderFrame_Inner);
                m_pNativeLayer = Elnovex.XDL.VD.XImageLayerVideoMosaic.Create((Elnovex.XDL.VD.XImageLayerVideoMosaic*)Module1.@new((ulong)sizeof(Elnovex.XDL.VD.XImageLayerVideoMosaic)), OnRenderFrame_Inner);
                m_pLayerBase = (Elnovex.XDL.IMAGE.XImageLayerBase*)m_pNativeLayer;
            }
        }

        /// <summary>
        /// The channel whose frames the layer renders; null detaches it from the one it has.
        /// </summary>
        public unsafe void SetVideoChannel(XVideoChannel channel)
        {
            if (m_VideoChannel != channel && m_pNativeLayer != null)
            {
                Elnovex.XDL.VD.XImageLayerVideo.SetVideoChannel((Elnovex.XDL.VD.XImageLayerVideo*)m_pNativeLayer, channel != null ? channel.GetNativeChannel() : null);
                m_VideoChannel = channel;
            }
            GC.KeepAlive(this);
        }
    }
}
