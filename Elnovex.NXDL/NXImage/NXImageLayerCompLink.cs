/*
 * Wraps a native comp-link image layer in a layer control. Outside design mode, the constructor
 * allocates and builds the native layer in place and stores it both as the typed pointer and as
 * the base-class layer pointer. It also wraps the two pointers returned by the
 * GetXDLCompManager1/2 native calls in managed NRS.XDMCompManager objects. Most other members
 * forward to NET_ functions through m_pNativeLayer, followed by GC.KeepAlive(this) so the control
 * stays reachable until the native call returns. Dispose drops the two manager wrappers before the
 * base class finishes the teardown.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NXImage
{
    /// <summary>图层-影像图层</summary>
    /// <remarks>链接图层</remarks>
    [ToolboxItem(true)]
    public class NXImageLayerCompLink : NXImageLayer
    {
        /// <summary>
        /// Null in design mode or when the raw allocation returned null; the members that check it
        /// return a default instead of calling native code.
        /// </summary>
        internal unsafe XDL.IMAGE.XImageLayerCompLink* m_pNativeLayer;
        /// <summary>
        /// Set once in the constructor and cleared on Dispose, so the getters return null in design
        /// mode and after disposal.
        /// </summary>
        private NRS.XDMCompManager m_XDLCompManager1 = null;
        private NRS.XDMCompManager m_XDLCompManager2 = null;

        public unsafe NXImageLayerCompLink()
            : base()
        {
            // Stays false if any step below throws, so the outer finally disposes the partly built
            // control; every normal exit, including the design-mode return, sets it first.
            bool b4 = false;
            try
            {
                lblName.Text = "CompLink Layer";
                this.Name = "NXImageLayerCompLink";
                // In the designer no native layer is created, leaving m_pNativeLayer and both
                // manager wrappers null.
                if (DesignContext.DesignMode)
                {
                    GC.KeepAlive(this);
                    b4 = true;
                    return;
                }
                XDL.IMAGE.XImageLayerCompLink* ptr;
                // Raw storage is obtained first and the native constructor runs in place on it;
                // the size here must equal the one passed to XDL2.delete below.
                XDL.IMAGE.XImageLayerCompLink* pMem = (XDL.IMAGE.XImageLayerCompLink*)XDL2.@new(3616uL);
                // b is set on both branches, so the finally frees pMem only when
                // NXDL_New_XImageLayerCompLink throws; once that call returns, the constructed
                // layer owns the memory.
                bool b = false;
                try
                {
                    if ((byte*)(void*)pMem != null)
                    {
                        ptr = NET_.NXDL_New_XImageLayerCompLink(pMem);
                        b = true;
                    }
                    else
                    {
                        // A null allocation leaves the layer pointer null, so the members that
                        // null-check take their default paths.
                        ptr = null;
                        b = true;
                    }
                }
                finally
                {
                    if (!b)
                    {
                        XDL2.delete((void*)pMem, 3616uL);
                    }
                }
                m_pNativeLayer = ptr;
                // The base class reaches the same native object through m_pLayerBase, so both
                // fields must refer to one layer.
                m_pLayerBase = (XDL.IMAGE.XImageLayerBase*)ptr;
                // Both manager pointers are read from the layer just built, and only then wrapped,
                // so each wrapper refers to this layer's manager.
                XDL.RS.XDMCompManager* pNative = NET_.NXDL_XImageLayerCompLink_GetXDLCompManager1((XDL.IMAGE.XImageLayerCompLink*)(void*)ptr);
                XDL.RS.XDMCompManager* pNative2 = NET_.NXDL_XImageLayerCompLink_GetXDLCompManager2((XDL.IMAGE.XImageLayerCompLink*)m_pNativeLayer);
                m_XDLCompManager1 = new NRS.XDMCompManager(new IntPtr(pNative));
                m_XDLCompManager2 = new NRS.XDMCompManager(new IntPtr(pNative2));
                // Keeps the control reachable until the native calls above are done with its
                // fields.
                GC.KeepAlive(this);
                b4 = true;
            }
            finally
            {
                // Reached only when an exception escaped; base.Dispose(true) releases what the
                // base constructor set up before the exception propagates.
                if (!b4)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Cleanup for the disposing path; it does exactly what FN_Release1 does.
        /// </summary>
        private void FN_Release()
        {
            FN_Release1();
        }

        private void FN_Release1()
        {
            // Only the managed references are dropped; no native function is called here.
            m_XDLCompManager1 = null;
            m_XDLCompManager2 = null;
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool A_1)
        {
            // Both branches clear the wrappers and reach base.Dispose inside a finally, so a
            // failure in the release step cannot skip the base teardown; true is forwarded on the
            // disposing path, false otherwise.
            if (A_1)
            {
                try
                {
                    FN_Release();
                }
                finally
                {
                    base.Dispose(true);
                }
                return;
            }
            try
            {
                FN_Release1();
            }
            finally
            {
                base.Dispose(false);
            }
        }

        /// <summary>
        /// Returns the wrapper built in the constructor, or null in design mode and after Dispose.
        /// </summary>
        public NRS.XDMCompManager GetXDLCompManager1()
        {
            return m_XDLCompManager1;
        }

        public NRS.XDMCompManager GetXDLCompManager2()
        {
            return m_XDLCompManager2;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool ZoomFit()
        {
            bool retValue = false;
            // The native result is returned unchanged.
            retValue = NET_.NXDL_XImageLayerCompLink_ZoomFit((XDL.IMAGE.XImageLayerCompLink*)(void*)m_pNativeLayer);
            GC.KeepAlive(this);
            return retValue;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SetComp1Front()
        {
            // Without a native layer nothing is called and false is returned; otherwise the result
            // is true once the native call returns.
            if ((XDL.IMAGE.XImageLayerCompLink*)m_pNativeLayer == null)
            {
                return false;
            }
            NET_.NXDL_XImageLayerCompLink_SetComp1Front((XDL.IMAGE.XImageLayerCompLink*)(void*)m_pNativeLayer);
            GC.KeepAlive(this);
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SetComp2Front()
        {
            if ((XDL.IMAGE.XImageLayerCompLink*)m_pNativeLayer == null)
            {
                return false;
            }
            NET_.NXDL_XImageLayerCompLink_SetComp2Front((XDL.IMAGE.XImageLayerCompLink*)(void*)m_pNativeLayer);
            GC.KeepAlive(this);
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Lock()
        {
            bool retValue = false;
            // Returns the native result unchanged; UnLock below is the matching call.
            retValue = NET_.NXDL_XImageLayerCompLink_Lock((XDL.IMAGE.XImageLayerCompLink*)m_pNativeLayer);
            GC.KeepAlive(this);
            return retValue;
        }


        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool UnLock()
        {
            bool retValue = false;
            retValue = NET_.NXDL_XImageLayerCompLink_UnLock((XDL.IMAGE.XImageLayerCompLink*)m_pNativeLayer);
            GC.KeepAlive(this);
            return retValue;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool EnableCache([MarshalAs(UnmanagedType.U1)] bool bEnable)
        {
            // Returns false when no native layer exists, else the native EnableCache result.
            if ((XDL.IMAGE.XImageLayerCompLink*)m_pNativeLayer != null)
            {
                bool bRet1Comp = false;
                bRet1Comp = NET_.NXDL_XImageLayerCompLink_EnableCache((XDL.IMAGE.XImageLayerCompLink*)(void*)m_pNativeLayer, bEnable);
                GC.KeepAlive(this);
                return bRet1Comp;
            }
            else
            {
                GC.KeepAlive(this);
                return false;
            }
        }

        /// <summary>
        /// Reads and writes the same native swipe mode as SwipeMode, converting by ordinal, so
        /// Horizontal and Vertical must stay at 0 and 1 in both enums for the casts to line up;
        /// without a native layer the getter returns Horizontal and the setter does nothing.
        /// </summary>
        [Browsable(true)]
        [Category("Link way")]
        public unsafe eLayoutMode LayoutMode //0 - Horizontal, 1 - Vertical
        {
            get
            {
                if ((XDL.IMAGE.XImageLayerCompLink*)m_pNativeLayer == null)
                {
                    return eLayoutMode.Horizontal;
                }
                eSwipeMode xSwipeMode = (eSwipeMode)NET_.NXDL_XImageLayerCompLink_GetSwipeMode((XDL.IMAGE.XImageLayerCompLink*)m_pNativeLayer);
                GC.KeepAlive(this);
                return (eLayoutMode)xSwipeMode;
            }
            set
            {
                if ((XDL.IMAGE.XImageLayerCompLink*)m_pNativeLayer != null)
                {
                    XDL.IMAGE.XImageLayerCompLink.eSwipeMode xSwipeMode = (XDL.IMAGE.XImageLayerCompLink.eSwipeMode)value;
                    NET_.NXDL_XImageLayerCompLink_SetSwipeMode((XDL.IMAGE.XImageLayerCompLink*)m_pNativeLayer, xSwipeMode);
                }
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Values are cast to and from the native swipe mode by number, so the member order must
        /// not change.
        /// </summary>
        public enum eLayoutMode
        {
            Horizontal,
            Vertical
        }

        public enum eSwipeMode
        {
            Horizontal,
            Vertical
        }

        /// <summary>
        /// Backed by the same native value as LayoutMode, so setting either property changes what
        /// both report.
        /// </summary>
        public unsafe eSwipeMode SwipeMode //0 - Horizontal, 1 - Vertical
        {
            get
            {
                if ((XDL.IMAGE.XImageLayerCompLink*)m_pNativeLayer == null)
                {
                    return eSwipeMode.Horizontal;
                }
                eSwipeMode xSwipeMode = (eSwipeMode)NET_.NXDL_XImageLayerCompLink_GetSwipeMode((XDL.IMAGE.XImageLayerCompLink*)m_pNativeLayer);
                GC.KeepAlive(this);
                return (eSwipeMode)xSwipeMode;
            }
            set
            {
                if ((XDL.IMAGE.XImageLayerCompLink*)m_pNativeLayer != null)
                {
                    XDL.IMAGE.XImageLayerCompLink.eSwipeMode xSwipeMode = (XDL.IMAGE.XImageLayerCompLink.eSwipeMode)value;
                    NET_.NXDL_XImageLayerCompLink_SetSwipeMode((XDL.IMAGE.XImageLayerCompLink*)m_pNativeLayer, xSwipeMode);
                }
                GC.KeepAlive(this);
            }
        }

        public unsafe float FrontAlpha
        {
            get
            {
                // Without a native layer reads return 1 and writes are dropped; otherwise the
                // value passes to native code with no range check here.
                if ((XDL.IMAGE.XImageLayerCompLink*)m_pNativeLayer == null)
                {
                    return 1f;
                }
                float frontAlpha = NET_.NXDL_XImageLayerCompLink_GetFrontAlpha((XDL.IMAGE.XImageLayerCompLink*)m_pNativeLayer);
                GC.KeepAlive(this);
                return frontAlpha;
            }
            set
            {
                if ((XDL.IMAGE.XImageLayerCompLink*)m_pNativeLayer != null)
                {
                    NET_.NXDL_XImageLayerCompLink_SetFrontAlpha((XDL.IMAGE.XImageLayerCompLink*)m_pNativeLayer, value);
                }
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Write-only; ignored when no native layer exists.
        /// </summary>
        public unsafe bool ShowBoundary
        {
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if ((XDL.IMAGE.XImageLayerCompLink*)m_pNativeLayer != null)
                {
                    NET_.NXDL_XImageLayerCompLink_ShowBoundary((XDL.IMAGE.XImageLayerCompLink*)m_pNativeLayer, value);
                    GC.KeepAlive(this);
                }
            }
        }
    }
}
