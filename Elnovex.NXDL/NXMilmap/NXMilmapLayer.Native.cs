using System;

namespace Elnovex.NXDL.NXMilmap
{
    public partial class NXMilmapLayer
    {
        /// <summary>
        /// Makes the native bridge that calls the layer's Inner callbacks, once, before a view
        /// adds the layer. A designer gets none.
        /// </summary>
        public override unsafe bool Initialize()
        {
            if (Xfn.DesignMode)
                return false;

            if (m_pLayer2 == null)
            {
                m_pLayer2 = NXMilmapLayerBridge.New(OnClearInner, OnRenderInner, OnOrthoRenderInner, OnWndProcInner);
                InitLayer(new IntPtr(m_pLayer2));
            }
            GC.KeepAlive(this);
            return m_pLayer2 != null;
        }
    }
}
