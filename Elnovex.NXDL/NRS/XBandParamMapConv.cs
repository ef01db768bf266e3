/*
 * Holds the inputs for reprojecting one source band: the output spatial reference, a resampling
 * method, a blank value, the output pixel sizes and the UseWCFlag switch. Each settable property
 * stores its value unchanged, with no validation. WarpMethod has only a getter, and within this
 * class its field keeps the enum's default value.
 */
namespace Elnovex.NXDL.NRS
{
    public class XBandParamMapConv : XBandParamBase
    {
        private XDMBand m_pSrcBand;

        private eResampleMethod m_eResampleMethod;

        private double m_dBlankValue;

        private bool m_bUseWCFlag;

        private eWarpMethod m_eWarpMethod;

        /// <summary>
        /// Both pixel sizes default to 0.0 and are not checked for sign or zero here.
        /// </summary>
        private double m_dPixelSizeX;

        private double m_dPixelSizeY;

        /// <summary>
        /// OutSR may be left null. Nothing in this class requires it to be set before the object is
        /// handed to XDMBandMapConv.
        /// </summary>
        private Elnovex.NXDL.NCC.XSpatialReference m_OutSR;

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

        public eResampleMethod ResampleMethod
        {
            get
            {
                return this.m_eResampleMethod;
            }
            set
            {
                this.m_eResampleMethod = value;
            }
        }

        public double BlankValue
        {
            get
            {
                return this.m_dBlankValue;
            }
            set
            {
                this.m_dBlankValue = value;
            }
        }

        public bool UseWCFlag
        {
            get
            {
                return this.m_bUseWCFlag;
            }
            set
            {
                this.m_bUseWCFlag = value;
            }
        }

        public eWarpMethod WarpMethod => this.m_eWarpMethod;

        public double PixelSizeX
        {
            get
            {
                return this.m_dPixelSizeX;
            }
            set
            {
                this.m_dPixelSizeX = value;
            }
        }

        public double PixelSizeY
        {
            get
            {
                return this.m_dPixelSizeY;
            }
            set
            {
                this.m_dPixelSizeY = value;
            }
        }

        public Elnovex.NXDL.NCC.XSpatialReference OutSR
        {
            get
            {
                return this.m_OutSR;
            }
            set
            {
                this.m_OutSR = value;
            }
        }

        /// <summary>
        /// Only base disposal runs here. The source band and OutSR are not disposed by this object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
