/*
 * Wraps a native affine transform band. The constructor allocates native memory, builds the band
 * with Module1.CloneAffineTransform and registers it. SetInputParam binds
 * XBandParamAffineTransform settings through the base BindInputParam, and GetInputParam returns
 * the stored field. Dispose only forwards to the base Dispose.
 */
using Elnovex.NXDL;
using Elnovex.XDL.RS;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NRS
{
	public class XDMBandAffineTransform : XDMBand
	{
		#region "member"
		XBandParamAffineTransform	m_InputParam;
		#endregion


		/// <summary>
		/// A null allocation still produces an object, with m_pBand null. If CloneAffineTransform
		/// throws, the finally frees the 9584-byte block, and the outer catch calls
		/// base.Dispose(true) and rethrows. The size must stay the same in both calls.
		/// </summary>
		public unsafe XDMBandAffineTransform()
		{
			try {
				// create unmanaged band object
				Elnovex.XDL.RS.XDMBandAffineTransform* pMem = (Elnovex.XDL.RS.XDMBandAffineTransform*)Module1.AllocateMemory(9584ul);
				Elnovex.XDL.RS.XDMBandAffineTransform* pBand;
				bool bConstructed = false;
				try
				{
					if (pMem != null)
						pBand = Module1.CloneAffineTransform(pMem);
					else
						pBand = null;	// failed to create
					bConstructed = true;
				}
				finally
				{
					if (!bConstructed)
						Module1.delete((void*)pMem, 9584ul);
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

		private void OnGarbageCollected()
		{
		}
		
		private void OnDisposeCalled()
		{
		}
		
		/// <summary>
		/// The field goes to BindInputParam by ref, so that helper decides what m_InputParam holds,
		/// and this method returns its result.
		/// </summary>
		public bool SetInputParam(ref XBandParamAffineTransform param)
		{
			return BindInputParam(param, ref m_InputParam);
		}

		/// <summary>
		/// The parameters last given to SetInputParam, null before.
		/// </summary>
		public XBandParamAffineTransform GetInputParam()
		{
			return m_InputParam;
		}

		[global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected override void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool bDisposing)
		{
			if (bDisposing)
			{
				try
				{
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
				}
				finally
				{
					base.Dispose(false);
				}
			}
		}
    }
}
