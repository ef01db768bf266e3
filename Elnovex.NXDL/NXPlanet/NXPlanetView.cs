/*
 * Hosts a native planet view area inside a WinForms Panel and forwards nearly every property and
 * method to native functions through the raw XPlanetViewArea pointer. Most calls return a default
 * when the pointer is zero, and many also return early in designer mode. All views share one
 * static engine, counted by m_nInstanceCount, and the engine is disposed by Release when the last
 * loaded view goes. Constructors set defaults and wire control and parent events. Handle
 * destruction or Dispose then detaches the view and releases it. Child controls are kept only if
 * IsPlanetLayer accepts their type, and the public bridge methods let outside code raise this
 * view's events.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Elnovex.NXDL.NGR;
using Elnovex.XDL.PLANET;
using System.Drawing;
using XViewArea = Elnovex.XDL.GR.XViewArea;
using XViewBase = Elnovex.XDL.GR.XViewBase;
using static Module1;

namespace Elnovex.NXDL.NXPlanet
{
   public partial class NXPlanetView : System.Windows.Forms.Panel
   {
      #region Declare Event Handler

      /// <summary>
      /// Custom event accessors store the handlers in m_OnMouseWheel. The delegate returns bool, so
      /// the raise method can report whether a handler took the wheel input.
      /// </summary>
      public event NXPlanetView_Event_Mouse OnMouseWheel
      {
         // Synchronized on an instance accessor locks on the view itself, so concurrent add and
         // remove calls on this view run one at a time.
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         add
         {
            // Delegate.Combine builds a new multicast delegate and replaces the field, so a raise
            // method that already copied the old value keeps invoking a complete, unchanged list.
            m_OnMouseWheel = (NXPlanetView_Event_Mouse)System.Delegate.Combine(m_OnMouseWheel, value);
            // GC.KeepAlive(this) keeps the view reachable until this point. The same call recurs
            // after native calls throughout the class, so the object cannot be finalized, and its
            // native pointer detached, while such a call is still in progress.
            System.GC.KeepAlive(this);
         }
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         remove
         {
            m_OnMouseWheel = (NXPlanetView_Event_Mouse)System.Delegate.Remove(m_OnMouseWheel, value);
            System.GC.KeepAlive(this);
         }
      }

      /// <summary>
      /// Copies the field to a local first, so a concurrent remove cannot null it between the check
      /// and the call. With several handlers, a multicast delegate returns the result of the last
      /// one invoked. With no handlers the result is false.
      /// </summary>
      protected bool raise_OnMouseWheel(NXPlanetView value0, System.Windows.Forms.MouseEventArgs value1)
      {
         NXPlanetView_Event_Mouse handler = m_OnMouseWheel;
         if (handler != null)
         {
            bool result = handler(value0, value1);
            System.GC.KeepAlive(this);
            return result;
         }
         System.GC.KeepAlive(this);

         return false;
      }

      /// <summary>
      /// Same accessor pattern as OnMouseWheel, backed by m_OnKeyDown; handlers return whether they
      /// consumed the key.
      /// </summary>
      public event NXPlanetView_Event_Keyboard OnKeyDown
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         add
         {
            m_OnKeyDown = (NXPlanetView_Event_Keyboard)System.Delegate.Combine(m_OnKeyDown, value);
            System.GC.KeepAlive(this);
         }
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         remove
         {
            m_OnKeyDown = (NXPlanetView_Event_Keyboard)System.Delegate.Remove(m_OnKeyDown, value);
            System.GC.KeepAlive(this);
         }
      }

      /// <summary>
      /// Snapshot-then-invoke raise for key-down; the result is false when nothing is subscribed,
      /// otherwise the last handler's return value.
      /// </summary>
      protected bool raise_OnKeyDown(NXPlanetView value0, System.Windows.Forms.KeyEventArgs value1)
      {
         NXPlanetView_Event_Keyboard handler = m_OnKeyDown;
         if (handler != null)
         {
            bool result = handler(value0, value1);
            System.GC.KeepAlive(this);
            return result;
         }
         System.GC.KeepAlive(this);

         return false;
      }

      /// <summary>
      /// Same accessor pattern, backed by m_OnKeyUp.
      /// </summary>
      public event NXPlanetView_Event_Keyboard OnKeyUp
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         add
         {
            m_OnKeyUp = (NXPlanetView_Event_Keyboard)System.Delegate.Combine(m_OnKeyUp, value);
            System.GC.KeepAlive(this);
         }
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         remove
         {
            m_OnKeyUp = (NXPlanetView_Event_Keyboard)System.Delegate.Remove(m_OnKeyUp, value);
            System.GC.KeepAlive(this);
         }
      }

      /// <summary>
      /// Snapshot-then-invoke raise for key-up, with the same false default when there are no
      /// handlers.
      /// </summary>
      protected bool raise_OnKeyUp(NXPlanetView value0, System.Windows.Forms.KeyEventArgs value1)
      {
         NXPlanetView_Event_Keyboard handler = m_OnKeyUp;
         if (handler != null)
         {
            bool result = handler(value0, value1);
            System.GC.KeepAlive(this);
            return result;
         }
         System.GC.KeepAlive(this);

         return false;
      }

      /// <summary>
      /// Subscribes handlers to the initialization notification; unlike the input events, these
      /// handlers return nothing.
      /// </summary>
      public event NXPlanetView_Event_Initialized OnInitialized
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         add
         {
            m_OnInitialized = (NXPlanetView_Event_Initialized)System.Delegate.Combine(m_OnInitialized, value);
            System.GC.KeepAlive(this);
         }
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         remove
         {
            m_OnInitialized = (NXPlanetView_Event_Initialized)System.Delegate.Remove(m_OnInitialized, value);
            System.GC.KeepAlive(this);
         }
      }

      /// <summary>
      /// Invokes handlers with the view and the status flag; there is no result to report and
      /// nothing happens with no subscribers.
      /// </summary>
      protected void raise_OnInitialized(NXPlanetView value0, bool value1)
      {
         NXPlanetView_Event_Initialized handler = m_OnInitialized;
         if (handler != null)
         handler(value0, value1);
      }

      /// <summary>
      /// Handlers here receive a string when setting a dataset ends, backed by m_OnSetDatasetEnd.
      /// </summary>
      public event NXPlanetView_Event_SetDataset OnSetDatasetEnd
      {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         add
         {
            m_OnSetDatasetEnd = (NXPlanetView_Event_SetDataset)System.Delegate.Combine(m_OnSetDatasetEnd, value);
            System.GC.KeepAlive(this);
         }
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         remove
         {
            m_OnSetDatasetEnd = (NXPlanetView_Event_SetDataset)System.Delegate.Remove(m_OnSetDatasetEnd, value);
            System.GC.KeepAlive(this);
         }
      }

      /// <summary>
      /// Passes the string through unchanged to every subscribed handler.
      /// </summary>
      protected void raise_OnSetDatasetEnd(NXPlanetView value0, string value1)
      {
         NXPlanetView_Event_SetDataset handler = m_OnSetDatasetEnd;
         if (handler != null)
         handler(value0, value1);
      }

      /// <summary>
      /// The raise methods are protected, so these public bridges let code outside the class fire
      /// the events, always with this view as the sender.
      /// </summary>
      public bool OnMouseWheelBridge(System.Windows.Forms.MouseEventArgs e)
      {
         return raise_OnMouseWheel(this, e);
      }

      public bool OnKeyDownBridge(System.Windows.Forms.KeyEventArgs e)
      {
         return raise_OnKeyDown(this, e);
      }

      public bool OnKeyUpBridge(System.Windows.Forms.KeyEventArgs e)
      {
         return raise_OnKeyUp(this, e);
      }

      public void OnInitializedBridge(bool status)
      {
         raise_OnInitialized(this, status);
      }

      public void OnSetDatasetEndBridge(string type)
      {
         raise_OnSetDatasetEnd(this, type);
      }

      #endregion

      #region Fields

      /// <summary>
      /// Only Relative changes behaviour in CalcSize, which computes bounds from fractions of the
      /// parent's size. Windows and Absoute both take its absolute-rectangle branch. Any mode other
      /// than Windows also clears Dock and Anchor in the LayoutMode setter.
      /// </summary>
      public enum eLayoutMode
      {
         Windows = 0,
         Absoute = 1,
         Relative = 2,
      };

      /// <summary>
      /// Values start at 1. The capture-buffer constructor maps earth3D false to 1 (Planet2D) and
      /// true to 2 (Planet3D), and MaxZoomIn/MaxZoomOut return false for any other value.
      /// </summary>
      public enum eEarthMode
      {
         Planet2D = 1, /** < Planet 2D mode */
         Planet3D = 2  /** < Planet 3D mode */
      };

      public enum ePlanet2DProjection
      {
         EEC = 0,
         WebMercator = 1
      };

      /// <summary>
      /// Values are cast straight to and from the native toolbox mode, so each number must match
      /// the native enum; there is no member with value 5.
      /// </summary>
      public enum eToolboxMode
      {
         None = 0,
         DistanceMeasurer = 1,
         PathMeasurer = 2,
         RelationMeasurer = 3,
         AreaMeasurer = 4,
         CircleMeasurer = 6,
         AngleMeasurer = 7,
         AngleMeasurer2 = 8,
      };

      /// <summary>
      /// Cast both ways to XPlanetToolbox.eDistUnit by ToolboxDistUnit, so the numbering must line
      /// up with the native enum.
      /// </summary>
      public enum eToolboxDistUnit
      {
         Meter = 0,
         KiloMeter = 1,
         Yard = 2,
         NauticalMile = 3,
         Feet = 4,
         Mile = 5,
      };

      /// <summary>
      /// Cast both ways to XPlanetToolbox.eAreaUnit by ToolboxAreaUnit.
      /// </summary>
      public enum eToolboxAreaUnit
      {
         SquareMeter = 0,
         SquareKiloMeter = 1,
         SquareYard = 2,
         SquareFeet = 3,
      };

      /// <summary>
      /// Cast to the native _XGRIDTYPE when sent to the view; GridNone is -1 while the other
      /// members count up from 0.
      /// </summary>
      public enum eGridType
      {
         GridNone = -1,
         GridDegrees = 0,
         GridGARS = 1,
      };

      /// <summary>
      /// Cast to the native _MAPDISPLAY_MODE by the DisplayMode setter.
      /// </summary>
      public enum eDisplayMode
      {
         DisplayNormal = 0,
         DisplayGrayscale = 1,
         DisplayReverse = 2,
      };

      /// <summary>
      /// Set once the parent's handle and focus events have been hooked, so a later ParentChanged
      /// does not subscribe again, even for a new parent.
      /// </summary>
      private bool m_bParentHandleEventAdded;
      /// <summary>
      /// True for views built by the parameterless constructor and false for capture-buffer views.
      /// </summary>
      private bool m_bWindowMode;
      private NXPlanetView_Event_Mouse m_OnMouseWheel;
      private NXPlanetView_Event_Keyboard m_OnKeyDown;
      private NXPlanetView_Event_Keyboard m_OnKeyUp;
      private NXPlanetView_Event_Initialized m_OnInitialized;
      private NXPlanetView_Event_SetDataset m_OnSetDatasetEnd;
      #endregion

      /// <summary>
      /// Static count shared by all views. It is raised in the capture-buffer constructor, lowered
      /// again if attaching fails, and lowered in Release, which never takes it below zero.
      /// </summary>
      private static int m_nInstanceCount = 0;
      /// <summary>
      /// One engine is shared by every view. The first view loaded (by the capture-buffer
      /// constructor, or OnLoad) creates it, and Release disposes it once m_nInstanceCount
      /// drops to zero.
      /// </summary>
      public static NXPlanetEngine m_PlanetEngine = null;

      #region private-fields 

      /// <summary>
      /// True once this view counts as attached and loaded. It gates the detach in FinalizeView,
      /// the decrement in Release and the teardown in OnDestroy and ParentForm_HandleDestroyed.
      /// </summary>
      private bool m_bLoaded;

      /// <summary>
      /// Guards the one-time scan that registers existing child controls as render layers.
      /// </summary>
      private bool m_bLayerAdded;

      private eEarthMode m_EarthMode;

      /// <summary>
      /// Render layers registered with this view; GetLayer searches it and LayerCount reports its
      /// size.
      /// </summary>
      private ArrayList m_Layers;

      private eLayoutMode m_LayoutMode;
   
      /// <summary>
      /// Left and top as fractions of the parent's size, used by CalcSize in Relative mode; stored
      /// as float although the properties expose double.
      /// </summary>
      private PointF m_RelativeLocation;

      /// <summary>
      /// Width and height as fractions of the parent's size; the constructors default both to 1.0,
      /// the full parent.
      /// </summary>
      private SizeF m_RelativeSize;

      private eGridType m_GridType;
      private eDisplayMode m_DisplayMode;

      private bool m_bShowGrid;
      private bool m_bShowStatusInfo;
      private float m_Brightness;
      private float m_Saturation;
      private float m_Contrast;
      private bool m_bRotatable;
      private bool m_bUnderMouse;
      /// <summary>
      /// Cached index-map flag. It is pushed to the native view at load, updated by SetIndexMapMode
      /// and refreshed from native by GetIndexMapMode.
      /// </summary>
      private bool m_bIndexmapMode;
      /// <summary>
      /// Cached freeze flag, kept in step with the native view the same way as m_bIndexmapMode.
      /// </summary>
      private bool m_bFreezViewArea;
      /// <summary>
      /// Last value given to AutoRefreshRate, kept even when no native view is attached.
      /// </summary>
      private int m_nRefreshRate;

      /// <summary>
      /// Raw native view pointer, zero until set (NativePtr can set it directly). Most members test
      /// it before any native call and fall back to a default when it is zero.
      /// </summary>
      protected unsafe XPlanetViewArea* m_pViewArea;
      
      /// <summary>
      /// Optional capture buffer. Set it through FrameCapture so the native view's buffer pointer
      /// changes with it.
      /// </summary>
      protected XFrameCaptureBuffer m_FrameCaptureBuffer; 
      /// <summary>
      /// Cached callback mode; it defaults to true and the native side is only told when the value
      /// changes while attached.
      /// </summary>
      protected bool m_bCallbackMode;

      #endregion

      #region Init/Release Life Span

      /// <summary>
      /// Members number consecutively from 0, so Scale_5000 is 0 and Scale_5000000 is 9.
      /// </summary>
      public enum eMapScale
      {
         Scale_5000 = 0,
         Scale_10000,
         Scale_25000,
         Scale_50000,
         Scale_100000,
         Scale_250000,
         Scale_500000,
         Scale_1000000,
         Scale_2500000,
         Scale_5000000,
      }

      /// <summary>
      /// Builds and loads the view in one step. It sets defaults, wires events, bumps the shared
      /// count, creates the engine if needed, attaches to it, registers child layers and pushes the
      /// cached modes and capture buffer to native. If anything throws before layoutDone is set,
      /// the finally block disposes the base control.
      /// </summary>
      public unsafe NXPlanetView(XFrameCaptureBuffer capture, bool earth3D)
      {
         bool layoutDone = false;
         try
         {
            if (Xfn.DesignMode == false)
               XDLInit();
            m_LayoutMode = eLayoutMode.Windows;
            // earth3D false gives 1 (Planet2D); true gives 2 (Planet3D).
            m_EarthMode = (eEarthMode)(earth3D == false ? 1 : 2);

            m_GridType = eGridType.GridDegrees;
            m_DisplayMode = eDisplayMode.DisplayNormal;

            // The relative setters store these as floats; 0, 0, 1, 1 means the whole parent area.
            this.RelativeLeft = 0.0;
            this.RelativeTop = 0.0;
            this.RelativeWidth = 1.0;
            this.RelativeHeight = 1.0;
            m_pViewArea = (XPlanetViewArea *)0;
            m_bUnderMouse = false;
            m_bShowStatusInfo = false;
            m_bShowGrid = true;

            m_Brightness = 1.0f;
            m_Saturation = 1.0f;
            m_Contrast = 1.0f;
            m_bRotatable = true;
            m_bLoaded = false;
            m_Layers = new ArrayList();
            m_bParentHandleEventAdded = false;
            m_bIndexmapMode = false;
            m_bFreezViewArea = false;
            m_FrameCaptureBuffer  = capture;
            m_bLayerAdded = false;
            m_bCallbackMode = true;
            m_bWindowMode = false;
            m_nRefreshRate = 0;
            InitializeComponent();
            
            // The count is raised before attaching so that the failure branch below can undo it
            // symmetrically.
            ++m_nInstanceCount;
            if (m_PlanetEngine == null)
            {
               // The first view to get here creates the engine and registers it with
               // Xfn.AddToGCArray; Release unregisters it before disposing.
               m_PlanetEngine = new NXPlanetEngine();
               IntPtr dummy = new System.IntPtr(0);
               Xfn.AddToGCArray(m_PlanetEngine, dummy, true);
            }
            
            // AttachViewArea takes the view by ref, so a local copy of this is passed.
            NXPlanetView viewHwnd = this;
            // On failure the count is undone and layoutDone is set, so the finally block does not
            // dispose. m_bLoaded stays false, so a later Release will not decrement the count a
            // second time.
            if (m_PlanetEngine.AttachViewArea(ref viewHwnd, false) == false)
            {
               --m_nInstanceCount;
               System.GC.KeepAlive(this);
               layoutDone = true;
               return;
            }
            // Controls is copied into a separate list because each pass below removes the control
            // it picks.
            if (m_bLayerAdded == false)
            {
               var _lst = new ArrayList();

               for (int i = 0; i < this.Controls.Count; ++i)
               {
                  _lst.Add(this.Controls[i]);
               }

               if (_lst.Count > 0)
               {
                  // Each pass picks the remaining control with the largest Top, removes it from
                  // the list and registers it if it is a planet layer. For example, Tops of 10, 50
                  // and 30 are handled in the order 50, 30, 10. Ties go to the earlier entry
                  // because the comparison is strict. A control with Top of -1000 or less is never
                  // picked, and the loop ends once only such controls remain.
                  while (true)
                  {
                     System.Windows.Forms.Control _ctrl = null;
                     int _top = -1000;
                     for (int j = 0; j < _lst.Count; ++j)
                     {
                        var _c = (System.Windows.Forms.Control)_lst[j];
                        if (_c != null && _c.Top > _top)
                        {
                           _ctrl = _c;
                           _top = _c.Top;
                        }
                     }
                     if (_ctrl == null) break;

                     _lst.Remove(_ctrl);

                     // Controls that are not planet layers are only dropped from the working list;
                     // they stay in Controls.
                     if (IsPlanetLayer(_ctrl) == false) continue;

                     var _l = (NXRenderLayer)_ctrl;
                     // Passes the control to the NXRenderLayer overload of AddRenderLayer.
                     AddRenderLayer(ref _l);
                  } //while( true )
               } //if( _lst.Count > 0)

               m_bLayerAdded = true;
            }

            // The cached index-map and freeze flags are pushed to the new native view, and so is
            // the capture buffer given to the constructor.
            XPlanetViewArea* pArea = m_pViewArea;
            if (pArea != null)
            {
               IndexMapMode(pArea, m_bIndexmapMode);
               ViewAreaFreezMode(m_pViewArea, m_bFreezViewArea);

               var capt = m_FrameCaptureBuffer;
               if (capt != null)
               {
                  // The managed capture buffer exposes its native FBO, which is handed to the view
                  // cast as its view-base type.
                  System.IntPtr _fbo = capt.GetNativeFBO();
                  Elnovex.XDL.GR.XFrameCaptureBuffer* _pFBO = (Elnovex.XDL.GR.XFrameCaptureBuffer*)_fbo.ToPointer();
                  XPlanetViewArea__SetFrameCaptureBuffer((XViewBase*)(m_pViewArea), _pFBO);
               } //if (capt != null)
            } //if (pArea != null)

            m_bLoaded = true;
            layoutDone = true;
         }
         finally
         {
            // Calls the base Dispose directly, so this class's override, and with it DisposeView
            // and Release, does not run on a half-built view.
            if (!layoutDone)
               base.Dispose(true);
         }

      }

      /// <summary>
      /// Designer-friendly constructor. It sets the same defaults but does not touch the engine or
      /// the instance count. The view is 2D, window mode is on and there is no capture buffer;
      /// attaching is left to the HandleCreated handler wired in InitializeComponent.
      /// </summary>
      public unsafe NXPlanetView()
      {
         bool layoutDone = false;
         try
         {
            if (Xfn.DesignMode == false)
               XDLInit();
            m_LayoutMode = eLayoutMode.Windows;
            m_EarthMode = eEarthMode.Planet2D;

            m_GridType = eGridType.GridDegrees;

            this.RelativeLeft = 0.0;
            this.RelativeTop = 0.0;
            this.RelativeWidth = 1.0;
            this.RelativeHeight = 1.0;
            m_pViewArea = (XPlanetViewArea *)0;
            m_bUnderMouse = false;
            m_bShowStatusInfo = false;
            m_bShowGrid = true;

            m_Brightness = 1.0f;
            m_Saturation = 1.0f;
            m_Contrast = 1.0f;
            m_bRotatable = true;
            m_bLoaded = false;
            m_Layers = new ArrayList();
            m_bParentHandleEventAdded = false;
            m_bIndexmapMode = false;
            m_bFreezViewArea = false;
            m_FrameCaptureBuffer = null;
            m_bLayerAdded = false;
            m_bCallbackMode = true;
            m_bWindowMode = true;
            m_nRefreshRate = 0;

            m_DisplayMode = eDisplayMode.DisplayNormal;

            InitializeComponent();
            layoutDone = true;

         }
         finally
         {
            if (!layoutDone)
               base.Dispose(true);
         }

      }

      /// <summary>
      /// With disposing true, DisposeView detaches and then releases, decrementing the count and
      /// possibly disposing the engine. On the finalizer path only FinalizeView runs, so the shared
      /// count and engine are left alone. In both branches the finally block still disposes the
      /// base control if the native teardown throws.
      /// </summary>
      [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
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
            return;
         }

         try
         {
            FinalizeView();
         }
         finally
         {
            base.Dispose(false);
         }
      }

      /// <summary>
      /// Tears down this view's share of the engine. It clears layers, drops the capture buffer,
      /// zeroes the pointer and, only if loaded, lowers the count. For example, with three loaded
      /// views the count goes 3, 2, 1, 0, and the last Release removes, releases and disposes the
      /// engine. A second call skips the count step because m_bLoaded is already false.
      /// </summary>
      public unsafe void Release()
      {
         ClearLayer();

         // we must delete FrameCapture before m_PlanetEngine.Release().
         this.FrameCapture = (XFrameCaptureBuffer )null;
         // Zeroed after the capture buffer is cleared, because the FrameCapture setter only
         // notifies the native view while the pointer is still set.
         m_pViewArea = (XPlanetViewArea *)0;

         if (m_bLoaded)
         {
            m_bLoaded = false;
            if (m_nInstanceCount > 0)
               --m_nInstanceCount;
            if (m_nInstanceCount == 0 && m_PlanetEngine != null)
            {
               Xfn.RemoveFromGCArray(m_PlanetEngine);
               m_PlanetEngine.Release();
               m_PlanetEngine.Dispose();
               m_PlanetEngine = null;
            }
         } //if (m_bLoaded)

         System.GC.KeepAlive(this);
      }

      /// <summary>
      /// Unregisters every render layer; does nothing in designer mode.
      /// </summary>
      public void ClearLayer()
      {
         if (Xfn.DesignMode)
         {
            System.GC.KeepAlive(this);
            return;
         }

         // Iterating from the end keeps the remaining indices valid even if RemoveRenderLayer also
         // removes the entry from m_Layers; the Clear afterwards empties the list either way.
         for (int i = m_Layers.Count - 1; i >= 0; --i)
         {
            NXRenderLayer tempObj = (NXRenderLayer)m_Layers[i];
            RemoveRenderLayer(ref tempObj);
         }
         m_Layers.Clear();
         System.GC.KeepAlive(this);
      }      
      #endregion

      /// <summary>
      /// Order matters: FinalizeView only detaches while m_bLoaded is true, and Release clears that
      /// flag.
      /// </summary>
      private void DisposeView()
      {
            FinalizeView();
            Release();
      }

      /// <summary>
      /// Detaches this view from the engine without touching the instance count. The pointer is
      /// zeroed only when DetachViewArea reports success, and nothing happens unless an engine
      /// exists and the view is loaded.
      /// </summary>
      private unsafe void FinalizeView()
      {
            NXPlanetView viewHwnd = null;

            if (Xfn.DesignMode)
            System.GC.KeepAlive(this);
            else
            {
               // Clearing through the property also clears the native view's buffer pointer while
               // m_pViewArea is still set.
               if (this.FrameCapture != null)
                  this.FrameCapture = null;

               if (m_PlanetEngine != null && m_bLoaded)
               {
                     viewHwnd = this;
                     if (m_PlanetEngine.DetachViewArea(ref viewHwnd))
                     {
                        m_pViewArea = (XPlanetViewArea *)0;
                     }
               } //m_PlanetEngine != null && m_bLoaded
            }

      }

      //
      // Common Routine Part
      //

      private void InitializeComponent()
      {
         this.SuspendLayout();
         this.ControlAdded += new System.Windows.Forms.ControlEventHandler(OnControlAdded);
         this.SizeChanged += new System.EventHandler(OnSize);
         this.Move += new System.EventHandler(OnMove);
         this.HandleCreated += new System.EventHandler(OnLoad);
         this.HandleDestroyed += new System.EventHandler(OnDestroy);
         this.ParentChanged += new System.EventHandler(OnParentChanged);
         if (Xfn.DesignMode)
            this.Paint += new System.Windows.Forms.PaintEventHandler(OnPaint);
         else
         {
            this.MouseEnter += new System.EventHandler(OnMouseEnter);
            this.MouseLeave += new System.EventHandler(OnMouseLeave);
         }
         this.ResumeLayout(false);
      }

      /// <summary>
      /// When the panel's own handle is destroyed, a loaded view is released. If
      /// ParentForm_HandleDestroyed has already released it, m_bLoaded is false and this does
      /// nothing.
      /// </summary>
      private void OnDestroy(object sender, System.EventArgs e)
      {
         if (Xfn.DesignMode)
            System.GC.KeepAlive(this);
         else
         if (m_PlanetEngine != null && m_bLoaded)
         {
            this.Release();
         }
      }

      /// <summary>
      /// Wired only in designer mode. It draws a light gray band and a caption naming the current
      /// earth mode in place of the native rendering.
      /// </summary>
      private void OnPaint(object sender, System.Windows.Forms.PaintEventArgs e)
      {
         System.Drawing.Font boldFont = this.Font;
         float h = boldFont.Height;
         System.Drawing.RectangleF drawRect = new RectangleF( 10.0f, 10.0f , 200.0f , h );

         System.Drawing.SolidBrush greyBrush = new System.Drawing.SolidBrush(this.ForeColor);

         // Use gray for the background
         System.Drawing.SolidBrush grayBrush= new System.Drawing.SolidBrush(System.Drawing.Color.LightGray);
         e.Graphics.FillRectangle(grayBrush , 0, 5, this.Width, 20);

         String outputText ;
      
         // Only the two defined earth modes draw a caption; any other value leaves just the gray
         // band.
         switch (m_EarthMode)
         {
            case eEarthMode.Planet2D:
               outputText = "XDL Planet (2D)";
               e.Graphics.DrawString(outputText,boldFont,greyBrush,drawRect); 
               break;
            case eEarthMode.Planet3D:
               outputText = "XDL Planet (3D)";
               e.Graphics.DrawString(outputText,boldFont,greyBrush,drawRect); 
               break;

         } //switch (m_EarthMode)
         System.GC.KeepAlive(this);
      }


      /// <summary>
      /// Every resize pushes the new size to the native view through CalcSize.
      /// </summary>
      private void OnSize(object sender, System.EventArgs e)
      {
         CalcSize();
      }

      /// <summary>
      /// Moves are handled like resizes, since hosted views pass their position in the parent to
      /// native.
      /// </summary>
      private void OnMove(object sender, System.EventArgs e)
      {
         CalcSize();
      }

      /// <summary>
      /// Tracks hover state for IsUnderMouse; these handlers are wired only outside designer mode.
      /// </summary>
      private void OnMouseEnter(object sender, System.EventArgs e)
      {
         m_bUnderMouse = true;
      }

      private void OnMouseLeave(object sender, System.EventArgs e)
      {
         m_bUnderMouse = false;
      }

      /// <summary>
      /// The rejected control is removed while ControlAdded is being raised, so it is briefly
      /// present in Controls before being taken out again.
      /// </summary>
      private void OnControlAdded(object sender, System.Windows.Forms.ControlEventArgs e)
      {
         //Only PlanetLayer Type is allowed.	

         if (IsPlanetLayer(e.Control) == false)
            Controls.Remove(e.Control);

         System.GC.KeepAlive(this);
      }

      /// <summary>
      /// Subscribes to the first parent's handle and focus events only once. If the view is later
      /// moved to another parent, the subscriptions stay on the old one.
      /// </summary>
      private void OnParentChanged(object sender, System.EventArgs e)
      {
         if (m_bParentHandleEventAdded == false)
         {
            this.Parent.HandleCreated += new System.EventHandler(ParentForm_HandleCreated);
            this.Parent.HandleDestroyed += new System.EventHandler(ParentForm_HandleDestroyed);
            this.Parent.GotFocus += new System.EventHandler(ParentForm_GotFocus);
            m_bParentHandleEventAdded = true;
         }
      }

      /// <summary>
      /// The sender is the parent control whose handle was just created, so the view is set back as
      /// its child.
      /// </summary>
      private void ParentForm_HandleCreated(object sender, System.EventArgs e)
      {
         this.Parent = (System.Windows.Forms.Control)sender;
      }

      /// <summary>
      /// Full teardown when the parent's handle goes. The view unparents itself, clears the capture
      /// buffer if attached, removes every layer, detaches from the engine, releases, and then
      /// destroys its own handle. Release runs before DestroyHandle, so OnDestroy finds m_bLoaded
      /// false and does not release again.
      /// </summary>
      private unsafe void ParentForm_HandleDestroyed(object sender, System.EventArgs e)
      {
         this.Parent = null;
         // Cleared through FrameCapture, so the native view drops its pointer to the buffer too.
         if (m_FrameCaptureBuffer != null && m_pViewArea != (XPlanetViewArea *)0)
         this.FrameCapture = null;

         if (m_bLoaded && m_PlanetEngine != null)
         {
            for (int i = m_Layers.Count - 1; i >= 0; --i)
            {
               NXRenderLayer tempObj = (NXRenderLayer)m_Layers[i];
               RemoveRenderLayer(ref tempObj);
            }
            m_Layers.Clear();
            NXPlanetView viewHwnd = this;
            m_PlanetEngine.DetachViewArea(ref viewHwnd);         
            this.Release();
                        
            this.DestroyHandle();
         }

      }

      /// <summary>
      /// Re-renders the native view whenever the parent gains focus.
      /// </summary>
      private void ParentForm_GotFocus(object sender, System.EventArgs e)
      {
         RefreshScreen();
      }

      /// <summary>
      /// Outside designer mode, messages with a window handle are first offered to the engine's
      /// PreTranslateMessage and then handled normally. Background-erase messages are answered by
      /// refreshing the native view and returning, so the panel's own erase never runs. If anything
      /// throws, the message still goes to the base handler.
      /// </summary>
      [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
      [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
      protected override void WndProc(ref System.Windows.Forms.Message m)
      {
         if (this.DesignMode)
         {
            base.WndProc(ref m);
         }
         else
         {
            try
            {
               IntPtr nullptr = new IntPtr(0);
               if (nullptr != m.HWnd)
               {
                  if (m.Msg == XWndMsg.XWM_ERASEBKGND)
                  {
                     this.RefreshScreen();
                     return;
                  }
                  
                  if (m_PlanetEngine != null)
                  m_PlanetEngine.PreTranslateMessage(ref m);
               } //if( nullptr != m.HWnd )

               base.WndProc(ref m);
            } //try
            catch
            {
               base.WndProc(ref m);
            }
         } //DesignMode
      }

      /// <summary>
      /// Accepts only objects whose runtime type's full name exactly matches one of the listed
      /// layer types. A class derived from NXPlanetLayer under a different name is therefore
      /// rejected. Null input, or any exception while checking, gives false.
      /// </summary>
      protected bool IsPlanetLayer(object obj)
      {
         if (obj == null)
            return false;

         try
         {
            return
            (
               (obj.GetType().FullName == "Elnovex.NXDL.NXPlanet.NXPlanetLayerComposites") ||
               (obj.GetType().FullName == "Elnovex.NXDL.NXPlanet.NXPlanetLayerVectorEditor")||

               (obj.GetType().FullName == "Elnovex.NXDL.NSCENE.NXPlanetLayerSceneEditor") ||
               (obj.GetType().FullName == "Elnovex.NXDL.NSCENE.NXPlanetLayerSceneDisplay") ||

               (obj.GetType().FullName == "Elnovex.NXDL.NXPlanet.NXPlanetLayer") ||

            ((obj.GetType().FullName == "Elnovex.NXDL.NXVideo.NXPlanetLayerOnScreenVideo") ||
             (obj.GetType().FullName == "Elnovex.NXDL.NXVideo.NXPlanetLayerVideoBase") ||
             (obj.GetType().FullName == "Elnovex.NXDL.NXVideo.NXPlanetLayerVideo"))
            );

         } //try
         catch (Exception)
         {
            return false;
         }
      }

      /// <summary>
      /// Pushes the panel's geometry to the native view and the engine. It does nothing in designer
      /// mode, without a parent or engine, or before the pointer is set. A parent whose type name
      /// matches the host (either spelling) marks the view as a hosted child: the panel is hidden
      /// and native gets coordinates within the parent.
      /// </summary>
      public unsafe void CalcSize()
      {
            if (this.DesignMode == false && this.Parent != null && m_PlanetEngine != null && m_pViewArea != (XPlanetViewArea *)0)
         {
            bool child = false;

            if (this.Parent != null)
                if (this.Parent.GetType().FullName == "Elnovex.NXPlanetViewHost" || this.Parent.GetType().FullName == "Elnovex::NXPlanetViewHost")
               child = true;

            // Relative mode sizes the panel from the parent. For example, a parent of 800x600 with
            // RelativeLeft 0.25 and RelativeWidth 0.5 gives Left 200 and Width 400. Assigning
            // these raises Move and SizeChanged, which call CalcSize again with the same values.
            if (m_LayoutMode == eLayoutMode.Relative)
            {
               this.Left = (int)(this.RelativeLeft * this.Parent.Width) + 0;
               this.Top = (int)(this.RelativeTop * this.Parent.Height) + 0;
               this.Width = (int)(this.RelativeWidth * this.Parent.Width) - 0;
               this.Height = (int)(this.RelativeHeight * this.Parent.Height) - 0;

               double left, top, width, height;

               // A standalone view fills its own window, so native gets the whole area (0, 0, 1,
               // 1); a hosted child passes its fractions of the parent instead.
               left = 0.0; top = 0.0; width = 1.0; height = 1.0;
               if (child)
               {
                  this.Visible = false;
                  left = RelativeLeft;
                  top = RelativeTop;
                  width = RelativeWidth;
                  height = RelativeHeight;
               }

               XPlanetViewArea__SetRelativeLocation((XViewArea*)m_pViewArea, (float)left, (float)top, (float)width, (float)height);
            }
            else
            {
               // Absolute case: native gets the panel's own client rectangle from the origin, or
               // its bounds within the parent when hosted.
               int rectLeft = 0, rectTop = 0, rectWidth = this.Width, rectHeight = this.Height;
               if (child)
               {
                  this.Visible = false;
                  rectLeft = this.Left;
                  rectTop = this.Top;
                  rectWidth = this.Width;
                  rectHeight = this.Height;
               }
               XPlanetViewArea__SetLocation((XViewArea*)m_pViewArea, rectLeft, rectTop, rectWidth, rectHeight);
            }
            IntPtr handle = this.Handle;
            int width2 = this.Width;
            int height2 = this.Height;
            // A hosted view renders into the parent's window, so the engine is sized with the
            // parent's handle and dimensions instead of the panel's.
            if (child)
            {
               handle = this.Parent.Handle;
               width2 = this.Parent.Width;
               height2 = this.Parent.Height;
            }

            m_PlanetEngine.OnSize(handle, width2, height2);

            XPlanetViewArea__Refresh((XViewArea*)m_pViewArea);
            System.GC.KeepAlive(this);
         }
      }

      /// <summary>
      /// Returns the window the native view renders into: the parent's handle when the parent is
      /// the host type, otherwise the panel's own handle.
      /// </summary>
      public System.IntPtr GetHandle()
      {
         if (this.Parent == null)
            return this.Handle;

         if (this.Parent.GetType().FullName == "Elnovex.NXPlanetViewHost" || this.Parent.GetType().FullName == "Elnovex::NXPlanetViewHost")
         {
            IntPtr handle = this.Parent.Handle;
            System.GC.KeepAlive(this);
            return handle;
         }

         System.GC.KeepAlive(this);
         return this.Handle;
      }

      /// <summary>
      /// Returns 1.0 when no native view is attached; otherwise the native view converts the scale
      /// to an altitude.
      /// </summary>
      public unsafe double GetMapAltitude(double scale)
      {
         XPlanetViewArea* pViewArea = m_pViewArea;
         if (pViewArea == null)
         return 1.0;

         double result;
         result = XPlanetViewArea_GetMapAltitude(pViewArea, scale);
         System.GC.KeepAlive(this);
         return result;
      }

      /// <summary>
      /// Same fallback of 1.0 with no view; the CADRG scale is passed to native unchanged.
      /// </summary>
      public unsafe double GetMapAlitutdeFromCADRGScale(double cadrgscale)
      {
         XPlanetViewArea* pViewArea = m_pViewArea;
         if (pViewArea == null)
         return 1.0;

         double result;
         result = XPlanetViewArea_GetMapAlitutdeFromCADRGScale(pViewArea, cadrgscale);
         System.GC.KeepAlive(this);
         return result;
      }

      /// <summary>
      /// Adapts an NXPlanetLayer to the NXRenderLayer overload through a local, so if the callee
      /// reassigns its ref argument the caller's variable does not change.
      /// </summary>
      public bool AddRenderLayer(ref NXPlanetLayer layer)
      {
         NXRenderLayer renderLayer = layer;
         return AddRenderLayer(ref renderLayer);
      }

      /// <summary>
      /// Same adaptation for removal; a reassignment of the ref inside the callee is not seen by
      /// the caller.
      /// </summary>
      public bool RemoveRenderLayer(ref NXPlanetLayer layer)
      {
         NXRenderLayer renderLayer = layer;
         return RemoveRenderLayer(ref renderLayer);
      }

      /// <summary>
      /// In designer mode this reports success without doing anything; with no view it reports
      /// false.
      /// </summary>
      public unsafe bool SetEarthShow(bool bShow)
      {
         if (this.DesignMode)
            return true;

         XPlanetViewArea* pViewArea = m_pViewArea;
         if (pViewArea == null)
         return false;

         bool result;
         result = XPlanetViewArea_SetEarthShow(pViewArea, bShow);
         System.GC.KeepAlive(this);
         return result;
      }

      /// <summary>
      /// Catches any exception from the native refresh, logs a line to the console and returns
      /// false. On .NET Framework the attribute lets this catch also receive corrupted-state
      /// exceptions such as access violations.
      /// </summary>
      [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
      public unsafe bool RefreshScreen()
      {
         if (this.DesignMode)
            return true;

         XPlanetViewArea* pViewArea = m_pViewArea;
         if (pViewArea == null)
         return false;

         try
         {
            XPlanetViewArea__Refresh((XViewArea*)pViewArea);
         }
         catch
         {
            System.Console.WriteLine("   [XDL exception] NXPlanetView::RefreshScreen");
            return false;
         }
         System.GC.KeepAlive(this);
         return true;



      }

      /// <summary>
      /// Asks the native view to refresh its level of detail; it is true in designer mode, false
      /// with no view.
      /// </summary>
      public unsafe bool RefreshLOD()
      {
         if (this.DesignMode)
            return true;

         XPlanetViewArea* pViewArea = m_pViewArea;
         if (pViewArea == null)
         return false;

         XPlanetViewArea__RefreshLOD((XViewArea*)pViewArea);
         System.GC.KeepAlive(this);
         return true;

      }

      /// <summary>
      /// Passes level, row and column to native unchanged. Nothing happens in designer mode or with
      /// no view, and no result is reported.
      /// </summary>
      public unsafe void RefreshBaseMap(int level, int row, int col)
      {
         if (!(DesignMode))
         {
            XPlanetViewArea* pViewArea = m_pViewArea;
            if (pViewArea != null)
            {
               XPlanetViewArea__RefreshBaseMap(pViewArea, level, row, col);
               System.GC.KeepAlive(this);
            } //if (pViewArea != (XPlanetViewArea *)0)
         } //DesignMode
      }

      /// <summary>
      /// Requests a render tagged with requestID; bWait is passed to native, and nothing happens
      /// when no view is attached.
      /// </summary>
      public unsafe void RequestRender(ulong requestID, bool bWait)
      {
         XPlanetViewArea* pViewArea = m_pViewArea;
         if (pViewArea != null)
            XPlanetViewArea__Refresh((XViewArea*)pViewArea, requestID, bWait);

         System.GC.KeepAlive(this);
      }

      /// <summary>
      /// Same request with bWait fixed to false.
      /// </summary>
      public unsafe void RequestRender(ulong requestID)
      {
         XPlanetViewArea* pViewArea = m_pViewArea;
         if (pViewArea != null)
            XPlanetViewArea__Refresh((XViewArea*)pViewArea, requestID, false);

         System.GC.KeepAlive(this);
      }

      /// <summary>
      /// Each call creates a new NXOverlayLayer for the given ID and attaches it to the current
      /// native view pointer, passed as an IntPtr.
      /// </summary>
      public unsafe NXOverlayLayer GetPTMOverlayLayer(int nLayerID)
      {
         NXOverlayLayer layer = new NXOverlayLayer(nLayerID);

         if (layer == null)
         return null;
         IntPtr hwnd = new System.IntPtr(m_pViewArea);
         layer.AttachToView(hwnd);
         System.GC.KeepAlive(this);
         return layer;
      }
      /// <summary>
      /// Linear search of the registered layers; it returns the first whose GetLayerID equals
      /// nLayerID, or null when none match.
      /// </summary>
      public Elnovex.NXDL.NGR.NXRenderLayer GetLayer(long nLayerID)
      {
         for (int i = 0; i < m_Layers.Count; ++i)
            if (((Elnovex.NXDL.NGR.NXRenderLayer)m_Layers[i]).GetLayerID() == nLayerID)
         {
            Elnovex.NXDL.NGR.NXRenderLayer layer = (Elnovex.NXDL.NGR.NXRenderLayer)m_Layers[i];
            System.GC.KeepAlive(this);
            return layer;
         }

         System.GC.KeepAlive(this);
         return null;
      }

      /// <summary>
      /// Copies the screen pixels at the panel's on-screen position, so anything visible over that
      /// area is captured too. The bitmap takes its resolution from the panel's Graphics and
      /// belongs to the caller.
      /// </summary>
      public System.Drawing.Bitmap CaptureScreen()
      {
         System.Drawing.Bitmap bmp;
         System.Drawing.Graphics gg = this.CreateGraphics();
         bmp = new Bitmap(this.Width, this.Height, gg);
         System.Drawing.Graphics memoryGraphics = System.Drawing.Graphics.FromImage(bmp);
         System.Drawing.Point p = new System.Drawing.Point(0, 0);
         System.Drawing.Point _p = this.PointToScreen(p);
         System.Drawing.Size s = this.Size;
         memoryGraphics.CopyFromScreen(_p.X, _p.Y, 0, 0, s);

         System.GC.KeepAlive(this);

         return bmp;
      }

      /// <summary>
      /// Forwards to the full overload with 300 as the final argument.
      /// </summary>
      public bool CaptureScreenByBlock(string outputPath, int nX1, int nX2, int nY1, int nY2, int nOutNX, int nOutNY, XFrameCaptureBuffer.eCaptureMode mode, NXPlanetView blockView, out string strErr, XThread thd)
      {
         return CaptureScreenByBlock(outputPath, nX1, nX2, nY1, nY2, nOutNX, nOutNY, mode, blockView, out strErr, thd, 300);
      }

      /// <summary>
      /// Returns -1 when no native view is attached.
      /// </summary>
      public unsafe int CalculateScale()
      {
         XPlanetViewArea* pViewArea = m_pViewArea;
         if (pViewArea == null)
            return -1;

         int result;
         result = XPlanetViewArea_CalculateScale(pViewArea);
         System.GC.KeepAlive(this);
         return result;
      }

      /// <summary>
      /// Returns -1.0 when no native view is attached.
      /// </summary>
      public unsafe double CalculateCADRGScale()
      {
         XPlanetViewArea* pViewArea = m_pViewArea;
         if (pViewArea == null)
            return -1.0;

         double scale;
         scale = XPlanetViewArea_CalculateCADRGScale(pViewArea);
         System.GC.KeepAlive(this);
         return scale;
      }

      /// <summary>
      /// Dispatches by earth mode: 2D uses the XEEC function and 3D the XEarth one. Any other mode
      /// value, or no view, gives false; bUse and alt are passed through unchanged.
      /// </summary>
      public unsafe bool MaxZoomIn(bool bUse, double alt)
      {
         XPlanetViewArea* pViewArea = m_pViewArea;
         if (pViewArea == null)
            return false;

         bool result;
         if (m_EarthMode == NXPlanetView.eEarthMode.Planet2D)
         {
            result = XEEC_MaxZoomIn(pViewArea, bUse, alt);
            System.GC.KeepAlive(this);
            return result;
         }
         else
         {
            if (m_EarthMode == NXPlanetView.eEarthMode.Planet3D)
            {
               result = XEarth_MaxZoomIn(pViewArea, bUse, alt);
               System.GC.KeepAlive(this);
               return result;
            }
            else
            {
               System.GC.KeepAlive(this);
               return false;
            }
         }

      }
      /// <summary>
      /// Same dispatch as MaxZoomIn, for the zoom-out limit.
      /// </summary>
      public unsafe bool MaxZoomOut(bool bUse, double alt)
      {
         XPlanetViewArea* pViewArea = m_pViewArea;
         if (pViewArea == null)
            return false;

         bool result;
         if (m_EarthMode == NXPlanetView.eEarthMode.Planet2D)
         {
            result = XEEC_MaxZoomOut(pViewArea, bUse, alt);
            System.GC.KeepAlive(this);
            return result;
         }
         else
         {
            if (m_EarthMode == NXPlanetView.eEarthMode.Planet3D)
            {
               result = XEarth_MaxZoomOut(pViewArea, bUse, alt);
               System.GC.KeepAlive(this);
               return result;
            }
            else
            {
               System.GC.KeepAlive(this);
               return false;
            }
         }
      }

      /// <summary>
      /// Passed to native only when a view is attached; the value is not cached.
      /// </summary>
      public unsafe void SetSunFollowCamera(bool follow)
      {
         XPlanetViewArea* pViewArea = m_pViewArea;
         if (pViewArea != null)
            XPlanetViewArea__SetSunFollowCamera(pViewArea, follow);

         System.GC.KeepAlive(this);
      }

      /// <summary>
      /// All three factors go to native unchanged; nothing happens with no view.
      /// </summary>
      public unsafe void SetLightingFactor(float ambient, float diffuse, float specular)

      {
         XPlanetViewArea* pViewArea = m_pViewArea;
         if (pViewArea != null)
         {
            XPlanetViewArea__SetLightingFactor(pViewArea, ambient, diffuse, specular);
            System.GC.KeepAlive(this);
         } //if (pViewArea != (XPlanetViewArea *)0)

      }




      //
      // Publics
      //

      public unsafe System.IntPtr NativePtr
      {
         // Exposes the raw native pointer. The setter replaces it without any native call or
         // check, and later calls use whatever pointer was set.
         get
         {
            IntPtr result = (System.IntPtr)(void*)m_pViewArea;
            System.GC.KeepAlive(this);
            return result;
         }
         set
         {
            this.m_pViewArea = (XPlanetViewArea*)((System.IntPtr)value).ToPointer();
            System.GC.KeepAlive(this);
         }
      }

      /// <summary>
      /// Leaving Windows mode clears Dock and Anchor so WinForms layout no longer repositions the
      /// panel. Switching back does not restore them.
      /// </summary>
      [CategoryAttribute("Design"), BrowsableAttribute(true)]
      public eLayoutMode LayoutMode
      {
         get
         {
            return m_LayoutMode;
         }

         set
         {
            m_LayoutMode = value;
            if (value != eLayoutMode.Windows)
            {
               this.Dock = System.Windows.Forms.DockStyle.None;
               this.Anchor = System.Windows.Forms.AnchorStyles.None;
            }
         }
      }

      /// <summary>
      /// Stores the mode and asks the engine to reset its supported planet mode. Then, if attached,
      /// it selects the default database coordinate system: the plain one for 2D, the geographic
      /// one otherwise. No refresh follows.
      /// </summary>
      [CategoryAttribute("Design")]
      public unsafe eEarthMode EarthMode
      {
         get
         {
            return m_EarthMode;
         }
         set
         {
            m_EarthMode = value;
            if (m_PlanetEngine != null)
            {
               m_PlanetEngine.ResetSupportPlanetMode();
            }
            XPlanetViewArea* pViewArea = m_pViewArea;
            if (pViewArea != null)
            {
               if (m_EarthMode == NXPlanetView.eEarthMode.Planet2D)
               {
                  XPlanetViewArea__SetDefaultDatabaseCoordSystem(pViewArea);
               }
               else
               {
                  XPlanetViewArea__SetDefaultDatabaseCoordSystemGeo(pViewArea);
               }
               System.GC.KeepAlive(this);
            }
         }
      }

      /// <summary>
      /// Stored as float, so a double such as 0.1 comes back as the nearest float value.
      /// </summary>
      [CategoryAttribute("Relative Layout")]
      public double RelativeLeft
      {
         get
         { double value = m_RelativeLocation.X; System.GC.KeepAlive(this); return value; }
         set { m_RelativeLocation.X = (float)value; System.GC.KeepAlive(this); }
      }
      [CategoryAttribute("Relative Layout")]
      public double RelativeTop
      {
         get
         {
            double value = m_RelativeLocation.Y; System.GC.KeepAlive(this);
            return value;
         }
         set { m_RelativeLocation.Y = (float)value; System.GC.KeepAlive(this); }
      }
      [CategoryAttribute("Relative Layout")]
      public double RelativeWidth
      {
         get { double value = m_RelativeSize.Width; System.GC.KeepAlive(this); return value; }
         set { m_RelativeSize.Width = (float)value; System.GC.KeepAlive(this); }
      }
      [CategoryAttribute("Relative Layout")]
      public double RelativeHeight
      {
         get { double value = m_RelativeSize.Height; System.GC.KeepAlive(this); return value; }
         set { m_RelativeSize.Height = (float)value; System.GC.KeepAlive(this); }
      }

      /// <summary>
      /// The flag is always cached. The native view is updated and refreshed only outside designer
      /// mode and when attached.
      /// </summary>
      [CategoryAttribute("UI")]
      public unsafe bool ShowStatusInfo
      {
         get
         {
            return m_bShowStatusInfo;
         }
         set
         {
            m_bShowStatusInfo = value;
            if (!(DesignMode))
            {
               XPlanetViewArea* pViewArea = m_pViewArea;
               if (pViewArea != null)
               {
                  XPlanetViewArea__SetShowStatus(pViewArea, value);
                  XPlanetViewArea__Refresh((XViewArea*)m_pViewArea);
                  System.GC.KeepAlive(this);
               } //if (pViewArea != (XPlanetViewArea *)0)
            } //DesignMode
         }
      }

      /// <summary>
      /// Besides the visibility flag, the cached grid type is sent again so native uses the current
      /// GridType.
      /// </summary>
      [CategoryAttribute("UI")]
      public unsafe bool ShowGrid
      {
         get
         {
            return m_bShowGrid;
         }
         set
         {
            m_bShowGrid = value;
            if (!(DesignMode))
            {
               XPlanetViewArea* pViewArea = m_pViewArea;
               if (pViewArea != null)
               {
                  XPlanetViewArea__SetShowGrid(pViewArea, value);
                  XPlanetViewArea__SetGridType(m_pViewArea, (Elnovex.XDL.PLANET._XGRIDTYPE)m_GridType);
                  XPlanetViewArea__Refresh((XViewArea*)m_pViewArea);
                  System.GC.KeepAlive(this);
               } //if (pViewArea != (XPlanetViewArea *)0)
            } //!DesignMode
         }
      }

      /// <summary>
      /// Write-only and not cached, so a value set before a view is attached is lost.
      /// </summary>
      [CategoryAttribute("UI")]
      public unsafe bool ShowStar
      {
         set
         {
            if (!(DesignMode))
            {
               XPlanetViewArea* pViewArea = m_pViewArea;
               if (pViewArea != null)
               {
                  XEarth_ShowStar(pViewArea, value);
                  System.GC.KeepAlive(this);
               }
            } //if (pViewArea != (XPlanetViewArea *)0)
         }
      }

      /// <summary>
      /// Read-only. In designer mode, or with no view, it is true; otherwise native is asked.
      /// </summary>
      [CategoryAttribute("UI")]
      public unsafe bool ShowControlPoint
      {
         get
         {
            if (this.DesignMode)
            return true;

            XPlanetViewArea* pViewArea = m_pViewArea;
            if (pViewArea == null)
            return true;

            bool result;
            result = XPlanetViewArea__ShowControlPoint(pViewArea);

            System.GC.KeepAlive(this);
            return result;
         }
      }

      /// <summary>
      /// Cached, then sent through the XEEC setter and refreshed when attached; the constructors
      /// default it to 1.0.
      /// </summary>
      [CategoryAttribute("Adjust Color")]
      public unsafe float Brightness
      {
         get
         {
            return m_Brightness;
         }
         set
         {
            m_Brightness = value;
            if (!(DesignMode))
            {
               XPlanetViewArea* pViewArea = m_pViewArea;
               if (pViewArea != null)
               {
                  XEEC_SetBrightness(pViewArea, m_Brightness);
                  XPlanetViewArea__Refresh((XViewArea*)m_pViewArea);
                  System.GC.KeepAlive(this);
               } //if (pViewArea != (XPlanetViewArea *)0)
            } //DesignMode
         }
      }

      /// <summary>
      /// Same pattern as Brightness, using the XEEC saturation setter.
      /// </summary>
      [CategoryAttribute("Adjust Color")]
      public unsafe float Saturation
      {
         get
         {
            return m_Saturation;
         }
         set
         {
            m_Saturation = value;
            if (!(DesignMode))
            {
               XPlanetViewArea* pViewArea = m_pViewArea;
               if (pViewArea != null)
               {
                  XEEC_SetSaturation(pViewArea, m_Saturation);
                  XPlanetViewArea__Refresh((XViewArea*)m_pViewArea);
                  System.GC.KeepAlive(this);
               } //if (pViewArea != (XPlanetViewArea *)0)
            } //DesignMode
         }
      }

      /// <summary>
      /// Same pattern as Brightness, using the XEEC contrast setter.
      /// </summary>
      [CategoryAttribute("Adjust Color")]
      public unsafe float Contrast
      {
         get
         {
            return m_Contrast;
         }
         set
         {
            m_Contrast = value;
            if (!(DesignMode))
            {
               XPlanetViewArea* pViewArea = m_pViewArea;
               if (pViewArea != null)
               {
                  XEEC_SetContrast(pViewArea, m_Contrast);
                  XPlanetViewArea__Refresh((XViewArea*)m_pViewArea);
                  System.GC.KeepAlive(this);
               } //if (pViewArea != (XPlanetViewArea *)0)
            } //DesignMode
         }
      }

      /// <summary>
      /// Read-only; returns m_bRotatable, which the constructors set to true.
      /// </summary>
      [CategoryAttribute("Camera")]
      public bool Rotatable
      {
         get
         {
            return m_bRotatable;
         }
      }

      /// <summary>
      /// Write-only, not cached, and ignored with no view.
      /// </summary>
      public unsafe bool EnableGroundEffect
      {
         set
         {
            XPlanetViewArea* pViewArea = m_pViewArea;
            if (pViewArea != null)
               XPlanetViewArea__EnableGroundEffect(pViewArea, value);
            System.GC.KeepAlive(this);
         }
      }

      /// <summary>
      /// Write-only, not cached, and ignored with no view.
      /// </summary>
      public unsafe bool EnableSkyEffect
      {
         set
         {
            XPlanetViewArea* pViewArea = m_pViewArea;
            if (pViewArea != null)
               XPlanetViewArea__EnableSkyEffect(pViewArea, value);
            System.GC.KeepAlive(this);
         }
      }

      /// <summary>
      /// Write-only, not cached, and ignored with no view.
      /// </summary>
      public unsafe bool EnableLightingEffect
      {
         set
         {
            XPlanetViewArea* pViewArea = m_pViewArea;
            if (pViewArea != null)
               XPlanetViewArea__EnableLightingEffect(pViewArea, value);
            System.GC.KeepAlive(this);
         }
      }

      /// <summary>
      /// The getter returns 1.0 with no view; the setter is ignored in that case and nothing is
      /// cached.
      /// </summary>
      public unsafe float HeightFactor
      {
         get
         {
            XPlanetViewArea* pViewArea = m_pViewArea;
            if (pViewArea == null)
               return 1.0f;

            float result;
            result = XPlanetViewArea__HeightFactor(pViewArea);
            System.GC.KeepAlive(this);
            return result;
         }
         set
         {
            XPlanetViewArea* pViewArea = m_pViewArea;
            if (pViewArea != null)
            {
               XPlanetViewArea__SetHeightFactor(pViewArea, value);
               System.GC.KeepAlive(this);
            }
         }
      }

      //
      // toolbox control
      //
      [ BrowsableAttribute(false)]
      public unsafe eToolboxMode ToolboxMode
      {
         // Reads the mode from the view's toolbox and casts the raw value to eToolboxMode; it is
         // None in designer mode or with no view.
         get
         {
            if (this.DesignMode)
            return eToolboxMode.None;

            XPlanetViewArea* pViewArea = m_pViewArea;
            if (pViewArea == null)
            return eToolboxMode.None;

            eToolboxMode result;
            result = (eToolboxMode)XPlanetToolbox_GetMode(XPlanetViewArea__GetToolbox(pViewArea));
            System.GC.KeepAlive(this);
            return result;
         }
         set
         {
            if (!(DesignMode))
            {
               XPlanetViewArea* pViewArea = m_pViewArea;
               if (pViewArea != null)
               {
                  // The enum value is cast straight to the native toolbox mode.
                  XPlanetToolbox_SetMode(XPlanetViewArea__GetToolbox(pViewArea), (Elnovex.XDL.PLANET.XPlanetToolbox.eMode)value);
                  System.GC.KeepAlive(this);
               } //if (pViewArea != (XPlanetViewArea *)0)
            } //DesignMode
         }
      }

      /// <summary>
      /// Meter is the fallback in designer mode or with no view; otherwise the native unit is cast
      /// back to eToolboxDistUnit.
      /// </summary>
      public unsafe eToolboxDistUnit ToolboxDistUnit
      {
         get
         {
            if (this.DesignMode)
            return eToolboxDistUnit.Meter;

            XPlanetViewArea* pViewArea = m_pViewArea;
            if (pViewArea == null)
            return eToolboxDistUnit.Meter;

            Elnovex.XDL.PLANET.XPlanetToolbox.eDistUnit eDistUnit;
            eDistUnit = XPlanetToolbox_GetDistUnit(XPlanetViewArea__GetToolbox(pViewArea));
            System.GC.KeepAlive(this);
            return (eToolboxDistUnit)eDistUnit;
         }
         set
         {
            if (!(DesignMode))
            {
               XPlanetViewArea* pViewArea = m_pViewArea;
               if (pViewArea != null)
               {
                  XPlanetToolbox_SetDistUnit(XPlanetViewArea__GetToolbox(pViewArea), (Elnovex.XDL.PLANET.XPlanetToolbox.eDistUnit)value);
                  System.GC.KeepAlive(this);
               } //if (pViewArea != (XPlanetViewArea *)0)
            } //!DesignMode
         }
      }

      /// <summary>
      /// SquareMeter is the fallback in designer mode or with no view; otherwise the native unit is
      /// cast back.
      /// </summary>
      public unsafe eToolboxAreaUnit ToolboxAreaUnit
      {
         get
         {
            if (this.DesignMode)
            return eToolboxAreaUnit.SquareMeter;

            XPlanetViewArea* pViewArea = m_pViewArea;
            if (pViewArea == null)
            return eToolboxAreaUnit.SquareMeter;

            Elnovex.XDL.PLANET.XPlanetToolbox.eAreaUnit eAreaUnit;
            eAreaUnit = XPlanetToolbox_GetAreaUnit(XPlanetViewArea__GetToolbox(pViewArea));
            System.GC.KeepAlive(this);
            return (eToolboxAreaUnit)eAreaUnit;
         }
         set
         {
            if (!(DesignMode))
            {
               XPlanetViewArea* pViewArea = m_pViewArea;
               if (pViewArea != null)
               {
                  XPlanetToolbox_SetAreaUnit(XPlanetViewArea__GetToolbox(pViewArea), (Elnovex.XDL.PLANET.XPlanetToolbox.eAreaUnit)value);
                  System.GC.KeepAlive(this);
               } //if (pViewArea != (XPlanetViewArea *)0)
            } //!DesignMode
         }
      }

      /// <summary>
      /// Each read wraps the toolbox's native viewshed layer in a new NXViewshed bound to this
      /// view. It is null in designer mode, with no view, or when the toolbox has no viewshed
      /// layer.
      /// </summary>
      public unsafe NXViewshed ViewshedTool
      {
         get
         {
            if (this.DesignMode)
            return null;
            XViewshedLayer* pViewshed;
            XPlanetViewArea* pViewArea = m_pViewArea;
            if (pViewArea == null)
            return null;

            pViewshed = XPlanetToolbox_GetViewshedLayer(XPlanetViewArea__GetToolbox(pViewArea));
            if (pViewshed == (XViewshedLayer *)0)
            {
               System.GC.KeepAlive(this);
               return null;
            }
            IntPtr _Elnovex_NXDL_NXPlanet_NXViewshed_NativePtr = new System.IntPtr(pViewshed);
            NXViewshed viewshed = new NXViewshed(this, _Elnovex_NXDL_NXPlanet_NXViewshed_NativePtr);
            System.GC.KeepAlive(this);
            return viewshed;
         } //viewsh
      }

      /// <summary>
      /// Each read returns a new NXToolBox for this view, or null in designer mode, with no view,
      /// or when the view has no toolbox.
      /// </summary>
      public unsafe NXToolBox ToolboxSet
      {
         get
         {
            if (this.DesignMode)
            return null;

            XPlanetViewArea* pViewArea = m_pViewArea;
            if (pViewArea == null)
            return null;

            if (XPlanetViewArea__GetToolbox(pViewArea) == null)
            {
               System.GC.KeepAlive(this);
               return null;
            }

            return new NXToolBox(this);
         }
      }

      /// <summary>
      /// Reports 0 in designer mode or with no native view, even if m_Layers still holds entries.
      /// </summary>
      public unsafe int LayerCount
      {
         get
         {
            if (this.DesignMode)
            return 0;

            if (m_pViewArea == null)
            return 0;

            int value = m_Layers.Count;
            System.GC.KeepAlive(this);
            return value;
         }
      }

      /// <summary>
      /// Assignments are accepted and ignored.
      /// </summary>
      public int ViewAreaID
      {
         set { }
      }

      /// <summary>
      /// Always cached; sent to native and refreshed only when attached outside designer mode.
      /// </summary>
      public unsafe eGridType GridType
      {
         get { return m_GridType; }
         set
         {
            m_GridType = value;
            if (!(DesignMode))
            {
               XPlanetViewArea* pViewArea = m_pViewArea;
               if (pViewArea != null)
               {
                  XPlanetViewArea__SetGridType(pViewArea, (Elnovex.XDL.PLANET._XGRIDTYPE)m_GridType);
                  XPlanetViewArea__Refresh((XViewArea*)m_pViewArea);
                  System.GC.KeepAlive(this);
               } //if (pViewArea != (XPlanetViewArea *)0)
            } //DesignMode
         }
      }

      /// <summary>
      /// Cached, then cast to the native display mode and refreshed when attached.
      /// </summary>
      public unsafe eDisplayMode DisplayMode
      {
         get
         {
            return m_DisplayMode;
         }
         set
         {
            m_DisplayMode = value;
            if (!(DesignMode))
            {
               XPlanetViewArea* pViewArea = m_pViewArea;
               if (pViewArea != null)
               {
                  XPlanetViewArea__SetDisplayMode(pViewArea, (Elnovex.XDL.GR._MAPDISPLAY_MODE)m_DisplayMode);
                  XPlanetViewArea__Refresh((XViewArea*)m_pViewArea);
                  System.GC.KeepAlive(this);
               } //if (pViewArea != (XPlanetViewArea *)0)
            } //DesignMode
         }
      }

      /// <summary>
      /// Uses the XEarth functions whatever the earth mode. It reads false and ignores writes when
      /// no view is attached.
      /// </summary>
      public unsafe bool InverseMouseWheel
      {
         get
         {
            XPlanetViewArea* pViewArea = m_pViewArea;
            if (pViewArea == null)
            return false;

            bool result;
            result = XEarth_GetInverseMouseWheel(pViewArea);
            System.GC.KeepAlive(this);
            return result;
         }
         set
         {
            XPlanetViewArea* pViewArea = m_pViewArea;
            if (pViewArea != null)
            {
               XEarth_SetInverseMouseWheel(pViewArea, value);
               System.GC.KeepAlive(this);
            }
         }
      }

      /// <summary>
      /// Same pattern as InverseMouseWheel, for the mouse buttons.
      /// </summary>
      public unsafe bool InverseMouseButton
      {
         get
         {
            XPlanetViewArea* pViewArea = m_pViewArea;
            if (pViewArea == null)
            return false;

            bool result;
            result = XEarth_GetInverseMouseButton(pViewArea);
            System.GC.KeepAlive(this);
            return result;
         }
         set
         {
            XPlanetViewArea* pViewArea = m_pViewArea;
            if (pViewArea != null)
            {
               XEarth_SetInverseMouseButton(pViewArea, value);
               System.GC.KeepAlive(this);
            }
         }
      }

      /// <summary>
      /// Not cached: it reads false and ignores writes in designer mode or with no view.
      /// </summary>
      public unsafe bool AutoFocus
      {
         get
         {
            if (this.DesignMode)
            return false;

            XPlanetViewArea* pViewArea = m_pViewArea;
            if (pViewArea == null)
            return false;

            bool result;
            result = XPlanetViewArea_GetAutoFocus(pViewArea);
            System.GC.KeepAlive(this);
            return result;
         }
         set
         {
            if (!(DesignMode))
            {
               XPlanetViewArea* pViewArea = m_pViewArea;
               if (pViewArea != null)
               {
                  XPlanetViewArea_SetAutoFocus(pViewArea, value);
                  System.GC.KeepAlive(this);
               } //if (pViewArea != (XPlanetViewArea *)0)
            } //DesignMode
         }
      }

      /// <summary>
      /// Not cached: it reads false and ignores writes in designer mode or with no view.
      /// </summary>
      public unsafe bool ForceDraw
      {
         get
         {
            if (this.DesignMode)
            return false;

            XPlanetViewArea* pViewArea = m_pViewArea;
            if (pViewArea == null)
            return false;

            bool result;
            result = XPlanetViewArea_GetForceDraw((XPlanetViewArea *)(this.m_pViewArea));
            System.GC.KeepAlive(this);
            return result;
         }
         set
         {
            if (!(DesignMode))
            {
               XPlanetViewArea* pViewArea = m_pViewArea;
               if (pViewArea != null)
               {
                  XPlanetViewArea_SetForceDraw(pViewArea, value);
                  System.GC.KeepAlive(this);
               } //if (pViewArea != (XPlanetViewArea *)0)
            } //DesignMode
         }
      }

      /// <summary>
      /// Not cached, and not gated on designer mode: it reads false and ignores writes with no
      /// view.
      /// </summary>
      public unsafe bool SingleBaseMap
      {
         get
         {
            XPlanetViewArea* pViewArea = m_pViewArea;
            if (pViewArea == null)
            return false;

            bool result;
            result = XPlanetViewArea_GetSingleBaseMap(pViewArea);
            System.GC.KeepAlive(this);
            return result;
         }
         set
         {
            XPlanetViewArea* pViewArea = m_pViewArea;
            if (pViewArea != null)
            {
               XPlanetViewArea_SetSingleBaseMap(pViewArea, value);
            }
         }
      }

      /// <summary>
      /// Lets outside code override the hover flag that the MouseEnter and MouseLeave handlers
      /// maintain.
      /// </summary>
      public void SetUnderMouse(bool bUnderMouse)
      {
         m_bUnderMouse = bUnderMouse;
      }

      public bool IsUnderMouse()
      {
         return m_bUnderMouse;
      }

      /// <summary>
      /// The cache is updated only when a view is attached, so a call made earlier leaves the flag
      /// unchanged.
      /// </summary>
      public unsafe void SetIndexMapMode(bool bIndexMap)
      {
         if (!(DesignMode))
         {
            XPlanetViewArea* pViewArea = m_pViewArea;
            if (pViewArea != null)
            {
               m_bIndexmapMode = bIndexMap;
               IndexMapMode(pViewArea, bIndexMap);
               System.GC.KeepAlive(this);
            } //if (pViewArea != (XPlanetViewArea *)0)
         } //DesignMode
      }

      /// <summary>
      /// With a view attached, the cache is overwritten with native's answer; otherwise the cached
      /// value is returned.
      /// </summary>
      public unsafe bool GetIndexMapMode()
      {
         if (this.DesignMode)
            return m_bIndexmapMode;

         XPlanetViewArea* pViewArea = m_pViewArea;
         if (pViewArea == null)
            return m_bIndexmapMode;

         m_bIndexmapMode = XPlanetViewArea_IsIndexMapMode(pViewArea);
         System.GC.KeepAlive(this);
         return m_bIndexmapMode;
      }

      /// <summary>
      /// Same rule as SetIndexMapMode: the cache changes only when the native view receives the
      /// value.
      /// </summary>
      public unsafe void SetFreezeViewArea(bool bFreeze)
      {
         if (!(DesignMode))
         {
            XPlanetViewArea* pViewArea = m_pViewArea;
            if (pViewArea != null)
            {
               m_bFreezViewArea = bFreeze;
               ViewAreaFreezMode(pViewArea, bFreeze);
               System.GC.KeepAlive(this);
            } //if (pViewArea != (XPlanetViewArea *)0)
         } //DesignMode
      }

      /// <summary>
      /// Refreshes the cached freeze flag from native when attached; otherwise it returns the
      /// cache.
      /// </summary>
      public unsafe bool GetFreezeViewArea()
      {
         if (this.DesignMode)
            return m_bFreezViewArea;

         XPlanetViewArea* pViewArea = m_pViewArea;
         if (pViewArea == null)
            return m_bFreezViewArea;

         m_bFreezViewArea = XPlanetViewArea_IsFreezMode(pViewArea);
         System.GC.KeepAlive(this);
         return m_bFreezViewArea;
      }

      public unsafe XFrameCaptureBuffer FrameCapture
      {
         get
         {
            return m_FrameCaptureBuffer;
         }
         set
         {
            // Assigning the same reference does nothing. When attached, native gets the new
            // buffer's FBO pointer, or null when the value is null. Without a view the value is
            // only stored.
            if (m_FrameCaptureBuffer != value)
            {
               if (m_pViewArea != null)
               {
                  Elnovex.XDL.GR.XFrameCaptureBuffer* FBO = (Elnovex.XDL.GR.XFrameCaptureBuffer*)0;
                  if (value != null)
                  {
                     System.IntPtr capt = value.GetNativeFBO();
                     FBO = (Elnovex.XDL.GR.XFrameCaptureBuffer*)capt.ToPointer();
                  }
                  XPlanetViewArea__SetFrameCaptureBuffer((XViewBase*)m_pViewArea, FBO);
               }
               m_FrameCaptureBuffer = value;
            }
         }
      }
      public unsafe bool CallbackMode
      {
         get
         {
            return m_bCallbackMode;
         }
         // Native is called only when attached and the value changes; the cache is always updated,
         // so a value set while detached is only stored.
         set
         {
            XPlanetViewArea* pViewArea = m_pViewArea;
            if (pViewArea != null && m_bCallbackMode != value)
            {
               XPlanetViewArea_SetCallbackMode(pViewArea, value);
            }
            m_bCallbackMode = value;
         }
      }

      /// <summary>
      /// Write-only, not cached, and ignored with no view.
      /// </summary>
      public unsafe bool UsePrivateEffects
      {
         set
         {
            XPlanetViewArea* pViewArea = m_pViewArea;
            if (pViewArea != null)
            {
               XPlanetViewArea__UsePrivateEffects(pViewArea, value);
            }

            System.GC.KeepAlive(this);
         }
      }

      public unsafe int AutoRefreshRate
      {
         get { return m_nRefreshRate; }
         // The rate goes to native only when attached, but it is always kept for the getter.
         set {
            XPlanetViewArea * v = m_pViewArea;
            if( v != null )
            {
               XPlanetViewArea__SetAutoRefreshRate((XViewArea*)v, value);
            } //if( v != null )
            m_nRefreshRate = value;
         }
      }
   }

}
