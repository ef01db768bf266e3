/*
 * A WinForms control that wraps a native video view pointer and forwards zoom, blanking, crop,
 * fusion, capture-buffer and overlay settings to it. All instances register with one shared static
 * engine, first in the constructor and again from the parent's HandleCreated whenever a
 * registration is missing. On that handle creation the control reattaches capture buffers,
 * overlays and crop, and registers its child layer controls with the native view once. The
 * parent's HandleDestroyed drops the native view and resets the flags so the next parent handle
 * starts over. Every native call first checks m_pVideoView for null, and most end with
 * GC.KeepAlive so the control stays reachable while the raw pointer is in use.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

using Elnovex.XDL;
using Elnovex.XDL.GR;
using Elnovex.NXDL.NGR;
using Elnovex.XDL.VD;
using Elnovex.NXDL;

namespace Elnovex.NXDL.NXVideo
{
	public partial class NXVideoView :  UserControl
	{
		/// <summary>
		/// CoordSystem casts these to and from the native coordinate system by integer value:
		/// ORIGIN_AT_CENTER is 0, IMAGE is 1 and IMAGE_FROM_BOTTOM is 2. The order must therefore
		/// match the native enum.
		/// </summary>
		public enum eCoordSystem
		{
			ORIGIN_AT_CENTER = 0,
			IMAGE,
			IMAGE_FROM_BOTTOM,
		};

		/// <summary>
		/// Counts successful engine registrations, from both the constructor and
		/// ParentForm_HandleCreated; nothing in this class decrements it.
		/// </summary>
		static int						m_nInstanceCount = 0;
		/// <summary>
		/// One engine shared by every instance. It is created on demand by the first non-design
		/// constructor or the first handle creation that finds it null.
		/// </summary>
		public static NXVideoEngine		m_VidEngine		= null;

		/// <summary>
		/// True once the engine has accepted this view through AddView. ParentForm_HandleDestroyed
		/// clears it so the next parent handle registers the view again.
		/// </summary>
		private bool					m_bLoaded;
		/// <summary>
		/// Whether the child layer controls have been handed to the native view. While it is false,
		/// AddRenderLayer treats an existing child control as already added.
		/// </summary>
		private bool					m_bLayerAdded;
		/// <summary>
		/// Unmanaged info overlay created on the first ShowInfo = true. It is then only toggled
		/// with SetDisplay and re-added to the native view on re-registration.
		/// </summary>
		unsafe protected XVideoLayerOverlay * m_pInfoLayer;
		protected bool					m_bShowInfo;

        /// <summary>
        /// Same pattern as the info overlay. m_metadLayer is the managed wrapper that
        /// DefaultMetadataOverlay builds around this pointer on first request.
        /// </summary>
        unsafe protected XVideoLayerMetadataOverlay * m_pMetadLayer;
        protected bool					m_bShowMetadOverlay;
        protected NXVideoLayerMetadataOverlay m_metadLayer;
 

		/// <summary>
		/// Created once so that the same delegate objects are attached in OnControlAdded and
		/// SortControl and detached in SortControl, OnLayerMove and OnLayerResize.
		/// </summary>
		protected EventHandler			OnLayerResizeEvent;
		protected EventHandler			OnLayerMoveEvent;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Set by the mouse enter/leave handlers, which are wired only outside design mode, and by
		/// SetUnderMouse.
		/// </summary>
		private bool					m_bUnderMouse;
		private NXVideoDrawArgs			m_DrawArgs;
		/// <summary>
		/// Ensures the parent's handle events are subscribed only on the first ParentChanged.
		/// </summary>
		private bool					m_bParentHandleEventAdded;
		/// <summary>
		/// Layers the native view has accepted through AddRenderLayer; used to reject duplicates.
		/// Cleared on parent handle destruction and in CleanupResources.
		/// </summary>
		private System.Collections.ArrayList	m_Layers;

        /// <summary>
        /// Native view pointer; every member that calls through it checks it for null first and
        /// otherwise does nothing or returns a default.
        /// </summary>
        unsafe public XVideoView        *m_pVideoView;

        /// <summary>
        /// Managed capture buffers are kept even while there is no native view, so that
        /// ParentForm_HandleCreated can attach their native FBOs later.
        /// </summary>
        protected Elnovex.NXDL.NGR.XFrameCaptureBuffer	m_FrameCaptureBuffer;
        protected Elnovex.NXDL.NGR.XFrameCaptureBuffer   m_PostFrameBuffer;

		/// <summary>
		/// Crop margins held on the managed side so ParentForm_HandleCreated can reapply them to a
		/// newly registered native view; setters accept only values of zero or more.
		/// </summary>
		private	int						m_nFrameCropLeft;
		private	int						m_nFrameCropRight;
		private	int						m_nFrameCropTop;
		private	int						m_nFrameCropBottom;

		/// <summary>
		/// Initialises every field to its empty state, registers with the engine outside design
		/// mode, then creates the layer list and wires events.
		/// </summary>
		unsafe public NXVideoView()
		{
			bool b_did_initialise = false;
			try
			{
				m_pVideoView					= null;
				m_bLoaded						= false;
				m_bLayerAdded					= false;
				m_DrawArgs						= null;
				m_bUnderMouse					= false;

				m_pInfoLayer					= null;
				m_bShowInfo						= false;

                m_pMetadLayer					= null;
                m_bShowMetadOverlay				= false;
                m_metadLayer                    = null;
				
				m_FrameCaptureBuffer			= null;
                m_PostFrameBuffer               = null;

                // initial frame cropping 
                m_nFrameCropLeft                = 0;
				m_nFrameCropRight               = 0;
				m_nFrameCropTop                 = 0;
				m_nFrameCropBottom              = 0;

                // If AddView returns false, m_bLoaded stays false and ParentForm_HandleCreated
                // tries the registration again later.
                if ( DesignHelper.DesignMode == false) {
					if (NXVideoView.m_VidEngine == null) {
						NXVideoView.m_VidEngine = new NXVideoEngine();
					}

					// AddView takes its argument by ref, and this cannot be passed by ref, so a
					// local copy is passed instead.
					NXVideoView v = this;
					if (NXVideoView.m_VidEngine.AddView(ref v) == true) {
						NXVideoView.m_nInstanceCount++;
						m_bLoaded = true;
					};
				}

				
				m_bParentHandleEventAdded		= false;

				OnLayerResizeEvent =new EventHandler(this.OnLayerResize);
				OnLayerMoveEvent =new EventHandler(this.OnLayerMove);

				m_Layers = new ArrayList();
				// InitializeComponent subscribes OnControlAdded, OnDestory and OnParentChanged,
				// plus OnPaint in design mode or the mouse handlers otherwise.
				InitializeComponent();
                b_did_initialise = true;
            }
			finally
			{
				// Reached with false only when a step above threw; the base control is released
				// and the exception then propagates.
				if (!b_did_initialise)
                {
					// Since we are in the constructor, we need to dispose of all composite
					// objects
					base.Dispose(true);
				}
			}
		}

        /// <summary>
        /// On .NET Framework this attribute lets corrupted-state exceptions from native code reach
        /// this method's handlers. Both paths run CleanupResources and then base.Dispose, with true
        /// when disposing and false otherwise.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        unsafe protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    CleanupGraphicObjects();
                    // The return skips the finaliser-path block below, but the finally still runs
                    // base.Dispose(true).
                    return;
                }
                finally
                {
                    base.Dispose(true);
                }
            }

            try
            {
                CleanupResources();
            }
            finally
            {
                base.Dispose(false);
            }
        }

        private void CleanupGraphicObjects()
        {
            CleanupResources();
        }

        /// <summary>
        /// Drops the references to the capture buffers without disposing them, empties the layer
        /// list and disposes the designer container. In design mode it does nothing.
        /// </summary>
        unsafe private void CleanupResources()
		{
			if ( DesignMode == false) {

                if (m_FrameCaptureBuffer != null)
                {
                    m_FrameCaptureBuffer = null;
                }

                if (m_PostFrameBuffer != null)
                {
                    m_PostFrameBuffer = null;
                }

                m_Layers.Clear();

                if (components != null)
					components.Dispose();

				GC.KeepAlive(this);
			}
		}

        /// <summary>
        /// Reading Handle creates the window handle if the control does not have one yet.
        /// </summary>
        unsafe public IntPtr GetHandle()
		{
			return Handle;
		}

        /// <summary>
        /// Returns true only when the engine exists, reports Valid, and a native view is set;
        /// otherwise it returns false and draws nothing. WndProc calls it for background erase
        /// messages.
        /// </summary>
        unsafe public bool RefreshScreen()
		{
			if (NXVideoView.m_VidEngine != null && NXVideoView.m_VidEngine.Valid == true && m_pVideoView != null)
			{
				m_pVideoView->RefreshScreen();
				GC.KeepAlive(this);
				return true;
			}

			return false;
		}

        /// <summary>
        /// Forwards the request id under the same three conditions as RefreshScreen; it is silently
        /// ignored otherwise.
        /// </summary>
        unsafe public void RequestRender(ulong requestID)
		{
            if (NXVideoView.m_VidEngine != null && NXVideoView.m_VidEngine.Valid == true && m_pVideoView != null) {
                m_pVideoView->RequestRender(requestID);
                GC.KeepAlive(this);
            }
		}

        public void SetUnderMouse(bool bUnderMouse)
		{
			m_bUnderMouse = bUnderMouse;
		}

        public bool IsUnderMouse()
		{
			return m_bUnderMouse;
		}

        /// <summary>
        /// Returns false in design mode, without a native view, or for null; returns true when the
        /// layer is already known. Only a new layer accepted by the native view is linked back,
        /// recorded and added as a child control.
        /// </summary>
        unsafe protected bool AddRenderLayer(NXVideoLayer layer, bool initializing)
		{
            if (DesignMode)
                return false;

            if (m_pVideoView == null)
                return false;

			if (layer == null)
				return false;

			// Outside initialisation, a layer that is already a child control before the child
			// layers are registered counts as added; that registration takes it.
			if (!initializing)
			{
				// For example, a layer placed as a child in the designer, added before the parent
				// handle exists, returns true here with no native call, because
				// ParentForm_HandleCreated will register it.
				if (Contains(layer) && m_bLayerAdded == false)
					return true;
			}

			// A layer that is already registered returns true without a second native
			// registration.
			if (m_Layers.Contains(layer))
			{
				GC.KeepAlive(this);
				return true;
			}

			// If the native view refuses the layer, the managed state is left untouched.
			if (m_pVideoView->AddRenderLayer(layer.m_pLayerBase) == false)
			{
				GC.KeepAlive(this);
				return false;
			}

			layer.SetVideoView(this);
            m_Layers.Add( layer);
			// Controls.Add raises ControlAdded, so OnControlAdded attaches the move and resize
			// handlers to the layer.
			Controls.Add(layer);

            GC.KeepAlive(this);
			return true;
		}

        public bool AddRenderLayer(NXVideoLayer layer)
		{
            return AddRenderLayer(layer, false);
		}

        /// <summary>
        /// Removes a layer only if it reports this view as its owner and the native view accepts
        /// the removal. The layer stays in Controls as a child control.
        /// </summary>
        unsafe public bool RemoveRenderLayer(NXVideoLayer layer)
		{
            if (DesignMode)
                return false;

            if (m_pVideoView == null)
                return false;

			if (layer == null)
				return false;

			if (this != layer.GetVidView())
			{
				GC.KeepAlive(this);
				return false;
			}

			if (m_pVideoView->RemoveRenderLayer(layer.m_pLayerBase) == false)
			{
				GC.KeepAlive(this);
				return false;
			}


			m_Layers.Remove(layer);

            GC.KeepAlive(this);
			return true;
		}


        /// <summary>
        /// These four overloads forward to overloads that take one more argument, passing 0 for it;
        /// the out point comes from those overloads.
        /// </summary>
        unsafe public bool WorldToSpace(XVertex2d ptWorld, out XGeoPoint ptSpace)
		{
			return WorldToSpace(ptWorld, 0, out ptSpace );
		}

        unsafe public bool WorldToSpace(XVertex2d ptWorld, out XVertex3d ptSpace)
		{
			return WorldToSpace(ptWorld, 0, out ptSpace );
		}

        unsafe public bool WorldToSpace(Int64 nPts, XVertex2d ptWorld, out XGeoPoint ptSpace)
		{
			return WorldToSpace(nPts, ptWorld, 0, out ptSpace );
		}

        unsafe public bool WorldToSpace(Int64 nPts, XVertex2d ptWorld, out XVertex3d ptSpace)
		{
			return WorldToSpace(nPts, ptWorld, 0, out ptSpace );
		}

		// set/get zoom
        unsafe public bool AutoZoomFit
        {
            get
            {
                if (NXVideoView.m_VidEngine != null && NXVideoView.m_VidEngine.Valid == true && m_pVideoView != null)
                {
                    bool b_auto = m_pVideoView->AutoZoomFit();
                    GC.KeepAlive(this);
                    return b_auto;
                }
                return false;
            }

            set
            {
                if (NXVideoView.m_VidEngine != null &&
                    NXVideoView.m_VidEngine.Valid == true && m_pVideoView != null)
                {
                    m_pVideoView->AutoZoomFit(value);
                }
                GC.KeepAlive(this);
            }
        }

		// set/get blank mode
        unsafe public bool BlankMode
        {
            // Unlike AutoZoomFit, this checks only the native pointer, not engine validity.
            get
            {
                bool b_value;
                if (m_pVideoView != null)
                    b_value = m_pVideoView->IsBlanking();
                else
                    b_value = false;

                GC.KeepAlive(this);

                return b_value;

            }
            set
            {
                if (m_pVideoView != null)
                    m_pVideoView->Blanking(value);

                GC.KeepAlive(this);
            }
        }

		// set refresh interval
        unsafe public UInt32 RefreshInterval
        {
            // Write-only. The uint is cast to int unchecked, so 4294967295 reaches the native view
            // as -1.
            set
            {
                if (m_pVideoView != null)
                    m_pVideoView->SetRefreshInterval((int)value);

                GC.KeepAlive(this);
            }
        }

        unsafe public bool ShowInfo
        {
            get { return m_bShowInfo; }
            // Acts only when the engine is valid, the native view exists and the value changes.
            // Otherwise m_bShowInfo keeps its old value, so a set made before the view exists is
            // not remembered.
            set
            {
                if (NXVideoView.m_VidEngine != null && NXVideoView.m_VidEngine.Valid == true && m_pVideoView != null && m_bShowInfo != value)
                {
                    if (value)
                    {
                        if (m_pInfoLayer == null)
                        {
                            // The overlay struct is constructed into unmanaged memory. The block
                            // is kept in m_pInfoLayer and reused by later toggles and
                            // re-registration rather than allocated again.
                            XVideoLayerOverlay* p_info_layer = (XVideoLayerOverlay*)Marshal.AllocHGlobal(sizeof(XVideoLayerOverlay)).ToPointer();
                            if (p_info_layer != null)
                                *p_info_layer = new XVideoLayerOverlay(true);
                            if (p_info_layer != null)
                                m_pInfoLayer = p_info_layer;
                            else
                                m_pInfoLayer = null;
                            m_pVideoView->AddRenderLayer((XVideoLayer*)m_pInfoLayer);
                        }
                        else
                        {
                            ((XVideoLayer*)m_pInfoLayer)->SetDisplay(value);
                        }
                    }
                    else
                    {
                        // Hiding keeps the layer attached and only turns its display off.
                        if (m_pInfoLayer != null)
                        {
                            ((XVideoLayer*)m_pInfoLayer)->SetDisplay(value);
                        }
                    }

                    m_bShowInfo = value;
                }
            }
        }

        unsafe public bool ShowMetadataOverlay
        {
            get { return m_bShowMetadOverlay; }
            set
            {
                // Same rules as ShowInfo: without a valid engine and native view, or when the
                // value is unchanged, nothing changes, not even the stored flag.
                if (NXVideoView.m_VidEngine != null && NXVideoView.m_VidEngine.Valid == true && m_pVideoView != null && m_bShowMetadOverlay != value)
                {
                    if (value)
                    {
                        if (m_pMetadLayer == null)
                        {
                            XVideoLayerMetadataOverlay* p_layer = (XVideoLayerMetadataOverlay*)Marshal.AllocHGlobal(sizeof(XVideoLayerMetadataOverlay)).ToPointer();
                            if (p_layer != null)
                                *p_layer = new XVideoLayerMetadataOverlay();
                            if (p_layer != null)
                                m_pMetadLayer = p_layer;
                            else
                                m_pMetadLayer = null;
                            m_pVideoView->AddRenderLayer((XVideoLayer*)m_pMetadLayer);
                        }
                        else
                        {
                            ((XVideoLayer*)m_pMetadLayer)->SetDisplay(value);
                        }
                    }
                    else
                    {
                        if (m_pMetadLayer != null)
                        {
                            ((XVideoLayer*)m_pMetadLayer)->SetDisplay(value);
                        }
                    }

                    m_bShowMetadOverlay = value;
                }
            }
        }

        /// <summary>
        /// Returns null until the metadata overlay has been shown once. After that it wraps the
        /// native pointer and caches the wrapper for later calls.
        /// </summary>
        unsafe public NXVideoLayerMetadataOverlay DefaultMetadataOverlay
        {
            get
            {
                if(m_metadLayer == null)
                {
                    if(m_pMetadLayer != null)
                        m_metadLayer = new NXVideoLayerMetadataOverlay(m_pMetadLayer);
                }
                return m_metadLayer;
            }
        }

        /// <summary>
        /// In design mode every message goes straight to the base. Background erase messages are
        /// answered by redrawing the native view and are not passed on, so WinForms does not paint
        /// over the video. Other messages go to the engine's PreTranslateMessage first.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        protected override void WndProc(ref Message m)
        {
            if (DesignMode == true)
            {
                base.WndProc(ref m);
                return;
            }

            if (m.Msg == XWndMsg.XWM_ERASEBKGND)
            {
                RefreshScreen();
                return;
            }

            if (NXVideoView.m_VidEngine != null)
			{
                NXVideoView.m_VidEngine.PreTranslateMessage(ref m);
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// A direct cast is used: a non-layer object throws InvalidCastException and yields false,
        /// while null casts successfully but then yields false as well.
        /// </summary>
        protected bool IsVideoLayer(object obj)
        {
            bool b_result = true;
            try
            {
                NXVideoLayer layer = (NXVideoLayer)obj;
                if (layer == null) b_result = false;
            }
            catch (Exception)
            {
                return false;
            }

            return b_result;
        }

        /// <summary>
        /// Runs when this control's own handle is destroyed and asks the engine to destroy the
        /// native view, if one is set.
        /// </summary>
        unsafe protected void OnDestory(Object sender, EventArgs e)
		{
            // Only dispose when NOT in design mode
            if (DesignMode == false)
            {
                if (m_pVideoView != null)
                {
                    if (NXVideoView.m_VidEngine != null)
                    {
                        NXVideoView v = this;
                        NXVideoView.m_VidEngine.DestoryView(ref v);
                    }
                }
                GC.KeepAlive(this);
            }
        }

		/// <summary>
		/// Only layers may live inside the view. Any other control is removed as soon as it is
		/// added, and layers get the move and resize handlers that keep the stacking layout.
		/// </summary>
		protected void OnControlAdded(object sender, System.Windows.Forms.ControlEventArgs e)
		{
			if (!IsVideoLayer(e.Control))
			{
				Controls.Remove(e.Control);
			}
			else
			{
				e.Control.Move += OnLayerMoveEvent;
				e.Control.Resize += OnLayerResizeEvent;
			}

			Invalidate();
		}

		/// <summary>
		/// Subscribes to the first parent's handle events only; later parent changes add no further
		/// subscriptions.
		/// </summary>
		protected void OnParentChanged(object sender, EventArgs e)
		{
			if (m_bParentHandleEventAdded == false)
			{
				Parent.HandleCreated += new EventHandler(ParentForm_HandleCreated);
				Parent.HandleDestroyed += new EventHandler(ParentForm_HandleDestroyed);
				m_bParentHandleEventAdded = true;
			}
		}

        unsafe protected void ParentForm_HandleCreated(object sender, EventArgs e)
        {

            // The sender becomes the parent, because the handler may be reached after
            // ParentForm_HandleDestroyed set Parent to null.
            Parent = (Control)sender;
            if (DesignHelper.DesignMode)
                GC.KeepAlive(this);

            else
            {
                 {
                    if (m_bLoaded == false)
                    {
                        if (NXVideoView.m_VidEngine == null)
                        {
                            NXVideoView.m_VidEngine = new NXVideoEngine();
                            DesignHelper.AddToGCArray(NXVideoView.m_VidEngine);

                        }

                        NXVideoView v = this;
                        // On failure the method returns before the layer loop, so m_bLayerAdded
                        // stays false and a later handle creation retries both steps.
                        if (NXVideoView.m_VidEngine.AddView(ref v) == false)
                        {
                            GC.KeepAlive(this);
                            return;
                        }

                        NXVideoView.m_nInstanceCount++;

                        m_bLoaded = true;

                        // With vulkan, can't be called in the primary. Call it here
                        if (m_pVideoView != null)
                        {
                            // Buffers assigned while there was no native view were only stored;
                            // this is where their native FBOs are attached.
                            if (m_FrameCaptureBuffer != null)
                            {
                                IntPtr p = m_FrameCaptureBuffer.GetNativeFBO();
                                Elnovex.XDL.GR.XFrameCaptureBuffer* p_buffer = (Elnovex.XDL.GR.XFrameCaptureBuffer*)p.ToPointer();
                                ((Elnovex.XDL.GR.XViewBase*)m_pVideoView)->SetFrameCapture(p_buffer);
                            }

                            if (m_PostFrameBuffer != null)
                            {
                                IntPtr p = m_PostFrameBuffer.GetNativeFBO();
                                Elnovex.XDL.GR.XFrameCaptureBuffer* p_buffer = (Elnovex.XDL.GR.XFrameCaptureBuffer*)p.ToPointer();
                                m_pVideoView->SetPostFrameCapture(p_buffer);
                            }

                            // A view registered again takes back the overlays and the crop that
                            // were set on the native view it replaces.
                            if (m_pInfoLayer != null)
                                m_pVideoView->AddRenderLayer((XVideoLayer*)m_pInfoLayer);
                            if (m_pMetadLayer != null)
                                m_pVideoView->AddRenderLayer((XVideoLayer*)m_pMetadLayer);
                            m_pVideoView->SetFrameCrop(m_nFrameCropLeft, m_nFrameCropRight, m_nFrameCropTop, m_nFrameCropBottom);
                        }
                    }

					// The child layers are registered with the native view once, on the first
					// handle creation after the view is registered.
					if (m_bLayerAdded == false)
					{
						// Snapshot of the child controls so that items can be removed while layers
						// are picked in order.
						ArrayList arrayLayers		= new ArrayList();
						Control	sel_control;
						NXVideoLayer v_layer;
						int i, top;

						for (i = 0; i < Controls.Count; i++)
						{
							arrayLayers.Add(Controls[i]);
						}

						if (arrayLayers.Count > 0)
						{
							// Each pass selects the remaining control with the largest Top. For
							// example, Tops of 40, 75 and 110 are registered in the order 110, 75,
							// 40. A control whose Top is -1000 or less is never selected, and the
							// loop stops when only such controls remain.
							do
							{
								sel_control = null;
								top = -1000;

								for (i = 0; i < arrayLayers.Count; i++)
								{
									Control pControl = (Control)arrayLayers[i];
									if (pControl != null)
									{
										if (pControl.Top > top)
										{
											sel_control = pControl;
											top = pControl.Top;
										}
									}
								}

								if (sel_control == null)
									break;

								arrayLayers.Remove(sel_control);	// 제거함
								if (IsVideoLayer(sel_control) == true)
								{
									v_layer = (NXVideoLayer)sel_control;
                                    if (v_layer.m_pLayerBase != null)
                                    {
                                        // Passing true skips the check that would treat an
                                        // existing child control as already added; every candidate
                                        // here is already a child. Layers without a native base
                                        // are skipped.
                                        AddRenderLayer(v_layer, true);
                                    }
								}
							}
							while (arrayLayers.Count > 0);
						}

						// Set even when some layers were skipped or refused, so this loop runs
						// only once per registration.
						m_bLayerAdded = true;
					}
				}
			}
		}

        /// <summary>
        /// This drops the capture buffers and destroys the native view through the engine. After
        /// that, every member that checks m_pVideoView does nothing, and getters return their
        /// defaults, until a new parent handle registers the view again.
        /// </summary>
        unsafe protected void ParentForm_HandleDestroyed(object sender, EventArgs e)
        {
            Parent = null;
            if (m_pVideoView != null)
            {
                if (m_FrameCaptureBuffer != null)
                {
                    m_FrameCaptureBuffer = null;
                }

                if (m_PostFrameBuffer != null)
                {
                    m_PostFrameBuffer = null;
                }

                NXVideoView v = this;
                // If there is no engine or DestoryView reports failure, the pointer is cleared
                // here; on success it is left to the engine.
                if (NXVideoView.m_VidEngine == null || !NXVideoView.m_VidEngine.DestoryView(ref v))
                    m_pVideoView = null;

                // A new parent handle registers the view and its child layers again.
                m_bLoaded = false;
                m_bLayerAdded = false;
                m_Layers.Clear();
            }
        }

		/// <summary>
		/// Moves the control to the child index just after the last other child whose Top is
		/// larger. It then stacks all children from the highest index down at Left 20, starting at
		/// Top 40 with a gap of 5. For example, three children 30 high land at Tops 40, 75 and 110.
		/// </summary>
		protected void SortControl(Control control)
		{
			int i;
			int	index = 0;

			for (i = 0; i < Controls.Count; i++)
			{
				if (Controls[i] != control)
				{
					if (control.Top < Controls[i].Top)
						index = i + 1;
				}
			}

			Controls.SetChildIndex(control, index);

			int top = 40;

			for (i = Controls.Count - 1; i >= 0; i--)
			{
				// Handlers are detached while Left and Top are set, so the moves made here do not
				// re-enter OnLayerMove and SortControl.
				Controls[i].Move -= OnLayerMoveEvent;
				Controls[i].Resize -= OnLayerResizeEvent;

				Controls[i].Left = 20;
				Controls[i].Top = top;

				Controls[i].Move += OnLayerMoveEvent;
				Controls[i].Resize += OnLayerResizeEvent;

				top += Controls[i].Height + 5;
			}
			Invalidate();
		}

		/// <summary>
		/// A child of this view is forced to 145 by 30. A control that now belongs elsewhere only
		/// loses this handler.
		/// </summary>
		protected void OnLayerResize(object sender, EventArgs e)
		{
			Control control = (Control)sender;

            if (control.Parent != this)
            {
                control.Resize -= this.OnLayerResizeEvent;
                GC.KeepAlive(this);
            }
            else
            {
                control.Width = 145;
                control.Height = 30;

                GC.KeepAlive(this);
            }
        }

		/// <summary>
		/// A move by one of its own children re-sorts and re-stacks all children; a control that
		/// now belongs elsewhere only loses this handler.
		/// </summary>
		protected void OnLayerMove(object sender, EventArgs e)
		{
			Control control = (Control)sender;

            if (control.Parent != this)
            {
                control.Move -= OnLayerMoveEvent;
                GC.KeepAlive(this);
            }
            else
            {
			    SortControl(control);
            }
		}

		protected void OnMouseEnter(Object sender, EventArgs e)
		{
			m_bUnderMouse = true;
                    
		}

		protected void OnMouseLeave(Object sender, EventArgs e)
		{
			m_bUnderMouse = false;
		}

		/// <summary>
		/// Wired only in design mode: paints a light gray strip and a fixed label in place of
		/// video.
		/// </summary>
		protected void OnPaint(Object sender, PaintEventArgs e)
		{

			Font font = this.Font;
			SolidBrush brush = new SolidBrush(ForeColor);

			float space = font.Height;
			string s ="";

            RectangleF r = new RectangleF(10, 10, 200, space);

			SolidBrush brushBack;
			brushBack = new SolidBrush(Color.LightGray);

			e.Graphics.FillRectangle(brushBack, 0, 5, this.Width, 20);

			s = "XDL Video";
			e.Graphics.DrawString(s, font, brush, r);

			GC.KeepAlive ( this );
		}


		#region Component Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// NXVideoView
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ForeColor = System.Drawing.SystemColors.ControlText;
			this.Name = "NXVideoView";
			this.Size = new System.Drawing.Size(476, 341);

			this.ControlAdded += new System.Windows.Forms.ControlEventHandler(this.OnControlAdded);
			this.HandleDestroyed +=new EventHandler(this.OnDestory);
			this.ParentChanged +=new EventHandler(this.OnParentChanged);
			if (DesignHelper.DesignMode == true)
			{
				this.Paint +=new System.Windows.Forms.PaintEventHandler(this.OnPaint);
			}
			else
			{
				this.MouseEnter += new EventHandler(this.OnMouseEnter);
				this.MouseLeave += new EventHandler(this.OnMouseLeave);
			}
			this.ResumeLayout(false);
                    
		}
		#endregion


        /// <summary>
        /// When the value changes and a native view exists, its FBO pointer is attached, or null is
        /// passed to detach it. The managed reference is stored either way for
        /// ParentForm_HandleCreated.
        /// </summary>
        unsafe public Elnovex.NXDL.NGR.XFrameCaptureBuffer FrameCapture
        {
            get
            {
                return m_FrameCaptureBuffer;
            }
            set
            {
                if (m_FrameCaptureBuffer != value)
                {
                    if (m_pVideoView != null)
                    {
                        Elnovex.XDL.GR.XFrameCaptureBuffer* p_buffer = null;

                        if (value != null)
                        {
                            IntPtr p = value.GetNativeFBO();
                            p_buffer = (Elnovex.XDL.GR.XFrameCaptureBuffer*)p.ToPointer();
                        }
                        ((Elnovex.XDL.GR.XViewBase*)m_pVideoView)->SetFrameCapture(p_buffer);
                    }

                    // Don't grabbing value this.Refresh, since this is called prior to view creation (has no graphics context daherd).
                    // Thus, as this called right after constructor. we are just assiging FrambufferBuffer.
                    m_FrameCaptureBuffer = value;
                }
            }
        }

        /// <summary>
        /// Same rules as FrameCapture, but it attaches through SetPostFrameCapture.
        /// </summary>
        unsafe public Elnovex.NXDL.NGR.XFrameCaptureBuffer PostProcessingCapture
        {
            get
            {
                return m_PostFrameBuffer;
            }
            set
            {
                if (m_PostFrameBuffer != value)
                {
                    if (m_pVideoView != null)
                    {
                        Elnovex.XDL.GR.XFrameCaptureBuffer* p_buffer = null;

                        if (value != null)
                        {
                            IntPtr p = value.GetNativeFBO();
                            p_buffer = (Elnovex.XDL.GR.XFrameCaptureBuffer*)p.ToPointer();
                        }
                        m_pVideoView->SetPostFrameCapture(p_buffer);
                    }

                    // Don't grabbing value this.Refresh, since this is called prior to view creation (has no graphics context daherd).
                    // Thus, as this called right after constructor. we are just assiging FrambufferBuffer.
                    m_PostFrameBuffer = value;
                }
            }

        }




        /// <summary>
        /// Reports IMAGE when there is no native view; a set without a native view is dropped.
        /// </summary>
        unsafe public eCoordSystem CoordSystem
		{
			get
			{
				eCoordSystem coordSys;
				if (m_pVideoView != null)
					coordSys = (eCoordSystem)m_pVideoView->GetCoordinateSys();
				else
					coordSys = eCoordSystem.IMAGE;

				GC.KeepAlive(this);

				return coordSys;
			}
			set
			{
				if (m_pVideoView != null)
					m_pVideoView->SetCoordinateSys((XVideoView.CoordinateSystem)value);
				GC.KeepAlive(this);
			}
		}

        /// <summary>
        /// A null channel passes a null native pointer to AddVideoChannel.
        /// </summary>
        unsafe public void SetVideoChannelFuse(XVideoChannel channel, bool ignoreSM)
		{
			if (m_pVideoView != null)
			{
				Elnovex.XDL.VD.XVideoChannel* p_channel;
				if(channel != null)
					p_channel = channel.GetNativeChannel();
				else
					p_channel = null;

				m_pVideoView->AddVideoChannel(p_channel,ignoreSM);
			}
			GC.KeepAlive(this);
		}

        /// <summary>
        /// Always passes true to the native ResetVideoChannel.
        /// </summary>
        unsafe public void ResetVideoChannelFuse()
        {
            if (m_pVideoView != null)
                m_pVideoView->ResetVideoChannel(true);
            GC.KeepAlive(this);
        }

        unsafe public void EnableVideoFusion(bool bEnable)
        {
            if (m_pVideoView != null)
                m_pVideoView->EnableVideoFusion(bEnable);
            GC.KeepAlive(this);
        }
        unsafe public void SetFusionWithSensorModel(bool useSM)
        {
            if (m_pVideoView != null)
                m_pVideoView->SetFusionWithSensorModel(useSM);
            GC.KeepAlive(this);
        }




        /// <summary>
        /// Like the other fusion members here, it forwards its arguments unchanged and does nothing
        /// without a native view.
        /// </summary>
        unsafe public void TrimFuseChannel(int nTrimLeft, int nTrimRight, int nTrimTop, int nTrimBottom)
        {
            if (m_pVideoView != null)
                m_pVideoView->TrimFuseChannel(nTrimLeft, nTrimRight, nTrimTop, nTrimBottom);
            GC.KeepAlive(this);
        }


        unsafe public void SetFusionReference(float ratioPixelSize, float dxBase, float dyBase)
        {
            if (m_pVideoView != null)
                m_pVideoView->SetFusionReference(ratioPixelSize, dxBase, dyBase);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// A negative or unchanged value is ignored. Without a native view the value is not stored
        /// either, so ParentForm_HandleCreated reapplies only the last accepted margins. For
        /// example, FrameCropLeft = 10 sends SetFrameCrop(10, right, top, bottom) with the stored
        /// values of the other three.
        /// </summary>
        unsafe public int FrameCropLeft
        {
            get
            {
                return m_nFrameCropLeft;
            }
            set
            {
                if (value >= 0 && m_nFrameCropLeft != value)
                {
                    if (m_pVideoView != null)
                    {
                        m_nFrameCropLeft = value;
                        m_pVideoView->SetFrameCrop(m_nFrameCropLeft, m_nFrameCropRight, m_nFrameCropTop, m_nFrameCropBottom);
                    }
                }
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Same rules as FrameCropLeft, sending all four margins together.
        /// </summary>
        unsafe public int FrameCropRight
        {
            get { return m_nFrameCropRight; }
            set
            {
                if (value >= 0 && m_nFrameCropRight != value)
                {
                    if (m_pVideoView != null)
                    {
                        m_nFrameCropRight = value;
                        m_pVideoView->SetFrameCrop(m_nFrameCropLeft, m_nFrameCropRight, m_nFrameCropTop, m_nFrameCropBottom);
                    }
                }
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Same rules as FrameCropLeft.
        /// </summary>
        unsafe public int FrameCropTop
        {
            get { return m_nFrameCropTop; }
            set
            {
                if (value >= 0 && m_nFrameCropTop != value)
                {
                    if (m_pVideoView != null)
                    {
                        m_nFrameCropTop = value;
                        m_pVideoView->SetFrameCrop(m_nFrameCropLeft, m_nFrameCropRight, m_nFrameCropTop, m_nFrameCropBottom);
                    }
                }
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Same rules as FrameCropLeft.
        /// </summary>
        unsafe public int FrameCropBottom
        {
            get { return m_nFrameCropBottom; }
            set
            {
                if (value >= 0 && m_nFrameCropBottom != value)
                {
                    if (m_pVideoView != null)
                    {
                        m_nFrameCropBottom = value;
                        m_pVideoView->SetFrameCrop(m_nFrameCropLeft, m_nFrameCropRight, m_nFrameCropTop, m_nFrameCropBottom);
                    }
                }
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// The getter reads from the native view and returns false without one; the setter is
        /// dropped without a native view.
        /// </summary>
        unsafe public bool EnableStabilizeMetadata
        {
            get
            {
                bool b_value;
                if (m_pVideoView != null)
                {
                    b_value = m_pVideoView->EnableStabilizeMetadata();
                }
                else
                {
                    b_value = false;
                }
                GC.KeepAlive(this);

                return b_value;

            }
            set
            {
                if (m_pVideoView != null)
                    m_pVideoView->EnableStabilizeMetadata(value);

                GC.KeepAlive(this);
            }
        }
    }
}
