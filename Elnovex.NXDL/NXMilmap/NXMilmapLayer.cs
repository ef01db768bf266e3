/*
 * Turns four native layer callbacks (clear, render, ortho render and window message) into managed
 * events. The constructor stores the private Clear, Render, RenderOrthoMode and WndProc methods in
 * the Inner delegate fields, which keep those delegate objects referenced until disposal nulls
 * them. Each callback builds its arguments, such as a fresh NXMilmapDrawArgs or a Windows Forms
 * Message, and raises the matching event through a raise_ method. Every callback returns true
 * whatever the subscribers return. Events add and remove handlers under a lock on the instance.
 */
using System;
using System.Windows.Forms;

namespace Elnovex.NXDL.NXMilmap
{
    public partial class NXMilmapLayer : Elnovex.NXDL.NGR.NXRenderLayer
    {
        /// <summary>
        /// Typed pointer to the layer bridge. The constructor sets it to null, and nothing in this
        /// class dereferences it.
        /// </summary>
        protected unsafe NXMilmapLayerBridge* m_pLayer2;

        private NXMilmapLayerRenderEvent m_onRender;

        private NXMilmapLayerRenderEvent m_onOrthoRender;

        private NXMilmapLayerWndProcEvent m_onWndProc;

        private NXMilmapLayerClearEvent m_onClear;

        /// <summary>
        /// Held in fields rather than created per use, so the same delegate instance stays
        /// reachable for the layer's lifetime.
        /// </summary>
        private NXMilmapLayerRenderEventInner OnRenderInner;

        private NXMilmapLayerRenderEventInner OnOrthoRenderInner;

        private NXMilmapLayerWndProcEventInner OnWndProcInner;

        private NXMilmapLayerClearEventInner OnClearInner;

        public unsafe NXMilmapLayer()
        {
            // If any step before the flag is set throws, the finally block disposes the base part.
            // The exception then still propagates to the caller.
            bool bInitialized = false;
            try
            {
                m_pLayer = new IntPtr(0);
                m_pLayer2 = null;
                OnClearInner = Clear;
                OnRenderInner = Render;
                OnOrthoRenderInner = RenderOrthoMode;
                OnWndProcInner = WndProc;
                bInitialized = true;
            }
            finally
            {
                if (!bInitialized)
                {
                    base.Dispose(true);
                }
            }
        }

        private void ReleaseManaged()
        {
            ReleaseNative();
        }

        /// <summary>
        /// Only the Inner callback delegates are cleared. Managed subscribers in m_onRender,
        /// m_onOrthoRender, m_onWndProc and m_onClear stay attached.
        /// </summary>
        private void ReleaseNative()
        {
            OnClearInner = null;
            OnRenderInner = null;
            OnOrthoRenderInner = null;
            OnWndProcInner = null;
        }

        public event NXMilmapLayerRenderEvent OnRender
        {
            // Synchronized locks on the instance, so concurrent add and remove calls cannot lose
            // each other's updates. Combine with a null list returns value itself, and Remove of a
            // handler that is not subscribed leaves the list unchanged.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_onRender = (NXMilmapLayerRenderEvent)global::System.Delegate.Combine(m_onRender, value);
                GC.KeepAlive(this);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_onRender = (NXMilmapLayerRenderEvent)global::System.Delegate.Remove(m_onRender, value);
                GC.KeepAlive(this);
            }
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        [System.Runtime.CompilerServices.SpecialName]
        protected bool raise_OnRender(object value0, NXMilmapDrawArgs value1)
        {
            // Copying the field first means a concurrent remove that empties the list between the
            // null check and the call cannot cause a NullReferenceException.
            var handler = m_onRender;
            if (handler != null)
            {
                // With several subscribers, every handler runs in order and the value returned is
                // that of the last one. With none, the method returns false.
                var result = handler(value0, value1);
                GC.KeepAlive(this);
                return result;
            }
            GC.KeepAlive(this);
            return false;
        }

