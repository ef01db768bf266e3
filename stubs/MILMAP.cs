// Stand-in for the native map engine (Elnovex.XDL.MILMAP.*), its render-layer bridge
// (NXMilmapLayerBridge), the flat call surfaces of the map view (the Xfn.XMilmap* functions, the
// Module1 draw-args functions, NativeMethods of the composites layer) and the native bitmap a
// capture gives. There is no OpenGL and no map data here: map tiles are not rendered, and the
// engine's scale source holds the CADRG chart series (1:5M to 1:5K, smallest scale first; a
// scale's ID is its denominator), all usable, with no pin-board scales. A view keeps the source it
// is given, its centre (longitude, latitude), scale index and zoom factor within the scale, grid
// layer (type, visibility), toolbox (mode, units, line thickness, font size) and settings; a
// window pixel is the scale's denominator over the factor at 96 pixels an inch, a degree as
// 111319.49 m. Each time it is invalidated it paints its window with GDI+: its background
// colour, then each render layer's render pass (vertices in map coordinates) and ortho pass
// (vertices in window pixels), the vertices of each pass joined by lines. The engine hands wheel
// and key messages for its views to the views' bridges and, where the host lets it, zooms one
// step on the wheel (to the next scale, or twice or half the factor) about the mouse or, as the
// view's zoom type says, the centre (a Coord zoom too: nothing sets a point for it). A destroyed
// view's block is not freed (its wrapper keeps the grid layer's address).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using Elnovex.NXDL.NXMilmap;
using Elnovex.XDL;
using Elnovex.XDL.GR;
using Elnovex.XDL.MILMAP;
using Elnovex.XDL.RS;

namespace Elnovex.XDL
{
    /// <summary>
    /// A bitmap: 32-bit BGRA rows of 4 * Width bytes, top row first.
    /// </summary>
    public unsafe struct XBitmap
    {
        public int Width;
        public int Height;
        public byte* Bits;
    }
}

namespace Elnovex.XDL.MILMAP
{
    public struct XMilmapScaleSource
    {
        /// <summary>
        /// The scale denominators, smallest scale first.
        /// </summary>
        internal static readonly int[] Scales = { 5000000, 2000000, 1000000, 500000, 250000, 100000, 50000, 25000, 10000, 5000 };

        public long Reserved;

        public bool IsUsableScale(int nScaleIndex) => nScaleIndex >= 0 && nScaleIndex < Scales.Length;
        public bool IsUsablePBPScale(int nScaleIndex) => false;
        public int FindScale(int nID) => Array.IndexOf(Scales, nID);
        public int GetNumOfScale() => Scales.Length;
        public int GetNumOfPBPScale() => 0;
    }

    public struct XMilmapLayerGrid
    {
        public enum Type
        {
            Degrees = 0,
            GARS = 1
        }

        public Type GridType;
        public bool Visible;
    }

    public struct XMilmapToolbox
    {
        public enum eMode
        {
            None,
            DistanceMeasurer,
            PathMeasurer,
            AreaMeasurer,
            CircleMeasurer,
            AngleMeasurer
        }

        public enum eDistUnit
        {
            Meter,
            KiloMeter,
            Yard,
            NauticalMile,
            Feet,
            Mile
        }

        public enum eAreaUnit
        {
            SquareMeter,
            SquareKiloMeter,
            SquareYard,
            SquareFeet
        }

        public eMode Mode;
        public eDistUnit DistUnit;
        public eAreaUnit AreaUnit;
        public double Thick;
        public int Font;

        public eMode GetMode() => Mode;
        public void SetMode(eMode mode) => Mode = mode;
        public double LineThick() => Thick;
        public void LineThick(double value) => Thick = value;
        public int FontSize() => Font;
        public void FontSize(int value) => Font = value;
    }

    public unsafe struct XMilmapDrawArgs
    {
        public XMilmapView* View;
        public double DrawingRatio;
        public float Brightness, Saturation, Contrast;
    }

    /// <summary>
    /// The layer's block begins with its composite manager, so freeing the layer frees the
    /// manager's composites too. The composites are kept, not drawn.
    /// </summary>
    public unsafe struct XMilmapLayerComposites
    {
        public XDMCompManager Manager;
        public bool ShaderAlgorithm;

