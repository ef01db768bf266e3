// Stand-in for the native image engine, view and layers (Elnovex.XDL.IMAGE.*), the view's
// camera and stereo types (Elnovex.XDL.GR), the flat call surfaces the image layers use (NET_,
// XDL2, the Module1 image functions) and glVertex3d. There is no OpenGL here. A view keeps its
// state (its layers, its camera: the world point at the window's centre and the world size of a
// pixel, or another view's camera it follows; stereo and background-map settings, spatial
// reference, mouse options) and, each time it is invalidated or takes or drops a layer, paints
// its window with GDI+: every layer (its child layers in their child order, as
// NXImageView.SortControl leaves them): its composites (their display bits at the view's zoom and
// pan, between the layer's back-buffer events) and a vector editor's objects (stubs/VCE.cs);
// then the view's render event, in which the vertices the host draws through XImageGraphics
// (window pixels) are joined by lines, and then its render-end event.
// The engine hands wheel and key messages for its views to the views' bridges and, where the
// host lets it, zooms one step (twice or half the scale) on the wheel. Layers keep the settings
// given; grid, bound-box and UI layers draw nothing, and nothing here edits with the mouse. A
// destroyed view's block is not freed.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using Elnovex.NXDL.NXImage;
using Elnovex.XDL;
using Elnovex.XDL.CC;
using Elnovex.XDL.GR;
using Elnovex.XDL.IMAGE;
using Elnovex.XDL.RS;

/// <summary>
/// A native window handle.
/// </summary>
internal struct NativeWindowHandle
{
}

namespace Elnovex.XDL.GR
{
    public enum XSTEREO_TYPE
    {
        NONE = 0,
        ANAGLYPH = 1,
        LINE_INTERLACED = 2
    }

    public enum XSTEREO_COLORMASK
    {
        RED = 0,
        GREEN = 1,
        BLUE = 2,
        CYAN = 3
    }

    /// <summary>
    /// A camera looking straight down: the world point at the window's centre and the world size
    /// of a window pixel.
    /// </summary>
    public struct XCameraStateEarth
    {
        public double CenterX;
        public double CenterY;
        public double WorldPerScreenX;
        public double WorldPerScreenY;
    }
}

namespace Elnovex.XDL.IMAGE
{
    public struct XImageEngine
    {
        public long Reserved;
    }

    public struct XImageLayerBase
    {
        public long Reserved;
    }

    public struct XImageLayerBaseGDI
    {
        public XImageLayerBase Base;
    }

    public struct XImageLayerGrid
    {
        public XImageLayerBase Base;
    }

    public struct XImageLayerBoundBox
    {
        public XImageLayerBase Base;
    }

    public struct XImageLayerUI
    {
        public XImageLayerBase Base;
    }

    public struct XImageLayerComposites
    {
        public XImageLayerBaseGDI Base;
    }

    public struct XImageLayerStereoComposites
    {
        public XImageLayerBaseGDI Base;
    }

    public struct XImageLayerCompLink
    {
        public enum eSwipeMode
        {
            Horizontal,
            Vertical
        }

        public XImageLayerBaseGDI Base;
    }

    /// <summary>
    /// A view's draw args.
    /// </summary>
    public unsafe struct XImageViewDrawArgs
    {
        public XImageView* View;
    }

    /// <summary>
    /// The state a layer keeps, by its address.
    /// </summary>
    internal class ImageLayerState
    {
        internal IntPtr View;
        /// <summary>
        /// The composite managers the layer owns and draws, bottom first unless FirstInFront;
        /// Right is a stereo layer's right one, not drawn.
        /// </summary>
        internal readonly List<IntPtr> Managers = new List<IntPtr>();
        internal bool FirstInFront;
        internal IntPtr Right;
        internal NXImageLayer_Event_void UpdateStart;
        internal NXImageLayer_Event_void UpdateEnd;
        internal int Locks;
        internal bool Cache, PixelBased, GeoGrid, ShowBoundary, UseCustomCursorOffsetUnit;
        internal int SwipeMode;
        internal float FrontAlpha = 1f;
        internal double CursorOffset, CustomCursorOffsetUnit, YOffset;
        internal double[] Bound = new double[4];
        internal int[] Kernel = new int[2];
        internal int[] Search = new int[4];

