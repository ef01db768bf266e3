using System;
using System.Runtime.InteropServices;


namespace Elnovex.NXDL.NXVideo
{
    /// <summary>
    /// XVMTILocalSetDecoder is a class that decodes
    /// KLV Video Metadata packet into is constituent tags. 
    /// Such as byte, sint, uint, boolean number, string
    /// eligible Metadata KLVs
    /// </summary>
    public unsafe partial class XVMTILocalSetDecoder : IDisposable
    {
        private XDL.VD.XVMTILocalSetDecoder* m_pNativeDecoder;
        private XTagValueSet m_LocalSet;

        private GCHandle gchData;

        private XVideoMetadQueryEntityLabelInner OnQueryEntityLabelInner;
        private XVideoMetadQueryEntityLabel OnQueryEntityLabel;
        private GCHandle gchQueryEntityLabelInner;

        /// <summary>
        /// Constructor for XVMTILocalSetDecoder
        /// </summary>
        public XVMTILocalSetDecoder()
        {
            // The native VMTI decoder takes 576 bytes. The size given to delete must match this.
            XDL.VD.XVMTILocalSetDecoder* pMemory = (XDL.VD.XVMTILocalSetDecoder*)Module1.@new(576);
            XDL.VD.XVMTILocalSetDecoder* pDecoder = null;
            Boolean bConstructed = false;
            try
            {
                if (null != pMemory)
                {
                    pDecoder = XDL.VD.XVMTILocalSetDecoder.Construct(pMemory);
                }
                bConstructed = true;
            }
            finally
            {
                if (!bConstructed)
                    Module1.delete(pMemory, 576);
            }

            m_pNativeDecoder = pDecoder;
            // Starts empty until native decoding fills the set it wraps.
            m_LocalSet = new XTagValueSet(null);

            OnQueryEntityLabelInner = null;
            OnQueryEntityLabel = null;

        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~XVMTILocalSetDecoder()
        {
            Dispose(false);
        }

        private void DisposeManaged()
        {
            DisposeNative();
        }

        /// <summary>
        /// Indicate the resolution of the video image.
        /// </summary>
        /// <param name="width">width</param>
        /// <param name="height">height</param>
        public unsafe void SetFrameSize(UInt32 width, UInt32 height)
        {
            // Stored on the native decoder as context. Zero sizes are not rejected here.
            XDL.VD.XVMTILocalSetDecoder.SetFrameSize(m_pNativeDecoder, width, height);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Indicate the lat/lon at the center of the video image.
        /// </summary>
        /// <param name="lon">longitude</param>
        /// <param name="lat">latitude</param>
        public unsafe void SetFrameCenter(Double lon, Double lat)
        {
            // Longitude comes first, matching the native argument order.
            XDL.VD.XVMTILocalSetDecoder.SetFrameCenter(m_pNativeDecoder, lon, lat);
            GC.KeepAlive(this);
        }



        //////////////////////////////////////////////////
        // properties
        
        /// <summary>
        /// User callback to map label to UUID
        /// </summary>
        public XVideoMetadQueryEntityLabel UserQueryEntityLabel
        {
            get
            {
                return OnQueryEntityLabel;
            }

        }

        /// <summary>
        /// list of tags in localset
        /// </summary>
        public int[] TagList
        {

            get
            {
                int[] tags =  m_LocalSet.TagList;

                GC.KeepAlive(this);

                return tags;
            }
        }
        

        /// <summary>
        /// if you're using streams, you need to write the timestamp with each frame.
        /// </summary>
        public UInt64 TimeStamp
        {
            set
            {
               
                // Write-only: the timestamp goes to the native decoder and cannot be read back
                // here.
                XDL.VD.XVMTILocalSetDecoder.SetTimeStamp(m_pNativeDecoder, value);
                GC.KeepAlive(this);
            }
        }



        /// <summary>
        /// Returns the native decoder
        /// </summary>
        /// <returns>Pointer to the native decoder</returns>
        public IntPtr GetNativeDecoder()
        {
            unsafe
            {
                // The raw pointer becomes invalid once this decoder is disposed.
                IntPtr ptr = new IntPtr(m_pNativeDecoder);


                GC.KeepAlive(this);
                return (ptr);

            }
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
