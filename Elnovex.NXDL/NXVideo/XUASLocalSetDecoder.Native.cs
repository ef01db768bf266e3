/*
 * Frees the native UAS local-set decoder and leaves the local set wrapping nothing.
 */
namespace Elnovex.NXDL.NXVideo
{
    public unsafe partial class XUASLocalSetDecoder
    {
        private void DisposeNative()
        {
            if (m_pNativeDecoder != null)
            {
                XDL.VD.XUASLocalSetDecoder.Delete(m_pNativeDecoder);
                m_pNativeDecoder = null;
                // Cleared with the decoder, not freed separately.
                m_pNativeOntology = null;
            }
            m_LocalSet.Wrap(null);
        }
    }
}
