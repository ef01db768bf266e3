namespace Elnovex.NXDL.NXVideo
{
    public unsafe partial class XVMTILocalSetDecoder
    {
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
