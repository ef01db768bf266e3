// Stand-in for the native planet engine (Elnovex.XDL.PLANET.*), its views' bases and display
// modes in Elnovex.XDL.GR (XViewArea, XViewBase, _MAPDISPLAY_MODE) and the planet functions on
// Module1 that NXPlanetView calls unqualified. A plain stand-in with no OpenGL, terrain or imagery.
// The engine keeps its view areas and the earth modes its views use, and hands wheel and key
// messages for a view's window (a wheel one also while the mouse is over a view) to the view's
// bridges; where the host lets it, the wheel zooms one step (half or twice the altitude) about
// the mouse. A view area keeps its camera (longitude, latitude, altitude; nothing in 012 sets a
// heading or tilt), 2-D (equirectangular) or 3-D (orthographic globe) mode, zoom limits, grid,
// display, colour, effect and toolbox settings, location and capture buffer. Its camera looks
// down with a 60-degree vertical field of view, so a window pixel covers 2 * altitude * tan 30 /
// height metres (a degree is 111319.49 m in 2-D; the globe has the WGS84 equatorial radius in
// 3-D), and the map scale is that at 96 pixels an inch. Each refresh, and each paint of its
// window, paints the window with GDI+: black, the world (2-D) or globe (3-D) in blue, then each
// application render layer, whose vertices (longitude, latitude) are joined by lines in yellow;
// a refresh with a request ID also marks the capture buffer as captured with that ID (a blank
// frame, as stubs/GR.cs captures).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elnovex.NXDL.NXPlanet;
using Elnovex.XDL;
using Elnovex.XDL.GR;
using Elnovex.XDL.PLANET;

namespace Elnovex.XDL.GR
{
    public struct XViewBase
    {
        public long Reserved;
    }

    public struct XViewArea
    {
        public XViewBase Base;
    }

    /// <summary>
    /// The numbers of NXPlanetView's eDisplayMode.
    /// </summary>
    public enum _MAPDISPLAY_MODE
    {
    }
}

namespace Elnovex.XDL.PLANET
{
    /// <summary>
    /// The numbers of NXPlanetView's eGridType (GridNone is -1).
    /// </summary>
    public enum _XGRIDTYPE
    {
    }

    public struct XPlanetEngine
    {
        public bool Support2D, Support3D;
    }

    public struct XViewshedLayer
    {
        public long Reserved;
    }

    public unsafe struct XPlanetToolbox
    {
        /// <summary>
        /// The numbers of NXPlanetView's eToolboxMode, eToolboxDistUnit and eToolboxAreaUnit,
        /// which the view converts by value.
        /// </summary>
        public enum eMode
        {
        }

        public enum eDistUnit
        {
        }

        public enum eAreaUnit
        {
        }

        public eMode Mode;
        public eDistUnit DistUnit;
        public eAreaUnit AreaUnit;
        /// <summary>
        /// None: no viewshed is computed here.
        /// </summary>
        public XViewshedLayer* Viewshed;
    }

    /// <summary>
    /// An application's render layer; its render callback is its state.
    /// </summary>
    public struct XPlanetLayer
    {
        public long Reserved;
    }

    /// <summary>
    /// What a layer draws with while its view area renders; the vertices are its state.
    /// </summary>
    public unsafe struct XPlanetDrawArgs
    {
        public XPlanetViewArea* Area;
    }

    internal sealed class PlanetAreaState
    {
        internal NXPlanetView View;
        /// <summary>
        /// Repaints the view area after its window paints, as the native view draws over it.
        /// </summary>
        internal PaintEventHandler Paint;
        internal readonly List<IntPtr> Layers = new List<IntPtr>();
        internal bool Painting;
    }

    internal sealed class PlanetLayerState
    {
        internal NXPlanetLayerRenderEventInner Render;
    }

    public unsafe struct XPlanetViewArea
    {
        private const double EarthRadius = 6378137.0;
        private const double MetresPerDegree = 111319.49;
        private static readonly double s_halfViewTan = Math.Tan(Math.PI / 6);

