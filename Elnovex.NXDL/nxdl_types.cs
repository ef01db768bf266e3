namespace Elnovex.NXDL
{
    /// <summary>
    /// Pixel types of a grid or band, one for each range in XDataRange.
    /// </summary>
    public enum eDataType
    {
        UNKNOWN = 0,
        UINT08 = 1,
        SINT08 = 2,
        UINT16 = 3,
        SINT16 = 4,
        UINT32 = 5,
        SINT32 = 6,
        REAL32 = 7,
        REAL64 = 8
    }

    /// <summary>
    /// What a hit test found; XHitFlag stores the value as an int. The annotation shapes, the
    /// selection and the editor each name the hits their own way: names of one hit are aliases.
    /// The scale corners are the values that NanObj.GetMoveScaleFactor takes (4 drags corner 0,
    /// the left top, against corner 2; 6 drags corner 1; 7 corner 2; 5 corner 3).
    /// </summary>
    public enum eHitFlag
    {
        /// <summary>Nothing hit.</summary>
        None = 0,
        e0_None = None, NONE = None, NON = None, NULL = None, NOHIT = None, NO_HIT = None,
        NoHit = None, HitNothing = None, NotHitted = None, IsUnknown = None, H_NONE = None,
        HIT_NONE = None, NANHT_NONE = None, eHF_None = None, eHitFlag_None = None,
        eHitNull = None, NVC2_HIT_NONE = None,

        /// <summary>A vertex (Nan.IsPtOnPoly's 1); Index is the vertex.</summary>
        IsVertex = 1,
        e1_Vertex = IsVertex, VERTEX = IsVertex, HIT_VERTEX = IsVertex, NANHT_VERTEX = IsVertex,
        eHitFlag_Vertex = IsVertex, OnVertexPoint = IsVertex, VERTEX_HIT = IsVertex,
        LineFirstVertex = IsVertex, H_INBOUNDARY = IsVertex, OBJECT = IsVertex, PT_OBJ = IsVertex,
        Interior = IsVertex, Body = IsVertex, eHitBody = IsVertex, eFlagBound1 = IsVertex,

        /// <summary>A line or edge (Nan.IsPtOnPoly's 2); Index is the segment.</summary>
        LINE = 2,
        e2_Line = LINE, POLYLINE = LINE, HIT_LINE = LINE, HIT_SIDE = LINE,
        NANHT_LINE = LINE, OnEdge = LINE, H_ONBOUNDARY = LINE, LineSegment = LINE,
        eHitSegment = LINE, BORDER = LINE, BORDER_HIT = LINE, Boundary = LINE, BOUNDARY = LINE,
        INSIDE_SMALL_RECT = LINE, eFlagBound2 = LINE,

        /// <summary>Inside the shape: the whole object moves.</summary>
        INSIDE = 3,
        HIT_INSIDE = INSIDE, HIT_CENTER = INSIDE, HIT_FILL = INSIDE,
        HIT_MOVE = INSIDE, InsideOfObject = INSIDE, eHitFlag_Region = INSIDE, AREA = INSIDE,
        POLY = INSIDE, Polly = INSIDE, FlagInside = INSIDE, Self = INSIDE, Polygon = INSIDE,
        FLAG_RECT_IN = INSIDE, eFlagMove = INSIDE,

        /// <summary>Scale handle at corner 0 (left top).</summary>
        LeftTop = 4,
        LEFTTOP = LeftTop, LEFT_TOP = LeftTop, TopLeft = LeftTop, FlagScale_TL = LeftTop,
        HIT_SCALE_4 = LeftTop, VERTEX_FIRST = LeftTop, EDGE0_SKEW = LeftTop, LINE_LEFT = LeftTop,
        HIT_WLINETOP = LeftTop, HIT_SE = LeftTop, NANHT_TOP = LeftTop, eFlagCtrlPoint1 = LeftTop,

        /// <summary>Scale handle at corner 3 (left bottom).</summary>
        LeftBottom = 5,
        LEFTBOTTOM = LeftBottom, LEFT_BOTTOM = LeftBottom, BottomLeft = LeftBottom,
        FlagScale_BL = LeftBottom, HIT_SCALE_5 = LeftBottom, VERTEX_SECOND = LeftBottom,
        EDGE3_SKEW = LeftBottom, LINE_UP = LeftBottom, HIT_WLINELEFT = LeftBottom,
        HIT_NW = LeftBottom, NANHT_RIGHT = LeftBottom, eFlagCtrlPoint4 = LeftBottom,

        /// <summary>Scale handle at corner 1 (right top).</summary>
        RightTop = 6,
        RIGHTTOP = RightTop, RIGHT_TOP = RightTop, TopRight = RightTop, FlagScale_TR = RightTop,
        HIT_SCALE_6 = RightTop, VERTEX_THIRD = RightTop, EDGE2_SKEW = RightTop,
        LINE_DOWN = RightTop, HIT_WLINERIGHT = RightTop, HIT_NE = RightTop,
        NANHT_BOTTOM = RightTop, eFlagCtrlPoint2 = RightTop,

        /// <summary>Scale handle at corner 2 (right bottom).</summary>
        RightBottom = 7,
        RIGHTBOTTOM = RightBottom, RIGHT_BOTTOM = RightBottom, BottomRight = RightBottom,
        FlagScale_BR = RightBottom, HIT_SCALE_7 = RightBottom, VERTEX_FOURTH = RightBottom,
        EDGE1_SKEW = RightBottom, LINE_RIGHT = RightBottom, HIT_WLINEBOTTOM = RightBottom,
        HIT_SW = RightBottom, NANHT_LEFT = RightBottom, eFlagCtrlPoint3 = RightBottom,

        /// <summary>The rotate handle.</summary>
        IsRotate = 8,
        ROTATE = IsRotate, Rotate = IsRotate, HIT_ROTATE = IsRotate, NANHT_ROTATE = IsRotate,
        eHitFlag_Rotator = IsRotate, OnRotatePoint = IsRotate, eHitRotate = IsRotate,
        OBJROTATE_CTRL = IsRotate, eFlagRotation = IsRotate, FLAG_ROT_CENT = IsRotate
    }

    /// <summary>
    /// Thread priorities in the native thread's numbering.
    /// </summary>
    public enum eThreadPriority
    {
        Idle = -15,
        Lowest = -2,
        BelowNormal = -1,
        Normal = 0,
        AboveNormal = 1,
        Highest = 2,
        TimeCritical = 15
    }

    public delegate void XThreadMessagePercent(XThread thd, int percent);

    public delegate void XThreadMessageSuccess(XThread thd);

    public delegate void XThreadMessageFail(XThread thd);

    public delegate bool XThreadProcess(XThread thd);
}
