/*
 * Carries the settings for a mask band: the band to mask, a polygon mode, a border smoothing
 * width, a blank value and a list of mask polygons. Every property is a plain get/set over its
 * field with no validation. The object is handed to XDMBandMask.SetInputParam, and disposal only
 * forwards to the base class.
 */
using System.Collections;
using System.Security;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Elnovex.NXDL.NCC;


namespace Elnovex.NXDL.NRS
{
    public class XBandParamMask : XBandParamBase
    {
        // Fields
        private XDMBand srcBand_;
        private eMaskPolygonMode maskPolygonMode_;
        /// <summary>
        /// Stored as given: zero and negative widths are accepted here.
        /// </summary>
        private int borderSmoothWidth_;
        private double blankValue_;
        /// <summary>
        /// This class never creates the list, so it stays null until ListMaskPolygon is set. Being
        /// an ArrayList, it does not restrict what element types are added.
        /// </summary>
        private ArrayList listMaskPolygon_;

        // Methods
        private void DisposeUnmanaged()
        {
        }

        private void DisposeManaged()
        {
        }

        // Properties
        public XDMBand SrcBand
        {
            get
            {
                return this.srcBand_;
            }
            set
            {
                this.srcBand_ = value;
            }
        }

        public eMaskPolygonMode MaskPolygonMode
        {
            get
            {
                return this.maskPolygonMode_;
            }
            set
            {
                this.maskPolygonMode_ = value;
            }
        }

        public int BorderSmoothWidth
        {
            get
            {
                return this.borderSmoothWidth_;
            }
            set
            {
                this.borderSmoothWidth_ = value;
            }
        }

        public double BlankValue
        {
            get
            {
                return this.blankValue_;
            }
            set
            {
                this.blankValue_ = value;
            }
        }

        public ArrayList ListMaskPolygon
        {
            // Returns the live list, so items added through the getter change what this object
            // holds.
            get
            {
                return this.listMaskPolygon_;
            }
            set
            {
                this.listMaskPolygon_ = value;
            }
        }

        /// <summary>
        /// The base Dispose runs in finally with the same flag even if the empty hook throws.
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