        public XViewArea Base;
        public double Longitude, Latitude, Altitude;
        public double MinAltitude, MaxAltitude;
        public bool Earth3D, WindowMode, EarthShow, ShowStar, ShowGrid, ShowStatus, ShowControlPoint;
        public _XGRIDTYPE GridType;
        public _MAPDISPLAY_MODE DisplayMode;
        public float Brightness, Saturation, Contrast, HeightFactor;
        public bool InverseMouseWheel, InverseMouseButton, AutoFocus, ForceDraw, SingleBaseMap, IndexMap, Freeze, CallbackMode;
        public bool SunFollowCamera, GroundEffect, SkyEffect, LightingEffect, PrivateEffects;
        public float Ambient, Diffuse, Specular;
        public int AutoRefreshRate, Left, Top, Width, Height;
        public float RelativeLeft, RelativeTop, RelativeWidth, RelativeHeight;
        public GR.XFrameCaptureBuffer* FrameCapture;
        public XPlanetToolbox Toolbox;

        private XPlanetViewArea* Self
        {
            get { fixed (XPlanetViewArea* p = &this) return p; }
        }

        internal PlanetAreaState State
        {
            get { return NativeHeap.State<PlanetAreaState>(Self); }
        }

        private Size WindowSize
        {
            get { return State.View != null ? State.View.ClientSize : Size.Empty; }
        }

        internal double MetresPerPixel
        {
            get { return 2 * Altitude * s_halfViewTan / Math.Max(WindowSize.Height, 1); }
        }

        private static double Rad(double degrees)
        {
            return degrees * Math.PI / 180;
        }

        /// <summary>
        /// The window point of a geographic one; false for a point behind the globe.
        /// </summary>
        internal bool GeoToScreen(double lon, double lat, out double x, out double y)
        {
            Size size = WindowSize;
            double dx, dy, mpp = MetresPerPixel;
            bool visible = true;
            if (Earth3D)
            {
                double dl = Rad(lon - Longitude), p = Rad(lat), p0 = Rad(Latitude);
                dx = EarthRadius * Math.Cos(p) * Math.Sin(dl);
                dy = EarthRadius * (Math.Cos(p0) * Math.Sin(p) - Math.Sin(p0) * Math.Cos(p) * Math.Cos(dl));
                visible = Math.Sin(p0) * Math.Sin(p) + Math.Cos(p0) * Math.Cos(p) * Math.Cos(dl) >= 0;
            }
            else
            {
                dx = (lon - Longitude) * MetresPerDegree;
                dy = (lat - Latitude) * MetresPerDegree;
            }
            x = size.Width / 2.0 + dx / mpp;
            y = size.Height / 2.0 - dy / mpp;
            return visible;
        }

        /// <summary>
        /// The geographic point under a window point; false off the globe.
        /// </summary>
        internal bool ScreenToGeo(double x, double y, out double lon, out double lat)
        {
            Size size = WindowSize;
            double mpp = MetresPerPixel;
            double dx = (x - size.Width / 2.0) * mpp, dy = (size.Height / 2.0 - y) * mpp;
            lon = Longitude + dx / MetresPerDegree;
            lat = Latitude + dy / MetresPerDegree;
            if (!Earth3D)
            {
                return true;
            }
            double rho = Math.Sqrt(dx * dx + dy * dy), c = Math.Asin(Math.Min(rho / EarthRadius, 1)), p0 = Rad(Latitude);
            lat = rho == 0 ? Latitude : Math.Asin(Math.Cos(c) * Math.Sin(p0) + dy * Math.Sin(c) * Math.Cos(p0) / rho) * 180 / Math.PI;
            lon = Longitude + Math.Atan2(dx * Math.Sin(c), rho * Math.Cos(c) * Math.Cos(p0) - dy * Math.Sin(c) * Math.Sin(p0)) * 180 / Math.PI;
            return rho <= EarthRadius;
        }

        private double Limited(double altitude)
        {
            altitude = MinAltitude > 0 ? Math.Max(altitude, MinAltitude) : altitude;
            return MaxAltitude > 0 ? Math.Min(altitude, MaxAltitude) : altitude;
        }

        /// <summary>
        /// Sets the lowest (zoomIn) or highest altitude the camera may take, or none (bUse false),
        /// and brings the camera within it.
        /// </summary>
        internal bool MaxZoom(bool zoomIn, bool bUse, double alt)
        {
            if (zoomIn)
            {
                MinAltitude = bUse ? alt : 0;
            }
            else
            {
                MaxAltitude = bUse ? alt : 0;
            }
            Altitude = Limited(Altitude);
            return true;
        }

