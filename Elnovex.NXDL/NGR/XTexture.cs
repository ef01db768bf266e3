using System;

namespace Elnovex.NXDL.NGR
{
    /// <summary>
    /// Managed handle over a native texture; Release deletes the texture only when this wrapper
    /// owns it.
    /// </summary>
    public unsafe class XTexture : XResourceObject
    {
        public XTexture(IntPtr nativePtr, bool autoRelease)
        {
            m_pTexture = (XDL.GR.tagXTexture*)nativePtr.ToPointer();
            m_bAutoRelease = autoRelease;
        }

        /// <summary>
        /// Safe to call more than once: the pointer is cleared after the first call.
        /// </summary>
        public override void Release()
        {
            if (m_pTexture != null)
            {
                if (m_bAutoRelease)
                {
                    XDL.GR.Native.DeleteXTexture(m_pTexture);
                }
                m_pTexture = null;
            }
            GC.KeepAlive(this);
        }

        private XDL.GR.tagXTexture* m_pTexture;
        private bool m_bAutoRelease;
    }
}
