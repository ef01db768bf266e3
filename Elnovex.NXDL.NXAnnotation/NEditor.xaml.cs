/*
 * Hosts an annotation editor in a WPF user control, drawing a vector edit layer over a raster
 * image. Pan and zoom are held in the view transform CanvasArgs, which is recomputed after every
 * change. DisplayImage clears the canvas, loads an NCanvasFile, builds an XDMComposite from the
 * image bands, starts the background threads, takes the first vector layer as the edit layer and
 * zooms to fit. Raster pixels flow through a pipeline: tasks in _queueTask are read by the
 * GetCompDIBits thread, which fetches pixels under LockCompositeChange into _queueImgData.
 * GenerateBitmap turns those pixels into bitmaps in _queueImgBitmap, and each stage drops an item
 * whenever a newer one is already queued. A second set of threads, queues and a timer, suffixed
 * BCC, is started and aborted alongside the first.
 */
namespace Elnovex.NXDL.NXAnnotation
{
    using Elnovex.NXDL.NCC;
    using Elnovex.NXDL.NIO;
    using Elnovex.NXDL.NRS;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using Elnovex.NXDL.NXAnnotation.NIO;
    using Elnovex.NXDL.NXAnnotation.NAnnotation;
    using Color = System.Drawing.Color;
    using Point = System.Windows.Point;
    using Image = System.Windows.Controls.Image;
    using FontFamily = System.Windows.Media.FontFamily;
    using PixelFormat = System.Drawing.Imaging.PixelFormat;
    using Rectangle = System.Drawing.Rectangle;

    public partial class NEditor : UserControl
    {
        #region "Class properties"

        /// <summary>
        /// The image and vector files now on display; null means no image. RemoveImage disposes it,
        /// and the worker threads read its ImgFile while holding LockCompositeChange.
        /// </summary>
        public NCanvasFile CanvasInputFile { get; set; } = null;
        /// <summary>
        /// Set once in the constructor from Xfn.IsValidLicense, together with _licenseType.
        /// </summary>
        private bool _isValidLicense;
        private eLicenseType _licenseType;

        /// <summary>
        /// Guards _composite and the canvas size fields, which the UI thread changes while the
        /// GetCompDIBits worker reads them to fetch pixels.
        /// </summary>
        public object LockCompositeChange
        {
            get { return _lockCompositeChange; }
        }
        /// <summary>
        /// Lets UserControl_Loaded run its setup only the first time, or again after
        /// _isViewSizeChanged is set; Unload clears it.
        /// </summary>
        private bool _isLoaded = false;

        internal double[] LineThicks
        {
            get { return _lineThicks; }
        }

        internal double[] FontSizes
        {
            get { return _fontSizes; }
        }

        public int MoveFactor { get; set; } = 10;
        #endregion

        #region "Editor properties"

        public NanLayer EditLayer
        {
            get { return _editLayer; }
        }

        public NObjectManager ObjectManager
        {
            get { return _objectManager; }
        }

        public NSelectedObj SelectedObjs
        {
            get { return _selectedObjs; }
        }

        /// <summary>
        /// Any assignment, even of the current mode, ends text editing, clears the selection,
        /// zeroes the tracked screen and world points, and removes an object still being created
        /// from the drawing. This keeps half-finished input from carrying over into the new mode.
        /// </summary>
        public eCanvasMode CanvasMode
        {
            get { return _canvasMode; }
            set
            {
                this.TextEndEditMode();
                this.SelectNone();
                _currentPt.X = _currentPt.Y = 0;
                _prevPt.X = _prevPt.Y = 0;
                _currentGp.x = _currentGp.y = 0;
                _prevGp.x = _prevGp.y = 0;
                _canvasMode = value;
                if (CreateNewItem != null)
                {
                    this.CanvasDrawing.DeleteChild(CreateNewItem);
                    CreateNewItem = null;
                }
            }
        }

        /// <summary>
        /// The selection and the drawing are cleared before the null check, so passing null leaves
        /// the canvas empty but keeps the old _editLayer. Otherwise the previous layer is disposed,
        /// and the new one is handed to CanvasDrawing and gets the magnifier delegate.
        /// </summary>
        public void SetEditLayer(NanLayer layer)
        {
            this.SelectedObjs.RemoveObjAll();
            this.SelectedObjs.Update();
            this.CanvasDrawing.Clear();
            if (layer == null)
                return;
            if (_editLayer != null)
            {
                _editLayer.Dispose();
                _editLayer = null;
            }
            _editLayer = layer;
            this.CanvasDrawing.EditLayer = layer;
            this.SetMagnifiedImageDelegate();
        }

        /// <summary>
        /// The size fields are written under the lock because GetCompDIBits uses CanvasWidth and
        /// CanvasHeight as the pixel size of each fetch. Both canvases are resized, and the warp
        /// coefficients are recomputed so screen and world conversions match the new size.
        /// </summary>
        public void SetCanvasSize(double width, double height)
        {
            lock (LockCompositeChange)
            {
                _canvasWidth = width;
                _canvasHeight = height;
            }
            this.canvasBack.Width = width;
            this.canvasBack.Height = height;
            this.canvasCtrl.Width = width;
            this.canvasCtrl.Height = height;
            if (CanvasArgs != null)
            {
                CanvasArgs.CanvasWidth = width;
                CanvasArgs.CanvasHeight = height;
                CanvasArgs.CalcWarpCoeff();
            }
        }

