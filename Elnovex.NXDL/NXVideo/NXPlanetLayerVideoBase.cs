using System.Drawing;
using Elnovex.NXDL.NGR;

namespace Elnovex.NXDL.NXVideo
{
    /// <summary>
    /// The base of the video layers an NXPlanetView shows: a render layer over a native video
    /// layer, which a subclass makes and attaches with InitLayer.
    /// </summary>
    public class NXPlanetLayerVideoBase : NXRenderLayer
    {
        protected Color m_BlendColor;

        public bool LayerVisible { get; set; }
    }
}