        internal static unsafe ImageLayerState Of(void* p)
        {
            return NativeHeap.State<ImageLayerState>(p);
        }

        /// <summary>
        /// Frees what the layer owns (its composite managers, the stereo right one), as the layer
        /// is deleted.
        /// </summary>
        internal virtual unsafe void Release()
        {
            Managers.ForEach(m => NativeHeap.Free((void*)m));
            NativeHeap.Free((void*)Right);
        }

        /// <summary>
        /// Draws what the layer holds besides its composites, each vertex placed in the window.
        /// </summary>
        internal virtual void Draw(Graphics g, Func<double, double, PointF> place)
        {
        }

        internal bool Lock()
        {
            Locks++;
            return true;
        }

        internal bool UnLock()
        {
            return Locks > 0 && Locks-- > 0;
        }

        internal unsafe IEnumerable<RsComposite> Composites
        {
            get { return (FirstInFront ? Managers.AsEnumerable().Reverse() : Managers).SelectMany(m => Module1.CompManagerComposites((XDMCompManager*)m)); }
        }

        /// <summary>
        /// A new layer of the kind that owns count composite managers.
        /// </summary>
        internal static unsafe T* New<T>(T* p, int count) where T : unmanaged
        {
            ImageLayerState layer = Of(p);
            for (int i = 0; i < count; i++)
            {
                layer.Managers.Add((IntPtr)NativeHeap.Allocate((ulong)sizeof(XDMCompManager)));
            }
            return p;
        }
    }

    internal sealed class ImageViewState
    {
        internal NXImageView View;
        internal readonly List<IntPtr> Layers = new List<IntPtr>();
        internal bool Painting;
    }

    public unsafe struct XImageView
    {
        public XCameraStateEarth Camera;
        /// <summary>
        /// Another view's camera this view follows, or null.
        /// </summary>
        public XCameraStateEarth* Linked;
        public CC.XSpatialReference* SR;
        public XSTEREO_TYPE StereoType;
        public double StereoPixelOffsetX, StereoPixelOffsetY;
        public XSTEREO_COLORMASK StereoColorMaskL, StereoColorMaskR;
        public bool StereoFirstLineAsLeft, StereoSwap;
        public XImageLayerBase* StereoFocusLayer;
        public bool BackgroundMapVisible, BackgroundMapInterpolPixel;
        public float BackgroundMapAlpha, BackgroundMapContrast, BackgroundMapBrightness, BackgroundMapSaturation;
        public int BackgroundMapCutType, BackgroundMapStretchType, BackgroundMapStretchCoverage;
        public double BackgroundMapCutMin, BackgroundMapCutMax;
        public bool InverseMouseWheel, InverseMouseButton;
        public double ResolutionThresholdMin, ResolutionThresholdMax;

        private XImageView* Self
        {
            get { fixed (XImageView* p = &this) return p; }
        }

        internal ImageViewState State
        {
            get { return NativeHeap.State<ImageViewState>(Self); }
        }

        private XCameraStateEarth* Cam
        {
            get { return Linked != null ? Linked : &Self->Camera; }
        }

        internal static XImageView* New(NXImageView view)
        {
            XImageView* p = (XImageView*)NativeHeap.Allocate((ulong)sizeof(XImageView));
            p->Camera.WorldPerScreenX = p->Camera.WorldPerScreenY = 1.0;
            p->SR = (CC.XSpatialReference*)NativeHeap.Allocate((ulong)sizeof(CC.XSpatialReference));
            p->BackgroundMapAlpha = p->BackgroundMapContrast = p->BackgroundMapBrightness = p->BackgroundMapSaturation = 1f;
            p->State.View = view;
            return p;
        }

        private Size WindowSize
        {
            get { return State.View != null ? State.View.ClientSize : Size.Empty; }
        }

