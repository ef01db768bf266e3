/*
 * Holds the inputs for a band-to-GIS conversion: the source band, a list of interval entries and a
 * flag saying whether interval info should be calculated. The list is created together with the
 * object and exposed only through a getter, so callers fill it in place. Nothing here checks the
 * types of the list elements. Dispose calls an empty hook and then the base Dispose.
 */
using Elnovex.NXDL;
using System;
using System.Collections;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NRS
{
	public class XBandParamData2GIS : XBandParamBase
	{
		/// <summary>
		/// The list is get only and starts empty. Callers fill it in place.
		/// </summary>
		private ArrayList	m_arrIntervalInfo = new ArrayList();	// Type : GISIntervalInfo
		private bool		m_bCalcGISInfo;	// 간격 정보 계산 여부
		private XDMBand	m_SrcBand;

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
			get{
				return m_SrcBand;
			}
			set{
				m_SrcBand = value;
			}
		}
		
		public ArrayList ArrInvtervalInfo
		{
			get{
				return m_arrIntervalInfo;
			}			
		}
		
		/// <summary>
		/// MarshalAs U1 makes the flag cross native calls as one byte.
		/// </summary>
		public bool CalcGISInfo
		{
			[return: MarshalAs(UnmanagedType.U1)]
            get{
				return m_bCalcGISInfo;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set{
				m_bCalcGISInfo = value;
			}
		}

		#endregion
		
		#region "protected ,override  -- Dispose() "

		/// <summary>
		/// The base Dispose sits in finally, so it runs on both the explicit and the finalizer path
		/// even if the hook throws.
		/// </summary>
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
					base.Dispose(false);
				}
			}
		}

		#endregion
    }
}
