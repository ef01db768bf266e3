using System;
using System.Collections.Generic;

namespace Elnovex.NXDL.NXVideo
{
    public unsafe partial class XVMTILocalSetEncoder
    {
        /// <summary>
        /// Set the target series: the first nCount targets (all when nCount is negative).
        /// </summary>
        /// <returns>True if successful</returns>
        public Boolean SetTargetSeries(XVTarget[] targets, Int32 nCount)
        {
            int n = targets == null ? 0 : nCount < 0 ? targets.Length : Math.Min(nCount, targets.Length);
            List<IntPtr> natives = new List<IntPtr>();
            for (int i = 0; i < n; i++)
            {
                if (targets[i] != null)
                {
                    natives.Add((IntPtr)targets[i].ToNative());
                }
            }
            Boolean result = XDL.VD.XVMTILocalSetEncoder.SetTargetSeries(m_pNativeEncoder, natives);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// The VMTI local-set packet of the time stamp, frame size and targets set so far.
        /// </summary>
        public Byte[] GetPacket()
        {
            Byte[] packet = XDL.VD.XVMTILocalSetEncoder.GetPacket(m_pNativeEncoder);
            GC.KeepAlive(this);
            return packet;
        }

        private void DisposeNative()
        {
            if (m_pNativeEncoder != null)
            {
                XDL.VD.XVMTILocalSetEncoder.Delete(m_pNativeEncoder);
                m_pNativeEncoder = null;
            }
        }
    }
}