        public bool AddImageLayer(XImageLayerBase* layer)
        {
            if (State.Layers.Contains((IntPtr)layer))
            {
                return false;
            }
            State.Layers.Add((IntPtr)layer);
            ImageLayerState.Of(layer).View = (IntPtr)Self;
            Invalidate();
            return true;
        }

        public bool RemoveImageLayer(XImageLayerBase* layer)
        {
            if (!State.Layers.Remove((IntPtr)layer))
            {
                return false;
            }
            ImageLayerState.Of(layer).View = IntPtr.Zero;
            Invalidate();
            return true;
        }

        internal void Forget()
        {
            State.Layers.ForEach(l => ImageLayerState.Of((void*)l).View = IntPtr.Zero);
            State.Layers.Clear();
            State.View = null;
        }

        /// <summary>
        /// Fits the window to what the layers' composites cover; false when they cover nothing.
        /// </summary>
        internal bool FitLayers(IEnumerable<IntPtr> layers)
        {
            double minx = double.MaxValue, miny = double.MaxValue, maxx = double.MinValue, maxy = double.MinValue;
            foreach (RsComposite c in layers.SelectMany(l => ImageLayerState.Of((void*)l).Composites))
            {
                double x0, y0, x1, y1;
                if (c.Bounds(out x0, out y0, out x1, out y1))
                {
                    minx = Math.Min(minx, x0);
                    miny = Math.Min(miny, y0);
                    maxx = Math.Max(maxx, x1);
                    maxy = Math.Max(maxy, y1);
                }
            }
            return minx < maxx && ZoomFitRect(minx, miny, maxx, maxy);
        }

        public bool ZoomFit()
        {
            return FitLayers(State.Layers);
        }

        /// <summary>
        /// A window pixel becomes a pixel of the layers' first band; false with no band.
        /// </summary>
        internal bool ZoomOneToOne(IEnumerable<IntPtr> layers)
        {
            RsComposite c = layers.SelectMany(l => ImageLayerState.Of((void*)l).Composites).FirstOrDefault(k => k.Channels[0].Band != null);
            if (c == null)
            {
                return false;
            }
            RsBand band = RsBand.Of(c.Channels[0].Band);
            return SetWorldPerScreen(band.XPixelSize, band.YPixelSize);
        }

        public bool ZoomOneToOne()
        {
            return ZoomOneToOne(State.Layers);
        }

        /// <summary>
        /// Zooms in (above 0) or out (below 0) by 2 to the power of factor, about the centre.
        /// </summary>
        public bool Zoom(double factor)
        {
            return SetWorldPerScreen(Cam->WorldPerScreenX / Math.Pow(2, factor), Cam->WorldPerScreenY / Math.Pow(2, factor));
        }

        public bool ZoomFitRect(double llx, double lly, double urx, double ury)
        {
            Size size = WindowSize;
            if (!(urx > llx && ury > lly) || size.Width <= 0 || size.Height <= 0)
            {
                return false;
            }
            double wp = Math.Max((urx - llx) / size.Width, (ury - lly) / size.Height);
            return SetWorldToCenter((llx + urx) / 2, (lly + ury) / 2) && SetWorldPerScreen(wp, wp);
        }

        public bool SetWorldToCenter(double x, double y)
        {
            Cam->CenterX = x;
            Cam->CenterY = y;
            return true;
        }

        public bool SetWorldPerScreen(double x, double y)
        {
            if (!(x > 0 && y > 0))
            {
                return false;
            }
            Cam->WorldPerScreenX = x;
            Cam->WorldPerScreenY = y;
            return true;
        }

        public void* GetCameraState()
        {
            return Cam;
        }

        /// <summary>
        /// Follows the camera (null: its own again, from where the followed one was).
        /// </summary>
        public void LinkCameraFrom(XCameraStateEarth* camera)
        {
            Camera = *Cam;
            Linked = (camera == &Self->Camera) ? null : camera;
        }

        /// <summary>
        /// The scale denominator at 96 pixels an inch, the world in metres (a degree as 111319.49 m).
        /// </summary>
        public int CalculateScale()
        {
            double metres = Cam->WorldPerScreenX * (CcNative.SRIsGeographic(SR) ? 111319.49 : 1.0);
            return (int)Math.Round(metres * 96 / 0.0254);
        }

