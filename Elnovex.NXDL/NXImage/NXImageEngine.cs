/*
 * Keeps a list of NXImageView objects and registers each one with a native image engine through
 * Module1.edh, storing the returned native view pointer on the view. DestoryView unregisters a
 * view through edg and then drops it from the list. Both methods return true at once in design
 * mode and false when there is no native engine. Dispose and the finalizer both end in
 * ReleaseUnmanaged.
 */
using System;
using System.Collections;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

using Elnovex.NXDL.NGR;

namespace Elnovex.NXDL.NXImage
{
    public partial class NXImageEngine : IDisposable
    {
        /// <summary>
        /// ArrayList.Contains compares entries with Equals, and that check is used to reject
        /// duplicates.
        /// </summary>
        private ArrayList m_ImageViews = new ArrayList();

        /// <summary>
        /// A null engine pointer makes both view methods return false.
        /// </summary>
        unsafe private Elnovex.XDL.IMAGE.XImageEngine* m_pImageEngine;

        private NXImageMessageFilter m_MessageFilter;
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool AddImageView(ref NXImageView view)
        {
            if (DesignMode)
                return true;

            if (m_pImageEngine == null)
                return false;

            if (m_ImageViews.Contains(view))
            {
                GC.KeepAlive(this);
                return false;
            }

            // The view is listed before native registration, so it stays in the list with a null
            // native pointer if edh returns null.
            m_ImageViews.Add(view);

            // m_pImageView의 위치전달.................

            Elnovex.XDL.IMAGE.XImageView* pView; 

            // Reads back the element just added, which is the same view that was passed in.
            NXImageView newView = (NXImageView)m_ImageViews[m_ImageViews.Count - 1];

            NativeWindowHandle* handle = (NativeWindowHandle*)(void*)(IntPtr)newView.GetHandle();

            pView = Module1.edh(m_pImageEngine, handle);
            newView.m_pImageView = pView;

            if(pView == null)
            {
                GC.KeepAlive(this);
                return false;
            }

            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool DestoryView(ref NXImageView view)
        {
            if (DesignMode)
                return true;

            if (m_pImageEngine == null)
                return false;

            if (!m_ImageViews.Contains(view))
            {
                GC.KeepAlive(this);
                return false;
            }

            // Native removal comes first; if it fails, the view stays listed and keeps its
            // pointer.
            if (!Module1.edg(m_pImageEngine, view.m_pImageView))
            {
                GC.KeepAlive(this);
                return false;
            }

            view.m_pImageView = null;

            m_ImageViews.Remove(view);

            GC.KeepAlive(this);
            return true;
        }

        ~NXImageEngine()
        {
            Dispose(false);
        }

        private void ReleaseManaged()
        {
            ReleaseUnmanaged();
        }

        // Overloaded Dispose.
        [HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                ReleaseUnmanaged();
            else
                ReleaseUnmanaged();
        }

        public void Dispose()
        {
            Dispose(/*disposing*/true);
            // Stops the finalizer from repeating the release after an explicit Dispose.
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        private bool DesignMode = false;
    }
}
