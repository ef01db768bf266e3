/*
 * Wraps a native Milmap engine and scale source behind managed calls, and keeps the managed
 * NXMilmapView objects it tracks in m_MapViews. Scale queries forward to the scale source and
 * return a neutral value (false, -1 or 0) when no source is set. DestoryView deletes a view
 * natively before it clears the view's native pointer and drops the view from the list.
 * SetMilmapSource pushes a new source to every view that still has a native pointer and then
 * re-centres that view on the scale and position held in its draw args.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Elnovex.XDL;
using Elnovex.XDL.GR;
using Elnovex.XDL.MILMAP;

namespace Elnovex.NXDL.NXMilmap
{
    public   partial class NXMilmapEngine : IDisposable
    {
        /// <summary>
        /// DestoryView acts only on views found here, and SetMilmapSource walks this list.
        /// </summary>
        public ArrayList m_MapViews;
        private unsafe XMilmapEngine* m_pMapEngine;
        private unsafe XMilmapScaleSource* m_pSource;
        private NXMilmapMessageFilter m_MessageFilter;
        private bool DesignMode;

        /// <summary>
        /// In design mode it returns true without touching anything, and a view not in m_MapViews
        /// returns false. If the native DeleteView fails, the managed view keeps its pointer and
        /// stays in the list; only after success is the pointer zeroed and the view removed.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool DestoryView(ref NXMilmapView view)
        {
            if (DesignMode)
            {
                return true;
            }
            if (m_pMapEngine == null)
            {
                return false;
            }
            if (!m_MapViews.Contains(view))
            {
                GC.KeepAlive(this);
                return false;
            }
            IntPtr nativePtr = view.GetNativePtr();
            XMilmapView* ptr = (XMilmapView*)nativePtr.ToPointer();
            if (!m_pMapEngine->DeleteView(ptr))
            {
                GC.KeepAlive(this);
                return false;
            }
            // The zeroed pointer marks the view as deleted; SetMilmapSource, for example, skips
            // views whose native pointer is null.
            IntPtr nativePtrView = default(IntPtr);
            view.SetNativePtrView(nativePtrView);
            m_MapViews.Remove(view);
            GC.KeepAlive(this);
            return true;
        }
        /// <summary>
        /// Returns false when no scale source is set; otherwise the source decides whether
        /// nScaleIndex is usable.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsScaleUsable(int nScaleIndex)
        {
            XMilmapScaleSource* ptr = m_pSource;
            if (ptr == null)
            {
                return false;
            }
            bool result = ptr->IsUsableScale(nScaleIndex);
            GC.KeepAlive(this);
            return result;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsPBPScaleUsable(int nScaleIndex)
        {
            XMilmapScaleSource* ptr = m_pSource;
            if (ptr == null)
            {
                return false;
            }
            bool result = ptr->IsUsablePBPScale(nScaleIndex);
            GC.KeepAlive(this);
            return result;
        }
        
        
        /// <summary>
        /// Returns -1 when no source is set; otherwise it returns the source's index for the scale
        /// with ID nID.
        /// </summary>
        public unsafe int FindScale(int nID)
        {
            XMilmapScaleSource* ptr = m_pSource;
            if (ptr == null)
            {
                return -1;
            }
            int result = ptr->FindScale(nID);
            GC.KeepAlive(this);
            return result;
        }
        public unsafe int GetNumOfScale()
        {
            XMilmapScaleSource* ptr = m_pSource;
            if (ptr == null)
            {
                return 0;
            }
            int result = ptr->GetNumOfScale();
            GC.KeepAlive(this);
            return result;
        }
        public unsafe int GetNumOfPBPScale()
        {
            XMilmapScaleSource* ptr = m_pSource;
            if (ptr == null)
            {
                return 0;
            }
            int result = ptr->GetNumOfPBPScale();
            GC.KeepAlive(this);
            return result;
        }

        ~NXMilmapEngine()
        {
            this.Dispose(false);
        }
        private void DisposeManaged()
        {
            ReleaseNative();
        }
        /// <summary>
        /// Both paths reach ReleaseNative; after an explicit Dispose, SuppressFinalize stops the
        /// finalizer from repeating the release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeManaged();
            }
            else
            {
                ReleaseNative();
            }
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
        

        /// <summary>
        /// Does nothing for a null source or a missing view list. Each view with a non-null native
        /// pointer gets the new source, and views cleared by DestoryView are skipped.
        /// </summary>
        protected unsafe void SetMilmapSource(XMilmapScaleSource* pSource)
        {
            ArrayList mapViews = m_MapViews;
            if (mapViews == null || pSource == null)
            {
                return;
            }
            int i = 0;
            while (i < mapViews.Count)
            {
                if (m_MapViews[i] != null)
                {
                    NXMilmapView nXMilmapView = (NXMilmapView)m_MapViews[i];
                    if (nXMilmapView.GetNativePtr().ToPointer() != null)
                    {
                        XMilmapView* ptr = (XMilmapView*)nXMilmapView.GetNativePtr().ToPointer();
                        // The scale index and centre are read before SetSource and then passed to
                        // SetGeoToCenter, so the view keeps its place across the switch. A view
                        // without draw args is centred on scale 0 at (0, 0).
                        if (nXMilmapView.GetDrawArgs() != null)
                        {
                            int scaleIndex = nXMilmapView.GetDrawArgs().ScaleIndex;
                            XVertex2d cenPt = nXMilmapView.GetDrawArgs().CenterPos;
                            cenPt.x = nXMilmapView.GetDrawArgs().CenterPos.x;
                            cenPt.y = nXMilmapView.GetDrawArgs().CenterPos.y;
                            ptr->SetSource(pSource);
                            nXMilmapView.SetGeoToCenter(scaleIndex, cenPt);
                        }
                        else
                        {
                            ptr->SetSource(pSource);
                            nXMilmapView.SetGeoToCenter(0, new XVertex2d(0.0, 0.0));
                        }
                    }
                }
                i++;
            }
            GC.KeepAlive(this);
        }
    }
}