        public static XMilmapLayerComposites* ConstructInPlace(XMilmapLayerComposites* p) => p;
        public XDMCompManager* GetCompManager() { fixed (XDMCompManager* m = &Manager) return m; }
        public bool EnableShaderAlgorithm(bool bEnable) { ShaderAlgorithm = bEnable; return true; }
        public bool Invalidate() => true;
    }

    internal sealed class MilmapViewState
    {
        internal NXMilmapView View;
        internal readonly List<IntPtr> Layers = new List<IntPtr>();
        internal bool Painting;
    }

    public unsafe struct XMilmapView
    {
        public enum MILMAP_ZOOM_TYPE
        {
            MOUSE_POSITION = 0,
            COORD = 1,
            VIEW_CENTER = 2
        }

        public enum MILMAP_WHEELZOOM_ACTION
        {
            BY_SCALE_INDEX = 0,
            BY_ZOOM_FACTOR = 1
        }

        public int ID;
        public XMilmapScaleSource* Source;
        public int ScaleIndex;
        public double Factor;
        public double CenterX, CenterY;
        public XMilmapDrawArgs Args;
        public XMilmapLayerGrid Grid;
        public XMilmapToolbox Toolbox;
        public MILMAP_ZOOM_TYPE ZoomType;
        public MILMAP_WHEELZOOM_ACTION WheelZoomAction;
        public bool Cross, Freeze, InverseMouseWheel, InverseMouseButton, ControlRatio, RenderCycle;
        public double ResolutionMin, ResolutionMax;
        public XBitmap Capture;

        /// <summary>
        /// The view that renders on this thread.
        /// </summary>
        [ThreadStatic]
        private static XMilmapView* s_rendering;

        private XMilmapView* Self
        {
            get { fixed (XMilmapView* p = &this) return p; }
        }

        internal MilmapViewState State
        {
            get { return NativeHeap.State<MilmapViewState>(Self); }
        }

        internal static XMilmapView* New(int id, NXMilmapView view)
        {
            XMilmapView* p = (XMilmapView*)NativeHeap.Allocate((ulong)sizeof(XMilmapView));
            p->ID = id;
            p->Factor = 1.0;
            p->Args.View = p;
            p->Args.DrawingRatio = 1.0;
            p->Args.Brightness = p->Args.Saturation = p->Args.Contrast = 1f;
            p->Toolbox.Thick = 1.0;
            p->Toolbox.Font = 12;
            p->State.View = view;
            return p;
        }

        /// <summary>
        /// The view stops painting and taking messages and lets its layers go.
        /// </summary>
        internal void Forget()
        {
            State.Layers.Clear();
            State.View = null;
            NativeHeap.Free(Capture.Bits);
            Capture = default(XBitmap);
        }

        public void SetSource(XMilmapScaleSource* pSource) => Source = pSource;
        public XMilmapLayerGrid* GetGridLayer() => &Self->Grid;
        public XMilmapToolbox* GetToolbox() => &Self->Toolbox;
        internal XMilmapDrawArgs* GetDrawArgs() => &Self->Args;

        internal bool IsExistScale(int index) => Source != null && Source->IsUsableScale(index);

        private Size WindowSize
        {
            get { return State.View != null ? State.View.ClientSize : Size.Empty; }
        }

        /// <summary>
        /// The size of a window pixel in degrees.
        /// </summary>
        private double DegreesPerPixel
        {
            get { return CADRGScale * 0.0254 / 96 / 111319.49; }
        }

        internal double CADRGScale
        {
            get { return XMilmapScaleSource.Scales[ScaleIndex] / Factor; }
        }

        /// <summary>
        /// The index of the scale nearest to the denominator.
        /// </summary>
        private static int Nearest(double denominator)
        {
            int[] scales = XMilmapScaleSource.Scales;
            return Enumerable.Range(0, scales.Length).OrderBy(i => Math.Abs(Math.Log(scales[i] / denominator))).First();
        }

        internal int CalculateScale() => Nearest(CADRGScale);

        /// <summary>
        /// Zooms to the scale and factor, keeping the map point (ox, oy) window pixels from the
        /// centre where it is.
        /// </summary>
        public bool Zoom(int scaleIndex, double factor, double ox = 0, double oy = 0)
        {
            if (!IsExistScale(scaleIndex) || !(factor > 0))
            {
                return false;
            }
            double d = DegreesPerPixel;
            ScaleIndex = scaleIndex;
            Factor = factor;
            CenterX += ox * (d - DegreesPerPixel);
            CenterY -= oy * (d - DegreesPerPixel);
            Invalidate();
            return true;
        }

