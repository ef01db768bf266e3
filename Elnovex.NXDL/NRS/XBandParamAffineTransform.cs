/*
 * Stores the settings for an affine resampling of one source band: the source band, a blank value,
 * a resampling method, a center point, offset, scale and rotation, plus optional X and Y warp
 * coefficient arrays and a flag to use them. Each property reads or writes its field directly with
 * no checks, so values stay exactly as given until a consumer reads them. Dispose calls an empty
 * hook and then the base Dispose with the same flag.
 */
namespace Elnovex.NXDL.NRS
{
    using Elnovex.NXDL;
    using System.Drawing;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Defaults are a null band and null coefficient arrays, 0.0 for the blank value, the zero enum
    /// value for the resample method, Point (0,0) for the center and false for UseWarpCoeff.
    /// </summary>
    public class XBandParamAffineTransform : XBandParamBase
    {
        private XDMBand m_srcBand;
        private double m_dblBlankValue;
        private eResampleMethod m_ResampleMethod;
        private Point m_ptCenter;
        private XVertex2d m_offset;
        private XVertex2d m_scale;
        private XAngle m_rotateAngle;
        private double[] m_arrWarpCoefX;
        private double[] m_arrWarpCoefY;
        private bool m_bUseCoefficient;

        private void OnGarbageCollected()
        {
        }
        
        private void OnDisposeCalled()
        {
        }

        public XDMBand SrcBand
        {
            get
            {
                return this.m_srcBand;
            }
            set
            {
                this.m_srcBand = value;
            }
        }

        public double BlankValue
        {
            get
            {
                return this.m_dblBlankValue;
            }
            set
            {
                this.m_dblBlankValue = value;
            }
        }

        public eResampleMethod Resamplemethod
        {
            get
            {
                return this.m_ResampleMethod;
            }
            set
            {
                this.m_ResampleMethod = value;
            }
        }

        /// <summary>
        /// Point is a struct, so the getter returns a copy. To change the center, assign a whole
        /// new Point.
        /// </summary>
        public System.Drawing.Point CenterPos
        {
            get
            {
                return this.m_ptCenter;
            }
            set
            {
                this.m_ptCenter = value;
            }
        }

        public XVertex2d Offset
        {
            get
            {
                return this.m_offset;
            }
            set
            {
                this.m_offset = value;
            }
        }

        public XVertex2d Scale
        {
            get
            {
                return this.m_scale;
            }
            set
            {
                this.m_scale = value;
            }
        }

        public XAngle RotateAngle
        {
            get
            {
                return this.m_rotateAngle;
            }
            set
            {
                this.m_rotateAngle = value;
            }
        }

        /// <summary>
        /// The array reference itself is stored, not a copy, so later writes through the caller's
        /// array are seen here too; WarpCoeffY behaves the same way.
        /// </summary>
        public double[] WarpCoeffX
        {
            get
            {
                return this.m_arrWarpCoefX;
            }
            set
            {
                this.m_arrWarpCoefX = value;
            }
        }

        public double[] WarpCoeffY
        {
            get
            {
                return this.m_arrWarpCoefY;
            }
            set
            {
                this.m_arrWarpCoefY = value;
            }
        }

        /// <summary>
        /// MarshalAs U1 makes this flag cross native calls as a single byte, the same as the other
        /// boolean properties in these parameter classes.
        /// </summary>
        public bool UseWarpCoeff
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_bUseCoefficient;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_bUseCoefficient = value;
            }
        }

        /// <summary>
        /// Each branch ends in a finally block, so base.Dispose runs with the same flag even if the
        /// hook throws. True is the explicit dispose path and false is the finalizer path.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing)
        {
            if (bDisposing)
            {
                try
                {
                    this.OnDisposeCalled();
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
                    this.OnGarbageCollected();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }
}
