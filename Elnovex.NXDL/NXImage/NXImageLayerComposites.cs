/*
 * Wraps a native composites image layer in a layer control and relays its back-buffer update
 * notifications to managed subscribers. Outside design mode, the constructor builds the native
 * layer in place, wraps its composite manager and registers two delegates with the native side.
 * Those delegates call _UpdateBackBufferStart and _UpdateBackBufferEnd, which raise the public
 * events. Hit testing goes through the managed manager wrapper rather than the native layer.
 * Dispose drops that wrapper before the base teardown.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NXImage
{
    /// <summary>图层-影像图层</summary>
    [ToolboxItem(true)]
    public class NXImageLayerComposites : NXImageLayer
    {
        /// <summary>
        /// Protected so derived layers can reach the native layer directly; null in design mode or
        /// when the allocation returned null.
        /// </summary>
        protected unsafe XDL.IMAGE.XImageLayerComposites* m_pNativeLayer;
        protected NRS.XDMCompManager m_XDMCompManager = null;
        private NXImageLayer_Event_void m_OnUpdateBackBufferStart;
        private NXImageLayer_Event_void m_OnUpdateBackBufferEnd;
        /// <summary>
        /// Kept in fields after being handed to the native layer, so the garbage collector cannot
        /// reclaim the delegates while native code may still call them.
        /// </summary>
        protected NXImageLayer_Event_void OnUpdateBackBufferEnd_Inner;
        protected NXImageLayer_Event_void OnUpdateBackBufferStart_Inner;

        /// <summary>
        /// The native layer owns the composite manager; its back-buffer updates raise
        /// OnUpdateBackBufferStart and OnUpdateBackBufferEnd.
        /// </summary>
        public unsafe NXImageLayerComposites()
            : base()
        {
            // Stays false if anything below throws, so the finally disposes the partly built
            // control.
            bool b = false;
            try
            {
                lblName.Text = "Composites Layer";
                this.Name = "NXImageLayerComposites";
                if (!DesignContext.DesignMode)
                {
                    // The same size must be passed to XDL2.delete in the finally below.
                    XDL.IMAGE.XImageLayerComposites* pMem = (XDL.IMAGE.XImageLayerComposites*)XDL2.@new(2080uL);
                    bool flag = false;
                    try
                    {
                        // flag is set once the native constructor returns, so pMem is freed only
                        // if NXDL_New_XImageLayerComposites throws.
                        m_pNativeLayer = (pMem != null) ? NET_.NXDL_New_XImageLayerComposites(pMem) : null;
                        flag = true;
                    }
                    finally
                    {
                        if (!flag)
                        {
                            XDL2.delete((void*)pMem, 2080uL);
                        }
                    }
                    m_pLayerBase = (XDL.IMAGE.XImageLayerBase*)m_pNativeLayer;
                    // The wrapper is created only after the layer exists, so it holds that layer's
                    // manager pointer.
                    m_XDMCompManager = new NRS.XDMCompManager(new IntPtr(NET_.NXDL_XImageLayerComposites_GetXDMCompManager(m_pNativeLayer)));
                    OnUpdateBackBufferStart_Inner = new NXImageLayer_Event_void(this._UpdateBackBufferStart);
                    OnUpdateBackBufferEnd_Inner = new NXImageLayer_Event_void(this._UpdateBackBufferEnd);
                    // Both delegates are stored before registration, so the native side receives
                    // references that the fields keep alive.
                    NET_.NXDL_XImageLayerComposites_SetUpdateBackBufferEvents(m_pNativeLayer, OnUpdateBackBufferStart_Inner, OnUpdateBackBufferEnd_Inner);
                }
                GC.KeepAlive(this);
                b = true;
            }
            finally
            {
                // Runs only when construction failed, releasing the base control before the
                // exception propagates.
                if (!b)
                {
                    base.Dispose(true);
                }
            }
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool A_1)
        {
            // One try covers both paths and base.Dispose receives A_1 unchanged; on either path
            // the manager wrapper is dropped first.
            try
            {
                if (A_1)
                {
                    FN_Release();
                }
                else
                {
                    FN_Release1();
                }
            }
            finally
            {
                base.Dispose(A_1);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool ZoomFit()
        {
            bool retValue = false;
            retValue = NET_.NXDL_XImageLayerComposites_ZoomFit((XDL.IMAGE.XImageLayerComposites*)m_pNativeLayer);
            GC.KeepAlive(this);
            return retValue;
        }

        public NRS.XDMCompManager GetXDMCompManager()
        {
            return m_XDMCompManager;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Lock()
        {
            bool retValue = false;
            retValue = NET_.NXDL_XImageLayerComposites_Lock((XDL.IMAGE.XImageLayerComposites*)m_pNativeLayer);
            GC.KeepAlive(this);
            return retValue;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool UnLock()
        {
            bool retValue = false;
            retValue = NET_.NXDL_XImageLayerComposites_UnLock((XDL.IMAGE.XImageLayerComposites*)m_pNativeLayer);
            GC.KeepAlive(this);
            return retValue;
        }

        /// <summary>
        /// Uses the GDI base-layer entry point with the composites pointer cast to that type; no
        /// result is reported.
        /// </summary>
        public unsafe void EnableCache([MarshalAs(UnmanagedType.U1)] bool bEnable)
        {
            if ((XDL.IMAGE.XImageLayerComposites*)m_pNativeLayer != null)
            {
                NET_.NXDL_XImageLayerBaseGDI_EnableCache((XDL.IMAGE.XImageLayerBaseGDI*)m_pNativeLayer, bEnable);
            }
            GC.KeepAlive(this);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool HitTest(XVertex2d vWorld, ref NRS.XDMComposite pHitComp)
        {
            if ((XDL.IMAGE.XImageLayerComposites*)m_pNativeLayer == null)
            {
                return false;
            }
            if (vWorld == null)
            {
                return false;
            }
            NRS.XDMComposite xDMComposite = GetXDMCompManager().HitTest(vWorld.x, vWorld.y);
            pHitComp = xDMComposite;
            if (xDMComposite == null)
            {
                GC.KeepAlive(this);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Write-only; the value is dropped when no native layer exists.
        /// </summary>
        public unsafe bool ShowPixelBased
        {
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if ((XDL.IMAGE.XImageLayerComposites*)m_pNativeLayer != null)
                {
                    NET_.NXDL_XImageLayerComposites_ShowPixelBased((XDL.IMAGE.XImageLayerComposites*)m_pNativeLayer, value);
                }
            }
        }

        /// <summary>
        /// -1 signals that no native layer exists; otherwise the GDI base layer's texture ID is
        /// returned.
        /// </summary>
        public unsafe int TextureID
        {
            get
            {
                if ((XDL.IMAGE.XImageLayerComposites*)m_pNativeLayer == null)
                {
                    return -1;
                }
                int result = NET_.NXDL_XImageLayerBaseGDI_TextureID((XDL.IMAGE.XImageLayerBaseGDI*)m_pNativeLayer);
                GC.KeepAlive(this);
                return result;
            }
        }

        private void FN_Release()
        {
            FN_Release1();
        }

        private void FN_Release1()
        {
            m_XDMCompManager = null;
        }

        /// <summary>
        /// Synchronized accessors lock on the instance, so concurrent add and remove calls cannot
        /// lose an update to the combined delegate.
        /// </summary>
        public event NXImageLayer_Event_void OnUpdateBackBufferStart
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_OnUpdateBackBufferStart = (NXImageLayer_Event_void)Delegate.Combine(m_OnUpdateBackBufferStart, value);
                GC.KeepAlive(this);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_OnUpdateBackBufferStart = (NXImageLayer_Event_void)Delegate.Remove(m_OnUpdateBackBufferStart, value);
                GC.KeepAlive(this);
            }
        }

        protected void raise_OnUpdateBackBufferStart()
        {
            // With no subscribers the notification is ignored; the field is read once, so a
            // concurrent remove cannot null it between check and call.
            m_OnUpdateBackBufferStart?.Invoke();
        }

        public event NXImageLayer_Event_void OnUpdateBackBufferEnd
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_OnUpdateBackBufferEnd = (NXImageLayer_Event_void)Delegate.Combine(m_OnUpdateBackBufferEnd, value);
                GC.KeepAlive(this);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_OnUpdateBackBufferEnd = (NXImageLayer_Event_void)Delegate.Remove(m_OnUpdateBackBufferEnd, value);
                GC.KeepAlive(this);
            }
        }

        protected void raise_OnUpdateBackBufferEnd()
        {
            m_OnUpdateBackBufferEnd?.Invoke();
        }

        /// <summary>
        /// Bound to OnUpdateBackBufferStart_Inner, which the constructor registers with the native
        /// layer; it only forwards to the public event.
        /// </summary>
        protected void _UpdateBackBufferStart()
        {
            raise_OnUpdateBackBufferStart();
        }

        /// <summary>
        /// Bound to OnUpdateBackBufferEnd_Inner, the second callback registered in the constructor.
        /// </summary>
        protected void _UpdateBackBufferEnd()
        {
            raise_OnUpdateBackBufferEnd();
        }
    }
}
