/*
 * Wraps a native spectral angle change detection band. The constructor allocates and builds the
 * native object with CloneSpecAng and registers it. SetInputParam binds
 * XBandParamChangeDetectSpecAng settings through the base BindInputParam, while SetColorTable and
 * SetColor forward color choices directly to the native band. The color calls do nothing when
 * m_pBand is null and leave the stored parameters untouched.
 */
using System;
using Elnovex.NXDL;
using Elnovex.XDL.RS;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NRS
{
	public class XDMBandChangeDetectSpecAng : XDMBand
	{
		#region "member"

		private XBandParamChangeDetectSpecAng m_InputParam = null;	// 입력 파라미터
		
		#endregion


		#region "public construction, destruction"

		/// <summary>
		/// A failed allocation leaves m_pBand null, so the color methods later skip their native
		/// calls. If CloneSpecAng throws, the finally frees the 9552-byte block, and the catch
		/// disposes and rethrows.
		/// </summary>
		public unsafe XDMBandChangeDetectSpecAng()
		{
			try {
				// create unmanaged band object
				Elnovex.XDL.RS.XDMBandChangeDetectSpecAng* pMem = (Elnovex.XDL.RS.XDMBandChangeDetectSpecAng*)Module1.AllocateMemory(9552ul);
				Elnovex.XDL.RS.XDMBandChangeDetectSpecAng* pBand;
				bool bConstructed = false;
				try
				{
					if (pMem != null)
						pBand = Module1.CloneSpecAng(pMem);
					else
						pBand = null;	// failed to create
					bConstructed = true;
				}
				finally
				{
					if (!bConstructed)
						Module1.delete((void*)pMem, 9552ul);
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
		
		void OnGarbageCollected()
		{
		}
		
		void OnDisposeCalled()
		{
		}
		
		#endregion

		#region "public method"
		
		/// <summary>
		/// m_InputParam is handed to BindInputParam by ref, so that helper controls what gets
		/// stored, and its result is returned.
		/// </summary>
		public bool SetInputParam(ref XBandParamChangeDetectSpecAng param)
		{
			return BindInputParam(param, ref m_InputParam);
		}

		public XBandParamChangeDetectSpecAng GetInputParam()
		{
			return m_InputParam;
		}
		
		/// <summary>
		/// The cast from eColorTable to _XCOLORTABLE keeps the numeric value, so both enums must
		/// keep matching numbers.
		/// </summary>
		public unsafe void SetColorTable(eColorTable ID)
		{
			if (m_pBand != null)
			{
				Module1.SetSpecAngColorTable((Elnovex.XDL.RS.XDMBandChangeDetectSpecAng*)m_pBand, (_XCOLORTABLE)ID);
				// KeepAlive stops the object from being collected and finalized while the native
				// call is still using m_pBand.
				GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// The index and color pass unchanged to Module1.SetSpecAngThreshold, with no range check
		/// here.
		/// </summary>
		public unsafe void SetColor(int nIndex, uint crColor)
		{
			if (m_pBand != null)
			{
				Module1.SetSpecAngThreshold((Elnovex.XDL.RS.XDMBandChangeDetectSpecAng*)m_pBand, nIndex, crColor);
				GC.KeepAlive(this);
			}
		}
		
		#endregion

        #region "protected ,override  -- Dispose() "

		/// <summary>
		/// The finally blocks make the base Dispose run on both paths, whether or not the hook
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
