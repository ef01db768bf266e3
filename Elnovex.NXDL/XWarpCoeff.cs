/*
 * Owns a 216-byte native warp-coefficient block: each constructor allocates it with Module1.@new,
 * initializes it with ConstructWarpCoeff and may then copy another block into it with
 * CopyWarpCoeff. CreateRotation fills the block in place, NativePtr exposes or replaces its
 * address, and disposal frees it with Module1.delete and clears the pointer.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace Elnovex.NXDL
{
	public partial class XWarpCoeff : IDisposable
	{

		internal unsafe Elnovex.XDL.XWarpCoeff* nativePointer;

		public unsafe XWarpCoeff(XWarpCoeff a)
		{
			Elnovex.XDL.XWarpCoeff* _pWC;
			Elnovex.XDL.XWarpCoeff* xWarpCoeffPointer = (Elnovex.XDL.XWarpCoeff*)Module1.@new(216ul);
			bool nativeVarRef = false;
			// If ConstructWarpCoeff throws, the flag stays false and the finally block frees the
			// raw allocation, so a failed initialization does not keep the memory.
			try
			{
				if (xWarpCoeffPointer != null)
				{
					_pWC = Module1.ConstructWarpCoeff(xWarpCoeffPointer);
					nativeVarRef = true;
				}
				else
				{
					_pWC = null;
					nativeVarRef = true;
				}
			}
			finally
			{
				if (!nativeVarRef)
				{
					Module1.delete((void*)xWarpCoeffPointer, 216ul);
				}
			}
			this.nativePointer = _pWC;
			// A null source, or one whose block is gone, leaves the new instance
			// default-initialized.
			if (a != null)
			{
				Elnovex.XDL.XWarpCoeff* _pWarpCoeff = a.nativePointer;
				if (_pWarpCoeff != null)
				{
					Module1.CopyWarpCoeff(_pWC, _pWarpCoeff);
				}
			}
			GC.KeepAlive(this);
		}

		public unsafe XWarpCoeff(IntPtr pObj)
		{
			Elnovex.XDL.XWarpCoeff* __this_;
			Elnovex.XDL.XWarpCoeff* _pWC = (Elnovex.XDL.XWarpCoeff*)Module1.@new(216ul);
			bool nativeVarRef = false;
			try
			{
				if (_pWC != null)
				{
					__this_ = Module1.ConstructWarpCoeff(_pWC);
					nativeVarRef = true;
				}
				else
				{
					__this_ = null;
					nativeVarRef = true;
				}
			}
			finally
			{
				if (!nativeVarRef)
				{
					Module1.delete((void*)_pWC, 216ul);
				}
			}
			this.nativePointer = __this_;
			// pObj is read as the address of a native block; IntPtr.Zero skips the copy and leaves
			// the defaults.
			Elnovex.XDL.XWarpCoeff* uIntPtrPointer = (Elnovex.XDL.XWarpCoeff*)pObj.ToPointer();
			if (uIntPtrPointer != null)
			{
				Module1.CopyWarpCoeff(this.nativePointer, uIntPtrPointer);
			}
			GC.KeepAlive(this);
		}

		public unsafe XWarpCoeff()
		{
			Elnovex.XDL.XWarpCoeff* __this_;
			Elnovex.XDL.XWarpCoeff* xWarpCoeffPointer = (Elnovex.XDL.XWarpCoeff*)Module1.@new(216ul);
			bool nativeVarRef = false;
			try
			{
				if (xWarpCoeffPointer != null)
				{
					__this_ = Module1.ConstructWarpCoeff(xWarpCoeffPointer);
					nativeVarRef = true;
				}
				else
				{
					__this_ = null;
					nativeVarRef = true;
				}
			}
			finally
			{
				if (!nativeVarRef)
				{
					Module1.delete((void*)xWarpCoeffPointer, 216ul);
				}
			}
			this.nativePointer = __this_;
			GC.KeepAlive(this);
		}

		private void m_vDispose()
		{
			this.m_vDisposeUnmanaged();
		}

		private unsafe void m_vDisposeUnmanaged()
		{
			Elnovex.XDL.XWarpCoeff* warpCoeff = this.nativePointer;
			if (warpCoeff != null)
			{
				Module1.delete((void*)warpCoeff, 216ul);
			}
			// Clearing the pointer makes a second Dispose and later CreateRotation calls do
			// nothing.
			this.nativePointer = null;
		}

		public unsafe void CreateRotation(double angle, double centerX, double centerY)
		{
			Elnovex.XDL.XWarpCoeff* warpCoeff = this.nativePointer;
			// Without a block the call is ignored.
			if (warpCoeff != null)
			{
				Module1.CreateWarpRotation(warpCoeff, angle, centerX, centerY);
				GC.KeepAlive(this);
			}
		}

		public unsafe IntPtr NativePtr
		{
			get
			{
				IntPtr intPtrPointer = new IntPtr((void*)this.nativePointer);
				GC.KeepAlive(this);
				return intPtrPointer;
			}
			set
			{
				// The address is stored as given, without freeing the block held before; disposal
				// later passes whatever is stored here to Module1.delete as 216 bytes.
				this.nativePointer = (Elnovex.XDL.XWarpCoeff*)value.ToPointer();
				GC.KeepAlive(this);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				this.m_vDispose();
			}
			else
			{
				this.m_vDisposeUnmanaged();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
}
