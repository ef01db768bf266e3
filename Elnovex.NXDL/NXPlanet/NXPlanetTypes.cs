using System;
using System.Windows.Forms;

namespace Elnovex.NXDL.NXPlanet
{
    /// <summary>
    /// The answer tells the native view whether the message may go on to its default handling.
    /// </summary>
    public delegate bool NXPlanetView_Event_Mouse(NXPlanetView view, MouseEventArgs e);

    public delegate bool NXPlanetView_Event_Keyboard(NXPlanetView view, KeyEventArgs e);

    public delegate void NXPlanetView_Event_Initialized(NXPlanetView view, bool status);

    public delegate void NXPlanetView_Event_SetDataset(NXPlanetView view, string type);

    /// <summary>
    /// An overlay of the view's PTM layers: its layer ID and the native view area it is attached to.
    /// </summary>
    public class NXOverlayLayer
    {
        private readonly int m_nLayerID;
        private IntPtr m_pViewArea;

        public NXOverlayLayer(int nLayerID)
        {
            m_nLayerID = nLayerID;
        }

        public void AttachToView(IntPtr pViewArea)
        {
            m_pViewArea = pViewArea;
        }
    }

    /// <summary>
    /// The measuring tools of a view (NXPlanetView.ToolboxSet).
    /// </summary>
    public class NXToolBox
    {
        private readonly NXPlanetView m_View;

        public NXToolBox(NXPlanetView view)
        {
            m_View = view;
        }
    }

    /// <summary>
    /// A view's native viewshed layer (NXPlanetView.ViewshedTool).
    /// </summary>
    public class NXViewshed
    {
        private readonly NXPlanetView m_View;
        private readonly IntPtr m_pNative;

        public NXViewshed(NXPlanetView view, IntPtr pNative)
        {
            m_View = view;
            m_pNative = pNative;
        }
    }
}