        public void SetSR(CC.XSpatialReference* sr)
        {
            CcNative.SRCopy(SR, sr);
        }

        /// <summary>
        /// The background map is drawn from the view's own spatial reference.
        /// </summary>
        public CC.XSpatialReference* GetBackgroundMapOriginSR()
        {
            return SR;
        }

        public bool GetInverseMouseWheel() { return InverseMouseWheel; }
        public void SetInverseMouseWheel(bool value) { InverseMouseWheel = value; }
        public bool GetInverseMouseButton() { return InverseMouseButton; }
        public void SetInverseMouseButton(bool value) { InverseMouseButton = value; }
        public XSTEREO_TYPE GetStereoViewType() { return StereoType; }
        public void SetStereoViewType(XSTEREO_TYPE value) { StereoType = value; }
        public double GetStereoPixelOffsetX() { return StereoPixelOffsetX; }
        public void SetStereoPixelOffsetX(double value) { StereoPixelOffsetX = value; }
        public double GetStereoPixelOffsetY() { return StereoPixelOffsetY; }
        public void SetStereoPixelOffsetY(double value) { StereoPixelOffsetY = value; }
        public XSTEREO_COLORMASK GetStereoColorMaskL() { return StereoColorMaskL; }
        public void SetStereoColorMaskL(XSTEREO_COLORMASK value) { StereoColorMaskL = value; }
        public XSTEREO_COLORMASK GetStereoColorMaskR() { return StereoColorMaskR; }
        public void SetStereoColorMaskR(XSTEREO_COLORMASK value) { StereoColorMaskR = value; }
        public bool GetStereoFirstLineAsLeft() { return StereoFirstLineAsLeft; }
        public void SetStereoFirstLineAsLeft(bool value) { StereoFirstLineAsLeft = value; }
        public bool GetStereoSwap() { return StereoSwap; }
        public void SetStereoSwap(bool value) { StereoSwap = value; }
        public void SetStereoFocusLayer(XImageLayerBase* layer) { StereoFocusLayer = layer; }
        public bool GetBackgroundMapVisible() { return BackgroundMapVisible; }
        public void SetBackgroundMapVisible(bool value) { BackgroundMapVisible = value; }
        public float GetBackgroundMapAlpha() { return BackgroundMapAlpha; }
        public void SetBackgroundMapAlpha(float value) { BackgroundMapAlpha = value; }
        public float GetBackgroundMapContrast() { return BackgroundMapContrast; }
        public void SetBackgroundMapContrast(float value) { BackgroundMapContrast = value; }
        public float GetBackgroundMapBrightness() { return BackgroundMapBrightness; }
        public void SetBackgroundMapBrightness(float value) { BackgroundMapBrightness = value; }
        public float GetBackgroundMapSaturation() { return BackgroundMapSaturation; }
        public void SetBackgroundMapSaturation(float value) { BackgroundMapSaturation = value; }
        public bool GetBackgroundMapInterpolPixel() { return BackgroundMapInterpolPixel; }
        public void SetBackgroundMapInterpolPixel(bool value) { BackgroundMapInterpolPixel = value; }
        public int GetBackgroundMapStretchType() { return BackgroundMapStretchType; }
        public void SetBackgroundMapStretchType(int value) { BackgroundMapStretchType = value; }
        public int GetBackgroundMapStretchCoverage() { return BackgroundMapStretchCoverage; }
        public void SetBackgroundMapStretchCoverage(int value) { BackgroundMapStretchCoverage = value; }
        public void SetResolutionThresholdMin(double value) { ResolutionThresholdMin = value; }
        public void SetResolutionThresholdMax(double value) { ResolutionThresholdMax = value; }

        public void SetBackgroundMapCutType(int type, double cutmin, double cutmax)
        {
            BackgroundMapCutType = type;
            BackgroundMapCutMin = cutmin;
            BackgroundMapCutMax = cutmax;
        }

        public bool BackgroundMapInvalidate()
        {
            Invalidate();
            return true;
        }

