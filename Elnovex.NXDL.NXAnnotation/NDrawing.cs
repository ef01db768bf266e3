/*
 * Places annotation objects from an editing layer onto a WPF canvas and keeps their screen
 * geometry in step with their world coordinates. Each annotation owns its own WPF elements
 * (shapes, paths, rich text boxes, an image and an ellipse). AddChild inserts those elements into
 * the back canvas, SetProperty sets brushes, dash patterns and pixel stroke widths, and DrawChild
 * recomputes the geometry through CanvasArgs' world-to-screen conversion. Composite annotations
 * such as measurements, magnifiers, explain-line boxes, scale bars and groups recurse into their
 * parts at every stage. Sizes in world units pass through GetWorldSize and then
 * ConvWorldToPixelLength before they reach WPF. Update clears the back canvas and rebuilds it from
 * EditLayer, and DeleteChild removes an object's elements again.
 */
using Elnovex.NXDL.NXAnnotation.NAnnotation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Elnovex.NXDL.NXAnnotation
{
    /// <summary>
    /// Holds two canvases, the coordinate arguments and the layer being edited. All add, delete and
    /// clear operations in this class act on CanvasBack.
    /// </summary>
    class NDrawing
    {
        /// <summary>
        /// Kept for callers. None of the element adds or removes in this class use it; they all go
        /// to CanvasBack.
        /// </summary>
        internal Canvas CanvasCtrl;
        /// <summary>
        /// Receives every element that AddChild inserts. Clear empties it except for Image children
        /// named imgCtrlTemp or imgCtrlImage.
        /// </summary>
        Canvas CanvasBack;
        /// <summary>
        /// Supplies the world/screen conversions, the SR value passed to NStaticFun.GetWorldSize,
        /// ConvWorldToPixelLength, and the world-per-screen-Y ratio used for text boxes.
        /// </summary>
        internal NDrawArgs CanvasArgs;
        /// <summary>
        /// The object list that Update, DeleteChildAll and SetTextBoxWpp walk, in index order.
        /// </summary>
        internal NanLayer EditLayer;        

        //圖形所在影像區域線的寬度單位旗標       
        //true:關聯影像解析度單位(子畫素)
        //false:非關連 ex mm,um
        bool _useSizeUnit = true;        
        internal bool UseSizeUnit
        {
            get => _useSizeUnit;
            set => _useSizeUnit = value;           
        }

        //文字大小的單位為"世界/公釐"
        double _textSizeUnit = 3.0;
        internal double TextSizeUnit
        {
            get => _textSizeUnit;
            set => _textSizeUnit = value;
        }

        //線寬的單位為"世界/公釐"
        double _thickUnit = 1.0;
        /// <summary>
        /// Fallback world-units-per-millimetre value that GetWorldSize uses when a caller passes a
        /// unit of zero or less. It defaults to 1.0.
        /// </summary>
        internal double ThickUnit
        {
            get => _thickUnit;
            set => _thickUnit = value;
        }

        //點大小的單位為"世界/公釐"
        double _pointSizeUnit = 3.0;
        internal double PointSizeUnit
        {
            get => _pointSizeUnit;
            set => _pointSizeUnit = value;
        }

        /// <summary>
        /// Only stores references. Nothing reaches the canvas until AddChild or Update is called.
        /// </summary>
        internal NDrawing(Canvas canvasBack,Canvas canvasCtrl,NDrawArgs args, NanLayer layer)
        {
            CanvasBack = canvasBack;
            CanvasCtrl = canvasCtrl;
            CanvasArgs = args;
            EditLayer = layer;
        }

        /// <summary>
        /// 取得實際在螢幕上視窗中的大小
        /// </summary>
        /// <param name="size">希望畫出來是在世界中的大小</param>
        /// <param name="unit">1mm在世界中是多少單位數</param>
        public double GetWorldSize(double size, double unit)
        {
            // A non-positive unit is replaced by ThickUnit. With the default ThickUnit, a unit of
            // 0 or -2 becomes 1.0 before the conversion.
            if (unit <= 0)
            {
                unit = ThickUnit;
            }
            // The conversion itself is delegated, together with the canvas's SR value. Callers
            // then usually pass the result through ConvWorldToPixelLength to get pixels.
            return NStaticFun.GetWorldSize(size, unit, CanvasArgs.SR);
        }

        /// <summary>
        /// Adds the child.
        /// </summary>
        /// <param name="objList">The object list.</param>
        public void AddChild(NList<NanObj> objList)
        {
            NanObj nanObj = null;
            // Null and hidden entries are skipped here. The single-object overload repeats the
            // hidden check, so calling it directly is equally safe.
            for (int i = 0; i < objList.Count; i++)
            {
                nanObj = objList[i];
                if (nanObj == null || nanObj.Hide == true)
                {
                    continue;
                }
                AddChild(nanObj);
            }
        }        

        /// <summary>
        /// Adds the child.
        /// </summary>
        /// <param name="obj">The object.</param>
        public int AddChild(NanObj obj)
        {
            // Returns -1 for a null or hidden object. Otherwise it returns the index from the last
            // direct Children.Add. That stays -1 for composite types, whose parts are added
            // recursively and whose results are discarded, and for types whose required elements
            // are null.
            if (obj == null || obj.Hide == true)
            {
                return -1;
            }
            // Brushes, dash pattern and pixel thickness are applied before the elements go onto
            // the canvas. DrawChild calls SetProperty again, so both run on each add.
            SetProperty(obj);
            int nRetNull = -1;
            // Single-shape types: one ShapeObj is added and then drawn. DrawChild routes Diamond
            // and Trapezoid through the polygon drawer.
            if (obj.Type == eAnnType.Point ||
                obj.Type == eAnnType.Polyline ||
                obj.Type == eAnnType.Polygon ||
                obj.Type == eAnnType.Diamond ||
                obj.Type == eAnnType.Trapezoid ||
                obj.Type == eAnnType.Rectangle ||
                obj.Type == eAnnType.Ellipse ||
                obj.Type == eAnnType.Bspline ||
                obj.Type == eAnnType.Arc ||
                obj.Type == eAnnType.Path)
            {
                Shape nShape = obj.ShapeObj;
                if (nShape != null)
                {
                    nRetNull = CanvasBack.Children.Add(nShape);
                    // The geometry is computed only after the element is on the canvas. When
                    // ShapeObj is null, nothing is added and nothing is drawn.
                    DrawChild(obj);
                }
            }
            else if (obj.Type == eAnnType.Line)
            {
                Shape nShapeLine = obj.ShapeObj;
                // A line has three elements: the main Line shape plus separate paths for the start
                // head and the end head. If any one of them is null, none is added and the line is
                // not drawn.
                Path path1 = ((NanLine)obj).GetPath1();
                Path path2 = ((NanLine)obj).GetPath2();
                if (nShapeLine != null && path1 != null && path2 != null)
                {
                    nRetNull = CanvasBack.Children.Add(nShapeLine);
                    nRetNull = CanvasBack.Children.Add(path1);
                    nRetNull = CanvasBack.Children.Add(path2);
                    DrawChild(obj);
                }
            }
            else if (obj.Type == eAnnType.ExplainLineTextBox)
            {
                // Composite objects add nothing themselves. Each part goes through AddChild, which
                // applies its own hidden check and draws it.
                AddChild(((NanExplainLineTextBox)obj).NText);
                AddChild(((NanExplainLineTextBox)obj).NPolyline);
            }
            else if (obj.Type == eAnnType.Bitmap)
            {
                // The image is added before the ellipse. The ellipse is the index-map marker and
                // therefore sits above the image on the canvas.
                Image img = ((NanBitmap)obj).ImageCtrl;
                Ellipse ellipse = ((NanBitmap)obj).EllipseCtrl;
                if (img != null && ellipse != null)
                {
                    nRetNull = CanvasBack.Children.Add(img);
                    nRetNull = CanvasBack.Children.Add(ellipse);
                    DrawChild(obj);
                }
            }
            else if (obj.Type == eAnnType.ScaleBar)
            {
                // The bar shape and the three label text boxes are checked separately. DrawChild
                // runs even when some of them were not added, and DrawScaleBar then still writes
                // their geometry and visibility.
                Shape nShapeScaleBar = obj.ShapeObj;
                if (nShapeScaleBar != null)
                {
                    nRetNull = CanvasBack.Children.Add(nShapeScaleBar);
                }
                RichTextBox rtbTextBox0 = ((NanScaleBar)obj).NText1.RtbTextBox;
                RichTextBox rtbTextBox1 = ((NanScaleBar)obj).NText2.RtbTextBox;
                RichTextBox rtbTextBox2 = ((NanScaleBar)obj).NText3.RtbTextBox;
                if (rtbTextBox0 != null && rtbTextBox1 != null && rtbTextBox2 != null)
                {
                    nRetNull = CanvasBack.Children.Add(rtbTextBox0);
                    nRetNull = CanvasBack.Children.Add(rtbTextBox1);
                    nRetNull = CanvasBack.Children.Add(rtbTextBox2);
                }
                DrawChild(obj);
            }
            else if (obj.Type == eAnnType.Compass)
            {                
                var vecObj = (NanCompass)obj;
                // A compass needs its parts, and all three paths are added before drawing.
                // DrawChild still runs when Parts is null, and then draws nothing.
                if (vecObj.Parts != null)
                {
                    nRetNull = CanvasBack.Children.Add(vecObj.PolylineShapeObj);
                    nRetNull = CanvasBack.Children.Add(vecObj.ShapeObj);
                    nRetNull = CanvasBack.Children.Add(vecObj.SecondColorShapeObj);
                }
                DrawChild(obj);
            }
            else if (obj.Type == eAnnType.Magnifier)
            {
                // Later children render above earlier ones in a Canvas with equal z-index. The
                // magnifier's bitmap therefore lies above its rectangle and connecting lines.
                AddChild(((NanMagnifier)obj).NRectangle);
                AddChild(((NanMagnifier)obj).NLine1);
                AddChild(((NanMagnifier)obj).NLine2);
                AddChild(((NanMagnifier)obj).NBitmap);
            }
            else if (obj.Type == eAnnType.MeasurePoint)
            {
                AddChild(((NanMeasurePoint)obj).NPoint);
                AddChild(((NanMeasurePoint)obj).NText);
            }
            else if (obj.Type == eAnnType.MeasureDist)
            {
                AddChild(((NanMeasureDist)obj).NPolyline);
                AddChild(((NanMeasureDist)obj).NText);
            }
            else if (obj.Type == eAnnType.MeasureAngle)
            {
                AddChild(((NanMeasureAngle)obj).NStartLine);
                AddChild(((NanMeasureAngle)obj).NEndLine);
                AddChild(((NanMeasureAngle)obj).NPolyline);
                AddChild(((NanMeasureAngle)obj).NText);
            }
            else if (obj.Type == eAnnType.MeasureHeight)
            {
                AddChild(((NanMeasureHeight)obj).NLineHeight);
                AddChild(((NanMeasureHeight)obj).NLineShadow);
                AddChild(((NanMeasureHeight)obj).NText);
            }
            else if (obj.Type == eAnnType.MeasureArea)
            {
                AddChild(((NanMeasureArea)obj).NPolygon);
                AddChild(((NanMeasureArea)obj).NText);
                AddChild(((NanMeasureArea)obj).NTextDist);
            }
            else if (obj.Type == eAnnType.MeasureRadius)
            {
                AddChild(((NanMeasureRadius)obj).NEllipse);
                AddChild(((NanMeasureRadius)obj).NLine);
                AddChild(((NanMeasureRadius)obj).NTextArea);
                AddChild(((NanMeasureRadius)obj).NTextRadius);
            }
            else if (obj.Type == eAnnType.FigureText)
            {
                // The figure shape is added before the rich text box, so the text is drawn over
                // the shape. The text box is added without a null check, unlike the other
                // branches.
                AddChild(((NanFigureText)obj).FigureObj);
                nRetNull = CanvasBack.Children.Add(((NanFigureText)obj).RtbTextBox);
                DrawChild(obj);
            }
            else if(obj.Type == eAnnType.Group)
            {
                // Null members are skipped here. Hidden members are filtered by the recursive
                // call. Nested groups recurse again.
                for (int i = 0; i < ((NanGroup)obj).GetNumOfObjs(); i++)
                {
                    NanObj obj2 = ((NanGroup)obj).GetObjAt(i);
                    if (obj2 != null)
                    {
                        AddChild(obj2);
                    }
                }
            }
            return nRetNull;
        }

        /// <summary>
        /// Deletes the child all.
        /// </summary>
        public void DeleteChildAll()
        {
            // Removes the elements of each non-null layer object. Elements on CanvasBack that
            // belong to no layer object stay; Clear is the call that removes those.
            NanObj nanObj = null;
            for (int i = 0; i < EditLayer.Count; i++)
            {
                nanObj = EditLayer[i];
                if (nanObj != null)
                {
                    DeleteChild(nanObj);
                }
            }
        }
        /// <summary>
        /// Deletes the child.
        /// </summary>
        /// <param name="obj">The object.</param>
        public void DeleteChild(NanObj obj)
        {
            // Mirrors AddChild branch by branch. Every special type returns early, so the generic
            // ShapeObj removal at the end applies only to single-shape types. Each IndexOf check
            // makes removing an element that is not on the canvas a no-op.
            if (obj == null)
            {
                return;
            }
            if (obj.Type == eAnnType.ExplainLineTextBox)
            {
                DeleteChild(((NanExplainLineTextBox)obj).NText);
                DeleteChild(((NanExplainLineTextBox)obj).NPolyline);
                return;
            }

            if (obj.Type == eAnnType.Bitmap)
            {
                Image img = ((NanBitmap)obj).ImageCtrl;
                Ellipse ellipse = ((NanBitmap)obj).EllipseCtrl;
                // Both the image and the index-map ellipse are removed, because AddChild inserted
                // both.
                if (CanvasBack.Children.IndexOf(img) >= 0)
                {
                    CanvasBack.Children.Remove(img);
                }
                if (CanvasBack.Children.IndexOf(ellipse) >= 0)
                {
                    CanvasBack.Children.Remove(ellipse);
                }
                return;
            }

            if (obj.Type == eAnnType.MeasurePoint)
            {
                // The parts are removed through DeleteChild, so each part's own type branch
                // decides which of its elements leave the canvas.
                if (((NanMeasurePoint)obj).NPoint != null)
                {
                    DeleteChild(((NanMeasurePoint)obj).NPoint);
                }
                if (((NanMeasurePoint)obj).NText != null)
                {
                    DeleteChild(((NanMeasurePoint)obj).NText);
                }
                return;
            }

            if (obj.Type == eAnnType.MeasureDist)
            {
                if (((NanMeasureDist)obj).NPolyline != null)
                {
                    DeleteChild(((NanMeasureDist)obj).NPolyline);
                }
                if (((NanMeasureDist)obj).NText != null)
                {
                    DeleteChild(((NanMeasureDist)obj).NText);
                }
                return;
            }

            if (obj.Type == eAnnType.MeasureAngle)
            {
                if (((NanMeasureAngle)obj).NStartLine != null)
                {
                    DeleteChild(((NanMeasureAngle)obj).NStartLine);
                }
                if (((NanMeasureAngle)obj).NEndLine != null)
                {
                    DeleteChild(((NanMeasureAngle)obj).NEndLine);
                }
                if (((NanMeasureAngle)obj).NPolyline != null)
                {
                    DeleteChild(((NanMeasureAngle)obj).NPolyline);
                }
                if (((NanMeasureAngle)obj).NText != null)
                {
                    DeleteChild(((NanMeasureAngle)obj).NText);
                }
                return;
            }

            if (obj.Type == eAnnType.MeasureHeight)
            {
                if (((NanMeasureHeight)obj).NLineHeight != null)
                {
                    DeleteChild(((NanMeasureHeight)obj).NLineHeight);
                }
                if (((NanMeasureHeight)obj).NLineShadow != null)
                {
                    DeleteChild(((NanMeasureHeight)obj).NLineShadow);
                }
                if (((NanMeasureHeight)obj).NText != null)
                {
                    DeleteChild(((NanMeasureHeight)obj).NText);
                }
                return;
            }

            if (obj.Type == eAnnType.MeasureArea)
            {
                if (((NanMeasureArea)obj).NPolygon != null)
                {
                    DeleteChild(((NanMeasureArea)obj).NPolygon);
                }
                if (((NanMeasureArea)obj).NText != null)
                {
                    DeleteChild(((NanMeasureArea)obj).NText);
                }
                if (((NanMeasureArea)obj).NTextDist != null)
                {
                    DeleteChild(((NanMeasureArea)obj).NTextDist);
                }
                return;
            }

            if (obj.Type == eAnnType.MeasureRadius)
            {
                // These parts are passed without checks. A null part is harmless because
                // DeleteChild returns at once on null.
                DeleteChild(((NanMeasureRadius)obj).NEllipse);
                DeleteChild(((NanMeasureRadius)obj).NLine);
                DeleteChild(((NanMeasureRadius)obj).NTextArea);
                DeleteChild(((NanMeasureRadius)obj).NTextRadius);
                return;
            }
            if (obj.Type == eAnnType.ScaleBar)
            {
                // The bar outline is removed directly. Each label text goes through DeleteChild so
                // that its own elements, not just one shape, are taken off.
                Shape sh1 = obj.ShapeObj;
                if (CanvasBack.Children.IndexOf(sh1) >= 0)
                {
                    CanvasBack.Children.Remove(sh1);
                }
                if (((NanScaleBar)obj).NText1 != null)
                {
                    DeleteChild(((NanScaleBar)obj).NText1);
                }
                if (((NanScaleBar)obj).NText2 != null)
                {
                    DeleteChild(((NanScaleBar)obj).NText2);
                }
                if (((NanScaleBar)obj).NText3 != null)
                {
                    DeleteChild(((NanScaleBar)obj).NText3);
                }
                return;
            }
            if (obj.Type == eAnnType.Group)
            {
                // Members are passed even when null, since DeleteChild ignores null. Nested groups
                // recurse.
                for (int i = 0; i < ((NanGroup)obj).GetNumOfObjs(); i++)
                {
                    NanObj obj2 = ((NanGroup)obj).GetObjAt(i);
                    DeleteChild(obj2);
                }
                return;
            }


            if (obj.Type == eAnnType.Line)
            {
                // All three elements that AddChild inserted for a line are removed: the main shape
                // and both head paths.
                Shape sh1 = obj.ShapeObj;
                Path path1 = ((NanLine)obj).GetPath1();
                Path path2 = ((NanLine)obj).GetPath2();
                if (CanvasBack.Children.IndexOf(sh1) >= 0)
                {
                    CanvasBack.Children.Remove(sh1);
                }
                if (CanvasBack.Children.IndexOf(path1) >= 0)
                {
                    CanvasBack.Children.Remove(path1);
                }
                if (CanvasBack.Children.IndexOf(path2) >= 0)
                {
                    CanvasBack.Children.Remove(path2);
                }
                return;
            }
            if (obj.Type == eAnnType.Compass)
            {
                // Removes the main, outline and second-colour paths that AddChild added for a
                // compass.
                if (CanvasBack.Children.IndexOf(obj.ShapeObj) >= 0)
                {
                    CanvasBack.Children.Remove(obj.ShapeObj);
                }
                if (CanvasBack.Children.IndexOf(((NanCompass)obj).PolylineShapeObj) >= 0)
                {
                    CanvasBack.Children.Remove(((NanCompass)obj).PolylineShapeObj);
                }
                if (CanvasBack.Children.IndexOf(((NanCompass)obj).SecondColorShapeObj) >= 0)
                {
                    CanvasBack.Children.Remove(((NanCompass)obj).SecondColorShapeObj);
                }
                return;
            }
            if (obj.Type == eAnnType.Magnifier)
            {
                DeleteChild(((NanMagnifier)obj).NLine1);
                DeleteChild(((NanMagnifier)obj).NLine2);
                DeleteChild(((NanMagnifier)obj).NRectangle);
                DeleteChild(((NanMagnifier)obj).NBitmap);
                return;
            }
            
            if (obj.Type == eAnnType.FigureText)
            {
                // The figure shape goes through DeleteChild first, and then the text box is
                // removed from the canvas directly.
                DeleteChild(((NanFigureText)obj).FigureObj);
                RichTextBox rtbTextBox0 = ((NanFigureText)obj).RtbTextBox;
                if (CanvasBack.Children.IndexOf(rtbTextBox0) >= 0)
                {
                    CanvasBack.Children.Remove(rtbTextBox0);
                }
                return;
            }

            // Fallback for single-shape types such as Point, Polyline, Polygon, Rectangle,
            // Ellipse, Bspline, Arc and Path.
            Shape sh = obj.ShapeObj;
            if (CanvasBack.Children.IndexOf(sh) >= 0)
            {
                CanvasBack.Children.Remove(sh);
            }
        }     

        public void AddChildPoint(NanObj obj,XVertex3d worPt)
        {
            // Converts the world vertex to a screen point and appends it through the screen-point
            // overload.
            System.Windows.Point pt = CanvasArgs.WorldToScreen(worPt);
            AddChildPoint(obj,pt);
        }

        public void AddChildPoint(NanObj obj, System.Windows.Point scrPt)
        {
            // Changes only the WPF point collection, and only for Polyline, MeasureDist, Polygon
            // and MeasureArea; other types are ignored. The object's Vertices are not touched, so
            // the next DrawPolyline or DrawPolygon rebuilds the points from Vertices and drops
            // points added here. obj must not be null.
            if (obj.Type == eAnnType.Polyline)
            {
                ((Polyline)((NanPolyline)obj).ShapeObj).Points.Add(scrPt);
            }
            else if (obj.Type == eAnnType.MeasureDist)
            {
                ((Polyline)((NanMeasureDist)obj).NPolyline.ShapeObj).Points.Add(scrPt);
            }
            else if (obj.Type == eAnnType.Polygon)
            {
                ((Polygon)((NanPolygon)obj).ShapeObj).Points.Add(scrPt);
            }
            else if (obj.Type == eAnnType.MeasureArea)
            {
                ((Polygon)((NanMeasureArea)obj).NPolygon.ShapeObj).Points.Add(scrPt);
            }
        }

        public void RemoveChildPointAt(NanObj obj, int nIndex)
        {
            // Removes a screen point from the same four shape kinds as AddChildPoint. nIndex must
            // lie inside the point collection, otherwise the collection throws. Vertices are left
            // unchanged.
            if (obj.Type == eAnnType.Polyline)
            {
                ((Polyline)((NanPolyline)obj).ShapeObj).Points.RemoveAt(nIndex);
            }
            else if (obj.Type == eAnnType.MeasureDist)
            {
                ((Polyline)((NanMeasureDist)obj).NPolyline.ShapeObj).Points.RemoveAt(nIndex);
            }
            else if (obj.Type == eAnnType.Polygon)
            {
                ((Polygon)((NanPolygon)obj).ShapeObj).Points.RemoveAt(nIndex);
            }
            else if (obj.Type == eAnnType.MeasureArea)
            {
                ((Polygon)((NanMeasureArea)obj).NPolygon.ShapeObj).Points.RemoveAt(nIndex);
            }
        }

        public void SetChildPoint(NanObj obj, int nIndex,XVertex3d worPt)
        {
            // World-coordinate variant. The vertex is converted to screen space before it replaces
            // the point at nIndex.
            Point scrPt = CanvasArgs.WorldToScreen(worPt);
            SetChildPoint(obj, nIndex, scrPt);
        }

        public void SetChildPoint(NanObj obj, int nIndex, Point scrPt)
        {
            // Replaces the point at nIndex in place for the four editable kinds. As with adding,
            // an index outside the collection throws, and a later redraw from Vertices overwrites
            // the change.
            if (obj.Type == eAnnType.Polyline)
            {
                ((Polyline)((NanPolyline)obj).ShapeObj).Points[nIndex] = scrPt;
            }
            else if (obj.Type == eAnnType.MeasureDist)
            {
                ((Polyline)((NanMeasureDist)obj).NPolyline.ShapeObj).Points[nIndex] = scrPt;
            }
            else if (obj.Type == eAnnType.Polygon)
            {
                ((Polygon)((NanPolygon)obj).ShapeObj).Points[nIndex] = scrPt;
            }
            else if (obj.Type == eAnnType.MeasureArea)
            {
                ((Polygon)((NanMeasureArea)obj).NPolygon.ShapeObj).Points[nIndex] = scrPt;
            }
        }


        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            // Walks backwards so that removing an element does not shift the indices still to be
            // visited.
            for (int i = CanvasBack.Children.Count - 1; i >= 0; i--)
            {
                UIElement ue = CanvasBack.Children[i];
                // An element is kept only when its ToString text equals the full Image type name
                // and its Name is imgCtrlTemp or imgCtrlImage. Every other child, including every
                // annotation element, is removed.
                if (ue == null || ue.ToString() != "System.Windows.Controls.Image" ||
                    (((System.Windows.Controls.Image)ue).Name != "imgCtrlTemp" && ((System.Windows.Controls.Image)ue).Name != "imgCtrlImage"))
                {
                    CanvasBack.Children.Remove(ue);
                }
            }
        }
        /// <summary>
        /// Updates this instance.
        /// </summary>
        public void Update()
        {
            // Rebuilds the canvas from scratch. Layer order sets the z-order: later layer objects
            // are added later and so render above earlier ones. AddChild skips hidden objects.
            Clear();
            NanObj nanObj = null;            
            for (int i = 0; i < EditLayer.Count; i++)
            {
                nanObj = EditLayer[i];
                if (nanObj != null)
                {
                    AddChild(nanObj);
                    DrawChild(nanObj);
                }
            }
        }
        // 繪製 點
        private void DrawPoint(NanPoint vecObj)
        {
            // Stops when the point has no position or is hidden, leaving the previous geometry in
            // the path.
            if (vecObj == null || (vecObj.Position==null))
            {
                return;
            }
            if (vecObj.Hide == true)
            {
                return;
            }
            // Every point style below is built around this screen centre.
            Point ptmt = CanvasArgs.WorldToScreen(vecObj.Position);
            ePointType type = vecObj.GetPointType();

            //取得size和GetPointSize(size)一樣
            //這個值一律指的是世界大小
            double size = vecObj.GetPointSize();
            // The world size is raised to at least 1 before any unit conversion, so a point never
            // collapses to nothing.
            if (size < 1)
            {
                size = 1;
            }
            //獲得真正螢幕大小
            size = GetWorldSize(size, vecObj.ThickUnit);
            double tmpHeight = 0;
            //避免unit轉換後的線寬跟直徑都無法正常顯示
            CanvasArgs.ConvWorldToPixelLength(ref size, ref tmpHeight);


            // Example: a converted size of 8 px gives halfLen 4 and quarterLen 2. The rectangle
            // style then covers (x-4, y-4) to (x+4, y+4), and the cross style's arms reach 4 px
            // each way from the centre.
            double halfLen = size / 2.0;
            double quarterLen = halfLen / 2.0;

            if (type == ePointType.Rectangle)
            {
                RectangleGeometry rect = null;
                // The geometry objects come from the point through ref parameters. The code
                // assumes the Get...Elem calls return them non-null and only updates their
                // coordinates.
                vecObj.GetRectTypeGeometryElem(ref rect);

                rect.Rect = new System.Windows.Rect(ptmt.X - halfLen,
                    ptmt.Y - halfLen,
                    size,
                    size);
                ((Path)vecObj.ShapeObj).Data = rect;
            }
            else if (type == ePointType.Cross)
            {
                LineGeometry line1 = null;
                LineGeometry line2 = null;
                GeometryGroup group = null;
                vecObj.GetCrossTypeGeometryElem(ref line1, ref line2, ref group);

                line1.StartPoint = new Point(ptmt.X - halfLen, ptmt.Y);
                line1.EndPoint = new Point(ptmt.X + halfLen, ptmt.Y);

                line2.StartPoint = new Point(ptmt.X, ptmt.Y - halfLen);
                line2.EndPoint = new Point(ptmt.X, ptmt.Y + halfLen);

                // Both lines go into the returned group, which then becomes the path's Data.
                group.Children.Add(line1);
                group.Children.Add(line2);
                ((Path)vecObj.ShapeObj).Data = group;
            }
            else if (type == ePointType.X)
            {
                LineGeometry line1 = null;
                LineGeometry line2 = null;
                GeometryGroup group = null;
                vecObj.GetXTypeGeometryElem(ref line1, ref line2, ref group);

                // The two diagonals join opposite corners of the size-by-size square around the
                // centre, forming an X.
                line1.StartPoint = new Point(ptmt.X - halfLen, ptmt.Y - halfLen);
                line1.EndPoint = new Point(ptmt.X + halfLen, ptmt.Y + halfLen);

                line2.StartPoint = new Point(ptmt.X + halfLen, ptmt.Y - halfLen);
                line2.EndPoint = new Point(ptmt.X - halfLen, ptmt.Y + halfLen);

                group.Children.Add(line1);
                group.Children.Add(line2);
                ((Path)vecObj.ShapeObj).Data = group;
            }
            else if (type == ePointType.Circle)
            {
                EllipseGeometry ellipse = null;
                vecObj.GetCircleTypeGeometryElem(ref ellipse);
                ellipse.Center = ptmt;
                ellipse.RadiusX = halfLen;
                ellipse.RadiusY = halfLen;
                ((Path)vecObj.ShapeObj).Data = ellipse;
            }
            else if (type == ePointType.CrossHair)
            {
                EllipseGeometry circleGeom = null;
                LineGeometry line1 = null;
                LineGeometry line2 = null;
                LineGeometry line3 = null;
                LineGeometry line4 = null;
                GeometryGroup allGeometry = null;
                vecObj.GetCrossHairTypeGeometryElem(ref circleGeom, ref line1, ref line2, ref line3, ref line4, ref allGeometry);

                // Crosshair: a circle of radius halfLen with four ticks of length halfLen, each
                // centred on the circle's edge. With halfLen 4 and quarterLen 2, the top tick runs
                // from y-6 to y-2.
                circleGeom.Center = ptmt;
                circleGeom.RadiusX = halfLen;
                circleGeom.RadiusY = halfLen;
                line1.StartPoint = new Point(ptmt.X, ptmt.Y - halfLen - quarterLen);
                line1.EndPoint = new Point(ptmt.X, ptmt.Y - halfLen + quarterLen);

                line2.StartPoint = new Point(ptmt.X + halfLen - quarterLen, ptmt.Y);
                line2.EndPoint = new Point(ptmt.X + halfLen + quarterLen, ptmt.Y);

                line3.StartPoint = new Point(ptmt.X, ptmt.Y + halfLen - quarterLen);
                line3.EndPoint = new Point(ptmt.X, ptmt.Y + halfLen + quarterLen);

                line4.StartPoint = new Point(ptmt.X - halfLen - quarterLen, ptmt.Y);
                line4.EndPoint = new Point(ptmt.X - halfLen + quarterLen, ptmt.Y);

                allGeometry.Children.Add(circleGeom);
                allGeometry.Children.Add(line1);
                allGeometry.Children.Add(line2);
                allGeometry.Children.Add(line3);
                allGeometry.Children.Add(line4);
                ((Path)vecObj.ShapeObj).Data = allGeometry;
            }
            else if (type == ePointType.CrossX)
            {
                EllipseGeometry circleGeom = null;
                LineGeometry line1 = null;
                LineGeometry line2 = null;
                LineGeometry line3 = null;
                LineGeometry line4 = null;
                GeometryGroup allGeometry = null;
                vecObj.GetCrossXTypeGeometryElem(ref circleGeom, ref line1, ref line2, ref line3, ref line4, ref allGeometry);

                // CrossX: the four diagonal ticks run from the corners of the bounding square
                // toward the centre, stopping quarterLen short of halfLen. With halfLen 4, a tick
                // goes from (x-4, y-4) to (x-2, y-2).
                circleGeom.Center = ptmt;
                circleGeom.RadiusX = halfLen;
                circleGeom.RadiusY = halfLen;
                line1.StartPoint = new Point(ptmt.X - halfLen, ptmt.Y - halfLen);
                line1.EndPoint = new Point(ptmt.X - (halfLen - quarterLen), ptmt.Y - (halfLen - quarterLen));

                line2.StartPoint = new Point(ptmt.X + halfLen, ptmt.Y - halfLen);
                line2.EndPoint = new Point(ptmt.X + (halfLen - quarterLen), ptmt.Y - (halfLen - quarterLen));

                line3.StartPoint = new Point(ptmt.X + halfLen, ptmt.Y + halfLen);
                line3.EndPoint = new Point(ptmt.X + (halfLen - quarterLen), ptmt.Y + (halfLen - quarterLen));

                line4.StartPoint = new Point(ptmt.X - halfLen, ptmt.Y + halfLen);
                line4.EndPoint = new Point(ptmt.X - (halfLen - quarterLen), ptmt.Y + (halfLen - quarterLen));

                allGeometry.Children.Add(circleGeom);
                allGeometry.Children.Add(line1);
                allGeometry.Children.Add(line2);
                allGeometry.Children.Add(line3);
                allGeometry.Children.Add(line4);
                ((Path)vecObj.ShapeObj).Data = allGeometry;
            }
            else if (type == ePointType.CirclePoint)
            {
                EllipseGeometry circleGeom1 = null;
                EllipseGeometry circleGeom2 = null;
                EllipseGeometry circleGeom3 = null;
                GeometryGroup allGeometry = null;
                vecObj.GetCirclePointTypeGeometryElem(ref circleGeom1, ref circleGeom2, ref circleGeom3, ref allGeometry);

                // Three concentric circles: the outer one at halfLen, a second at 90% of halfLen,
                // and a small dot at quarterLen/2. With halfLen 4 the radii are 4, 3.6 and 1.
                circleGeom1.Center = ptmt;
                circleGeom1.RadiusX = halfLen;
                circleGeom1.RadiusY = halfLen;

                circleGeom2.Center = ptmt;
                circleGeom2.RadiusX = halfLen * 0.9;
                circleGeom2.RadiusY = halfLen * 0.9;

                circleGeom3.Center = ptmt;
                circleGeom3.RadiusX = quarterLen / 2;
                circleGeom3.RadiusY = quarterLen / 2;

                allGeometry.Children.Add(circleGeom1);
                allGeometry.Children.Add(circleGeom2);
                allGeometry.Children.Add(circleGeom3);
                ((Path)vecObj.ShapeObj).Data = allGeometry;
            }
        }

        // 繪製 線
        private void DrawLine(NanLine vecObj)
        {
            // The start and end heads are separate path figures that are filled in here. The main
            // Line shape is only repositioned at the end of the method.
            if (vecObj == null)
            {
                return;
            }
            if (vecObj.Hide == true)
            {
                return;
            }
            PathFigure pathFigure1 = vecObj.GetPathFigure1();
            PathFigure pathFigure2 = vecObj.GetPathFigure2();
            if (pathFigure1 == null || pathFigure2 == null)
            {
                return;
            }
            // Each head figure is expected to hold a PolyLineSegment as its first segment. Its
            // points are rebuilt on every call.
            PolyLineSegment polySeg1 = (PolyLineSegment)pathFigure1.Segments[0];
            PolyLineSegment polySeg2 = (PolyLineSegment)pathFigure2.Segments[0];
            if (polySeg1 == null || polySeg2 == null)
            {
                return;
            }
            XVertex3d startPt = vecObj.GetStartVertex();
            XVertex3d endPt = vecObj.GetEndVertex();

            Point scrStart = CanvasArgs.WorldToScreen(startPt);
            Point scrEnd = CanvasArgs.WorldToScreen(endPt);
            // dstStart and dstEnd become the visible line's endpoints. The Triangle and Arrow2
            // heads move them inward so the line stops at the head's base instead of running to
            // the tip.
            Point dstStart = scrStart;
            Point dstEnd = scrEnd;

            // The points are cleared before the switch. A head type of None therefore leaves an
            // empty figure, and no stale head from an earlier style remains.
            pathFigure1.IsClosed = false;
            pathFigure2.IsClosed = false;
            polySeg1.Points.Clear();
            polySeg2.Points.Clear();

            // The head size scales with the line's pixel thickness. For example, 2 px thickness
            // with a ratio of 5 gives a start head 10 px long.
            double thick = GetWorldSize(vecObj.LineThick, vecObj.ThickUnit);
            double height1 = 0;
            CanvasArgs.ConvWorldToPixelLength(ref thick, ref height1);
            XVertex3d startNew = new XVertex3d();
            double startLen = thick * vecObj.StartShapeRatio;
            // startNew is a screen point at distance startLen, computed along the line between the
            // two endpoints. The arrow helpers work in world space, so it is converted back to
            // world coordinates right after.
            NanLine.GetDistancePointOnLine(new XVertex3d(scrEnd.X, scrEnd.Y, 0), new XVertex3d(scrStart.X, scrStart.Y, 0), startLen, ref startNew);
            XVertex3d worldStartNew = CanvasArgs.ScreenToWorld(new Point(startNew.x, startNew.y));
            XVertex3d[] arrowPt = new XVertex3d[4];
            Point[] arrowScr = new Point[4];
            for (int i = 0; i < 4; i++)
            {
                arrowPt[i] = new XVertex3d();
            }
            switch (vecObj.StartShapeID)
            {
                case eShapeType.Triangle:
                    {
                        // Triangle: the figure starts at the tip, then visits the arrow points in
                        // the order 2, 0, 1. The path fill closes it into a solid head, and the
                        // line start moves back to startNew.
                        NanLine.GetArrowPoints(worldStartNew, startPt, ref arrowPt);
                        for (int ii = 0; ii < 3; ii++)
                        {
                            arrowScr[ii] = CanvasArgs.WorldToScreen(arrowPt[ii]);
                        }
                        pathFigure1.StartPoint = scrStart;
                        polySeg1.Points.Add(arrowScr[2]);
                        polySeg1.Points.Add(arrowScr[0]);
                        polySeg1.Points.Add(arrowScr[1]);
                        //起點要往後移動。
                        dstStart.X = startNew.x;
                        dstStart.Y = startNew.y;
                        break;
                    }
                case eShapeType.Arrow:
                    {
                        // Arrow: an open two-stroke chevron through arrow points 0, 1 and 2. The
                        // line is not shortened. SetProperty gives this path the line's thickness,
                        // round caps and no fill.
                        NanLine.GetArrowPoints(worldStartNew, startPt, ref arrowPt);
                        for (int ii = 0; ii < 3; ii++)
                        {
                            arrowScr[ii] = CanvasArgs.WorldToScreen(arrowPt[ii]);
                        }
                        pathFigure1.StartPoint = arrowScr[0];
                        polySeg1.Points.Add(arrowScr[1]);
                        polySeg1.Points.Add(arrowScr[2]);
                        break;
                    }
                case eShapeType.Arrow2:
                    {
                        NanLine.GetArrowPoints(worldStartNew, startPt, ref arrowPt);
                        // Arrow2: a fourth point halfway between the head's base point and the tip
                        // makes a notched four-point outline, closed back to point 0.
                        arrowPt[3].x = (worldStartNew.x + startPt.x) / 2;
                        arrowPt[3].y = (worldStartNew.y + startPt.y) / 2;
                        for (int ii = 0; ii < 4; ii++)
                        {
                            arrowScr[ii] = CanvasArgs.WorldToScreen(arrowPt[ii]);
                        }

                        pathFigure1.StartPoint = arrowScr[0];
                        polySeg1.Points.Add(arrowScr[1]);
                        polySeg1.Points.Add(arrowScr[2]);
                        polySeg1.Points.Add(arrowScr[3]);
                        polySeg1.Points.Add(arrowScr[0]);

                        XVertex3d startNew2 = new XVertex3d();
                        // The line start is placed half a line thickness from the notch point,
                        // measured along the line between the notch and the screen end point.
                        NanLine.GetDistancePointOnLine(new XVertex3d(scrEnd.X, scrEnd.Y, 0), new XVertex3d(arrowScr[3].X, arrowScr[3].Y, 0), thick / 2, ref startNew2);
                        dstStart.X = startNew2.x;
                        dstStart.Y = startNew2.y;
                        break;
                    }
                case eShapeType.Rect:
                    {
                        //
                        //  0 --------------- 3
                        //  |                 |
                        //  |                 |
                        //  1 --------------- 2
                        //
                        arrowScr[0].X = scrStart.X - startLen / 2;
                        arrowScr[0].Y = scrStart.Y - startLen / 2;
                        arrowScr[1].X = scrStart.X - startLen / 2;
                        arrowScr[1].Y = scrStart.Y + startLen / 2;
                        arrowScr[2].X = scrStart.X + startLen / 2;
                        arrowScr[2].Y = scrStart.Y + startLen / 2;
                        arrowScr[3].X = scrStart.X + startLen / 2;
                        arrowScr[3].Y = scrStart.Y - startLen / 2;
                        //取得線的角度
                        double angle = Nan.GetAngleOnScreenCoord(scrStart.X, scrStart.Y, scrEnd.X, scrEnd.Y);
                        // Each square corner is rotated about scrStart by the line's screen angle.
                        // The square then lines up with the line's direction.
                        for (int ii = 0; ii < 4; ii++)
                        {
                            //做旋轉
                            XVertex3d rotPt = Nan.RotatePoint(new XVertex3d(arrowScr[ii].X, arrowScr[ii].Y, 0), scrStart.X, scrStart.Y, angle);
                            arrowScr[ii].X = rotPt.x;
                            arrowScr[ii].Y = rotPt.y;
                        }
                        pathFigure1.StartPoint = arrowScr[0];
                        polySeg1.Points.Add(arrowScr[1]);
                        polySeg1.Points.Add(arrowScr[2]);
                        polySeg1.Points.Add(arrowScr[3]);
                        polySeg1.Points.Add(arrowScr[0]);
                        break;
                    }
                case eShapeType.Circle:
                    {
                        Point[] arrowCircle = new Point[32];
                        for (int ii = 0; ii < 32; ii++)
                        {
                            // 0.19635 is π/16, so 32 steps cover a full turn. Point 0 becomes the
                            // figure start and points 1 to 31 are appended, forming a circle of
                            // radius startLen/2 around the start.
                            double radian = 0.19635 * ii;
                            arrowCircle[ii].X = scrStart.X + startLen / 2 * Math.Cos(radian);
                            arrowCircle[ii].Y = scrStart.Y + startLen / 2 * Math.Sin(radian);
                            if (ii == 0)
                            {
                                pathFigure1.StartPoint = arrowCircle[0];
                                continue;
                            }
                            polySeg1.Points.Add(arrowCircle[ii]);
                        }
                        break;
                    }
                default:
                    break;
            }


            XVertex3d endNew = new XVertex3d();
            double endLen = thick * vecObj.EndShapeRatio;
            // The end head mirrors the start head. The helper receives the endpoints in swapped
            // order and uses EndShapeRatio instead of StartShapeRatio.
            NanLine.GetDistancePointOnLine(new XVertex3d(scrStart.X, scrStart.Y, 0), new XVertex3d(scrEnd.X, scrEnd.Y, 0), endLen, ref endNew);
            XVertex3d worldEndNew = CanvasArgs.ScreenToWorld(new Point(endNew.x, endNew.y));

            switch (vecObj.EndShapeID)
            {
                case eShapeType.Triangle:
                    {
                        NanLine.GetArrowPoints(worldEndNew, endPt, ref arrowPt);
                        for (int ii = 0; ii < 3; ii++)
                        {
                            arrowScr[ii] = CanvasArgs.WorldToScreen(arrowPt[ii]);
                        }
                        pathFigure2.StartPoint = scrEnd;
                        polySeg2.Points.Add(arrowScr[2]);
                        polySeg2.Points.Add(arrowScr[0]);
                        polySeg2.Points.Add(arrowScr[1]);
                        //終點要往前移動。
                        dstEnd.X = endNew.x;
                        dstEnd.Y = endNew.y;
                        break;
                    }
                case eShapeType.Arrow:
                    {
                        NanLine.GetArrowPoints(worldEndNew, endPt, ref arrowPt);
                        for (int ii = 0; ii < 3; ii++)
                        {
                            arrowScr[ii] = CanvasArgs.WorldToScreen(arrowPt[ii]);
                        }
                        pathFigure2.StartPoint = arrowScr[0];
                        polySeg2.Points.Add(arrowScr[1]);
                        polySeg2.Points.Add(arrowScr[2]);
                        break;
                    }
                case eShapeType.Arrow2:
                    {
                        NanLine.GetArrowPoints(worldEndNew, endPt, ref arrowPt);
                        arrowPt[3].x = (worldEndNew.x + endPt.x) / 2;
                        arrowPt[3].y = (worldEndNew.y + endPt.y) / 2;
                        for (int ii = 0; ii < 4; ii++)
                        {
                            arrowScr[ii] = CanvasArgs.WorldToScreen(arrowPt[ii]);
                        }
                        pathFigure2.StartPoint = arrowScr[0];
                        polySeg2.Points.Add(arrowScr[1]);
                        polySeg2.Points.Add(arrowScr[2]);
                        polySeg2.Points.Add(arrowScr[3]);
                        polySeg2.Points.Add(arrowScr[0]);
                        XVertex3d endNew2 = new XVertex3d();
                        NanLine.GetDistancePointOnLine(new XVertex3d(scrStart.X, scrStart.Y, 0), new XVertex3d(arrowScr[3].X, arrowScr[3].Y, 0), thick / 2, ref endNew2);
                        dstEnd.X = endNew2.x;
                        dstEnd.Y = endNew2.y;
                        break;
                    }
                case eShapeType.Rect:
                    {
                        arrowScr[0].X = scrEnd.X - endLen / 2;
                        arrowScr[0].Y = scrEnd.Y - endLen / 2;
                        arrowScr[1].X = scrEnd.X - endLen / 2;
                        arrowScr[1].Y = scrEnd.Y + endLen / 2;
                        arrowScr[2].X = scrEnd.X + endLen / 2;
                        arrowScr[2].Y = scrEnd.Y + endLen / 2;
                        arrowScr[3].X = scrEnd.X + endLen / 2;
                        arrowScr[3].Y = scrEnd.Y - endLen / 2;
                        // The angle is measured from the end toward the start, so the end square
                        // is aligned with the line as seen from its own end.
                        double angle = Nan.GetAngleOnScreenCoord(scrEnd.X, scrEnd.Y, scrStart.X, scrStart.Y);
                        for (int ii = 0; ii < 4; ii++)
                        {
                            XVertex3d rotPt = Nan.RotatePoint(new XVertex3d(arrowScr[ii].X, arrowScr[ii].Y, 0), scrEnd.X, scrEnd.Y, angle);
                            arrowScr[ii].X = rotPt.x;
                            arrowScr[ii].Y = rotPt.y;
                        }
                        pathFigure2.StartPoint = arrowScr[0];
                        polySeg2.Points.Add(arrowScr[1]);
                        polySeg2.Points.Add(arrowScr[2]);
                        polySeg2.Points.Add(arrowScr[3]);
                        polySeg2.Points.Add(arrowScr[0]);
                        break;
                    }
                case eShapeType.Circle:
                    {
                        Point[] arrowCircle = new Point[32];
                        for (int ii = 0; ii < 32; ii++)
                        {
                            double radian = 0.19635 * ii;
                            arrowCircle[ii].X = scrEnd.X + endLen / 2 * Math.Cos(radian);
                            arrowCircle[ii].Y = scrEnd.Y + endLen / 2 * Math.Sin(radian);
                            if (ii == 0)
                            {
                                pathFigure2.StartPoint = arrowCircle[0];
                                continue;
                            }
                            polySeg2.Points.Add(arrowCircle[ii]);
                        }
                        break;
                    }
                default:
                    break;
            }
            ((Line)vecObj.ShapeObj).X1 = dstStart.X;
            ((Line)vecObj.ShapeObj).Y1 = dstStart.Y;
            ((Line)vecObj.ShapeObj).X2 = dstEnd.X;
            ((Line)vecObj.ShapeObj).Y2 = dstEnd.Y;

        }

        // 繪製 折線
        private void DrawPolyline(NanPolyline vecObj)
        {
            // The screen points are rebuilt from Vertices on every call. Any points added directly
            // with AddChildPoint or SetChildPoint are replaced, and an empty Vertices list leaves
            // an empty polyline.
            if (vecObj == null)
            {
                return;
            }
            if (vecObj.Hide == true)
            {
                return;
            }

            ((Polyline)vecObj.ShapeObj).Points.Clear();
            for (int i = 0; i < vecObj.Vertices.Count; i++)
            {
                XVertex3d v = vecObj.Vertices[i];
                Point s = CanvasArgs.WorldToScreen(v);
                ((Polyline)vecObj.ShapeObj).Points.Add(s);
            }
        }

        // 繪製 任意圖形
        private void DrawPolygon(NanPolygon vecObj)
        {
            // Same rebuild as DrawPolyline, but into a Polygon. Diamond and Trapezoid objects are
            // drawn here too.
            if (vecObj == null)
            {
                return;
            }
            if (vecObj.Hide == true)
            {
                return;
            }

            ((Polygon)vecObj.ShapeObj).Points.Clear();
            for (int i = 0; i < vecObj.Vertices.Count; i++)
            {
                XVertex3d v = vecObj.Vertices[i];
                Point s = CanvasArgs.WorldToScreen(v);
                ((Polygon)vecObj.ShapeObj).Points.Add(s);
            }
        }
        private void DrawCompass(NanCompass vecObj)
        {
            // Without Parts there is nothing to draw, so the three paths keep whatever Data they
            // had.
            if (vecObj == null || vecObj.Parts == null)
            {
                return;
            }
            if (vecObj.Hide == true)
            {
                return;
            }
            // The compass parts receive the world-to-screen conversion as a delegate and return
            // ready-made geometry for each of the three paths.
            Func<XVertex3d, Point> fun = (vt) =>
            {
                return CanvasArgs.WorldToScreen(vt);
            };
            ((Path)vecObj.ShapeObj).Data = vecObj.Parts.GetParts(fun, CompassParts.ePart.MainColorPolygon);
            ((Path)vecObj.PolylineShapeObj).Data = vecObj.Parts.GetParts(fun, CompassParts.ePart.Polyline);
            ((Path)vecObj.SecondColorShapeObj).Data = vecObj.Parts.GetParts(fun, CompassParts.ePart.SecondaryColorPolygon);
        }
        //繪製矩形
        private void DrawRectangle(NanRectangle vecObj)
        {
            if (vecObj == null)
            {
                return;
            }
            if (vecObj.Hide == true)
            {
                return;
            }
            //轉到螢幕座標
            double w = vecObj.Width;
            double h = vecObj.Height;
            // The centre comes from the bounds, while the extents come from Width and Height.
            // Example: bounds 8..12 by 4..6 with Width 4 and Height 2 give world left 8, right 12,
            // top 6 and bottom 4.
            double cx = (vecObj.MaxX + vecObj.MinX) / 2.0;//世界中心
            double cy = (vecObj.MaxY + vecObj.MinY) / 2.0;

            double left = cx - w / 2.0;//左
            double right = cx + w / 2.0;//右
            double top = cy + h / 2.0;//上
            double bottom = cy - h / 2.0;//下
            // World top is paired with left and world bottom with right. The rectangle's origin is
            // then the converted (left, top) corner, and its size is the absolute distance between
            // the two converted corners.
            CanvasArgs.WorldToScreen(ref left, ref top);
            CanvasArgs.WorldToScreen(ref right, ref bottom);
            double newW = Math.Sqrt(Math.Pow(left - right, 2));
            double newH = Math.Sqrt(Math.Pow(top - bottom, 2));
            ((RectangleGeometry)((Path)vecObj.ShapeObj).Data).Rect = new System.Windows.Rect(left, top, newW, newH);

            //做旋轉
            double angle = 360.0 - vecObj.RotateAngle;
            RotateTransform rotate = vecObj.GetRotateTransform(vecObj.ShapeObj);

            rotate.Angle = angle;
            rotate.CenterX = left + newW / 2.0;
            rotate.CenterY = top + newH / 2.0;
        }

        //繪製圖形文字方塊
        private void DrawFigureText(NanFigureText vecObj)
        {
            if (vecObj == null)
            {
                return;
            }
            if (vecObj.Hide == true)
            {
                return;
            }
            // An unavailable text block hides only its text box and returns before drawing. The
            // figure shape stays where it was last drawn.
            if (!vecObj.IsAvailable())
            {
                vecObj.RtbTextBox.Visibility = Visibility.Hidden;
                return;
            }
            else
            {
                vecObj.RtbTextBox.Visibility = Visibility.Visible;
            }
            // The surrounding figure is drawn first. The text box is then fitted inside the same
            // world bounds.
            DrawChild(vecObj.FigureObj);
            double w = vecObj.Width;
            double h = vecObj.Height;
            double textW = w;
            double textH = h;
            //圖形類型選擇文字方塊的位置
            if (vecObj.FigType == eFigureTextType.Ellipse ||
                vecObj.FigType == eFigureTextType.Diamond)
            {
                // The text area is narrowed so it stays inside shapes whose edges slope inward.
                // Example: width 100 gives a text width of 70 for Ellipse and Diamond, and 60 for
                // Parallelogram and Trapezoid.
                textW = w * 0.7;
            }
            else if (vecObj.FigType == eFigureTextType.Parallelogram)
            {
                textW = w * 0.6;
            }
            else if (vecObj.FigType == eFigureTextType.Trapezoid)
            {
                textW = w * 0.6;
            }

            double cx = (vecObj.MaxX + vecObj.MinX) / 2.0;//世界中心
            double cy = (vecObj.MaxY + vecObj.MinY) / 2.0;

            double left = cx - textW / 2.0;//左
            double right = cx + textW / 2.0;//右
            double top = cy + textH / 2.0;//上
            double bottom = cy - textH / 2.0;//下            

            // From here on, cx and cy and the four edges are screen coordinates.
            CanvasArgs.WorldToScreen(ref cx, ref cy);
            CanvasArgs.WorldToScreen(ref left, ref top);
            CanvasArgs.WorldToScreen(ref right, ref bottom);
            double newW = Math.Sqrt(Math.Pow(left - right, 2));
            double newH = Math.Sqrt(Math.Pow(top - bottom, 2));

            //PageHeight有設定時，垂直對齊為中間與垂直對齊為下，才能正確運作
            double actH = vecObj.WActualH / vecObj.WPP;
            // actH converts the cached world height of the rendered text back to pixels at the
            // current zoom. Example: WActualH 12 with WPP 0.5 gives 24 px. Without auto-size, only
            // the Center and Bottom alignments move top; Top alignment keeps the bounds' top.
            if (!vecObj.IsAutoSize)
            {
                if (vecObj.VAlign == eTextVerticalAlignment.Center)
                {

                    //第一次進來時，ActualHeight會是0，所以先暫時用世界大小計算的螢幕大小來運算
                    if (vecObj.RtbTextBox.ActualHeight == 0 && actH != 0)
                    {
                        top = cy - actH / 2.0;
                    }
                    else
                    {
                        top = cy - vecObj.RtbTextBox.ActualHeight / 2.0;
                    }

                }
                else if (vecObj.VAlign == eTextVerticalAlignment.Bottom)
                {
                    //第一次進來時，ActualHeight會是0，所以先暫時用世界大小計算的螢幕大小來運算
                    if (vecObj.RtbTextBox.ActualHeight == 0 && actH != 0)
                    {
                        top = bottom - actH;
                    }
                    else
                    {
                        top = bottom - vecObj.RtbTextBox.ActualHeight;
                    }
                }
            }

            //開始對齊RichTextBox
            Canvas.SetLeft(vecObj.RtbTextBox, left);
            Canvas.SetTop(vecObj.RtbTextBox, top);
            vecObj.RtbTextBox.Width = newW;
            // An auto-size box takes the full bound height. Otherwise the height is left to the
            // content, and the cached height positions it vertically.
            if (vecObj.IsAutoSize)
            {
                vecObj.RtbTextBox.Height = newH;
            }
            else
            {
                vecObj.RtbTextBox.Height = double.NaN;//不設定高度
            }

            //做旋轉
            RotateTransform rotateFig = vecObj.FigureObj.GetRotateTransform(vecObj.FigureObj.ShapeObj);
            RotateTransform rotateText = vecObj.GetRotateTransform(vecObj.RtbTextBox);

            double angle = 360.0 - vecObj.RotateAngle;

            rotateText.Angle = angle;
            // Every rotation centre below is expressed relative to the text box's own top-left.
            // The cases are chosen so that the box rotates about the screen centre of the figure
            // bounds, matching the figure's own rotation.
            rotateText.CenterX = newW / 2.0;


            //實際的在螢幕大小轉回世界大小*世界距離轉螢幕大小，這樣會得到正確的結果
            //倘若ActualHeight等於0則要把actTextH先除再乘，他會等於設定的PageHeight的螢幕大小
            if (vecObj.IsAutoSize)
            {
                rotateText.CenterY = newH / 2.0;
            }
            else if (vecObj.VAlign == eTextVerticalAlignment.Center)
            {
                double centerY = 0;
                if (vecObj.RtbTextBox.ActualHeight == 0 && actH != 0)
                {
                    centerY = actH / 2.0;
                }
                else
                {
                    centerY = vecObj.RtbTextBox.ActualHeight / 2.0;
                }
                //指定旋轉中心
                rotateText.CenterY = centerY;
            }
            else if (vecObj.VAlign == eTextVerticalAlignment.Bottom)
            {
                // Here the box top sits actual height above the bounds' bottom edge, so the bounds
                // centre lies actual height minus newH/2 below the box top. Example: newH 40 and
                // actual height 20 give a centre offset of 0.
                double centerY = 0;
                if (vecObj.RtbTextBox.ActualHeight == 0 && actH != 0)
                {
                    centerY = (actH) / 2.0;
                }
                else
                {
                    centerY = (vecObj.RtbTextBox.ActualHeight) / 2.0;
                }
                //指定旋轉中心
                rotateText.CenterY = -newH / 2.0 + centerY * 2.0;
            }
            else
            {
                rotateText.CenterY = newH / 2.0;
            }

            //設置行距
            double height = vecObj.NLineHeight;
            // The line height runs through the same world-to-pixel path as the font sizes.
            // GetValidLineHeight then adjusts the pixel result before the document uses it.
            double output = GetWorldSize(height, vecObj.ThickUnit);
            double tmp = 0;
            CanvasArgs.ConvWorldToPixelLength(ref output, ref tmp);
            output = Nan.GetValidLineHeight(output);
            vecObj.RtbTextBox.Document.LineHeight = output;


            //設定Left Top Right Bottom，文字方塊和外層的間距
            double paddingLeft = GetWorldSize(vecObj.NPadding.Left, vecObj.ThickUnit);
            double paddingRight = GetWorldSize(vecObj.NPadding.Right, vecObj.ThickUnit);
            double paddingTop = GetWorldSize(vecObj.NPadding.Top, vecObj.ThickUnit);
            double paddingBottom = GetWorldSize(vecObj.NPadding.Bottom, vecObj.ThickUnit);
            //避免unit轉換後無法正常顯示
            CanvasArgs.ConvWorldToPixelLength(ref paddingLeft, ref paddingTop);
            CanvasArgs.ConvWorldToPixelLength(ref paddingRight, ref paddingBottom);
            // The padding is converted in pairs: left with top, right with bottom. Negative
            // results are clamped to zero, because a Thickness for Padding cannot be negative.
            if (paddingLeft < 0)
            {
                paddingLeft = 0;
            }
            if (paddingRight < 0)
            {
                paddingRight = 0;
            }
            if (paddingTop < 0)
            {
                paddingTop = 0;
            }
            if (paddingBottom < 0)
            {
                paddingBottom = 0;
            }
            vecObj.RtbTextBox.Padding = new Thickness(paddingLeft, paddingTop, paddingRight, paddingBottom);

            //避免pagePadding影響
            vecObj.RtbTextBox.Document.PagePadding = new Thickness(0, 0, 0, 0);//讓Padding看得到，因為Padding和PagePadding不同，
                                                                               //一個是螢幕Pixel，一個是公釐mm

            //指定PageWidth
            if (vecObj.IsAutoSize)
            {
                // The page width leaves room for the horizontal padding plus one extra pixel.
                // Example: width 100 with padding 5 and 5 gives 89. The result is clamped at 0 for
                // narrow boxes.
                double pageWidth = vecObj.RtbTextBox.Width - (vecObj.RtbTextBox.Padding.Left + vecObj.RtbTextBox.Padding.Right + 1.0);
                if (pageWidth < 0)
                {
                    pageWidth = 0;
                }
                vecObj.RtbTextBox.Document.PageWidth = pageWidth;
            }
            // Once layout has measured the box, its height is cached in pixels and in world units.
            // The next draw can then position the text before the box is measured again.
            if (vecObj.RtbTextBox.ActualHeight != 0)
            {
                vecObj.ActualH = vecObj.RtbTextBox.ActualHeight;
                vecObj.WActualH = vecObj.ActualH * vecObj.WPP;
            }
        }

        //繪製橢圓形
        private void DrawEllipse(NanEllipse vecObj)
        {
            if (vecObj == null)
            {
                return;
            }
            if (vecObj.Hide == true)
            {
                return;
            }
            //轉到螢幕座標
            double w = vecObj.Width;
            double h = vecObj.Height;

            double cx = (vecObj.MaxX + vecObj.MinX) / 2.0;//世界中心
            double cy = (vecObj.MaxY + vecObj.MinY) / 2.0;

            double left = cx - w / 2.0;//左
            double right = cx + w / 2.0;//右
            double top = cy + h / 2.0;//上
            double bottom = cy - h / 2.0;//下 

            // Both corners are converted so that the radii come from the screen distance between
            // them. That distance is then halved to give RadiusX and RadiusY.
            CanvasArgs.WorldToScreen(ref left, ref top);
            CanvasArgs.WorldToScreen(ref right, ref bottom);

            //中心
            CanvasArgs.WorldToScreen(ref cx, ref cy);
            double newW = Math.Sqrt(Math.Pow(left - right, 2));
            double newH = Math.Sqrt(Math.Pow(top - bottom, 2));

            // The path's origin is placed at the screen centre, and rotation uses centre (0, 0) in
            // the path's own space. RotateAngle is inverted the same way as for rectangles.
            Canvas.SetLeft((Path)vecObj.ShapeObj, cx);
            Canvas.SetTop((Path)vecObj.ShapeObj, cy);


            ((EllipseGeometry)((Path)vecObj.ShapeObj).Data).RadiusX = newW / 2;
            ((EllipseGeometry)((Path)vecObj.ShapeObj).Data).RadiusY = newH / 2;
            double invAngle = 360.0 - vecObj.RotateAngle;
            RotateTransform rotate = vecObj.GetRotateTransform(vecObj.ShapeObj);
            rotate.Angle = invAngle;
            rotate.CenterX = 0;
            rotate.CenterY = 0;
        }

        //繪製Bitmap
        private void DrawBitmap(NanBitmap vecObj)
        {
            if (vecObj == null)
            {
                return;
            }
            if (vecObj.Hide == true)
            {
                return;
            }
            //轉到螢幕座標
            double w = vecObj.Width;
            double h = vecObj.Height;
            double cx = (vecObj.MaxX + vecObj.MinX) / 2.0;//世界中心
            double cy = (vecObj.MaxY + vecObj.MinY) / 2.0;

            double left = cx - w / 2.0;//左
            double right = cx + w / 2.0;//右
            // Names are used as they stand here. "bottom" holds cy + h/2 and, once converted,
            // serves as the image's canvas top, while "top" serves as the lower edge.
            double bottom = cy + h / 2.0;//上
            double top = cy - h / 2.0;//下

            CanvasArgs.WorldToScreen(ref left, ref bottom);
            CanvasArgs.WorldToScreen(ref right, ref top);

            Canvas.SetLeft(vecObj.ImageCtrl, left);
            Canvas.SetTop(vecObj.ImageCtrl, bottom);
            vecObj.ImageCtrl.Width = Math.Abs(right - left);
            vecObj.ImageCtrl.Height = Math.Abs(top - bottom);

            double angle = 360.0 - vecObj.RotateAngle;
            RotateTransform rotate = vecObj.GetRotateTransform(vecObj.ImageCtrl);
            rotate.Angle = angle;
            // The image rotates about its own centre, using the inverted RotateAngle.
            rotate.CenterX = vecObj.ImageCtrl.Width / 2;
            rotate.CenterY = vecObj.ImageCtrl.Height / 2;

            if (vecObj.IsIndexMap())
            {
                double cx1 = vecObj.IndexMapPos.x;
                double cy1 = vecObj.IndexMapPos.y;
                // The marker is one tenth of the smaller bitmap side. Example: a world size of 200
                // by 100 gives 10. It is centred on IndexMapPos, and its width is used for both
                // dimensions, so it stays a circle.
                double w1 = w / 10.0;
                double h1 = h / 10.0;

                if (h1 < w1)
                {
                    w1 = h1;
                }
                double left1 = cx1 - w1 / 2.0;//左
                double top1 = cy1 + w1 / 2.0;//上

                CanvasArgs.WorldToScreen(ref left1, ref top1);
                CanvasArgs.ConvWorldToPixelLength(ref w1, ref h1);

                Canvas.SetLeft(vecObj.EllipseCtrl, left1);
                Canvas.SetTop(vecObj.EllipseCtrl, top1);
                vecObj.EllipseCtrl.Width = w1;
                vecObj.EllipseCtrl.Height = w1;
            }
        }

        //繪製比例尺
        private void DrawScaleBar(NanScaleBar vecObj)
        {
            if (vecObj == null)
            {
                return;
            }
            if (vecObj.Hide == true)
            {
                return;
            }
            // 對好座標
            Point[] scrPts = new Point[vecObj.Bound.Length];
            // Every bound corner is converted. The switch reads corners 0 to 3, so Bound must hold
            // at least four vertices.
            for (int i = 0; i < vecObj.Bound.Length; i++)
            {
                scrPts[i] = CanvasArgs.WorldToScreen(vecObj.Bound[i]);
            }

            eScaleBarType type = vecObj.ScaleBarType;
            switch (type)
            {
                case eScaleBarType.Type0:
                    {
                        GeometryGroup group = null;
                        vecObj.GetType0GeometryElem(ref group);
                        // Type0 expects exactly five geometries: the outline followed by four
                        // lines. Any other count leaves the bar unchanged.
                        if (group == null || group.Children.Count != 5)
                        {
                            return;
                        }
                        PathFigure figure = ((PathGeometry)((GeometryGroup)group).Children[0]).Figures[0];
                        PolyLineSegment polySeg1 = (PolyLineSegment)figure.Segments[0];
                        if (polySeg1 == null)
                        {
                            return;
                        }
                        figure.IsClosed = false;
                        // The outline runs from corner 0 through corners 3, 2 and 1 and back to 0.
                        // It is left open, but the final point closes the loop visually.
                        figure.StartPoint = scrPts[0];
                        polySeg1.Points.Clear();
                        polySeg1.Points.Add(scrPts[3]);
                        polySeg1.Points.Add(scrPts[2]);
                        polySeg1.Points.Add(scrPts[1]);
                        polySeg1.Points.Add(scrPts[0]);
                        LineGeometry line1 = (LineGeometry)((GeometryGroup)group).Children[1];
                        LineGeometry line2 = (LineGeometry)((GeometryGroup)group).Children[2];
                        LineGeometry line3 = (LineGeometry)((GeometryGroup)group).Children[3];
                        LineGeometry line4 = (LineGeometry)((GeometryGroup)group).Children[4];

                        double w = (scrPts[2].X - scrPts[0].X);
                        double h = (scrPts[2].Y - scrPts[0].Y);

                        // Example: corner 0 at (0, 0) and corner 2 at (200, 20) give vertical
                        // dividers at x 50 and x 100, a half-height line from x 0 to x 50, and
                        // another from x 100 to x 200. These form alternating filled-looking
                        // blocks.
                        line1.StartPoint = new Point(scrPts[0].X + w / 4.0, scrPts[0].Y);
                        line1.EndPoint = new Point(scrPts[0].X + w / 4.0, scrPts[2].Y);

                        line2.StartPoint = new Point(scrPts[0].X + w / 2.0, scrPts[0].Y);
                        line2.EndPoint = new Point(scrPts[0].X + w / 2.0, scrPts[2].Y);

                        line3.StartPoint = new Point(scrPts[0].X, scrPts[0].Y + h / 2.0);
                        line3.EndPoint = new Point(scrPts[0].X + w / 4.0, scrPts[0].Y + h / 2.0);

                        line4.StartPoint = new Point(scrPts[0].X + w / 2.0, scrPts[0].Y + h / 2.0);
                        line4.EndPoint = new Point(scrPts[2].X, scrPts[0].Y + h / 2.0);

                        // Type0 shows all three labels. They are positioned with the same text-box
                        // drawer used for figure text.
                        vecObj.NText1.RtbTextBox.Visibility = Visibility.Visible;
                        vecObj.NText2.RtbTextBox.Visibility = Visibility.Visible;
                        vecObj.NText3.RtbTextBox.Visibility = Visibility.Visible;

                        DrawFigureText(vecObj.NText1);
                        DrawFigureText(vecObj.NText2);
                        DrawFigureText(vecObj.NText3);

                        break;
                    }
                case eScaleBarType.Type1:
                    {
                        GeometryGroup group = null;
                        vecObj.GetType1GeometryElem(ref group);
                        // Type1 expects a single outline geometry and shows only the third label.
                        if (group == null || group.Children.Count != 1)
                        {
                            return;
                        }
                        PathFigure figure = ((PathGeometry)((GeometryGroup)group).Children[0]).Figures[0];
                        PolyLineSegment polySeg1 = (PolyLineSegment)figure.Segments[0];
                        if (polySeg1 == null)
                        {
                            return;
                        }
                        figure.IsClosed = false;
                        // The path runs from corner 0 through corners 3, 2 and 1 and stays open,
                        // so three sides are drawn.
                        figure.StartPoint = scrPts[0];
                        polySeg1.Points.Clear();
                        polySeg1.Points.Add(scrPts[3]);
                        polySeg1.Points.Add(scrPts[2]);
                        polySeg1.Points.Add(scrPts[1]);
                        vecObj.NText1.RtbTextBox.Visibility = Visibility.Collapsed;
                        vecObj.NText2.RtbTextBox.Visibility = Visibility.Collapsed;
                        vecObj.NText3.RtbTextBox.Visibility = Visibility.Visible;
                        DrawFigureText(vecObj.NText3);
                        break;
                    }
            }
        }

        void DrawBspline(NanBspline vecObj)
        {
            if (vecObj == null) return;
            if (vecObj.Hide == true) return;

            List<System.Windows.Point> srcPoles = new List<System.Windows.Point>();
            // The control poles are converted to screen space before the curve points are
            // computed, so the curve is evaluated in pixels.
            for (int i = 0; i < vecObj.GetPoleSize(); i++)
            {
                var wpt = vecObj.GetPoleAt(i);
                var scrPt = CanvasArgs.WorldToScreen(wpt);
                srcPoles.Add(scrPt);
            }

            var dstPoints = NanBspline.GetCurvePointArray(srcPoles.ToArray());
            // No curve points means the previous geometry stays in place.
            if (dstPoints == null || dstPoints.Length == 0) return;


            Path path = ((Path)vecObj.ShapeObj);
            ((PathGeometry)path.Data).Figures[0].StartPoint = dstPoints[0];
            var polySeg1 = ((PathGeometry)path.Data).Figures[0].Segments[0] as PolyBezierSegment;
            polySeg1.Points.Clear();
            for (int i = 1; i < dstPoints.Length; i++)
            {
                polySeg1.Points.Add(dstPoints[i]);
            }
        }

        void DrawArc(NanArc vecObj)
        {
            if (vecObj == null || vecObj.Hide == true) return;

            // The arc's centre is the midpoint of bound corners 0 and 2. Example: (0, 0) and (10,
            // 6) give (5, 3).
            XVertex3d center = (vecObj.Bound[0] + vecObj.Bound[2]) / 2.0;

            // The start, end and corner points are rotated back by -RotateAngle about the centre.
            // The arc can then be described unrotated, and the RotateTransform below applies the
            // rotation on screen.
            XVertex3d PointStart = Nan.RotatePoint(vecObj.PointStart, center.x, center.y, -vecObj.RotateAngle);
            XVertex3d PointEnd = Nan.RotatePoint(vecObj.PointEnd, center.x, center.y, -vecObj.RotateAngle);
            XVertex3d Left = Nan.RotatePoint(vecObj.Bound[0], center.x, center.y, -vecObj.RotateAngle);
            XVertex3d Right = Nan.RotatePoint(vecObj.Bound[2], center.x, center.y, -vecObj.RotateAngle);

            var ptStart = CanvasArgs.WorldToScreen(PointStart);
            var ptEnd = CanvasArgs.WorldToScreen(PointEnd);
            var ptLeft = CanvasArgs.WorldToScreen(Left);
            var ptRight = CanvasArgs.WorldToScreen(Right);

            var path = (vecObj.ShapeObj as Path);
            ((PathGeometry)path.Data).Figures[0].StartPoint = ptStart;
            ArcSegment arcSeg = (ArcSegment)(((PathGeometry)path.Data).Figures[0].Segments[0]);
            arcSeg.Point = ptEnd;
            // The radii are half the screen extent between the unrotated corners, taken as
            // absolute values so that a flipped y axis still gives positive sizes.
            Vector delta = (ptRight - ptLeft) / 2.0;
            arcSeg.Size = new System.Windows.Size(Math.Abs(delta.X), Math.Abs(delta.Y));

            arcSeg.IsLargeArc = vecObj.IsArcGreater180();

            // The rotation is about the screen midpoint of the two corners, with RotateAngle
            // inverted as for the other shapes.
            RotateTransform rotate = vecObj.GetRotateTransform(vecObj.ShapeObj);
            rotate.CenterX = (ptLeft.X + ptRight.X) / 2.0;
            rotate.CenterY = (ptLeft.Y + ptRight.Y) / 2.0;
            rotate.Angle = 360.0 - vecObj.RotateAngle;

        }

        void DrawPath(NanPath vecObj)
        {
            if (vecObj == null)
            {
                return;
            }
            if (vecObj.Hide == true)
            {
                return;
            }
            // A new PathGeometry is built on every call from the stored world description. Any
            // GeometryInfo type other than "PathGeometry" leaves the path's Data unchanged.
            if (vecObj.GeometryInfo!=null && vecObj.GeometryInfo.Type == "PathGeometry")
            {
                var geo = vecObj.GeometryInfo as PathGeometryInfo;
                var g = new PathGeometry();
                g.FillRule = geo.fillRule;

                for (int j = 0; j < geo.figureList.Count; j++)
                {
                    var figInfo = geo.figureList[j];
                    if (figInfo != null)
                    {
                        var fig = new PathFigure();
                        // Each figure's start and all segment points are converted to screen
                        // coordinates. The fill rule and the closed flag are copied unchanged.
                        var sPt = CanvasArgs.WorldToScreen(figInfo.StartPoint);
                        fig.StartPoint = sPt;
                        fig.IsClosed = figInfo.IsClosed;
                        for (int i = 0; i < figInfo.segmentList.Count; i++)
                        {
                            var segInfo = figInfo.segmentList[i];
                            // A LineSegment uses only its first point. Poly segments convert every
                            // point. Segment types not named here are dropped from the figure.
                            if (segInfo.Type == "LineSegment")
                            {
                                var seg = new LineSegment();
                                var pt = CanvasArgs.WorldToScreen(segInfo.Points[0]);
                                seg.Point = pt;
                                fig.Segments.Add(seg);
                            }
                            else if (segInfo.Type == "PolyLineSegment")
                            {
                                var seg = new PolyLineSegment();
                                for (int k = 0; k < segInfo.Points.Count; k++)
                                {
                                    var pt = CanvasArgs.WorldToScreen(segInfo.Points[k]);
                                    seg.Points.Add(pt);
                                }
                                fig.Segments.Add(seg);
                            }
                            else if (segInfo.Type == "PolyBezierSegment")
                            {
                                var seg = new PolyBezierSegment();
                                for (int k = 0; k < segInfo.Points.Count; k++)
                                {
                                    var pt = CanvasArgs.WorldToScreen(segInfo.Points[k]);
                                    seg.Points.Add(pt);
                                }
                                fig.Segments.Add(seg);
                            }
                        }
                        g.Figures.Add(fig);
                    }
                }
                (vecObj.ShapeObj as Path).Data = g;
            }
        }
        /// <summary>
        /// Draws the child.
        /// </summary>
        /// <param name="objList">The object list.</param>
        public void DrawChild(NList<NanObj> objList)
        {
            NanObj nanObj = null;
            // Null and hidden entries are skipped before each object is drawn individually.
            for (int i = 0; i < objList.Count; i++)
            {
                nanObj = objList[i];
                if (nanObj == null || nanObj.Hide == true)
                {
                    continue;
                }
                DrawChild(nanObj);
            }
        }

        /// <summary>
        /// Draws the child.
        /// </summary>
        /// <param name="obj">The object.</param>
        public void DrawChild(NanObj obj)
        {
            // Skips null and hidden objects, then refreshes the visual properties before the
            // geometry. A zoom change therefore also updates pixel thicknesses and font sizes.
            if (obj == null || obj.Hide == true)
            {
                return;
            }
            SetProperty(obj);
            // Dispatches on Type. A type with no branch is styled by SetProperty but gets no new
            // geometry.
            if (obj.Type == eAnnType.Point)
            {
                DrawPoint((NanPoint)obj);
            }
            else if (obj.Type == eAnnType.Line)
            {
                DrawLine((NanLine)obj);
            }
            else if (obj.Type == eAnnType.Polyline)
            {
                DrawPolyline((NanPolyline)obj);
            }
            else if (obj.Type == eAnnType.Polygon ||
                obj.Type == eAnnType.Diamond ||
                obj.Type == eAnnType.Trapezoid)
            {
                DrawPolygon((NanPolygon)obj);
            }
            else if (obj.Type == eAnnType.Compass)
            {
                DrawCompass((NanCompass)obj);
            }
            else if (obj.Type == eAnnType.Rectangle)
            {
                DrawRectangle((NanRectangle)obj);
            }
            else if (obj.Type == eAnnType.Ellipse)
            {
                DrawEllipse((NanEllipse)obj);
            }
            else if (obj.Type == eAnnType.Bitmap)
            {
                DrawBitmap((NanBitmap)obj);
            }
            else if (obj.Type == eAnnType.Magnifier)
            {
                DrawChild(((NanMagnifier)obj).NRectangle);
                DrawChild(((NanMagnifier)obj).NBitmap);
                DrawChild(((NanMagnifier)obj).NLine1);
                DrawChild(((NanMagnifier)obj).NLine2);
            }
            else if (obj.Type == eAnnType.ExplainLineTextBox)
            {
                DrawChild(((NanExplainLineTextBox)obj).NText);
                DrawChild(((NanExplainLineTextBox)obj).NPolyline);
            }
            else if (obj.Type == eAnnType.ScaleBar)
            {
                DrawScaleBar(((NanScaleBar)obj));
            }
            else if(obj.Type == eAnnType.Bspline)
            {
                DrawBspline(((NanBspline)obj));
            }
            else if (obj.Type == eAnnType.Arc)
            {
                DrawArc(((NanArc)obj));
            }
            else if (obj.Type == eAnnType.Path)
            {
                DrawPath(((NanPath)obj));
            }
            else if (obj.Type == eAnnType.MeasurePoint)
            {
                DrawChild(((NanMeasurePoint)obj).NPoint);
                DrawChild(((NanMeasurePoint)obj).NText);
            }
            else if (obj.Type == eAnnType.MeasureDist)
            {
                DrawChild(((NanMeasureDist)obj).NPolyline);
                DrawChild(((NanMeasureDist)obj).NText);
            }
            else if (obj.Type == eAnnType.MeasureAngle)
            {
                DrawChild(((NanMeasureAngle)obj).NStartLine);
                DrawChild(((NanMeasureAngle)obj).NEndLine);
                DrawChild(((NanMeasureAngle)obj).NPolyline);
                DrawChild(((NanMeasureAngle)obj).NText);
            }
            else if (obj.Type == eAnnType.MeasureHeight)
            {
                DrawChild(((NanMeasureHeight)obj).NLineHeight);
                DrawChild(((NanMeasureHeight)obj).NLineShadow);
                DrawChild(((NanMeasureHeight)obj).NText);
            }
            else if (obj.Type == eAnnType.MeasureArea)
            {
                DrawChild(((NanMeasureArea)obj).NPolygon);
                DrawChild(((NanMeasureArea)obj).NText);
                DrawChild(((NanMeasureArea)obj).NTextDist);
            }
            else if (obj.Type == eAnnType.MeasureRadius)
            {
                // Measurement parts are drawn one after another through DrawChild, so each part
                // applies its own hidden check.
                DrawChild(((NanMeasureRadius)obj).NTextRadius);
                DrawChild(((NanMeasureRadius)obj).NTextArea);
                DrawChild(((NanMeasureRadius)obj).NEllipse);
                DrawChild(((NanMeasureRadius)obj).NLine);
            }
            else if (obj.Type == eAnnType.FigureText)
            {
                DrawFigureText((NanFigureText)obj);
            }
            else if (obj.Type == eAnnType.Group)
            {
                // Members are passed without a null check. DrawChild returns on null, and nested
                // groups recurse.
                for (int i = 0; i < ((NanGroup)obj).GetNumOfObjs(); i++)
                {
                    NanObj obj2 = ((NanGroup)obj).GetObjAt(i);                    
                    DrawChild(obj2);
                }
            }
        }    
        
        /// <summary>
        /// Sets the property.
        /// </summary>
        /// <param name="obj">The object.</param>
        public void SetProperty(NanObj obj)
        {
            //Group要判斷裡面的每個物件是否是各個類型
            if (obj.Type == eAnnType.Group)
            {
                // A group has no shape of its own. Each non-null member is styled according to its
                // own type, and the method returns before the shared stroke settings below.
                NanGroup gObj = obj as NanGroup;
                for (int i = 0; i < gObj.GetNumOfObjs(); i++)
                {
                    NanObj nObj = gObj.GetObjAt(i);
                    if (nObj != null)
                    {
                        SetProperty(nObj);
                    }
                }
                return;
            }

            if (obj.Type == eAnnType.Point)
            {
                NanPoint point = obj as NanPoint;
                // A point's stroke is fixed at 1 px whatever its LineThick. Crosshair and CrossX
                // styles get a transparent fill so the circle's inside stays clear; the other
                // styles are filled with the line colour.
                point.ShapeObj.Stroke = GetSolidColorBrush(obj.LineColor);                
                point.ShapeObj.StrokeThickness = 1.0;//目前點的線寬固定為1                
                if (point.GetPointType() == ePointType.CrossHair || point.GetPointType() == ePointType.CrossX)
                {
                    point.ShapeObj.Fill = Brushes.Transparent;//點的背景為透明
                }
                else
                {
                    point.ShapeObj.Fill = GetSolidColorBrush(obj.LineColor);
                }
                return;
            }



            if (obj.Type == eAnnType.ExplainLineTextBox)
            {
                SetProperty(((NanExplainLineTextBox)obj).NText);
                SetProperty(((NanExplainLineTextBox)obj).NPolyline);
                return;
            }
            if (obj.Type == eAnnType.Bitmap)
            {
                NanBitmap b = obj as NanBitmap;
                // The image's border pen needs a plain array, so the double[] variant of the dash
                // pattern is used here.
                double[] arr = GetStrokeDashArray2(obj);
                b.ImageCtrl.BorderPen.DashStyle = new DashStyle(arr, 0);

                double thick = GetWorldSize(b.LineThick, b.ThickUnit);
                double height1 = 0;
                //避免unit轉換後的線寬無法正常顯示
                CanvasArgs.ConvWorldToPixelLength(ref thick, ref height1);
                b.ImageCtrl.BorderPen.Thickness = thick;
                // The border brush and the fill brush are set only when enabled. When disabled,
                // the existing brush is left as it was rather than cleared.
                if (b.IsDrawBorder)
                {
                    b.ImageCtrl.BorderPen.Brush = GetSolidColorBrush(b.LineColor);
                }
                if (b.IsDrawFill)
                {
                    b.ImageCtrl.FillBrush = GetFillBrush(b);
                }
                // The pen and fill belong to the image control rather than to a Shape, so the
                // control is asked to re-render.
                b.ImageCtrl.InvalidateVisual();
                b.EllipseCtrl.Stroke = GetSolidColorBrush(b.IndexMapColor);
                b.EllipseCtrl.Fill = GetSolidColorBrush(b.IndexMapColor);
                b.EllipseCtrl.StrokeThickness = 1;
                return;
            }
            else if (obj.Type == eAnnType.Magnifier)
            {

                SetProperty(((NanMagnifier)obj).NRectangle);
                SetProperty(((NanMagnifier)obj).NBitmap);
                SetProperty(((NanMagnifier)obj).NLine1);
                SetProperty(((NanMagnifier)obj).NLine2);
                return;
            }
            else if (obj.Type == eAnnType.Compass)
            {
                NanCompass compass = ((NanCompass)obj);
                // All three compass paths share one pixel thickness. The main and second-colour
                // paths are filled with ForeColor and BackColor respectively.
                double thick = GetWorldSize(obj.LineThick, obj.ThickUnit);                
                double height1 = 0;
                //避免unit轉換後的線寬無法正常顯示
                CanvasArgs.ConvWorldToPixelLength(ref thick, ref height1);

                compass.ShapeObj.Stroke = GetSolidColorBrush(compass.LineColor);
                compass.ShapeObj.Fill = GetSolidColorBrush(compass.ForeColor);
                compass.ShapeObj.StrokeThickness = thick;
                compass.ShapeObj.StrokeStartLineCap = PenLineCap.Round;
                compass.ShapeObj.StrokeEndLineCap = PenLineCap.Round;

                compass.PolylineShapeObj.Stroke = GetSolidColorBrush(compass.LineColor);
                compass.PolylineShapeObj.StrokeThickness = thick;
                compass.PolylineShapeObj.StrokeStartLineCap = PenLineCap.Round;
                compass.PolylineShapeObj.StrokeEndLineCap = PenLineCap.Round;

                compass.SecondColorShapeObj.Stroke = GetSolidColorBrush(compass.LineColor);
                compass.SecondColorShapeObj.Fill = GetSolidColorBrush(compass.BackColor);
                compass.SecondColorShapeObj.StrokeThickness = thick;
                compass.SecondColorShapeObj.StrokeLineJoin = PenLineJoin.Round;
                return;
            }
            else if (obj.Type == eAnnType.MeasurePoint)
            {
                SetProperty(((NanMeasurePoint)obj).NPoint);
                SetProperty(((NanMeasurePoint)obj).NText);
                return;
            }
            else if (obj.Type == eAnnType.MeasureDist)
            {
                SetProperty(((NanMeasureDist)obj).NPolyline);
                SetProperty(((NanMeasureDist)obj).NText);
                return;
            }
            else if (obj.Type == eAnnType.MeasureAngle)
            {
                SetProperty(((NanMeasureAngle)obj).NStartLine);
                SetProperty(((NanMeasureAngle)obj).NEndLine);
                SetProperty(((NanMeasureAngle)obj).NPolyline);
                SetProperty(((NanMeasureAngle)obj).NText);
                return;
            }
            else if (obj.Type == eAnnType.MeasureHeight)
            {
                SetProperty(((NanMeasureHeight)obj).NLineHeight);
                SetProperty(((NanMeasureHeight)obj).NLineShadow);
                SetProperty(((NanMeasureHeight)obj).NText);
                return;
            }
            else if (obj.Type == eAnnType.MeasureArea)
            {
                SetProperty(((NanMeasureArea)obj).NPolygon);
                SetProperty(((NanMeasureArea)obj).NText);
                SetProperty(((NanMeasureArea)obj).NTextDist);
                return;
            }
            else if (obj.Type == eAnnType.MeasureRadius)
            {
                SetProperty(((NanMeasureRadius)obj).NEllipse);
                SetProperty(((NanMeasureRadius)obj).NLine);
                SetProperty(((NanMeasureRadius)obj).NTextArea);
                SetProperty(((NanMeasureRadius)obj).NTextRadius);
                return;
            }
            else if (obj.Type == eAnnType.FigureText)
            {
                NanFigureText ft = obj as NanFigureText;
                //右下到左上所定義的方塊為世界中的大小，並將方塊所在的區域轉換為螢幕座標
                //這邊會取螢幕x中的一條線所橫跨的世界公尺，該情形為取螢幕上的垂直一條直線的世界長度，
                //而水平線是以這垂直線所取的世界公釐長度比例作同樣的事，最後得知這螢幕座標一小格是代表世界的實際公釐。
                double wpp = CanvasArgs.GetWorldPerScreenY();
                // WPP is the world length of one screen pixel vertically. DrawFigureText divides
                // the cached world height by it to get pixels.
                if (ft.WPP != wpp)
                {
                    ft.WPP = wpp;
                }

                double height = ft.NLineHeight;
                double output = GetWorldSize(height, ft.ThickUnit);
                double tmp = 0;
                CanvasArgs.ConvWorldToPixelLength(ref output, ref tmp);
                output = Nan.GetValidLineHeight(output);

                //Block Property                
                for (int i = 0; i < ft.RtbTextBox.Document.Blocks.Count; i++)
                {
                    // Line height and spacing are set per block. The document-level line height is
                    // set separately in DrawFigureText.
                    Block block = ft.RtbTextBox.Document.Blocks.ElementAt(i);
                    if (block == null)
                    {
                        continue;
                    }
                    //指定行距
                    if (ft.IsAutoSize)
                    {
                        // In auto-size mode, lines are packed tightly. The spacing between
                        // paragraphs is instead carried by the bottom margin of every block except
                        // the last.
                        block.LineHeight = 0.0034;//設置比Nan.GetValidLineHeight還小的行距
                    }
                    else
                    {
                        block.LineHeight = output;
                    }

                    //每個Block之間的距離
                    if (ft.IsAutoSize)
                    {
                        if (i < ft.RtbTextBox.Document.Blocks.Count - 1)
                        {
                            block.Margin = new Thickness(0, 0, 0, output);
                        }
                        else
                        {
                            block.Margin = new Thickness(0);
                        }
                    }

                    // Only a Paragraph's inlines are resized; a block of any other type is skipped.
                    for (int j = 0; block is Paragraph && j < ((Paragraph)block).Inlines.Count; j++)
                    {
                        //取得欲設定字體大小的物件
                        Inline block1 = ((Paragraph)block).Inlines.ElementAt(j);

                        if (block1 == null)
                        {
                            continue;
                        }
                        // An inline's Tag must hold its world font size as a boxed double. Inlines
                        // without a Tag keep whatever font size they already have.
                        if (block1.Tag == null)
                        {
                            continue;
                        }

                        //字體大小
                        //將世界座標的字型大小依照不同單位轉換為目前應該要得到的單位
                        double fontsize = GetWorldSize((double)block1.Tag, ft.TextSizeUnit);
                        // Auto-size replaces each inline's own size with the text box's _fontCount
                        // value, so all runs get one common size.
                        if (ft.IsAutoSize)//自動調整大小
                        {
                            fontsize = GetWorldSize(ft.RtbTextBox._fontCount, ft.TextSizeUnit);
                        }
                        double tmp1 = 0;
                        // The world size becomes pixels, and GetValidFontSize then adjusts the
                        // value before WPF receives it.
                        CanvasArgs.ConvWorldToPixelLength(ref fontsize, ref tmp1);
                        fontsize = Nan.GetValidFontSize(fontsize);//得到絕對座螢幕大小
                        block1.FontSize = fontsize;
                        if (ft.IsAutoSize)
                        {
                            //必須在這邊設置，不然文字方塊大時，在自動調整大小時會有寫死舊的大小
                            ft.RtbTextBox._fontsize_pixel = fontsize;
                        }
                    }
                }
                // The surrounding figure is styled as its own object. The method then returns, so
                // the shared stroke settings below never touch the text object's own ShapeObj.
                SetProperty(((NanFigureText)obj).FigureObj);
                return;
            }
            else if (obj.Type == eAnnType.Line)
            {
                NanLine obj2 = obj as NanLine;
                Path path1 = obj2.GetPath1();
                Path path2 = obj2.GetPath2();
                if (path1 == null || path2 == null)
                {
                    return;
                }

                // The head paths start with flat caps and mitred joins. These suit the filled
                // heads (Triangle, Arrow2, Rect, Circle).
                path1.StrokeStartLineCap = PenLineCap.Flat;
                path1.StrokeEndLineCap = PenLineCap.Flat;
                path1.StrokeLineJoin = PenLineJoin.Miter;
                path2.StrokeStartLineCap = PenLineCap.Flat;
                path2.StrokeEndLineCap = PenLineCap.Flat;
                path2.StrokeLineJoin = PenLineJoin.Miter;
                //這部分則為判斷是否所標註箭頭邊緣，實線Darw or Not.
                if (!obj.IsDrawBorder)
                {
                    // With the border off, the heads get a transparent stroke and no fill, so they
                    // disappear along with the outline.
                    path1.Stroke = Brushes.Transparent ;
                    path1.Fill = null;
                    path2.Stroke = Brushes.Transparent ;
                    path2.Fill = null;
                }
                else
                {
                    path1.Stroke = GetSolidColorBrush(obj.LineColor);
                    path1.Fill = GetSolidColorBrush(obj.LineColor);//箭頭Path顏色
                    path2.Stroke = GetSolidColorBrush(obj.LineColor);
                    path2.Fill = GetSolidColorBrush(obj.LineColor);//箭頭Path顏色
                }


                // Filled heads keep a 1 px outline. An Arrow head is an open chevron, so it takes
                // the line's own pixel thickness, round caps and no fill. The Line branch then
                // falls through to the shared settings below for the main Line shape.
                double thick1 = 1, thick2 = 1;
                if (obj2.StartShapeID == eShapeType.Arrow)
                {
                    thick1 = GetWorldSize(obj.LineThick, obj.ThickUnit);
                    double height1 = 0;
                    CanvasArgs.ConvWorldToPixelLength(ref thick1, ref height1);
                    path1.StrokeStartLineCap = PenLineCap.Round;
                    path1.StrokeEndLineCap = PenLineCap.Round;
                    path1.Fill = null;
                }
                if (obj2.EndShapeID == eShapeType.Arrow)
                {
                    thick2 = GetWorldSize(obj.LineThick, obj.ThickUnit);
                    double height2 = 0;
                    CanvasArgs.ConvWorldToPixelLength(ref thick2, ref height2);
                    path2.StrokeStartLineCap = PenLineCap.Round;
                    path2.StrokeEndLineCap = PenLineCap.Round;
                    path2.Fill = null;
                }
                path1.StrokeThickness = thick1;
                path2.StrokeThickness = thick2;
            }
            else if (obj.Type == eAnnType.ScaleBar)
            {
                // The scale bar falls through as well, so its own outline shape gets the shared
                // stroke and fill settings below.
                SetProperty(((NanScaleBar)obj).NText1);
                SetProperty(((NanScaleBar)obj).NText2);
                SetProperty(((NanScaleBar)obj).NText3);
            }

            //這部分則為判斷是否所標註邊緣，實線Darw or Not.
            if (!obj.IsDrawBorder)
            {
                // Reached by every type whose branch did not return, which includes Line and
                // ScaleBar. Setting a transparent brush rather than null keeps the stroke in place
                // at zero visibility.
                obj.ShapeObj.Stroke = Brushes.Transparent ;
            }
            else
            {
                obj.ShapeObj.Stroke = GetSolidColorBrush(obj.LineColor);
            }

            //轉換為螢幕座標用
            double thickPixel = GetWorldSize(obj.LineThick, obj.ThickUnit);
            double heightPixel = 0;


            //避免unit轉換後的線寬無法正常顯示
            CanvasArgs.ConvWorldToPixelLength(ref thickPixel, ref heightPixel);
            // The thickness follows the same world-to-pixel path as everywhere else. A LineThick
            // in world units therefore gives a different pixel width at each zoom level.
            obj.ShapeObj.StrokeThickness = thickPixel;
            obj.ShapeObj.StrokeDashArray = GetStrokeDashArray(obj);
            obj.ShapeObj.StrokeLineJoin = obj.LineJoin;//路徑圓角樣式
            obj.ShapeObj.StrokeStartLineCap = obj.StartLineCap;//開始端點的樣式
            obj.ShapeObj.StrokeEndLineCap = obj.EndLineCap;//結束端點的樣式
            // An Arrow2 head has its notch on the line, so the main line gets a round cap on that
            // end instead of the object's own cap.
            if (obj.Type == eAnnType.Line)
            {
                if (((NanLine)obj).StartShapeID == eShapeType.Arrow2)
                {
                    obj.ShapeObj.StrokeStartLineCap = PenLineCap.Round;
                }
                if (((NanLine)obj).EndShapeID == eShapeType.Arrow2)
                {
                    obj.ShapeObj.StrokeEndLineCap = PenLineCap.Round;
                }
            }


            //這部分則為判斷是否有填滿背景。
            if (obj.Type == eAnnType.Line ||
                obj.Type == eAnnType.Polyline ||
                obj.Type == eAnnType.Bspline ||
                obj.Type == eAnnType.Arc)
            {
                // Open shapes never take a fill, whatever IsDrawFill says.
                obj.ShapeObj.Fill = null;
                return;
            }
            if (obj.IsDrawFill)
            {
                // GetFillBrush returns null for fill styles it does not handle, which leaves the
                // shape unfilled.
                obj.ShapeObj.Fill = GetFillBrush(obj);
            }
            else
            {
                obj.ShapeObj.Fill = null;
            }
        }

        /// <summary>
        /// Sets the text box actual height.
        /// </summary>
        public void SetTextBoxWpp()
        {
            // Pushes the current world-per-pixel ratio into every text part of the layer, so
            // cached text heights are turned back into pixels correctly after a zoom. Null entries
            // are ignored by the per-object overload.
            NanObj obj = null;
            for (int i = 0; i < EditLayer.Count; i++)
            {
                obj = EditLayer[i];
                SetTextBoxWpp(obj);
            }
        }        

        public void SetTextBoxWpp(NanObj obj)
        {
            if (obj == null)
            {
                return;
            }
            // Only text-bearing types and groups are touched; other types return without change.
            // Each text part of a composite receives the same ratio.
            double wpp = CanvasArgs.GetWorldPerScreenY();
            if (obj.Type == eAnnType.FigureText)
            {
                ((NanFigureText)obj).WPP = wpp;
            }
            else if (obj.Type == eAnnType.MeasurePoint)
            {
                ((NanMeasurePoint)obj).NText.WPP = wpp;
            }
            else if (obj.Type == eAnnType.MeasureDist)
            {
                ((NanMeasureDist)obj).NText.WPP = wpp;
            }
            else if (obj.Type == eAnnType.MeasureAngle)
            {
                ((NanMeasureAngle)obj).NText.WPP = wpp;
            }
            else if (obj.Type == eAnnType.ExplainLineTextBox)
            {
                ((NanExplainLineTextBox)obj).NText.WPP = wpp;
            }
            else if (obj.Type == eAnnType.MeasureArea)
            {
                ((NanMeasureArea)obj).NText.WPP = wpp;
                ((NanMeasureArea)obj).NTextDist.WPP = wpp;
            }
            else if (obj.Type == eAnnType.MeasureRadius)
            {
                ((NanMeasureRadius)obj).NTextArea.WPP = wpp;
                ((NanMeasureRadius)obj).NTextRadius.WPP = wpp;
            }
            else if (obj.Type == eAnnType.MeasureHeight)
            {
                ((NanMeasureHeight)obj).NText.WPP = wpp;
            }
            else if (obj.Type == eAnnType.ScaleBar)
            {
                ((NanScaleBar)obj).NText1.WPP = wpp;
                ((NanScaleBar)obj).NText2.WPP = wpp;
                ((NanScaleBar)obj).NText3.WPP = wpp;
            }
            else if (obj.Type == eAnnType.Group)
            {
                for (int i = 0; i < ((NanGroup)obj).GetNumOfObjs(); i++)
                {
                    NanObj obj2 = ((NanGroup)obj).GetObjAt(i);
                    if (obj2 != null)
                    {
                        SetTextBoxWpp(obj2);
                    }
                }
            }
        }
        /// <summary>
        /// 取得線型
        /// </summary>
        /// <param name="obj">物件.</param>
        public DoubleCollection GetStrokeDashArray(NanObj obj)
        {
            if (obj == null)
            {
                return null;
            }
            DoubleCollection dashes = null;
            // The User style returns the object's own dash collection. Every other style takes a
            // predefined pattern for that style.
            if (obj.LineStyle == eLineStyle.User)
            {
                dashes = obj.UserDashStyle;
            }
            else
            {
                dashes = NStaticFun.GetDashesOfLineStyle(obj.LineStyle);
            }
            return dashes;
        }
        public double[] GetStrokeDashArray2(NanObj obj)
        {
            if (obj == null)
            {
                return null;
            }
            double[] dashes = null;
            // The user pattern is copied value by value into a new array, as needed by the
            // DashStyle built for bitmap borders.
            if (obj.LineStyle == eLineStyle.User)
            {
                dashes = new double[obj.UserDashStyle.Count];
                for (int i = 0; i < obj.UserDashStyle.Count; i++)
                {
                    dashes[i] = obj.UserDashStyle[i];
                }
            }
            else
            {
                dashes = NStaticFun.GetDashesOfLineStyle2(obj.LineStyle);
            }
            return dashes;
        }

        /// <summary>
        /// 取得FillBrush。
        /// </summary>
        /// <param name="obj">物件.</param>
        public Brush GetFillBrush(NanObj obj)
        {
            if (obj == null)
            {
                return null;
            }
            // Both colours are made opaque, and their alpha is moved into the brush's Opacity
            // instead. Example: a BackColor with alpha 128 gives a solid brush with Opacity of
            // about 0.502.
            System.Windows.Media.Color fClr = obj.ForeColor;
            fClr.A = 255;
            double fA = obj.ForeColor.ScA;

            System.Windows.Media.Color bClr = obj.BackColor;
            bClr.A = 255;
            double bA = obj.BackColor.ScA;

            eFillStyle style = obj.FillStyle;
            System.Windows.Media.Brush fillBrush = null;
            // Solid fills use only BackColor. The hatch styles pass both colours and both alphas
            // to the pattern dictionary. Any other style leaves the brush null.
            switch (style)
            {
                case eFillStyle.Solid:
                    fillBrush = new SolidColorBrush(bClr);
                    fillBrush.Opacity = bA;
                    break;
                case eFillStyle.Forward_Diagonal:
                case eFillStyle.Backward_Diagonal:
                case eFillStyle.Cross_Diagonal:
                case eFillStyle.Diagonal_Cross:
                case eFillStyle.Horizontal:
                case eFillStyle.Vertical:
                    fillBrush = NFillStyleDic.GetPatternBrush(style, obj.ForeColor, obj.BackColor, fA, bA);
                    break;
            }
            return fillBrush;
        }
        internal static System.Windows.Media.Brush GetSolidColorBrush(System.Windows.Media.Color clr)
        {
            // Same alpha handling as fills: the colour is drawn opaque, and its ScA value (0 to 1)
            // becomes the brush's Opacity.
            System.Windows.Media.Color tclr = clr;
            tclr.A = 255;
            SolidColorBrush sbrush = new SolidColorBrush(tclr);
            sbrush.Opacity = clr.ScA;
            return sbrush;
        }
    }
}
