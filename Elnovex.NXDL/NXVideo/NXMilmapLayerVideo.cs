using Elnovex.NXDL.NGR;

namespace Elnovex.NXDL.NXVideo
{
    /// <summary>
    /// The video layers an NXMilmapView takes by name (011 names only the classes).
    /// </summary>
    public class NXMilmapLayerVideoBase : NXRenderLayer
    {
    }

    public class NXMilmapLayerVideo : NXMilmapLayerVideoBase
    {
    }
}