        /// <summary>
        /// Paints the window now, if it is shown; a paint asked for while painting is dropped.
        /// </summary>
        public void Invalidate()
        {
            ImageViewState state = State;
            NXImageView view = state.View;
            Size size = WindowSize;
            IntPtr self = (IntPtr)Self;
            ViewPaint.Paint(view, size, ref state.Painting, g =>
            {
                foreach (IntPtr l in ((XImageView*)self)->PaintOrder())
                {
                    ImageLayerState layer = ImageLayerState.Of((void*)l);
                    layer.UpdateStart?.Invoke();
                    foreach (RsComposite c in layer.Composites)
                    {
                        ((XImageView*)self)->Draw(g, c, size);
                    }
                    layer.UpdateEnd?.Invoke();
                    layer.Draw(g, (x, y) => ((XImageView*)self)->Place(x, y, size));
                }
                ViewLines.Pass(g, (x, y) => new PointF((float)x, (float)y), () => view.OnRenderInner?.Invoke());
            }, () => view.OnRenderEndInner?.Invoke());
        }

        /// <summary>
        /// The layers, bottom first: those that are the view's children in their child order (as
        /// NXImageView.SortControl leaves them), in the places they hold among the others.
        /// </summary>
        private IntPtr[] PaintOrder()
        {
            List<IntPtr> layers = State.Layers;
            List<IntPtr> children = State.View.Controls.OfType<NXImageLayer>().Select(c => c.GetNativePtr()).Where(layers.Contains).ToList();
            int next = 0;
            return layers.Select(l => children.Contains(l) ? children[next++] : l).ToArray();
        }

        /// <summary>
        /// The window point of a world point.
        /// </summary>
        private PointF Place(double x, double y, Size size)
        {
            XCameraStateEarth* cam = Cam;
            return new PointF((float)((x - cam->CenterX) / cam->WorldPerScreenX + size.Width / 2.0), (float)(size.Height / 2.0 - (y - cam->CenterY) / cam->WorldPerScreenY));
        }

        /// <summary>
        /// The composite's display bits over the window pixels its bands cover.
        /// </summary>
        private void Draw(Graphics g, RsComposite c, Size size)
        {
            double minx, miny, maxx, maxy;
            if (!c.Bounds(out minx, out miny, out maxx, out maxy))
            {
                return;
            }
            XCameraStateEarth* cam = Cam;
            int x0 = Math.Max(0, (int)Math.Floor((minx - cam->CenterX) / cam->WorldPerScreenX + size.Width / 2.0));
            int x1 = Math.Min(size.Width, (int)Math.Ceiling((maxx - cam->CenterX) / cam->WorldPerScreenX + size.Width / 2.0));
            int y0 = Math.Max(0, (int)Math.Floor(size.Height / 2.0 - (maxy - cam->CenterY) / cam->WorldPerScreenY));
            int y1 = Math.Min(size.Height, (int)Math.Ceiling(size.Height / 2.0 - (miny - cam->CenterY) / cam->WorldPerScreenY));
            if (x1 <= x0 || y1 <= y0)
            {
                return;
            }
            byte[] bits = new byte[4 * (x1 - x0) * (y1 - y0)];
            fixed (byte* p = bits)
            {
                double wx = cam->CenterX - size.Width / 2.0 * cam->WorldPerScreenX, wy = cam->CenterY + size.Height / 2.0 * cam->WorldPerScreenY;
                if (c.DIBits(wx + x0 * cam->WorldPerScreenX, wy - y1 * cam->WorldPerScreenY, wx + x1 * cam->WorldPerScreenX, wy - y0 * cam->WorldPerScreenY, x1 - x0, y1 - y0, p, 0))
                {
                    using (Bitmap image = new Bitmap(x1 - x0, y1 - y0, 4 * (x1 - x0), PixelFormat.Format32bppArgb, (IntPtr)p))
                    {
                        g.DrawImageUnscaled(image, x0, y0);
                    }
                }
            }
        }