        /// <summary>
        /// Shows the rectangle (longitude, latitude) whole at the scale, or with bAuto at the scale
        /// nearest to the one that fits it, zoomed to fit.
        /// </summary>
        public bool ZoomFitRect(int scaleIndex, double llx, double lly, double urx, double ury, bool bAuto)
        {
            Size size = WindowSize;
            if (!(urx > llx && ury > lly) || size.Width <= 0 || size.Height <= 0)
            {
                return false;
            }
            double denominator = Math.Max((urx - llx) / size.Width, (ury - lly) / size.Height) * 111319.49 * 96 / 0.0254;
            if (bAuto)
            {
                scaleIndex = Nearest(denominator);
            }
            if (!IsExistScale(scaleIndex))
            {
                return false;
            }
            ScaleIndex = scaleIndex;
            CenterX = (llx + urx) / 2;
            CenterY = (lly + ury) / 2;
            double factor = XMilmapScaleSource.Scales[scaleIndex] / denominator;
            if (!(factor > 0))
            {
                return false;
            }
            Factor = factor;
            return true;
        }

        public bool SetGeoToCenter(int scaleIndex, double x, double y)
        {
            if (!IsExistScale(scaleIndex))
            {
                return false;
            }
            ScaleIndex = scaleIndex;
            CenterX = x;
            CenterY = y;
            Invalidate();
            return true;
        }

        public bool AddRenderLayer(XRenderLayer* layer)
        {
            if (layer == null || State.Layers.Contains((IntPtr)layer))
            {
                return false;
            }
            State.Layers.Add((IntPtr)layer);
            return true;
        }

        public bool RemoveRenderLayer(XRenderLayer* layer)
        {
            return State.Layers.Remove((IntPtr)layer);
        }

        /// <summary>
        /// Paints the window now, if it is shown; a paint asked for while painting is dropped.
        /// </summary>
        public void Invalidate()
        {
            NXMilmapView view = State.View;
            if (view == null || view.IsDisposed || !view.IsHandleCreated || !view.Visible)
            {
                return;
            }
            using (Bitmap back = Render())
            {
                if (back != null)
                {
                    using (Graphics window = view.CreateGraphics())
                    {
                        window.DrawImageUnscaled(back, 0, 0);
                    }
                }
            }
        }

        /// <summary>
        /// The frame the window shows, kept as the view's capture; null with no window to show.
        /// </summary>
        internal XBitmap* CaptureScreen()
        {
            using (Bitmap frame = Render())
            {
                if (frame == null)
                {
                    return null;
                }
                NativeHeap.Free(Capture.Bits);
                Capture.Width = frame.Width;
                Capture.Height = frame.Height;
                Capture.Bits = (byte*)NativeHeap.Allocate((ulong)(4 * frame.Width * frame.Height));
                BitmapData data = frame.LockBits(new Rectangle(Point.Empty, frame.Size), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                for (int y = 0; y < frame.Height; y++)
                {
                    Buffer.MemoryCopy((byte*)data.Scan0 + y * data.Stride, Capture.Bits + 4 * y * frame.Width, 4 * frame.Width, 4 * frame.Width);
                }
                frame.UnlockBits(data);
                return &Self->Capture;
            }
        }

        /// <summary>
        /// The background, then each layer's render and ortho passes.
        /// </summary>
        private Bitmap Render()
        {
            MilmapViewState state = State;
            Size size = WindowSize;
            if (state.Painting || state.View == null || size.Width <= 0 || size.Height <= 0)
            {
                return null;
            }
            state.Painting = true;
            XMilmapView* previous = s_rendering;
            s_rendering = Self;
            Bitmap back = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb);
            try
            {
                using (Graphics g = Graphics.FromImage(back))
                {
                    g.Clear(state.View.BackColor);
                    foreach (IntPtr l in state.Layers.ToArray())
                    {
                        MilmapLayerState layer = NXMilmapLayerBridge.Of(l);
                        if (layer != null)
                        {
                            Pass(g, layer.Render, false);
                            Pass(g, layer.OrthoRender, true);
                        }
                    }
                }
            }
            finally
            {
                s_rendering = previous;
                state.Painting = false;
            }
            return back;
        }

