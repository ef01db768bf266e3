using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Elnovex.NXDL.NXImage
{
    public partial class NXImageEngine
    {
        /// <summary>
        /// The engine the image views share (NXImageView makes it with its first view), with the
        /// message filter that hands it wheel and key messages. A designer gets no native engine.
        /// </summary>
        public unsafe NXImageEngine()
        {
            DesignMode = Xfn.DesignMode;
            if (!DesignMode)
            {
                m_pImageEngine = Module1.CreateImageEngine();
                m_MessageFilter = new NXImageMessageFilter();
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The native engine sees a message for one of its views first: wheel and key messages go
        /// to the view's bridge, and the view zooms on the wheel when the host's handler lets it.
        /// True when the message is done with and goes no further.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool PreTranslateMessage(ref Message msg)
        {
            if (m_pImageEngine == null)
                return false;

            bool ret = Module1.ImageEnginePreTranslateMessage(m_pImageEngine, (NativeWindowHandle*)msg.HWnd.ToPointer(),
                (uint)msg.Msg, (ulong)msg.WParam.ToInt64(), msg.LParam.ToInt64());
            GC.KeepAlive(this);
            return ret;
        }

        private unsafe void ReleaseUnmanaged()
        {
            if (m_MessageFilter != null)
            {
                m_MessageFilter.Dispose();
                m_MessageFilter = null;
            }
            if (m_pImageEngine != null)
            {
                Module1.DeleteImageEngine(m_pImageEngine);
                m_pImageEngine = null;
            }
        }
    }
}
