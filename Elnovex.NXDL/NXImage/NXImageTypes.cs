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

    public delegate bool NXImageLayerVectorEditor_Event_Edit(Elnovex.NXDL.NVC.XvcObj obj);

    public delegate bool NXImageLayerVectorEditor_Event_EditOver(Elnovex.NXDL.NVC.XvcObj obj, bool value);

    public delegate bool NXImageLayerVectorEditor_Event_MSG(NXImageLayerVectorEditor editor, ref Message msg);

    public delegate bool NXImageLayerVectorEditor_Event_CreateBoundEnd(double minx, double miny, double maxx, double maxy);

    /// <summary>
    /// The vector editor's callbacks: the native object it hands on, or the message it sees.
    /// </summary>
    public unsafe delegate bool NXvcObjEditEventInner(Elnovex.XDL.XvcObj* pObj);

    public unsafe delegate bool NXvcObjEditOverEventInner(Elnovex.XDL.XvcObj* pObj, bool value);

    public delegate bool NXvcObjEditEventInner_MSG(ref Message msg);

    public unsafe delegate bool NXvcTextBoxEditEventInner(Elnovex.XDL.XvcTextBox* pTextBox);

    public delegate bool NXvcCreateBoundEndInner(double minx, double miny, double maxx, double maxy);

    /// <summary>
    /// The kinds of vector object (Elnovex.NXDL.NVC) the vector editor makes.
    /// </summary>
    public enum eXvcObjType
    {
        Point,
        Line,
        Polyline,
        Polygon,
        Rectangle,
        Text,
        TextBox,
        MeasureDist,
        MeasureArea,
        MeasureAngle,
        MeasurePoint
    }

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