        /// <summary>
        /// Halves (in) or doubles the altitude, keeping the geographic point under the window
        /// point where it is.
        /// </summary>
        private void ZoomAt(double x, double y, bool zoomIn)
        {
            double lon, lat, lon2, lat2;
            bool under = ScreenToGeo(x, y, out lon, out lat);
            Altitude = Limited(zoomIn ? Altitude / 2 : Altitude * 2);
            if (under && ScreenToGeo(x, y, out lon2, out lat2))
            {
                Longitude += lon - lon2;
                Latitude += lat - lat2;
            }
        }

        internal int CalculateScale()
        {
            return (int)Math.Round(MetresPerPixel * 96 / 0.0254);
        }

        internal double GetMapAltitude(double scale)
        {
            return scale * 0.0254 / 96 * Math.Max(WindowSize.Height, 1) / (2 * s_halfViewTan);
        }

        /// <summary>
        /// Wheel and key messages for the view: the bridge decides; on the wheel the view then
        /// zooms about the mouse. True when the message is done with: the wheel always, a key when
        /// the host's handler stopped it.
        /// </summary>
        internal bool Message(uint msg, ulong wParam, long lParam)
        {
            NXPlanetView view = State.View;
            IntPtr self = (IntPtr)Self;
            return ViewMessage.Handle(view, msg, wParam, lParam, InverseMouseWheel, view.OnMouseWheelBridge, view.OnKeyDownBridge, view.OnKeyUpBridge, (step, mouse) =>
            {
                ((XPlanetViewArea*)self)->ZoomAt(mouse.X, mouse.Y, step > 0);
                ((XPlanetViewArea*)self)->Refresh();
            });
        }

        /// <summary>
        /// Paints the window now, if it is shown; a paint asked for while painting is dropped.
        /// </summary>
        internal void Refresh()
        {
            PlanetAreaState state = State;
            IntPtr self = (IntPtr)Self;
            ViewPaint.Paint(state.View, WindowSize, ref state.Painting, g => ((XPlanetViewArea*)self)->Draw(g, state));
        }

        /// <summary>
        /// The world or globe, then the layers' lines.
        /// </summary>
        private void Draw(Graphics g, PlanetAreaState state)
        {
            Size size = WindowSize;
            using (Brush earth = new SolidBrush(Color.FromArgb(0, 64, 160)))
            {
                double x0, y0, x1, y1;
                if (EarthShow && Earth3D)
                {
                    double r = EarthRadius / MetresPerPixel;
                    g.FillEllipse(earth, (float)(size.Width / 2.0 - r), (float)(size.Height / 2.0 - r), (float)(2 * r), (float)(2 * r));
                }
                else if (EarthShow && GeoToScreen(-180, 90, out x0, out y0) && GeoToScreen(180, -90, out x1, out y1))
                {
                    g.FillRectangle(earth, (float)x0, (float)y0, (float)(x1 - x0), (float)(y1 - y0));
                }
            }
            foreach (IntPtr layer in state.Layers.ToArray())
            {
                Render(g, layer);
            }
        }

        /// <summary>
        /// Lets the layer draw, then joins its visible vertices by lines.
        /// </summary>
        private void Render(Graphics g, IntPtr layer)
        {
            NXPlanetLayerRenderEventInner render = NativeHeap.State<PlanetLayerState>((void*)layer).Render;
            XPlanetDrawArgs* args = (XPlanetDrawArgs*)NativeHeap.Allocate((ulong)sizeof(XPlanetDrawArgs));
            try
            {
                args->Area = Self;
                render?.Invoke((IntPtr)args);
                List<PointF> points = NativeHeap.State<List<PointF>>(args);
                for (int i = 1; i < points.Count; i++)
                {
                    if (!float.IsNaN(points[i - 1].X) && !float.IsNaN(points[i].X))
                    {
                        g.DrawLine(Pens.Yellow, points[i - 1], points[i]);
                    }
                }
            }
            finally
            {
                NativeHeap.Free(args);
            }
        }
    }
}

internal unsafe partial class Module1
{
    internal static XPlanetEngine* CreatePlanetEngine()
    {
        return (XPlanetEngine*)NativeHeap.Allocate((ulong)sizeof(XPlanetEngine));
    }

