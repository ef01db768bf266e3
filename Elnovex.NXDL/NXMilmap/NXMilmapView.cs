/*
 * A Windows Forms panel that hosts a native map view and passes zoom, grid, layer, toolbox and
 * input settings to it through Xfn interop calls. All views share one static engine; the
 * constructor registers each view with it. The native view and grid pointers are set only through
 * the internal setters SetNativePtrView and SetNativePtrGridLayer, and until then every wrapper
 * returns a fixed default or does nothing. Layer controls placed on the panel are filtered as they
 * are added and, once the parent's handle exists, handed to the native view in order of decreasing
 * Top. Tearing down, either through the parent's handle being destroyed or through Dispose, clears
 * the managed layer list and asks the engine to destroy the view. Native calls are followed by
 * GC.KeepAlive(this) so the panel stays reachable until the call has returned.
 */
#region NameSpaces & Classes

using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Elnovex.XDL.GR;
using Elnovex.XDL.MILMAP;
using Elnovex.NXDL;
using Elnovex.NXDL.NGR;

#endregion

namespace Elnovex.NXDL.NXMilmap
{
    public partial class NXMilmapView : System.Windows.Forms.Panel
    {
        #region Member Variables

        /// <summary>
        /// Refer to <c>NXMilmapEngine</c> if you want to know more details
        /// </summary>
        static public NXMilmapEngine m_MapEngine = null;
        /// <summary>
        /// Makes OnParentChanged attach the four parent handlers only once per view, however often
        /// Parent changes.
        /// </summary>
        private bool m_bParentHandleEventAdded;
        /// <summary>
        /// Set after ParentForm_HandleCreated has passed the child layer controls to the native
        /// view, so that pass runs at most once per view.
        /// </summary>
        private bool m_bLayerAdded;

        /// <summary>
        /// Values are cast directly to and from XMilmapLayerGrid.Type, so each number here must
        /// match the native enumeration; GridNone is what GridType reports when no grid layer
        /// pointer is set.
        /// </summary>
        public enum eGridType
        {
            GridNone    = -1,
            GridDegrees = 0,
            GridGARS    = 1,
        };

        /// <summary>
        /// Cast one-to-one to XMilmapView.MILMAP_ZOOM_TYPE in ZoomType, so the numeric values must
        /// stay aligned with the native ones.
        /// </summary>
        public enum eZoomType
        {
            MousePostion = 0,
            Coord = 1,
            ViewCenter = 2,
        };

        /// <summary>
        /// Cast one-to-one to XMilmapView.MILMAP_WHEELZOOM_ACTION in WheelZoomAction.
        /// </summary>
        public enum eWheelZoomAction
        {
            ByScaleIndex = 0,
            ByZoomFactor = 1
        };

        /// <summary>
        /// Cast one-to-one to XMilmapToolbox.eMode; the values come from declaration order (None is
        /// 0, DistanceMeasurer 1, and so on), so reordering members changes the mapping.
        /// </summary>
        public enum eToolboxMode
        {
            None,
            DistanceMeasurer, // measure the distance between the start point and end point
            PathMeasurer,     // measure the distance of the path
            AreaMeasurer,     // measure the area and the perimeter of the polygon
            CircleMeasurer,   // measure the area and the radius of the circle
            AngleMeasurer,    // measure the angle between to path
        };

        /// <summary>
        /// Cast one-to-one to XMilmapToolbox.eDistUnit; the values come from declaration order.
        /// </summary>
        public enum eToolboxDistUnit
        {
            Meter,
            KiloMeter,
            Yard,
            NauticalMile,
            Feet,
            Mile
        };

        /// <summary>
        /// Cast one-to-one to XMilmapToolbox.eAreaUnit; the values come from declaration order.
        /// </summary>
        public enum eToolboxAreaUnit
        {
            SquareMeter,
            SquareKiloMeter,
            SquareYard,
            SquareFeet,
        };

        // XDL structure
        protected unsafe XMilmapView* m_pMilmapView;
        /// <summary>
        /// Native grid layer, assigned only through SetNativePtrGridLayer; ShowGrid and GridType
        /// depend on it.
        /// </summary>
        protected unsafe XMilmapLayerGrid* m_pGridLayer;
        private System.ComponentModel.Container components;

