/*
 * Holds the inputs for sharpening: four input bands named R, G, B and N, a separate high band, a
 * sharpen type, a weight for the high band, a cut type, and an offset pair with a flag requesting
 * that the offset be calculated. Setters store values unchanged, so nothing here checks which
 * bands may be null for a given sharpen type. XDMBandImageSharpen takes an instance through
 * SetInputParam and hands it back from GetInputParam.
 */
namespace Elnovex.NXDL.NRS
{
    public class XBandParamImageSharpen : XBandParamBase
    {
        private XDMBand m_pBandInputR;

        private XDMBand m_pBandInputG;

        private XDMBand m_pBandInputB;

        private XDMBand m_pBandInputN;

        private XDMBand m_pBandHigh;

        private eImageSharpenType m_iImageSharpenType;

        /// <summary>
        /// WeightHigh is stored as given with no range check. Negative or very large values pass
        /// through unchanged.
        /// </summary>
        private double m_dWeightHigh;

        private eCompCutType m_eCutType;

        /// <summary>
        /// The request flag and the two offsets are independent fields. Setting the flag does not
        /// clear or change X_Offset or Y_Offset, and setting an offset does not clear the flag.
        /// </summary>
        private bool m_bRequestCalcOffset;

        /// <summary>
        /// X_Offset and Y_Offset read and write these two fields. Both default to 0.0 until they
        /// are assigned.
        /// </summary>
        private double m_low_x;

        private double m_low_y;

        public XDMBand SrcBandInputR
        {
            get
            {
                return this.m_pBandInputR;
            }
            set
            {
                this.m_pBandInputR = value;
            }
        }

        public XDMBand SrcBandInputG
        {
            get
            {
                return this.m_pBandInputG;
            }
            set
            {
                this.m_pBandInputG = value;
            }
        }

        public XDMBand SrcBandInputB
        {
            get
            {
                return this.m_pBandInputB;
            }
            set
            {
                this.m_pBandInputB = value;
            }
        }

        public XDMBand SrcBandInputN
        {
            get
            {
                return this.m_pBandInputN;
            }
            set
            {
                this.m_pBandInputN = value;
            }
        }

        public XDMBand SrcBandHigh
        {
            get
            {
                return this.m_pBandHigh;
            }
            set
            {
                this.m_pBandHigh = value;
            }
        }

        public eImageSharpenType ImageSharpenType
        {
            get
            {
                return this.m_iImageSharpenType;
            }
            set
            {
                this.m_iImageSharpenType = value;
            }
        }

        public double WeightHigh
        {
            get
            {
                return this.m_dWeightHigh;
            }
            set
            {
                this.m_dWeightHigh = value;
            }
        }

        public eCompCutType CutType
        {
            get
            {
                return this.m_eCutType;
            }
            set
            {
                this.m_eCutType = value;
            }
        }

        public bool CalcOffset_Request
        {
            get
            {
                return this.m_bRequestCalcOffset;
            }
            set
            {
                this.m_bRequestCalcOffset = value;
            }
        }

        public double X_Offset
        {
            get
            {
                return this.m_low_x;
            }
            set
            {
                this.m_low_x = value;
            }
        }

        public double Y_Offset
        {
            get
            {
                return this.m_low_y;
            }
            set
            {
                this.m_low_y = value;
            }
        }

        /// <summary>
        /// Only base disposal runs here. None of the five bands this object references is disposed
        /// by it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
