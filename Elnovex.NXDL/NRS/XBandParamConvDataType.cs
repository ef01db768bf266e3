/*
 * Holds a source band, a conversion method, a value range and a target type as plain fields behind
 * pass-through properties that check nothing, so a null band or a minimum above the maximum is
 * stored as given. Dispose runs an empty hook, then passes the same disposing flag to the base
 * class from a finally block.
 */
using Elnovex.NXDL;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NRS
{
    /// <summary>
    /// Settings for converting SrcBand to another data type, using ConvMethod and the range
    /// DataRangeMin to DataRangeMax.
    /// </summary>
    public class XBandParamConvDataType : XBandParamBase
    {
		#region "member"

		/// <summary>
		/// Kept by reference only; this class's Dispose never touches it.
		/// </summary>
		private XDMBand			m_SrcBand;
		private eConvDataType	m_eConvType;
		/// <summary>
		/// Nothing here keeps this at or below m_dblDataRangeMax.
		/// </summary>
		private double			m_dblDataRangeMin;
		private double			m_dblDataRangeMax;
		private eDataType		m_eDataType;

		#endregion

		#region "Event Handler"
		
		void OnGarbageCollected()
		{
		}
		
		void OnDisposeCalled()
		{
		}
		
		#endregion

		#region "public Properties"
		
		public XDMBand SrcBand
		{
			get 
			{
				return m_SrcBand;
			}
			set
			{
				m_SrcBand = value;
			}			
		}

		public eConvDataType ConvMethod
		{
			get { return m_eConvType;}			
			set { m_eConvType = value;}			
		}
		
		public double DataRangeMin
		{
			get { return m_dblDataRangeMin; }
			set { m_dblDataRangeMin = value; }
		}

		public double DataRangeMax
		{
			get { return m_dblDataRangeMax; }
			set { m_dblDataRangeMax = value; }
		}

		/// <summary>
		/// The data type to convert to.
		/// </summary>
		public eDataType DataType
		{
			get { return m_eDataType;}			
			set { m_eDataType = value;}
		}
		#endregion

        #region "protected ,override  -- Dispose() "

		[global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected override void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool bDisposing)
		{
			if (bDisposing)
			{
				try
				{
					// Call event handler
					OnDisposeCalled();
									
				}
				finally
				{
					// In a finally block, so base disposal still runs if the hook throws.
					base.Dispose(true);
				}
			}
			else
			{
				try
				{
					// Call event handler
					OnGarbageCollected();					
				}
				finally
				{
					// Gets the same flag that was received, false on the finalizer path.
					base.Dispose(false);
				}
			}
		}

		#endregion
    }
}
