using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace Elnovex.NXDL.NXVideo
{
    /// <summary>
    /// Decodes a MISB UAS Datalink KLV packet into its constituent tags.
    /// </summary>
    public unsafe partial class XUASLocalSetDecoder : IDisposable
    {
        private XDL.VD.XUASLocalSetDecoder* m_pNativeDecoder;
        private XTagValueSet m_LocalSet;

        private GCHandle gchData;
        private XOntologyPool m_Ontology;

        private XDL.VD.XOntologyPool* m_pNativeOntology;
        private Boolean m_bStrictChecksumKLV;
        private XUASDatalinkLocalSetInfo m_LSInfo;


        private XVideoMetadUserCodecInner OnUserCodecInner;
        private XVideoMetadUserCodec OnUserCodec;

        GCHandle gchUserCodecInner;

        private XVideoMetadQueryEntityLabelInner OnQueryEntityLabelInner;
        private XVideoMetadQueryEntityLabel OnQueryEntityLabel;
        private GCHandle gchQueryEntityLabelInner;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bStrictChecksumKLV">
        /// true,if the checksum is available, the check will be perform,(STRICTLY)
        /// and an error eAE_INVALID_CHECKSUM will return if an error occurred. 
        /// false, else, ignore the check
        /// </param>
        public XUASLocalSetDecoder([MarshalAs(UnmanagedType.U1)] Boolean bStrictChecksumKLV)
        {
            // The native decoder takes 1208 bytes. The size given to delete must match this.
            XDL.VD.XUASLocalSetDecoder* pMemory = (XDL.VD.XUASLocalSetDecoder*)Module1.@new(1208);
            XDL.VD.XUASLocalSetDecoder* pDecoder = null;
            Boolean bConstructed = false;
            try
            {
                if (null != pMemory)
                {
                    // The strict checksum choice is fixed when the native decoder is built.
                    // StrictChecksumKLV has no setter and only mirrors this value.
                    pDecoder = XDL.VD.XUASLocalSetDecoder.Construct(pMemory, bStrictChecksumKLV);
                }
                bConstructed = true;
            }
            finally
            {
                if (!bConstructed)
                    Module1.delete(pMemory, 1208);
            }

            m_pNativeDecoder = pDecoder;
            // Starts empty. Decode points it at the native decoder's own tag set.
            m_LocalSet = new XTagValueSet(null);
            m_Ontology = new XOntologyPool();
            // The native decoder's pool; Decode skips the ontology update while it is null.
            m_pNativeOntology = pDecoder != null ? XDL.VD.XUASLocalSetDecoder.GetOntology(pDecoder) : null;

            OnUserCodecInner = null;
            OnUserCodec = null;

            OnQueryEntityLabelInner = null;
            OnQueryEntityLabel = null;

            m_bStrictChecksumKLV = bStrictChecksumKLV;
            m_LSInfo = new XUASDatalinkLocalSetInfo();

        }

        /// <summary>
        /// Constructor, defaults to strict checksum true.
        /// </summary>
        public XUASLocalSetDecoder()
        {
            XDL.VD.XUASLocalSetDecoder* pMemory = (XDL.VD.XUASLocalSetDecoder*)Module1.@new(1208);
            XDL.VD.XUASLocalSetDecoder* pDecoder = null;
            Boolean bConstructed = false;
            try
            {
                if (null != pMemory)
                {
                    // The parameterless native constructor is used, and the managed flag is
                    // recorded as true below.
                    pDecoder = XDL.VD.XUASLocalSetDecoder.Construct(pMemory);
                }
                bConstructed = true;
            }
            finally
            {
                if (!bConstructed)
                    Module1.delete(pMemory, 1208);
            }

            m_pNativeDecoder = pDecoder;
            m_LocalSet = new XTagValueSet(null);
            m_Ontology = new XOntologyPool();
            m_pNativeOntology = pDecoder != null ? XDL.VD.XUASLocalSetDecoder.GetOntology(pDecoder) : null;

            OnUserCodecInner = null;
            OnUserCodec = null;

            OnQueryEntityLabelInner = null;
            OnQueryEntityLabel = null;

            m_bStrictChecksumKLV = true;
            m_LSInfo = new XUASDatalinkLocalSetInfo();
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~XUASLocalSetDecoder()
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
        /// User codec for non-standard, or user-defined tags
        /// </summary>
        public XVideoMetadUserCodec UserCodec
        {
            get
            {
                return OnUserCodec;
            }

        }


        /// <summary>
        /// Ontology containing entity labels
        /// </summary>
        public XOntologyPool Ontology
        {
            get
            {
                return m_Ontology;
            }

        }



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
                // Reflects the tag set wrapped by the last Decode call.
                int[] tags = m_LocalSet.TagList;

                GC.KeepAlive(this);

                return tags;
            }
        }


        /// <summary>
        /// turn checksum validation on/off
        /// </summary>
        public Boolean StrictChecksumKLV
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return m_bStrictChecksumKLV;
            }

        }

        /// <summary>
        /// Decode a frame (metadata packet) in MISB ST-0601 packet format.
        /// </summary>
        /// <param name="frame">Frame holding the raw klv data (metadata packet), and the initial standards version</param>
        /// <returns>true on success, decoded local set is accessible by reading its tags via the tag-type value accessors.</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public  Boolean Decode(ref XFrameMetad frame)
        {
            unsafe
            {
                Boolean result = false;
                // Works on a local copy; the caller's reference is never reassigned.
                XFrameMetad f = frame;

                if (null != f)
                {
                    // The local set is re-wrapped even when decoding fails, so TagList shows
                    // whatever the native set holds after the attempt.
                    result = f.Decode(this);

                    // Cast to the base decoder type to reach the shared local-set accessor.
                    XDL.XTagValueSet* p = XDL.VD.XLocalSetDecoder.GetLocalSet((XDL.VD.XLocalSetDecoder*)m_pNativeDecoder);

                    m_LocalSet.Wrap(p);

                    XDL.VD.XOntologyPool* o = m_pNativeOntology;
                    if (null != o)
                    {
                        // The managed ontology is refreshed from the native one after every
                        // decode.
                        m_Ontology.UpdateFrom(o);
                    }
                }

                GC.KeepAlive(this);


                return result;
            }
        }

        /// <summary>
        /// Verifies the existence of this tag
        /// </summary>
        /// <param name="tagID"></param>
        /// <returns>true if the tag exists</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public  Boolean HasTagItem(Int32 tagID)
        {
            // Answers only for the most recently decoded packet.
            Boolean bHas = XDL.VD.XLocalSetDecoder.HasTagItem((XDL.VD.XLocalSetDecoder*)m_pNativeDecoder, tagID);
            GC.KeepAlive(this);
            return bHas;
        }


        /// <summary>
        /// Returns the native decoder
        /// </summary>
        /// <returns>Pointer to the native decoder</returns>
        public IntPtr GetNativeDecoder()
        {
            unsafe
            {
                // The raw pointer becomes invalid once this decoder is disposed. Callers must not
                // keep it longer than that.
                IntPtr ptr = new IntPtr(m_pNativeDecoder);


                GC.KeepAlive(this);
                return (ptr);

            }
        }

        /// <summary>
        /// Destructor, with additional details for internal use
        /// </summary>
        /// <param name="bDestructor">true if called from the destructor, false otherwise - please use the dispose() function to avoid redundant calls to this.</param>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean bDestructor)
        {
            unsafe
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
        }

        /// <summary>
        /// Public Dispose function
        /// </summary>
        public void Dispose()
        {

            Dispose(true);

            GC.SuppressFinalize(this);


            GC.KeepAlive(this);
        }


    }

}
