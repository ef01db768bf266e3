/*
 * Makes the native video mosaic layer for this image layer and hands it a managed frame-render
 * callback, except when running in a designer.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NXVideo
{
    public partial class NXImageLayerVideoMosaic
    {
        /// <summary>
        /// Makes the native mosaic layer with its OnRenderFrame bridge. A designer gets none.
        /// </summary>
        public unsafe NXImageLayerVideoMosaic()
        {
            lblName.Text = "Video Mosaic Layer";
            Name = "NXImageLayerVideoMosaic";
            if (!DesignHelper.DesignMode)
            {
                OnRenderFrame_Inner = Bridge_OnRenderFrame;
                // The handle keeps the delegate from being collected while the native layer holds
                // it as its callback.
                gchRenderFrameInner = GCHandle.Alloc(OnRenderFrame_Inner);
                m_pNativeLayer = Elnovex.XDL.VD.XImageLayerVideoMosaic.Create((Elnovex.XDL.VD.XImageLayerVideoMosaic*)Module1.@new((ulong)sizeof(Elnovex.XDL.VD.XImageLayerVideoMosaic)), OnRenderFrame_Inner);
                // The same native block, seen as its image-layer base type.
                m_pLayerBase = (Elnovex.XDL.IMAGE.XImageLayerBase*)m_pNativeLayer;
            }
        }
    }
}