        /// <summary>
        /// A render pass of the layer: its vertices are in map coordinates, placed in the window
        /// by the view's centre and scale, or in window pixels for the ortho pass.
        /// </summary>
        private void Pass(Graphics g, NXMilmapLayerRenderEventInner render, bool ortho)
        {
            Size size = WindowSize;
            double d = DegreesPerPixel, cx = CenterX, cy = CenterY;
            int id = ID;
            ViewLines.Pass(g, ortho ? (Func<double, double, PointF>)((x, y) => new PointF((float)x, (float)y))
                : (x, y) => new PointF((float)(size.Width / 2.0 + (x - cx) / d), (float)(size.Height / 2.0 - (y - cy) / d)),
                () => render?.Invoke(id));
        }

        /// <summary>
        /// The draw args of the view that renders with the ID on this thread, or null.
        /// </summary>
        internal static XMilmapDrawArgs* RenderingArgs(int id)
        {
            return (s_rendering != null && s_rendering->ID == id) ? s_rendering->GetDrawArgs() : null;
        }

        /// <summary>
        /// Wheel and key messages for the view: the bridge decides; on the wheel the view then
        /// zooms one step, about the mouse (MOUSE_POSITION) or the centre (VIEW_CENTER, and COORD:
        /// nothing sets a point for it). True when the message is done with: the wheel always, a
        /// key when the host's handler stopped it.
        /// </summary>
        internal bool Message(uint msg, ulong wParam, long lParam)
        {
            NXMilmapView view = State.View;
            IntPtr self = (IntPtr)Self;
            return ViewMessage.Handle(view, msg, wParam, lParam, InverseMouseWheel, view.OnMouseWheelBridge, view.OnKeyDownBridge, view.OnKeyUpBridge, (step, mouse) =>
            {
                XMilmapView* p = (XMilmapView*)self;
                bool atMouse = p->ZoomType == MILMAP_ZOOM_TYPE.MOUSE_POSITION;
                double ox = atMouse ? mouse.X - view.ClientSize.Width / 2.0 : 0, oy = atMouse ? mouse.Y - view.ClientSize.Height / 2.0 : 0;
                if (p->WheelZoomAction == MILMAP_WHEELZOOM_ACTION.BY_SCALE_INDEX)
                    p->Zoom(p->ScaleIndex + step, p->Factor, ox, oy);
                else
                    p->Zoom(p->ScaleIndex, p->Factor * Math.Pow(2, step), ox, oy);
            });
        }
    }

    public unsafe struct XMilmapEngine
    {
        public XMilmapScaleSource Source;
        public int LastID;

        private XMilmapEngine* Self
        {
            get { fixed (XMilmapEngine* p = &this) return p; }
        }

        private List<IntPtr> Views
        {
            get { return NativeHeap.State<List<IntPtr>>(Self); }
        }

        internal static XMilmapEngine* New()
        {
            return (XMilmapEngine*)NativeHeap.Allocate((ulong)sizeof(XMilmapEngine));
        }

        internal static void Delete(XMilmapEngine* p)
        {
            p->Views.ForEach(v => ((XMilmapView*)v)->Forget());
            NativeHeap.Free(p);
        }

        public XMilmapScaleSource* GetSource() => &Self->Source;

        /// <summary>
        /// A new view on the window, or null when the window is no map view.
        /// </summary>
        internal XMilmapView* CreateView(NativeWindowHandle* hwnd)
        {
            NXMilmapView view = Control.FromHandle((IntPtr)hwnd) as NXMilmapView;
            if (view == null)
            {
                return null;
            }
            XMilmapView* p = XMilmapView.New(++LastID, view);
            Views.Add((IntPtr)p);
            return p;
        }

        public bool DeleteView(XMilmapView* view)
        {
            if (!Views.Remove((IntPtr)view))
            {
                return false;
            }
            view->Forget();
            return true;
        }