        /// <summary>
        /// Wheel and key messages for the view: the bridge decides; on the wheel the view then
        /// zooms one step. True when the message is done with: the wheel always, a key when the
        /// host's handler stopped it.
        /// </summary>
        internal bool Message(uint msg, ulong wParam, long lParam)
        {
            NXImageView view = State.View;
            if (view == null)
            {
                return false;
            }
            IntPtr self = (IntPtr)Self;
            return ViewMessage.Handle(view, msg, wParam, lParam, InverseMouseWheel, view.OnMouseWheelBridge, view.OnKeyDownBridge, view.OnKeyUpBridge, (step, mouse) =>
            {
                ((XImageView*)self)->Zoom(step);
                ((XImageView*)self)->Invalidate();
            });
        }
    }
}

/// <summary>
/// The allocator under the name the UI, comp-link and composites layers use.
/// </summary>
internal static unsafe class XDL2
{
    internal static void* @new(ulong size)
    {
        return Module1.@new(size);
    }

    internal static void delete(void* p, ulong size)
    {
        Module1.delete(p, size);
    }
}

/// <summary>
/// The image layers' flat call surface.
/// </summary>
internal static unsafe class NET_
{
    internal static XImageLayerUI* NXDL_New_XImageLayerUI(XImageLayerUI* p) => p;
    internal static XImageLayerCompLink* NXDL_New_XImageLayerCompLink(XImageLayerCompLink* p) => ImageLayerState.New(p, 2);
    internal static XImageLayerComposites* NXDL_New_XImageLayerComposites(XImageLayerComposites* p) => ImageLayerState.New(p, 1);
    internal static XDMCompManager* NXDL_XImageLayerComposites_GetXDMCompManager(XImageLayerComposites* p) => (XDMCompManager*)ImageLayerState.Of(p).Managers[0];
    internal static XDMCompManager* NXDL_XImageLayerCompLink_GetXDLCompManager1(XImageLayerCompLink* p) => (XDMCompManager*)ImageLayerState.Of(p).Managers[0];
    internal static XDMCompManager* NXDL_XImageLayerCompLink_GetXDLCompManager2(XImageLayerCompLink* p) => (XDMCompManager*)ImageLayerState.Of(p).Managers[1];

    internal static void NXDL_XImageLayerComposites_SetUpdateBackBufferEvents(XImageLayerComposites* p, NXImageLayer_Event_void start, NXImageLayer_Event_void end)
    {
        ImageLayerState.Of(p).UpdateStart = start;
        ImageLayerState.Of(p).UpdateEnd = end;
    }

    internal static bool NXDL_XImageLayerComposites_ZoomFit(XImageLayerComposites* p) => ZoomFit(p);
    internal static bool NXDL_XImageLayerCompLink_ZoomFit(XImageLayerCompLink* p) => ZoomFit(p);

    /// <summary>
    /// Fits the layer's view to the layer; false outside a view.
    /// </summary>
    internal static bool ZoomFit(void* p)
    {
        XImageView* view = (XImageView*)ImageLayerState.Of(p).View;
        return view != null && view->FitLayers(new[] { (IntPtr)p });
    }

    internal static bool NXDL_XImageLayerComposites_Lock(XImageLayerComposites* p) => ImageLayerState.Of(p).Lock();
    internal static bool NXDL_XImageLayerComposites_UnLock(XImageLayerComposites* p) => ImageLayerState.Of(p).UnLock();
    internal static bool NXDL_XImageLayerCompLink_Lock(XImageLayerCompLink* p) => ImageLayerState.Of(p).Lock();
    internal static bool NXDL_XImageLayerCompLink_UnLock(XImageLayerCompLink* p) => ImageLayerState.Of(p).UnLock();
    internal static void NXDL_XImageLayerComposites_ShowPixelBased(XImageLayerComposites* p, bool value) => ImageLayerState.Of(p).PixelBased = value;
    internal static void NXDL_XImageLayerBaseGDI_EnableCache(XImageLayerBaseGDI* p, bool value) => ImageLayerState.Of(p).Cache = value;

    /// <summary>
    /// No texture is made without OpenGL.
    /// </summary>
    internal static int NXDL_XImageLayerBaseGDI_TextureID(XImageLayerBaseGDI* p) => 0;

