using System;
using System.Runtime.InteropServices;
using Elnovex.XDL.VD;

namespace Elnovex.NXDL.NXVideo
{
    public partial class NXVideoTranscodeLayer
    {
        /// <summary>
        /// The file StartTranscoding writes to, until StopTranscoding. False without a native
        /// layer, for an empty URL, or while transcoding.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Open(string strURL)
        {
            bool result = m_pNativeLayer != null && XVideoTranscodeLayer.Open(m_pNativeLayer, strURL);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// The user codec for a tag: its bytes replace the tag's (none, or a null answer, leaves it).
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool MetadUserCodecInner(int tagID, byte* data, int size, Elnovex.XDL.XTagValueBuffer* result)
        {
            return XTagValueSet.CallUserCodec(UserCodec, tagID, data, size, result);
        }

        private unsafe void ReleaseNative()
        {
            if (m_pNativeLayer != null)
            {
                Module1.imp(m_pNativeLayer);
                m_VidView?.RemoveRenderLayer(this);
                Module1.delete(m_pNativeLayer, 560UL);
            }
            m_pNativeLayer = null;
            m_pLayerBase = null;
            DesignHelper.Free(ref gchUserCodecInner);
            DesignHelper.Free(ref m_gchDataPacket);
            DesignHelper.Free(ref gchMetadUpdateInner);
            ((IDisposable)m_LocalSet)?.Dispose();
            m_LocalSet = null;
        }
    }
}
