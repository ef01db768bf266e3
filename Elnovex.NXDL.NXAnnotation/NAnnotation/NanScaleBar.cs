/*
 * Models a scale-bar annotation: a rectangle kept as four corner vertices in _bound, drawn through
 * a WPF Path whose Data is one shared GeometryGroup, plus three measure texts labelled zero, half
 * length and full length. Each geometry change (Set, MoveObject, MoveScale, MoveScaleInGroup,
 * Normalize) edits _bound first. Most of them then call ChangeTextPosition to rewrite and re-lay
 * out the labels from the top edge's length, and CalcRange to fold the corners and the three label
 * ranges into MinX..MaxZ, which HitTest uses. When SR is a projection, the top edge is measured in
 * metres in the WGS 84 UTM zone of the bar's lower-left corner; otherwise the raw coordinate
 * distance is shown with no unit. Font and color setters fan out to all three labels, while
 * getters read NText1 alone, and XML round-trips the corners, SR as WKT and the labels in a fixed
 * order.
 */
namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using System.Xml;
    using Elnovex.NXDL.NCC;
    using Shapes = System.Windows.Shapes;

    /// <summary>
    /// ScaleBar
    /// </summary>
    public class NanScaleBar : NanObj
    {
        /// <summary>
        /// Has Disposed the ScaleBar
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Gets or sets scalebartype
        /// </summary>
        public eScaleBarType ScaleBarType { get; set; } = eScaleBarType.Type1;

        /// <summary>
        /// Reports the size unit of the first label only; SetTextSizeUnit keeps all three labels
        /// equal. Yields 0 when NText1 is null.
        /// </summary>
        public double TextSizeUnit
        {
            get
            {
                if (this.NText1 != null)
                {
                    return this.NText1.TextSizeUnit;
                }

                return 0;
            }
        }

        /// <summary>
        /// Spatial Reference
        /// </summary>
        public XSpatialReference SR = new XSpatialReference();

        /// <summary>
        /// Holds one figure with a single, initially empty PolyLineSegment built by InitPathShape;
        /// its points are not set anywhere in this class.
        /// </summary>
        private PathGeometry _pathGeometry = new PathGeometry();
        /// <summary>
        /// These four line geometries are added to the drawn group only by GetType0GeometryElem,
        /// and this class never sets their endpoints.
        /// </summary>
        private LineGeometry _lineGeometry1 = new LineGeometry();
        private LineGeometry _lineGeometry2 = new LineGeometry();
        private LineGeometry _lineGeometry3 = new LineGeometry();
        private LineGeometry _lineGeometry4 = new LineGeometry();
        /// <summary>
        /// Single group reused as the Path's Data, so changing its children changes what is drawn
        /// without reassigning Data.
        /// </summary>
        private GeometryGroup _geoGroup = new GeometryGroup();

        /// <summary>
        /// Text1
        /// </summary>
        internal NanFigureText NText1 = new NanFigureText(eFigureTextType.Rect);

        /// <summary>
        /// Text2
        /// </summary>
        internal NanFigureText NText2 = new NanFigureText(eFigureTextType.Rect);

        /// <summary>
        /// Text3
        /// </summary>
        internal NanFigureText NText3 = new NanFigureText(eFigureTextType.Rect);

        /// <summary>
        /// Initializes a new instance of the <see cref="NanScaleBar"/> class
        /// </summary>
        public NanScaleBar()
            : base()
        {
            // The coordinate type starts as image, so ChangeTextPosition shows distances without a
            // unit until SR is replaced, for example by importing WKT on load.
            this._type = eAnnType.ScaleBar;
            this._name = "ScaleBar";
            this.SR.CoordType = eCoordType._xCOORD_IMAGE;
            // The Path is created before Initialize and is tagged with an NShapeTag whose parent
            // points back to this bar.
            this.ShapeObj = new Shapes.Path();
            this.Initialize(this.ShapeObj);
            NShapeTag elemTag = new NShapeTag();
            elemTag.parent = this;
            this.ShapeObj.Tag = elemTag;
            this.SetRotatable(false);
            // The three labels are configured before the size, font family and color below are
            // applied to all of them.
            this.InitTextBox(this.NText1, "MeasureText1");
            this.InitTextBox(this.NText2, "MeasureText2");
            this.InitTextBox(this.NText3, "MeasureText3");

            // Default - 10pt size
            this.SetFontSize(10, 10, 1);
            this.SetFontName("궁서");
            this.SetTextColor(Colors.Blue);
            // InitPathShape runs last. It binds the Path's Data to _geoGroup, which stays empty
            // until a GetType*GeometryElem call fills it.
            this.InitPathShape();
        }

        /// <summary>
        /// Dispose the ScaleBar
        /// </summary>
        /// <param name="disposing">Has dispose more than twice</param>
        protected override void Dispose(bool disposing)
        {
            // The flag only records disposal and releases nothing itself; base.Dispose runs on
            // every call, repeated ones included.
            if (!this._disposed)
            {
                this._disposed = true;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Create a new ScaleBar
        /// </summary>
        /// <returns>New NanScaleBar</returns>
        protected override NanObj CreateClone()
        {
            // Returns a fresh default instance with its own labels, path shape and image
            // coordinate type.
            return new NanScaleBar();
        }

        /// <summary>
        /// Clone the scalebar
        /// </summary>
        /// <returns>ScaleBar</returns>
        public override object Clone()
        {
            // The labels and SR are cloned separately so the copy shares none of them with this
            // bar. Each cloned label is re-parented to the copy, and CalcRange runs last so the
            // copy's range includes the cloned labels.
            var obj = (NanScaleBar)base.Clone();
            obj.NText1 = (NanFigureText)this.NText1.Clone();
            obj.NText2 = (NanFigureText)this.NText2.Clone();
            obj.NText3 = (NanFigureText)this.NText3.Clone();
            obj.NText1.ParentObj = obj;
            obj.NText2.ParentObj = obj;
            obj.NText3.ParentObj = obj;
            obj.SR = this.SR.Clone();
            obj.ScaleBarType = this.ScaleBarType;
            obj.CalcRange();
            return obj;
        }

        /// <summary>
        /// Return the object's name
        /// </summary>
        /// <returns>name</returns>
        public static string ToObjectString()
        {
            // Also serves as the XML element name that GenerateObjXMLElem writes and
            // LoadObjFromXMLElem requires.
            return "NanScaleBar";
        }

        /// <summary>
        /// Set the ScaleBar's coordinate
        /// </summary>
        /// <param name="x1">FirstPoint'x</param>
        /// <param name="y1">FirstPoint'y</param>
        /// <param name="z1">FirstPonint'z</param>
        /// <param name="x2">SecondPoint'x</param>
        /// <param name="y2">SecondPoint'y</param>
        /// <param name="z2">SecondPoint'z</param>
        public void Set(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            // The angle is reset to 0 before CalcBound, because CalcBound writes corners only at
            // angle 0. Example: Set(10, 5, 0, 2, 20, 0) gives corners (2,20), (10,20), (10,5),
            // (2,5); the z inputs are ignored.
            this.SetRotateAngle(0);
            this.CalcBound(x1, y1, x2, y2);
            this.ChangeTextPosition(true);
            this.CalcRange();
        }

        /// <summary>
        /// Marks a label as measure text owned by this bar and locks it against editing and against
        /// rotating or scaling on its own.
        /// </summary>
        private void InitTextBox(NanFigureText objText, string name)
        {
            objText.IsMeasureText = true;
            objText.Name = name;
            objText.ParentObj = this;
            objText.SetRotatable(false);
            objText.SetScalable(false);
            objText.SetIsDrawBorder(false);
            objText.SetIsDrawFill(false);
            objText.IsEditable = false;
            objText.SetSelectionHAlignment(TextAlignment.Center);
            objText.RtbTextBox.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Nests one PolyLineSegment in one figure inside _pathGeometry, then points the Path's
        /// Data at _geoGroup. The polyline is drawn only after a GetType*GeometryElem call adds it
        /// to the group.
        /// </summary>
        private void InitPathShape()
        {
            PathFigure pathFigure = new PathFigure();
            PathSegmentCollection psc = new PathSegmentCollection();
            PolyLineSegment pls = new PolyLineSegment();
            psc.Add(pls);
            pathFigure.Segments = psc;

            PathFigureCollection pathFigureCollection = new PathFigureCollection();
            pathFigureCollection.Add(pathFigure);
            this._pathGeometry.Figures = pathFigureCollection;

            ((Shapes.Path)this.ShapeObj).Data = this._geoGroup;
        }

        /// <summary>
        /// Rebuilds the shared group with the polyline plus the four lines and returns that same
        /// instance, so edits made through geoGroup change the drawn shape. Clearing first stops
        /// repeated calls from duplicating children.
        /// </summary>
        internal void GetType0GeometryElem(ref GeometryGroup geoGroup)
        {
            this._geoGroup.Children.Clear();
            this._geoGroup.Children.Add(_pathGeometry);
            this._geoGroup.Children.Add(_lineGeometry1);
            this._geoGroup.Children.Add(_lineGeometry2);
            this._geoGroup.Children.Add(_lineGeometry3);
            this._geoGroup.Children.Add(_lineGeometry4);
            geoGroup = this._geoGroup;
        }

        /// <summary>
        /// Same as the Type0 variant but keeps the polyline only, which drops any lines left over
        /// from an earlier Type0 call.
        /// </summary>
        internal void GetType1GeometryElem(ref GeometryGroup geoGroup)
        {
            this._geoGroup.Children.Clear();
            this._geoGroup.Children.Add(_pathGeometry);
            geoGroup = _geoGroup;
        }

        /// <summary>
        /// Forwards to all three labels so TextSizeUnit, which reads NText1, stands for the whole
        /// set.
        /// </summary>
        public virtual void SetTextSizeUnit(bool useSizeUnit, double defaultSize, double wpy)
        {
            this.NText1.SetTextSizeUnit(useSizeUnit, defaultSize, wpy);
            this.NText2.SetTextSizeUnit(useSizeUnit, defaultSize, wpy);
            this.NText3.SetTextSizeUnit(useSizeUnit, defaultSize, wpy);
        }

        /// <summary>
        /// Set whole Text's color
        /// </summary>
        /// <param name="br">fill color</param>
        public override void SetTextColor(Color br)
        {
            // Sets the base object's color as well as each label's font color.
            base.SetTextColor(br);
            this.NText1.SetSelectionFontSolidColor(br);
            this.NText2.SetSelectionFontSolidColor(br);
            this.NText3.SetSelectionFontSolidColor(br);
        }

        /// <summary>
        /// Set Selected Text's Pattern color
        /// </summary>
        /// <param name="clr">fill color</param>
        public void SetSelectionFontSolidColor(Color clr)
        {
            this.NText1.SetSelectionFontSolidColor(clr);
            this.NText2.SetSelectionFontSolidColor(clr);
            this.NText3.SetSelectionFontSolidColor(clr);
        }

        /// <summary>
        /// Get Selected Text's Pattern fill color
        /// </summary>
        /// <param name="clr">fill color</param>
        /// <returns>Success</returns>
        public bool GetSelectionFontColor(out Color clr)
        {
            // Reads NText1 only, as the other getters here do; the matching setters write all
            // three labels, so its value stands for the set.
            return this.NText1.GetSelectionFontColor(out clr);
        }

        /// <summary>
        /// Set Selected Text's Solid Opacity
        /// </summary>
        /// <param name="val">Opacity</param>
        public void SetSelectionFontSolidOpacity(double val)
        {
            this.NText1.SetSelectionFontSolidOpacity(val);
            this.NText2.SetSelectionFontSolidOpacity(val);
            this.NText3.SetSelectionFontSolidOpacity(val);
        }

        /// <summary>
        /// Get Selected Text's Solid Opacity
        /// </summary>
        /// <param name="op">fill opacity</param>
        /// <returns>Success</returns>
        public bool GetSelectionFontSolidOpacity(out double op)
        {
            return this.NText1.GetSelectionFontSolidOpacity(out op);
        }

        /// <summary>
        /// Set Selected Text's Pattern Fore color
        /// </summary>
        /// <param name="clr">fill color</param>
        public void SetSelectionFontPatternForeColor(Color clr)
        {
            this.NText1.SetSelectionFontPatternForeColor(clr);
            this.NText2.SetSelectionFontPatternForeColor(clr);
            this.NText3.SetSelectionFontPatternForeColor(clr);
        }

        /// <summary>
        /// Set Selected Text's Pattern Back color
        /// </summary>
        /// <param name="clr">fill color</param>
        public void SetSelectionFontPatternBackColor(Color clr)
        {
            this.NText1.SetSelectionFontPatternBackColor(clr);
            this.NText2.SetSelectionFontPatternBackColor(clr);
            this.NText3.SetSelectionFontPatternBackColor(clr);
        }

        /// <summary>
        /// Get Selected Text's Pattern Back color
        /// </summary>
        /// <param name="clr">fill color</param>
        /// <returns>Success</returns>
        public bool GetSelectionFontPatternBackColor(out Color clr)
        {
            return this.NText1.GetSelectionFontPatternBackColor(out clr);
        }

        /// <summary>
        /// Set Selected Text's Pattern Fill Style
        /// </summary>
        /// <param name="style">fill style</param>
        public void SetSelectionFontPatternFillStyle(eFillStyle style)
        {
            this.NText1.SetSelectionFontPatternFillStyle(style);
            this.NText2.SetSelectionFontPatternFillStyle(style);
            this.NText3.SetSelectionFontPatternFillStyle(style);
        }

        /// <summary>
        /// Get Selected Text's Pattern FIll Style
        /// </summary>
        /// <param name="style">conver style</param>
        /// <returns>Success</returns>
        public bool GetSelectionFontPatternFillStyle(out eFillStyle style)
        {
            return this.NText1.GetSelectionFontPatternFillStyle(out style);
        }

        /// <summary>
        /// Set Text's style to bold
        /// </summary>
        public void SetSelectionBold()
        {
            this.NText1.SetSelectionBold();
            this.NText2.SetSelectionBold();
            this.NText3.SetSelectionBold();
        }

        /// <summary>
        /// Set Text's style to Italic
        /// </summary>
        public void SetSelectionItalic()
        {
            this.NText1.SetSelectionItalic();
            this.NText2.SetSelectionItalic();
            this.NText3.SetSelectionItalic();
        }

        /// <summary>
        /// Set Font size
        /// </summary>
        /// <param name="fontCount">font size</param>
        /// <param name="realFontSize">font size by wpp</param>
        /// <param name="wpp">wpp</param>
        public void SetFontSize(double fontCount, double realFontSize, double wpp)
        {
            // Each label repositions itself for the new size. CalcRange is not called here, so the
            // bar's range is not updated by this method.
            this.NText1.SetPositionByFontSize(fontCount, realFontSize, wpp);
            this.NText2.SetPositionByFontSize(fontCount, realFontSize, wpp);
            this.NText3.SetPositionByFontSize(fontCount, realFontSize, wpp);
        }

        /// <summary>
        /// Get Font size
        /// </summary>
        /// <returns>font size</returns>
        public double GetFontSize()
        {
            return this.NText1.GetSelectionFontSize();
        }

        /// <summary>
        /// Set Font name
        /// </summary>
        /// <param name="fontname">font name</param>
        public void SetFontName(string fontname)
        {
            // A separate FontFamily instance is created for each label.
            this.NText1.SetSelectionFontFamily(new FontFamily(fontname));
            this.NText2.SetSelectionFontFamily(new FontFamily(fontname));
            this.NText3.SetSelectionFontFamily(new FontFamily(fontname));
        }

        /// <summary>
        /// Get Font Name
        /// </summary>
        /// <returns>font name</returns>
        public string GetFontName()
        {
            return this.NText1.GetSelectionFontFamilyName();
        }

        /// <summary>
        /// Sorts the two points into min and max; starting from MaxValue and MinValue lets any
        /// finite input replace them. Corners are written only while RotateAngle is 0, in the order
        /// left-top, right-top, right-bottom, left-bottom with max Y as top. The XML corner names
        /// and HitTest's vertex mapping use this order.
        /// </summary>
        private void CalcBound(double startX, double startY, double endX, double endY)
        {
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;

            minX = startX < minX ? startX : minX;
            minY = startY < minY ? startY : minY;
            minX = endX < minX ? endX : minX;
            minY = endY < minY ? endY : minY;

            maxX = startX > maxX ? startX : maxX;
            maxY = startY > maxY ? startY : maxY;
            maxX = endX > maxX ? endX : maxX;
            maxY = endY > maxY ? endY : maxY;

            if (this.RotateAngle == 0)
            {
                this._bound[0].x = minX;
                this._bound[0].y = maxY;
                this._bound[0].z = 0;
                this._bound[1].x = maxX;
                this._bound[1].y = maxY;
                this._bound[1].z = 0;
                this._bound[2].x = maxX;
                this._bound[2].y = minY;
                this._bound[2].z = 0;
                this._bound[3].x = minX;
                this._bound[3].y = minY;
                this._bound[3].z = 0;
            }
        }

        /// <summary>
        /// Calculate Object' range
        /// </summary>
        public override void CalcRange()
        {
            // Range_0: ScaleBar
            this.MinX = this.MinY = MinZ = double.MaxValue;
            // The range starts inverted so the first corner sets it, and each label's own range is
            // refreshed before it is merged in.
            this.MaxX = this.MaxY = MaxZ = double.MinValue;

            this.NText1.CalcRange();
            this.NText2.CalcRange();
            this.NText3.CalcRange();

            foreach (XVertex3d it in this._bound)
            {
                // A null corner ends the method early. The range then covers only the corners
                // already seen, and the labels are not merged in.
                if (it == null)
                {
                    return;
                }

                this.MinX = it.x < this.MinX ? it.x : this.MinX;
                this.MinY = it.y < this.MinY ? it.y : this.MinY;
                this.MinZ = it.z < this.MinZ ? it.z : this.MinZ;
                this.MaxX = it.x > this.MaxX ? it.x : this.MaxX;
                this.MaxY = it.y > this.MaxY ? it.y : this.MaxY;
                this.MaxZ = it.z > this.MaxZ ? it.z : this.MaxZ;
            }

            // Range_1: ScaleBarText1
            this.MinX = this.MinX < this.NText1.MinX ? this.MinX : this.NText1.MinX;
            // Each label's range is unioned in, so hit tests cover text that extends past the
            // rectangle, such as the Type0 NText3 that starts at the right edge.
            this.MinY = this.MinY < this.NText1.MinY ? this.MinY : this.NText1.MinY;
            this.MinZ = this.MinZ < this.NText1.MinZ ? this.MinZ : this.NText1.MinZ;
            this.MaxX = this.MaxX > this.NText1.MaxX ? this.MaxX : this.NText1.MaxX;
            this.MaxY = this.MaxY > this.NText1.MaxY ? this.MaxY : this.NText1.MaxY;
            this.MaxZ = this.MaxZ > this.NText1.MaxZ ? this.MaxZ : this.NText1.MaxZ;

            // Range_2: ScaleBarText2
            this.MinX = this.MinX < this.NText2.MinX ? this.MinX : this.NText2.MinX;
            this.MinY = this.MinY < this.NText2.MinY ? this.MinY : this.NText2.MinY;
            this.MinZ = this.MinZ < this.NText2.MinZ ? this.MinZ : this.NText2.MinZ;
            this.MaxX = this.MaxX > this.NText2.MaxX ? this.MaxX : this.NText2.MaxX;
            this.MaxY = this.MaxY > this.NText2.MaxY ? this.MaxY : this.NText2.MaxY;
            this.MaxZ = this.MaxZ > this.NText2.MaxZ ? this.MaxZ : this.NText2.MaxZ;

            // Range_3: ScaleBarText3
            this.MinX = this.MinX < this.NText3.MinX ? this.MinX : this.NText3.MinX;
            this.MinY = this.MinY < this.NText3.MinY ? this.MinY : this.NText3.MinY;
            this.MinZ = this.MinZ < this.NText3.MinZ ? this.MinZ : this.NText3.MinZ;
            this.MaxX = this.MaxX > this.NText3.MaxX ? this.MaxX : this.NText3.MaxX;
            this.MaxY = this.MaxY > this.NText3.MaxY ? this.MaxY : this.NText3.MaxY;
            this.MaxZ = this.MaxZ > this.NText3.MaxZ ? this.MaxZ : this.NText3.MaxZ;
        }

        /// <summary>
        /// Get correspondent point about objpt.
        /// </summary>
        /// <param name="vt">Vertex To Test</param>
        /// <param name="wpp">World per pixel value</param>
        /// <param name="hit">Hit information</param>
        /// <returns>Hit Object</returns>
        internal override NanObj HitTest(XVertex3d vt, double wpp, ref XHitFlag hit)
        {
            // A hidden bar reports no hit and index -1.
            if (base.Hide)
            {
                hit.Flag = eHitFlag.NONE;
                hit.Index = -1;
                return null;
            }

            // Make slightly Larger Bound
            double pickBoundSize = wpp * Nan.XVCOBJ_HITTEST_WIDTH;
            // The tolerance grows with the view scale plus half the line thickness. Example: a
            // pick size of 6 with ThickUnit 1 and LineThick 4 gives sizeTerm 6 + 2 = 8.
            double sizeTerm = pickBoundSize + (ThickUnit * (LineThick * 0.5));

            // Cheap rejection against the range widened by sizeTerm on every side, done before the
            // more costly polygon test.
            if ((vt.x < this.MinX - sizeTerm) || (vt.x > this.MaxX + sizeTerm) || (vt.y < this.MinY - sizeTerm) || (vt.y > this.MaxY + sizeTerm))
            {
                // fast erase, out of range
                hit.Flag = eHitFlag.NONE;
                hit.Index = -1;
                return null;
            }

            // Check it's Vertex Or Boundary Or none
            hit = Nan.IsPtOnPoly(vt, this._bound, pickBoundSize, sizeTerm, true, false);

            // The corner index from IsPtOnPoly is mapped to vertex flags: corner 0 (left-top) is
            // FIRST, 3 (left-bottom) is SECOND, 1 (right-top) is THIRD and 2 (right-bottom) is
            // FOURTH. Any other index falls back to FIRST, and Index takes the flag's numeric
            // value.
            if (hit.Flag == eHitFlag.OBJECT)
            {
                switch (hit.Index)
                {
                    case 0: hit.Flag = eHitFlag.VERTEX_FIRST; hit.Index = (int)eHitFlag.VERTEX_FIRST; break;
                    case 1: hit.Flag = eHitFlag.VERTEX_THIRD; hit.Index = (int)eHitFlag.VERTEX_THIRD; break;
                    case 2: hit.Flag = eHitFlag.VERTEX_FOURTH; hit.Index = (int)eHitFlag.VERTEX_FOURTH; break;
                    case 3: hit.Flag = eHitFlag.VERTEX_SECOND; hit.Index = (int)eHitFlag.VERTEX_SECOND; break;
                    default: hit.Flag = eHitFlag.VERTEX_FIRST; hit.Index = (int)eHitFlag.VERTEX_FIRST; break;
                }

                return this;
            }
            else if (hit.Flag == eHitFlag.INSIDE)
            {
                // it's inside of shape
                return this;
            }
            else
            {
                // Any other result that passed the widened range check is still reported as a
                // BOUNDARY hit on this bar. So every point inside the widened range selects the
                // bar.
                hit.Flag = eHitFlag.BOUNDARY;
                hit.Index = -1;
                return this;
            }
        }

        /// <summary>
        /// Move object by dx, dy
        /// </summary>
        /// <param name="dx">X movement</param>
        /// <param name="dy">Y movement</param>
        /// <param name="dz">Z movement</param>
        /// <param name="hitIndex">hitIndex</param>
        internal override void MoveObject(double dx, double dy, double dz = 0, int hitIndex = -1)
        {
            // Zero dx and dy return at once, even when dz is nonzero.
            if ((dx == 0) && (dy == 0))
            {
                return;
            }

            // The corners and all three labels shift by the same delta. ChangeTextPosition is not
            // called, so the labels keep their text and are moved rather than laid out again.
            for (int i = 0; i < this._bound.Length; i++)
            {
                this._bound[i].x += dx;
                this._bound[i].y += dy;
                this._bound[i].z += dz;
            }

            this.NText1.MoveObject(dx, dy, dz);
            this.NText2.MoveObject(dx, dy, dz);
            this.NText3.MoveObject(dx, dy, dz);
            this.CalcRange();
        }

        /// <summary>
        /// Move object by scale factor(dx,dy,dz)
        /// </summary>
        /// <param name="nFlag">index(0=>Drag, 4=>MinX,6,7,5)</param>
        /// <param name="dx">X movement</param>
        /// <param name="dy">Y movement</param>
        /// <param name="dz">Z movement</param>
        /// <param name="cx">Translation Center X position</param>
        /// <param name="cy">Translation Center Y position</param>
        /// <param name="cz">Translation Center Z position</param>
        /// <param name="setCenter">set center as (cx,cy,cz)</param>
        /// <param name="isSame">set same scale factor in case of not rotate</param>
        internal override void MoveScale(int nFlag, double dx, double dy, double dz = 0, double cx = 0, double cy = 0, double cz = 0, bool setCenter = false, bool isSame = false)
        {
            // This overload does not scale rotated bars, non-scalable bars or zero drags.
            if (this.RotateAngle != 0)
            {
                return;
            }

            if (!this.IsScalable || ((dx == 0) && (dy == 0)))
            {
                return;
            }

            XVertex3d realTranslation = new XVertex3d(0, 0, 0);
            // GetMoveScaleFactor turns the drag on handle nFlag into per-axis factors and the
            // fixed point realTranslation. A null or unit factor means there is nothing to scale.
            XVertex3d vSf = this.GetMoveScaleFactor(out realTranslation, nFlag, dx, dy, dz, cx, cy, cz, setCenter);

            if (vSf == null || vSf == new XVertex3d(1, 1, 1))
            {
                return;
            }

            // vSf is passed by reference to ChangeScale together with isSame, and the loop applies
            // the factors it leaves.
            this.ChangeScale(ref vSf, isSame);

            if (!setCenter)
            {
                cx = (this.MinX + this.MaxX) / 2;
                cy = (this.MinY + this.MaxY) / 2;
            }

            // Each corner is rotated back about (cx, cy), scaled about realTranslation, then
            // rotated forward again. Example: with factors (2,1,1) and realTranslation x of 10, a
            // corner at x 15 becomes 10 + (5 × 2) = 20.
            foreach (XVertex3d it in this._bound)
            {
                if (it != null)
                {
                    XVertex3d tVt = Nan.RotatePoint(it, cx, cy, -this.RotateAngle) - realTranslation;
                    tVt.x = tVt.x * vSf.x;
                    tVt.y = tVt.y * vSf.y;
                    tVt.z = tVt.z * vSf.z;
                    XVertex3d tVt2 = Nan.RotatePoint(tVt + realTranslation, cx, cy, this.RotateAngle);
                    it.x = tVt2.x;
                    it.y = tVt2.y;
                    it.z = tVt2.z;
                }
            }

            // The labels are laid out again because scaling changes the top-edge length they
            // display.
            this.ChangeTextPosition(true);
            this.CalcRange();
        }

        /// <summary>
        /// change the shape geometry based on base point and scale factor
        /// </summary>
        /// <param name="vBasePoint">Base point which will not be changed.</param>
        /// <param name="scaleX">Scale rate in X-Axis</param>
        /// <param name="scaleY">Scale rate in Y-Axis</param>
        /// <param name="isSameRatio">whether it scale by same ratio or it scale depend on dx and dy</param>
        /// <param name="nFlag">index(-1 is invalid)</param>
        /// <param name="dx">Mouse Movement X</param>
        /// <param name="dy">Mouse Movement Y</param>
        /// <param name="isInGroup">is or not in group</param>
        internal override void MoveScale(XVertex3d vBasePoint, double scaleX, double scaleY, bool isSameRatio = false, int nFlag = -1, double dx = 0, double dy = 0, bool isInGroup = false)
        {
            // Only angles that are multiples of 360 are scaled. isInGroup lets group scaling go
            // ahead even when the bar itself is not scalable.
            if (this.RotateAngle % 360 != 0)
            {
                return;
            }

            if (!this.IsScalable && !isInGroup)
            {
                return;
            }

            if (vBasePoint == null || (scaleX == 1 && scaleY == 1))
            {
                return;
            }

            // scaleX and scaleY are passed by reference to ChangeScale with isSameRatio, and the
            // values it leaves are what the corners receive.
            this.ChangeScale(ref scaleX, ref scaleY, isSameRatio);

            var cx = (this.MinX + this.MaxX) / 2;
            var cy = (this.MinY + this.MaxY) / 2;

            foreach (XVertex3d it in this._bound)
            {
                if (it == null)
                {
                    continue;
                }

                // Each corner is scaled about vBasePoint by Nan.CalcScalingVertex, which also
                // receives the range center and the angle. Null corners are skipped.
                XVertex3d tVt = Nan.CalcScalingVertex(it, vBasePoint, scaleX, scaleY, cx, cy, this.RotateAngle);
                it.x = tVt.x;
                it.y = tVt.y;
                it.z = tVt.z;
            }

            this.ChangeTextPosition(true);
            this.CalcRange();
        }

        /// <summary>
        /// change scale in grouping. In here, Shape's original center will not be changed. And return the moved Bounds center
        /// </summary>
        /// <param name="vBasePoint">Base point which will not be changed.</param>
        /// <param name="scaleX">Scale rate in X-Axis</param>
        /// <param name="scaleY">Scale rate in Y-Axis</param>
        /// <param name="changeCx">ChangedObject's Bound Center X</param>
        /// <param name="changeCy">ChangedObject's Bouns Center Y</param>
        /// <param name="isSameRatio">whether it scale by same ratio or it scale depend on dx and dy</param>
        internal override void MoveScaleInGroup(XVertex3d vBasePoint, double scaleX, double scaleY, double changeCx, double changeCy, bool isSameRatio = false)
        {
            double tDeltaCx = 0;
            double tDeltaCy = 0;

            // Scales about vBasePoint first, with isInGroup set to true to bypass IsScalable, then
            // measures the center of the resulting corners through the Bound property.
            this.MoveScale(vBasePoint, scaleX, scaleY, isSameRatio, -1, 0, 0, true);
            double orgCx = (this.Bound.Min(t => t.x) + this.Bound.Max(t => t.x)) / 2;
            double orgCy = (this.Bound.Min(t => t.y) + this.Bound.Max(t => t.y)) / 2;

            // The corners are shifted so their center lands on (changeCx, changeCy); z is not
            // touched. Example: a center of (50, 40) and a target of (60, 40) move every corner by
            // +10 in x. The labels are laid out after the shift.
            tDeltaCx = changeCx - orgCx;
            tDeltaCy = changeCy - orgCy;
            if (tDeltaCx != 0 || tDeltaCy != 0)
            {
                foreach (var item in this._bound)
                {
                    if (item == null)
                    {
                        continue;
                    }

                    item.x += tDeltaCx;
                    item.y += tDeltaCy;
                }
            }

            this.ChangeTextPosition(true);
            this.CalcRange();
        }

        /// <summary>
        /// scale Obj for normalize or flip
        /// </summary>
        /// <param name="sfx0">pre scalingx</param>
        /// <param name="sfx1">post scalingx</param>
        /// <param name="sfy0">pre scalingy</param>
        /// <param name="sfy1">post scalingy</param>
        internal override void MoveScaleInGroup(double sfx0, double sfx1, double sfy0, double sfy1)
        {
            double offsetX;
            double scaleX;
            double offsetY;
            double scaleY;
            double baseCx;
            double baseCy;

            // CalcObjectScale converts the pre and post factors into a per-axis scale and offset,
            // plus the center used to rotate the corners forward again.
            this.CalcObjectScale(sfx0, sfx1, sfy0, sfy1, out offsetX, out scaleX, out offsetY, out scaleY, out baseCx, out baseCy);

            // The original center is taken before any corner changes, so every corner is unrotated
            // about the same point. The LINQ Min and Max here expect no null corner.
            double orgCx = (this._bound.Min(t => t.x) + this._bound.Max(t => t.x)) / 2;
            double orgCy = (this._bound.Min(t => t.y) + this._bound.Max(t => t.y)) / 2;

            XVertex3d vt = null;
            foreach (XVertex3d it in this._bound)
            {
                // At angles 0 and 360 the rotations are skipped and the code works on a copy of
                // the corner. Otherwise the corner is unrotated about the original center, mapped
                // by x' = x × scaleX + offsetX (for example 10 × 2 + 5 = 25), then rotated about
                // (baseCx, baseCy). z is kept.
                if (this.RotateAngle != 0 && this.RotateAngle != 360)
                {
                    vt = Nan.RotatePoint(it, orgCx, orgCy, -this.RotateAngle);
                }
                else
                {
                    vt = new XVertex3d(it);
                }

                vt.x = (vt.x * scaleX) + offsetX;
                vt.y = (vt.y * scaleY) + offsetY;

                if (this.RotateAngle != 0 && this.RotateAngle != 360)
                {
                    vt = Nan.RotatePoint(vt, baseCx, baseCy, this.RotateAngle);
                }

                it.x = vt.x;
                it.y = vt.y;
            }

            this.ChangeTextPosition(true);
            this.CalcRange();
        }

        /// <summary>
        /// Change Text Position
        /// </summary>
        /// <param name="bResetTextPos">reset text position or not</param>
        public void ChangeTextPosition(bool bResetTextPos = true)
        {
            double minX;
            double minY;
            double maxX;
            double maxY;

            double tempX = 0;
            double tempY = 0;

            // The extent comes from the corners alone and not from MinX..MaxX, which include the
            // labels, so the label boxes do not affect their own placement. A null corner returns
            // without changing any label.
            minX = minY = double.MaxValue;
            maxX = maxY = double.MinValue;

            foreach (XVertex3d it in this._bound)
            {
                if (it == null)
                {
                    return;
                }

                minX = it.x < minX ? it.x : minX;
                minY = it.y < minY ? it.y : minY;
                maxX = it.x > maxX ? it.x : maxX;
                maxY = it.y > maxY ? it.y : maxY;
            }

            string string1;
            string string2;
            string unit = string.Empty;
            double distance = 0;
            // In projection mode the lower-left corner is first transformed to EPSG 4326 to pick a
            // UTM zone. Both top corners are then transformed into that zone, which gives a length
            // in metres.
            if (this.SR.CoordType == eCoordType._xCOORD_PROJECTION)
            {
                XSpatialReference csrUtm = new XSpatialReference();
                XSpatialReference csr_4326 = new XSpatialReference();
                csr_4326.importFromEPSG(4326);
                XCoordinateTransformation ctcf = new XCoordinateTransformation();
                ctcf.CreateCoordinateTransform(ref this.SR, ref csr_4326);
                double tx = 0;
                double ty = 0;
                ctcf.TransformPt(minX, minY, ref tx, ref ty);
                ctcf.Dispose();

                // The zone comes from tx read as longitude. Example: longitude 127 gives (127 +
                // 186) / 6 = 52.17, truncated to 52, so EPSG 32652. A ty of 0 or below adds 100,
                // giving 32752.
                int zone = (int)((tx + 6 + 180) / 6);
                int south = 0;
                if (ty > 0)
                {
                    south = 0;
                }
                else
                {
                    south = 100;
                }

                csrUtm.importFromEPSG(32600 + zone + south);
                XVertex3d vt1 = new XVertex3d();
                XVertex3d vt2 = new XVertex3d();

                ctcf = new XCoordinateTransformation();
                ctcf.CreateCoordinateTransform(ref this.SR, ref csrUtm);
                if (ctcf != null)
                {
                    ctcf.TransformPt(minX, maxY, ref tempX, ref tempY);
                    vt1.x = tempX;
                    vt1.y = tempY;
                    vt1.z = 0;
                }
                else
                {
                    vt1.x = minX;
                    vt1.y = maxY;
                    vt1.z = 0;
                }

                if (ctcf != null)
                {
                    ctcf.TransformPt(maxX, maxY, ref tempX, ref tempY);
                    vt2.x = tempX;
                    vt2.y = tempY;
                    vt2.z = 0;
                }
                else
                {
                    vt2.x = maxX;
                    vt2.y = maxY;
                    vt2.z = 0;
                }

                // distance is half the length of the top edge, which is the value of the middle
                // label.
                distance = (vt1 - vt2).Length / 2;

                // The unit is chosen from the half length, and string.Format uses the current
                // culture for the decimal mark. Example: a 1800 m edge gives 900, so the labels
                // read 0m, 900.00m and 1800.00m; a 3000 m edge gives 1500, so 0km, 1.50km and
                // 3.00km.
                if (distance < 1000)
                {
                    unit = "m";
                    string1 = string.Format("{0:f2}{1}", distance, unit);
                    string2 = string.Format("{0:f2}{1}", distance * 2, unit);
                }
                else
                {
                    unit = "km";
                    string1 = string.Format("{0:f2}{1}", distance / 1000, unit);
                    string2 = string.Format("{0:f2}{1}", distance * 2 / 1000, unit);
                }

                if (ctcf != null)
                {
                    ctcf.Dispose();
                }

                ctcf = null;
            }
            else
            {
                // Outside projection mode the raw top-edge length in coordinates is shown with no
                // unit. Example: corners at x 0 and 100 give the labels 0, 50.00 and 100.00.
                XVertex3d vt1 = new XVertex3d(minX, maxY, 0);
                XVertex3d vt2 = new XVertex3d(maxX, maxY, 0);
                distance = (vt1 - vt2).Length / 2;
                string1 = string.Format("{0:f2}", distance);
                string2 = string.Format("{0:f2}", distance * 2);
            }

            double cx = (maxX + minX) / 2;

            // The label text is always refreshed. Only placement depends on bResetTextPos, which
            // LoadObjFromXMLElem passes as false so the loaded label boxes are kept.
            this.NText1.SetText("0" + unit);
            this.NText2.SetText(string1);
            this.NText3.SetText(string2);

            double w = 0;
            double h = 0;

            if (bResetTextPos)
            {
                // Type0 places NText1, NText2 and NText3 at the left edge, the center and the
                // right edge. Each box extends right by its own width and upward from the bottom
                // edge. The rich text box's auto size is converted to figure width and multiplied
                // by WPP to get world units.
                if (this.ScaleBarType == eScaleBarType.Type0)
                {
                    this.NText1.GetTextCtrlAutoSize(ref w, ref h);
                    w = this.NText1.GetFigureWidthByRichTextBoxWidth(w);
                    w *= this.NText1.WPP;
                    h *= this.NText1.WPP;
                    this.NText1.Set(minX, minY, 0, minX + w, minY + h, 0);

                    this.NText2.GetTextCtrlAutoSize(ref w, ref h);
                    w = this.NText2.GetFigureWidthByRichTextBoxWidth(w);
                    w *= this.NText2.WPP;
                    h *= this.NText2.WPP;
                    this.NText2.Set(cx, minY, 0, cx + w, minY + h, 0);

                    this.NText3.GetTextCtrlAutoSize(ref w, ref h);
                    w = this.NText3.GetFigureWidthByRichTextBoxWidth(w);
                    w *= this.NText3.WPP;
                    h *= this.NText3.WPP;
                    this.NText3.Set(maxX, minY, 0, maxX + w, minY + h, 0);
                }
                else
                {
                    // Other types size the box from NText3's text only and stack all three labels
                    // in that one box centered on the bar, so only NText3's width decides it.
                    this.NText3.GetTextCtrlAutoSize(ref w, ref h);
                    w = this.NText3.GetFigureWidthByRichTextBoxWidth(w);
                    w *= this.NText3.WPP;
                    h *= this.NText3.WPP;
                    this.NText3.Set(cx - (w / 2), minY, 0, cx + (w / 2), minY + h, 0);

                    this.NText1.Set(cx - (w / 2), minY, 0, cx + (w / 2), minY + h, 0);
                    this.NText2.Set(cx - (w / 2), minY, 0, cx + (w / 2), minY + h, 0);
                }
            }
        }

        /// <summary>
        /// Normalize the sizing factor
        /// </summary>
        /// <param name="sfX0">x1 sfX</param>
        /// <param name="sfX1">x2 sfX</param>
        /// <param name="sfY0">x1 sfY</param>
        /// <param name="sfY1">x2 sfY</param>
        internal override void Normalize(double sfX0, double sfX1, double sfY0, double sfY1)
        {
            // After the base normalizes, each label's WPP is scaled by the post X factor only,
            // then the labels are laid out with the new WPP. CalcRange is not called here.
            base.Normalize(sfX0, sfX1, sfY0, sfY1);
            this.NText1.WPP = this.NText1.WPP * sfX1;
            this.NText2.WPP = this.NText2.WPP * sfX1;
            this.NText3.WPP = this.NText3.WPP * sfX1;

            this.ChangeTextPosition(true);
        }

        /// <summary>
        /// recalc unclosed text size after normalize
        /// </summary>
        /// <param name="wpy">Image WPY</param>
        /// <param name="sfX0">x1 sfX</param>
        /// <param name="sfX1">x2 sfX</param>
        /// <param name="sfY0">x1 sfY</param>
        /// <param name="sfY1">x2 sfY</param>
        internal void ReCalcMeasureTextBoundAfterNormalize(double wpy, double sfX0, double sfX1, double sfY0, double sfY1)
        {
            // Forwards to each label so that its auto-sized box is recomputed for the image wpy
            // and the given factors.
            this.NText1.ReCalcAutoSizeTextBoundAfterNormalize(wpy, sfX0, sfX1, sfY0, sfY1);
            this.NText2.ReCalcAutoSizeTextBoundAfterNormalize(wpy, sfX0, sfX1, sfY0, sfY1);
            this.NText3.ReCalcAutoSizeTextBoundAfterNormalize(wpy, sfX0, sfX1, sfY0, sfY1);
        }

        /// <summary>
        /// Get Resource of Fonts and Pictures
        /// </summary>
        /// <param name="resList">resource List</param>
        internal override void GetResources(ref System.Collections.Generic.List<string> resList)
        {
            // Only the labels contribute resources; the bar's own path adds none.
            this.NText1.GetResources(ref resList);
            this.NText2.GetResources(ref resList);
            this.NText3.GetResources(ref resList);
        }

        /// <summary>
        /// Generate DrawInfo XML element, Handled by the one who need this elem.
        /// </summary>
        /// <param name="doc">xml document</param>
        /// <returns>Generated XmlElement</returns>
        protected internal override XmlElement GenerateDrawInfoXMLElem(XmlDocument doc)
        {
            // A null result from the base is returned unchanged. Otherwise ScaleBarType is added,
            // stored by its enum name.
            XmlElement drawPropElem = base.GenerateDrawInfoXMLElem(doc);
            if (drawPropElem == null)
            {
                return drawPropElem;
            }

            string strVal = string.Empty;
            XmlElement tempElem;

            // Scalebar Type
            tempElem = doc.CreateElement("ScaleBarType");
            if (tempElem != null)
            {
                strVal = this.ScaleBarType.ToString();
                tempElem.InnerText = strVal;
                drawPropElem.AppendChild(tempElem);
            }

            return drawPropElem;
        }

        /// <summary>
        /// Load DrawInfo From XmlElement, Handled by the one who need this elem.
        /// </summary>
        /// <param name="elem">xml element</param>
        /// <returns>Success</returns>
        protected internal override bool LoadDrawInfoFromXMLElem(XmlElement elem)
        {
            if (elem == null)
            {
                return false;
            }

            // Accepts either the DrawProperties element itself or a parent element that contains
            // it.
            if (elem.Name != "DrawProperties")
            {
                elem = elem.SelectSingleNode("DrawProperties") as XmlElement;
                if (elem == null)
                {
                    return false;
                }
            }

            // Base's
            base.LoadDrawInfoFromXMLElem(elem);

            string strVal = string.Empty;
            XmlElement tempElem;

            // ScaleBar Type
            tempElem = elem.SelectSingleNode("ScaleBarType") as XmlElement;
            // An absent ScaleBarType keeps the current value; a name that is not in the enum makes
            // Enum.Parse throw.
            if (tempElem != null)
            {
                strVal = tempElem.InnerText;
                this.ScaleBarType = (eScaleBarType)Enum.Parse(typeof(eScaleBarType), strVal);
            }

            return true;
        }

        /// <summary>
        /// Make a Xml Element from object.
        /// </summary>
        /// <param name="doc">xml document</param>
        /// <returns>xml element</returns>
        internal override XmlElement GenerateObjXMLElem(XmlDocument doc)
        {
            if (doc == null)
            {
                return null;
            }

            // The element name matches ToObjectString, so LoadObjFromXMLElem accepts the element.
            XmlElement objElem = doc.CreateElement(ToObjectString());
            this.SetBasicInfoXMLAttribute(objElem);

            // Make Draw Info
            XmlElement drawPropElem = this.GenerateDrawInfoXMLElem(doc);
            if (drawPropElem != null)
            {
                objElem.AppendChild(drawPropElem);
            }

            string strVal = string.Empty;

            // Bounds
            XmlElement pointsElem = doc.CreateElement("Bounds");
            if (pointsElem != null)
            {
                // _bound
                XmlElement itemElem = doc.CreateElement("LeftTop");
                if (itemElem != null)
                {
                    // Corners are written as x,y,z with 12 decimals in the invariant culture, so
                    // the text is the same in any culture. The element names follow the corner
                    // order set by CalcBound.
                    strVal = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", this._bound[0].x, this._bound[0].y, this._bound[0].z);
                    itemElem.InnerText = strVal;
                    pointsElem.AppendChild(itemElem);
                }

                XmlElement itemElem2 = doc.CreateElement("RightTop");
                if (itemElem2 != null)
                {
                    strVal = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", this._bound[1].x, this._bound[1].y, this._bound[1].z);
                    itemElem2.InnerText = strVal;
                    pointsElem.AppendChild(itemElem2);
                }

                XmlElement itemElem3 = doc.CreateElement("RightBottom");
                if (itemElem3 != null)
                {
                    strVal = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", this._bound[2].x, this._bound[2].y, this._bound[2].z);
                    itemElem3.InnerText = strVal;
                    pointsElem.AppendChild(itemElem3);
                }

                XmlElement itemElem4 = doc.CreateElement("LeftBottom");
                if (itemElem4 != null)
                {
                    strVal = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", this._bound[3].x, this._bound[3].y, this._bound[3].z);
                    itemElem4.InnerText = strVal;
                    pointsElem.AppendChild(itemElem4);
                }

                objElem.AppendChild(pointsElem);
            }

            XmlElement tempElem = null;
            tempElem = doc.CreateElement("ObjectProjectionWKT");
            if (tempElem != null)
            {
                string tstr = "";
                // SR is stored as WKT, and LoadObjFromXMLElem imports it back from this element.
                this.SR.exportToWkt(ref tstr);
                tempElem.InnerText = tstr;
                objElem.AppendChild(tempElem);
            }

            // Texts
            XmlElement tuElem = doc.CreateElement("MeasureText");
            // The labels are written in the order NText1, NText2, NText3. The loader reads them
            // back by position, so this order must not change.
            if (tuElem != null)
            {
                // TextCtrl 1
                XmlElement tTextElem = this.NText1.GenerateObjXMLElem(doc);
                if (tTextElem != null)
                {
                    tuElem.AppendChild(tTextElem);
                }

                // TextCtrl 2
                XmlElement tTextElem2 = this.NText2.GenerateObjXMLElem(doc);
                if (tTextElem2 != null)
                {
                    tuElem.AppendChild(tTextElem2);
                }

                // TextCtrl 3
                XmlElement tTextElem3 = this.NText3.GenerateObjXMLElem(doc);
                if (tTextElem3 != null)
                {
                    tuElem.AppendChild(tTextElem3);
                }

                objElem.AppendChild(tuElem);
            }

            return objElem;
        }

        /// <summary>
        /// Load object From XmlElement.
        /// </summary>
        /// <param name="elem">xml element</param>
        /// <returns>Is Loaded Success</returns>
        internal override bool LoadObjFromXMLElem(XmlElement elem)
        {
            if (elem == null)
            {
                return false;
            }

            // Returns false for any element not named like ToObjectString, before anything is
            // read.
            if (elem.Name != ToObjectString())
            {
                return false;
            }

            this.GetBasicInfoXMLAttribute(elem);
            // Draw properties are read first, then the corners, SR and labels. A missing Bounds
            // element or corner element leaves those corners at their current values.
            this.LoadDrawInfoFromXMLElem(elem);

            // Bounds
            string strVal = string.Empty;
            XmlElement pointsElem = elem.SelectSingleNode("Bounds") as XmlElement;
            if (pointsElem != null)
            {
                // _bound
                XmlElement itemElem = pointsElem.SelectSingleNode("LeftTop") as XmlElement;
                if (itemElem != null)
                {
                    strVal = itemElem.InnerText;
                    Nan.GetPosFromString(strVal, ref this._bound[0].x, ref this._bound[0].y, ref this._bound[0].z);
                }

                itemElem = pointsElem.SelectSingleNode("RightTop") as XmlElement;
                if (itemElem != null)
                {
                    strVal = itemElem.InnerText;
                    Nan.GetPosFromString(strVal, ref this._bound[1].x, ref this._bound[1].y, ref this._bound[1].z);
                }

                itemElem = pointsElem.SelectSingleNode("RightBottom") as XmlElement;
                if (itemElem != null)
                {
                    strVal = itemElem.InnerText;
                    Nan.GetPosFromString(strVal, ref this._bound[2].x, ref this._bound[2].y, ref this._bound[2].z);
                }

                itemElem = pointsElem.SelectSingleNode("LeftBottom") as XmlElement;
                if (itemElem != null)
                {
                    strVal = itemElem.InnerText;
                    Nan.GetPosFromString(strVal, ref this._bound[3].x, ref this._bound[3].y, ref this._bound[3].z);
                }
            }

            XmlElement tempElem = elem.SelectSingleNode("ObjectProjectionWKT") as XmlElement;
            if (tempElem != null)
            {
                strVal = tempElem.InnerText;
                this.SR.importFromWkt(strVal);
            }

            XmlElement measureTextElem = elem.SelectSingleNode("MeasureText") as XmlElement;
            if (measureTextElem != null)
            {
                XmlElement txtElem1 = null;
                XmlElement txtElem2 = null;
                XmlElement txtElem3 = null;

                // Labels are matched by position: each of the first three sibling nodes must be an
                // element. The chain stops at the first non-element node, and the later labels
                // keep their current state.
                txtElem1 = measureTextElem.FirstChild as XmlElement;
                if (txtElem1 != null)
                {
                    txtElem2 = txtElem1.NextSibling as XmlElement;
                }

                if (txtElem2 != null)
                {
                    txtElem3 = txtElem2.NextSibling as XmlElement;
                }

                if (txtElem1 != null)
                {
                    this.NText1.LoadObjFromXMLElem(txtElem1);
                }

                if (txtElem2 != null)
                {
                    this.NText2.LoadObjFromXMLElem(txtElem2);
                }

                if (txtElem3 != null)
                {
                    this.NText3.LoadObjFromXMLElem(txtElem3);
                }
            }

            // The text is refreshed from the loaded corners and SR, while the label boxes read
            // from XML keep their positions. CalcRange is not called here.
            this.ChangeTextPosition(false);

            return true;
        }
    }
}
