namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    /// <summary>
    /// The kind of an annotation object (NanObj.Type).
    /// </summary>
    public enum eAnnType
    {
        Point, Line, Polyline, Polygon, Rectangle, Ellipse, Arc, Bspline, Diamond, Trapezoid,
        FigureText, ExplainLineTextBox, Bitmap, Compass, ScaleBar, Magnifier, Group, Path,
        MeasurePoint, MeasureDist, MeasureArea, MeasureAngle, MeasureHeight, MeasureRadius
    }

    /// <summary>
    /// Fill and text-pattern styles; saved by name. NDrawing spells the hatches out
    /// (Forward_Diagonal, ...): those are aliases.
    /// </summary>
    public enum eFillStyle
    {
        NoFill, Solid, BDiagonal, Cross, DiagCross, FDiagonal, Horizontal, Vertical, Screen, User,
        Forward_Diagonal = FDiagonal,
        Backward_Diagonal = BDiagonal,
        Cross_Diagonal = Cross,
        Diagonal_Cross = DiagCross
    }

    /// <summary>
    /// Line dash styles; saved by name.
    /// </summary>
    public enum eLineStyle
    {
        Solid, Dash, Dot, DashDot, DashDotDot, UserDash, User
    }

    /// <summary>
    /// Point marker shapes; saved by name. The menu calls the rectangle Rect.
    /// </summary>
    public enum ePointType
    {
        Circle, Rectangle, Cross, X, CrossHair, CrossX, CirclePoint,
        Rect = Rectangle
    }

    /// <summary>
    /// Line start and end shapes; saved by name.
    /// </summary>
    public enum eShapeType
    {
        Null, Triangle, Arrow, Arrow2, Rect, Circle
    }

    /// <summary>
    /// The frame of a figure text; saved by name. Square is the selection's name for Rect.
    /// </summary>
    public enum eFigureTextType
    {
        Rect, Ellipse, Diamond, Parallelogram, Trapezoid,
        Square = Rect
    }

    /// <summary>
    /// Vertical text alignment; EdgeTL keeps the text at the top-left edge.
    /// </summary>
    public enum eTextVerticalAlignment
    {
        EdgeTL, Top, Center, Bottom
    }

    public enum eCompassType
    {
        Type0, Type1, Type2, Type3, Type4, Type5, Type6, Type7
    }

    public enum eScaleBarType
    {
        Type0, Type1
    }

    /// <summary>
    /// The guide lines between a magnifier and its source rectangle.
    /// </summary>
    public enum eGuideLineStyle
    {
        Default, Line1, Line2, NoLine
    }

    /// <summary>
    /// Units of measured lengths: metres and kilometres, or feet and miles.
    /// </summary>
    public enum eMeasureDistUnit
    {
        METER_KM, FEET_MILE
    }

    /// <summary>
    /// How a measured point shows its position: degrees, degrees and minutes, degrees minutes
    /// seconds, or MGRS.
    /// </summary>
    public enum eCoordinateType
    {
        COORDTYPE_DEGREE, COORDTYPE_DM, COORDTYPE_DMS, COORDTYPE_MGRS
    }

    /// <summary>
    /// Gives the magnified image of a world rectangle, on a background colour.
    /// </summary>
    public delegate System.Windows.Media.ImageSource DelegateGetMangnifiedImage(System.Windows.Media.Color backColor, double llx, double lly, double urx, double ury);
}
