/*
 * Carries the settings for an index-transform band: a source load file and a method choice. Both
 * are plain fields behind get/set properties that accept any value, null included. An instance is
 * handed to XDMBandIndexTransform.SetInputParam. Disposal does no local work and only forwards to
 * the base class.
 */
using System.Security;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Elnovex.NXDL.NCC;


namespace Elnovex.NXDL.NRS
{
    public class XBandParamIndexTransform : XBandParamBase
    {
        // Fields
        private XRSLoadFile srcFile_;
        private eIndexTransMethod indexTransMethod_;

        // Methods
        private void DisposeUnmanaged()
        {
        }

        private void DisposeManaged()
        {
        }

        // Properties
        public XRSLoadFile SrcFile
        {
            get
            {
                return this.srcFile_;
            }
            set
            {
                this.srcFile_ = value;
            }
        }

        public eIndexTransMethod IndexTransMethod
        {
            get
            {
                return this.indexTransMethod_;
            }
            set
            {
                this.indexTransMethod_ = value;
            }
        }

        /// <summary>
        /// Each branch runs its empty local hook and then, through finally, base.Dispose with the
        /// same flag. The base cleanup therefore still runs if a hook later gains code that throws.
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