    /// <summary>
    /// Frees the engine and the view areas it still holds.
    /// </summary>
    internal static void DeletePlanetEngine(XPlanetEngine* engine)
    {
        NativeHeap.State<List<IntPtr>>(engine).ForEach(a => DeletePlanetViewArea((XPlanetViewArea*)a));
        NativeHeap.Free(engine);
    }

    private static void DeletePlanetViewArea(XPlanetViewArea* area)
    {
        area->State.View.Paint -= area->State.Paint;
        NativeHeap.Free(area);
    }

    /// <summary>
    /// A new view area for the view, its camera 10,000 km above (0, 0).
    /// </summary>
    internal static XPlanetViewArea* PlanetEngineAttach(XPlanetEngine* engine, NXPlanetView view, bool earth3D, bool windowMode)
    {
        XPlanetViewArea* p = (XPlanetViewArea*)NativeHeap.Allocate((ulong)sizeof(XPlanetViewArea));
        p->Altitude = 1e7;
        p->Earth3D = earth3D;
        p->WindowMode = windowMode;
        p->EarthShow = p->CallbackMode = true;
        p->Brightness = p->Saturation = p->Contrast = p->HeightFactor = 1f;
        p->State.View = view;
        IntPtr area = (IntPtr)p;
        p->State.Paint = (sender, e) => ((XPlanetViewArea*)area)->Refresh();
        view.Paint += p->State.Paint;
        NativeHeap.State<List<IntPtr>>(engine).Add(area);
        return p;
    }

    internal static bool PlanetEngineDetach(XPlanetEngine* engine, XPlanetViewArea* area)
    {
        if (!NativeHeap.State<List<IntPtr>>(engine).Remove((IntPtr)area))
        {
            return false;
        }
        DeletePlanetViewArea(area);
        return true;
    }

    /// <summary>
    /// Each paint sizes its buffer from the window; there is no GL context to resize.
    /// </summary>
    internal static void PlanetEngineOnSize(XPlanetEngine* engine, IntPtr hWnd, int width, int height)
    {
    }

    internal static void PlanetEngineSupportModes(XPlanetEngine* engine, bool support2D, bool support3D)
    {
        engine->Support2D = support2D;
        engine->Support3D = support3D;
    }

    /// <summary>
    /// A message for a view's window, or a wheel message while the mouse is over a view, goes to
    /// that view.
    /// </summary>
    internal static bool PlanetEnginePreTranslateMessage(XPlanetEngine* engine, NativeWindowHandle* hwnd, uint msg, ulong wParam, long lParam)
    {
        foreach (IntPtr a in NativeHeap.State<List<IntPtr>>(engine).ToArray())
        {
            NXPlanetView view = ((XPlanetViewArea*)a)->State.View;
            if (ViewMessage.IsFor(view, view != null && view.IsUnderMouse(), (IntPtr)hwnd, msg))
            {
                return ((XPlanetViewArea*)a)->Message(msg, wParam, lParam);
            }
        }
        return false;
    }

    internal static XPlanetLayer* XPlanetLayer_New(XPlanetLayer* p, NXPlanetLayerRenderEventInner render)
    {
        NativeHeap.State<PlanetLayerState>(p).Render = render;
        return p;
    }

    /// <summary>
    /// The window point of the vertex (longitude, latitude) for the layer's lines; one behind the
    /// globe breaks them.
    /// </summary>
    internal static void XPlanetDrawArgs_Vertex(XPlanetDrawArgs* args, double x, double y, double z)
    {
        double sx, sy;
        bool visible = args->Area->GeoToScreen(x, y, out sx, out sy);
        NativeHeap.State<List<PointF>>(args).Add(visible ? new PointF((float)sx, (float)sy) : new PointF(float.NaN, float.NaN));
    }

    internal static bool XPlanetViewArea__AddRenderLayer(XPlanetViewArea* p, XRenderLayer* layer)
    {
        if (p->State.Layers.Contains((IntPtr)layer))
        {
            return false;
        }
        p->State.Layers.Add((IntPtr)layer);
        return true;
    }

    internal static bool XPlanetViewArea__RemoveRenderLayer(XPlanetViewArea* p, XRenderLayer* layer) => p->State.Layers.Remove((IntPtr)layer);

    internal static void XPlanetViewArea__Refresh(XViewArea* p) => ((XPlanetViewArea*)p)->Refresh();

