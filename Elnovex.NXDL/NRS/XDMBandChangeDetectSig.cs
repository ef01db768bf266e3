/*
 * Wraps a native signature change detection band and drives it from XBandParamChangeDetectSig.
 * SetInputParam binds the two source bands, sends each change item as a from-ID, a to-ID and a
 * packed color, and keeps the parameter object. CalcChangeStatistics runs the computation over a
 * pixel window, and GetChangeStatistics reads the value for one ID pair. Only SetInputParam sends
 * parameters to native code, so later edits to the parameter object take effect only when it is
 * called again.
 */
using Elnovex.NXDL;
using Elnovex.XDL.RS;
using System;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NRS
{
	public class XDMBandChangeDetectSig : XDMBand
	{
		#region "member"
		
		private XBandParamChangeDetectSig m_InputParam = null;	// 입력 파라미터
		
		#endregion

		#region "public construction, destruction"

		/// <summary>
		/// If the allocation fails, the object is still built and m_pBand stays null, so the
		/// methods below return false or 0. If CloneChangeSignature throws, the 9368-byte block is
		/// freed before the catch disposes and rethrows.
		/// </summary>
		public unsafe XDMBandChangeDetectSig()
		{
			try {
				// create unmanaged band object
				Elnovex.XDL.RS.XDMBandChangeDetectSig* pMem = (Elnovex.XDL.RS.XDMBandChangeDetectSig*)Module1.AllocateMemory(9368ul);
				Elnovex.XDL.RS.XDMBandChangeDetectSig* pBand;
				bool bConstructed = false;
				try
				{
					if (pMem != null)
						pBand = Module1.CloneChangeSignature(pMem);
					else
						pBand = null;	// failed to create
					bConstructed = true;
				}
				finally
				{
					if (!bConstructed)
						Module1.delete((void*)pMem, 9368ul);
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
        /// Returns false and leaves m_InputParam as it was when the native band or param is null. A
        /// null SrcBand1 or SrcBand2 means no bind call is made for that band.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool SetInputParam(ref XBandParamChangeDetectSig param)
		{			
			if ( m_pBand != null && param != null )
			{
				// change of band info
				if (param.SrcBand1 != null)
				{
					IntPtr ptr = param.SrcBand1.GetNativePtr();
					Module1.BindChangeSignatureBand1((Elnovex.XDL.RS.XDMBandChangeDetectSig*)m_pBand, (Elnovex.XDL.RS.XDMBand*)ptr.ToPointer());
				}

				if (param.SrcBand2 != null)
				{
					IntPtr ptr = param.SrcBand2.GetNativePtr();
					Module1.BindChangeSignatureBand2((Elnovex.XDL.RS.XDMBandChangeDetectSig*)m_pBand, (Elnovex.XDL.RS.XDMBand*)ptr.ToPointer());
				}
			
				// change detection label
				Module1.ReleaseChangeSignature((Elnovex.XDL.RS.XDMBandChangeDetectSig*)m_pBand);
				if (param.ArrChangeItem != null)
				{					
					for (int i =0; i < param.ArrChangeItem.Count ; ++i)
					{						
						// The cast throws InvalidCastException for any element that is not a
						// XBandParamChangeDetectSig_ChangeItem. When that happens, the native
						// calls already made stay made, ResetChangeSignature is skipped and
						// m_InputParam is not updated.
						XBandParamChangeDetectSig_ChangeItem item = (XBandParamChangeDetectSig_ChangeItem) param.ArrChangeItem[i];
						if (item != null)
						{							
							// The color is packed with blue in bits 16 to 23, green in bits 8 to
							// 15 and red in bits 0 to 7, and alpha is dropped; for example,
							// R=0x10, G=0x20, B=0x30 gives 0x302010.
							uint crVal = (uint)(item.ItemColor.B <<16 | item.ItemColor.G <<8 | item.ItemColor.R);
							Module1.SetChangeSignature((Elnovex.XDL.RS.XDMBandChangeDetectSig*)m_pBand, item.IDFrom, item.IDTo, crVal );								
						}
					}
				}
				Module1.ResetChangeSignature((Elnovex.XDL.RS.XDMBandChangeDetectSig*)m_pBand);
				
				// The reference is stored, not a copy, so GetInputParam returns the caller's own
				// object.
				m_InputParam = param;
				return true;
			}
			
			return false;
		}
		
		public XBandParamChangeDetectSig GetInputParam()
		{
			return m_InputParam;
		}

        /// <summary>
        /// The window bounds go to native code in the order X1, X2, Y1, Y2, not as two corner
        /// points. With a thread, the pointer from its GetPercentThread is passed; without one,
        /// null is passed.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool CalcChangeStatistics(int nX1, int nX2, int nY1, int nY2, XThread thd)
		{						
			if (m_pBand == null)
				return false;				

			int nRet;
			if (thd != null)
			{
				nRet = Module1.ComputeChangeSignature((Elnovex.XDL.RS.XDMBandChangeDetectSig*)m_pBand, nX1,nX2,nY1,nY2,(Elnovex.XDL.XThread *)thd.GetPercentThread().ToPointer());				
			}
			else
			{
				nRet = Module1.ComputeChangeSignature((Elnovex.XDL.RS.XDMBandChangeDetectSig*)m_pBand, nX1,nX2,nY1,nY2,null);				
			}

			// This keeps the object reachable until the native computation has returned.
			GC.KeepAlive(this);
			
			// Only a native result of exactly 1 counts as success; 0, -1 or any other value
			// returns false.
			if (nRet == 1)
				return true;
			else
				return false;
		}
		
		/// <summary>
		/// Returns 0 when there is no native band, so that case looks the same as a native result
		/// of 0.
		/// </summary>
		public unsafe long GetChangeStatistics(UInt16 nIDFrom, UInt16 nIDTo)
		{
			if (m_pBand == null)
				return 0;
							
			long nRet =  Module1.GetChangeSignature((Elnovex.XDL.RS.XDMBandChangeDetectSig*)m_pBand, nIDFrom, nIDTo);
			GC.KeepAlive(this);			
			
			return nRet;
		}		
		
		#endregion

        #region "protected ,override  -- Dispose() "

		/// <summary>
		/// The base Dispose runs in finally, with true or false to match the path, even if the hook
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