        public double CanvasWidth
        {
            get { return _canvasWidth; }
        }

        public double CanvasHeight
        {
            get { return _canvasHeight; }
        }

        public XDMComposite Composite
        {
            get { return _composite; }
            set { _composite = value; }
        }

        /// <summary>
        /// Forwards to the object manager; reads return 0 and writes are ignored while no manager
        /// exists.
        /// </summary>
        public int MaxUndoStack
        {
            get
            {
                if (ObjectManager != null)
                {
                    return ObjectManager.MaxUndoStack;
                }
                return 0;
            }
            set
            {
                if (ObjectManager != null)
                {
                    ObjectManager.MaxUndoStack = value;
                }
            }
        }
        #endregion

        #region "Class fields"

        private XRasterIO _rasterIO;
        private XDMComposite _composite;

        /// <summary>
        /// World-space counterparts of the WPF screen points below; the CanvasMode setter zeroes
        /// the current and previous pairs of both.
        /// </summary>
        private XVertex3d _currentGp = new XVertex3d();
        private XVertex3d _prevGp = new XVertex3d();
        private XVertex3d _startGp = new XVertex3d();
        private XVertex3d _endGp = new XVertex3d();
        private XVertex3d _endShiftGp = new XVertex3d();
        private Point _currentPt;
        private Point _startPt;
        private Point _endPt;
        private Point _prevPt;
        /// <summary>
        /// Scale of the last zoom step: ZoomIn stores step+1 and ZoomOut its reciprocal, so a step
        /// of 1 gives 2.0 or 0.5.
        /// </summary>
        private double _backImgSF = 1.0;
        /// <summary>
        /// Main raster pipeline. _t1 runs GetCompDIBits and _t2 runs GenerateBitmap, and the timer
        /// ticks on the UI thread. _isStartGetDIBits is true while a fetch is under way, and
        /// GenerateBitmap skips its work during that time.
        /// </summary>
        private Thread _t1 = null;
        private Thread _t2 = null;
        private DispatcherTimer _timer = null;
        private bool _isStartGetDIBits = false;
        private bool _isStartThread = false;
        private long _taskID = 0;

        /// <summary>
        /// The BCC pipeline, with the same layout as the fields above; it is started and stopped by
        /// StartThreadBCC and AbortThreadBCC.
        /// </summary>
        private Thread _t1BCC = null;
        private Thread _t2BCC = null;
        private DispatcherTimer _timerBCC = null;
        private bool _isStartGetDIBitsBCC = false;
        private bool _isStartThreadBCC = false;
        private long _taskIDBCC = 0;

        /// <summary>
        /// Stages of the main pipeline in order: draw requests, raw pixel data, then finished
        /// bitmaps. Each item carries the ID of the task it came from.
        /// </summary>
        private ConcurrentQueue<NDrawTask> _queueTask = new ConcurrentQueue<NDrawTask>();
        private ConcurrentQueue<NImageData> _queueImgData = new ConcurrentQueue<NImageData>();
        private ConcurrentQueue<NImageBitmap> _queueImgBitmap = new ConcurrentQueue<NImageBitmap>();

        /// <summary>
        /// The same three stages for the BCC pipeline.
        /// </summary>
        private ConcurrentQueue<NDrawTask> _queueTaskBCC = new ConcurrentQueue<NDrawTask>();
        private ConcurrentQueue<NImageData> _queueImgDataBCC = new ConcurrentQueue<NImageData>();
        private ConcurrentQueue<NImageBitmap> _queueImgBitmapBCC = new ConcurrentQueue<NImageBitmap>();

        private Dictionary<eAnnType, ReadOnlyCollection<eEditableProperty>> _objMenuDic = new Dictionary<eAnnType, ReadOnlyCollection<eEditableProperty>>();

        /// <summary>
        /// CanvasArgs holds the view transform, and CanvasDrawing renders the edit layer onto
        /// canvasBack and canvasCtrl; both are created in the constructor.
        /// </summary>
        internal NDrawArgs CanvasArgs = null;
        internal NDrawing CanvasDrawing = null;

        private double _canvasWidth;
        private double _canvasHeight;
        private object _lockCompositeChange = new object();

        /// <summary>
        /// Starts as an empty layer, which the constructor hands to NDrawing; SetEditLayer replaces
        /// it.
        /// </summary>
        private NanLayer _editLayer = new NanLayer();

        private NSelectedObj _selectedObjs = new NSelectedObj();
        private XHitFlag _hit = new XHitFlag();
        private XHitFlag _selHit = new XHitFlag();

        private eCanvasMode _canvasMode = eCanvasMode.None;

        /// <summary>
        /// Joined with a property name to form resource keys, for example "contextMenuItem_" +
        /// IndexmapType, and used as the start of generated menu item names.
        /// </summary>
        private const string _contextMenuItemKeyPrefix = "contextMenuItem_";
        private const string _contextMenuItemNamePrefix = "menuItem_";

