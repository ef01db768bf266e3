namespace Elnovex.NXDL.NXAnnotation
{
    /// <summary>
    /// The editor's tool: None, Select, or the kind of object the next mouse drag creates.
    /// </summary>
    public enum eCanvasMode
    {
        None, Select,
        Arc, ArmyMark, ArrowLine, Bitmap, Bspline, Compass, Diamond, Ellipse, ExplainLineTextBox,
        FigureTextDiamond, FigureTextDiamondA, FigureTextEllipse, FigureTextEllipseA,
        FigureTextParallelogram, FigureTextParallelogramA, FigureTextRect, FigureTextRectA,
        FigureTextSecret, FigureTextTitle, FigureTextTrapezoid, FigureTextTrapezoidA, IndexMap,
        Line, Magnifier, MeasureAngle, MeasureArea, MeasureDist, MeasureHeight, MeasurePoint,
        MeasureRadius, Parallelogram, Point, Polygon, Polyline, Rectangle, ScaleBar, Symbol,
        Trapezoid
    }

    /// <summary>
    /// The property that NObjectManager.ChangePropertyDirect changes on the selected objects.
    /// </summary>
    public enum ePropertyType
    {
        PROPERTY_BACKCOLOR, PROPERTY_BACKCOLOROPACITY, PROPERTY_BITMAPOPACITY, PROPERTY_BOLD,
        PROPERTY_COMPASSTYPE, PROPERTY_FILLSTYLE, PROPERTY_FONTCOLOR, PROPERTY_FONTCOLOROPACITY,
        PROPERTY_FONTFACE, PROPERTY_FONTPATTERN_BACKCOLOR, PROPERTY_FONTPATTERN_FILLSTYLE,
        PROPERTY_FONTPATTERN_FORECOLOR, PROPERTY_FONTSIZE, PROPERTY_FORECOLOR,
        PROPERTY_FORECOLOROPACITY, PROPERTY_GUIDELINETYPE, PROPERTY_HCENTER, PROPERTY_HLEFT,
        PROPERTY_HRIGHT, PROPERTY_INDEXMAPTYPE, PROPERTY_ITALIC, PROPERTY_LINECOLOR,
        PROPERTY_LINECOLOROPACITY, PROPERTY_LINEENDSHAPE, PROPERTY_LINEENDSHAPERATIO,
        PROPERTY_LINESTARTSHAPE, PROPERTY_LINESTARTSHAPERATIO, PROPERTY_LINESTYLE,
        PROPERTY_LINETHICK, PROPERTY_NOFILL, PROPERTY_NOLINE, PROPERTY_POINTSIZE,
        PROPERTY_POINTTYPE, PROPERTY_SCALEBARTYPE, PROPERTY_STRIKETHROUGH, PROPERTY_UNDERLINE,
        PROPERTY_VBOTTOM, PROPERTY_VCENTER, PROPERTY_VTOP
    }

    /// <summary>
    /// The commands that NObjectManager undoes and redoes; NCommandManager writes its own under
    /// the eCmd* names (Commands.cs calls this enum eCommand). Each eCmd* name takes the value
    /// whose Undo/Redo branch reads the entries as that command writes them: a StartModify
    /// session leaves pairs (after, before) at one layer index counted once per object, which
    /// the MOVE branch puts back in place (SetAt at 2i+1, 2i); a z-order change leaves pairs
    /// (after, before) at two indices counted once per entry, which the MODIFY branch removes
    /// and inserts (i += 2).
    /// </summary>
    public enum eCommandType
    {
        ADD, DELETE, MOVE, MODIFY, GROUP, UNGROUP,
        eCmdInsert = ADD, eCmdChangeProperty = MOVE, eCmdMove = MODIFY
    }
}
