/*
 * Wraps a native in-memory band. The constructor allocates native memory, builds the band with
 * Module1.CloneMemBand and registers it. SetInputParam and GetInputParam then bind and return the
 * XBandParam2DMem settings. Dispose has empty try blocks and only forwards to the base Dispose
 * with the same flag.
 */
using Elnovex.NXDL;
using Elnovex.XDL.RS;

namespace Elnovex.NXDL.NRS
{
	public class XDMBand2DMem : XDMBand
	{
		#region "member"
		
		XBandParam2DMem	m_InputParam;

		#endregion
		
		/// <summary>
		/// If AllocateMemory returns null, pBand and m_pBand stay null and RegisterUnmanedObj still
		/// runs. If CloneMemBand throws, bConstructed stays false, so finally frees the block, and
		/// then the outer catch disposes and rethrows. The size 9048 is passed to both
		/// AllocateMemory and delete, so the two literals must change together.
		/// </summary>
		public unsafe XDMBand2DMem()
		{
			try {
				// create unmanaged band object
				Elnovex.XDL.RS.XDMBand2DMem* pMem = (Elnovex.XDL.RS.XDMBand2DMem*)Module1.AllocateMemory(9048ul);
				Elnovex.XDL.RS.XDMBand2DMem* pBand;
				bool bConstructed = false;
				try
				{
					if (pMem != null)
						pBand = Module1.CloneMemBand(pMem);
					else
						pBand = null;	// failed to create
					bConstructed = true;
				}
				finally
				{
					if (!bConstructed)
						Module1.delete((void*)pMem, 9048ul);
				}
				m_pBand = (Elnovex.XDL.RS.XDMBand*)pBand;
				
				// always success
				RegisterUnmanedObj();
				m_InputParam = null;

			}
			catch{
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
		/// m_InputParam is passed by ref, so the stored parameters are whatever the base
		/// BindInputParam leaves there, and its bool result is returned unchanged.
		/// </summary>
		public bool SetInputParam(ref XBandParam2DMem param)
		{
			return BindInputParam(param, ref m_InputParam);
		}

		public XBandParam2DMem GetInputParam()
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
