/*
 * Wraps a native complex-data band. The constructor allocates native memory, builds the band with
 * CloneComplex and registers it. SetInputParam binds XBandParamComplex settings through the base
 * BindInputParam, and GetInputParam returns the stored field. Dispose calls an empty hook and then
 * the base Dispose with the same flag.
 */
using Elnovex.XDL.RS;
using Elnovex.NXDL;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NRS
{	
	public class XDMBandComplex : XDMBand
	{
		#region "member"
		
		private XBandParamComplex m_InputParam = null;	// 입력 파라미터
		
		#endregion


		#region "public construction, destruction"

		/// <summary>
		/// m_InputParam is not reset here; it stays null from its field initializer. A null
		/// allocation leaves m_pBand null. If CloneComplex throws, the 9168-byte block is freed,
		/// and the catch calls base.Dispose(true) and rethrows.
		/// </summary>
		public unsafe XDMBandComplex()
		{
			try {
				// create unmanaged band object
				Elnovex.XDL.RS.XDMBandComplex* pMem = (Elnovex.XDL.RS.XDMBandComplex*)Module1.AllocateMemory(9168ul);
				Elnovex.XDL.RS.XDMBandComplex* pBand;
				bool bConstructed = false;
				try
				{
					if (pMem != null)
						pBand = Module1.CloneComplex(pMem);
					else
						pBand = null;	// failed to create
					bConstructed = true;
				}
				finally
				{
					if (!bConstructed)
						Module1.delete((void*)pMem, 9168ul);
				}
				m_pBand = (Elnovex.XDL.RS.XDMBand*)pBand;
				
				// always success
				RegisterUnmanedObj();
				

			}
			catch {
				base.Dispose(true);
				throw;
			}
		}

		#endregion		
		
		#region "event Handler"
		
		void OnGarbageCollected()
		{
		}
		
		void OnDisposeCalled()
		{
		}
		
		#endregion

		#region "public method"
		
		/// <summary>
		/// BindInputParam gets the field by ref, so what m_InputParam holds afterwards, and the
		/// bool returned, both come from that helper.
		/// </summary>
		public bool SetInputParam(ref XBandParamComplex param)
		{
			return BindInputParam(param, ref m_InputParam);
		}

		/// <summary>
		/// The parameters last given to SetInputParam, null before.
		/// </summary>
		public XBandParamComplex GetInputParam()
		{
			return m_InputParam;
		}
		
		#endregion

        #region "protected ,override  -- Dispose() "

		/// <summary>
		/// base.Dispose sits in finally, so it runs with the matching flag even if the hook throws.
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