    /// <summary>
    /// Paints, then the capture buffer holds the frame of the request. Paints finish at once, so
    /// bWait changes nothing.
    /// </summary>
    internal static void XPlanetViewArea__Refresh(XViewArea* p, ulong requestID, bool bWait)
    {
        XPlanetViewArea* area = (XPlanetViewArea*)p;
        area->Refresh();
        if (area->FrameCapture != null)
        {
            Native.XFrameCaptureBufferCapture(area->FrameCapture, true, false, false, requestID);
        }
    }

    internal static void XPlanetViewArea__RefreshLOD(XViewArea* p) => ((XPlanetViewArea*)p)->Refresh();
    internal static void XPlanetViewArea__RefreshBaseMap(XPlanetViewArea* p, int level, int row, int col) => p->Refresh();
    internal static void XPlanetViewArea__SetFrameCaptureBuffer(XViewBase* p, XFrameCaptureBuffer* fbo) => ((XPlanetViewArea*)p)->FrameCapture = fbo;
    internal static void XPlanetViewArea__SetAutoRefreshRate(XViewArea* p, int value) => ((XPlanetViewArea*)p)->AutoRefreshRate = value;

    internal static void XPlanetViewArea__SetLocation(XViewArea* p, int left, int top, int width, int height)
    {
        XPlanetViewArea* area = (XPlanetViewArea*)p;
        area->Left = left;
        area->Top = top;
        area->Width = width;
        area->Height = height;
    }

    internal static void XPlanetViewArea__SetRelativeLocation(XViewArea* p, float left, float top, float width, float height)
    {
        XPlanetViewArea* area = (XPlanetViewArea*)p;
        area->RelativeLeft = left;
        area->RelativeTop = top;
        area->RelativeWidth = width;
        area->RelativeHeight = height;
    }

    internal static void XPlanetViewArea__SetDefaultDatabaseCoordSystem(XPlanetViewArea* p) => p->Earth3D = false;
    internal static void XPlanetViewArea__SetDefaultDatabaseCoordSystemGeo(XPlanetViewArea* p) => p->Earth3D = true;
    internal static void XPlanetViewArea__SetShowGrid(XPlanetViewArea* p, bool value) => p->ShowGrid = value;
    internal static void XPlanetViewArea__SetGridType(XPlanetViewArea* p, _XGRIDTYPE value) => p->GridType = value;
    internal static void XPlanetViewArea__SetShowStatus(XPlanetViewArea* p, bool value) => p->ShowStatus = value;
    internal static void XPlanetViewArea__SetDisplayMode(XPlanetViewArea* p, _MAPDISPLAY_MODE value) => p->DisplayMode = value;
    internal static bool XPlanetViewArea__ShowControlPoint(XPlanetViewArea* p) => p->ShowControlPoint;
    internal static float XPlanetViewArea__HeightFactor(XPlanetViewArea* p) => p->HeightFactor;
    internal static void XPlanetViewArea__SetHeightFactor(XPlanetViewArea* p, float value) => p->HeightFactor = value;
    internal static void XPlanetViewArea__SetSunFollowCamera(XPlanetViewArea* p, bool value) => p->SunFollowCamera = value;
    internal static void XPlanetViewArea__EnableGroundEffect(XPlanetViewArea* p, bool value) => p->GroundEffect = value;
    internal static void XPlanetViewArea__EnableSkyEffect(XPlanetViewArea* p, bool value) => p->SkyEffect = value;
    internal static void XPlanetViewArea__EnableLightingEffect(XPlanetViewArea* p, bool value) => p->LightingEffect = value;
    internal static void XPlanetViewArea__UsePrivateEffects(XPlanetViewArea* p, bool value) => p->PrivateEffects = value;

    internal static void XPlanetViewArea__SetLightingFactor(XPlanetViewArea* p, float ambient, float diffuse, float specular)
    {
        p->Ambient = ambient;
        p->Diffuse = diffuse;
        p->Specular = specular;
    }

    internal static XPlanetToolbox* XPlanetViewArea__GetToolbox(XPlanetViewArea* p) => &p->Toolbox;

    internal static bool XPlanetViewArea_SetEarthShow(XPlanetViewArea* p, bool value)
    {
        p->EarthShow = value;
        return true;
    }

