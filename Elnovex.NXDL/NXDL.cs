/*
 * Wraps a native grid, a native real-valued matrix and a native graph in managed IDisposable
 * classes, each owning one pointer to a fixed-size block (72, 24 and 80 bytes) taken from
 * XdlNative.Allocate. The grid and graph constructors build a native object inside that block.
 * Every later method passes the pointer to the matching XdlNative function and then calls
 * GC.KeepAlive, so the wrapper stays reachable until the native call returns. Releasing first
 * calls the native destruct or free routine, then returns the block with the same size it was
 * allocated with, then nulls the pointer. A second Dispose therefore finds null and does nothing.
 */
using System;
using Elnovex.XDL;

namespace Elnovex.NXDL
{
	
	public partial class XGrid : IDisposable
	{
		
		/// <summary>
		/// Points at the 72-byte block built by a constructor. It is null when Allocate returned
		/// null. It can also be replaced through NativePtr.
		/// </summary>
		internal unsafe Elnovex.XDL.XGrid* m_pGrid;
		
		internal unsafe Elnovex.XDL.XGrid* m_pGridTmp;

		
		
		
		/// <summary>
		/// Builds a grid of RSize rows by CSize columns over the caller's buffer. dataType is
		/// passed as its int value, and the final argument is fixed at true.
		/// </summary>
		public unsafe XGrid(int RSize, int CSize, eDataType dataType, IntPtr data)
		{
			Elnovex.XDL.XGrid* pGrid;
			void* pData = data.ToPointer();
			Elnovex.XDL.XGrid* ptr = (Elnovex.XDL.XGrid*)XdlNative.Allocate(72uL);
			// The flag is set only after XGridConstruct returns. If that call throws, the finally
			// block frees the raw block so it does not leak before m_pGrid is ever set.
			bool flag = false;
			try
			{
				if (ptr != null)
				{
					pGrid = XdlNative.XGridConstruct(ptr, pData, RSize, CSize, (int)dataType, true);
					flag = true;
				}
				else
				{
					pGrid = null;
					flag = true;
				}
			}
			finally
			{
				if (!flag)
				{
					XdlNative.Free(ptr, 72uL);
				}
			}
			// When Allocate returned null, the grid pointer stays null.
			m_pGrid = pGrid;
			GC.KeepAlive(this);
		}

		
		
		
		/// <summary>
		/// Follows the same allocate, construct and free-on-throw steps, but passes only the size
		/// and type, so no caller buffer is involved.
		/// </summary>
		public unsafe XGrid(int RSize, int CSize, eDataType dataType)
		{
			Elnovex.XDL.XGrid* ptr = (Elnovex.XDL.XGrid*)XdlNative.Allocate(72uL);
			bool flag = false;
			Elnovex.XDL.XGrid* pGrid;
			try
			{
				if (ptr != null)
				{
					pGrid = XdlNative.XGridConstruct(ptr, RSize, CSize, (int)dataType);
					flag = true;
				}
				else
				{
					pGrid = null;
					flag = true;
				}
			}
			finally
			{
				if (!flag)
				{
					XdlNative.Free(ptr, 72uL);
				}
			}
			m_pGrid = pGrid;
			GC.KeepAlive(this);
		}

		
		
		
		/// <summary>
		/// Builds an empty grid, which Subset and both flips use as their output target.
		/// </summary>
		public unsafe XGrid()
		{
			Elnovex.XDL.XGrid* ptr = (Elnovex.XDL.XGrid*)XdlNative.Allocate(72uL);
			bool flag = false;
			Elnovex.XDL.XGrid* pGrid;
			try
			{
				if (ptr != null)
				{
					pGrid = XdlNative.XGridConstruct(ptr);
					flag = true;
				}
				else
				{
					pGrid = null;
					flag = true;
				}
			}
			finally
			{
				if (!flag)
				{
					XdlNative.Free(ptr, 72uL);
				}
			}
			m_pGrid = pGrid;
			m_pGridTmp = null;
		}

		private void Destroy()
		{
			ReleaseNative();
		}

		/// <summary>
		/// Destructs the grid, which frees its pixels, before freeing its 72-byte block, then
		/// clears the field so repeated disposal does nothing.
		/// </summary>
		private unsafe void ReleaseNative()
		{
			Elnovex.XDL.XGrid* pGrid = m_pGrid;
			if (pGrid != null)
			{
				XdlNative.XGridDestruct(pGrid);
				XdlNative.Free(pGrid, 72uL);
			}
			m_pGrid = null;
		}

		
		
