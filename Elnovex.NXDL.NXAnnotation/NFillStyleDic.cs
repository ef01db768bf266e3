/*
 * Builds tiled WPF hatch-pattern brushes for annotation fill styles and reads their settings back.
 * GetPatternBrush sends each style to a Create method that wraps a Grid in a VisualBrush: the
 * Grid's background holds the back color, its first Path child's stroke holds the fore color, and
 * its Tag holds the fill style. The three GetPatternBrush readers depend on exactly that layout.
 * If a Create method changed the child order, the Tag or the brush types, the readers would return
 * false and their default values.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;

namespace Elnovex.NXDL.NXAnnotation
{
    class NFillStyleDic
    {
        /// <summary>
        /// Opacity is set on each SolidColorBrush rather than on the colors, so the colors' own
        /// alpha still applies on top of it. A style with no case here, such as Solid, leaves brush
        /// null, and null is returned, so callers must handle a null brush.
        /// </summary>
        public static VisualBrush GetPatternBrush(NAnnotation.eFillStyle fillstyle, Color forecolor,  Color backcolor, double foreOpacity=1.0, double backOpacity=1.0)
        {
            var foreBrush = new SolidColorBrush(forecolor);
            foreBrush.Opacity = foreOpacity;
            var backBrush = new SolidColorBrush(backcolor);
            backBrush.Opacity = backOpacity;
            VisualBrush brush = null;
            switch (fillstyle)
            {
                case NAnnotation.eFillStyle.BDiagonal:
                    brush = CreateBDiagonal(foreBrush, backBrush);
                    break;
                case NAnnotation.eFillStyle.Cross:
                    brush = CreateCross(foreBrush, backBrush);
                    break;
                case NAnnotation.eFillStyle.DiagCross:
                    brush = CreateDiagCross(foreBrush, backBrush);
                    break;
                case NAnnotation.eFillStyle.FDiagonal:
                    brush = CreateFDiagonal(foreBrush, backBrush);
                    break;
                case NAnnotation.eFillStyle.Horizontal:
                    brush = CreateHorizontal(foreBrush, backBrush);
                    break;
                case NAnnotation.eFillStyle.Vertical:
                    brush = CreateVertical(foreBrush, backBrush);
                    break;
            }

            return brush;
        }




        public static VisualBrush CreateBDiagonal(Brush forecolor, Brush backcolor)
        {
            // Viewport and Viewbox are the same 10 by 10 rectangle in absolute units, so path
            // coordinates map one to one onto the screen and the pattern repeats every 10
            // device-independent units, whatever the size of the filled shape.
            VisualBrush brush = new VisualBrush { TileMode = TileMode.Tile,
                Viewport = new Rect(0, 0, 10, 10), 
                ViewportUnits = BrushMappingMode.Absolute,
                Viewbox=new Rect(0,0,10,10),
                ViewboxUnits = BrushMappingMode.Absolute 
            }; 
            Grid grid = new Grid();
            grid.Background = backcolor;
            // The style is stored on the Grid so that GetPatternBrushFillStyle can recover it from
            // the brush alone.
            grid.Tag = NAnnotation.eFillStyle.BDiagonal;
            Path path = new Path();
            // Because y grows downward in WPF, this runs from top-left to bottom-right. Corners of
            // neighbouring tiles meet, so the tiled lines join into continuous diagonals.
            path.Data = Geometry.Parse("M 0 0 L 10 10");
            path.Stroke = forecolor;

            grid.Children.Add(path);          

            brush.Visual = grid;
            return brush;
        }


        public static VisualBrush CreateCross(Brush forecolor, Brush backcolor)
        {
            VisualBrush brush = new VisualBrush { 
                TileMode = TileMode.Tile,
                Viewport = new Rect(0, 0, 10, 10),
                ViewportUnits = BrushMappingMode.Absolute,
                Viewbox = new Rect(0, 0, 10, 10),
                ViewboxUnits = BrushMappingMode.Absolute
            };
            Grid grid = new Grid();
            grid.Background = backcolor;
            grid.Tag = NAnnotation.eFillStyle.Cross;
            Path path = new Path();
            // The vertical line at x 5 and the horizontal line at y 5 cross at the tile center, so
            // tiling gives a square grid with a 10-unit spacing.
            path.Data = Geometry.Parse("M 5 0 L 5 10");
            path.Stroke = forecolor;

            Path path2 = new Path();
            path2.Data = Geometry.Parse("M 0 5 L 10 5");
            path2.Stroke = forecolor;

            grid.Children.Add(path);
            grid.Children.Add(path2);

            brush.Visual = grid;
            return brush;
        }

        public static VisualBrush CreateDiagCross(Brush forecolor, Brush backcolor)
        {
            VisualBrush brush = new VisualBrush
            {
                TileMode = TileMode.Tile,
                Viewport = new Rect(0, 0, 10, 10),
                ViewportUnits = BrushMappingMode.Absolute,
                Viewbox = new Rect(0, 0, 10, 10),
                ViewboxUnits = BrushMappingMode.Absolute
            };
            Grid grid = new Grid();
            grid.Background = backcolor;
            grid.Tag = NAnnotation.eFillStyle.DiagCross;
            Path path = new Path();
            // This rising diagonal is added first, so it is the child that
            // GetPatternBrushForeColor reads. Both lines share forecolor, so the result is the
            // same either way.
            path.Data = Geometry.Parse("M 0 10 L 10 0");
            path.Stroke = forecolor;

            Path path2 = new Path();
            path2.Data = Geometry.Parse("M 0 0 L 10 10");
            path2.Stroke = forecolor;

            grid.Children.Add(path);
            grid.Children.Add(path2);

            brush.Visual = grid;
            return brush;
        }


        public static VisualBrush CreateFDiagonal(Brush forecolor, Brush backcolor)
        {
            VisualBrush brush = new VisualBrush
            {
                TileMode = TileMode.Tile,
                Viewport = new Rect(0, 0, 10, 10),
                ViewportUnits = BrushMappingMode.Absolute,
                Viewbox = new Rect(0, 0, 10, 10),
                ViewboxUnits = BrushMappingMode.Absolute
            };
            Grid grid = new Grid();
            grid.Background = backcolor;
            grid.Tag = NAnnotation.eFillStyle.FDiagonal;
            Path path = new Path();
            // Runs from bottom-left to top-right, the mirror of the BDiagonal line.
            path.Data = Geometry.Parse("M 0 10 L 10 0");
            path.Stroke = forecolor;

            grid.Children.Add(path);

            brush.Visual = grid;
            return brush;
        }


        public static VisualBrush CreateHorizontal(Brush forecolor, Brush backcolor)
        {
            // Horizontal and Vertical use 5-unit tiles, so their lines are half as far apart as in
            // the 10-unit patterns.
            VisualBrush brush = new VisualBrush
            {
                TileMode = TileMode.Tile,
                Viewport = new Rect(0, 0, 5, 5),
                ViewportUnits = BrushMappingMode.Absolute,
                Viewbox = new Rect(0, 0, 5, 5),
                ViewboxUnits = BrushMappingMode.Absolute
            };
            Grid grid = new Grid();
            grid.Background = backcolor;
            grid.Tag = NAnnotation.eFillStyle.Horizontal;
            Path path = new Path();
            // The line lies on the bottom edge of each 5-unit tile, which gives one horizontal
            // line every 5 units.
            path.Data = Geometry.Parse("M 0 5 L 5 5");
            path.Stroke = forecolor;

            grid.Children.Add(path);

            brush.Visual = grid;
            return brush;
        }


        public static VisualBrush CreateVertical(Brush forecolor, Brush backcolor)
        {
            VisualBrush brush = new VisualBrush
            {
                TileMode = TileMode.Tile,
                Viewport = new Rect(0, 0, 5, 5),
                ViewportUnits = BrushMappingMode.Absolute,
                Viewbox = new Rect(0, 0, 5, 5),
                ViewboxUnits = BrushMappingMode.Absolute
            };
            Grid grid = new Grid();
            grid.Background = backcolor;
            grid.Tag = NAnnotation.eFillStyle.Vertical;
            Path path = new Path();
            path.Data = Geometry.Parse("M 5 0 L 5 5");
            path.Stroke = forecolor;

            grid.Children.Add(path);

            brush.Visual = grid;
            return brush;
        }



        /// <summary>
        /// The result comes from the stroke of the Grid's first child. It is found only when that
        /// child's type is exactly Path and its stroke is a SolidColorBrush. Otherwise, including
        /// for a null brush, the method returns false and clr stays Blue. The opacity set in
        /// GetPatternBrush belongs to the brush, so it is not part of the returned Color.
        /// </summary>
        public static bool GetPatternBrushForeColor(VisualBrush brush, out Color clr)
        {
            clr = Colors.Blue;
            if (brush != null)
            {
                if (brush.Visual!=null && brush.Visual is Grid)
                {
                    Grid g = brush.Visual as Grid;
                    if (g.Children.Count > 0 
                        && g.Children[0].GetType()==typeof(Path) 
                        && ((Path)g.Children[0]).Stroke is SolidColorBrush)
                    {
                        SolidColorBrush s = (SolidColorBrush)((Path)g.Children[0]).Stroke;
                        clr = s.Color;  
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The result comes from the Grid's Background when it is a SolidColorBrush. Otherwise the
        /// method returns false and clr stays White. Brush opacity is not part of the returned
        /// Color.
        /// </summary>
        public static bool GetPatternBrushBackColor(VisualBrush brush, out Color clr)
        {
            clr = Colors.White;
            if (brush != null)
            {
                if (brush.Visual != null && brush.Visual is Grid)
                {
                    Grid g = brush.Visual as Grid;
                    if ( g.Background!=null && g.Background is SolidColorBrush)
                    {
                        clr = ((SolidColorBrush)g.Background).Color;  
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The style is recovered only when the Grid's Tag is a boxed value of exactly this enum
        /// type. Otherwise the method returns false and style stays Solid, which no Create method
        /// here produces.
        /// </summary>
        public static bool GetPatternBrushFillStyle(VisualBrush brush, out NAnnotation.eFillStyle style)
        {
            style = NAnnotation.eFillStyle.Solid;
            if (brush != null)
            {
                if (brush.Visual != null && brush.Visual is Grid)
                {
                    Grid g = brush.Visual as Grid;
                    if (g.Tag!=null && g.Tag.GetType()== typeof(NAnnotation.eFillStyle))
                    {
                        style = (NAnnotation.eFillStyle)g.Tag;
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
