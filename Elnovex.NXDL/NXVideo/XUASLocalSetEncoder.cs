using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NXVideo
{
    /// <summary>
    /// Encodes a UAS LocalSet with to MISB 601 or 903 defined fields.
    /// </summary>
    public unsafe partial class XUASLocalSetEncoder : IDisposable
    {
        private XDL.VD.XUASLocalSetEncoder* m_pNativeEncoder;

        private XTagValueSet m_LocalSet;

        private Int32 m_nLSVersion;
        private XUASDatalinkLocalSetInfo m_LSInfo;


        private XVideoMetadUserCodecInner OnUserCodecInner;
        private XVideoMetadUserCodec OnUserCodec;

        GCHandle gchUserCodecInner;

        /// <summary>
        /// Constructor
        /// </summary>
        public XUASLocalSetEncoder()
        {
            // The native encoder takes 376 bytes. The size given to delete must match this.
            XDL.VD.XUASLocalSetEncoder* pMemory = (XDL.VD.XUASLocalSetEncoder*)Module1.@new(376);
            XDL.VD.XUASLocalSetEncoder* pEncoder = null;
            Boolean bConstructed = false;
            try
            {
                if (null != pMemory)
                {
                    pEncoder = XDL.VD.XUASLocalSetEncoder.Construct(pMemory, XMISBVersions.DefaultUASDatalinkLSVer);
                }
                bConstructed = true;
            }
            finally
            {
                if (!bConstructed)
                    Module1.delete(pMemory, 376);
            }

            m_pNativeEncoder = pEncoder;


            m_LocalSet = new XTagValueSet(null);

            // Stored in a field so the delegate lives as long as the encoder that may call it.
            OnUserCodecInner = new XVideoMetadUserCodecInner(MetadUserCodecInner);
            OnUserCodec = null;

            // The version is fixed at construction; LSVersion has no setter.
            Int32 nLSVersion = XMISBVersions.DefaultUASDatalinkLSVer;
            m_nLSVersion = nLSVersion;

            m_LSInfo = new XUASDatalinkLocalSetInfo(nLSVersion);
        }
        /// <summary>
        /// Destructor
        /// </summary>
        ~XUASLocalSetEncoder()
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
        /// Set the timestamp for the frame encoding
        /// </summary>
        /// <param name="time"></param>
        public void SetTimeStamp(UInt64 time)
        {
            XDL.VD.XUASLocalSetEncoder.SetTimeStamp(m_pNativeEncoder, time);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Sets all of the frame metadata at once
        /// </summary>
        /// <param name="sensor">sensor</param>
        /// <param name="setPositions">if the positions should be set</param>
        /// <param name="centerHeight">center height</param>
        /// <param name="cornerHeight">corner height</param>
        /// <returns>true if successful</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean SetFrameSensor(NSM.XFrameSensor sensor, [MarshalAs(UnmanagedType.U1)] Boolean setPositions, Double centerHeight, Double cornerHeight)
        {
            // The cast to object forces a reference null check, bypassing any overloaded ==
            // operator.
            if (null == (object)sensor)
                return false;

            IntPtr ptr = ((NSM.XSensorModel)sensor).GetNativePtr();

            // A sensor with no native object is rejected before any encoder call.
            if (ptr.ToPointer() == null)
            {
                GC.KeepAlive(this);
                return false;
            }

            IntPtr nptr = ((NSM.XSensorModel)sensor).GetNativePtr();

            XDL.SM.XFrameSensor* p = (XDL.SM.XFrameSensor*)nptr.ToPointer();
            if (null == p)
            {
                GC.KeepAlive(this);
                return (false);
            }
            else
            {
                Boolean result = XDL.VD.XUASLocalSetEncoder.SetFrameSensor(m_pNativeEncoder, p, setPositions,
                                                                           centerHeight, cornerHeight);
                GC.KeepAlive(this);
                return (result);
            }

        }


       

        /// <summary>
        /// Encodes the values of any number type or a byte array and places it in a XLocalSet buffer.
        /// Use this to encode all non-standard metadata values.
        /// </summary>
        /// <param name="tagID">MISB Tag ID</param>
        /// <param name="value">A number: byte, ushort, short, uint, int, long, double, float, decimal, string, or byte[]</param>
        /// <returns>True if successful</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public Boolean SetTagItemDefined(Int32 tagID, object value)
		{
			System.Type valType;
			Boolean bSuccess = false;

			// Unknown tag IDs (no type info) and null values return false without encoding
			// anything.
			if (value != null && m_LSInfo.GetItemTypeInfo(tagID, out XMetadItemTypeInfo info))
			{
				valType = value.GetType();
				if (valType == typeof(byte[]))
				{
					byte[] val = (byte[])value;
					int n = val.Length;
					// Empty byte arrays are not encoded and return false.
					if (n > 0)
					{
						int m = info.maxLength;
						// A negative maxLength means no limit. Oversized arrays are cut only for
						// UTF8 tags. For example, with maxLength 4 a 6-byte UTF8 value keeps its
						// first 4 bytes, while other types that are too long return false.
						if (m >= 0 && n > m)
						{
							if (info.valType == eMetadValType.UTF8)
							{
								byte[] tmp = new byte[m];
								Array.Copy(val, tmp, tmp.Length);

								bSuccess = this.SetTagItem(tagID, tmp, false);
							}

						}
						else
						{
							bSuccess = this.SetTagItem(tagID, val, false);
						}

					}
				}
				else if (valType == typeof(double) || valType == typeof(float) || valType == typeof(decimal))
				{
					// A decimal is converted to double, so digits beyond double precision are
					// lost.
					bSuccess = XDL.VD.XUASLocalSetEncoder.SetTagItemDouble(m_pNativeEncoder, tagID, Convert.ToDouble(value));
				}
				else if (valType == typeof(byte) || valType == typeof(ushort) || valType == typeof(uint) || valType == typeof(ulong))
				{
					// The CLR type decides the path, not the value. Unsigned types widen to UInt64
					// and signed types to Int64, so an int holding 5 takes the signed path.
					bSuccess = XDL.VD.XUASLocalSetEncoder.SetTagItemUInt64(m_pNativeEncoder, tagID, Convert.ToUInt64(value));

				}
				else if (valType == typeof(sbyte) || valType == typeof(short) || valType == typeof(int) || valType == typeof(long))
				{
					bSuccess = XDL.VD.XUASLocalSetEncoder.SetTagItemSInt64(m_pNativeEncoder, tagID, Convert.ToInt64(value));
				}
				else if (valType == typeof(string))
				{
					string val = (string)value;
					byte[] data = System.Text.Encoding.UTF8.GetBytes(val);

					// On this path a maxLength of 0 or less applies no limit.
					int m = info.maxLength;
					if (m > 0)
					{
						if (data.Length > m)
						{
							// Cut by bytes, not characters, so a multi-byte UTF-8 character at the
							// limit can be split.
							Array.Resize(ref data, m);
						}
					}

					// Other types, such as bool or char, match no branch and return false.
					bSuccess = this.SetTagItem(tagID, data, false);
				}

			}

			return bSuccess;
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