        /// <summary>
        /// Choice lists filled in the constructor.
        /// </summary>
        private double[] _lineThicks;
        private double[] _fontSizes;
        private double[] _opacities;
        private double[] _lineShapeRatio;
        #endregion

        #region "Editor fields"

        private bool _isLButtonDown = false;
        /// <summary>
        /// An object under construction on the canvas; a change of CanvasMode deletes it from the
        /// drawing.
        /// </summary>
        private NanObj CreateNewItem = null;
        private NObjectManager _objectManager;
        private bool _isViewSizeChanged = false;
        private NanObj _selHitObj = null;
        private List<string> _fontNames;
        private ContextMenu _contextMenuRTB;
        public string ImageFilePath { get; internal set; } = string.Empty;
        /// <summary>
        /// Defaults to opaque black. It fills the canvas and image backgrounds and is passed to
        /// GetDIBits as the fill colour.
        /// </summary>
        public Color BackgroundColor { get; set; } = Color.FromArgb(255, 0, 0, 0);
        public bool AutoFocus { get; set; } = true;
        #endregion

        #region "Constructors"

        /// <summary>
        /// Order matters here. CanvasArgs must exist before SetCanvasSize so that the 100 x 100
        /// size reaches it, and CanvasDrawing must exist before the object manager and the
        /// selection, which both take it. The pipeline threads are created here but only start in
        /// StartThread.
        /// </summary>
        public NEditor()
        {
            this.InitializeComponent();
            this.RegisterObjectMenuItem();

            this.CanvasArgs = new NDrawArgs();
            this.SetCanvasSize(100, 100);
            this.CanvasDrawing = new NDrawing(this.canvasBack, this.canvasCtrl, this.CanvasArgs, _editLayer);
            _objectManager = new NObjectManager(this.CanvasDrawing);
            this.SelectedObjs.CanvasDrawing = this.CanvasDrawing;

            this.Initialize(this.imgCtrlImage);
            this.Initialize(this.imgCtrlTemp);

            // Both timers tick every 0.2 s, while the worker threads poll their queues every 100
            // ms.
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(0.2);
            _timer.Tick += this.tickThread;
            _t1 = new Thread(this.GetCompDIBits);
            _t2 = new Thread(this.GenerateBitmap);

            _timerBCC = new DispatcherTimer();
            _timerBCC.Interval = TimeSpan.FromSeconds(0.2);
            _timerBCC.Tick += this.thickThreadBCC;
            _t1BCC = new Thread(this.GetCompDIBitsBCC);
            _t2BCC = new Thread(this.GenerateBitmapBCC);

            _lineThicks = new double[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 20, 30 };
            _fontSizes = new double[] { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 };
            // Opacity choices run from 100 down to 1, giving 100 entries.
            List<double> lstOpacity = new List<double>();
            for (int i = 100; i >= 1; i--)
            {
                lstOpacity.Add(i);
            }
            _opacities = lstOpacity.ToArray();
            _lineShapeRatio = new double[] { 1, 2, 3, 4, 5, 6 };
            _fontNames = new List<string>();
            // Each system font is listed under its name for the current UI language when it has
            // one, and otherwise under FontFamily.ToString().
            XmlLanguage xmlLang = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentUICulture.Name);
            foreach (FontFamily item in Fonts.SystemFontFamilies)
            {
                if (item.FamilyNames.ContainsKey(xmlLang))
                {
                    _fontNames.Add(item.FamilyNames[xmlLang]);
                }
                else
                {
                    _fontNames.Add(item.ToString());
                }
            }

            _contextMenuRTB = this.FindResource("cmkeyRichTextBox") as ContextMenu;
            // Adds one submenu entry for each loaded index map, named "menuItem_Indexmap_0",
            // "menuItem_Indexmap_1" and so on. Each entry's tooltip is a styled UserControl bound
            // to the map's thumbnail, and all entries share one click handler.
            if (this.ObjectManager.LoadedIndexmapCount > 0)
            {
                MenuItem topMenuItemIndexmap = this.FindResource(_contextMenuItemKeyPrefix + eEditableProperty.IndexmapType) as MenuItem;
                int index = 0;
                foreach (IndexmapInfo di in this.ObjectManager.LoadedIndexmaps)
                {
                    MenuItem menuItem = new MenuItem();
                    menuItem.Name = _contextMenuItemNamePrefix + "Indexmap_" + index++;
                    menuItem.Header = di.Name;
                    UserControl thumbView = new UserControl();
                    thumbView.Style = this.FindResource("IndexmapThubnailToolTipUserControlStyle") as Style;
                    thumbView.DataContext = di.Thumbnail;
                    menuItem.ToolTip = thumbView;
                    menuItem.Click += this.menuItem_IndexmapType_Click;
                    menuItem.Style = this.FindResource("MenuItemStyle") as Style;
                    topMenuItemIndexmap.Items.Add(menuItem);
                }
            }
            // The three strings only receive output from the licence check; just the validity and
            // the type are kept.
            string strApp, strExp, strCmp;
            strApp = strExp = strCmp = "";
            _isValidLicense = Xfn.IsValidLicense(ref _licenseType, ref strApp, ref strExp, ref strCmp);
        }
        #endregion

