/*
 * Wraps a native overlay video layer for WinForms. LayerVisible forwards to the native layer
 * through m_pNativeLayer, and three multicast events (render, ortho render, pre-translate message)
 * are exposed to managed handlers. Render and OrthoRender bind the shared m_DrawArgs wrapper to a
 * native draw-argument pointer, raise the matching event, then invalidate the wrapper, so handlers
 * see valid draw data only during that call. Adding and removing handlers locks on the instance,
 * and raising an event copies its handler field first. Disposal releases native state before
 * handing off to NXVideoLayer, on both the true and the false path.
 */
namespace Elnovex.NXDL.NXVideo {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data.SqlTypes;
    using System.Drawing.Imaging;
    using System.Drawing.Drawing2D;
    using System.Drawing.Text;
    using System.Runtime;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using System.ComponentModel.Design;
    using Elnovex.XDL;
    using Elnovex.XDL.VD;

    [ToolboxItem(true)]
    public partial class NXVideoLayerOverlay : NXVideoLayer {
        // Fields
        protected NXVideoDrawArgs m_DrawArgs;

        /// <summary>
        /// Native overlay layer behind this wrapper. LayerVisible checks it for null first: a null
        /// pointer makes the getter return false and the setter do nothing.
        /// </summary>
        protected unsafe XVideoLayerOverlayBridge* m_pNativeLayer;

