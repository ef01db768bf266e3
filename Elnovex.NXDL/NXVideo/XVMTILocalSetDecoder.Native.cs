using System;
using System.Collections.Generic;

namespace Elnovex.NXDL.NXVideo
{
    public unsafe partial class XVMTILocalSetDecoder
    {
        /// <summary>
        /// Decode a VMTI local-set packet; its tags are then in TagList and its targets in
        /// GetTargetSeries. False for no VMTI packet or a wrong checksum.
        /// </summary>
        public Boolean Decode(Byte[] packet)
        {
            Boolean result = XDL.VD.XVMTILocalSetDecoder.Decode(m_pNativeDecoder, packet);
            m_LocalSet.Wrap(XDL.VD.XLocalSetDecoder.GetLocalSet((XDL.VD.XLocalSetDecoder*)m_pNativeDecoder));
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// The targets of the last packet decoded.
        /// </summary>
        public XVTarget[] GetTargetSeries()
        {
            List<XVTarget> targets = new List<XVTarget>();
            foreach (IntPtr t in XDL.VD.XVMTILocalSetDecoder.Targets(m_pNativeDecoder))
            {
                targets.Add(new XVTarget((XDL.VD.XVTarget*)t));
            }
            GC.KeepAlive(this);
            return targets.ToArray();
        }

        private void DisposeNative()
        {
            if (m_pNativeDecoder != null)
            {
                XDL.VD.XVMTILocalSetDecoder.Delete(m_pNativeDecoder);
                m_pNativeDecoder = null;
            }
            m_LocalSet.Wrap(null);
        }
    }
}