    internal static bool NXDL_XImageLayerCompLink_EnableCache(XImageLayerCompLink* p, bool value)
    {
        ImageLayerState.Of(p).Cache = value;
        return true;
    }

    /// <summary>
    /// The first or the second manager's composites are drawn last, on top (the second until set).
    /// </summary>
    internal static void NXDL_XImageLayerCompLink_SetComp1Front(XImageLayerCompLink* p) => ImageLayerState.Of(p).FirstInFront = true;
    internal static void NXDL_XImageLayerCompLink_SetComp2Front(XImageLayerCompLink* p) => ImageLayerState.Of(p).FirstInFront = false;
    internal static XImageLayerCompLink.eSwipeMode NXDL_XImageLayerCompLink_GetSwipeMode(XImageLayerCompLink* p) => (XImageLayerCompLink.eSwipeMode)ImageLayerState.Of(p).SwipeMode;
    internal static void NXDL_XImageLayerCompLink_SetSwipeMode(XImageLayerCompLink* p, XImageLayerCompLink.eSwipeMode value) => ImageLayerState.Of(p).SwipeMode = (int)value;
    internal static float NXDL_XImageLayerCompLink_GetFrontAlpha(XImageLayerCompLink* p) => ImageLayerState.Of(p).FrontAlpha;
    internal static void NXDL_XImageLayerCompLink_SetFrontAlpha(XImageLayerCompLink* p, float value) => ImageLayerState.Of(p).FrontAlpha = value;
    internal static void NXDL_XImageLayerCompLink_ShowBoundary(XImageLayerCompLink* p, bool value) => ImageLayerState.Of(p).ShowBoundary = value;
}

internal unsafe partial class Module1
{
    internal static XImageEngine* CreateImageEngine()
    {
        return (XImageEngine*)NativeHeap.Allocate((ulong)sizeof(XImageEngine));
    }

    internal static void DeleteImageEngine(XImageEngine* engine)
    {
        NativeHeap.Free(engine);
    }

    /// <summary>
    /// A new view on the window, or null when the window is no image view.
    /// </summary>
    internal static XImageView* edh(XImageEngine* engine, NativeWindowHandle* hwnd)
    {
        NXImageView view = Control.FromHandle((IntPtr)hwnd) as NXImageView;
        if (view == null)
        {
            return null;
        }
        XImageView* p = XImageView.New(view);
        NativeHeap.State<List<IntPtr>>(engine).Add((IntPtr)p);
        return p;
    }

    /// <summary>
    /// The view stops painting and taking messages; views following its camera keep it as
    /// their own.
    /// </summary>
    internal static bool edg(XImageEngine* engine, XImageView* view)
    {
        List<IntPtr> views = NativeHeap.State<List<IntPtr>>(engine);
        if (!views.Remove((IntPtr)view))
        {
            return false;
        }
        foreach (IntPtr v in views.Where(v => ((XImageView*)v)->Linked == &view->Camera))
        {
            ((XImageView*)v)->LinkCameraFrom(null);
        }
        view->Forget();
        return true;
    }

    /// <summary>
    /// A message for a view's window, or a wheel message while the mouse is over a view, goes to
    /// that view.
    /// </summary>
    internal static bool ImageEnginePreTranslateMessage(XImageEngine* engine, NativeWindowHandle* hwnd, uint msg, ulong wParam, long lParam)
    {
        foreach (IntPtr v in NativeHeap.State<List<IntPtr>>(engine).ToArray())
        {
            NXImageView view = ((XImageView*)v)->State.View;
            if (ViewMessage.IsFor(view, view != null && view.IsUnderMouse(), (IntPtr)hwnd, msg))
            {
                return ((XImageView*)v)->Message(msg, wParam, lParam);
            }
        }
        return false;
    }

    internal static bool eni(XImageViewDrawArgs* args, NativeWindowHandle* hwnd, uint msg, ulong wParam, long lParam)
    {
        return args->View->Message(msg, wParam, lParam);
    }

