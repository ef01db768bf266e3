/*
 * Wraps a native change detection band. The constructor allocates and builds the native object
 * with CloneChangeDetect and registers it. SetInputParam binds XBandParamChangeDetect settings
 * through the base BindInputParam, while SetColorTable and SetColor pass color choices straight to
 * the native band. The two color calls do nothing when the native band is null, and they do not
 * update the stored parameter object.
 */
using Elnovex.NXDL;
using Elnovex.XDL.RS;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NRS
{
	public class XDMBandChangeDetect : XDMBand
	{
		#region "member"
		
		private XBandParamChangeDetect m_InputParam = null;	// 입력 파라미터
		
		#endregion


		#region "public construction, destruction"

		/// <summary>
		/// With a null allocation the object is still built, and m_pBand stays null, so the later
		/// color calls skip their native work. If CloneChangeDetect throws, the finally frees the
		/// 9192-byte block before the catch disposes and rethrows.
		/// </summary>
		public unsafe XDMBandChangeDetect()
		{
			try {
				// create unmanaged band object
				Elnovex.XDL.RS.XDMBandChangeDetect* pMem = (Elnovex.XDL.RS.XDMBandChangeDetect*)Module1.AllocateMemory(9192ul);
				Elnovex.XDL.RS.XDMBandChangeDetect* pBand;
				bool bConstructed = false;
				try
				{
					if (pMem != null)
						pBand = Module1.CloneChangeDetect(pMem);
					else
						pBand = null;	// failed to create
					bConstructed = true;
				}
				finally
				{
					if (!bConstructed)
						Module1.delete((void*)pMem, 9192ul);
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
		/// The result and the final value of m_InputParam both come from BindInputParam, which
		/// receives the field by ref.
		/// </summary>
		public bool SetInputParam(ref XBandParamChangeDetect param)
		{
			return BindInputParam(param, ref m_InputParam);
		}

		public XBandParamChangeDetect GetInputParam()
		{
			return m_InputParam;
		}
		
		/// <summary>
		/// The eColorTable value is cast to _XCOLORTABLE by number, so the two enums must keep the
		/// same numbering.
		/// </summary>
		public unsafe void SetColorTable(eColorTable ID)
		{
			if (m_pBand != null)
			{
				Module1.SetChangeColorTable((Elnovex.XDL.RS.XDMBandChangeDetect*)m_pBand, (_XCOLORTABLE)ID);
				// KeepAlive keeps this object from being collected and finalized until the native
				// call has finished with m_pBand.
				GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// nIndex and crColor go to Module1.SetChangeThreshold unchanged. Nothing here checks
		/// nIndex against a range.
		/// </summary>
		public unsafe void SetColor(int nIndex, uint crColor)
		{
			if (m_pBand != null)
			{
				Module1.SetChangeThreshold((Elnovex.XDL.RS.XDMBandChangeDetect*)m_pBand, nIndex, crColor);
				GC.KeepAlive(this);
			}
		}

		#endregion

        #region "protected ,override  -- Dispose() "

		/// <summary>
		/// The finally blocks guarantee the base Dispose runs with the same flag, even if the hook
		/// throws.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing)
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
