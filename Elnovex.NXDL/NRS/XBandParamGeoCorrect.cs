/*
 * Holds the inputs for geometrically correcting one source band: a resampling method, control
 * point sets, a blank value and the output pixel sizes. Each settable property stores its value
 * unchanged. WarpMethod has only a getter, and within this class its field keeps the enum's
 * default value.
 */
namespace Elnovex.NXDL.NRS
{
    public class XBandParamGeoCorrect : XBandParamBase
    {
        private XDMBand m_pSrcBand;

        private eResampleMethod m_eResampleMethod;

        private eWarpMethod m_eWarpMethod;

        private XGCPSets m_GcpSets;

        /// <summary>
        /// The blank value and both pixel sizes are plain doubles that default to 0.0. They get no
        /// sign or zero check, so a caller has to set them before use unless 0 is intended.
        /// </summary>
        private double m_dBlankValue;

        private double m_dPixelSizeX;

        private double m_dPixelSizeY;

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

        public eWarpMethod WarpMethod => this.m_eWarpMethod;

        public XGCPSets GcpSets
        {
            get
            {
                return this.m_GcpSets;
            }
            set
            {
                this.m_GcpSets = value;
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

        /// <summary>
        /// Only base disposal runs here. The source band and the control point sets are not
        /// disposed by this object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }
    }
}
