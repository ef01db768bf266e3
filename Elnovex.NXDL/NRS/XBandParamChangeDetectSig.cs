/*
 * Holds the inputs for signature change detection: two source bands and a list of change items
 * that XDMBandChangeDetectSig.SetInputParam reads. The list is created together with the object
 * and has no setter, so callers add or remove items on the returned list instead of replacing it.
 * Dispose calls an empty hook and then the base Dispose.
 */
using System.Collections;
using System.Runtime.InteropServices;


namespace Elnovex.NXDL.NRS
{
	public class XBandParamChangeDetectSig : XBandParamBase
	{
		#region "member"

		/// <summary>
		/// The list is untyped. The consuming band casts each element to
		/// XBandParamChangeDetectSig_ChangeItem, so an element of any other type makes that cast
		/// throw; null elements are skipped.
		/// </summary>
		private ArrayList	m_arrChangeItem = new ArrayList();		// 지형변화 아이템 리스트 ( ChangeItem )		
		private XDMBand	m_SrcBand1;
		private XDMBand	m_SrcBand2;		
		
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
			public XDMBand SrcBand1
		{
			get{
				return m_SrcBand1;
			}
			set{
				m_SrcBand1 = value;
			}
		}				

		public XDMBand SrcBand2
		{
			get{
				return m_SrcBand2;
			}
			set{
				m_SrcBand2 = value;
			}
		}
		
		/// <summary>
		/// Get only. Callers fill the list in place; it starts empty.
		/// </summary>
		public ArrayList ArrChangeItem
		{
			get{
				return m_arrChangeItem;
			}			
		}
		#endregion

		#region "protected"

		/// <summary>
		/// The hook runs inside try and the base Dispose inside finally, so base cleanup happens on
		/// both paths.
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
