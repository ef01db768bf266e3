using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Elnovex.XDL.VD;

namespace Elnovex.NXDL.NXVideo
{
    /// <summary>
    /// An application overlay draws over each frame (args.Graphics; vertices in the view's
    /// coordinate system on the frame), then over the window (ortho; window pixels).
    /// </summary>
    public delegate bool NXVideoLayerOverlay_Event_Render(NXVideoLayer layer, NXVideoDrawArgs args);
    public delegate bool NXVideoLayerOverlay_Event_OrthoRender(NXVideoLayer layer, NXVideoDrawArgs args);

    /// <summary>
    /// A wheel or key message for the overlay's view; true when the overlay is done with it.
    /// </summary>
    public delegate bool NXVideoLayerOverlay_Event_PreTranslateMessage(NXVideoLayer layer, ref Message msg);

    /// <summary>
    /// The callbacks the native bridge calls: with its draw args, or with a message.
    /// </summary>
    public delegate bool NXVideoLayerOverlay_Event_Render_Inner(IntPtr pDrawArgs);
    public delegate bool NXVideoLayerOverlay_Event_OrthoRender_Inner(IntPtr pDrawArgs);
    public delegate bool NXVideoLayerOverlay_Event_PreTranslateMessage_Inner(IntPtr hWnd, uint msg, ulong wParam, long lParam);

    public partial class NXVideoLayerOverlay
    {
        /// <summary>
        /// The native bridge calls this layer's Render, OrthoRender and PreTranslateMessage
        /// through the handles of the inner delegates. A designer gets no native layer.
        /// </summary>
        public unsafe NXVideoLayerOverlay()
        {
            m_DrawArgs = new NXVideoDrawArgs();
            OnRender_Inner = Render;
            OnOrthoRender_Inner = OrthoRender;
            OnPreTranslateMessage_Inner = PreTranslateMessage;
            if (!DesignHelper.DesignMode)
            {
                gchRenderInner = GCHandle.Alloc(OnRender_Inner);
                gchOrthoRenderInner = GCHandle.Alloc(OnOrthoRender_Inner);
                gchPreTranslateMessageInner = GCHandle.Alloc(OnPreTranslateMessage_Inner);
                m_pNativeLayer = Module1.NewVideoLayerOverlayBridge(GCHandle.ToIntPtr(gchRenderInner), GCHandle.ToIntPtr(gchOrthoRenderInner), GCHandle.ToIntPtr(gchPreTranslateMessageInner));
                m_pLayerBase = (XVideoLayer*)m_pNativeLayer;
            }
            GC.KeepAlive(this);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        protected bool PreTranslateMessage(IntPtr hWnd, uint msg, ulong wParam, long lParam)
        {
            Message m = Message.Create(hWnd, (int)msg, (IntPtr)(long)wParam, (IntPtr)lParam);
            return raise_OnPreTranslateMessage(this, ref m);
        }

        /// <summary>
        /// Leaves the view, then frees the native layer and the delegates' handles; a second call
        /// finds nothing to free.
        /// </summary>
        private unsafe void ReleaseNative()
        {
            if (m_pNativeLayer != null)
            {
                m_VidView?.RemoveRenderLayer(this);
                Module1.DeleteVideoLayerOverlayBridge(m_pNativeLayer);
                m_pNativeLayer = null;
                m_pLayerBase = null;
            }
            DesignHelper.Free(ref gchRenderInner);
            DesignHelper.Free(ref gchOrthoRenderInner);
            DesignHelper.Free(ref gchPreTranslateMessageInner);
        }
    }
}
