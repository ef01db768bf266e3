using System.Windows.Forms;

namespace Elnovex.NXDL.NXImage
{
    /// <summary>
    /// The answer tells the native view whether the message may go on to its default handling.
    /// </summary>
    public delegate bool NXImageView_Event_Mouse(NXImageView view, MouseEventArgs e);

    public delegate bool NXImageView_Event_Keyboard(NXImageView view, KeyEventArgs e);

    public delegate void NXImageView_Event_Render();

    public delegate void NXImageLayer_Event_void();

    public delegate bool NXImageLayerBoundBox_Event_Bound(ref double minx, ref double maxx, ref double miny, ref double maxy);

    public delegate bool NXImageLayerBoundBox_Event_BoundInner(ref double minx, ref double maxx, ref double miny, ref double maxy);

    public delegate void NXImageLayerStereoComposites_Event_Cursor(double img1PosX, double img1PosY, double img2PosX, double img2PosY);

    public delegate void NXImageLayerStereoCompoistes_Event_CursorInner(ref double img1PosX, ref double img1PosY, ref double img2PosX, ref double img2PosY);

    /// <summary>
    /// The same values as the native view's stereo types and colour masks.
    /// </summary>
    public enum eStereoType
    {
        eNone = 0,
        eAnaglyph = 1,
        eLineInterlaced = 2
    }

    public enum eStereoColorMask
    {
        eRed = 0,
        eGreen = 1,
        eBlue = 2,
        eCyan = 3
    }

    /// <summary>
    /// The design-mode flag under the name the image view uses.
    /// </summary>
    internal static class DesignContext
    {
        internal static bool DesignMode
        {
            get { return Xfn.DesignMode; }
        }
    }
}