        /// <summary>
        /// A message for a view's window, or a wheel message while the mouse is over a view, goes to
        /// that view.
        /// </summary>
        internal bool PreTranslateMessage(NativeWindowHandle* hwnd, uint msg, ulong wParam, long lParam)
        {
            foreach (IntPtr v in Views.ToArray())
            {
                NXMilmapView view = ((XMilmapView*)v)->State.View;
                if (ViewMessage.IsFor(view, view != null && view.IsUnderMouse(), (IntPtr)hwnd, msg))
                {
                    return ((XMilmapView*)v)->Message(msg, wParam, lParam);
                }
            }
            return false;
        }
    }
}

namespace Elnovex.NXDL.NXMilmap
{
    /// <summary>
    /// The callbacks a bridge calls, kept by the bridge's address.
    /// </summary>
    internal sealed class MilmapLayerState
    {
        internal NXMilmapLayerRenderEventInner Render, OrthoRender;
    }

    /// <summary>
    /// The native render layer that calls a managed layer back; its block is marked so a view can
    /// tell it from its other layers.
    /// </summary>
    public unsafe struct NXMilmapLayerBridge
    {
        private const long Mark = 0x4547444952424C4D;

        public long Tag;

        internal static NXMilmapLayerBridge* New(NXMilmapLayerClearEventInner clear, NXMilmapLayerRenderEventInner render, NXMilmapLayerRenderEventInner orthoRender, NXMilmapLayerWndProcEventInner wndProc)
        {
            NXMilmapLayerBridge* p = (NXMilmapLayerBridge*)NativeHeap.Allocate((ulong)sizeof(NXMilmapLayerBridge));
            p->Tag = Mark;
            MilmapLayerState state = NativeHeap.State<MilmapLayerState>(p);
            state.Render = render;
            state.OrthoRender = orthoRender;
            return p;
        }

        /// <summary>
        /// The callbacks of the layer, or null when the layer is no bridge.
        /// </summary>
        internal static MilmapLayerState Of(IntPtr layer)
        {
            return ((NXMilmapLayerBridge*)layer)->Tag == Mark ? NativeHeap.State<MilmapLayerState>((void*)layer) : null;
        }
    }

    /// <summary>
    /// The allocator under the name the composites layer uses.
    /// </summary>
    internal static unsafe class NativeMethods
    {
        internal static void* New(ulong size) => Module1.@new(size);
        internal static void Delete(void* p, ulong size) => Module1.delete(p, size);
    }
}

namespace Elnovex.NXDL
{
    public static unsafe partial class Xfn
    {
        internal static XBitmap* XMilmapView_CaptureScreen(XMilmapView* p) => p->CaptureScreen();
        internal static bool XMilmapView_Zoom_NEX(XMilmapView* p, int scaleIndex, double factor) => p->Zoom(scaleIndex, factor);
        internal static bool XMilmapView_ZoomFitRect_NEX(XMilmapView* p, int scaleIndex, double llx, double lly, double urx, double ury, bool bAuto) => p->ZoomFitRect(scaleIndex, llx, lly, urx, ury, bAuto);
        internal static bool XMilmapView_SetGeoToCenter_NEX(XMilmapView* p, int scaleIndex, double x, double y) => p->SetGeoToCenter(scaleIndex, x, y);
        internal static bool XMilmapView_IsExistScale_NEX(XMilmapView* p, int index) => p->IsExistScale(index);
        internal static int XMilmapView_CalculateScale(XMilmapView* p) => p->CalculateScale();
        internal static double XMilmapView_CalculateCADRGScale(XMilmapView* p) => p->CADRGScale;
        internal static void XMilmapView_RefreshScreen_NEX(XMilmapView* p) => p->Invalidate();
        internal static bool XMilmapView_AddRenderLayer_NEX(XMilmapView* p, XRenderLayer* layer) => p->AddRenderLayer(layer);
        internal static bool XMilmapView_RemoveRenderLayer_NEX(XMilmapView* p, XRenderLayer* layer) => p->RemoveRenderLayer(layer);
        internal static XMilmapDrawArgs* XMilmapView_GetDrawArgs_NEX(XMilmapView* p) => p->GetDrawArgs();
        internal static XMilmapDrawArgs* XMilmapDrawArgs_Of(int nViewAreaID) => XMilmapView.RenderingArgs(nViewAreaID);
        internal static XMilmapToolbox* XMilmapView_GetToolbox_NEX(XMilmapView* p) => p->GetToolbox();
        internal static void XMilmapView_ShowCross_NEX(XMilmapView* p, bool value) => p->Cross = value;
        internal static void XMilmapView_SetResolutionThreshold(XMilmapView* p, double minRes, double maxRes)
        {
            p->ResolutionMin = minRes;
            p->ResolutionMax = maxRes;
        }

