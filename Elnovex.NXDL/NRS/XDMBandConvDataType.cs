/*
 * Wraps a native band that converts data type. The constructor allocates native memory, builds the
 * band with CloneConvDataType and registers it. SetInputParam binds XBandParamConvDataType
 * settings through the base BindInputParam, and GetInputParam returns the stored field. Dispose
 * calls an empty hook and then the base Dispose.
 */
using Elnovex.XDL.RS;
using Elnovex.NXDL;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NRS
{	
	public class XDMBandConvDataType : XDMBand
	{
		#region "member"
		
		private XBandParamConvDataType m_InputParam = null;	// 입력 파라미터
		
		#endregion


		#region "public construction, destruction"

		/// <summary>
		/// If AllocateMemory returns null, the object is still built and m_pBand is null. If
		/// CloneConvDataType throws, bConstructed stays false, so the finally frees the 9072-byte
		/// block before the catch disposes and rethrows. Both size literals must stay equal.
		/// </summary>
		public unsafe XDMBandConvDataType()
		{
			try {
				// create unmanaged band object
				Elnovex.XDL.RS.XDMBandConvDataType* pMem = (Elnovex.XDL.RS.XDMBandConvDataType*)Module1.AllocateMemory(9072ul);
				Elnovex.XDL.RS.XDMBandConvDataType* pBand;
				bool bConstructed = false;
				try
				{
					if (pMem != null)
						pBand = Module1.CloneConvDataType(pMem);
					else
						pBand = null;	// failed to create
					bConstructed = true;
				}
				finally
				{
					if (!bConstructed)
						Module1.delete((void*)pMem, 9072ul);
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
		/// m_InputParam is passed by ref, so the base BindInputParam decides what is stored, and
		/// its result is returned unchanged.
		/// </summary>
		public bool SetInputParam(ref XBandParamConvDataType param)
		{
			return BindInputParam(param, ref m_InputParam);
		}

		/// <summary>
		/// The parameters last given to SetInputParam, null before.
		/// </summary>
		public XBandParamConvDataType GetInputParam()
		{
			return m_InputParam;
		}
		
		#endregion

        #region "protected ,override  -- Dispose() "

		/// <summary>
		/// The finally blocks run base.Dispose with true for an explicit dispose and false from the
		/// finalizer, even if the hook throws.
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