        // Methods
        private void ReleaseManaged() {
            // Explicit disposal does no managed cleanup of its own beyond the native release that
            // the false path also performs.
            ReleaseNative();
        }
        // Properties
        public virtual unsafe Boolean LayerVisible {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                // The pointer is read into a local once, so the null check and the call use the
                // same value. The cast to the base native XVideoLayer type lets the shared
                // visibility call take this overlay's pointer.
                XVideoLayerOverlayBridge* pNativeLayer = this.m_pNativeLayer;
                if (pNativeLayer != null) {
                    Boolean result = Module1.ipe(
                        (global::Elnovex.XDL.VD.XVideoLayer*)pNativeLayer);
                    // GC.KeepAlive keeps this wrapper reachable until the native call has
                    // returned, so finalization cannot release native state while the pointer is
                    // in use. The same call follows the native calls throughout these files.
                    GC.KeepAlive(this);
                    return result;
                }
                else {
                    return false;
                }
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set {
                XVideoLayerOverlayBridge* pNativeLayer = this.m_pNativeLayer;
                if (pNativeLayer != null) {
                    // Writes are dropped when no native layer exists, so setting LayerVisible and
                    // reading it back in that state gives false.
                    Module1.ipf((global::Elnovex.XDL.VD.XVideoLayer*)pNativeLayer, 
                        value);
                    GC.KeepAlive(this);
                }
            }
        }
        // Events
        public event NXVideoLayerOverlay_Event_Render OnRender {
            
            // Synchronized locks on the instance, so concurrent add and remove calls cannot both
            // read the old delegate and lose a subscriber. The other two events use the same
            // locking.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                this.renderHandler = 
                    (NXVideoLayerOverlay_Event_Render)Delegate.Combine(this.renderHandler, 
                                                                      value);
                GC.KeepAlive(this);
            }
            
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this.renderHandler = 
                    (NXVideoLayerOverlay_Event_Render)Delegate.Remove(this.renderHandler, 
                                                                     value);
                GC.KeepAlive(this);
            }
            
        } // end of event OnRender
        [SpecialName]
        [return: MarshalAs(UnmanagedType.U1)]
        protected Boolean raise_OnRender(NXVideoLayer value0, NXVideoDrawArgs value1) {
            // The field is copied to a local before the null check, so a concurrent remove cannot
            // null it between the check and the call. With several handlers, the multicast call
            // returns only the last handler's result; with none, the method returns false.
            NXVideoLayerOverlay_Event_Render onRender = this.renderHandler;
            if ((onRender != null)) {
                Boolean result = onRender(value0, value1);
                GC.KeepAlive(this);
                return result;
            }
            else {
                GC.KeepAlive(this);
                return false;
            }
        }
        public event NXVideoLayerOverlay_Event_OrthoRender OnOrthoRender {
            
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                this.orthoRenderHandler = 
                    (NXVideoLayerOverlay_Event_OrthoRender)Delegate.Combine(
                                                                           this.orthoRenderHandler, 
                                                                           value);
                GC.KeepAlive(this);
            }
            
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this.orthoRenderHandler = 
                    (NXVideoLayerOverlay_Event_OrthoRender)Delegate.Remove(
                                                                          this.orthoRenderHandler, 
                                                                          value);
                GC.KeepAlive(this);
            }
            
        } // end of event OnOrthoRender
        [SpecialName]
        [return: MarshalAs(UnmanagedType.U1)]
        protected Boolean raise_OnOrthoRender(NXVideoLayer value0, NXVideoDrawArgs value1) {
            NXVideoLayerOverlay_Event_OrthoRender onOrthoRender = this.orthoRenderHandler;
            if ((onOrthoRender != null)) {
                Boolean result = onOrthoRender(value0, value1);
                GC.KeepAlive(this);
                return result;
            }
            else {
                GC.KeepAlive(this);
                return false;
            }
        }
        public event NXVideoLayerOverlay_Event_PreTranslateMessage OnPreTranslateMessage {
            
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                this.preTranslateMessageHandler = 
                    (NXVideoLayerOverlay_Event_PreTranslateMessage)
                        Delegate.Combine(this.preTranslateMessageHandler, value);
                GC.KeepAlive(this);
            }
            
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this.preTranslateMessageHandler = 
                    (NXVideoLayerOverlay_Event_PreTranslateMessage)
                        Delegate.Remove(this.preTranslateMessageHandler, value);
                GC.KeepAlive(this);
            }
            
        } // end of event OnPreTranslateMessage
        [SpecialName]
        [return: MarshalAs(UnmanagedType.U1)]
        protected Boolean raise_OnPreTranslateMessage(NXVideoLayer value0, 
                                    ref Message value1) {
            NXVideoLayerOverlay_Event_PreTranslateMessage 
                    onPreTranslate = this.preTranslateMessageHandler;
            if ((onPreTranslate != null)) {
                // value1 is passed by ref, so a handler may change the Message, and the caller
                // sees that change.
                Boolean result = onPreTranslate(value0, 
                    ref value1);
                GC.KeepAlive(this);
                return result;
            }
            else {
                GC.KeepAlive(this);
                return false;
            }
        }
        [return: MarshalAs(UnmanagedType.U1)]
        protected Boolean Render(IntPtr pDrawArgs) {
            // m_DrawArgs is one reused object. SetPtr points it at this call's native draw
            // arguments, and InvalidatePtr detaches it after the handlers return, so handlers
            // should not keep it for later use.
            this.m_DrawArgs.SetPtr(pDrawArgs);
            Boolean result = this.raise_OnRender(this, m_DrawArgs);
            this.m_DrawArgs.InvalidatePtr();
            GC.KeepAlive(this);
            return result;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        protected Boolean OrthoRender(IntPtr pDrawArgs) {
            // OrthoRender follows the same bind, raise, detach order as Render and shares
            // m_DrawArgs with it, so the wrapper's pointer is replaced on each call of either
            // method.
            this.m_DrawArgs.SetPtr(pDrawArgs);
            Boolean result = this.raise_OnOrthoRender(this, m_DrawArgs);
            this.m_DrawArgs.InvalidatePtr();
            GC.KeepAlive(this);
            return result;
        }
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] Boolean A_0) {
            // When A_0 is true, the managed release runs first. base.Dispose(true) sits in
            // finally, so the base layer is still disposed if the release throws.
            if (A_0) {
                
                    try {
                        this.ReleaseManaged();
                    }finally {
                        base.Dispose(true);
                    }
                return;
            }

            // When A_0 is false, only the native release runs, and the base false path follows
            // whatever happens.
            try {
                this.ReleaseNative();
            }finally {
                base.Dispose(false);
            }
        }
        // Fields
        private NXVideoLayerOverlay_Event_Render renderHandler;

        private NXVideoLayerOverlay_Event_OrthoRender orthoRenderHandler;

        private NXVideoLayerOverlay_Event_PreTranslateMessage 
                preTranslateMessageHandler;

        /// <summary>
        /// Delegate fields of the _Inner types, one per event, held on the instance alongside the
        /// public handler fields.
        /// </summary>
        protected NXVideoLayerOverlay_Event_Render_Inner 
                OnRender_Inner;

        protected NXVideoLayerOverlay_Event_OrthoRender_Inner 
                OnOrthoRender_Inner;

        protected NXVideoLayerOverlay_Event_PreTranslateMessage_Inner 
                OnPreTranslateMessage_Inner;

        /// <summary>
        /// A GCHandle allocated on a delegate keeps that delegate from being collected until the
        /// handle is freed. There is one slot per _Inner delegate.
        /// </summary>
        protected GCHandle gchRenderInner;

        protected GCHandle gchOrthoRenderInner;

        protected GCHandle gchPreTranslateMessageInner;
    }
}
