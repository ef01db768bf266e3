using System.Windows.Forms;

namespace Elnovex.NXDL.NXMilmap
{
    /// <summary>
    /// The answer tells the native view whether the message may go on to its default handling
    /// (on the wheel: zoom).
    /// </summary>
    public delegate bool NXMilMapView_Event_Mouse(NXMilmapView view, MouseEventArgs e);

    public delegate bool NXMilMapView_Event_Keyboard(NXMilmapView view, KeyEventArgs e);

    public delegate bool NXMilmapLayerRenderEvent(object sender, NXMilmapDrawArgs args);

    public delegate bool NXMilmapLayerWndProcEvent(object sender, NXMilmapDrawArgs args, ref Message msg);

    public delegate bool NXMilmapLayerClearEvent(NXMilmapLayer layer);

    /// <summary>
    /// The native view's callbacks into a render layer: render (in map coordinates, or in window
    /// pixels for the ortho pass) for the view area ID, a window message, a clear.
    /// </summary>
    public delegate bool NXMilmapLayerRenderEventInner(int nViewAreaID);

    public unsafe delegate bool NXMilmapLayerWndProcEventInner(void* hWnd, uint msg, int wParam, int lParam, uint time, int cx, int cy);

    public delegate bool NXMilmapLayerClearEventInner();

    /// <summary>
    /// Which list of the configuration a scale goes to: map scales (RPF) or pin-board scales.
    /// </summary>
    public enum eMilmapScaleSourceType
    {
        RPF,
        PBP
    }
}