        /// <summary>
        /// Sizes the background from ActualWidth and ActualHeight, so before layout, when both are
        /// 0, MakeBackgroundBitmapImage yields null.
        /// </summary>
        private void DrawCanvasBackground(Canvas canvas, Color clr)
        {
            double res = canvas.ActualWidth;
            double w = canvas.ActualHeight;
            BitmapImage BackImg = MakeBackgroundBitmapImage((int)res, (int)w, clr);
            canvas.Background = new ImageBrush(BackImg);
        }

        private void DrawImageBackground(Image img, Color clr)
        {
            double res = img.ActualWidth;
            double w = img.ActualHeight;
            BitmapImage BackImg = MakeBackgroundBitmapImage((int)res, (int)w, clr);
            img.Source = BackImg;
        }

        /// <summary>
        /// Returns null for a zero width or height. Otherwise it fills every pixel with SetPixel
        /// and saves the result as BMP into a memory stream. OnLoad decodes the stream immediately.
        /// </summary>
        private BitmapImage MakeBackgroundBitmapImage(int width, int height, Color clr)
        {
            if (width == 0 || height == 0)
            {
                return null;
            }
            Bitmap bitmap = new System.Drawing.Bitmap(width, height, PixelFormat.Format32bppArgb);
            if (bitmap == null)
            {
                return null;
            }
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    bitmap.SetPixel(i, j, clr);
                }
            }
            MemoryStream ms = new MemoryStream();
            bitmap.Save(ms, ImageFormat.Bmp);
            bitmap.Dispose();
            BitmapImage ret = new BitmapImage();
            ret.BeginInit();
            ret.StreamSource = ms;
            ret.CacheOption = BitmapCacheOption.OnLoad;
            ret.EndInit();
            return ret;
        }

        #region "Geo-referencing"
        public void SetSR(XSpatialReference sr)
        {
            this.CanvasArgs.SR = sr.Clone();
        }

        public XSpatialReference GetSR()
        {
            return this.CanvasArgs.SR.Clone();
        }
        #endregion

        #region "Navigation"

        /// <summary>
        /// Every setter in this region ends with CalcWarpCoeff, so the conversions below use the
        /// new scale or centre at once.
        /// </summary>
        public void SetWorldPerScreen(double wpx, double wpy)
        {
            this.CanvasArgs.SetWorldPerScreen(wpx, wpy);
            this.CanvasArgs.CalcWarpCoeff();
        }

        public void GetWorldPerScreen(ref double wpx, ref double wpy)
        {
            this.CanvasArgs.GetWorldPerScreen(ref wpx, ref wpy);
        }

        public double GetWorldPerScreenX()
        {
            return this.CanvasArgs.GetWorldPerScreenX();
        }

        public double GetWorldPerScreenY()
        {
            return this.CanvasArgs.GetWorldPerScreenY();
        }

        public void SetWorldToCenter(double cx, double cy)
        {
            this.CanvasArgs.SetWorldToCenter(cx, cy);
            this.CanvasArgs.CalcWarpCoeff();
        }

        public void GetWorldToCenter(ref double cx, ref double cy)
        {
            this.CanvasArgs.GetWorldToCenter(ref cx, ref cy);
        }

        /// <summary>
        /// Sets scale and centre together, then recomputes the coefficients a single time.
        /// </summary>
        public void SetWorld(double cx, double cy, double wpx, double wpy)
        {
            this.CanvasArgs.SetWorldPerScreen(wpx, wpy);
            this.CanvasArgs.SetWorldToCenter(cx, cy);
            this.CanvasArgs.CalcWarpCoeff();
        }

        public void WorldToScreen(ref double x, ref double y)
        {
            this.CanvasArgs.WorldToScreen(ref x, ref y);
        }

        public Point WorldToScreen(XVertex3d vtW)
        {
            return this.CanvasArgs.WorldToScreen(vtW);
        }

        public void ScreenToWorld(ref double x, ref double y)
        {
            this.CanvasArgs.ScreenToWorld(ref x, ref y);
        }

        public XVertex3d ScreenToWorld(Point pt)
        {
            return this.CanvasArgs.ScreenToWorld(pt);
        }

        public void ConvWorldToPixelLength(ref double lx, ref double ly)
        {
            this.CanvasArgs.ConvWorldToPixelLength(ref lx, ref ly);
        }

        public void ConvPixelToWorldLength(ref double lx, ref double ly)
        {
            this.CanvasArgs.ConvPixelToWorldLength(ref lx, ref ly);
        }

        /// <summary>
        /// Steps of zero or less are ignored. World units per pixel shrink by 1/(step+1): a step of
        /// 1 turns 2.0 into 1.0, doubling magnification. Text boxes are then updated to the new
        /// scale.
        /// </summary>
        public void ZoomIn(double zoom_step)
        {
            if (zoom_step <= 0)
                return;
            double sf = 1.0 / (zoom_step + 1.0);
            _backImgSF = (zoom_step + 1.0);
            double wpx = 0, wpy = 0;
            this.CanvasArgs.GetWorldPerScreen(ref wpx, ref wpy);
            wpx *= sf;
            wpy *= sf;
            this.CanvasArgs.SetWorldPerScreen(wpx, wpy);
            this.CanvasArgs.CalcWarpCoeff();
            CanvasDrawing.SetTextBoxWpp();
        }

        /// <summary>
        /// The inverse of ZoomIn: a step of 1 turns 2.0 world units per pixel into 4.0.
        /// </summary>
        public void ZoomOut(double zoom_step)
        {
            if (zoom_step <= 0)
                return;
            double sf = zoom_step + 1.0;
            _backImgSF = 1.0 / (zoom_step + 1.0);
            double wpx = 0, wpy = 0;
            this.CanvasArgs.GetWorldPerScreen(ref wpx, ref wpy);
            wpx *= sf;
            wpy *= sf;
            this.CanvasArgs.SetWorldPerScreen(wpx, wpy);
            this.CanvasArgs.CalcWarpCoeff();
            CanvasDrawing.SetTextBoxWpp();
        }

        /// <summary>
        /// Fits the view first, then redraws the raster and the vectors for the new transform.
        /// </summary>
        public void ZoomFit()
        {
            this.ZoomFitArea();
            this.RefreshImage();
            this.RefreshVector(true);
            this.DrawBackgroundImageOnZoomFit();
        }

        private void ZoomFitArea()
        {
            // All four bounds start at 0. If an input file has no ImgFile, the fit falls back to the
            // edit layer extent or the canvas size.
            double xmin, xmax, ymin, ymax = xmin = xmax = ymin = 0.0;
            if (this.CanvasInputFile != null && this.CanvasInputFile.ImgFile != null)
            {
                if (this.CanvasInputFile.ImgFile != null)
                {
                    this.CanvasInputFile.ImgFile.GetBoundRect(ref xmin, ref xmax, ref ymin, ref ymax);
                }
            }
            else if (this.EditLayer != null && this.EditLayer.Count > 0)
            {
                this.EditLayer.CalcRange();
                xmin = this.EditLayer.Minx;
                xmax = this.EditLayer.Maxx;
                ymin = this.EditLayer.Miny;
                ymax = this.EditLayer.Maxy;
            }
            else
            {
                xmin = 0;
                xmax = this.CanvasWidth;
                ymin = 0;
                ymax = this.CanvasHeight;
            }
            // After the fit, both image controls are reinitialized and the canvas background is
            // repainted for the new view.
            this.CanvasArgs.ZoomFit(xmin, xmax, ymin, ymax);
            this.Initialize(this.imgCtrlImage);
            this.Initialize(this.imgCtrlTemp);

            this.DrawCanvasBackground(this.canvasBack, BackgroundColor);
        }

        /// <summary>
        /// Converts screen (0,0) and (nDX,nDY) to world points and pans by their difference. At 2
        /// world units per pixel, with world x growing with screen x, nDX = 10 gives startX - endX
        /// = -20, so the centre moves 20 units the other way.
        /// </summary>
        private void PanScreen(double nDX, double nDY)
        {
            double startX = 0, startY = 0;
            this.CanvasArgs.ScreenToWorld(ref startX, ref startY);
            double endX = nDX, endY = nDY;
            this.CanvasArgs.ScreenToWorld(ref endX, ref endY);
            this.PanWorld(startX - endX, startY - endY);
        }

        /// <summary>
        /// Shifts the world point at the view centre by (dx, dy) and recomputes the transform.
        /// </summary>
        private void PanWorld(double dx, double dy)
        {
            double wx = 0.0, wy = 0.0;
            this.CanvasArgs.GetWorldToCenter(ref wx, ref wy);
            wx += dx;
            wy += dy;
            this.CanvasArgs.SetWorldToCenter(wx, wy);
            this.CanvasArgs.CalcWarpCoeff();
        }

        #endregion
        #region "Raster image"
        /// <summary>
        /// Locked entry point; SetXDMCompositeNoLock is for callers that already hold
        /// LockCompositeChange.
        /// </summary>
        private void SetXDMComposite()
        {
            lock (LockCompositeChange)
            {
                SetXDMCompositeNoLock();
            }
        }

        /// <summary>
        /// With no image, any existing composite is disposed and cleared. With three or more bands,
        /// an RGB composite is built in which bands 0, 1 and 2 go to slots 2, 1 and 0. Each slot
        /// gets its own linear stretch cut at 0 to 255. With fewer bands, band 0 alone is shown as
        /// gray.
        /// </summary>
        private void SetXDMCompositeNoLock()
        {
            if (this.CanvasInputFile == null || this.CanvasInputFile.ImgFile == null)
            {
                if (_composite != null)
                {
                    _composite.Dispose();
                    _composite = null;
                }
                return;
            }
            _composite = new XDMComposite();
            if (this.CanvasInputFile.ImgFile.NumBand >= 3)
            {
                _composite.Mode = eCompMode.COMP_RGB;
                var band1 = this.CanvasInputFile.ImgFile.GetBandAt(0);
                var band2 = this.CanvasInputFile.ImgFile.GetBandAt(1);
                var band3 = this.CanvasInputFile.ImgFile.GetBandAt(2);
                _composite.SetBand(ref band3, 0);
                _composite.SetBand(ref band2, 1);
                _composite.SetBand(ref band1, 2);

                for (int i = 0; i < 3; i++)
                {
                    _composite.SetStretchCoverage(eCompStretchCoverage.STRETCH_BAND_INDEPENDENT, i);
                    _composite.SetCutType(eCompCutType.CUT_DEFAULT, i);
                    _composite.SetCutMin(0.0, i);
                    _composite.SetCutMax(255.0, i);
                    _composite.SetStretchType(eCompStretchType.STRETCH_LINEAR, i);
                }
            }
            else
            {
                _composite.Mode = eCompMode.COMP_GRAY;

                var band = this.CanvasInputFile.ImgFile.GetBandAt(0);
                _composite.SetBand(ref band, 0);

                _composite.SetStretchCoverage(eCompStretchCoverage.STRETCH_BAND_INDEPENDENT, 0);
                _composite.SetCutType(eCompCutType.CUT_DEFAULT, 0);
                _composite.SetCutMin(0.0, 0);
                _composite.SetCutMax(255.0, 0);
                _composite.SetStretchType(eCompStretchType.STRETCH_LINEAR, 0);
            }
        }

        /// <summary>
        /// Both pipelines are stopped before RemoveImage disposes the composite and the file they
        /// read. The view then returns to pixel coordinates fitted to the canvas, and all
        /// backgrounds are repainted.
        /// </summary>
        public void ClearCanvas()
        {
            this.AbortThread();
            this.AbortThreadBCC();
            this.SelectNone();
            if (this.EditLayer != null)
            {
                this.EditLayer.Clear();
            }
            this.UpdateVector();
            this.RemoveImage();

            this.CanvasArgs.SR.CoordType = eCoordType.PIXEL;      //Default Type
            this.CanvasArgs.ZoomFit(0, this.CanvasWidth, 0, this.CanvasHeight);
            this.Initialize(this.imgCtrlImage);
            this.Initialize(this.imgCtrlTemp);

            this.DrawCanvasBackground(this.canvasBack, BackgroundColor);
            this.DrawImageBackground(this.imgCtrlImage, BackgroundColor);
            this.DrawImageBackground(this.imgCtrlTemp, BackgroundColor);
        }

        /// <summary>
        /// A null file is ignored. The spatial reference comes from the image if there is one, and
        /// otherwise from the vector file. Only the first vector layer becomes the edit layer, and
        /// the threads are started even when there is no image.
        /// </summary>
        public void DisplayImage(NCanvasFile canvasFile)
        {
            if (canvasFile == null)
            {
                return;
            }

            this.ClearCanvas();
            this.CanvasInputFile = canvasFile;

            if (canvasFile.ImgFile != null)
            {
                this.ImageFilePath = canvasFile.ImgFile.FilePath;
                this.CanvasArgs.SR = canvasFile.ImgFile.SR.Clone();
            }
            this.SetXDMComposite();
            this.StartThread();

            if (this.CanvasInputFile.VecFile != null && this.CanvasInputFile.VecFile.Count > 0)
            {
                var layer = this.CanvasInputFile.VecFile[0];
                this.SetEditLayer(layer);
                if (canvasFile.ImgFile == null)
                {
                    this.CanvasArgs.SR = this.CanvasInputFile.VecFile.Sr.Clone();
                }
            }

            this.ZoomFit();
        }


        /// <summary>
        /// Resets the task counter, starts the timer and recreates either thread only if
        /// AbortThread cleared it.
        /// </summary>
        private void StartThread()
        {
            _taskID = 0;
            _timer.Start();
            if (_t1 == null)
            {
                _t1 = new Thread(this.GetCompDIBits);
            }
            _t1.Start();
            if (_t2 == null)
            {
                _t2 = new Thread(this.GenerateBitmap);
            }
            _t2.Start();
            _isStartThread = true;
        }

        /// <summary>
        /// Only threads that are still alive are aborted and set to null, so StartThread builds new
        /// ones. The timer is stopped as well.
        /// </summary>
        private void AbortThread()
        {
            if (_t1 != null && _t1.IsAlive == true)
            {
                _t1.Abort();
                _t1 = null;
            }
            if (_t2 != null && _t2.IsAlive == true)
            {
                _t2.Abort();
                _t2 = null;
            }
            if (_timer != null)
                _timer.Stop();
            _isStartThread = false;
        }

        private void StartThreadBCC()
        {
            _taskIDBCC = 0;
            _timerBCC.Start();
            if (_t1BCC == null)
            {
                _t1BCC = new Thread(this.GetCompDIBitsBCC);
            }
            _t1BCC.Start();
            if (_t2BCC == null)
            {
                _t2BCC = new Thread(this.GenerateBitmapBCC);
            }
            _t2BCC.Start();
            _isStartThreadBCC = true;
        }

        private void AbortThreadBCC()
        {
            if (_t1BCC != null && _t1BCC.IsAlive == true)
            {
                _t1BCC.Abort();
                _t1BCC = null;
            }
            if (_t2BCC != null && _t2BCC.IsAlive == true)
            {
                _t2BCC.Abort();
                _t2BCC = null;
            }
            if (_timerBCC != null)
                _timerBCC.Stop();
            _isStartThreadBCC = false;
        }

        /// <summary>
        /// The composite is disposed inside the lock, so the worker never meets it half-disposed
        /// within its own locked block. The input file is disposed and cleared after the lock is
        /// released.
        /// </summary>
        private void RemoveImage()
        {
            lock (LockCompositeChange)
            {
                if (_composite != null)
                {
                    _composite.Dispose();
                }
                _composite = null;
            }
            if (this.CanvasInputFile != null)
            {
                this.CanvasInputFile.Dispose();
            }
            this.CanvasInputFile = null;

        }

        #endregion

        /// <summary>
        /// Applies the thumb styles to the selection handles and fits the view, on first load or
        /// after a view size change.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!_isLoaded || _isViewSizeChanged)
            {
                this.DrawCanvasBackground(this.canvasBack, BackgroundColor);
                this.ZoomFit();
                Style tpRotate = (Style)this.FindResource("ThumbRotateStyle");
                this.SelectedObjs.SetThumbRotateStyle(tpRotate);
                Style tpScale = (Style)this.FindResource("ThumbScaleStyle");
                this.SelectedObjs.SetThumbScaleStyle(tpScale);
                Style tpVertex = (Style)this.FindResource("ThumbVertexStyle");
                this.SelectedObjs.SetThumbVertexStyle(tpVertex);
                _isLoaded = true;
                _isViewSizeChanged = false;
            }
        }

        /// <summary>
        /// Stops both pipelines, drops the image and clears _isLoaded, so the next Loaded event
        /// runs the setup again.
        /// </summary>
        public void Unload()
        {
            AbortThread();
            AbortThreadBCC();
            this.RemoveImage();
            _isLoaded = false;
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Screen corners (0, H) and (W, 0) convert to the world minimum and maximum of the view.
        /// Null is returned if no image is loaded or the view misses band 0's bounds. left and top
        /// come back as the screen position of the world top-left, and the fetch size is the canvas
        /// size.
        /// </summary>
        private byte[] GetCompositeDIBits(ref int nWidthBytes, ref double left, ref double top, ref int nTarW_Actual, ref int nTarH_Actual)
        {
            if (this.CanvasInputFile == null || this.CanvasInputFile.ImgFile == null)
            {
                return null;
            }

            double wxmin, wxmax, wymin, wymax;
            wxmin = wymax = 0;
            wxmax = CanvasWidth;
            wymin = CanvasHeight;
            this.CanvasArgs.ScreenToWorld(ref wxmin, ref wymin);
            this.CanvasArgs.ScreenToWorld(ref wxmax, ref wymax);
            double fxmin = 0.0;
            double fxmax = 0.0;
            double fymin = 0.0;
            double fymax = 0.0;
            this.CanvasInputFile.ImgFile.GetBandAt(0).GetBoundRect(ref fxmin, ref fxmax, ref fymin, ref fymax);
            if (wxmin > fxmax || wymin > fymax || wxmax < fxmin || wymax < fymin)
            {
                return null;
            }

            left = wxmin;
            top = wymax;
            this.CanvasArgs.WorldToScreen(ref left, ref top);
            nTarW_Actual = (int)(this.CanvasWidth);
            nTarH_Actual = (int)(this.CanvasHeight);
            return this._composite.GetDIBits(wxmin, wymin, wxmax, wymax, nTarW_Actual, nTarH_Actual, ref nWidthBytes, BackgroundColor);
        }

        /// <summary>
        /// Returns null for missing data, or when either side is under 10 pixels. The bytes are
        /// copied unchanged into a 32bpp ARGB bitmap, so the data must fit stride x height; at a
        /// stride of width x 4, 800 x 600 needs 1,920,000 bytes.
        /// </summary>
        private System.Drawing.Bitmap MakeBitmap(byte[] pDIB, int nTarW_Actual, int nTarH_Actual)
        {
            if (pDIB == null)
            {
                return null;
            }

            if (nTarW_Actual < 10 || nTarH_Actual < 10)
            {
                return null;
            }
            Bitmap bitmap = new Bitmap(nTarW_Actual, nTarH_Actual, PixelFormat.Format32bppArgb);
            BitmapData picData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
            Marshal.Copy(pDIB, 0, picData.Scan0, pDIB.Length);
            bitmap.UnlockBits(picData);
            return bitmap;
        }

        /// <summary>
        /// Disposes the bitmap passed in, so callers must not use it afterwards. The pixels are
        /// re-encoded as BMP and loaded at once with OnLoad.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapImage MakeBitmapImage(System.Drawing.Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return null;
            }

            MemoryStream ms = new MemoryStream();
            bitmap.Save(ms, ImageFormat.Bmp);
            bitmap.Dispose();
            BitmapImage ret = new BitmapImage();
            ret.BeginInit();
            ret.StreamSource = ms;
            ret.CacheOption = BitmapCacheOption.OnLoad;
            ret.EndInit();
            return ret;
        }

        /// <summary>
        /// Worker loop polling every 100 ms. A task is discarded if another is already queued, so
        /// only the newest view is fetched.
        /// </summary>
        private void GetCompDIBits()
        {
            while (true)
            {
                System.Threading.Thread.Sleep(100);
                NDrawTask taskObj = null;
                this._queueTask.TryDequeue(out taskObj);
                if (taskObj == null)
                    continue;

                if (_queueTask.Count > 0)
                {
                    continue;
                }

                this._isStartGetDIBits = true;

                double ulx = 0.0;
                double uly = 0.0;
                double brx = 0.0;
                double bry = 0.0;
                int widthBytes = 0;
                byte[] pDIB = null;
                // The view rectangle, image bounds and composite are read under the lock. A
                // continue inside the block leaves the lock, because lock releases on any exit.
                lock (LockCompositeChange)
                {
                    if (this.CanvasInputFile.ImgFile != null)
                    {
                        brx = CanvasWidth;
                        bry = CanvasHeight;
                        // Screen bottom-left gives world (ulx, bry) and screen top-right gives
                        // (brx, uly), so bry is the low y and uly the high y.
                        this.CanvasArgs.ScreenToWorld(ref ulx, ref bry);
                        this.CanvasArgs.ScreenToWorld(ref brx, ref uly);

                        double fxmin = 0.0;
                        double fxmax = 0.0;
                        double fymin = 0.0;
                        double fymax = 0.0;
                        this.CanvasInputFile.ImgFile.GetBandAt(0).GetBoundRect(ref fxmin, ref fxmax, ref fymin, ref fymax);
                        if (ulx > fxmax || bry > fymax || brx < fxmin || uly < fymin)
                        {
                            continue;
                        }

                        // Checked again just before the costly fetch, so a task already out of
                        // date is skipped.
                        if (_queueTask.Count > 0)
                        {
                            continue;
                        }

                        pDIB = this._composite.GetDIBits(ulx, bry, brx, uly, (int)CanvasWidth, (int)CanvasHeight, ref widthBytes, BackgroundColor);
                        // Rows must be exactly 4 bytes per pixel for MakeBitmap's straight copy;
                        // with a width of 801 anything but 3204 is rejected.
                        if (CanvasWidth * 4 != widthBytes)
                        {
                            pDIB = null;
                        }
                    }
                }
                if (pDIB != null)
                {
                    // The world top-left and the task ID travel with the pixels, so the consumer
                    // knows which view they belong to.
                    NImageData imgData = new NImageData();
                    imgData.Data = pDIB;
                    imgData.Width = (int)CanvasWidth;
                    imgData.Height = (int)CanvasHeight;
                    imgData.Ulx = ulx;
                    imgData.Uly = uly;
                    imgData.WidthBytes = widthBytes;
                    imgData.ID = taskObj.ID;
                    this._queueImgData.Enqueue(imgData);
                    Console.WriteLine(string.Format("GetCompDIBits data size({0}, {1}), LeftTop({2}, {3}), taskID={4}", imgData.Width, imgData.Height, imgData.Ulx, imgData.Uly, imgData.ID));
                    this._isStartGetDIBits = false;
                }
                else
                {
                    this._isStartGetDIBits = false;
                }
            }
        }

        /// <summary>
        /// Second pipeline stage, polling every 100 ms. An item is dropped if newer data is queued
        /// or a fetch is under way, since fresher pixels are on the way. Items under 10 pixels on a
        /// side are also dropped.
        /// </summary>
        private void GenerateBitmap()
        {
            NImageData imgData = null;
            while (true)
            {
                System.Threading.Thread.Sleep(100);
                if (this._queueImgData.TryDequeue(out imgData) == false)
                {
                    continue;
                }
                if (imgData == null)
                    continue;

                if (_queueImgData.Count > 0)
                {
                    continue;
                }

                if (this._isStartGetDIBits == true)
                    continue;
                if (imgData.Width < 10 || imgData.Height < 10)
                    continue;

                System.Drawing.Bitmap bitmap = MakeBitmap(imgData.Data, imgData.Width, imgData.Height);
                if (bitmap == null)
                {
                    continue;
                }
                // Checked again after the bitmap is built, since a new fetch may have started
                // meanwhile.
                if (this._isStartGetDIBits == true)
                    continue;

                // Copies the size, world top-left and task ID, so the bitmap can be placed and
                // matched to its request.
                var imgBitmap = new NImageBitmap();
                imgBitmap.BitmapImg = bitmap;
                imgBitmap.Width = imgData.Width;
                imgBitmap.Height = imgData.Height;
                imgBitmap.Ulx = imgData.Ulx;
                imgBitmap.Uly = imgData.Uly;
                imgBitmap.ID = imgData.ID;
                _queueImgBitmap.Enqueue(imgBitmap);
                Console.WriteLine(string.Format("GenerateBitmap data size({0}, {1}), LeftTop({2}, {3})", imgData.Width, imgData.Height, imgData.Ulx, imgData.Uly));
            }
        }
    }
}