    internal static void enj(XImageViewDrawArgs* args)
    {
        args->View->Invalidate();
    }

    /// <summary>
    /// A vertex for the image or map view that is rendering; none is: nothing is drawn.
    /// </summary>
    internal static void glVertex3d(double x, double y, double z)
    {
        ViewLines.Vertex(x, y);
    }

    /// <summary>
    /// Frees a layer and the composite managers it owns.
    /// </summary>
    internal static void DeleteImageLayer(XImageLayerBase* layer)
    {
        ImageLayerState.Of(layer).Release();
        NativeHeap.Free(layer);
    }

    internal static XImageLayerGrid* efu(XImageLayerGrid* p) => p;
    internal static void eft(XImageLayerGrid* p, bool value) => ImageLayerState.Of(p).GeoGrid = value;
    internal static void efs(XImageLayerGrid* p) => ImageLayerState.Of(p).GeoGrid = false;
    internal static XImageLayerBoundBox* NewImageLayerBoundBox(XImageLayerBoundBox* p) => p;

    internal static void eej(XImageLayerBoundBox* p, double minx, double maxx, double miny, double maxy) => ImageLayerState.Of(p).Bound = new[] { minx, maxx, miny, maxy };

    /// <summary>
    /// A stereo layer draws its left composites; the right ones are kept.
    /// </summary>
    internal static XImageLayerStereoComposites* NewImageLayerStereoComposites(XImageLayerStereoComposites* p)
    {
        ImageLayerState.Of(p).Right = (IntPtr)NativeHeap.Allocate((ulong)sizeof(XDMCompManager));
        return ImageLayerState.New(p, 1);
    }

    internal static XDMCompManager* GetStereoCompManagerL(XImageLayerStereoComposites* p) => (XDMCompManager*)ImageLayerState.Of(p).Managers[0];
    internal static XDMCompManager* GetStereoCompManagerR(XImageLayerStereoComposites* p) => (XDMCompManager*)ImageLayerState.Of(p).Right;
    internal static void efv(XImageLayerStereoComposites* p, double value) => ImageLayerState.Of(p).YOffset = value;
    internal static void efx(XImageLayerStereoComposites* p, double value) => ImageLayerState.Of(p).CustomCursorOffsetUnit = value;
    internal static void efy(XImageLayerStereoComposites* p, bool value) => ImageLayerState.Of(p).UseCustomCursorOffsetUnit = value;
    internal static double efz(XImageLayerStereoComposites* p) => ImageLayerState.Of(p).CursorOffset;
    internal static void ega(XImageLayerStereoComposites* p, double value) => ImageLayerState.Of(p).CursorOffset = value;
    internal static bool egi(XImageLayerStereoComposites* p) => ImageLayerState.Of(p).Lock();
    internal static bool egh(XImageLayerStereoComposites* p) => ImageLayerState.Of(p).UnLock();
    internal static bool egk(XImageLayerStereoComposites* p) => NET_.ZoomFit(p);

    internal static void ege(XImageLayerStereoComposites* p, int x, int y) => ImageLayerState.Of(p).Kernel = new[] { x, y };
    internal static void egc(XImageLayerStereoComposites* p, int x1, int x2, int y1, int y2) => ImageLayerState.Of(p).Search = new[] { x1, x2, y1, y2 };

    internal static bool egj(XImageLayerStereoComposites* p)
    {
        XImageView* view = (XImageView*)ImageLayerState.Of(p).View;
        return view != null && view->ZoomOneToOne(new[] { (IntPtr)p });
    }

    /// <summary>
    /// The view's horizontal stereo offset becomes the layer's cursor offset.
    /// </summary>
    internal static void efw(XImageLayerStereoComposites* p)
    {
        XImageView* view = (XImageView*)ImageLayerState.Of(p).View;
        if (view != null)
        {
            view->StereoPixelOffsetX = ImageLayerState.Of(p).CursorOffset;
        }
    }

    /// <summary>
    /// Frees the string's characters.
    /// </summary>
    internal static void edk(XString* p)
    {
        NativeHeap.Free(*(void**)p);
        *(void**)p = null;
    }
}