        internal static XMilmapView.MILMAP_ZOOM_TYPE XMilmapView_GetZoomType_NEX(XMilmapView* p) => p->ZoomType;
        internal static void XMilmapView_SetZoomType_NEX(XMilmapView* p, XMilmapView.MILMAP_ZOOM_TYPE value) => p->ZoomType = value;
        internal static XMilmapView.MILMAP_WHEELZOOM_ACTION XMilmapView_GetWheelZoomAction_NEX(XMilmapView* p) => p->WheelZoomAction;
        internal static void XMilmapView_SetWheelZoomAction_NEX(XMilmapView* p, XMilmapView.MILMAP_WHEELZOOM_ACTION value) => p->WheelZoomAction = value;
        internal static bool XMilmapView_IsFreezeViewArea_NEX(XMilmapView* p) => p->Freeze;
        internal static void XMilmapView_FreezeViewArea_NEX(XMilmapView* p, bool value) => p->Freeze = value;
        internal static bool XMilmapView_IsInverseMouseWheel(XMilmapView* p) => p->InverseMouseWheel;
        internal static void XMilmapView_SetInverseMouseWheel(XMilmapView* p, bool value) => p->InverseMouseWheel = value;
        internal static bool XMilmapView_IsInverseMouseButton(XMilmapView* p) => p->InverseMouseButton;
        internal static void XMilmapView_InverseMouseButton(XMilmapView* p, bool value) => p->InverseMouseButton = value;
        internal static bool XMilmapView_IsExtentEnableControlRatio_NEX(XMilmapView* p) => p->ControlRatio;
        internal static void XMilmapView_ExtentEnableControlRatio_NEX(XMilmapView* p, bool value) => p->ControlRatio = value;
        internal static bool XMilmapView_RenderCycleIsOn_NEX(XMilmapView* p) => p->RenderCycle;
        internal static void XMilmapView_RenderCycleSwitchOn_NEX(XMilmapView* p, bool value) => p->RenderCycle = value;

        internal static bool XMilmapLayerGrid_GetVisible(XMilmapLayerGrid* p) => p->Visible;
        internal static void XMilmapLayerGrid_SetVisible(XMilmapLayerGrid* p, bool value) => p->Visible = value;
        internal static XMilmapLayerGrid.Type XMilmapLayerGrid_GetType(XMilmapLayerGrid* p) => p->GridType;
        internal static void XMilmapLayerGrid_SetType(XMilmapLayerGrid* p, XMilmapLayerGrid.Type value) => p->GridType = value;

        internal static XMilmapToolbox.eMode XMilmapToolbox_GetMode(XMilmapToolbox* p) => p->GetMode();
        internal static void XMilmapToolbox_SetMode(XMilmapToolbox* p, XMilmapToolbox.eMode value) => p->SetMode(value);
        internal static XMilmapToolbox.eDistUnit XMilmapToolbox_GetDistUnit(XMilmapToolbox* p) => p->DistUnit;
        internal static void XMilmapToolbox_SetDistUnit(XMilmapToolbox* p, XMilmapToolbox.eDistUnit value) => p->DistUnit = value;
        internal static XMilmapToolbox.eAreaUnit XMilmapToolbox_GetAreaUnit(XMilmapToolbox* p) => p->AreaUnit;
        internal static void XMilmapToolbox_SetAreaUnit(XMilmapToolbox* p, XMilmapToolbox.eAreaUnit value) => p->AreaUnit = value;
    }
}

internal unsafe partial class Module1
{
    internal static void eby(XMilmapDrawArgs* p) => p->View->Invalidate();
    internal static double ebv(XMilmapDrawArgs* p) => p->DrawingRatio;
    internal static void ebu(XMilmapDrawArgs* p, double value) => p->DrawingRatio = value;
    internal static void ebq(XMilmapDrawArgs* p, float value) => p->Brightness = value;
    internal static void ebp(XMilmapDrawArgs* p, float value) => p->Saturation = value;
    internal static void ebr(XMilmapDrawArgs* p, float value) => p->Contrast = value;
}