        public event NXMilmapLayerRenderEvent OnOrthoRender
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_onOrthoRender = (NXMilmapLayerRenderEvent)global::System.Delegate.Combine(m_onOrthoRender, value);
                GC.KeepAlive(this);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_onOrthoRender = (NXMilmapLayerRenderEvent)global::System.Delegate.Remove(m_onOrthoRender, value);
                GC.KeepAlive(this);
            }
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        [System.Runtime.CompilerServices.SpecialName]
        protected bool raise_OnOrthoRender(object value0, NXMilmapDrawArgs value1)
        {
            var handler = m_onOrthoRender;
            if (handler != null)
            {
                var result = handler(value0, value1);
                GC.KeepAlive(this);
                return result;
            }
            GC.KeepAlive(this);
            return false;
        }

        public event NXMilmapLayerWndProcEvent OnWndProc
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_onWndProc = (NXMilmapLayerWndProcEvent)global::System.Delegate.Combine(m_onWndProc, value);
                GC.KeepAlive(this);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_onWndProc = (NXMilmapLayerWndProcEvent)global::System.Delegate.Remove(m_onWndProc, value);
                GC.KeepAlive(this);
            }
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        [System.Runtime.CompilerServices.SpecialName]
        protected bool raise_OnWndProc(object value0, NXMilmapDrawArgs value1, ref System.Windows.Forms.Message value2)
        {
            var handler = m_onWndProc;
            if (handler != null)
            {
                // value2 is passed by ref, so handlers see and may change the same Message copy,
                // one after another.
                var result = handler(value0, value1, ref value2);
                GC.KeepAlive(this);
                return result;
            }
            GC.KeepAlive(this);
            return false;
        }

        public event NXMilmapLayerClearEvent OnClear
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_onClear = (NXMilmapLayerClearEvent)global::System.Delegate.Combine(m_onClear, value);
                GC.KeepAlive(this);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_onClear = (NXMilmapLayerClearEvent)global::System.Delegate.Remove(m_onClear, value);
                GC.KeepAlive(this);
            }
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        [System.Runtime.CompilerServices.SpecialName]
        protected bool raise_OnClear(Elnovex.NXDL.NXMilmap.NXMilmapLayer value0)
        {
            var handler = m_onClear;
            if (handler != null)
            {
                var result = handler(value0);
                GC.KeepAlive(this);
                return result;
            }
            GC.KeepAlive(this);
            return false;
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private bool Clear()
        {
            // The subscriber's result is ignored, so native code always sees a successful clear.
            raise_OnClear(this);
            return true;
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private bool Render(int nViewAreaID)
        {
            // Each render call gets its own args object, built from the view area id passed in.
            // Handlers should not keep it beyond the call.
            NXMilmapDrawArgs dargs = new NXMilmapDrawArgs(nViewAreaID);
            raise_OnRender(this, dargs);
            return true;
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private bool RenderOrthoMode(int nViewAreaID)
        {
            // Same as Render, but the new args go to OnOrthoRender subscribers instead.
            NXMilmapDrawArgs dargs = new NXMilmapDrawArgs(nViewAreaID);
            raise_OnOrthoRender(this, dargs);
            return true;
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        private unsafe bool WndProc(void* hWnd, uint msg, int wParam, int lParam, uint time, int cx, int cy)
        {
            Message wndmsg = new Message();
            IntPtr pHWnd = new IntPtr(hWnd);
            IntPtr pLParam = new IntPtr(lParam);
            IntPtr pWParam = new IntPtr(wParam);
            wndmsg.HWnd = pHWnd;
            wndmsg.Msg = (int)msg;
            wndmsg.LParam = pLParam;
            wndmsg.WParam = pWParam;
            // Built with the parameterless constructor, so its pointer is zero. Unless a handler
            // calls SetPtr, DrawingRatio reads 1 and its setters do nothing.
            NXMilmapDrawArgs dargs = new NXMilmapDrawArgs();
            // Changes handlers make to wndmsg, such as Result, stay in this local, and the method
            // returns true either way.
            raise_OnWndProc(this, dargs, ref wndmsg);
            return true;
        }

        /// <summary>
        /// Both branches release the same delegate fields. The finally blocks make base.Dispose run
        /// with the matching flag even if that release throws.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool A_0)
        {
            if (A_0)
            {
                try
                {
                    ReleaseManaged();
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
                    ReleaseNative();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }
}
