/*
 * Gives each annotation type its own ordered list of editable properties by calling
 * SetEditablePropertyCollection once per type. Each call passes an eEditableProperty array, with
 * Separator entries splitting it into groups. Every list opens with the same group, First, Last,
 * Front, Back, followed by a Separator. After that, each list holds only the groups that suit its
 * type. Open line-based types get line settings. Closed shapes also get fill settings.
 * Text-bearing types add text-style and font groups.
 */
using Elnovex.NXDL;
using Elnovex.NXDL.NXAnnotation;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Shapes;

namespace Elnovex.NXDL.NXAnnotation
{
    /// <summary>
    /// NEditor.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class NEditor : UserControl
    {
        /// <summary>
        /// Registers 23 annotation types, one call each, with no type registered twice; adding a
        /// new annotation type means adding its own call here. Several types share the same list,
        /// so a change meant for one must be copied by hand. Polygon, Rectangle, Diamond,
        /// Trapezoid, Ellipse, MeasureArea and MeasureRadius share one list, and Bitmap extends it.
        /// FigureText and ExplainLineTextBox share one list. Polyline, MeasureDist, MeasureHeight,
        /// Bspline and Arc share the four plain line entries. Group gets only the ordering group
        /// plus UnGroup.
        /// </summary>
        void RegisterObjectMenuItem()
        {

            // Point
            SetEditablePropertyCollection(NAnnotation.eAnnType.Point,
                new[]
                {
                    eEditableProperty.First, eEditableProperty.Last, eEditableProperty.Front, eEditableProperty.Back, eEditableProperty.Separator,
                    eEditableProperty.LineColor, eEditableProperty.LineOpacity, eEditableProperty.Separator,
                    eEditableProperty.PointSize, eEditableProperty.PointType
                }
            );


            // Line
            SetEditablePropertyCollection(NAnnotation.eAnnType.Line,
                new[]
                {
                    eEditableProperty.First, eEditableProperty.Last, eEditableProperty.Front, eEditableProperty.Back, eEditableProperty.Separator,
                    eEditableProperty.LineColor, eEditableProperty.LineOpacity, eEditableProperty.LineThick, eEditableProperty.LineStyle,
                    eEditableProperty.StartShape, eEditableProperty.StartShapeRatio, eEditableProperty.EndShape, eEditableProperty.EndShapeRatio
                }
            );


            // Polyline
            SetEditablePropertyCollection(NAnnotation.eAnnType.Polyline,
                new[]
                {
                    eEditableProperty.First, eEditableProperty.Last, eEditableProperty.Front, eEditableProperty.Back, eEditableProperty.Separator,
                    eEditableProperty.LineColor, eEditableProperty.LineOpacity, eEditableProperty.LineThick, eEditableProperty.LineStyle
                }
            );


            // Polygon
            SetEditablePropertyCollection(NAnnotation.eAnnType.Polygon,
                new[]
                {
                    eEditableProperty.First, eEditableProperty.Last, eEditableProperty.Front, eEditableProperty.Back, eEditableProperty.Separator,

                    eEditableProperty.LineColor, eEditableProperty.LineOpacity, eEditableProperty.LineThick, eEditableProperty.NoLine, eEditableProperty.LineStyle,
                    eEditableProperty.Separator,

                    eEditableProperty.ForeColor, eEditableProperty.ForeColorOpacity, eEditableProperty.BackColor, eEditableProperty.BackColorOpacity,
                    eEditableProperty.NoFill, eEditableProperty.FillStyle
                }
            );


            // Rectangle
            SetEditablePropertyCollection(NAnnotation.eAnnType.Rectangle,
                new[]
                {
                    eEditableProperty.First, eEditableProperty.Last, eEditableProperty.Front, eEditableProperty.Back, eEditableProperty.Separator,
                    
                    eEditableProperty.LineColor, eEditableProperty.LineOpacity, eEditableProperty.LineThick, eEditableProperty.NoLine, eEditableProperty.LineStyle,
                    eEditableProperty.Separator,

                    eEditableProperty.ForeColor, eEditableProperty.ForeColorOpacity, eEditableProperty.BackColor, eEditableProperty.BackColorOpacity,
                    eEditableProperty.NoFill, eEditableProperty.FillStyle
                }
            );


            // Diamond
            SetEditablePropertyCollection(NAnnotation.eAnnType.Diamond,
                new[]
                {
                    eEditableProperty.First, eEditableProperty.Last, eEditableProperty.Front, eEditableProperty.Back, eEditableProperty.Separator,
                    
                    eEditableProperty.LineColor, eEditableProperty.LineOpacity, eEditableProperty.LineThick, eEditableProperty.NoLine, eEditableProperty.LineStyle,
                    eEditableProperty.Separator,

                    eEditableProperty.ForeColor, eEditableProperty.ForeColorOpacity, eEditableProperty.BackColor, eEditableProperty.BackColorOpacity,
                    eEditableProperty.NoFill, eEditableProperty.FillStyle
                }
            );


            // Trapezoid
            SetEditablePropertyCollection(NAnnotation.eAnnType.Trapezoid,
                new[]
                {
                    eEditableProperty.First, eEditableProperty.Last, eEditableProperty.Front, eEditableProperty.Back, eEditableProperty.Separator,

                    eEditableProperty.LineColor, eEditableProperty.LineOpacity, eEditableProperty.LineThick, eEditableProperty.NoLine, eEditableProperty.LineStyle,
                    eEditableProperty.Separator,

                    eEditableProperty.ForeColor, eEditableProperty.ForeColorOpacity, eEditableProperty.BackColor, eEditableProperty.BackColorOpacity,
                    eEditableProperty.NoFill, eEditableProperty.FillStyle
                }
            );

            // Ellipse
            SetEditablePropertyCollection(NAnnotation.eAnnType.Ellipse,
                new[]
                {
                    eEditableProperty.First, eEditableProperty.Last, eEditableProperty.Front, eEditableProperty.Back, eEditableProperty.Separator,

                    eEditableProperty.LineColor, eEditableProperty.LineOpacity, eEditableProperty.LineThick, eEditableProperty.NoLine, eEditableProperty.LineStyle,
                    eEditableProperty.Separator,

                    eEditableProperty.ForeColor, eEditableProperty.ForeColorOpacity, eEditableProperty.BackColor, eEditableProperty.BackColorOpacity,
                    eEditableProperty.NoFill, eEditableProperty.FillStyle
                }
            );


            // Bitmap
            SetEditablePropertyCollection(NAnnotation.eAnnType.Bitmap,
                new[]
                {
                    eEditableProperty.First, eEditableProperty.Last, eEditableProperty.Front, eEditableProperty.Back, eEditableProperty.Separator,

                    eEditableProperty.LineColor, eEditableProperty.LineOpacity, eEditableProperty.LineThick, eEditableProperty.NoLine, eEditableProperty.LineStyle,
                    eEditableProperty.Separator,

                    eEditableProperty.ForeColor, eEditableProperty.ForeColorOpacity, eEditableProperty.BackColor, eEditableProperty.BackColorOpacity,
                    eEditableProperty.NoFill, eEditableProperty.FillStyle,

                    eEditableProperty.Separator, eEditableProperty.BitmapOpacity, eEditableProperty.IndexmapType
                }
            );


            // Magnifier
            SetEditablePropertyCollection(NAnnotation.eAnnType.Magnifier,
                new[]
                {
                    eEditableProperty.First, eEditableProperty.Last, eEditableProperty.Front, eEditableProperty.Back, eEditableProperty.Separator,

                    eEditableProperty.LineColor, eEditableProperty.LineOpacity, eEditableProperty.LineThick, eEditableProperty.GuideLineStyle, eEditableProperty.LineStyle
                }
            );

            // Figure Text
            SetEditablePropertyCollection(NAnnotation.eAnnType.FigureText,
                new[]
                {
                    eEditableProperty.First, eEditableProperty.Last, eEditableProperty.Front, eEditableProperty.Back, eEditableProperty.Separator,
                    
                    eEditableProperty.LineColor, eEditableProperty.LineOpacity, eEditableProperty.LineThick, eEditableProperty.NoLine, eEditableProperty.LineStyle,
                    eEditableProperty.Separator,

                    eEditableProperty.ForeColor, eEditableProperty.ForeColorOpacity, eEditableProperty.BackColor, eEditableProperty.BackColorOpacity,
                    eEditableProperty.NoFill, eEditableProperty.FillStyle,

                    eEditableProperty.Separator,
                    eEditableProperty.BoldA, eEditableProperty.ItalicA, eEditableProperty.UnderlineA, eEditableProperty.StrikethroughA, eEditableProperty.TextHAlignment, eEditableProperty.TextVAlignment,
                    eEditableProperty.Separator,
                    eEditableProperty.FontA, eEditableProperty.FontSizeA, eEditableProperty.FontColorA, eEditableProperty.FontColorOpacityA,
                    eEditableProperty.FontPatternA
                }
            );


            // ExplainLineTextBox
            SetEditablePropertyCollection(NAnnotation.eAnnType.ExplainLineTextBox,
                new[]
                {
                    eEditableProperty.First, eEditableProperty.Last, eEditableProperty.Front, eEditableProperty.Back, eEditableProperty.Separator,

                    eEditableProperty.LineColor, eEditableProperty.LineOpacity, eEditableProperty.LineThick, eEditableProperty.NoLine, eEditableProperty.LineStyle,
                    eEditableProperty.Separator,

                    eEditableProperty.ForeColor, eEditableProperty.ForeColorOpacity, eEditableProperty.BackColor, eEditableProperty.BackColorOpacity,
                    eEditableProperty.NoFill, eEditableProperty.FillStyle,

                    eEditableProperty.Separator,
                    eEditableProperty.BoldA, eEditableProperty.ItalicA, eEditableProperty.UnderlineA, eEditableProperty.StrikethroughA, eEditableProperty.TextHAlignment, eEditableProperty.TextVAlignment,
                    eEditableProperty.Separator,
                    eEditableProperty.FontA, eEditableProperty.FontSizeA, eEditableProperty.FontColorA, eEditableProperty.FontColorOpacityA,
                    eEditableProperty.FontPatternA
                }
            );


            // MeasurePoint
            SetEditablePropertyCollection(NAnnotation.eAnnType.MeasurePoint,
                new[]
                {
                    eEditableProperty.First, eEditableProperty.Last, eEditableProperty.Front, eEditableProperty.Back, eEditableProperty.Separator,
                    eEditableProperty.LineColor, eEditableProperty.LineOpacity, eEditableProperty.Separator,
                    eEditableProperty.PointSize, eEditableProperty.PointType,
                    eEditableProperty.MeasurePointCoordType
                }
            );


            // MeasureDist
            SetEditablePropertyCollection(NAnnotation.eAnnType.MeasureDist,
                new[]
                {
                    eEditableProperty.First, eEditableProperty.Last, eEditableProperty.Front, eEditableProperty.Back, eEditableProperty.Separator,
                    eEditableProperty.LineColor, eEditableProperty.LineOpacity, eEditableProperty.LineThick, eEditableProperty.LineStyle
                }
            );


            // MeasureArea
            SetEditablePropertyCollection(NAnnotation.eAnnType.MeasureArea,
                new[]
                {
                    eEditableProperty.First, eEditableProperty.Last, eEditableProperty.Front, eEditableProperty.Back, eEditableProperty.Separator,

                    eEditableProperty.LineColor, eEditableProperty.LineOpacity, eEditableProperty.LineThick, eEditableProperty.NoLine, eEditableProperty.LineStyle,
                    eEditableProperty.Separator,

                    eEditableProperty.ForeColor, eEditableProperty.ForeColorOpacity, eEditableProperty.BackColor, eEditableProperty.BackColorOpacity,
                    eEditableProperty.NoFill, eEditableProperty.FillStyle
                }
            );


            // MeasureAngle
            SetEditablePropertyCollection(NAnnotation.eAnnType.MeasureAngle,
                new[]
                {
                    eEditableProperty.First, eEditableProperty.Last, eEditableProperty.Front, eEditableProperty.Back, eEditableProperty.Separator,
                    eEditableProperty.LineColor, eEditableProperty.LineOpacity, eEditableProperty.LineThick, eEditableProperty.LineStyle,
                    eEditableProperty.EndShape, eEditableProperty.EndShapeRatio
                }
            );


            // MeasureHeight
            SetEditablePropertyCollection(NAnnotation.eAnnType.MeasureHeight,
                new[]
                {
                    eEditableProperty.First, eEditableProperty.Last, eEditableProperty.Front, eEditableProperty.Back, eEditableProperty.Separator,
                    eEditableProperty.LineColor, eEditableProperty.LineOpacity, eEditableProperty.LineThick, eEditableProperty.LineStyle
                }
            );


            // MeasureRadius
            SetEditablePropertyCollection(NAnnotation.eAnnType.MeasureRadius,
                new[]
                {
                    eEditableProperty.First, eEditableProperty.Last, eEditableProperty.Front, eEditableProperty.Back, eEditableProperty.Separator,

                    eEditableProperty.LineColor, eEditableProperty.LineOpacity, eEditableProperty.LineThick, eEditableProperty.NoLine, eEditableProperty.LineStyle,
                    eEditableProperty.Separator,

                    eEditableProperty.ForeColor, eEditableProperty.ForeColorOpacity, eEditableProperty.BackColor, eEditableProperty.BackColorOpacity,
                    eEditableProperty.NoFill, eEditableProperty.FillStyle
                }
            );


            // ScaleBar
            SetEditablePropertyCollection(NAnnotation.eAnnType.ScaleBar,
                new[]
                {
                    eEditableProperty.First, eEditableProperty.Last, eEditableProperty.Front, eEditableProperty.Back, eEditableProperty.Separator,

                    eEditableProperty.LineColor, eEditableProperty.LineOpacity, eEditableProperty.LineThick, eEditableProperty.LineStyle,
                    eEditableProperty.Separator,

                    eEditableProperty.ForeColor, eEditableProperty.ForeColorOpacity, eEditableProperty.BackColor, eEditableProperty.BackColorOpacity,
                    eEditableProperty.NoFill, eEditableProperty.FillStyle,

                    eEditableProperty.Separator,
                    eEditableProperty.BoldA, eEditableProperty.ItalicA,
                    eEditableProperty.Separator,
                    eEditableProperty.FontA, eEditableProperty.FontSizeA, eEditableProperty.FontColorA, eEditableProperty.FontColorOpacityA,
                    eEditableProperty.FontPatternA,
                    eEditableProperty.Separator, eEditableProperty.ScaleBarType
                }
            );


            // Compass
            SetEditablePropertyCollection(NAnnotation.eAnnType.Compass,
                new[]
                {
                    eEditableProperty.First, eEditableProperty.Last, eEditableProperty.Front, eEditableProperty.Back, eEditableProperty.Separator,
                    
                    eEditableProperty.LineColor, eEditableProperty.LineOpacity, eEditableProperty.LineThick,

                    eEditableProperty.Separator,

                    eEditableProperty.ForeColor, eEditableProperty.ForeColorOpacity, eEditableProperty.BackColor, eEditableProperty.BackColorOpacity,

                    eEditableProperty.Separator, eEditableProperty.CompassType
                }
            );


            // Bspline
            SetEditablePropertyCollection(NAnnotation.eAnnType.Bspline,
                new[]
                {
                    eEditableProperty.First, eEditableProperty.Last, eEditableProperty.Front, eEditableProperty.Back, eEditableProperty.Separator,
                    
                    eEditableProperty.LineColor, eEditableProperty.LineOpacity, eEditableProperty.LineThick, eEditableProperty.LineStyle
                }
            );


            // Arc
            SetEditablePropertyCollection(NAnnotation.eAnnType.Arc,
                new[]
                {
                    eEditableProperty.First, eEditableProperty.Last, eEditableProperty.Front, eEditableProperty.Back, eEditableProperty.Separator,
                    
                    eEditableProperty.LineColor, eEditableProperty.LineOpacity, eEditableProperty.LineThick, eEditableProperty.LineStyle
                }
            );


            // Group
            SetEditablePropertyCollection(NAnnotation.eAnnType.Group,
                new[]
                {
                    eEditableProperty.First, eEditableProperty.Last, eEditableProperty.Front, eEditableProperty.Back, eEditableProperty.Separator,

                    eEditableProperty.UnGroup
                }
            );
        }
	}
}
