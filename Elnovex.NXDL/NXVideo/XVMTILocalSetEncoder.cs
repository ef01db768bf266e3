using System;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NXVideo
{
    /// <summary>
    /// XVMTILocalSetEncoder is a class that encodes VMTI MISB standard files.
    /// </summary>
    public unsafe partial class XVMTILocalSetEncoder : IDisposable
    {
        private XDL.VD.XVMTILocalSetEncoder* m_pNativeEncoder;


        private Int32 m_nLSVersion;

        /// <summary>
        /// Constructor for XVMTILocalSetEncoder
        /// </summary>
        public XVMTILocalSetEncoder()
        {
            // The native VMTI encoder takes 240 bytes. The size given to delete must match this.
            XDL.VD.XVMTILocalSetEncoder* pMemory = (XDL.VD.XVMTILocalSetEncoder*)Module1.@new(240);
            XDL.VD.XVMTILocalSetEncoder* pEncoder = null;
            Boolean bConstructed = false;
            try
            {
                if (null != pMemory)
                {
                    pEncoder = XDL.VD.XVMTILocalSetEncoder.Construct(pMemory);
                }
                bConstructed = true;
            }
            finally
            {
                if (!bConstructed)
                    Module1.delete(pMemory, 240);
            }

            m_pNativeEncoder = pEncoder;
            // The version is fixed at construction; LSVersion has no setter.
            m_nLSVersion = XMISBVersions.DefaultVMTILSVer;

        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~XVMTILocalSetEncoder()
        {
            Dispose(false);
        }

        private void DisposeManaged()
        {
            DisposeNative();
        }
        
        //////////////////////////////////////////////////
        // properties

        /// <summary>
        /// Local set version
        /// </summary>
        public Int32 LSVersion
        {
            get
            {
                return m_nLSVersion;
            }
        }



        /// <summary>
        /// everything must have a timestamp
        /// </summary>
        /// <param name="time"></param>
        public void SetTimeStamp(UInt64 time)
        {

            XDL.VD.XVMTILocalSetEncoder.SetTimeStamp(m_pNativeEncoder, time);
            GC.KeepAlive(this);

        }

        /// <summary>
        /// Indicate the resolution of the video image.
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean SetFrameSize(UInt32 width, UInt32 height)
        {
            // Returns the native result; the trailing true is passed through unchanged.
            Boolean result = XDL.VD.XVMTILocalSetEncoder.SetFrameSize(m_pNativeEncoder, width, height, true);
            GC.KeepAlive(this);
            return (result);
        }

        /// <summary>
        /// Indicate the lat/lon at the center of the video image.
        /// </summary>
        /// <param name="lon">longitude</param>
        /// <param name="lat">latitude</param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean SetFrameCenter(Double lon, Double lat)
        {

            Boolean result = XDL.VD.XVMTILocalSetEncoder.SetFrameCenter(m_pNativeEncoder, lon, lat, 0.0);
            GC.KeepAlive(this);
            return (result);
        }


        /// <summary>
        /// Set the target series
        /// </summary>
        /// <param name="targets">Array of targets</param>
        /// <returns>True if successful</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean SetTargetSeries(XVTarget[] targets)
        {
            Boolean result = true;

            // Null or empty input returns true without encoding anything.
            if (null != targets && targets.Length > 0)
            {
               // Forwards to the two-argument overload with -1 as its second argument.
               result = this.SetTargetSeries(targets,-1);
            }

            return result;

        }


		/// <summary>
		/// Called by the destructor
		/// </summary>
		/// <param name="bDestructor">true:destuctor called, false:otherwise</param>
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean bDestructor)
		{
			if (bDestructor)
			{
				DisposeManaged();
			}
			else
			{
				DisposeNative();
			}
		}



        /// <summary>
        /// Frees memory
        /// </summary>
        public void Dispose()
        {

            Dispose(true);

            GC.SuppressFinalize(this);


            GC.KeepAlive(this);
        }
    }
}
