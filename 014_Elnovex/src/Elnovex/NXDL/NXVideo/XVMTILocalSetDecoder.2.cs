using System;

namespace Elnovex.NXDL.NXVideo
{
    public unsafe partial class XVMTILocalSetDecoder
    {
        /// <summary>
        /// Decodes a VMTI local-set packet; its tags are then in TagList.
        /// </summary>
        /// <returns>true on success</returns>
        public Boolean Decode(Byte[] packet)
        {
            Boolean result = XDL.VD.XLocalSetDecoder.Decode((XDL.VD.XLocalSetDecoder*)m_pNativeDecoder, packet);
            m_LocalSet.Wrap(XDL.VD.XLocalSetDecoder.GetLocalSet((XDL.VD.XLocalSetDecoder*)m_pNativeDecoder));
            GC.KeepAlive(this);
            return result;
        }

        private void DisposeNative()
        {
            if (m_pNativeDecoder != null)
            {
                XDL.VD.XLocalSetDecoder.Delete((XDL.VD.XLocalSetDecoder*)m_pNativeDecoder);
                m_pNativeDecoder = null;
            }
            m_LocalSet.Wrap(null);
        }
    }
}
