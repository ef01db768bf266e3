/*
 * Manages a native video engine and the views registered with it. AddView passes a view's window
 * handle to the engine through Module1.iju and stores the returned native view pointer on the
 * view. DestoryView undoes this through Module1.ijv. VidViews tracks which views are registered.
 * In DesignMode both calls return true without touching anything. Disposal calls Release, then
 * releases and deletes the engine handle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Elnovex.XDL;
using Elnovex.XDL.VD;
using Elnovex.NXDL;
using Elnovex.NXDL.NGR;
using Elnovex.NXDL.NSM;

namespace Elnovex.NXDL.NXVideo
{
    public partial class NXVideoEngine : IDisposable
    {
        public ArrayList VidViews;

        private unsafe Elnovex.XDL.fm* m_ppVidEngine;
        private unsafe XVideoEngine* m_pVidEngine;

        private NXVideoMessageFilter m_MessageFilter;

        private bool DesignMode;

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool AddView(ref NXVideoView view)
        {
            if (DesignMode)
            {
                return true;
            }

            if (m_pVidEngine == null)
            {
                return false;
            }

            // ArrayList.Contains compares by Equals, so adding an already registered view returns
            // false.
            if (VidViews.Contains(view))
            {
                GC.KeepAlive(this);
                return false;
            }

            // The view is listed before the native call. If Module1.iju returns null, the view
            // stays in VidViews with a null m_pVideoView, and a later AddView for it is refused as
            // a duplicate.
            VidViews.Add(view);

            int last = VidViews.Count - 1;
            NXVideoView nXVideoView = (NXVideoView)VidViews[last];
            HWND__* nativeHWND = (HWND__*)(void*)nXVideoView.GetHandle();
            XVideoView* ptr = Module1.iju(m_pVidEngine, nativeHWND);
            nXVideoView.m_pVideoView = ptr;

            if (null == ptr)
            {
                GC.KeepAlive(this);
                return false;
            }

            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool DestoryView(ref NXVideoView view)
        {
            if (DesignMode)
            {
                return true;
            }

            if (m_pVidEngine == null)
            {
                return false;
            }

            if (!VidViews.Contains(view))
            {
                GC.KeepAlive(this);
                return false;
            }

            // If the native removal fails, the view stays listed and keeps its pointer. Both are
            // cleared only after success.
            if (!Module1.ijv(m_pVidEngine, view.m_pVideoView))
            {
                GC.KeepAlive(this);
                return false;
            }

            view.m_pVideoView = null;
            VidViews.Remove(view);

            GC.KeepAlive(this);
            return true;
        }

        private void DisposeManaged()
        {
            ReleaseNative();
        }

        private unsafe void ReleaseNative()
        {
            Release();

            if (m_ppVidEngine != null)
            {
                Elnovex.XDL.fm* ptr = m_ppVidEngine;
                // The handle is released before its 8-byte holder is deleted. Nulling the field
                // makes a repeated Dispose skip this block.
                Module1.ReleaseEngineHandle(ptr);
                Module1.delete(ptr, 8uL);
                m_ppVidEngine = null;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            if (A_0)
            {
                DisposeManaged();
                return;
            }

            ReleaseNative();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
