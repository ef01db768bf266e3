/*
 * Wraps a native band that turns data into a binary band. The constructor allocates and builds the
 * native object with CloneBinaryData and registers it. SetInputParam binds XBandParamData2Binary
 * settings through the base BindInputParam, and UpdateValidDataRange pushes a new valid range
 * straight to the native band. Dispose calls an empty hook and then the base Dispose with the same
 * flag.
 */
using System;
using Elnovex.XDL.RS;
using Elnovex.NXDL;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NRS
{
	public class XDMBandData2Binary : XDMBand
	{
		#region "member"
		
		private XBandParamData2Binary m_InputParam = null;	// 입력 파라미터
		
		#endregion


		#region "public construction, destruction"

		/// <summary>
		/// A null allocation leaves m_pBand null, so UpdateValidDataRange later does nothing. If
		/// CloneBinaryData throws, the 9000-byte block is freed in finally, and then the catch
		/// disposes and rethrows.
		/// </summary>
		public unsafe XDMBandData2Binary()
		{
			try {
				// create unmanaged band object
				Elnovex.XDL.RS.XDMBandData2Binary* pMem = (Elnovex.XDL.RS.XDMBandData2Binary*)Module1.AllocateMemory(9000ul);
				Elnovex.XDL.RS.XDMBandData2Binary* pBand;
				bool bConstructed = false;
				try
				{
					if (pMem != null)
						pBand = Module1.CloneBinaryData(pMem);
					else
						pBand = null;	// failed to create
					bConstructed = true;
				}
				finally
				{
					if (!bConstructed)
						Module1.delete((void*)pMem, 9000ul);
				}
				m_pBand = (Elnovex.XDL.RS.XDMBand*)pBand;
				
				// always success
				RegisterUnmanedObj();
				m_InputParam = null;						

			}
			catch {
				base.Dispose(true);
				throw;
			}
		}

		#endregion		
		
		#region "event Handler"
		
		private void OnGarbageCollected()
		{
		}
		
		private void OnDisposeCalled()
		{
		}
		
		#endregion

		#region "public method"
		
		/// <summary>
		/// The field goes to BindInputParam by ref, and that helper's bool result is returned.
		/// </summary>
		public bool SetInputParam(ref XBandParamData2Binary param)
		{
			return BindInputParam(param, ref m_InputParam);
		}

		public XBandParamData2Binary GetInputParam()
		{
			return m_InputParam;
		}
		
		/// <summary>
		/// min and max go to SetBinaryThresholds as given, with no order check, and the stored
		/// XBandParamData2Binary is not updated. After a call with 10 and 200,
		/// GetInputParam().ValidDataMin and ValidDataMax still hold their earlier values.
		/// </summary>
		public unsafe void UpdateValidDataRange(double min, double max)
		{
			if (m_pBand != null)
			{
				Module1.SetBinaryThresholds((Elnovex.XDL.RS.XDMBandData2Binary*)m_pBand, min, max);
				GC.KeepAlive(this);
			}
		}
		
		#endregion

        #region "protected ,override  -- Dispose() "

		/// <summary>
		/// The base Dispose runs in finally on both paths, so base cleanup happens even if the hook
		/// throws.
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