        /// <summary>
        /// Kept up to date by the MouseEnter and MouseLeave handlers, can also be set from outside
        /// through SetUnderMouse, and is read through IsUnderMouse.
        /// </summary>
        private bool m_bUnderMouse;
        /// <summary>
        /// Managed list of the layer objects handed to AddRenderLayer; RemoveRenderLayer takes
        /// entries out, and teardown clears the list.
        /// </summary>
        public System.Collections.ArrayList m_Layers;

        #endregion

        #region Constructors & Destructor

        /// <summary>
        /// Creates the shared engine on first use outside design mode, then registers this view.
        /// The bConstructed flag makes the finally block dispose the base Panel if an exception
        /// escapes before construction completes. It calls base.Dispose, not this class's Dispose,
        /// so ReleaseView and its call into the engine are skipped for a half-built view.
        /// </summary>
        public unsafe NXMilmapView()
        {
            bool bConstructed = false;
            try
            {
                m_pMilmapView = null;
                m_pGridLayer = null;
                m_bUnderMouse = false;
                m_bLayerAdded = false;
                m_Layers = new System.Collections.ArrayList();

                // Control.DesignMode is not usable here, because no site has been assigned while
                // the constructor runs.
                if (!Xfn.DesignMode)
                {
                    // create map engine
                    if (m_MapEngine == null)
                    {
                        m_MapEngine = new NXMilmapEngine();

                        // register to GC
                        Xfn.AddToGCArray(m_MapEngine);
                    }

                    // If the engine does not accept the view, construction ends here and counts as
                    // finished. InitializeComponent below is skipped.
                    NXMilmapView temp = this;
                    if (!m_MapEngine.AddView(ref temp))
                    {
                        GC.KeepAlive(this);
                        bConstructed = true;
                        return;
                    }
                }

                m_bParentHandleEventAdded = false;

                InitializeComponent();
                bConstructed = true;
            }
            finally
            {
                if (!bConstructed)
                {
                    base.Dispose(true);
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reading Handle makes Windows Forms create the window handle if it does not exist yet.
        /// </summary>
        public unsafe IntPtr GetHandle()
        {
            return this.Handle;
        }

        /// <summary>
        /// Returns IntPtr.Zero until SetNativePtrView has supplied the native view.
        /// </summary>
        public unsafe IntPtr GetNativePtr()
        {
            IntPtr handle = (IntPtr)m_pMilmapView;
            GC.KeepAlive(this);
            
            return handle;
        }

        /// <summary>
        /// Converts the native capture into a managed Bitmap; returns null when no native view is
        /// attached.
        /// </summary>
        public unsafe Bitmap CaptureScreen()
        {
            if (m_pMilmapView == null) return null;

            Bitmap bitmap = Xfn.Xbmp2Bmp.cs_Xbmp2Bmp(Xfn.XMilmapView_CaptureScreen(m_pMilmapView));
            GC.KeepAlive(this);
            return bitmap;
        }

        /// <summary>
        /// Forwards both arguments unchanged; false means either no native view or a native
        /// refusal.
        /// </summary>
        public unsafe bool Zoom(int scaleIndex, double factor)
        {
            if (m_pMilmapView == null) return false;
            bool bRes = Xfn.XMilmapView_Zoom_NEX(m_pMilmapView, scaleIndex, factor);
            GC.KeepAlive(this);
            return bRes;
        }

        /// <summary>
        /// Unlike Zoom, a successful fit repaints at once through RefreshScreen; when the fit
        /// fails, nothing is redrawn.
        /// </summary>
        public unsafe bool ZoomFitRect(int scaleIndex, double llx, double lly, double urx, double ury, bool bAuto)
        {
            if (m_pMilmapView == null) return false;

            if (Xfn.XMilmapView_ZoomFitRect_NEX(m_pMilmapView, scaleIndex, llx, lly, urx, ury, bAuto))
            {
                RefreshScreen();
                return true;
            }

            return false;
        }

        public unsafe bool IsExistScale(int index)
        {
            if (m_pMilmapView == null) return false;
            bool bRes = Xfn.XMilmapView_IsExistScale_NEX(m_pMilmapView, index);
            GC.KeepAlive(this);
            return bRes;
        }

        public unsafe void ShowCross(bool bShow)
        {
            if (m_pMilmapView != null)
            {
                Xfn.XMilmapView_ShowCross_NEX(m_pMilmapView, bShow);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// The result only shows whether a native view exists, not whether the redraw worked.
        /// WndProc, OnPaint, ZoomFitRect and the parent focus handlers all repaint through this
        /// method.
        /// </summary>
        public unsafe bool RefreshScreen()
        {
            if (m_pMilmapView == null) return false;
            Xfn.XMilmapView_RefreshScreen_NEX(m_pMilmapView);
            GC.KeepAlive(this);
            return true;
        }

        /// <summary>
        /// Steps run in a fixed order: first the guards, then the managed list, then Initialize,
        /// and only then is GetLayerPtr passed to the native view, so the layer's native object has
        /// to exist before it is registered. A false return can come from design mode, from a
        /// missing native view, from a null layer, or from a failed step.
        /// </summary>
        public unsafe bool AddRenderLayer(ref NXRenderLayer layer)
        {
            if (DesignMode) return false;
            if (m_pMilmapView == null) return false;

            // The cast is to the same type, so in effect this only checks for a null layer.
            NXRenderLayer lyr = layer as NXRenderLayer;
            if (lyr == null) return false;

            m_Layers.Add(lyr);
            if (!layer.Initialize())
            {
                GC.KeepAlive(this);
                return false;
            }

            if (!Xfn.XMilmapView_AddRenderLayer_NEX(m_pMilmapView, (XRenderLayer*)layer.GetLayerPtr().ToPointer()))
            {
                GC.KeepAlive(this);
                return false;
            }

            // The match is on the exact full type name, so subclasses of these two types, or the
            // same types under another namespace, keep their AutoDelete setting.
            if (layer.GetType().FullName == "Elnovex.NXDL.NSCENE.NXMilmapLayerSceneEditor" ||
                layer.GetType().FullName == "Elnovex.NXDL.NSCENE.NXMilmapLayerSceneDisplay")
            {
                layer.AutoDelete = false;
            }

            GC.KeepAlive(this);

            return true;

        }
        /// <summary>
        /// A null layer comes back as false through the null check in the main overload.
        /// </summary>
        public bool AddRenderLayer(ref NXMilmapLayer layer)
        {
            NXRenderLayer rlayer = layer as NXRenderLayer;
            return AddRenderLayer(ref rlayer);
        }

        /// <summary>
        /// The managed list is updated only after the native view has accepted the removal; if that
        /// fails, m_Layers still holds the layer.
        /// </summary>
        public unsafe bool RemoveRenderLayer(NXRenderLayer layer)
        {
            if (DesignMode) return false;
            if (m_pMilmapView == null) return false;
            if (layer == null) return false;

            IntPtr ptr = layer.GetLayerPtr();
            if (!Xfn.XMilmapView_RemoveRenderLayer_NEX(m_pMilmapView, (XRenderLayer*)(ptr.ToPointer())))
            {
                GC.KeepAlive(this);
                return false;
            }

            m_Layers.Remove(layer);

            GC.KeepAlive(this);
            return true;
        }
        /// <summary>
        /// Direct cast, so passing null reaches the null check in the main overload and returns
        /// false.
        /// </summary>
        public bool RemoveRenderLayer(NXMilmapLayer layer)
        {
            return RemoveRenderLayer((NXRenderLayer)layer);
        }

        /// <summary>
        /// Returns -1 as a sentinel when no native view is attached.
        /// </summary>
        public unsafe int CalculateScale()
        {
            if (m_pMilmapView == null) return -1;
            int iScale = Xfn.XMilmapView_CalculateScale(m_pMilmapView);
            GC.KeepAlive(this);
            return iScale;
        }

        /// <summary>
        /// Returns -1.0 as a sentinel when no native view is attached.
        /// </summary>
        public unsafe double CalculateCADRGScale()
        {
            if (m_pMilmapView == null) return -1.0;
            double scale = Xfn.XMilmapView_CalculateCADRGScale(m_pMilmapView);
            GC.KeepAlive(this);
            return scale;
        }

        /// <summary>
        /// Ignored without any signal in design mode or when no native view is attached.
        /// </summary>
        public unsafe void SetResolutionThreshold(double minRes, double maxRes)
        {
            if (DesignMode) return;
            if (m_pMilmapView != null)
            {
                Xfn.XMilmapView_SetResolutionThreshold(m_pMilmapView, minRes, maxRes);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// The getter needs both the view and the grid pointer, while the setter needs only the
        /// grid pointer.
        /// </summary>
        public unsafe bool ShowGrid
        {
            get
            {
                if (m_pMilmapView == null || m_pGridLayer == null) return false;
                bool bRes = Xfn.XMilmapLayerGrid_GetVisible(m_pGridLayer);
                GC.KeepAlive(this);
                return bRes;
            }
            set
            {
                if (m_pGridLayer != null)
                {
                    Xfn.XMilmapLayerGrid_SetVisible(m_pGridLayer, value);
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// Reads GridNone (-1) when no grid layer is attached; writes are ignored in that case.
        /// </summary>
        public unsafe eGridType GridType
        {
            get
            {
                if (m_pGridLayer == null) return eGridType.GridNone;
                XMilmapLayerGrid.Type type = Xfn.XMilmapLayerGrid_GetType(m_pGridLayer);
                GC.KeepAlive(this);
                return (eGridType)type;
            }
            set
            {
                if (m_pGridLayer != null)
                {
                    Xfn.XMilmapLayerGrid_SetType(m_pGridLayer, (XMilmapLayerGrid.Type)value);
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// Reads ViewCenter when no native view is attached, and ignores writes.
        /// </summary>
        public unsafe eZoomType ZoomType
        {
            get
            {
                if (m_pMilmapView == null) return eZoomType.ViewCenter;
                XMilmapView.MILMAP_ZOOM_TYPE type = Xfn.XMilmapView_GetZoomType_NEX(m_pMilmapView);
                GC.KeepAlive(this);
                return (eZoomType)type;
            }
            set
            {
                if (m_pMilmapView != null)
                {
                    Xfn.XMilmapView_SetZoomType_NEX(m_pMilmapView, (XMilmapView.MILMAP_ZOOM_TYPE)value);
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// Reads ByScaleIndex when no native view is attached, and ignores writes.
        /// </summary>
        public unsafe eWheelZoomAction WheelZoomAction
        {
            get
            {
                if (m_pMilmapView == null) return eWheelZoomAction.ByScaleIndex;
                XMilmapView.MILMAP_WHEELZOOM_ACTION action = Xfn.XMilmapView_GetWheelZoomAction_NEX(m_pMilmapView);
                GC.KeepAlive(this);
                return (eWheelZoomAction)action;
            }
            set
            {
                if (m_pMilmapView != null)
                {
                    Xfn.XMilmapView_SetWheelZoomAction_NEX(m_pMilmapView, (XMilmapView.MILMAP_WHEELZOOM_ACTION)value);
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// This property and the flag properties after it read false and ignore writes while no
        /// native view is attached.
        /// </summary>
        public unsafe bool FreezeViewArea
        {
            get
            {
                if (m_pMilmapView == null) return false;
                bool bRes = Xfn.XMilmapView_IsFreezeViewArea_NEX(m_pMilmapView);
                GC.KeepAlive(this);
                return bRes;
            }
            set
            {
                if (m_pMilmapView != null)
                {
                    Xfn.XMilmapView_FreezeViewArea_NEX(m_pMilmapView, value);
                    GC.KeepAlive(this);
                }
            }
        }

        public unsafe bool InverseMouseWheel
        {
            get
            {
                if (m_pMilmapView == null) return false;
                bool bRes = Xfn.XMilmapView_IsInverseMouseWheel(m_pMilmapView);
                GC.KeepAlive(this);
                return bRes;
            }
            set
            {
                if (m_pMilmapView != null)
                {
                    Xfn.XMilmapView_SetInverseMouseWheel(m_pMilmapView, value);
                    GC.KeepAlive(this);
                }
            }
        }

        public unsafe bool InverseMouseButton
        {
            get
            {
                if (m_pMilmapView == null) return false;
                bool bRes = Xfn.XMilmapView_IsInverseMouseButton(m_pMilmapView);
                GC.KeepAlive(this);
                return bRes;
            }
            set
            {
                if (m_pMilmapView != null)
                {
                    Xfn.XMilmapView_InverseMouseButton(m_pMilmapView, value);
                    GC.KeepAlive(this);
                }
            }
        }
        public unsafe bool EnableControlRatio
        {
            get
            {
                if (m_pMilmapView == null) return false;
                bool bRes = Xfn.XMilmapView_IsExtentEnableControlRatio_NEX(m_pMilmapView);
                GC.KeepAlive(this);
                return bRes;
            }
            set
            {
                if (m_pMilmapView != null)
                {
                    Xfn.XMilmapView_ExtentEnableControlRatio_NEX(m_pMilmapView, value);
                    GC.KeepAlive(this);
                }
            }
        }
        /// <summary>
        /// Unlike the properties above, it is also disabled in design mode.
        /// </summary>
        public unsafe bool RenderCycleOn
        {
            get
            {
                if (DesignMode) return false;
                if (m_pMilmapView == null) return false;
                bool bRes = Xfn.XMilmapView_RenderCycleIsOn_NEX(m_pMilmapView);
                GC.KeepAlive(this);
                return bRes;
            }
            set
            {
                if (DesignMode) return;
                if (m_pMilmapView != null)
                {
                    Xfn.XMilmapView_RenderCycleSwitchOn_NEX(m_pMilmapView, value);
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// The toolbox pointer is fetched again from the native view on every get and set rather
        /// than being stored.
        /// </summary>
        public unsafe eToolboxMode ToolboxMode
        {
            get
            {
                if (DesignMode) return eToolboxMode.None;
                if (m_pMilmapView == null) return eToolboxMode.None;
                XMilmapToolbox.eMode mode = Xfn.XMilmapToolbox_GetMode(Xfn.XMilmapView_GetToolbox_NEX(m_pMilmapView));
                GC.KeepAlive(this);
                return (eToolboxMode)mode;
            }
            set
            {
                if (DesignMode) return;
                if (m_pMilmapView != null)
                {
                    Xfn.XMilmapToolbox_SetMode(Xfn.XMilmapView_GetToolbox_NEX(m_pMilmapView), (XMilmapToolbox.eMode)value);
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// Each read builds a new NXMilmapToolBox wrapper, so two reads give two different objects.
        /// Returns null in design mode, without a native view, or when the native view has no
        /// toolbox.
        /// </summary>
        public unsafe NXMilmapToolBox ToolboxSet
        {
            get
            {
                if (DesignMode) return null;

                if (m_pMilmapView == null) return null;

                XMilmapToolbox* pToolBox = Xfn.XMilmapView_GetToolbox_NEX(m_pMilmapView);
                if (pToolBox == null)
                {
                    GC.KeepAlive(this);
                    return null;
                }

                NXMilmapToolBox pNXMilmapToolbox = new NXMilmapToolBox(this);

                return pNXMilmapToolbox;
            }
        }

        /// <summary>
        /// Reads Meter in design mode or without a native view, and ignores writes.
        /// </summary>
        public unsafe eToolboxDistUnit ToolboxDistUnit
        {
            get
            {
                if (DesignMode) return eToolboxDistUnit.Meter;
                if (m_pMilmapView == null) return eToolboxDistUnit.Meter;
                XMilmapToolbox.eDistUnit unit = Xfn.XMilmapToolbox_GetDistUnit(Xfn.XMilmapView_GetToolbox_NEX(m_pMilmapView));
                GC.KeepAlive(this);
                return (eToolboxDistUnit)unit;
            }
            set
            {
                if (DesignMode) return;
                if (m_pMilmapView != null)
                {
                    Xfn.XMilmapToolbox_SetDistUnit(Xfn.XMilmapView_GetToolbox_NEX(m_pMilmapView), (XMilmapToolbox.eDistUnit)value);
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// Reads SquareMeter in design mode or without a native view, and ignores writes.
        /// </summary>
        public unsafe eToolboxAreaUnit ToolboxAreaUnit
        {
            get
            {
                if (DesignMode) return eToolboxAreaUnit.SquareMeter;
                if (m_pMilmapView == null) return eToolboxAreaUnit.SquareMeter;
                XMilmapToolbox.eAreaUnit unit = Xfn.XMilmapToolbox_GetAreaUnit(Xfn.XMilmapView_GetToolbox_NEX(m_pMilmapView));
                GC.KeepAlive(this);
                return (eToolboxAreaUnit)unit;
            }
            set
            {
                if (DesignMode) return;
                if (m_pMilmapView != null)
                {
                    Xfn.XMilmapToolbox_SetAreaUnit(Xfn.XMilmapView_GetToolbox_NEX(m_pMilmapView), (XMilmapToolbox.eAreaUnit)value);
                    GC.KeepAlive(this);
                }
            }
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// At run time the erase-background message is answered with RefreshScreen and never
        /// reaches base.WndProc, so the default background erase does not run. Every other message
        /// goes to the engine's PreTranslateMessage first and then to the base handler.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            if (DesignMode)
            {
                base.WndProc(ref m);
            }
            else
            {
                switch (m.Msg)
                {
                case XWndMsg.XWM_ERASEBKGND:
                    RefreshScreen();
                    break;
                default:
                    {
                        if (m_MapEngine != null)
                        {
                            m_MapEngine.PreTranslateMessage(ref m);
                        }
                        base.WndProc(ref m);
                    }
                    break;
                }
            }
        }

        public event NXMilMapView_Event_Mouse OnMouseWheel;

        /// <summary>
        /// Copies the delegate into a local before the null check, so an unsubscribe between the
        /// check and the call cannot leave a null delegate. With several subscribers, the result is
        /// the return value of the last handler called. Returns false when nobody is subscribed.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool raise_OnMouseWheel(NXMilmapView value0, MouseEventArgs value1)
        {
            NXMilMapView_Event_Mouse __temp = OnMouseWheel;
            if (__temp == null)
            {
                GC.KeepAlive(this);
                return false;
            }

            bool result = __temp(value0, value1);
            GC.KeepAlive(this);
            return result;
        }

        public event NXMilMapView_Event_Keyboard OnKeyDown;

        /// <summary>
        /// Same pattern as raise_OnMouseWheel: false with no subscribers, otherwise the last
        /// handler's result.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool raise_OnKeyDown(NXMilmapView value0, KeyEventArgs value1)
        {
            NXMilMapView_Event_Keyboard __temp = OnKeyDown;
            if (__temp == null)
            {
                GC.KeepAlive(this);
                return false;
            }

            bool result = __temp(value0, value1);
            GC.KeepAlive(this);
            return result;
        }

        public event NXMilMapView_Event_Keyboard OnKeyUp;

        /// <summary>
        /// Same pattern as raise_OnMouseWheel: false with no subscribers, otherwise the last
        /// handler's result.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool raise_OnKeyUp(NXMilmapView value0, KeyEventArgs value1)
        {
            NXMilMapView_Event_Keyboard __temp = OnKeyUp;
            if (__temp == null)
            {
                GC.KeepAlive(this);
                return false;
            }

            bool result = __temp(value0, value1);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Public entry point that lets code outside this class raise OnKeyDown with this view as
        /// the sender.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool OnKeyDownBridge(KeyEventArgs e)
        {
            return raise_OnKeyDown((NXMilmapView)this, e);
        }

        /// <summary>
        /// Public entry point that lets code outside this class raise OnKeyUp with this view as the
        /// sender.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool OnKeyUpBridge(KeyEventArgs e)
        {
            return raise_OnKeyUp((NXMilmapView)this, e);
        }

        /// <summary>
        /// Public entry point that lets code outside this class raise OnMouseWheel with this view
        /// as the sender.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool OnMouseWheelBridge(MouseEventArgs e)
        {
            return raise_OnMouseWheel((NXMilmapView)this, e);
        }

        /// <summary>
        /// Accepts only objects whose runtime type has exactly one of these seven full names;
        /// subclasses are rejected. Any exception becomes false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool IsMilmapLayer(object obj)
        {
            try
           {
              if (obj == null) return false;

                if (obj.GetType().FullName == "Elnovex.NXDL.NXMilmap.NXMilmapLayer" ||
                    obj.GetType().FullName == "Elnovex.NXDL.NXMilmap.NXMilmapLayerComposites" ||
                    obj.GetType().FullName == "Elnovex.NXDL.NXMilmap.NXMilmapLayerImageProcess" ||
                    obj.GetType().FullName == "Elnovex.NXDL.NSCENE.NXMilmapLayerSceneEditor" ||
                    obj.GetType().FullName == "Elnovex.NXDL.NSCENE.NXMilmapLayerSceneDisplay" ||
                    obj.GetType().FullName == "Elnovex.NXDL.NXVideo.NXMilmapLayerVideo" ||
                    obj.GetType().FullName == "Elnovex.NXDL.NXVideo.NXMilmapLayerVideoBase"
                   )
                   return true;

               return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Asks the engine to destroy the view only when both the native view and the engine exist.
        /// </summary>
        private unsafe void OnDestory(object sender, EventArgs e)
        {
            if (DesignMode) return;
            if (m_pMilmapView != null && m_MapEngine != null)
            {
                NXMilmapView temp = this;
                m_MapEngine.DestoryView(ref temp);
            }
            GC.KeepAlive(this);
        }

        private void OnMouseEnter(object sender, EventArgs e)
        {
            m_bUnderMouse = true;
        }

        private void OnMouseLeave(object sender, EventArgs e)
        {
            m_bUnderMouse = false;
        }

        /// <summary>
        /// In design mode it draws a gray strip with a label in place of the map; at run time the
        /// native view repaints itself.
        /// </summary>
        private unsafe void OnPaint(object sender, PaintEventArgs e)
        {
            if (Xfn.DesignMode)
            {
                System.Drawing.Font font = this.Font;
                SolidBrush textBrush = new SolidBrush(this.ForeColor);
                float fHeight = font.Height;
                System.Drawing.RectangleF rc = new RectangleF(10, 10, 200, fHeight);
                SolidBrush rectBrush = new SolidBrush(Color.LightGray);
                e.Graphics.FillRectangle(rectBrush, 0, 5, Width, 20);
                String sDesc = "XDL Milmap";

                e.Graphics.DrawString(sDesc, font, textBrush, rc);
            }
            else
            {
                RefreshScreen();
            }
        }

        /// <summary>
        /// Any child control that is not a recognized layer type is taken out again right after
        /// being added, so only layer controls stay on the panel.
        /// </summary>
        private unsafe void OnControlAdded(object sender, ControlEventArgs e)
        {
            if (!IsMilmapLayer(e.Control))
            {
                this.Controls.Remove(e.Control);
            }

            GC.KeepAlive(this);
        }

        private void OnParentChanged(object sender, EventArgs e)
        {
            if (!m_bParentHandleEventAdded)
            {
                this.Parent.HandleCreated += new System.EventHandler(ParentForm_HandleCreated);
                this.Parent.HandleDestroyed += new System.EventHandler(ParentForm_HandleDestroyed);
                this.Parent.GotFocus += new System.EventHandler(ParentForm_GotFocus);
                this.Parent.LostFocus += new System.EventHandler(ParentForm_LostFocus);

                m_bParentHandleEventAdded = true;
            }
        }

        /// <summary>
        /// Hands the child layer controls to the native view in order of decreasing Top. Each pass
        /// picks the remaining control with the largest Top; the comparison is strict, so on a tie
        /// the earlier control wins. For example, Tops of 10, 50 and 30 are added as 50, 30, then
        /// 10. Because nTop starts at -1000, a control whose Top is -1000 or less is never picked,
        /// and the loop stops.
        /// </summary>
        private unsafe void ParentForm_HandleCreated(object sender, EventArgs e)
        {
            this.Parent = (Control)sender;

            if (Xfn.DesignMode)
            {
                GC.KeepAlive(this);
                return;
            }

            if (m_pMilmapView != null && !m_bLayerAdded)
            {
                ArrayList arrCtrls = new ArrayList();

                // Works on a copy so that removing picked controls leaves the panel's Controls
                // collection unchanged.
                for (int i = 0; i < this.Controls.Count; i++)
                    arrCtrls.Add(this.Controls[i]);

                if (arrCtrls.Count > 0)
                {
                    do
                    {
                        Control ctrl_selected = null;

                        int nTop = -1000;

                        for (int j = 0; j < arrCtrls.Count; j++)
                        {
                            Control ctrl = (Control)arrCtrls[j];

                            if (ctrl == null)
                                continue;

                            if (ctrl.Top > nTop)
                            {
                                ctrl_selected = ctrl;
                                nTop = ctrl.Top;
                            }
                        }

                        // Reached when every remaining entry is null or too high up to be picked;
                        // the loop then ends with those entries unprocessed.
                        if (ctrl_selected == null)
                            break;

                        arrCtrls.Remove(ctrl_selected);

                        if (IsMilmapLayer(ctrl_selected))
                        {
                            NXRenderLayer layer = (NXRenderLayer)ctrl_selected;
                            AddRenderLayer(ref layer);
                        }

                    } while (arrCtrls.Count > 0);
                }

                // Set even when some AddRenderLayer calls failed, so a later handle creation does
                // not retry them.
                m_bLayerAdded = true;
            }
        }

        /// <summary>
        /// Detaching from the parent comes first; then, if an engine exists, the layer list is
        /// cleared, the engine destroys the view, and the panel's own window handle is destroyed.
        /// </summary>
        private unsafe void ParentForm_HandleDestroyed(object sender, EventArgs e)
        {
            this.Parent = null;

            if (m_MapEngine != null)
            {
                m_Layers.Clear();
                NXMilmapView temp = this;
                m_MapEngine.DestoryView(ref temp);
                this.DestroyHandle();
            }
        }

        /// <summary>
        /// Repaints when the parent gains focus.
        /// </summary>
        private void ParentForm_GotFocus(object sender, EventArgs e)
        {
            RefreshScreen();
        }

        /// <summary>
        /// Repaints when the parent loses focus.
        /// </summary>
        private void ParentForm_LostFocus(object sender, EventArgs e)
        {
            RefreshScreen();
        }

        /// <summary>
        /// Runs only when the engine accepted the view, or in design mode. A view the engine
        /// rejected therefore has no painting, no child filtering, no parent hooks and no mouse
        /// tracking.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ForeColor = System.Drawing.SystemColors.ControlText;
            this.Name = "NXMilmapView";
            this.Size = new System.Drawing.Size(476, 341);

            this.ControlAdded += new ControlEventHandler(OnControlAdded);
            this.ParentChanged += new EventHandler(OnParentChanged);
            this.Paint += new PaintEventHandler(OnPaint);
            this.MouseEnter += new EventHandler(OnMouseEnter);
            this.MouseLeave += new EventHandler(OnMouseLeave);
            this.ResumeLayout(false);
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Together with SetNativePtrGridLayer, this is the only place in this class where a native
        /// pointer is assigned; until it is called, the wrappers above return their defaults.
        /// </summary>
        internal unsafe void SetNativePtrView(IntPtr view)
        {
            m_pMilmapView = (XMilmapView*)view.ToPointer();
        }

        internal unsafe void SetNativePtrGridLayer(IntPtr gridLayer)
        {
            m_pGridLayer = (XMilmapLayerGrid*)gridLayer.ToPointer();
        }

        /// <summary>
        /// Lets outside code override the flag that the MouseEnter and MouseLeave handlers keep.
        /// </summary>
        public void SetUnderMouse(bool bUnderMouse)
        {
            m_bUnderMouse = bUnderMouse;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsUnderMouse()
        {
            return m_bUnderMouse;
        }
        #endregion

        /// <summary>
        /// Both branches release the native view before disposing the base panel, and the finally
        /// blocks make sure the base disposal still runs if the release throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    DisposeView();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    ReleaseView();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
        /// <summary>
        /// The managed dispose path has nothing extra to free, so it uses the same release as the
        /// finalizer path.
        /// </summary>
        private void DisposeView()
        {
            ReleaseView();
        }
        /// <summary>
        /// Outside design mode, clears the layer list, asks the engine to destroy the view, and
        /// disposes the components container when one is set.
        /// </summary>
        private void ReleaseView()
        {
            if (!this.DesignMode)
            {
                m_Layers.Clear();
                NXMilmapView view = this;
                m_MapEngine.DestoryView(ref view);
                System.ComponentModel.Container container = this.components;
                if (container != null)
                {
                    container.Dispose();
                }
                GC.KeepAlive(this);
            }
        }
    }
}
