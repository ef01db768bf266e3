/*
 * Carries the settings for a land-cover-to-GIS band: three source bands held as R, G and B, plus a
 * land-cover type. The properties store and return the given references unchanged, with no null
 * check. Nothing checks that the three bands agree in size or origin, so the band wrapper that
 * receives this object through SetInputParam sees whatever was set last. Disposal only forwards to
 * the base class.
 */
using System.Security;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Elnovex.NXDL.NCC;


namespace Elnovex.NXDL.NRS
{
    /// <summary>
    /// The band properties keep references to the caller's XDMBand objects, so disposing one of
    /// them elsewhere affects what this object holds too.
    /// </summary>
    public class XBandParamLandCover2GIS : XBandParamBase
    {
        // Fields
        private XDMBand bandR_;
        private XDMBand bandG_;
        private XDMBand bandB_;
        private eLandCoverType landCoverType_;

        // Methods
        private void DisposeUnmanaged()
        {
        }

        private void DisposeManaged()
        {
        }

        // Properties
        public XDMBand BandR
        {
            get
            {
                return this.bandR_;
            }
            set
            {
                this.bandR_ = value;
            }
        }

        public XDMBand BandG
        {
            get
            {
                return this.bandG_;
            }
            set
            {
                this.bandG_ = value;
            }
        }

        public XDMBand BandB
        {
            get
            {
                return this.bandB_;
            }
            set
            {
                this.bandB_ = value;
            }
        }

        public eLandCoverType LandCoverType
        {
            get
            {
                return this.landCoverType_;
            }
            set
            {
                this.landCoverType_ = value;
            }
        }

        /// <summary>
        /// The base Dispose runs in finally with the same flag, whether or not the empty hook
        /// throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.DisposeManaged();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    this.DisposeUnmanaged();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }
}
