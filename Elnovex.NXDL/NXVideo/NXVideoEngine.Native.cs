using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Elnovex.NXDL.NXVideo
{
    public partial class NXVideoEngine
    {
        /// <summary>
        /// The engine the video views share (NXVideoView makes it with its first view), held
        /// through an 8-byte holder, with the message filter that hands it wheel and key messages.
        /// A designer gets no native engine.
        /// </summary>
        public unsafe NXVideoEngine()
        {
            VidViews = new System.Collections.ArrayList();
            DesignMode = DesignHelper.DesignMode;
            if (!DesignMode)
            {
                m_ppVidEngine = (Elnovex.XDL.fm*)Module1.@new(8);
                m_ppVidEngine->Pointer = (long)Module1.CreateVideoEngine();
                m_pVidEngine = Module1.GetVideoEngine(m_ppVidEngine);
                m_MessageFilter = new NXVideoMessageFilter();
            }
            GC.KeepAlive(this);
        }

        public unsafe bool Valid
        {
            get { return m_pVidEngine != null; }
        }

        /// <summary>
        /// The native engine sees a wheel or key message for one of its views first and hands it
        /// to the view's overlays. True when one of them is done with it.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool PreTranslateMessage(ref Message msg)
        {
            if (m_pVidEngine == null)
                return false;

            bool ret = Module1.VideoEnginePreTranslateMessage(m_pVidEngine, msg.HWnd, (uint)msg.Msg, (ulong)msg.WParam.ToInt64(), msg.LParam.ToInt64());
            GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// Takes the filter off the message pump and destroys the views still registered; the
        /// engine itself goes with its holder.
        /// </summary>
        public unsafe void Release()
        {
            if (m_MessageFilter != null)
            {
                m_MessageFilter.Dispose();
                m_MessageFilter = null;
            }
            if (m_pVidEngine != null)
            {
                foreach (NXVideoView view in VidViews.ToArray())
                {
                    NXVideoView v = view;
                    DestoryView(ref v);
                }
                m_pVidEngine = null;
            }
        }
    }
}
