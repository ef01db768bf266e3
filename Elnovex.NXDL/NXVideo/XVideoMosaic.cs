namespace Elnovex.NXDL.NXVideo
{
    /// <summary>
    /// The mosaic processor of a mosaic layer; the layer owns the native mosaic.
    /// </summary>
    public class XVideoMosaic
    {
        private unsafe Elnovex.XDL.VD.XVideoMosaic* m_pMosaic;

        public unsafe XVideoMosaic(Elnovex.XDL.VD.XVideoMosaic* pMosaic)
        {
            m_pMosaic = pMosaic;
        }
    }
}
