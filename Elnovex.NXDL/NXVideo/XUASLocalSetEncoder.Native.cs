using System;

namespace Elnovex.NXDL.NXVideo
{
    public unsafe partial class XUASLocalSetEncoder
    {
        /// <summary>
        /// Puts the bytes in the local set under the tag (bUserDefined: the native form's flag,
        /// false for defined tags; the bytes are kept as given either way).
        /// </summary>
        private Boolean SetTagItem(Int32 tagID, Byte[] value, Boolean bUserDefined)
        {
            Boolean result = XDL.VD.XUASLocalSetEncoder.SetTagItem(m_pNativeEncoder, tagID, value);
            GC.KeepAlive(this);
            return result;
        }

        private bool MetadUserCodecInner(int tagID, byte* data, int size, XDL.XTagValueBuffer* result)
        {
            return XTagValueSet.CallUserCodec(OnUserCodec, tagID, data, size, result);
        }

        /// <summary>
        /// The local-set packet of the tags set so far, with the version and checksum.
        /// </summary>
        public Byte[] GetPacket()
        {
            Byte[] packet = XDL.VD.XUASLocalSetEncoder.GetPacket(m_pNativeEncoder);
            GC.KeepAlive(this);
            return packet;
        }

        private void DisposeNative()
        {
            if (m_pNativeEncoder != null)
            {
                XDL.VD.XUASLocalSetEncoder.Delete(m_pNativeEncoder);
                m_pNativeEncoder = null;
            }
        }
    }
}