		/// <summary>
		/// Hands the new row and column counts to the native grid and returns whatever XGridReform
		/// returns.
		/// </summary>
		public unsafe bool Reform(int RSize, int CSize)
		{
			bool result = XdlNative.XGridReform(m_pGrid, RSize, CSize);
			GC.KeepAlive(this);
			return result;
		}

		
		/// <summary>
		/// gridNew is created before the native call, so it is set even when the result is false.
		/// The caller owns it and must dispose it.
		/// </summary>
		public unsafe bool Subset(out XGrid gridNew, int R1, int R2, int C1, int C2)
		{
			gridNew = new XGrid();
			bool result = XdlNative.XGridSubset(m_pGrid, gridNew.m_pGrid, R1, R2, C1, C2);
			GC.KeepAlive(this);
			return result;
		}

		
		/// <summary>
		/// Follows the same pattern as Subset: the new grid always exists and belongs to the
		/// caller, whatever the result.
		/// </summary>
		public unsafe bool FlipVert(out XGrid gridNew)
		{
			gridNew = new XGrid();
			bool result = XdlNative.XGridFlipVert(m_pGrid, gridNew.m_pGrid);
			GC.KeepAlive(this);
			return result;
		}

		
		/// <summary>
		/// Like FlipVert, this writes into a freshly built grid that the caller must dispose.
		/// </summary>
		public unsafe bool FlipHorz(out XGrid gridNew)
		{
			gridNew = new XGrid();
			bool result = XdlNative.XGridFlipHorz(m_pGrid, gridNew.m_pGrid);
			GC.KeepAlive(this);
			return result;
		}

		public unsafe void Zerorize()
		{
			XdlNative.XGridZerorize(m_pGrid);
			GC.KeepAlive(this);
		}

		
		public unsafe void FillValue(double val)
		{
			// The three trailing arguments are fixed at 1.7E+308, the same value Inverse returns
			// when there is no handle.
			XdlNative.XGridFillValue(m_pGrid, val, 1.7E+308, 1.7E+308, 1.7E+308);
			GC.KeepAlive(this);
		}

		
		
		/// <summary>
		/// The setter does not release the block held before. Dispose later destructs and frees
		/// whatever pointer was set last, treating it as a 72-byte grid.
		/// </summary>
		public unsafe nint NativePtr
		{
			get
			{
				nint result = new IntPtr(m_pGrid);
				GC.KeepAlive(this);
				return result;
			}
			set
			{
				m_pGrid = (Elnovex.XDL.XGrid*)((IntPtr)value).ToPointer();
				GC.KeepAlive(this);
			}
		}

		
		