    internal static bool XPlanetViewArea_GetAutoFocus(XPlanetViewArea* p) => p->AutoFocus;
    internal static void XPlanetViewArea_SetAutoFocus(XPlanetViewArea* p, bool value) => p->AutoFocus = value;
    internal static bool XPlanetViewArea_GetForceDraw(XPlanetViewArea* p) => p->ForceDraw;
    internal static void XPlanetViewArea_SetForceDraw(XPlanetViewArea* p, bool value) => p->ForceDraw = value;
    internal static bool XPlanetViewArea_GetSingleBaseMap(XPlanetViewArea* p) => p->SingleBaseMap;
    internal static void XPlanetViewArea_SetSingleBaseMap(XPlanetViewArea* p, bool value) => p->SingleBaseMap = value;
    internal static void XPlanetViewArea_SetCallbackMode(XPlanetViewArea* p, bool value) => p->CallbackMode = value;
    internal static bool XPlanetViewArea_IsIndexMapMode(XPlanetViewArea* p) => p->IndexMap;
    internal static void IndexMapMode(XPlanetViewArea* p, bool value) => p->IndexMap = value;
    internal static bool XPlanetViewArea_IsFreezMode(XPlanetViewArea* p) => p->Freeze;
    internal static void ViewAreaFreezMode(XPlanetViewArea* p, bool value) => p->Freeze = value;
    internal static int XPlanetViewArea_CalculateScale(XPlanetViewArea* p) => p->CalculateScale();
    internal static double XPlanetViewArea_CalculateCADRGScale(XPlanetViewArea* p) => p->CalculateScale();
    internal static double XPlanetViewArea_GetMapAltitude(XPlanetViewArea* p, double scale) => p->GetMapAltitude(scale);
    internal static double XPlanetViewArea_GetMapAlitutdeFromCADRGScale(XPlanetViewArea* p, double scale) => p->GetMapAltitude(scale);

    internal static bool XEEC_MaxZoomIn(XPlanetViewArea* p, bool bUse, double alt) => p->MaxZoom(true, bUse, alt);
    internal static bool XEEC_MaxZoomOut(XPlanetViewArea* p, bool bUse, double alt) => p->MaxZoom(false, bUse, alt);
    internal static bool XEarth_MaxZoomIn(XPlanetViewArea* p, bool bUse, double alt) => p->MaxZoom(true, bUse, alt);
    internal static bool XEarth_MaxZoomOut(XPlanetViewArea* p, bool bUse, double alt) => p->MaxZoom(false, bUse, alt);
    internal static void XEEC_SetBrightness(XPlanetViewArea* p, float value) => p->Brightness = value;
    internal static void XEEC_SetSaturation(XPlanetViewArea* p, float value) => p->Saturation = value;
    internal static void XEEC_SetContrast(XPlanetViewArea* p, float value) => p->Contrast = value;
    internal static bool XEarth_GetInverseMouseWheel(XPlanetViewArea* p) => p->InverseMouseWheel;
    internal static void XEarth_SetInverseMouseWheel(XPlanetViewArea* p, bool value) => p->InverseMouseWheel = value;
    internal static bool XEarth_GetInverseMouseButton(XPlanetViewArea* p) => p->InverseMouseButton;
    internal static void XEarth_SetInverseMouseButton(XPlanetViewArea* p, bool value) => p->InverseMouseButton = value;
    internal static void XEarth_ShowStar(XPlanetViewArea* p, bool value) => p->ShowStar = value;

    internal static XPlanetToolbox.eMode XPlanetToolbox_GetMode(XPlanetToolbox* p) => p->Mode;
    internal static void XPlanetToolbox_SetMode(XPlanetToolbox* p, XPlanetToolbox.eMode value) => p->Mode = value;
    internal static XPlanetToolbox.eDistUnit XPlanetToolbox_GetDistUnit(XPlanetToolbox* p) => p->DistUnit;
    internal static void XPlanetToolbox_SetDistUnit(XPlanetToolbox* p, XPlanetToolbox.eDistUnit value) => p->DistUnit = value;
    internal static XPlanetToolbox.eAreaUnit XPlanetToolbox_GetAreaUnit(XPlanetToolbox* p) => p->AreaUnit;
    internal static void XPlanetToolbox_SetAreaUnit(XPlanetToolbox* p, XPlanetToolbox.eAreaUnit value) => p->AreaUnit = value;
    internal static XViewshedLayer* XPlanetToolbox_GetViewshedLayer(XPlanetToolbox* p) => p->Viewshed;
}
