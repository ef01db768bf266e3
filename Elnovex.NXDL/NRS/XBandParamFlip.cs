/*
 * Holds the inputs for a flip operation: one source band and a flip direction. Both are stored
 * exactly as set, with no checks, so a null band is accepted.
 */
namespace Elnovex.NXDL.NRS
{
    public class XBandParamFlip : XBandParamBase
    {
        private XDMBand m_pSrcBand;

        private eFlipDirection m_eFlipDirection;

        public XDMBand SrcBand
        {
            get
            {
                return this.m_pSrcBand;
            }
            set
            {
                this.m_pSrcBand = value;
            }
        }

        public eFlipDirection Direction
        {
            get
            {
                return this.m_eFlipDirection;
            }
            set
            {
                this.m_eFlipDirection = value;
            }
        }

        /// <summary>
        /// Only base disposal runs here. The source band it refers to is not disposed by this
        /// object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
