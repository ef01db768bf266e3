using System;
using System.Windows.Forms;

namespace Elnovex.NXDL.NGR
{
    /// <summary>
    /// A layer a view renders, placed on the view as a control. It holds its native layer and,
    /// while AutoDelete is set, deletes it when disposed; a view that takes the native layer over
    /// clears AutoDelete.
    /// </summary>
    public class NXRenderLayer : UserControl
    {
        protected IntPtr m_pLayer;

        public bool AutoDelete { get; set; } = true;

        /// <summary>
        /// Makes the native layer ready before a view adds it. A subclass that makes its native
        /// layer here overrides this; the base only reports whether a native layer is attached.
        /// </summary>
        public virtual bool Initialize()
        {
            return m_pLayer != IntPtr.Zero;
        }

        /// <summary>
        /// Attaches the native layer that a subclass made.
        /// </summary>
        protected virtual void InitLayer(IntPtr pLayer)
        {
            m_pLayer = pLayer;
        }

        public IntPtr GetLayerPtr()
        {
            return m_pLayer;
        }

        /// <summary>
        /// The native layer's address, which identifies it while it lives; 0 with no native layer.
        /// </summary>
        public long GetLayerID()
        {
            return m_pLayer.ToInt64();
        }

        protected override unsafe void Dispose(bool disposing)
        {
            if (AutoDelete && m_pLayer != IntPtr.Zero)
            {
                XDL.GR.Native.DeleteXRenderLayer((XDL.GR.XRenderLayer*)m_pLayer.ToPointer());
            }
            m_pLayer = IntPtr.Zero;
            base.Dispose(disposing);
        }
    }
}
