using System;
using Elnovex.NXDL.NXVideo;

namespace Elnovex.NXDL.NXVideo
{
	/// <summary>
	/// Class containing functions used to encode UAS Datalink Local Set Metadata
	/// </summary>
    public class XBERCodec
    {
        
		/// <summary>
		/// Indicates the number of bytes needed to represent a metadata TagID
		/// </summary>
		/// <param name="tagID">Tag ID of the UAS Metadata entry</param>
        /// <returns>The total number of bytes required to represent the TagID</returns>
        public static unsafe Int32 GetOIDEncodingBytes(Int32 tagID)
        {
			// Called with a null buffer and zero size, so only the byte count is computed and
			// nothing is written.
			Int32 nBytes = XDL.VD.XBERCodec.GetOIDEncodingBytes(null, 0, tagID, 0);
			return nBytes;
		}

		/// <summary>
		/// This function Indicates the number of bytes needed to represent the specified Length
		/// </summary>
		/// <param name="length">The value is the Length of each Metadata byte from the TagID</param>
		/// <returns>The total number of bytes required to represent the Length of the Metadata value</returns>
		public static unsafe Int32 GetLengthEncodingBytes(Int32 length)
        {
			// The length is cast to UInt32, so a negative length wraps to a large value. For
			// example, -1 becomes 4294967295.
			Int32 nBytes = XDL.VD.XBERCodec.GetLengthEncodingBytes(null, 0, (UInt32)length, 0);
			return nBytes;
		}

		/// <summary>
		/// This function converts the Metadata value into its mapped native value.
		/// </summary>
		/// <param name="min">Minimum Value of the Metadata</param>
		/// <param name="max">Maximum Value of the Metadata</param>
		/// <param name="value">This is the value as specified in the Metadata byte stream</param>
		/// <param name="resolution">resolution</param>
        /// <returns>Native value for given metadata</returns>
        public static Double GetMappedValue(Double min, Double max, Int32 value, Double resolution)
        {
			// The GetMappedValue overloads differ only in the integer type. Pick the one that
			// matches the width and sign of the field as stored, because the overload decides how
			// the raw value is read.
			return XDL.VD.XBERCodec.GetMappedValue(min, max, value, resolution);
		}

		/// <summary>
		/// This function converts the Metadata value into its mapped native value.
		/// </summary>
		/// <param name="min">Minimum Value of the Metadata</param>
		/// <param name="max">Maximum Value of the Metadata</param>
		/// <param name="value">This is the value as specified in the Metadata byte stream</param>
		/// <param name="resolution">resolution</param>
        /// <returns>Native value for given metadata</returns>
        public static Double GetMappedValue(Double min, Double max, UInt32 value, Double resolution)
        {
			return XDL.VD.XBERCodec.GetMappedValue(min, max, value, resolution);
		}

		/// <summary>
		/// This function converts the Metadata value into its mapped native value.
		/// </summary>
		/// <param name="min">Minimum Value of the Metadata</param>
		/// <param name="max">Maximum Value of the Metadata</param>
		/// <param name="value">This is the value as specified in the Metadata byte stream</param>
		/// <param name="resolution">resolution</param>
        /// <returns>Native value for given metadata</returns>
        public static Double GetMappedValue(Double min, Double max, Int16 value, Double resolution)
        {
			// The 16-bit signed form. A raw value such as -1 stays negative here, while the UInt16
			// form would read it as 65535.
			return XDL.VD.XBERCodec.GetMappedValue(min, max, value, resolution);
		}

		/// <summary>
		/// This function converts the Metadata value into its mapped native value.
		/// </summary>
		/// <param name="min">Minimum Value of the Metadata</param>
		/// <param name="max">Maximum Value of the Metadata</param>
		/// <param name="value">This is the value as specified in the Metadata byte stream</param>
		/// <param name="resolution">resolution</param>
        /// <returns>Native value for given metadata</returns>
        public static Double GetMappedValue(Double min, Double max, UInt16 value, Double resolution)
        {
			return XDL.VD.XBERCodec.GetMappedValue(min, max, value, resolution);
		}

		/// <summary>
		/// This function converts the Metadata value into its mapped native value.
		/// </summary>
		/// <param name="min">Minimum Value of the Metadata</param>
		/// <param name="max">Maximum Value of the Metadata</param>
		/// <param name="value">This is the value as specified in the Metadata byte stream</param>
		/// <param name="resolution">resolution</param>
        /// <returns>Native value for given metadata</returns>
        public static Double GetMappedValue(Double min, Double max, SByte value, Double resolution)
        {
			return XDL.VD.XBERCodec.GetMappedValue(min, max, value, resolution);
		}

		/// <summary>
		/// This function converts the Metadata value into its mapped native value.
		/// </summary>
		/// <param name="min">Minimum Value of the Metadata</param>
		/// <param name="max">Maximum Value of the Metadata</param>
		/// <param name="value">This is the value as specified in the Metadata byte stream</param>
		/// <param name="resolution">resolution</param>
        /// <returns>Native value for given metadata</returns>
        public static Double GetMappedValue(Double min, Double max, Byte value, Double resolution)
        {
			return XDL.VD.XBERCodec.GetMappedValue(min, max, value, resolution);
		}

		/// <summary>
		/// Get number of bytes after encoding a mapped value
		/// </summary>
		/// <param name="min">Minimum Value of the Metadata</param>
		/// <param name="max">Maximum Value of the Metadata</param>
		/// <param name="precision">precision</param>
		/// <returns>Number of bytes needed to encode this mapped value</returns>
		public static Int32 IMAP_Length(Double min, Double max, Double precision)
        {
			return XDL.VD.XBERCodec.IMAP_Length(min, max, precision);
		}
    }

}
