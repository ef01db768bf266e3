/*
 * Wraps a native UI image layer in a layer control. Outside design mode, the constructor allocates
 * and constructs the native layer in place and points both m_pNativeLayer and the base-class
 * pointer at it. The class keeps no managed resources of its own, so FN_Release is empty and
 * Dispose only forwards to the base class.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NXImage
{
    /// <summary>图层-影像图层</summary>
    [ToolboxItem(true)]
    public class NXImageLayerUI : NXImageLayer
    {
        internal unsafe XDL.IMAGE.XImageLayerUI* m_pNativeLayer;

        public unsafe NXImageLayerUI()
            : base()
        {
            bool b3 = false;
            try
            {
                lblName.Text = "UI Layer";
                this.Name = "NXImageLayerUI";
                if (DesignContext.DesignMode)
                {
                    GC.KeepAlive(this);
                    b3 = true;
                    return;
                }
                XDL.IMAGE.XImageLayerUI* ptr;
                // The same size is passed to XDL2.delete, which runs only if the native
                // constructor throws.
                XDL.IMAGE.XImageLayerUI* pMem = (XDL.IMAGE.XImageLayerUI*)XDL2.@new(528uL);
                bool flag = false;
                try
                {
                    if ((byte*)(void*)pMem != null)
                    {
                        ptr = NET_.NXDL_New_XImageLayerUI(pMem);
                        flag = true;
                    }
                    else
                    {
                        ptr = null;
                        flag = true;
                    }
                }
                finally
                {
                    if (!flag)
                    {
                        XDL2.delete((void*)pMem, 528uL);
                    }
                }
                m_pNativeLayer = ptr;
                m_pLayerBase = (XDL.IMAGE.XImageLayerBase*)ptr;
                b3 = true;
            }
            finally
            {
                // Reached only when construction threw; the base control is disposed before the
                // exception propagates.
                if (!b3)
                {
                    base.Dispose(true);
                }
            }
        }

        private void FN_Release()
        {
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool A_1)
        {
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
            base.Dispose(false);
        }
    }
}
