/*
 * Holds the inputs for fusing two bands: both source bands, a fusion type, four source subset
 * bounds and a subset level. Every setter stores its value unchanged, so nothing here enforces the
 * order or range of the bounds, such as X1 being below X2. Whatever reads them has to handle that.
 * The object only carries data and runs nothing itself.
 */
namespace Elnovex.NXDL.NRS
{
    public class XBandParamFusion : XBandParamBase
    {
        /// <summary>
        /// The two sources are kept in separate fields. Nothing here checks that they differ or
        /// that either one is non-null.
        /// </summary>
        private XDMBand m_pSrcBand1;

        private XDMBand m_pSrcBand2;

        private eFusionType m_eFusionType;

        /// <summary>
        /// The four subset bounds are independent ints that default to 0. If they are never set,
        /// the subset runs from 0 to 0 on both axes.
        /// </summary>
        private int m_iSubsetX1Src;

        private int m_iSubsetX2Src;

        private int m_iSubsetY1Src;

        private int m_iSubsetY2Src;

        private int m_iSubsetLevelSub;

        public XDMBand SrcBand1
        {
            get
            {
                return this.m_pSrcBand1;
            }
            set
            {
                this.m_pSrcBand1 = value;
            }
        }

        public XDMBand SrcBand2
        {
            get
            {
                return this.m_pSrcBand2;
            }
            set
            {
                this.m_pSrcBand2 = value;
            }
        }

        public eFusionType FusionType
        {
            get
            {
                return this.m_eFusionType;
            }
            set
            {
                this.m_eFusionType = value;
            }
        }

        public int SubsetX1Src
        {
            get
            {
                return this.m_iSubsetX1Src;
            }
            set
            {
                this.m_iSubsetX1Src = value;
            }
        }

        public int SubsetX2Src
        {
            get
            {
                return this.m_iSubsetX2Src;
            }
            set
            {
                this.m_iSubsetX2Src = value;
            }
        }

        public int SubsetY1Src
        {
            get
            {
                return this.m_iSubsetY1Src;
            }
            set
            {
                this.m_iSubsetY1Src = value;
            }
        }

        public int SubsetY2Src
        {
            get
            {
                return this.m_iSubsetY2Src;
            }
            set
            {
                this.m_iSubsetY2Src = value;
            }
        }

        public int SubsetLevelSub
        {
            get
            {
                return this.m_iSubsetLevelSub;
            }
            set
            {
                this.m_iSubsetLevelSub = value;
            }
        }

        /// <summary>
        /// Only base disposal runs here. Neither source band is disposed by this object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