		/// <summary>
		/// Both branches end in ReleaseNative; disposing only routes the call through Destroy.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Destroy();
				return;
			}
			ReleaseNative();
		}

		/// <summary>
		/// Finalization is suppressed only after the native block has been released.
		/// </summary>
		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
	
	public class XMatREAL64 : IDisposable
	{
		/// <summary>
		/// Rows, Cols and Data are read directly by CopyFrom(fa*) and Identity. Data is row-major,
		/// so element (r, c) sits at r * Cols + c.
		/// </summary>
		private unsafe MatrixHandle* m_pMatrix;

		/// <summary>
		/// Allocates the 24-byte handle, empty until Alloc gives it a size.
		/// </summary>
		public unsafe XMatREAL64()
		{
			m_pMatrix = (MatrixHandle*)XdlNative.Allocate(24uL);
		}

		/// <summary>
		/// Returns 0 when there is no handle instead of calling native code.
		/// </summary>
		public unsafe int RowSize
		{
			get
			{
				int result = (m_pMatrix != null) ? XdlNative.MatrixRowSize(m_pMatrix) : 0;
				GC.KeepAlive(this);
				return result;
			}
		}

		public unsafe int ColumnSize
		{
			get
			{
				int result = (m_pMatrix != null) ? XdlNative.MatrixColumnSize(m_pMatrix) : 0;
				GC.KeepAlive(this);
				return result;
			}
		}

		/// <summary>
		/// Takes the size and contents of mat1. Returns false when either side has no handle.
		/// </summary>
		public unsafe bool Copy(XMatREAL64 mat1)
		{
			if (m_pMatrix == null || mat1 == null || mat1.m_pMatrix == null)
			{
				return false;
			}
			bool result = XdlNative.MatrixCopy(m_pMatrix, mat1.m_pMatrix);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Takes its values, row by row, from a native holder of floats; false without a handle.
		/// </summary>
		public unsafe bool CopyFrom(Elnovex.XDL.fa* pMat)
		{
			// Copies Rows * Cols elements using this matrix's current size, which does not change.
			// For a 2x3 matrix that is 6 values, so pMat must hold at least that many.
			for (int i = 0; m_pMatrix != null && i < m_pMatrix->Rows * m_pMatrix->Cols; i++)
			{
				m_pMatrix->Data[i] = pMat->Data[i];
			}
			return m_pMatrix != null;
		}

		/// <summary>
		/// Takes the size and values of a native matrix (fb); false without a handle.
		/// </summary>
		public unsafe bool CopyFrom(Elnovex.XDL.fb* pMat)
		{
			// The fb pointer is handed to MatrixCopy as a MatrixHandle pointer, with this matrix
			// as the destination.
			return m_pMatrix != null && XdlNative.MatrixCopy(m_pMatrix, (MatrixHandle*)pMat);
		}

		/// <summary>
		/// Gives its size and values to a native matrix (fb); false without a handle.
		/// </summary>
		public unsafe bool CopyTo(Elnovex.XDL.fb* pMat)
		{
			return m_pMatrix != null && XdlNative.MatrixCopy((MatrixHandle*)pMat, m_pMatrix);
		}

		/// <summary>
		/// Ones on the diagonal, zeros elsewhere.
		/// </summary>
		public unsafe void Identity()
		{
			// Zerorize clears every element first, then the loop sets min(Rows, Cols) diagonal
			// entries. For a 2x3 matrix it writes index 0 and index 1 * 3 + 1 = 4.
			Zerorize();
			for (int i = 0; m_pMatrix != null && i < Math.Min(m_pMatrix->Rows, m_pMatrix->Cols); i++)
			{
				m_pMatrix->Data[i * m_pMatrix->Cols + i] = 1.0;
			}
		}

		private void Destroy()
		{
			ReleaseNative();
		}

		private unsafe void ReleaseNative()
		{
			MatrixHandle* pMatrix = m_pMatrix;
			if (pMatrix != null)
			{
				MatrixHandle* value = pMatrix;
				// MatrixFree runs before the 24-byte handle itself is returned with Free.
				XdlNative.MatrixFree(value);
				XdlNative.Free(value, 24uL);
			}
			m_pMatrix = null;
		}

		public unsafe nint GetNativeMatrix()
		{
			nint result = new IntPtr(m_pMatrix);
			GC.KeepAlive(this);
			return result;
		}

		/// <summary>
		/// Unlike ReleaseNative, this keeps the handle block and leaves the pointer set, so Alloc
		/// can be called again afterwards.
		/// </summary>
		public unsafe void Free()
		{
			MatrixHandle* pMatrix = m_pMatrix;
			if (pMatrix != null)
			{
				XdlNative.MatrixFree(pMatrix);
				GC.KeepAlive(this);
			}
		}

		
		/// <summary>
		/// Returns false without a handle or when MatrixAlloc fails, and in either case nothing is
		/// zero-filled. On success every element starts at zero.
		/// </summary>
		public unsafe bool Alloc(int nRowSize, int nColumnSize)
		{
			MatrixHandle* pMatrix = m_pMatrix;
			if (pMatrix == null)
			{
				return false;
			}
			if (XdlNative.MatrixAlloc(pMatrix, nRowSize, nColumnSize))
			{
				XdlNative.MatrixZerorize(m_pMatrix);
				GC.KeepAlive(this);
				return true;
			}
			return false;
		}

		public unsafe void Zerorize()
		{
			MatrixHandle* pMatrix = m_pMatrix;
			if (pMatrix != null)
			{
				XdlNative.MatrixZerorize(pMatrix);
				GC.KeepAlive(this);
			}
		}

		public unsafe void Transpose()
		{
			MatrixHandle* pMatrix = m_pMatrix;
			if (pMatrix != null)
			{
				XdlNative.MatrixTranspose(pMatrix);
				GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Returns 1.7E+308 without a handle; otherwise it returns the native result.
		/// </summary>
		public unsafe double Inverse()
		{
			MatrixHandle* pMatrix = m_pMatrix;
			if (null == pMatrix)
			{
				return 1.7E+308;
			}
			double result = XdlNative.MatrixInverse(pMatrix);
			GC.KeepAlive(this);
			return result;
		}

		
		/// <summary>
		/// Returns false without a handle rather than calling native code.
		/// </summary>
		public unsafe bool InverseL()
		{
			if (m_pMatrix == null)
			{
				return false;
			}
			bool result = XdlNative.MatrixInverseL(m_pMatrix);
			GC.KeepAlive(this);
			return result;
		}

		
		/// <summary>
		/// Returns false without a handle, as InverseL does.
		/// </summary>
		public unsafe bool InverseR()
		{
			if (m_pMatrix == null)
			{
				return false;
			}
			bool result = XdlNative.MatrixInverseR(m_pMatrix);
			GC.KeepAlive(this);
			return result;
		}

		
		/// <summary>
		/// Returns false without a handle, and GC.KeepAlive runs on both paths.
		/// </summary>
		public unsafe bool InverseP()
		{
			bool result;
			MatrixHandle* pMatrix = m_pMatrix;
			if (pMatrix != null)
			{
				result = XdlNative.MatrixInverseP(pMatrix);
			}
			else
			{
				result = false;
			}
			GC.KeepAlive(this);
			return result;
		}

		
		
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Destroy();
				return;
			}
			ReleaseNative();
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
	
	/// <summary>
	/// Owns an 80-byte native graph block, built and released with the same guarded steps as XGrid.
	/// </summary>
	public class XGraph : IDisposable
	{
		/// <summary>
		/// The field is protected, so derived classes can reach the native graph.
		/// </summary>
		protected unsafe Elnovex.XDL.CG.XGraph* m_pNative;

		
		public unsafe XGraph()
		{
			Elnovex.XDL.CG.XGraph* ptr = (Elnovex.XDL.CG.XGraph*)XdlNative.Allocate(80uL);
			bool flag = false;
			Elnovex.XDL.CG.XGraph* native;
			try
			{
				if (ptr != null)
				{
					native = XdlNative.XGraphConstruct(ptr);
					flag = true;
				}
				else
				{
					native = null;
					flag = true;
				}
			}
			finally
			{
				if (!flag)
				{
					XdlNative.Free(ptr, 80uL);
				}
			}
			m_pNative = native;
			GC.KeepAlive(this);
		}

		private void Destroy()
		{
			ReleaseNative();
		}

		private unsafe void ReleaseNative()
		{
			Elnovex.XDL.CG.XGraph* pNative = m_pNative;
			if (pNative != null)
			{
				Elnovex.XDL.CG.XGraph* value = pNative;
				XdlNative.XGraphDestruct(value);
				XdlNative.Free(value, 80uL);
			}
			m_pNative = null;
		}

		
		
		/// <summary>
		/// None of the graph methods check m_pNative for null; each passes it straight to
		/// XdlNative.
		/// </summary>
		public unsafe bool SetNumNodes(int nNumNodes)
		{
			bool result = XdlNative.XGraphSetNumNodes(m_pNative, nNumNodes);
			GC.KeepAlive(this);
			return result;
		}

		
		
		public unsafe bool AddEdge(int nS, int nE, double weight)
		{
			bool result = XdlNative.XGraphAddEdge(m_pNative, nS, nE, weight);
			GC.KeepAlive(this);
			return result;
		}

		
		
		public unsafe bool RemoveEdge(int nS, int nE)
		{
			bool result = XdlNative.XGraphRemoveEdge(m_pNative, nS, nE);
			GC.KeepAlive(this);
			return result;
		}

		public unsafe void RemoveAllEdges()
		{
			XdlNative.XGraphRemoveAllEdges(m_pNative);
			GC.KeepAlive(this);
		}

		
		
		/// <summary>
		/// Runs from start node nS inside the native graph. GetCost afterwards reads a node's value
		/// from that same native object.
		/// </summary>
		public unsafe bool Dijkstra(int nS)
		{
			bool result = XdlNative.XGraphDijkstra(m_pNative, nS);
			GC.KeepAlive(this);
			return result;
		}

		
		
		public unsafe double GetCost(int nNodeIndex)
		{
			double result = XdlNative.XGraphGetCost(m_pNative, nNodeIndex);
			GC.KeepAlive(this);
			return result;
		}

		
		
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Destroy();
				return;
			}
			ReleaseNative();
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
	
	/// <summary>
	/// Xmt declares no members.
	/// </summary>
	public class Xmt
	{
	}
}
