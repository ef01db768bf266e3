/*
 * Lays out and edits text inside a shape: a rich text control (RtbTextBox) sits over a rectangle,
 * ellipse, trapezoid (also used for parallelograms) or diamond held in FigureObj. The shape owns
 * the geometry: every geometric edit is applied to FigureObj first, then SetBound copies its
 * corners into Bound and CalcRange and CalcSize refresh the extents and edge lengths. TextBound,
 * placed by vertical alignment from the control's pixel height times WPP, widens the hit area. In
 * auto-size mode, typing resizes the shape to the measured text, and scaling changes the font size
 * instead of stretching. XML saving writes style fields as elements and the rich content as a XAML
 * file beside the document, and cloning copies the content through an in-memory XAML stream.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using Path = System.Windows.Shapes.Path;



namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    /// <summary>
    /// Class NanFigureText
    /// </summary>
    public class NanFigureText : NanObj
    {
        // Private members
        bool _inEditMode = false;
        /// <summary>
        /// Edge lengths set by CalcSize (vertex 0 to 1 and vertex 0 to 3), not axis extents, so
        /// they stay the same when the object is rotated.
        /// </summary>
        double _width = 0;
        double _height = 0;
        /// <summary>
        /// Font-count offset SetTitleText adds to the first run of a title; with a count of 10 the
        /// title run gets count 12.
        /// </summary>
        private const int _diffTitleTextFontSize = 2;
        /// <summary>
        /// Set once in the constructor to a temporary XAML file path; GenerateObjXMLText writes the
        /// rich content there and GetResources reports it.
        /// </summary>
        string _textFilePath = string.Empty;
        /// <summary>
        /// Set by SetTextSizeUnit; the resize code turns a font count into a pixel size as count *
        /// TextSizeUnit / WPP.
        /// </summary>
        protected double _textSizeUnit = 0;
        //
        // Internal members
        //

        internal NRichEditCtrl RtbTextBox = new NRichEditCtrl();

        // shape object
        internal NanObj FigureObj;
        /// <summary>
        /// Four corners of the area the text occupies, filled by CalcTextBound; HitTest accepts
        /// points inside it as well as inside Bound, and the Total extents include it.
        /// </summary>
        internal XVertex3d[] TextBound = new XVertex3d[4] { new XVertex3d(), new XVertex3d(), new XVertex3d(), new XVertex3d() };

        /// <summary>
        /// Multiplier from the text control's pixel sizes to drawing coordinates: TextBound,
        /// auto-size bounds and WActualH all multiply pixel heights and widths by it, and padding
        /// is divided by it to get pixels.
        /// </summary>
        internal double WPP = 0;

        // line height corresponding to the WPP
        internal double NLineHeight = 0;
        // padding
        internal Thickness NPadding = new Thickness(0, 0, 0, 0);

        /// <summary>
        /// Only matters together with IsAutoSize: the two MoveScale overloads then also scale the
        /// font size and cancel the move when the new size would fall below 1.
        /// </summary>
        internal bool ApplyScaleFactor = true;
        // end Internal members

        // Public members
        /// <summary>
        /// Vertical alignment specifier
        /// </summary>
        public eTextVerticalAlignment VAlign
        {
            // Stored on the text control's own field, so the XML writer and reader and the
            // control's layout code all use the same value.
            get { return RtbTextBox._vAlign; }
            set { RtbTextBox._vAlign = value; }
        }

        /// <summary>
        /// Parent NanObj
        /// </summary>
        public NanObj ParentObj { get; internal set; }

        /// <summary>
        /// Specifies figure type of figure text
        /// </summary>
        public eFigureTextType FigType { get; internal set; }
        /// <summary>
        /// Width of text
        /// </summary>
        public double Width { get { return _width; } }
        /// <summary>
        /// Height of text
        /// </summary>
        public double Height { get { return _height; } }

        /// <summary>
        /// Can edit or not
        /// </summary>
        public bool IsEditable { get; set; } = true;

        /// <summary>
        /// When false, every selection-based getter and setter below selects the whole text first;
        /// BeginEditMode and EndEditMode switch it so that in edit mode the user's own selection is
        /// used.
        /// </summary>
        internal bool InEditMode { get { return _inEditMode; } set { _inEditMode = value; } }

        /// <summary>
        /// Default width
        /// </summary>
        public double DefaultWidth { get; set; } = 100;

        /// <summary>
        /// Default height
        /// </summary>
        public double DefaultHeight { get; set; } = 15;

        /// <summary>
        /// Gets TextSizeUnit.
        /// </summary>
        public double TextSizeUnit { get { return _textSizeUnit; } }

        // is measure text
        public bool IsMeasureText { get; internal set; }

        // is title text
        public bool IsTitleText { get; internal set; }

        /// <summary>
        /// Chooses the layout mode: when true, text changes resize the shape around the text and
        /// scaling changes the font; when false, the size-changed handler moves the control so the
        /// chosen vertical alignment holds.
        /// </summary>
        public bool IsAutoSize { get; set; }
        // Actual height of rich text control
        internal double ActualH { get; set; }
        // Actual height of rich text control with WPP ( WActualH = ActualH * WPP )
        internal double WActualH { get; set; }
        // Previous actual height of rich text control with WPP ( WActualH = ActualH * WPP )
        internal double PrevWActualH { get; set; }
        // Previous text
        internal string PrevText { get; set; } = "";

        // End Public members



        //
        //  constructors & destructor
        //

        // Constructor
        public NanFigureText(eFigureTextType figType = eFigureTextType.Rect)
        {
            // Construct

            _type = eAnnType.FigureText;
            // Type and name are kept in base-class fields.
            _name = "FigureText";

            // The control draws no border or fill of its own; the shape in FigureObj draws them,
            // and the forwarding setters below pass border and fill changes to it.
            RtbTextBox.BorderThickness = new Thickness(0);
            RtbTextBox.IsDrawBorder = false;
            RtbTextBox.IsDrawFill = false;
            // Undo is off on the control.
            RtbTextBox.IsUndoEnabled = false;

            // FigType decides which shape class is created; parallelogram and trapezoid share
            // NanTrapezoid and are told apart by the last argument to Set. A type matching no
            // branch leaves FigureObj null.
            FigType = figType;

            if (FigType == eFigureTextType.Rect)
                FigureObj = new NanRectangle();
            else if (FigType == eFigureTextType.Ellipse)
                FigureObj = new NanEllipse();
            else if (FigType == eFigureTextType.Parallelogram || FigType == eFigureTextType.Trapezoid)
                FigureObj = new NanTrapezoid();
            else if (FigType == eFigureTextType.Diamond)
                FigureObj = new NanDiamond();

            Initialize(RtbTextBox);

            // The control's tag points back to this object, so code that only holds the control
            // can reach its owner.
            NShapeTag tag = new NShapeTag();
            tag.parent = this;
            RtbTextBox.Tag = tag;

            // TextChanged drives auto-size resizing and SizeChanged drives alignment compensation;
            // each handler returns early in the mode it does not serve.
            RtbTextBox.TextChanged += RtbTextBox_TextChanged;
            RtbTextBox.SizeChanged += RtbTextBox_SizeChanged;

            // The tick count names both a folder and the file inside it, e.g. ticks 123 give
            // <temp>\123\123.xaml; the folder is created only when GenerateObjXMLText saves.
            string dtString = DateTime.Now.Ticks.ToString();
            string tempFolderA = Xfn.GetTempPathA();
            string tempFolderB = System.IO.Path.Combine(tempFolderA, dtString);
            string tempFile = System.IO.Path.Combine(tempFolderB, dtString + ".xaml");
            _textFilePath = tempFile;

            // MoveScale returns at once when the object is not scalable, so scaling is switched on
            // here.
            SetScalable(true);
        }
        /// <summary>
        /// Keeps the text's middle or bottom edge in place when the control's height changes
        /// (non-auto-size only), asks the editor to draw this object the first time a height is
        /// known, and records the height in ActualH and WActualH.
        /// </summary>
        private void RtbTextBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Acts only when the sender's string form equals the text control's full type name.
            if (sender.ToString() != "Elnovex.NXDL.NXAnnotation.NAnnotation.NRichEditCtrl")
                return;

            // In auto-size mode the text-changed handler sizes and places the control itself.
            if (IsAutoSize)
                return;

            RichTextBox rtb = sender as RichTextBox;

            // Top
            if (VAlign != eTextVerticalAlignment.Top)
            {
                if (e.HeightChanged)
                {
                    // Example: height going from 20 to 30 gives diff 10; Center moves the top up
                    // by 5 and Bottom moves it up by 10, so the middle or bottom edge stays where
                    // it was.
                    double diff = e.NewSize.Height - e.PreviousSize.Height;
                    // diff equals the new height when the previous height was zero, so the first
                    // layout pass is not treated as growth and the top is left alone.
                    if (diff != rtb.ActualHeight)
                    {
                        double top = Canvas.GetTop(rtb);
                        RotateTransform rt = GetRotateTransform(rtb);
                        if (VAlign == eTextVerticalAlignment.Center)
                        {
                            top -= diff / 2;
                            // Keeps the control's rotation pivot at its vertical middle after the
                            // move.
                            rt.CenterY = rtb.ActualHeight / 2;
                        }
                        else if (VAlign == eTextVerticalAlignment.Bottom)
                        {
                            // Figure height for the Bottom case: the rectangle height, the
                            // ellipse's Y radius (half its height), or the polygon's rendered
                            // height.
                            double height = 0;
                            if (FigType == eFigureTextType.Rect)
                                height = ((FigureObj.ShapeObj as Path).Data as RectangleGeometry).Rect.Height;
                            else if (FigType == eFigureTextType.Ellipse)
                                height = ((FigureObj.ShapeObj as Path).Data as EllipseGeometry).RadiusY;
                            else if (FigType == eFigureTextType.Parallelogram || FigType == eFigureTextType.Trapezoid || FigType == eFigureTextType.Diamond)
                            {
                                height = (FigureObj.ShapeObj as Polygon).ActualHeight;
                            }
                            top -= diff;
                            // Example: a figure height of 100 and a control height of 30 give
                            // CenterY = -50 + 30 = -20.
                            rt.CenterY = -(height / 2) + rtb.ActualHeight;
                        }
                        Canvas.SetTop(rtb, top);
                    }
                }

            }

            // Runs once, on the first layout that gives a real height: it climbs the parents
            // Canvas, Grid and NEditor, checking each by its string form, and asks that editor's
            // drawing canvas to draw this object.
            if (ActualH == 0 && rtb.ActualHeight != 0)
            {
                if (rtb.Parent.ToString() == "System.Windows.Controls.Canvas")
                {
                    Canvas canvasChild = rtb.Parent as Canvas;
                    if (canvasChild.Parent.ToString() == "System.Windows.Controls.Grid")
                    {
                        Grid gridChild = canvasChild.Parent as Grid;
                        if (gridChild.Parent.ToString() == "Elnovex.NXDL.NXAnnotation.NEditor")
                        {
                            (gridChild.Parent as NEditor).CanvasDrawing.DrawChild(this);
                        }
                    }
                }
            }

            // Stored after the compensation so the next call compares against this layout's
            // height.
            ActualH = rtb.ActualHeight;
            // Height of the control in drawing units, e.g. 30 px at WPP 0.5 gives 15; it is also
            // written to XML as ActualHeight.
            WActualH = ActualH * WPP;
        }

        /// <summary>
        /// In auto-size mode, measures the new text, resizes the control and the shape around it,
        /// shifts the control to keep it aligned inside the shape, then resets paragraph line
        /// heights and spacing.
        /// </summary>
        private void RtbTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsAutoSize == false)
                return;

            if (FigureObj == null)
                return;

            // IsLoading is raised by both Load methods, so content loaded from a file, stream or
            // clone does not trigger a resize; an edit with no changes is ignored too.
            if (RtbTextBox.IsLoading || e.Changes.Count == 0)
                return;

            // get autos size
            double width = 0;
            double height = 0;
            // The width and height are in control pixels and include padding, page padding and
            // line gaps.
            GetTextCtrlAutoSize(ref width, ref height);

            if (width <= 0)
                return;

            // check right padding
            double margin = 1;
            // Width the text may wrap in: e.g. width 100 with 5 px padding on each side leaves 100
            // - (5 + 5 + 1) = 89 for PageWidth. A negative result stops the update before anything
            // is changed.
            double widthR = width - (RtbTextBox.Padding.Left + RtbTextBox.Padding.Right + margin);
            if (widthR < 0)
                return;

            RtbTextBox.Document.PageWidth = widthR;
            RtbTextBox.Width = width;
            RtbTextBox.Height = height;

            // The figure size starts equal to the control size; ellipse, diamond and trapezoid
            // shapes widen it below.
            double tw = width;
            double th = height;

            // set position
            double left = Canvas.GetLeft(RtbTextBox);
            double diffLeft = width - RtbTextBox.Width;
            if (RtbTextBox.FlowDirection == FlowDirection.RightToLeft)
            {
                left -= diffLeft;
                Canvas.SetLeft(RtbTextBox, left);
            }

            if (FigType == eFigureTextType.Rect)
            {
                // Keeps the rectangle's origin and only replaces its width and height; an empty
                // rectangle is left as it is.
                Rect rect = (FigureObj as NanRectangle).RectGeo.Rect;
                if (!rect.IsEmpty)
                {
                    rect.Width = tw;
                    rect.Height = th;
                    (FigureObj as NanRectangle).RectGeo.Rect = rect;
                }
            }
            else if (FigType == eFigureTextType.Ellipse)
            {
                // The ellipse is made wider than the text: 70 px of text gives a 100 px ellipse.
                // diffX and diffY are how far the new half-width and half-height differ from the
                // current radii.
                tw = width / 0.7;
                double diffX = tw / 2 - (FigureObj as NanEllipse).EllipseGeo.RadiusX;
                double diffY = th / 2 - (FigureObj as NanEllipse).EllipseGeo.RadiusY;

                // The control moves by 0.3 of the radius change and its rotation centre moves back
                // by the same amount, so the text keeps its position relative to the growing
                // ellipse.
                Canvas.SetLeft(RtbTextBox, left + diffX * (1 - 0.7));
                GetRotateTransform(RtbTextBox).CenterX -= diffX * (1 - 0.7);

                double cx = Canvas.GetLeft(FigureObj.ShapeObj as Path);
                double cy = Canvas.GetTop(FigureObj.ShapeObj as Path);
                // The ellipse path moves by the radius change while its radii are replaced, and
                // its rotation centre is moved back to match.
                cx += diffX;
                cy += diffY;
                (FigureObj as NanEllipse).EllipseGeo.RadiusX = tw / 2;
                (FigureObj as NanEllipse).EllipseGeo.RadiusY = th / 2;
                Canvas.SetLeft(FigureObj.ShapeObj as Path, cx);
                Canvas.SetTop(FigureObj.ShapeObj as Path, cy);

                RotateTransform rtFigure = FigureObj.GetRotateTransform(FigureObj.ShapeObj);
                rtFigure.CenterX -= diffX;
                rtFigure.CenterY -= diffY;
            }
            else if (FigType == eFigureTextType.Parallelogram || FigType == eFigureTextType.Trapezoid || FigType == eFigureTextType.Diamond)
            {
                // A polygon with no points cannot be resized, and returning here also skips the
                // paragraph line-height pass at the end.
                if ((FigureObj.ShapeObj as Polygon).Points.Count == 0)
                    return;

                // Figure width from text width: a diamond divides by 0.7, a trapezoid or
                // parallelogram by 0.6, e.g. 60 px of text gives 100 px.
                if (FigType == eFigureTextType.Diamond)
                    tw = width / 0.7;
                else
                    tw = width / 0.6;

                // Axis extents of the current polygon; their middle (cx2, cy2) is the pivot used
                // to rotate points in and back out below.
                double figMinX = (FigureObj.ShapeObj as Polygon).Points.Min((t) => { return t.X; });
                double figMaxX = (FigureObj.ShapeObj as Polygon).Points.Max((t) => { return t.X; });
                double figMinY = (FigureObj.ShapeObj as Polygon).Points.Min((t) => { return t.Y; });
                double figMaxY = (FigureObj.ShapeObj as Polygon).Points.Max((t) => { return t.Y; });
                double cx2 = (figMinX + figMaxX) / 2;
                double cy2 = (figMinY + figMaxY) / 2;
                // bt holds the polygon's corners, rotated about the pivot when the figure has a
                // rotation; its width gives the current figure width.
                XVertex3d[] bt = new XVertex3d[4];
                for (int i = 0; i < (FigureObj.ShapeObj as Polygon).Points.Count; i++)
                {
                    bt[i] = new XVertex3d((FigureObj.ShapeObj as Polygon).Points[i].X, (FigureObj.ShapeObj as Polygon).Points[i].Y, 0);

                    if (FigureObj.RotateAngle != 0 && FigureObj.RotateAngle != 360)
                        bt[i] = Nan.RotatePoint(bt[i], cx2, cy2, RotateAngle);
                }

                double btW = bt.Max((t) => { return t.x; }) - bt.Min((t) => { return t.x; });
                // Positive when the figure must grow, e.g. a new width of 100 against a current 80
                // gives 20.
                double diffX = tw - btW;

                if (FigType == eFigureTextType.Diamond)
                {
                    // The control moves right by part of the growth: for diffX 20, a diamond
                    // shifts it by 20 * 0.3 / 2 = 3 and a trapezoid by 20 * 0.4 / 2 = 4; the
                    // rotation centre moves back by the same amount.
                    Canvas.SetLeft(RtbTextBox, left + diffX * (1 - 0.7) / 2);
                    GetRotateTransform(RtbTextBox).CenterX -= diffX * (1 - 0.7) / 2;
                }
                else
                {
                    Canvas.SetLeft(RtbTextBox, left + diffX * 0.4 / 2);
                    GetRotateTransform(RtbTextBox).CenterX -= diffX * 0.4 / 2;
                }

                // A new axis-aligned box tw by th is built from the rotated corners' minimum
                // point, in the corner order (minX,minY), (maxX,minY), (maxX,maxY), (minX,maxY).
                figMinX = bt.Min((t) => { return t.x; });
                figMinY = bt.Min((t) => { return t.y; });
                figMaxX = figMinX + tw;
                figMaxY = figMinY + th;

                bt[0] = new XVertex3d(figMinX, figMinY, 0);
                bt[1] = new XVertex3d(figMaxX, figMinY, 0);
                bt[2] = new XVertex3d(figMaxX, figMaxY, 0);
                bt[3] = new XVertex3d(figMinX, figMaxY, 0);

                // The shape class turns the box into its own outline; the trapezoid call gets 0 as
                // its extra argument.
                XVertex3d[] vt = null;
                if (FigType == eFigureTextType.Diamond)
                    vt = (FigureObj as NanDiamond).CalcVertices(bt);
                else
                    vt = (FigureObj as NanTrapezoid).CalcVertices(bt, 0);

                for (int i = 0; i < vt.Length; i++)
                {
                    // The outline is rotated back by the negative angle about the pivot taken from
                    // the old polygon, before replacing the polygon's points.
                    vt[i] = Nan.RotatePoint(vt[i], cx2, cy2, -RotateAngle);
                }

                (FigureObj.ShapeObj as Polygon).Points.Clear();
                for (int i = 0; i < vt.Length; i++)
                {
                    (FigureObj.ShapeObj as Polygon).Points.Add(new System.Windows.Point(vt[i].x, vt[i].y));
                }
            }

            // line height
            for (int p = 0; p < RtbTextBox.Document.Blocks.Count; p++)
            {
                Block block = RtbTextBox.Document.Blocks.ElementAt(p);
                if (block == null)
                    continue;

                block.LineHeight = 0.0034;
                if (p < RtbTextBox.Document.Blocks.Count - 1)
                    block.Margin = new Thickness(0, 0, 0, RtbTextBox.Document.LineHeight);
                else
                    block.Margin = new Thickness(0);
            }

        }

        private bool _disposed;

        /// <summary>
        /// Records disposal in a flag and leaves the rest to the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Create shallow copy of NanFigureText
        /// </summary>
        /// <returns>New NanFigureText instance</returns>
        protected override NanObj CreateClone()
        { return new NanFigureText(); }

        /// <summary>
        /// Clone current object
        /// </summary>
        /// <returns>New object instance of current object</returns>
        public override object Clone()
        {
            // Deep copy: the base clone, an independently cloned shape, the control's data, the
            // member fields, the content through an in-memory XAML stream, per-run tags and a
            // fresh copy of TextBound, then range and size are recomputed from the copied bound.
            NanFigureText ret = (NanFigureText)base.Clone();

            // The shape is cloned so moving the copy does not move the original's figure.
            ret.FigureObj = (NanObj)FigureObj.Clone();

            RtbTextBox.CloneData(ref ret.RtbTextBox);

            // set member
            ret.FigType = FigType;
            ret.IsEditable = IsEditable;
            ret.IsTitleText = IsTitleText;
            ret._textColor = _textColor;
            ret._textSizeUnit = TextSizeUnit;
            ret.WPP = WPP;
            ret.NLineHeight = NLineHeight;
            ret.NPadding = NPadding;
            ret.IsMeasureText = IsMeasureText;
            ret.IsAutoSize = IsAutoSize;
            ret.WActualH = WActualH;
            ret.PrevWActualH = PrevWActualH;

            // load tag
            Stream stream = Save();
            // Save leaves the stream positioned after the written data, so it is rewound before
            // loading; a null stream makes Load return false and the tag copy is skipped.
            if (stream != null)
                stream.Position = 0;
            if (ret.Load(stream))
            {
                // Run tags (font counts written into the FontCount XML list) are copied by
                // position, only when both documents have the same number of blocks and, per
                // paragraph, the same number of inlines.
                if (RtbTextBox.Document.Blocks.Count == ret.RtbTextBox.Document.Blocks.Count)
                {
                    for (int i = 0; i < RtbTextBox.Document.Blocks.Count; i++)
                    {
                        Block block1 = RtbTextBox.Document.Blocks.ElementAt(i);
                        Block block2 = ret.RtbTextBox.Document.Blocks.ElementAt(i);

                        // Only paragraph pairs carry run tags; other block types are skipped.
                        if (block1 is Paragraph && block2 is Paragraph)
                        {
                            if ((block1 as Paragraph).Inlines.Count == (block2 as Paragraph).Inlines.Count)
                            {
                                for (int j = 0; j < (block1 as Paragraph).Inlines.Count; j++)
                                {
                                    Inline inline1 = (block1 as Paragraph).Inlines.ElementAt(j);
                                    Inline inline2 = (block2 as Paragraph).Inlines.ElementAt(j);

                                    if (inline1 != null && inline2 != null)
                                        inline2.Tag = inline1.Tag;
                                }
                            }
                        }
                    }
                }
            }

            // TextBound
            for (int i = 0; i < TextBound.Length; i++)
            {
                // New vertices, so the copy's TextBound does not share objects with this one.
                ret.TextBound[i] = new XVertex3d(TextBound[i]);
            }

            // Recomputed from the Bound the base clone produced.
            ret.CalcRange();
            ret.CalcSize();

            return ret;
        }

        // for main Text

        private void Save(string _fileName, NRichEditCtrl rtb)
        {
            // FileMode.Create replaces any existing file; when the range cannot be saved as XAML,
            // an empty file is left behind.
            using (FileStream savefs = new FileStream(_fileName, FileMode.Create))
            {
                TextRange range = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
                if (range.CanSave(DataFormats.Xaml))
                {
                    range.Save(savefs, DataFormats.Xaml);
                }
                savefs.Close();
            }
        }

        private void Load(string _fileName, NRichEditCtrl rtb)
        {
            // IsLoading stops the auto-size handler from reacting while content is replaced; a
            // missing file leaves the current content and only toggles the flag.
            rtb.IsLoading = true;
            if (System.IO.File.Exists(_fileName))
            {
                using (FileStream loadfs = new FileStream(_fileName, FileMode.OpenOrCreate))
                {
                    TextRange range = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
                    if (range.CanLoad(DataFormats.Xaml))
                    {
                        range.Load(loadfs, DataFormats.Xaml);
                    }
                    loadfs.Close();
                }

            }
            rtb.IsLoading = false;
        }

        /// <summary>
        /// True when path, once resolved to a full path, lies under baseDir; an empty baseDir
        /// stands for the current directory.
        /// </summary>
        private static bool IsPathInsideFolder(string baseDir, string path)
        {
            string baseFull = System.IO.Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            string separator = System.IO.Path.DirectorySeparatorChar.ToString();
            // The trailing separator stops a sibling folder sharing a prefix from matching: base
            // C:\doc does not contain C:\docs\a.xaml.
            if (!baseFull.EndsWith(separator))
                baseFull += separator;

            string fullPath = System.IO.Path.GetFullPath(path);
            // The prefix test ignores case. Example: base C:\doc and path C:\doc\Datas\1.xaml give
            // true, while C:\doc\..\x.xaml resolves to C:\x.xaml and gives false.
            return fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Writes the whole document as XAML into a new memory stream and returns it unrewound; any
        /// exception while saving returns null instead.
        /// </summary>
        private Stream Save()
        {
            Stream memStream = new MemoryStream();

            TextRange range = new TextRange(RtbTextBox.Document.ContentStart, RtbTextBox.Document.ContentEnd);
            try
            {
                if (range.CanSave(DataFormats.Xaml))
                {
                    range.Save(memStream, DataFormats.Xaml);
                }
            }
            catch (Exception)
            {
                return null;
            }

            return memStream;
        }

        /// <summary>
        /// Replaces the whole document from a XAML stream; returns false for a null stream or when
        /// loading throws, and true otherwise, including when the range reports it cannot load
        /// XAML.
        /// </summary>
        private bool Load(Stream inputStream)
        {
            if (inputStream == null)
                return false;

            TextRange range = new TextRange(RtbTextBox.Document.ContentStart, RtbTextBox.Document.ContentEnd);

            try
            {
                RtbTextBox.IsLoading = true;
                if (range.CanLoad(DataFormats.Xaml))
                {
                    range.Load(inputStream, DataFormats.Xaml);
                }
            }
            catch (Exception)
            {
                RtbTextBox.IsLoading = false;
                return false;
            }
            RtbTextBox.IsLoading = false;

            return true;
        }
        // end for main text

        // set bound for inside shape and NanObject
        protected void SetBound()
        {
            for (int i = 0; i < FigureObj.Bound.Length; i++)
            {
                Bound[i].x = FigureObj.Bound[i].x;
                Bound[i].y = FigureObj.Bound[i].y;
                Bound[i].z = FigureObj.Bound[i].z;
            }
        }

        /// <summary>
        /// Applies a full bound from outside: the shape first, then the copy into Bound, then range
        /// and size, in the order the rest of the class keeps.
        /// </summary>
        internal void SetBoundFromOutside(XVertex3d[] bound)
        {
            SetFigureBound(bound);

            SetBound();
            CalcRange();
            CalcSize();
        }

        // set bound for inside shape
        protected void SetFigureBound(XVertex3d[] bound)
        {
            // A null bound or one without exactly four corners is ignored.
            if (bound == null || bound.Length != 4)
                return;

            for (int i = 0; i < bound.Length; i++)
            {
                FigureObj.Bound[i].x = bound[i].x;
                FigureObj.Bound[i].y = bound[i].y;
                FigureObj.Bound[i].z = bound[i].z;
            }

            // After new corners, each shape recomputes its range and size; trapezoids and diamonds
            // first rebuild their outline points from the corners with CalcVertices.
            if (FigType == eFigureTextType.Rect)
            {
                (FigureObj as NanRectangle).CalcRange();
                (FigureObj as NanRectangle).CalcSize();
            }
            else if (FigType == eFigureTextType.Ellipse)
            {
                (FigureObj as NanEllipse).CalcRange();
                (FigureObj as NanEllipse).CalcSize();
            }
            else if (FigType == eFigureTextType.Parallelogram || FigType == eFigureTextType.Trapezoid)
            {
                (FigureObj as NanTrapezoid).CalcVertices();
                (FigureObj as NanTrapezoid).CalcRange();
                (FigureObj as NanTrapezoid).CalcSize();
            }
            else if (FigType == eFigureTextType.Diamond)
            {
                (FigureObj as NanDiamond).CalcVertices();
                (FigureObj as NanDiamond).CalcRange();
                (FigureObj as NanDiamond).CalcSize();
            }
        }

        /// <summary>
        /// Rebuilds the figure from two opposite corners with the rotation reset to 0; a
        /// parallelogram passes true and a trapezoid false to the shared trapezoid class.
        /// </summary>
        public void Set(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            base.SetRotateAngle(0);
            if (FigType == eFigureTextType.Rect)
            {
                (FigureObj as NanRectangle).Set(x1, y1, z1, x2, y2, z2);
            }
            else if (FigType == eFigureTextType.Ellipse)
            {
                (FigureObj as NanEllipse).Set(x1, y1, z1, x2, y2, z2);
            }
            else if (FigType == eFigureTextType.Parallelogram)
            {
                (FigureObj as NanTrapezoid).Set(x1, y1, z1, x2, y2, z2, true);
            }
            else if (FigType == eFigureTextType.Trapezoid)
            {
                (FigureObj as NanTrapezoid).Set(x1, y1, z1, x2, y2, z2, false);
            }
            else if (FigType == eFigureTextType.Diamond)
            {
                (FigureObj as NanDiamond).Set(x1, y1, z1, x2, y2, z2);
            }

            SetBound();
            CalcRange();
            CalcSize();
        }

        public override void CalcRange()
        {
            // Starts from the extreme doubles so the first vertex sets every bound; a null vertex
            // stops the loop, leaving the range from the vertices before it and skipping the
            // figure's own range.
            MinX = MinY = MinZ = double.MaxValue;
            MaxX = MaxY = MaxZ = double.MinValue;

            for (int i = 0; i < Bound.Length; i++)
            {
                XVertex3d t = Bound[i];
                if (t == null)
                    return;

                MinX = t.x < MinX ? t.x : MinX;
                MinY = t.y < MinY ? t.y : MinY;
                MinZ = t.z < MinZ ? t.z : MinZ;
                MaxX = t.x > MaxX ? t.x : MaxX;
                MaxY = t.y > MaxY ? t.y : MaxY;
                MaxZ = t.z > MaxZ ? t.z : MaxZ;
            }

            // The figure's range is refreshed too, because code such as the auto-size rebounding
            // uses FigureObj.MinX and related values as its rotation pivot.
            FigureObj.CalcRange();
        }

        internal void CalcSize()
        {
            // Edge lengths, not extents: corners (0,0), (3,4) for vertices 0 and 1 give a width of
            // 5 even though the edge is slanted.
            _width = Math.Sqrt(Math.Pow(Bound[0].x - Bound[1].x, 2) + Math.Pow(Bound[0].y - Bound[1].y, 2));
            _height = Math.Sqrt(Math.Pow(Bound[0].x - Bound[3].x, 2) + Math.Pow(Bound[0].y - Bound[3].y, 2));
        }

        /// <summary>
        /// Fills TextBound from a corner list whose y values decrease downward: x values come from
        /// the corners, and the text height is ActualHeight * WPP measured from the top edge (Top),
        /// centred on the middle of Bound[0] and Bound[2] (Center), or up from the bottom edge
        /// (Bottom).
        /// </summary>
        private void CalcTextBoundByVAlign(XVertex3d[] rectBound)
        {
            // left, top
            if (VAlign == eTextVerticalAlignment.Top)
            {
                TextBound[0].x = rectBound[0].x;
                TextBound[0].y = rectBound[0].y;

                TextBound[1].x = rectBound[1].x;
                TextBound[1].y = rectBound[1].y;

                TextBound[2].x = rectBound[2].x;
                // Example: top y 100, control height 20 px, WPP 0.5 gives a text bottom at 100 -
                // 10 = 90.
                TextBound[2].y = TextBound[0].y - RtbTextBox.ActualHeight * WPP;

                TextBound[3].x = rectBound[3].x;
                TextBound[3].y = TextBound[2].y;
            }
            // left, center
            else if (VAlign == eTextVerticalAlignment.Center)
            {
                double centerY = (Bound[0].y + Bound[2].y) / 2;
                TextBound[0].x = rectBound[0].x;
                TextBound[0].y = centerY + RtbTextBox.ActualHeight / 2 * WPP;
                TextBound[1].x = rectBound[1].x;
                TextBound[1].y = TextBound[0].y;
                TextBound[2].x = rectBound[2].x;
                TextBound[2].y = centerY - RtbTextBox.ActualHeight / 2 * WPP;
                TextBound[3].x = rectBound[3].x;
                TextBound[3].y = TextBound[2].y;
            }
            // left, bottom
            else if (VAlign == eTextVerticalAlignment.Bottom)
            {
                TextBound[0].x = rectBound[0].x;
                TextBound[0].y = rectBound[2].y + RtbTextBox.ActualHeight * WPP;

                TextBound[1].x = rectBound[1].x;
                TextBound[1].y = TextBound[0].y;

                TextBound[2].x = rectBound[2].x;
                TextBound[2].y = rectBound[2].y;

                TextBound[3].x = rectBound[3].x;
                TextBound[3].y = rectBound[3].y;
            }

        }
        /// <summary>
        /// Calculate TextBound.
        /// </summary>
        internal void CalcTextBound()
        {
            // With no rotation, TextBound is laid out on Bound directly; otherwise Bound is
            // unrotated about the range centre, the text box is laid out there, and its corners
            // are rotated back.
            if (RotateAngle == 0)
            {
                CalcTextBoundByVAlign(Bound);
            }
            else
            {
                double cx = (MinX + MaxX) / 2;
                double cy = (MinY + MaxY) / 2;
                XVertex3d p = null;
                XVertex3d[] no_rot_bt = new XVertex3d[4] { new XVertex3d(), new XVertex3d(), new XVertex3d(), new XVertex3d() };
                for (int i = 0; i < Bound.Length; i++)
                {
                    XVertex3d t = Bound[i];
                    if (t != null)
                    {
                        p = Nan.RotatePoint(t, cx, cy, -RotateAngle);
                        no_rot_bt[i].x = p.x;
                        no_rot_bt[i].y = p.y;
                    }
                }

                // calculate text bound
                CalcTextBoundByVAlign(no_rot_bt);

                foreach (XVertex3d t in TextBound)
                {
                    if (t != null)
                    {
                        p = Nan.RotatePoint(t, cx, cy, RotateAngle);
                        t.x = p.x;
                        t.y = p.y;
                    }
                }
            }

            // The Total extents start from this object's range and grow to cover TextBound; a null
            // TextBound vertex stops the loop and leaves them partly extended.
            CalcRange();
            TotalMinX = MinX;
            TotalMinY = MinY;
            TotalMaxX = MaxX;
            TotalMaxY = MaxY;

            foreach (XVertex3d t in TextBound)
            {
                if (t == null)
                    return;

                TotalMinX = t.x < TotalMinX ? t.x : TotalMinX;
                TotalMinY = t.y < TotalMinY ? t.y : TotalMinY;
                TotalMaxX = t.x > TotalMaxX ? t.x : TotalMaxX;
                TotalMaxY = t.y > TotalMaxY ? t.y : TotalMaxY;
            }
        }

        /// <summary>
        /// Keeps vertex 0 and derives the others from the control's rendered size in drawing units;
        /// vertex 3 keeps its own x, and the figure width is widened for non-rectangular shapes.
        /// </summary>
        private void CalcBoundByRichTextBoxSize(ref XVertex3d[] rectBound)
        {
            double width = GetFigureWidthByRichTextBoxWidth(RtbTextBox.ActualWidth);

            rectBound[1].x = rectBound[0].x + width * WPP;
            rectBound[2].x = rectBound[1].x;
            rectBound[2].y = rectBound[0].y - RtbTextBox.ActualHeight * WPP;
            rectBound[3].y = rectBound[2].y;
        }

        /// <summary>
        /// Example: a 70 px control needs a 100 px ellipse or diamond (70 / 0.7); a 60 px control
        /// needs a 100 px trapezoid or parallelogram (60 / 0.6); a rectangle keeps 70.
        /// </summary>
        internal double GetFigureWidthByRichTextBoxWidth(double w)
        {
            double width = w;
            if (FigType == eFigureTextType.Ellipse || FigType == eFigureTextType.Diamond)
                width = w / 0.7;
            else if (FigType == eFigureTextType.Parallelogram || FigType == eFigureTextType.Trapezoid)
                width = w / 0.6;
            return width;
        }

        /// <summary>
        /// Calculate bound of figure text if figure text is set as auto size.
        /// </summary>
        internal void CalcBoundAutoSize()
        {
            // Same unrotate, resize, rotate-back pattern as CalcTextBound, but the result becomes
            // Bound itself; afterwards range and size are refreshed and the new corners are pushed
            // into the shape.
            if (RotateAngle == 0)
            {
                CalcBoundByRichTextBoxSize(ref _bound);
            }
            else
            {
                double cx = (MinX + MaxX) / 2;
                double cy = (MinY + MaxY) / 2;
                XVertex3d p = null;
                XVertex3d[] no_rot_bt = new XVertex3d[4] { new XVertex3d(), new XVertex3d(), new XVertex3d(), new XVertex3d() };
                for (int i = 0; i < Bound.Length; i++)
                {
                    XVertex3d t = Bound[i];
                    if (t != null)
                    {
                        p = Nan.RotatePoint(t, cx, cy, -RotateAngle);
                        no_rot_bt[i].x = p.x;
                        no_rot_bt[i].y = p.y;
                    }
                }

                // calculate text bound
                CalcBoundByRichTextBoxSize(ref no_rot_bt);

                for (int i = 0; i < no_rot_bt.Length; i++)
                {
                    XVertex3d t = no_rot_bt[i];
                    if (t != null)
                    {
                        p = Nan.RotatePoint(t, cx, cy, RotateAngle);
                        Bound[i].x = p.x;
                        Bound[i].y = p.y;
                    }
                }
            }

            CalcRange();
            CalcSize();
            SetFigureBound(Bound);
        }

        /// <summary>
        /// Create a new System.Windows.Media.FormattedText from input text and rich text ctrl property.
        /// It is only for system fonts (not application embedded fonts).
        /// It can calculate the width and the height of the text to use FormattedText.
        /// </summary>
        /// <param name="text">input text</param>
        /// <param name="fontsize">specifies font size of text. if it is not specified, RtbTextBox._fontsize_pixel is used.</param>
        /// <returns>new System.Windows.Media.FormattedText from input text and rich text ctrl property</returns>
        internal FormattedText GetFormattedText(string text = "", double fontsize = -1)
        {
            // The text defaults to the whole document; a non-empty argument replaces it, which
            // GetTextCtrlAutoSize uses to measure a single "a".
            TextRange textRange = new TextRange(RtbTextBox.Document.ContentStart, RtbTextBox.Document.ContentEnd);

            string strText = textRange.Text;
            if (!string.IsNullOrEmpty(text))
            {
                strText = text;
            }

            // A positive fontsize argument overrides the control's stored pixel size.
            double fs = RtbTextBox._fontsize_pixel;
            if (fontsize > 0)
            {
                fs = fontsize;
            }

            FlowDirection flowDirection = RtbTextBox.Document.FlowDirection;
            FontFamily fontfamily = RtbTextBox.GetFontFamily();
            // Style and weight are read over the whole text range, and the typeface uses the
            // document's stretch.
            FontStyle fontstyle = RtbTextBox.GetFontStyle(textRange);
            FontWeight fontweight = RtbTextBox.GetFontWeight(textRange);
            Brush foreground = RtbTextBox.Document.Foreground;

            Typeface typeface = new Typeface(fontfamily, fontstyle, fontweight, RtbTextBox.Document.FontStretch);

            // Measured at a pixels-per-dip of 1, so the sizes come out in the control's own
            // pixels.
            FormattedText formattedText =
                new FormattedText(
                    strText,
                    System.Globalization.CultureInfo.CurrentCulture,
                    flowDirection,
                    typeface,
                    fs,
                    foreground,
                    1);

            return formattedText;
        }

        /// <summary>
        /// Gets FormattedText size from specified width for width and specified height for height.
        /// FormattedText width and height are calculated from NPadding and Document PagePadding property.
        /// </summary>
        internal void GetFormattedTextSize(ref double width, ref double height)
        {
            // Inverse of GetTextCtrlAutoSize: from a control size it removes padding, page
            // padding, the constant 2 and any line gaps, leaving the area the text itself fills. A
            // positive width or height argument replaces the control's Width or Height.
            double w = RtbTextBox.Width;
            double h = RtbTextBox.Height;

            if (width > 0)
            {
                w = width;
            }
            if (height > 0)
            {
                h = height;
            }

            string text = GetText();

            double lineHeight = 0;
            // With n lines of text, n - 1 gaps are added, each a validated line height plus
            // 0.0034; with 3 lines that is 2 gaps.
            int nNewLineCount = Nan.GetNewLineCountInText(text);
            if (nNewLineCount > 1)
            {
                double selectedLineHeight = NLineHeight * ThickUnit / WPP;
                selectedLineHeight = Nan.GetValidLineHeight(selectedLineHeight);
                lineHeight = (nNewLineCount - 1) * selectedLineHeight;
                lineHeight += (nNewLineCount - 1) * 0.0034;
            }

            // NPadding is kept in thickness units and is converted to pixels with ThickUnit / WPP;
            // negative results count as zero.
            double left = NPadding.Left * ThickUnit / WPP;
            double right = NPadding.Right * ThickUnit / WPP;
            double top = NPadding.Top * ThickUnit / WPP;
            double bottom = NPadding.Bottom * ThickUnit / WPP;

            if (left < 0) left = 0;
            if (right < 0) right = 0;
            if (top < 0) top = 0;
            if (bottom < 0) bottom = 0;

            width = w - (left + right + RtbTextBox.Document.PagePadding.Left + RtbTextBox.Document.PagePadding.Right + 2);
            height = h - (top + bottom + RtbTextBox.Document.PagePadding.Top + RtbTextBox.Document.PagePadding.Bottom + 2 + lineHeight);
        }

        /// <summary>
        /// Calculate text control size automatically.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="fontSize">If it is not specified, RtbTextBox._fontsize_pixel is used.</param>
        internal void GetTextCtrlAutoSize(ref double width, ref double height, double fontSize = -1)
        {
            // Computes the control size needed to show the current text at font size fs: the
            // measured text plus padding, page padding, a constant 2 pixels and line gaps.
            string strText = GetText();
            double fs = RtbTextBox._fontsize_pixel;
            if (fontSize > 0)
            {
                fs = fontSize;
            }

            // get default size
            FormattedText defaultFormattedText = GetFormattedText("a", fs);

            // get for using text
            FormattedText formattedText = GetFormattedText(strText, fs);

            double w = 0;
            double h = 0;

            // Empty text is sized as one "a", so an empty box keeps a usable size; non-empty text
            // gets one extra "a" of width as room after the last character.
            if (strText.Length == 0)
            {
                w = defaultFormattedText.Width;
                h = defaultFormattedText.Height;
            }
            else
            {
                w = formattedText.Width + defaultFormattedText.Width;
                h = formattedText.Height;
            }

            // line height
            double lineHeight = 0;
            int nNewLineCount = Nan.GetNewLineCountInText(strText);
            if (nNewLineCount > 1)
            {
                double selectedLineHeight = NLineHeight * ThickUnit / WPP;
                selectedLineHeight = Nan.GetValidLineHeight(selectedLineHeight);
                lineHeight = (nNewLineCount - 1) * selectedLineHeight;
                lineHeight += (nNewLineCount - 1) * 0.0034;
            }

            double left = NPadding.Left * ThickUnit / WPP;
            double right = NPadding.Right * ThickUnit / WPP;
            double top = NPadding.Top * ThickUnit / WPP;
            double bottom = NPadding.Bottom * ThickUnit / WPP;

            if (left < 0) left = 0;
            if (right < 0) right = 0;
            if (top < 0) top = 0;
            if (bottom < 0) bottom = 0;

            // Example: text 50 px wide, an "a" 7 px wide, no padding and page padding 5 on each
            // side give 50 + 7 + 0 + 0 + 5 + 5 + 2 = 69.
            width = w + left + right +
                    RtbTextBox.Document.PagePadding.Left +
                    RtbTextBox.Document.PagePadding.Right + 2;
            height = h + top + bottom +
                    RtbTextBox.Document.PagePadding.Top +
                    RtbTextBox.Document.PagePadding.Bottom + 2 + lineHeight;
        }

        #region text functions

        /// <summary>
        /// Specifies whether a border figure is drawn
        /// </summary>
        /// <param name="draw">'true', draw inside figure itself</param>
        public override void SetIsDrawBorder(bool draw)
        {
            // Border and fill flags are set both on this object and on the shape that does the
            // drawing.
            base.SetIsDrawBorder(draw);
            FigureObj.SetIsDrawBorder(draw);
        }

        /// <summary>
        /// Specifies whether a solid figure is drawn
        /// </summary>
        /// <param name="draw">'true', draw inside figure itself</param>
        public override void SetIsDrawFill(bool draw)
        {
            base.SetIsDrawFill(draw);
            FigureObj.SetIsDrawFill(draw);
        }


        /// <summary>
        /// Specifies Whether text is all bold
        /// </summary>
        /// <param name="flag">'true', text is all bold</param>
        public void SetBoldAll(bool flag)
        {
            // The same SetSelectionBold call both sets and clears bold, so it is only called when
            // the current state differs from the requested one; the other three All methods follow
            // the same pattern.
            if (flag)
            {
                if (!SelectionIsBold())
                {
                    SetSelectionBold();
                }
            }
            else
            {
                if (SelectionIsBold())
                {
                    SetSelectionBold();
                }
            }
        }

        /// <summary>
        /// Specifies Whether text is all italic
        /// </summary>
        /// <param name="flag">'true', text is all italic</param>
        public void SetItalicAll(bool flag)
        {
            if (flag)
            {
                if (!SelectionIsItalic())
                {
                    SetSelectionItalic();
                }
            }
            else
            {
                if (SelectionIsItalic())
                {
                    SetSelectionItalic();
                }
            }
        }

        /// <summary>
        /// Specifies Whether text is all Underline
        /// </summary>
        /// <param name="flag">'true', text is all Underline</param>
        public void SetUnderlineAll(bool flag)
        {
            if (flag)
            {
                if (!SelectionIsUnderline())
                {
                    SetSelectionUnderline();
                }
            }
            else
            {
                if (SelectionIsUnderline())
                {
                    SetSelectionUnderline();
                }
            }
        }

        /// <summary>
        /// Specifies Whether text is all strikethrough
        /// </summary>
        /// <param name="flag">'true', text is all strikethrough</param>
        public void SetStrikethroughAll(bool flag)
        {
            if (flag)
            {
                if (!SelectionIsStrikethrough())
                {
                    SetSelectionStrikethrough();
                }
            }
            else
            {
                if (SelectionIsStrikethrough())
                {
                    SetSelectionStrikethrough();
                }
            }
        }

        /// <summary>
        /// Gets the text
        /// </summary>
        /// <returns>Returns the text</returns>
        public string GetText()
        {
            return RtbTextBox.GetText();
        }

        /// <summary>
        /// Sets the text
        /// </summary>
        /// <param name="strText">The text</param>
        public void SetText(string strText)
        {
            RtbTextBox.SetText(strText);
        }

        /// <summary>
        /// Sets title text.
        /// Note : it is contained in a XPS-document
        /// </summary>
        /// <param name="paragraphs">The text</param>
        public void SetTitleText(string[] paragraphs)
        {
            // Marks the object as a title, loads the paragraphs, reapplies the control's stored
            // font, colour, style and alignment to the whole text, and then enlarges the first
            // run.
            IsTitleText = true;

            RtbTextBox.SetTitleText(paragraphs);

            // Select all
            RtbTextBox.SelectAll();
            SetSelectionFontFamily(RtbTextBox._fontFamily);
            SetSelectionFontSize(RtbTextBox._fontCount, RtbTextBox._fontsize_pixel, WPP);
            // A solid style sets colour and opacity; any other style sets pattern fore colour,
            // back colour and fill style.
            if (TextStyle == eFillStyle.Solid)
            {
                SetSelectionFontSolidColor(TextColor);
                SetSelectionFontSolidOpacity(TextOpacity);
            }
            else
            {
                SetSelectionFontPatternForeColor(TextColor);
                SetSelectionFontPatternBackColor(TextBackColor);
                SetSelectionFontPatternFillStyle(TextStyle);
            }
            SetBoldAll(RtbTextBox._bold);
            SetItalicAll(RtbTextBox._italic);
            SetUnderlineAll(RtbTextBox._underline);
            SetStrikethroughAll(RtbTextBox._strikethrough);
            SetSelectionHAlignment(RtbTextBox._hAlign);

            if (RtbTextBox.Document.Blocks.Count > 0 && (RtbTextBox.Document.Blocks.ElementAt(0) as Paragraph)?.Inlines.Count > 0)
            {
                Run run = (RtbTextBox.Document.Blocks.ElementAt(0) as Paragraph)?.Inlines.ElementAt(0) as Run;

                // Title run size: with font count 10 and pixel size 20, fs = 12 and the size
                // becomes 12 * (20 / 10) = 24 before validation; the count 12 goes into the run's
                // tag for the FontCount list.
                double fs = RtbTextBox._fontCount + _diffTitleTextFontSize;
                double validFontSize = fs * (RtbTextBox._fontsize_pixel / RtbTextBox._fontCount);
                validFontSize = Nan.GetValidFontSize(validFontSize);
                run.FontSize = validFontSize;
                run.Tag = fs;
            }
        }

        /// <summary>
        /// Checks if selection text is bold
        /// </summary>
        /// <returns>Returns true, if text is bold</returns>
        public bool SelectionIsBold()
        {
            // Outside edit mode the whole text is selected first, so this query and every other
            // selection method here act on all of the text; in edit mode they act on the user's
            // selection.
            if (!InEditMode)
            {
                RtbTextBox.SelectAll();
            }
            return RtbTextBox.SelectionIsBold();
        }

        /// <summary>
        /// Sets selection bold text
        /// </summary>
        public void SetSelectionBold()
        {
            if (!InEditMode)
            {
                RtbTextBox.SelectAll();
            }
            RtbTextBox.SetSelectionBold();
        }

        /// <summary>
        /// Checks if selection text is Italic
        /// </summary>
        /// <returns>Returns true, if text is italic</returns>
        public bool SelectionIsItalic()
        {
            if (!InEditMode)
            {
                RtbTextBox.SelectAll();
            }
            return RtbTextBox.SelectionIsItalic();
        }

        /// <summary>
        /// Sets selection italic text
        /// </summary>
        public void SetSelectionItalic()
        {
            if (!InEditMode)
            {
                RtbTextBox.SelectAll();
            }
            RtbTextBox.SetSelectionItalic();
        }

        /// <summary>
        /// Checks if selection text is Underline
        /// </summary>
        /// <returns>Returns true, if text is Underline</returns>
        public bool SelectionIsUnderline()
        {
            if (!InEditMode)
            {
                RtbTextBox.SelectAll();
            }
            return RtbTextBox.SelectionIsUnderline();
        }

        /// <summary>
        /// Sets selection Underline text
        /// </summary>
        public void SetSelectionUnderline()
        {
            if (!InEditMode)
            {
                RtbTextBox.SelectAll();
            }
            RtbTextBox.SetSelectionUnderline();
        }

        /// <summary>
        /// Checks if selection text is Strikethrough
        /// </summary>
        /// <returns>Returns true, if text is Strikethrough</returns>
        public bool SelectionIsStrikethrough()
        {
            if (!InEditMode)
            {
                RtbTextBox.SelectAll();
            }
            return RtbTextBox.SelectionIsStrikethrough();
        }

        /// <summary>
        /// Sets selection Strikethrough text
        /// </summary>
        public void SetSelectionStrikethrough()
        {
            if (!InEditMode)
            {
                RtbTextBox.SelectAll();
            }
            RtbTextBox.SetSelectionStrikethrough();
        }


        /// <summary>
        /// Checks if selection text is aligned left
        /// </summary>
        /// <returns>Returns true, if text is left-aligned</returns>
        public bool ParagraphIsLeft()
        {
            if (!InEditMode)
            {
                RtbTextBox.SelectAll();
            }
            return RtbTextBox.ParagraphIsLeft();
        }

        /// <summary>
        /// Checks if selection text is aligned center
        /// </summary>
        /// <returns>Returns true, if text is center-aligned</returns>
        public bool ParagraphIsCenter()
        {
            if (!InEditMode)
            {
                RtbTextBox.SelectAll();
            }
            return RtbTextBox.ParagraphIsCenter();
        }

        /// <summary>
        /// Checks if selection text is aligned right
        /// </summary>
        /// <returns>Returns true, if text is right-aligned</returns>
        public bool ParagraphIsRight()
        {
            if (!InEditMode)
            {
                RtbTextBox.SelectAll();
            }
            return RtbTextBox.ParagraphIsRight();
        }

        /// <summary>
        /// Sets horizontal alignment type of selection
        /// </summary>
        /// <param name="hAlign"></param>
        public void SetSelectionHAlignment(TextAlignment hAlign)
        {
            if (!InEditMode)
            {
                RtbTextBox.SelectAll();
            }
            RtbTextBox.SetSelectionHAlignment(hAlign);
        }

        /// <summary>
        /// Gets the font family of selection text
        /// </summary>
        /// <returns>Returns font family</returns>
        public FontFamily GetSelectionFontFamily()
        {
            if (!InEditMode)
            {
                RtbTextBox.SelectAll();
            }
            return RtbTextBox.GetFontFamily();
        }

        /// <summary>
        /// Sets font family of selection text
        /// </summary>
        /// <param name="fontFamily">The font family</param>
        public void SetSelectionFontFamily(FontFamily fontFamily)
        {
            if (!InEditMode)
            {
                RtbTextBox.SelectAll();
            }
            RtbTextBox.SetFontFamily(fontFamily);
        }

        /// <summary>
        /// Gets the font family name of selection text
        /// </summary>
        /// <returns>Returns Returns font family name</returns>
        public string GetSelectionFontFamilyName()
        {
            // Returns an empty string when the control reports no font family.
            FontFamily fontFamily = GetSelectionFontFamily();
            if (fontFamily != null)
            {
                return fontFamily.Source;
            }
            return string.Empty;
        }

        /// <summary>
        /// Sets font family name of selection text
        /// </summary>
        /// <param name="fontName">The font family name</param>
        public void SetSelectionFontFamilyName(string fontName)
        {
            // The name is turned into a FontFamily and applied like any other family change.
            FontFamily fontFamily = new FontFamily(fontName);
            SetSelectionFontFamily(fontFamily);
        }

        /// <summary>
        /// Get font size
        /// </summary>
        /// <returns></returns>
        public double GetSelectionFontSize()
        {
            if (!InEditMode)
            {
                RtbTextBox.SelectAll();
            }
            return RtbTextBox.GetFontSize();
        }

        /// <summary>
        /// Set font size
        /// </summary>
        /// <param name="fontCount"></param>
        /// <param name="realFontSize"></param>
        /// <param name="wpp"></param>
        public void SetSelectionFontSize(double fontCount, double realFontSize, double wpp)
        {
            if (!InEditMode)
            {
                RtbTextBox.SelectAll();
            }

            // Also updates WPP as a side effect, which later pixel-to-drawing conversions use.
            WPP = wpp;

            // The real size is clamped to the range 0.0034 to 35791 and the count is recomputed
            // from it; e.g. 40000 at WPP 2 becomes 35791 with a count of 17895.5.
            if (realFontSize > 35791)
            {
                realFontSize = 35791;
                fontCount = realFontSize / WPP;
            }
            else if (realFontSize < 0.0034)
            {
                realFontSize = 0.0034;
                fontCount = realFontSize / WPP;
            }

            RtbTextBox.SetFontSize(fontCount, realFontSize);
        }

        /// <summary>
        /// Gets the text color of selection text.
        /// If selection has multiple colors, return black.
        /// </summary>
        /// <param name="clr"></param>
        /// <returns></returns>
        public bool GetSelectionFontColor(out Color clr)
        {
            if (!InEditMode)
            {
                RtbTextBox.SelectAll();
            }
            return RtbTextBox.GetSelectionFontColor(out clr);
        }

        /// <summary>
        /// Sets text color of selection text (TextStyle property is also set to Solid)
        /// </summary>
        /// <param name="clr"></param>
        public void SetSelectionFontSolidColor(Color clr)
        {
            if (!InEditMode)
            {
                RtbTextBox.SelectAll();
            }

            RtbTextBox.SetSelectionFontSolidColor(clr);

            // Object-level colour and style change only when the whole text is selected, so a
            // partial edit does not overwrite the colour the object reports.
            if (RtbTextBox.IsSelectedAll())
            {
                _textColor = clr;
                _textStyle = eFillStyle.Solid;
            }
        }

        public void SetSelectionFontPatternForeColor(Color clr)
        {
            if (!InEditMode)
            {
                RtbTextBox.SelectAll();
            }

            RtbTextBox.SetSelectionFontPatternForeColor(clr);

            if (RtbTextBox.IsSelectedAll())
            {
                _textColor = clr;
            }
        }

        public bool GetSelectionFontSolidOpacity(out double op)
        {
            if (!InEditMode)
            {
                RtbTextBox.SelectAll();
            }
            return RtbTextBox.GetSelectionFontSolidOpacity(out op);
        }

        public void SetSelectionFontSolidOpacity(double val)
        {
            // Opacity is clamped to 0..1 before use, e.g. 1.5 becomes 1 and -0.2 becomes 0.
            val = (val < 0) ? 0 : val;
            val = (val > 1) ? 1 : val;

            if (!InEditMode)
            {
                RtbTextBox.SelectAll();
            }

            RtbTextBox.SetSelectionFontSolidOpacity(val);

            if (RtbTextBox.IsSelectedAll())
            {
                _textOpacity = val;
            }
        }

        public bool GetSelectionFontPatternBackColor(out Color clr)
        {
            if (!InEditMode)
            {
                RtbTextBox.SelectAll();
            }
            return RtbTextBox.GetSelectionFontPatternBackColor(out clr);
        }

        public void SetSelectionFontPatternBackColor(Color clr)
        {
            if (!InEditMode)
            {
                RtbTextBox.SelectAll();
            }

            RtbTextBox.SetSelectionFontPatternBackColor(clr);

            if (RtbTextBox.IsSelectedAll())
            {
                _textBackColor = clr;
            }
        }

        public bool GetSelectionFontPatternFillStyle(out eFillStyle style)
        {
            if (!InEditMode)
            {
                RtbTextBox.SelectAll();
            }
            return RtbTextBox.GetSelectionFontPatternFillStyle(out style);
        }

        public void SetSelectionFontPatternFillStyle(eFillStyle style)
        {
            if (!InEditMode)
            {
                RtbTextBox.SelectAll();
            }
            RtbTextBox.SetSelectionFontPatternFillStyle(style);

            if (RtbTextBox.IsSelectedAll())
            {
                _textStyle = style;
            }
        }

        /// <summary>
        /// Applies a font size and then rebuilds the figure to fit it: the measured control size is
        /// widened for the shape, converted to drawing units, and laid out from vertex 3 as a box
        /// of that width and height.
        /// </summary>
        internal void SetPositionByFontSize(double fontCount, double realFontSize, double wpp)
        {
            SetSelectionFontSize(fontCount, realFontSize, wpp);

            double width = 0;
            double height = 0;
            GetTextCtrlAutoSize(ref width, ref height);
            width = GetFigureWidthByRichTextBoxWidth(width);
            width *= wpp;
            height *= wpp;

            XVertex3d p0 = new XVertex3d();
            XVertex3d p1 = new XVertex3d();
            p0.x = Bound[3].x;
            p0.y = Bound[3].y;
            p1.x = p0.x + width;
            p1.y = p0.y + height;

            Set(p0.x, p0.y, 0, p1.x, p1.y, 0);
        }


        #endregion
        #region Override method for Nan base class

        //
        // Graphic editing internal methods
        //

        /// <summary>
        /// Normalize shape
        /// </summary>
        /// <param name="sfX0">scale for x coordinate</param>
        /// <param name="sfX1">scale for x size</param>
        /// <param name="sfY0">scale for y coordinate</param>
        /// <param name="sfY1">scale for y size</param>
        internal override void Normalize(double sfX0, double sfX1, double sfY0, double sfY1)
        {
            //
            // normalize
            //
            // font size is not scaled
            NormalizeBase(sfX0, sfX1, sfY0, sfY1, false);
        }

        /// <summary>
        /// Without auto-size, the shape is normalized and recomputed and the bound copied over,
        /// leaving the font alone. With auto-size and useFontScale, the bound is rebuilt from the
        /// scaled text and the font is scaled; Normalize passes false, so an auto-size object is
        /// left unchanged here.
        /// </summary>
        internal void NormalizeBase(double sfX0, double sfX1, double sfY0, double sfY1, bool useFontScale = true)
        {
            if (IsAutoSize == false)
            {
                FigureObj.Normalize(sfX0, sfX1, sfY0, sfY1);
                if (FigType == eFigureTextType.Rect)
                {
                    (FigureObj as NanRectangle).CalcRange();
                    (FigureObj as NanRectangle).CalcSize();
                }
                else if (FigType == eFigureTextType.Ellipse)
                {
                    (FigureObj as NanEllipse).CalcRange();
                    (FigureObj as NanEllipse).CalcSize();
                }
                else if (FigType == eFigureTextType.Parallelogram || FigType == eFigureTextType.Trapezoid)
                {
                    (FigureObj as NanTrapezoid).CalcRange();
                    (FigureObj as NanTrapezoid).CalcSize();
                }
                else if (FigType == eFigureTextType.Diamond)
                {
                    (FigureObj as NanDiamond).CalcRange();
                    (FigureObj as NanDiamond).CalcSize();
                }

                SetBound();
                CalcSize();

                return;
            }
            else
            {
                if (useFontScale)
                {
                    double fontScale = 1;
                    XVertex3d[] vt = null;
                    // WPP is scaled before the bound calculation, which divides by WPP to get
                    // pixel sizes.
                    WPP = WPP * sfX1;

                    GetBoundAndFontScaleByScaleXY(out vt, out fontScale, sfX0, sfX1, sfY0, sfY1);

                    SetBoundFromOutside(vt);

                    double selectedFontSize = GetSelectionFontSize() * fontScale;
                    // The new count is passed with a real size of 1, which lies inside the clamp
                    // range, so the count is applied as given.
                    SetSelectionFontSize(selectedFontSize, 1, WPP);
                }
            }
        }

        /// <summary>
        /// Rebuilds an auto-size bound for a new WPP: the text is measured at count * TextSizeUnit
        /// / WPP pixels, the unrotated figure corners are rebuilt around it, and the result is
        /// rotated back and applied.
        /// </summary>
        internal void ReCalcAutoSizeTextBoundAfterNormalize(double wpy, double sfX0, double sfX1, double sfY0, double sfY1)
        {
            WPP = wpy;

            double validSelectedFontSize = RtbTextBox._fontCount * TextSizeUnit / WPP;
            double w = 0, h = 0;
            GetTextCtrlAutoSize(ref w, ref h, validSelectedFontSize);
            double textCtrlWidth = w;
            double textCtrlHeight = h;

            textCtrlWidth = GetFigureWidthByRichTextBoxWidth(textCtrlWidth);

            textCtrlWidth *= WPP;
            textCtrlHeight *= WPP;

            XVertex3d[] vt = null;
            double cx = (FigureObj.MinX + FigureObj.MaxX) / 2;
            double cy = (FigureObj.MinY + FigureObj.MaxY) / 2;
            vt = new XVertex3d[FigureObj.Bound.Length];
            for (int i = 0; i < FigureObj.Bound.Length; i++)
            {
                XVertex3d t = FigureObj.Bound[i];

                // The figure's corners are unrotated about the figure's centre so the box can be
                // laid out axis-aligned.
                if (RotateAngle != 0 && RotateAngle != 360)
                    vt[i] = Nan.RotatePoint(t, cx, cy, -RotateAngle);
                else
                    vt[i] = new XVertex3d(t);
            }

            // check IsMeasureText
            // because it undoes a bound scaled
            if (IsMeasureText == false)
            {
                // Normal text scales vertex 0 and hangs the box right and down from it, so the
                // top-left corner follows the normalization.
                vt[0].x = vt[0].x * sfX1 + sfX0;
                vt[0].y = vt[0].y * sfY1 + sfY0;

                vt[1].x = vt[0].x + textCtrlWidth;
                vt[1].y = vt[0].y;
                vt[2].x = vt[0].x + textCtrlWidth;
                vt[2].y = vt[0].y - textCtrlHeight;
                vt[3].x = vt[0].x;
                vt[3].y = vt[0].y - textCtrlHeight;
            }
            else
            {
                vt[3].x = vt[3].x;
                vt[3].y = vt[3].y;

                // Measure text is rebuilt upward and right from vertex 3, which is left unscaled.
                vt[0].x = vt[3].x;
                vt[0].y = vt[3].y + textCtrlHeight;

                vt[1].x = vt[3].x + textCtrlWidth;
                vt[1].y = vt[3].y + textCtrlHeight;
                vt[2].x = vt[3].x + textCtrlWidth;
                vt[2].y = vt[3].y;
            }

            if (RotateAngle != 0 && RotateAngle != 360)
            {
                // The rotation pivot is the middle of the new box, taken from opposite corners 0
                // and 2.
                double cx2 = (vt[0].x + vt[2].x) / 2;
                double cy2 = (vt[0].y + vt[2].y) / 2;
                for (int i = 0; i < 4; i++)
                {
                    XVertex3d t = vt[i];

                    vt[i] = Nan.RotatePoint(t, cx2, cy2, RotateAngle);
                }
            }

            SetBoundFromOutside(vt);
        }

        /// <summary>
        /// Sets text color (TextStyle property is also set to Solid)
        /// </summary>
        /// <param name="br"></param>
        public override void SetTextColor(Color br)
        {
            // Each override updates the base object and then the rich text (text colour, opacity,
            // fill) or the shape (fore, back, line, fill), whichever draws that property.
            base.SetTextColor(br);
            SetSelectionFontSolidColor(br);
        }

        /// <summary>
        /// Sets text background color 
        /// </summary>
        /// <param name="br"></param>
        public override void SetTextBackColor(Color br)
        {
            base.SetTextBackColor(br);
            SetSelectionFontPatternBackColor(br);
        }

        // Sets fill style
        public override void SetTextFillStyle(eFillStyle fs)
        {
            base.SetTextFillStyle(fs);
            SetSelectionFontPatternFillStyle(fs);
        }

        public override void SetForeColor(Color br)
        {
            base.SetForeColor(br);
            FigureObj.SetForeColor(br);
        }

        public override void SetBackColor(Color br)
        {
            base.SetBackColor(br);
            FigureObj.SetBackColor(br);
        }

        public override void SetFillStyle(eFillStyle fs)
        {
            base.SetFillStyle(fs);
            FigureObj.SetFillStyle(fs);
        }

        public override void SetLineColor(Color br)
        {
            base.SetLineColor(br);
            FigureObj.SetLineColor(br);
        }

        public override void SetTextOpacity(double op)
        {
            base.SetTextOpacity(op);
            SetSelectionFontSolidOpacity(op);
        }


        public override void SetLineStyle(eLineStyle ls, System.Windows.Media.DoubleCollection userDashStyle = null)
        {
            base.SetLineStyle(ls, userDashStyle);
            FigureObj.SetLineStyle(ls, userDashStyle);
        }

        public override void SetLineThick(double thick)
        {
            base.SetLineThick(thick);
            FigureObj.SetLineThick(thick);
        }


        public override void SetThickUnit(bool useSizeUnit, double defaultSize, double wpy)
        {
            base.SetThickUnit(useSizeUnit, defaultSize, wpy);
            FigureObj.SetThickUnit(useSizeUnit, defaultSize, wpy);
        }


        /// <summary>
        /// Sets the size unit in graphic object
        /// </summary>
        /// <param name="useSizeUnit">'true', use real size unit, 'false', otherwise</param>
        /// <param name="defaultTextSizeUnit">The default value to be used when member 'useSizeUnit' is true</param>
        /// <param name="wpy">the real size of pixel</param>
        public virtual void SetTextSizeUnit(bool useSizeUnit, double defaultTextSizeUnit, double wpy)
        {
            // With useSizeUnit the given default is used; otherwise the unit is wpy, and the
            // font-count conversions then use wpy / WPP.
            if (useSizeUnit)
            {
                _textSizeUnit = defaultTextSizeUnit;
            }
            else
            {
                _textSizeUnit = wpy;
            }
        }


        //
        //  HITTEST Related Functions
        //

        internal override NanObj HitTest(XVertex3d vt, double wpp, ref XHitFlag hit)
        {
            // Hidden objects never report a hit.
            if (this.Hide)
            {
                hit.Flag = eHitFlag.NONE;
                hit.Index = -1;
                return null;
            }

            // The rotation handle wins over every other hit when the mouse is over it.
            if (IsRotatable && CtrlRotate != null && CtrlRotate.IsMouseOver)
            {
                hit.Flag = eHitFlag.ROTATE;
                hit.Index = -1;
                return this;
            }

            // Edges get extra tolerance for the drawn line width (ThickUnit * LineThick).
            double tolerance = wpp * Nan.XVCOBJ_HITTEST_WIDTH;
            double lineTolerance = tolerance + (ThickUnit * LineThick);
            double minX = MinX, maxX = MaxX, minY = MinY, maxY = MaxY;

            // For plain text that is neither measure text nor auto-size, the quick reject uses the
            // Total extents, so a point in the text area beyond the shape still passes.
            if (IsMeasureText == false && IsAutoSize == false)
            {
                minX = TotalMinX;
                maxX = TotalMaxX;
                minY = TotalMinY;
                maxY = TotalMaxY;
            }

            // check mimimum cover
            if (vt.x < minX - tolerance || vt.x > maxX + tolerance || vt.y < minY - tolerance || vt.y > maxY + tolerance)
            {
                hit.Flag = eHitFlag.NONE;
                hit.Index = -1;
                return null;
            }

            // Edge hits are turned into skew flags with their own indices: edge 0 gives EDGE0_SKEW
            // with index 4, edge 1 EDGE2_SKEW with 6, edge 2 EDGE1_SKEW with 7, edge 3 EDGE3_SKEW
            // with 5; any other index falls back to edge 0's values.
            hit = Nan.IsPtOnPoly(vt, Bound, tolerance, lineTolerance, true, true);
            if (hit.Flag == eHitFlag.POLYLINE)
            {
                switch (hit.Index)
                {
                    case 0: hit.Flag = eHitFlag.EDGE0_SKEW; hit.Index = 4; break;
                    case 1: hit.Flag = eHitFlag.EDGE2_SKEW; hit.Index = 6; break;
                    case 2: hit.Flag = eHitFlag.EDGE1_SKEW; hit.Index = 7; break;
                    case 3: hit.Flag = eHitFlag.EDGE3_SKEW; hit.Index = 5; break;
                    default: hit.Flag = eHitFlag.EDGE0_SKEW; hit.Index = 4; break;
                }
                return this;
            }
            else if (hit.Flag == eHitFlag.VERTEX)
            {
                return this;
            }
            else
            {
                // Points inside the shape's corners or inside the text area both count as INSIDE.
                if (Nan.IsPtInPolyCN(vt, Bound))
                {
                    hit.Flag = eHitFlag.INSIDE;
                    hit.Index = -1;
                    return this;
                }
                else if (Nan.IsPtInPolyCN(vt, TextBound))
                {
                    hit.Flag = eHitFlag.INSIDE;
                    hit.Index = -1;
                    return this;
                }
            }

            hit.Flag = eHitFlag.NONE;
            hit.Index = -1;
            return null;

        }

        /// <summary>
        /// Does nothing for non-editable text; otherwise puts the caret at the end of the content,
        /// focuses the control and enters edit mode so selection methods stop selecting all.
        /// </summary>
        internal void BeginEditMode()
        {
            if (RtbTextBox != null)
            {
                if (IsEditable == false)
                    return;

                RtbTextBox.Selection.Select(RtbTextBox.Document.ContentEnd, RtbTextBox.Document.ContentEnd);

                RtbTextBox.Focus();
                InEditMode = true;
            }
        }

        internal void EndEditMode()
        {
            if (RtbTextBox != null)
            {
                if (IsEditable == false)
                    return;

                InEditMode = false;
            }
        }

        /// <summary>
        /// Get unique identifiers(Path) of figure text.
        /// If something is copied in your application , you must not add these identifiers.
        /// This function is to avoid clash of identifiers in your application. 
        /// RichTextBox user should not call this function.
        /// </summary>
        /// <param name="resList">returning Path list</param>
        internal override void GetResources(ref List<string> resList)
        {
            // Adds the temporary XAML path so callers can collect the files this object writes.
            resList.Add(_textFilePath);
        }
        #endregion

        #region Override Methods for Nan Object

        /// <summary>
        /// Gets name of an object type
        /// </summary>
        /// <returns>Returns name of an object ("NanFigureText")</returns>
        public static string ToObjectString()
        {
            // Used as the XML element name; LoadObjFromXMLElem accepts only elements with this
            // name.
            return "NanFigureText";
        }

        /// <summary>
        /// A zero move is ignored; the shape moves and Bound and range follow, while size stays as
        /// it is under translation.
        /// </summary>
        internal override void MoveObject(double dx, double dy, double dz = 0, int hitIndex = -1)
        {
            if (dx == 0 && dy == 0)
                return;

            FigureObj.MoveObject(dx, dy, dz, hitIndex);

            SetBound();
            CalcRange();
        }

        /// <summary>
        /// Scales by dragging a handle. In auto-size mode the drag also sets a font scale from the
        /// text height: with text height 20 and dy 5, EDGE0 or EDGE2 gives (20 + 5) / 20 = 1.25 and
        /// other handles give (20 - 5) / 20 = 0.75.
        /// </summary>
        internal override void MoveScale(int nFlag, double dx, double dy, double dz = 0, double cx = 0, double cy = 0, double cz = 0, bool setCenter = false, bool isSame = false)
        {
            if (IsScalable == false)
                return;

            if (dx == 0 && dy == 0)
                return;

            // Unless the caller supplies a centre, the range centre is used.
            if (setCenter == false)
            {
                cx = (MinX + MaxX) / 2;
                cy = (MinY + MaxY) / 2;
            }

            XVertex3d dxy = null;

            // For a rotated object the drag is rotated into the object's own frame, so dxy.y is
            // the drag across the text height.
            if (RotateAngle != 0 && RotateAngle != 360)
            {
                dxy = Nan.RotatePoint(new XVertex3d(dx, dy, dz), 0, 0, -RotateAngle);
            }

            double scale = 1;
            if (ApplyScaleFactor && IsAutoSize)
            {
                // Width and Height are converted to pixels, then padding and line gaps are removed
                // so only the text height drives the scale.
                double width = Width / WPP;
                double height = Height / WPP;
                GetFormattedTextSize(ref width, ref height);
                double currHeight = height * WPP;
                if (RotateAngle != 0 && RotateAngle != 360)
                {
                    if (nFlag == (int)eHitFlag.EDGE0_SKEW || nFlag == (int)eHitFlag.EDGE2_SKEW)
                        scale = (currHeight + dxy.y) / currHeight;
                    else
                        scale = (currHeight - dxy.y) / currHeight;
                }
                else
                {
                    if (nFlag == (int)eHitFlag.EDGE0_SKEW || nFlag == (int)eHitFlag.EDGE2_SKEW)
                        scale = (currHeight + dy) / currHeight;
                    else
                        scale = (currHeight - dy) / currHeight;
                }

                if (ApplyScaleFactor)
                {
                    double newSelectionFontSize = GetSelectionFontSize() * scale;
                    // When the scaled font count, or its pixel size count * TextSizeUnit / WPP,
                    // would fall below 1, the whole move is cancelled before the shape changes.
                    if (newSelectionFontSize * TextSizeUnit / WPP < 1 || newSelectionFontSize < 1)
                        return;
                }
            }

            // The shape scales first, then Bound, range and size follow, and the font is scaled
            // last.
            FigureObj.MoveScale(nFlag, dx, dy, dz, cx, cy, cz, setCenter, isSame);

            SetBound();
            CalcRange();
            CalcSize();

            if (ApplyScaleFactor && IsAutoSize)
            {
                double newSelectionFontSize = GetSelectionFontSize() * scale;
                SetSelectionFontSize(newSelectionFontSize, 1, WPP);
            }
        }

        /// <summary>
        /// Scales about a base point; objects that are not scalable still scale when isInGroup is
        /// true, and a null base point or a scale of 1 on both axes is ignored.
        /// </summary>
        internal override void MoveScale(XVertex3d vBasePoint, double scaleX, double scaleY, bool isSameRatio = false,
                                            int nFlag = -1, double dx = 0, double dy = 0, bool isInGroup = false)
        {
            if (IsScalable == false && isInGroup == false)
                return;

            if (vBasePoint == null || ((scaleX == 1) && (scaleY == 1)))
                return;

            // ChangeScale may adjust both factors through its ref parameters before they are used.
            ChangeScale(ref scaleX, ref scaleY, isSameRatio);

            double scale = 1;
            if (ApplyScaleFactor && IsAutoSize)
            {
                double width = Width / WPP;
                double height = Height / WPP;
                GetFormattedTextSize(ref width, ref height);

                // The text height grows with the width at the text's aspect ratio, so the font
                // scale equals scaleX: width 100, height 20 and scaleX 1.5 give 20 + 50 * 0.2 =
                // 30, a scale of 1.5.
                double ratio = height / width;
                double newWidth = width * scaleX;
                scale = (height + (newWidth - width) * ratio) / height;

                if (ApplyScaleFactor)
                {
                    double newSelectionFontSize = GetSelectionFontSize() * scale;
                    if (newSelectionFontSize * TextSizeUnit / WPP < 1 || newSelectionFontSize < 1)
                        return;
                }
            }

            FigureObj.MoveScale(vBasePoint, scaleX, scaleY, isSameRatio);


            SetBound();
            CalcRange();
            CalcSize();

            if (ApplyScaleFactor && IsAutoSize)
            {
                double newSelectionFontSize = GetSelectionFontSize() * scale;
                SetSelectionFontSize(newSelectionFontSize, 1, WPP);
            }
        }


        /// <summary>
        /// move scale figure text in group (normally, group calls this function in SetUngroupedInfoChild function)
        /// </summary>
        /// <param name="vBasePoint"></param>
        /// <param name="scaleX"></param>
        /// <param name="scaleY"></param>
        /// <param name="isSameRatio"></param>
        internal override void MoveScaleInGroup(XVertex3d vBasePoint, double scaleX, double scaleY,
                                            double changeCx, double changeCy, bool isSameRatio = false)
        {
            // In auto-size mode, x' = x * scale + (1 - scale) * base scales about the base point:
            // base 10, scale 2, x 15 gives 30 - 10 = 20. The rebuilt box is then moved so vertex 0
            // lands on (changeCx, changeCy) and the font is scaled.
            if (IsAutoSize)
            {
                double sfX0 = (1 - scaleX) * vBasePoint.x;
                double sfY0 = (1 - scaleY) * vBasePoint.y;

                XVertex3d[] vt = null;
                double fontScale = 1;
                GetBoundAndFontScaleByScaleXY(out vt, out fontScale, sfX0, scaleX, sfY0, scaleY);

                double dx = changeCx - vt[0].x;
                double dy = changeCy - vt[0].y;
                if (dx != 0 || dy != 0)
                {
                    for (int i = 0; i < vt.Length; i++)
                    {
                        XVertex3d t = vt[i];
                        if (t != null)
                        {
                            t.x += dx;
                            t.y += dy;
                        }
                    }
                }

                SetBoundFromOutside(vt);

                double selectedFontSize = GetSelectionFontSize() * fontScale;
                SetSelectionFontSize(selectedFontSize, 1, WPP);
            }
            else
            {
                // Without auto-size, the ordinary MoveScale runs with isInGroup true, so it runs
                // even when the object is not scalable; the shape is then re-centred and Bound,
                // range and size refreshed.
                MoveScale(vBasePoint, scaleX, scaleY, isSameRatio, -1, 0, 0, true);
                FigureObj.ChangeCenter(changeCx, changeCy);

                SetBound();
                CalcRange();
                CalcSize();
            }
        }

        /// <summary>
        /// Computes an auto-size bound and font scale for the scale factors sfX1, sfY1 and offsets
        /// sfX0, sfY0; the font scale equals sfX1, the box is measured at the scaled font, hung
        /// from the scaled vertex 0, and rotated about its own centre.
        /// </summary>
        internal void GetBoundAndFontScaleByScaleXY(out XVertex3d[] newBound, out double fontScale, double sfX0, double sfX1, double sfY0, double sfY1)
        {
            double width = Width / WPP;
            double height = Height / WPP;
            GetFormattedTextSize(ref width, ref height);

            double ratio = height / width;
            double newWidth = width * sfX1;
            double newHeight = height + (newWidth - width) * ratio;

            fontScale = newHeight / height;

            // Pixel font size for measuring: e.g. count 10, fontScale 1.5, TextSizeUnit 1, WPP 0.5
            // gives 30.
            double validSelectedFontSize = RtbTextBox._fontCount * fontScale * TextSizeUnit / WPP;
            double w = 0, h = 0;
            GetTextCtrlAutoSize(ref w, ref h, validSelectedFontSize);
            double textCtrlWidth = w;
            double textCtrlHeight = h;

            textCtrlWidth = GetFigureWidthByRichTextBoxWidth(textCtrlWidth);

            textCtrlWidth *= WPP;
            textCtrlHeight *= WPP;

            double cx = (FigureObj.MinX + FigureObj.MaxX) / 2;
            double cy = (FigureObj.MinY + FigureObj.MaxY) / 2;
            // Starts from the unrotated figure corners so the box can be built axis-aligned before
            // the rotation is reapplied.
            newBound = new XVertex3d[FigureObj.Bound.Length];
            for (int i = 0; i < FigureObj.Bound.Length; i++)
            {
                XVertex3d t = FigureObj.Bound[i];

                if (RotateAngle != 0 && RotateAngle != 360)
                    newBound[i] = Nan.RotatePoint(t, cx, cy, -RotateAngle);
                else
                    newBound[i] = new XVertex3d(t);
            }

            newBound[0].x = newBound[0].x * sfX1 + sfX0;
            newBound[0].y = newBound[0].y * sfY1 + sfY0;

            newBound[1].x = newBound[0].x + textCtrlWidth;
            newBound[1].y = newBound[0].y;
            newBound[2].x = newBound[0].x + textCtrlWidth;
            newBound[2].y = newBound[0].y - textCtrlHeight;
            newBound[3].x = newBound[0].x;
            newBound[3].y = newBound[0].y - textCtrlHeight;

            if (RotateAngle != 0 && RotateAngle != 360)
            {
                double cx2 = (newBound[0].x + newBound[2].x) / 2;
                double cy2 = (newBound[0].y + newBound[2].y) / 2;
                for (int i = 0; i < 4; i++)
                {
                    XVertex3d t = newBound[i];

                    newBound[i] = Nan.RotatePoint(t, cx2, cy2, RotateAngle);
                }
            }
        }

        /// <summary>
        /// Group scaling by factors: the shape scales itself and this object follows; in auto-size
        /// mode the font count is multiplied by the vertical term from CalcObjectScale, the only
        /// one of its outputs used here.
        /// </summary>
        internal override void MoveScaleInGroup(double sfx0, double sfx1, double sfy0, double sfy1)
        {
            double termX0, termY0, termX1, termY1, scaleX, scaleY;
            CalcObjectScale(sfx0, sfx1, sfy0, sfy1,
                                        out termX0, out termY0, out termX1,
                                        out termY1, out scaleX, out scaleY);

            FigureObj.MoveScaleInGroup(sfx0, sfx1, sfy0, sfy1);

            SetBound();
            CalcRange();
            CalcSize();

            if (IsAutoSize)
            {
                RtbTextBox._fontCount = RtbTextBox._fontCount * termY1;
            }
        }

        /// <summary>
        /// Rotates the shape about the given centre, copies its corners into Bound and adds the
        /// angle to this object's rotation; size is unchanged by rotation.
        /// </summary>
        internal override void RotateObject(double diffAngle, double cx, double cy)
        {
            if (!IsRotatable)
                return;

            if (!IsAvailable())
                return;

            FigureObj.RotateObject(diffAngle, cx, cy);
            SetBound();
            base.SetRotateAngle(RotateAngle + diffAngle);

            CalcRange();
        }

        /// <summary>
        /// Rotate an object
        /// </summary>
        /// <param name="diffAngle"></param>
        internal override void RotateObject(double diffAngle)
        {
            if (!IsRotatable)
                return;

            if (!IsAvailable())
                return;

            // Without a given centre the range centre is the pivot.
            double cx = (MinX + MaxX) / 2;
            double cy = (MinY + MaxY) / 2;
            RotateObject(diffAngle, cx, cy);
        }


        public override void SetRotateAngle(double angle)
        {
            if (!IsRotatable)
                return;

            // The shape receives the difference between the requested and current angle, and this
            // object then takes the shape's resulting angle.
            double diffAngle = angle - RotateAngle;
            FigureObj.SetRotateAngle(diffAngle);
            SetBound();

            base.SetRotateAngle(FigureObj.RotateAngle);

            CalcRange();
        }

        /// <summary>
        /// Writes an element named NanFigureText with the base attributes, draw info, a FigureType
        /// element, a Figure element wrapping the shape's own XML, and then the text fields from
        /// GenerateObjXMLText.
        /// </summary>
        internal override XmlElement GenerateObjXMLElem(XmlDocument doc)
        {
            if (doc == null)
                return null;

            XmlElement elem = doc.CreateElement(ToObjectString());

            SetBasicInfoXMLAttribute(elem);

            // draw info
            XmlElement drawInfo = GenerateDrawInfoXMLElem(doc);
            if (drawInfo != null)
                elem.AppendChild(drawInfo);

            //
            String tempString = String.Empty;

            XmlElement figureType = doc.CreateElement("FigureType");
            if (figureType != null)
            {
                tempString = FigType.ToString();
                figureType.InnerText = tempString;
                elem.AppendChild(figureType);
            }

            XmlElement figure = doc.CreateElement("Figure");
            if (figure != null)
            {
                XmlElement objFigure = FigureObj.GenerateObjXMLElem(doc);
                if (objFigure != null)
                    figure.AppendChild(objFigure);

                elem.AppendChild(figure);
            }

            return GenerateObjXMLText(doc, elem);
        }


        /// <summary>
        /// Reads what GenerateObjXMLElem writes; an element with another name returns false. The
        /// shape is recreated from FigureType, replacing the one made by the constructor, and its
        /// data is loaded from the first child of Figure.
        /// </summary>
        internal override bool LoadObjFromXMLElem(XmlElement elem)
        {
            if (elem == null)
                return false;

            if (elem.Name != ToObjectString())
                return false;

            GetBasicInfoXMLAttribute(elem);

            // Draw Information
            LoadDrawInfoFromXMLElem(elem);

            String tempString = String.Empty;

            XmlElement figureTypeEle = elem.SelectSingleNode("FigureType") as XmlElement;
            if (figureTypeEle != null)
            {
                tempString = figureTypeEle.InnerText;
                // Enum.Parse throws on a name that is not an eFigureTextType member.
                FigType = (eFigureTextType)Enum.Parse(typeof(eFigureTextType), tempString);
            }

            if (FigType == eFigureTextType.Rect)
                FigureObj = new NanRectangle();
            else if (FigType == eFigureTextType.Ellipse)
                FigureObj = new NanEllipse();
            else if (FigType == eFigureTextType.Parallelogram || FigType == eFigureTextType.Trapezoid)
                FigureObj = new NanTrapezoid();
            else if (FigType == eFigureTextType.Diamond)
                FigureObj = new NanDiamond();

            XmlElement figureEle = elem.SelectSingleNode("Figure") as XmlElement;
            if (figureEle != null)
            {
                XmlElement objFigure = figureEle.FirstChild as XmlElement;
                if (objFigure != null)
                    FigureObj.LoadObjFromXMLElem(objFigure);

            }

            // Bound and size come from the loaded shape before the text fields are read.
            SetBound();
            CalcSize();

            // A solid text colour read by the base loader is reapplied to the text with the whole
            // text selected outside edit mode.
            if (TextStyle == eFillStyle.Solid)
            {
                SetSelectionFontSolidColor(_textColor);
            }
            return LoadObjFromXMLText(elem);
        }

        /// <summary>
        /// Saves the rich content as a XAML file and appends elements for the font, style flags,
        /// font counts, alignment, WPP, size unit, line height, padding, flags and height.
        /// </summary>
        internal XmlElement GenerateObjXMLText(XmlDocument doc, XmlElement root)
        {
            string tempString = string.Empty;

            // text
            XmlElement valueResPath = doc.CreateElement("ResourcePath");
            if (valueResPath != null)
            {
                string srcDir = System.IO.Path.GetDirectoryName(_textFilePath);
                System.IO.DirectoryInfo srcInfo = new System.IO.DirectoryInfo(srcDir);

                // The temporary folder is cleared and recreated before the XAML file is written
                // into it.
                Nan.RemoveTemporaryFolder(srcDir);

                if (!srcInfo.Exists)
                    srcInfo.Create();

                Save(_textFilePath, RtbTextBox);

                string fname = System.IO.Path.GetFileName(_textFilePath);
                // Only the relative name Datas plus the file name is stored; LoadObjFromXMLText
                // joins it to the folder of the XML document being read.
                tempString = System.IO.Path.Combine("Datas", fname);
                valueResPath.InnerText = tempString;
                root.AppendChild(valueResPath);
            }

            // font family
            XmlElement fontName = doc.CreateElement("FontName");
            if (fontName != null)
            {
                tempString = RtbTextBox._fontFamily.Source;
                fontName.InnerText = tempString;
                root.AppendChild(fontName);
            }


            // The reader looks for the same spelling, FontSIze, so the name must change in both
            // places or not at all.
            XmlElement fontSize = doc.CreateElement("FontSIze");
            if (fontSize != null)
            {
                tempString = string.Format("{0:f12}", RtbTextBox._fontsize_pixel);
                fontSize.InnerText = tempString;
                root.AppendChild(fontSize);
            }

            XmlElement bold = doc.CreateElement("Bold");
            if (bold != null)
            {
                tempString = RtbTextBox._bold.ToString();
                bold.InnerText = tempString;
                root.AppendChild(bold);
            }

            XmlElement italic = doc.CreateElement("Italic");
            if (italic != null)
            {
                tempString = RtbTextBox._italic.ToString();
                italic.InnerText = tempString;
                root.AppendChild(italic);
            }

            XmlElement underline = doc.CreateElement("Underline");
            if (underline != null)
            {
                tempString = RtbTextBox._underline.ToString();
                underline.InnerText = tempString;
                root.AppendChild(underline);
            }

            XmlElement strikethrough = doc.CreateElement("StrikeThrough");
            if (strikethrough != null)
            {
                tempString = RtbTextBox._strikethrough.ToString();
                strikethrough.InnerText = tempString;
                root.AppendChild(strikethrough);
            }

            XmlElement fontCount = doc.CreateElement("FontCount");
            if (fontCount != null)
            {
                // A comma list in invariant culture: the control's font count, then each tagged
                // inline's tag read as a double, in paragraph order, e.g. 10, 12 for a title.
                tempString = string.Format(CultureInfo.InvariantCulture, "{0}", RtbTextBox._fontCount);

                for (int i = 0; i < RtbTextBox.Document.Blocks.Count; i++)
                {
                    Block block = RtbTextBox.Document.Blocks.ElementAt(i);
                    if (!(block is Paragraph))
                        continue;
                    for (int j = 0; j < (block as Paragraph).Inlines.Count; j++)
                    {
                        Inline inline = (block as Paragraph).Inlines.ElementAt(j);
                        if (inline.Tag != null)
                        {
                            tempString = string.Format(CultureInfo.InvariantCulture, "{0}, {1}", tempString, (double)inline.Tag);
                        }
                    }
                }

                fontCount.InnerText = tempString;
                root.AppendChild(fontCount);
            }

            XmlElement halign = doc.CreateElement("HAlignment");
            if (halign != null)
            {
                tempString = RtbTextBox._hAlign.ToString();
                halign.InnerText = tempString;
                root.AppendChild(halign);
            }

            XmlElement valign = doc.CreateElement("VAlignment");
            if (valign != null)
            {
                tempString = RtbTextBox._vAlign.ToString();
                valign.InnerText = tempString;
                root.AppendChild(valign);
            }

            XmlElement wpp = doc.CreateElement("WPP");
            if (wpp != null)
            {
                tempString = string.Format("{0:f12}", WPP);
                wpp.InnerText = tempString;
                root.AppendChild(wpp);
            }

            XmlElement textSizeUnit = doc.CreateElement("textSizeUnit");
            if (textSizeUnit != null)
            {
                tempString = TextSizeUnit.ToString();
                textSizeUnit.InnerText = tempString;
                root.AppendChild(textSizeUnit);
            }

            // line height
            XmlElement lineHeight = doc.CreateElement("LineHeight");
            if (lineHeight != null)
            {
                tempString = string.Format("{0:f12}", NLineHeight);
                lineHeight.InnerText = tempString;
                root.AppendChild(lineHeight);
            }

            // padding
            XmlElement left = doc.CreateElement("PaddingLeft");
            if (left != null)
            {
                tempString = string.Format("{0:f12}", NPadding.Left);
                left.InnerText = tempString;
                root.AppendChild(left);
            }

            XmlElement right = doc.CreateElement("PaddingRight");
            if (right != null)
            {
                tempString = string.Format("{0:f12}", NPadding.Right);
                right.InnerText = tempString;
                root.AppendChild(right);
            }

            XmlElement top = doc.CreateElement("PaddingTop");
            if (top != null)
            {
                tempString = string.Format("{0:f12}", NPadding.Top);
                top.InnerText = tempString;
                root.AppendChild(top);
            }

            XmlElement bottom = doc.CreateElement("PaddingBottom");
            if (bottom != null)
            {
                tempString = string.Format("{0:f12}", NPadding.Bottom);
                bottom.InnerText = tempString;
                root.AppendChild(bottom);
            }

            XmlElement isMeasureText = doc.CreateElement("IsMeasureText");
            if (isMeasureText != null)
            {
                isMeasureText.InnerText = IsMeasureText.ToString();
                root.AppendChild(isMeasureText);
            }

            XmlElement isTitleText = doc.CreateElement("IsTitleText");
            if (isTitleText != null)
            {
                tempString = IsTitleText.ToString();
                isTitleText.InnerText = tempString;
                root.AppendChild(isTitleText);
            }

            XmlElement isAutoSize = doc.CreateElement("IsAutoSize");
            if (isAutoSize != null)
            {
                isAutoSize.InnerText = IsAutoSize.ToString();
                root.AppendChild(isAutoSize);
            }

            XmlElement editable = doc.CreateElement("Editable");
            if (editable != null)
            {
                tempString = IsEditable.ToString();
                editable.InnerText = tempString;
                root.AppendChild(editable);
            }

            XmlElement actualHeight = doc.CreateElement("ActualHeight");
            if (actualHeight != null)
            {
                // WActualH, the control height in drawing units, is stored under the name
                // ActualHeight.
                actualHeight.InnerText = WActualH.ToString();
                root.AppendChild(actualHeight);
            }

            return root;
        }

        /// <summary>
        /// Reads the text fields; the XAML content is loaded first so that the FontCount tags have
        /// inlines to attach to. Missing elements leave the current values.
        /// </summary>
        internal bool LoadObjFromXMLText(XmlElement elem)
        {
            string tempString = string.Empty;

            XmlElement valueResPath = elem.SelectSingleNode("ResourcePath") as XmlElement;
            if (valueResPath != null)
            {
                // The owning document is expected to be an NXmlDocument whose file path gives the
                // folder the relative resource path is joined to.
                string hisDir = System.IO.Path.GetDirectoryName(((elem.OwnerDocument) as NXmlDocument).FilePath);

                tempString = valueResPath.InnerText;

                tempString = System.IO.Path.Combine(hisDir, tempString);

                // The XAML file is loaded only when the joined path stays inside that folder;
                // otherwise the text stays as it is.
                if (IsPathInsideFolder(hisDir, tempString))
                    Load(tempString, RtbTextBox);
            }

            // font family
            XmlElement fontName = elem.SelectSingleNode("FontName") as XmlElement;
            if (fontName != null)
            {
                tempString = fontName.InnerText;

                RtbTextBox._fontFamily = new FontFamily(tempString);
            }

            // font size
            XmlElement fontSize = elem.SelectSingleNode("FontSIze") as XmlElement;
            if (fontSize != null)
            {
                tempString = fontSize.InnerText;

                RtbTextBox._fontsize_pixel = Convert.ToDouble(tempString);
            }

            XmlElement bold = elem.SelectSingleNode("Bold") as XmlElement;
            if (bold != null)
            {
                tempString = bold.InnerText;
                RtbTextBox._bold = Convert.ToBoolean(tempString);
            }

            XmlElement italic = elem.SelectSingleNode("Italic") as XmlElement;
            if (italic != null)
            {
                tempString = italic.InnerText;
                RtbTextBox._italic = Convert.ToBoolean(tempString);
            }

            XmlElement underline = elem.SelectSingleNode("Underline") as XmlElement;
            if (underline != null)
            {
                tempString = underline.InnerText;
                RtbTextBox._underline = Convert.ToBoolean(tempString);
            }

            XmlElement strikethrough = elem.SelectSingleNode("StrikeThrough") as XmlElement;
            if (strikethrough != null)
            {
                tempString = strikethrough.InnerText;
                RtbTextBox._strikethrough = Convert.ToBoolean(tempString);
            }

            XmlElement fontCount = elem.SelectSingleNode("FontCount") as XmlElement;
            if (fontCount != null)
            {
                tempString = fontCount.InnerText;
                string[] countStringArr = tempString.Split(',');

                if (countStringArr.Length > 0)
                {
                    RtbTextBox._fontCount = Convert.ToDouble(countStringArr[0], CultureInfo.InvariantCulture);

                    int nIndex = 1;
                    for (int i = 0; i < RtbTextBox.Document.Blocks.Count; i++)
                    {
                        Block block = RtbTextBox.Document.Blocks.ElementAt(i);
                        if (!(block is Paragraph))
                            continue;
                        for (int j = 0; j < (block as Paragraph).Inlines.Count; j++)
                        {
                            if (nIndex < countStringArr.Length)
                            {
                                Inline inline = (block as Paragraph).Inlines.ElementAt(j);
                                inline.Tag = Convert.ToDouble(countStringArr[nIndex], CultureInfo.InvariantCulture);
                                nIndex++;
                            }
                        }
                    }
                }
            }

            XmlElement halign = elem.SelectSingleNode("HAlignment") as XmlElement;
            if (halign != null)
            {
                tempString = halign.InnerText;
                // Enum.Parse throws on a value that is not a TextAlignment name.
                TextAlignment hAlign = (TextAlignment)Enum.Parse(typeof(TextAlignment), tempString);
                RtbTextBox._hAlign = hAlign;
            }

            XmlElement valign = elem.SelectSingleNode("VAlignment") as XmlElement;
            if (valign != null)
            {
                tempString = valign.InnerText;
                eTextVerticalAlignment vAlign = (eTextVerticalAlignment)Enum.Parse(typeof(eTextVerticalAlignment), tempString);
                RtbTextBox._vAlign = vAlign;
            }

            XmlElement wpp = elem.SelectSingleNode("WPP") as XmlElement;
            if (wpp != null)
            {
                tempString = wpp.InnerText;
                WPP = Convert.ToDouble(tempString);
            }

            XmlElement textSizeUnit = elem.SelectSingleNode("textSizeUnit") as XmlElement;
            if (textSizeUnit != null)
            {
                tempString = textSizeUnit.InnerText;
                _textSizeUnit = Convert.ToDouble(tempString);
            }

            XmlElement lineHeight = elem.SelectSingleNode("LineHeight") as XmlElement;
            if (lineHeight != null)
            {
                tempString = lineHeight.InnerText;
                NLineHeight = Convert.ToDouble(tempString);
            }

            // padding
            XmlElement left = elem.SelectSingleNode("PaddingLeft") as XmlElement;
            if (left != null)
            {
                tempString = left.InnerText;
                // NPadding is a field, so its Left, Right, Top and Bottom can be set in place one
                // by one.
                NPadding.Left = Convert.ToDouble(tempString);
            }

            XmlElement right = elem.SelectSingleNode("PaddingRight") as XmlElement;
            if (right != null)
            {
                tempString = right.InnerText;
                NPadding.Right = Convert.ToDouble(tempString);
            }

            XmlElement top = elem.SelectSingleNode("PaddingTop") as XmlElement;
            if (top != null)
            {
                tempString = top.InnerText;
                NPadding.Top = Convert.ToDouble(tempString);
            }

            XmlElement bottom = elem.SelectSingleNode("PaddingBottom") as XmlElement;
            if (bottom != null)
            {
                tempString = bottom.InnerText;
                NPadding.Bottom = Convert.ToDouble(tempString);
            }

            XmlElement isMeasureText = elem.SelectSingleNode("IsMeasureText") as XmlElement;
            if (isMeasureText != null)
            {
                tempString = isMeasureText.InnerText;
                IsMeasureText = Convert.ToBoolean(tempString);
            }

            XmlElement isTitleText = elem.SelectSingleNode("IsTitleText") as XmlElement;
            if (isTitleText != null)
            {
                tempString = isTitleText.InnerText;
                IsTitleText = Convert.ToBoolean(tempString);
            }

            XmlElement isAutoSize = elem.SelectSingleNode("IsAutoSize") as XmlElement;
            if (isAutoSize != null)
            {
                tempString = isAutoSize.InnerText;
                IsAutoSize = Convert.ToBoolean(tempString);
            }

            XmlElement editable = elem.SelectSingleNode("Editable") as XmlElement;
            if (editable != null)
            {
                tempString = editable.InnerText;
                IsEditable = Convert.ToBoolean(tempString);
            }

            XmlElement actualHeight = elem.SelectSingleNode("ActualHeight") as XmlElement;
            if (actualHeight != null)
            {
                tempString = actualHeight.InnerText;
                WActualH = Convert.ToDouble(tempString);
            }

            // Returns true even when elements are missing; only an exception from parsing ends the
            // load early.
            return true;
        }

        #endregion
    }
}
