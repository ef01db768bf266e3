using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Elnovex.XDL.MILMAP;

namespace Elnovex.NXDL.NXMilmap
{
    public partial class NXMilmapEngine
    {
        /// <summary>
        /// The engine the map views share (NXMilmapView makes it with its first view), its scale
        /// source and the message filter that hands it wheel and key messages. A designer gets no
        /// native engine.
        /// </summary>
        public unsafe NXMilmapEngine()
        {
            DesignMode = Xfn.DesignMode;
            m_MapViews = new ArrayList();
            if (!DesignMode)
            {
                m_pMapEngine = XMilmapEngine.New();
                m_pSource = m_pMapEngine->GetSource();
                m_MessageFilter = new NXMilmapMessageFilter();
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Gives the view a native view on its window, with its grid layer, showing the engine's
        /// scale source. False with no native engine or for a view already added.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool AddView(ref NXMilmapView view)
        {
            if (m_pMapEngine == null || view == null || m_MapViews.Contains(view))
                return false;

            XMilmapView* p = m_pMapEngine->CreateView((NativeWindowHandle*)view.GetHandle().ToPointer());
            if (p == null)
            {
                GC.KeepAlive(this);
                return false;
            }
            p->SetSource(m_pSource);
            view.SetNativePtrView(new IntPtr(p));
            view.SetNativePtrGridLayer(new IntPtr(p->GetGridLayer()));
            m_MapViews.Add(view);
            GC.KeepAlive(this);
            return true;
        }

        /// <summary>
        /// The native engine sees a message for one of its views first: wheel and key messages go
        /// to the view's bridge, and the view zooms on the wheel when the host's handler lets it.
        /// True when the message is done with and goes no further.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool PreTranslateMessage(ref Message msg)
        {
            if (m_pMapEngine == null)
                return false;

            bool ret = m_pMapEngine->PreTranslateMessage((NativeWindowHandle*)msg.HWnd.ToPointer(),
                (uint)msg.Msg, (ulong)msg.WParam.ToInt64(), msg.LParam.ToInt64());
            GC.KeepAlive(this);
            return ret;
        }

        private unsafe void ReleaseNative()
        {
            if (m_MessageFilter != null)
            {
                m_MessageFilter.Dispose();
                m_MessageFilter = null;
            }
            if (m_pMapEngine != null)
            {
                XMilmapEngine.Delete(m_pMapEngine);
                m_pMapEngine = null;
                m_pSource = null;
            }
        }
    }
}
