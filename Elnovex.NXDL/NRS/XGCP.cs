/*
 * Keeps managed lists of control points and regions, and wraps native region, signature and TIN
 * objects. XGCPSets holds control points in an ArrayList together with a name, a spatial reference
 * and type tags, and passes warp-coefficient requests on to fuller overloads. XROI and XSIG
 * reserve a 256-byte native block, have Module1 build the object in it, and forward each query
 * only while the pointer is non-null. Every class uses the same dispose shape: Dispose(true) and
 * the finalizer both reach OnFinalize, and GC.KeepAlive after a call keeps the wrapper alive until
 * that call returns.
 */
using System;
using System.Collections;
using XGCP = Elnovex.NXDL.GroundControlPoint;

namespace Elnovex.NXDL.NRS
{
	public partial class XGCPSets : IDisposable
	{
		/// <summary>
		/// Becomes null only in OnFinalize, and every method checks it first.
		/// </summary>
		private ArrayList m_arrGCP;
		private string m_strName;
		private Elnovex.NXDL.NCC.XSpatialReference m_SR;
		private eGCPSetType m_nType;
		private eGCPSetRefType m_nRefType;

		~XGCPSets()
		{
			Dispose(false);
		}

		public XGCPSets()
		{
			m_strName = null;
			m_SR = null;
			m_arrGCP = new ArrayList();
		}

		private void OnDispose()
		{
			OnFinalize();
		}

		/// <summary>
		/// After this runs, adds are dropped, GetNumGCP returns 0 and GetGCP returns null, so no
		/// call throws.
		/// </summary>
		private void OnFinalize()
		{
			m_SR = null;
			m_strName = null;
			if (m_arrGCP != null)
			{
				m_arrGCP.Clear();
			}
			m_arrGCP = null;
		}

		/// <summary>
		/// gcp is passed by ref but is never reassigned. A null gcp, or a disposed set, leaves the
		/// list unchanged. The same instance can be added more than once.
		/// </summary>
		public void AddGCP(ref XGCP gcp)
		{
			ArrayList arrays = m_arrGCP;
			if (arrays != null)
			{
				XGCP xGCP = gcp;
				if (xGCP != null)
				{
					arrays.Add(xGCP);
					GC.KeepAlive(this);
				}
			}
		}

		/// <summary>
		/// Out-of-range indices return null instead of throwing. For example, with 3 points, Idx 3
		/// or -1 gives null.
		/// </summary>
		public XGCP GetGCP(int Idx)
		{
			if (m_arrGCP == null)
			{
				return null;
			}
			if (Idx >= 0 && Idx < GetNumGCP())
			{
				XGCP item = (XGCP)m_arrGCP[Idx];
				GC.KeepAlive(this);
				return item;
			}
			else
			{
				return null;
			}
		}

		public int GetNumGCP()
		{
			ArrayList gcps = m_arrGCP;
			if (gcps == null)
			{
				return 0;
			}
			int count = gcps.Count;
			GC.KeepAlive(this);
			return count;
		}

