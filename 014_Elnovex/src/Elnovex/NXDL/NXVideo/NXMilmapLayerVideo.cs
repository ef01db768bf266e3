using System;
using Elnovex.NXDL.NGR;

namespace Elnovex.NXDL.NXVideo
{
    /// <summary>
    /// The base of the video layers an NXMilmapView shows: a render layer over a native video
    /// layer, which a subclass makes and attaches with InitLayer.
    /// </summary>
    public class NXMilmapLayerVideoBase : NXRenderLayer
    {
    }

    public class NXMilmapLayerVideo : NXMilmapLayerVideoBase
    {
        public unsafe NXMilmapLayerVideo()
        {
            if (!DesignHelper.DesignMode)
            {
                InitLayer(new IntPtr(Module1.@new((ulong)sizeof(Elnovex.XDL.VD.XMilmapLayerVideo))));
            }
        }
    }
}