		public void RemoveAllGCP()
		{
			ArrayList arrays = m_arrGCP;
			if (arrays != null)
			{
				arrays.Clear();
				GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// ArrayList.Remove drops only the first entry that Equals gcp, and it does nothing if no
		/// entry matches.
		/// </summary>
		public void Remove(XGCP gcp)
		{
			ArrayList arrays = m_arrGCP;
			if (arrays != null)
			{
				if (gcp != null)
				{
					arrays.Remove(gcp);
					GC.KeepAlive(this);
				}
			}
		}

		/// <summary>
		/// Calls the full overload and discards its error arrays and RMS totals. Returns null once
		/// the set has been disposed.
		/// </summary>
		public XWarpCoeff GetWarpCoeffImg2Map(eWarpMethod method)
		{
			int numGCP;
			double[] errY;
			double[] errX = null;
			errY = null;
			ArrayList arrays = m_arrGCP;
			if (arrays == null)
			{
				return null;
			}
			numGCP = arrays.Count;
			errX = new double[numGCP];
			errY = new double[numGCP];
			double rmsX = 0.0;
			double rmsY = 0.0;
			double rms = 0.0;
			GC.KeepAlive(this);
			return this.GetWarpCoeffImg2Map(method, out errX, out errY, ref rmsX, ref rmsY, ref rms);
		}

		/// <summary>
		/// Unlike the image-to-map shortcut, this does not check m_arrGCP. The full overload gets
		/// the call even after disposal.
		/// </summary>
		public XWarpCoeff GetWarpCoeffMap2Img(eWarpMethod method)
		{
			double rms;
			double rmsY;
			double rmsX;
			double[] errY;
			double[] errX = null;
			errY = null;
			rmsX = 0.0;
			rmsY = 0.0;
			rms = 0.0;
			return this.GetWarpCoeffMap2Img(method, out errX, out errY, ref rmsX, ref rmsY, ref rms);
		}

		public string Name
		{
			get
			{
				return this.m_strName;
			}
			set
			{
				this.m_strName = value;
			}
		}

		public Elnovex.NXDL.NCC.XSpatialReference SR
		{
			get
			{
				return this.m_SR;
			}
			set
			{
				this.m_SR = value;
			}
		}

		public eGCPSetType Type
		{
			get
			{
				return this.m_nType;
			}
			set
			{
				this.m_nType = value;
			}
		}

		public eGCPSetRefType RefType
		{
			get
			{
				return this.m_nRefType;
			}
			set
			{
				this.m_nRefType = value;
			}
		}

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(System.Boolean disposing)
		{
				if (disposing)
				{
					OnDispose();
				}
				else
				{
					OnFinalize();
				}
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}

	public partial class XROI : IDisposable
	{
		/// <summary>
		/// Null when the 256-byte allocation came back null. In that case every query returns its
		/// fallback.
		/// </summary>
		private unsafe Elnovex.XDL.RS.XROI* m_pROI;

		~XROI()
		{
			Dispose(false);
		}

		/// <summary>
		/// Builds a new native region the same way as the default constructor. It then merges the
		/// region at obj into it through CombineRoi when obj is non-zero; obj itself is not stored.
		/// </summary>
		public unsafe XROI(IntPtr obj)
		{
			Elnovex.XDL.RS.XROI* pMemory = ((Elnovex.XDL.RS.XROI*)global::Module1.AllocateMemory(256uL));
			// bFailed stays true only if CloneRoi throws. The finally block then frees the raw
			// block, using the same 256-byte size, before the exception propagates. A null
			// allocation is not treated as a failure and leaves m_pROI null.
			Boolean bFailed=true;
			Elnovex.XDL.RS.XROI* pNewROI;
			try
			{
				if (pMemory != null)
				{
					pNewROI = global::Module1.CloneRoi(pMemory);
					bFailed=false;
				}
				else
				{
					pNewROI = null;
					bFailed=false;
				}
			}
			finally
			{
				if (bFailed)
				global::Module1.@delete(pMemory,256uL);
			}
			m_pROI = pNewROI;
			void* pSource = obj.ToPointer();
			if (pSource != null)
			{
				global::Module1.CombineRoi(m_pROI,(Elnovex.XDL.RS.XROI*)pSource);
			}
			GC.KeepAlive(this);
		}

		public unsafe XROI()
		{
			Elnovex.XDL.RS.XROI* pMemory = ((Elnovex.XDL.RS.XROI*)global::Module1.AllocateMemory(256uL));
			Boolean bFailed=true;
			Elnovex.XDL.RS.XROI* pNewROI;
			try
			{
				if (pMemory != null)
				{
					pNewROI = global::Module1.CloneRoi(pMemory);
					bFailed=false;
				}
				else
				{
					pNewROI = null;
					bFailed=false;
				}
			}
			finally
			{
				if (bFailed)
				global::Module1.@delete(pMemory,256uL);
			}
			m_pROI = pNewROI;
			GC.KeepAlive(this);
		}

		private void OnDispose()
		{
			OnFinalize();
		}

		/// <summary>
		/// Returns what TestRoiPoint reports for the vertex's x, y and z, or 0 when there is no
		/// native region.
		/// </summary>
		public unsafe int AddVert(XVertex3d vt)
		{
			Elnovex.XDL.RS.XROI* pROI;
			int nResult;
			pROI = m_pROI;
			if (pROI != null)
			{
				nResult = global::Module1.TestRoiPoint(pROI,vt.x,vt.y,vt.z);
				GC.KeepAlive(this);
			}
			else
			{
				nResult = 0;
			}
			return nResult;
		}

		public unsafe int GetVertSize()
		{
			Elnovex.XDL.RS.XROI* pROI;
			int nResult;
			pROI = m_pROI;
			if (pROI != null)
			{
				nResult = global::Module1.GetRoiSize(pROI);
				GC.KeepAlive(this);
			}
			else
			{
				nResult = 0;
			}
			return nResult;
		}

		public unsafe void RemoveVertAll()
		{
			Elnovex.XDL.RS.XROI* pROI;
			pROI = m_pROI;
			if (pROI != null)
			{
				global::Module1.ResetRoi(pROI);
				GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Without a region, GetMin falls back to -1.7E+308 and GetMax to 1.7E+308, so an empty
		/// wrapper reports the widest range. The other statistics fall back to 0.0.
		/// </summary>
		public unsafe double GetMin(int nBandIdx)
		{
			Elnovex.XDL.RS.XROI* pROI;
			double dResult;
			pROI = m_pROI;
			if (pROI != null)
			{
				dResult = global::Module1.GetRoiCentroid(pROI,nBandIdx);
				GC.KeepAlive(this);
			}
			else
			{
				dResult = -1.7E+308;
			}
			return dResult;
		}

		public unsafe double GetMax(int nBandIdx)
		{
			double dResult;
			Elnovex.XDL.RS.XROI* pROI;
			pROI = m_pROI;
			if (pROI != null)
			{
				dResult = global::Module1.GetRoiPerimeter(pROI,nBandIdx);
				GC.KeepAlive(this);
			}
			else
			{
				dResult = 1.7E+308;
			}
			return dResult;
		}

		public unsafe double GetMean(int nBandIdx)
		{
			Elnovex.XDL.RS.XROI* pROI;
			double dResult;
			pROI = m_pROI;
			if (pROI != null)
			{
				dResult = global::Module1.GetRoiArea(pROI,nBandIdx);
				GC.KeepAlive(this);
			}
			else
			{
				dResult = 0.0;
			}
			return dResult;
		}

		public unsafe double GetStd(int nBandIdx)
		{
			Elnovex.XDL.RS.XROI* pROI;
			double dResult;
			pROI = m_pROI;
			if (pROI != null)
			{
				dResult = global::Module1.GetRoiSum(pROI,nBandIdx);
				GC.KeepAlive(this);
			}
			else
			{
				dResult = 0.0;
			}
			return dResult;
		}

		public unsafe double GetCovariance(int nBandIdxA, int nBandIdxB)
		{
			Elnovex.XDL.RS.XROI* pROI;
			double dResult;
			pROI = m_pROI;
			if (pROI != null)
			{
				dResult = global::Module1.GetRoiMax(pROI,nBandIdxA,nBandIdxB);
				GC.KeepAlive(this);
			}
			else
			{
				dResult = 0.0;
			}
			return dResult;
		}

		public unsafe double GetCovarianceInverse(int nBandIdxA, int nBandIdxB)
		{
			Elnovex.XDL.RS.XROI* pROI;
			double dResult;
			pROI = m_pROI;
			if (pROI != null)
			{
				dResult = global::Module1.GetRoiMin(pROI,nBandIdxA,nBandIdxB);
				GC.KeepAlive(this);
			}
			else
			{
				dResult = 0.0;
			}
			return dResult;
		}

		public unsafe double GetCorrelation(int nBandIdxA, int nBandIdxB)
		{
			Elnovex.XDL.RS.XROI* pROI;
			double dResult;
			pROI = m_pROI;
			if (pROI != null)
			{
				dResult = global::Module1.GetRoiMean(pROI,nBandIdxA,nBandIdxB);
				GC.KeepAlive(this);
			}
			else
			{
				dResult = 0.0;
			}
			return dResult;
		}

		/// <summary>
		/// The native count is unsigned and is cast to long. In an unchecked context, a count above
		/// long.MaxValue comes out negative.
		/// </summary>
		public unsafe long GetHistogram(int nBandIdx, int nIndex)
		{
			Elnovex.XDL.RS.XROI* pROI;
			ulong nCount;
			pROI = m_pROI;
			if (pROI != null)
			{
				nCount = global::Module1.GetRoiCount(pROI,nBandIdx,nIndex);
				GC.KeepAlive(this);
				return (long)nCount;
			}
			else
			{
				return 0;
			}
		}

		public unsafe double GetSum(int nBandIdx)
		{
			Elnovex.XDL.RS.XROI* pROI;
			double dResult;
			pROI = m_pROI;
			if (pROI != null)
			{
				dResult = global::Module1.GetRoiColumnValue(pROI,nBandIdx);
				GC.KeepAlive(this);
			}
			else
			{
				dResult = 0.0;
			}
			return dResult;
		}

		public unsafe double GetSumSquare(int nBandIdx)
		{
			Elnovex.XDL.RS.XROI* pROI;
			double dResult;
			pROI = m_pROI;
			if (pROI != null)
			{
				dResult = global::Module1.GetRoiRowValue(pROI,nBandIdx);
				GC.KeepAlive(this);
			}
			else
			{
				dResult = 0.0;
			}
			return dResult;
		}

		public unsafe double GetSumProduct(int nBandIdxA, int nBandIdxB)
		{
			Elnovex.XDL.RS.XROI* pROI;
			double dResult;
			pROI = m_pROI;
			if (pROI != null)
			{
				dResult = global::Module1.GetRoiValue(pROI,nBandIdxA,nBandIdxB);
				GC.KeepAlive(this);
			}
			else
			{
				dResult = 0.0;
			}
			return dResult;
		}

		/// <summary>
		/// Returns IntPtr.Zero when no region is held. Each call returns the same address, not a
		/// copy of the region.
		/// </summary>
		public unsafe IntPtr GetUnmannedObj()
		{
			IntPtr pointer = new IntPtr((void*)m_pROI);
			GC.KeepAlive(this);
			return pointer;
		}

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(System.Boolean disposing)
		{
				if (disposing)
				{
					OnDispose();
				}
				else
				{
					OnFinalize();
				}
		}
		/// <summary>
		/// SuppressFinalize after Dispose(true) keeps the finalizer from running OnFinalize a
		/// second time.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}

	public partial class XSIG : IDisposable
	{
		private unsafe Elnovex.XDL.RS.XRSSIG* m_pSIG;
		/// <summary>
		/// A managed list only: adding or removing entries here makes no Module1 call.
		/// </summary>
		private ArrayList m_arrROI;

		~XSIG()
		{
			Dispose(false);
		}

		/// <summary>
		/// Uses the same allocate-then-clone steps as XROI, with CloneSignature. The ROI list is
		/// created even when the native signature is null.
		/// </summary>
		public unsafe XSIG()
		{
			Elnovex.XDL.RS.XRSSIG* pMemory = ((Elnovex.XDL.RS.XRSSIG*)global::Module1.AllocateMemory(256uL));
			Boolean bFailed=true;
			Elnovex.XDL.RS.XRSSIG* pNewSIG;
			try
			{
				if (pMemory != null)
				{
					pNewSIG = global::Module1.CloneSignature(pMemory);
					bFailed=false;
				}
				else
				{
					pNewSIG = null;
					bFailed=false;
				}
			}
			finally
			{
				if (bFailed)
				global::Module1.@delete(pMemory,256uL);
			}
			m_pSIG = pNewSIG;
			m_arrROI = new ArrayList();
		}

		private void OnDispose()
		{
			OnFinalize();
		}

		/// <summary>
		/// Returns the ArrayList index of the new entry, or 0 after disposal. Null roi values are
		/// accepted and stored.
		/// </summary>
		public int AddROI(XROI roi)
		{
			ArrayList arrROI;
			int nIndex;
			arrROI = m_arrROI;
			if (arrROI != null)
			{
				nIndex = arrROI.Add(roi);
				GC.KeepAlive(this);
			}
			else
			{
				nIndex = 0;
			}
			return nIndex;
		}

		/// <summary>
		/// Indices outside 0 to Count-1 return null.
		/// </summary>
		public XROI GetROIAt(int nIndex)
		{
			ArrayList arrROI;
			int nCount;
			XROI roi;
			arrROI = m_arrROI;
			if (arrROI != null)
			{
				nCount = arrROI.Count;
				if (nIndex >= 0 && nIndex < nCount)
				{
					roi = (XROI)m_arrROI[nIndex];
					GC.KeepAlive(this);
					return roi;
				}
				else
				{
					GC.KeepAlive(this);
				}
			}
			return null;
		}

		public int GetROISize()
		{
			ArrayList arrROI;
			int nCount;
			arrROI = m_arrROI;
			if (arrROI != null)
			{
				nCount = arrROI.Count;
				GC.KeepAlive(this);
			}
			else
			{
				nCount = 0;
			}
			return nCount;
		}

		/// <summary>
		/// Out-of-range indices are ignored. A removal shifts later entries down by one, so an
		/// index returned earlier by AddROI can point to a different region afterwards.
		/// </summary>
		public void RemoveROIAt(int nIndex)
		{
			ArrayList arrROI;
			int nCount;
			arrROI = m_arrROI;
			if (arrROI != null)
			{
				nCount = arrROI.Count;
				if (nIndex >= 0 && nIndex < nCount)
				{
					m_arrROI.RemoveAt(nIndex);
					GC.KeepAlive(this);
				}
				else
				{
					GC.KeepAlive(this);
				}
			}
		}

		public void RemoveROIAll()
		{
			ArrayList arrROI;
			arrROI = m_arrROI;
			if (arrROI != null)
			{
				arrROI.Clear();
				GC.KeepAlive(this);
			}
		}

		public unsafe IntPtr GetUnmannedObj()
		{
			IntPtr pointer = new IntPtr((void*)m_pSIG);
			GC.KeepAlive(this);
			return pointer;
		}

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(System.Boolean disposing)
		{
				if (disposing)
				{
					OnDispose();
				}
				else
				{
					OnFinalize();
				}
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}

	public partial class XTINDataSet : IDisposable
	{
		/// <summary>
		/// Internal, so other code in the assembly can reach it directly. GetNativePtr returns
		/// IntPtr.Zero while it is null.
		/// </summary>
		internal unsafe Elnovex.XDL.CG.tagXTINData* m_pTinDataSet;

		~XTINDataSet()
		{
			Dispose(false);
		}

		private void OnDispose()
		{
			OnFinalize();
		}

		public unsafe IntPtr GetNativePtr()
		{
			IntPtr pointer = new IntPtr((void*)m_pTinDataSet);
			GC.KeepAlive(this);
			return pointer;
		}

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(System.Boolean disposing)
		{
				if (disposing)
				{
					OnDispose();
				}
				else
				{
					OnFinalize();
				}
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
}
