using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Elnovex.XDL;
using Elnovex.XDL.CC;

namespace Elnovex.NXDL.NCC
{
	/// <summary>
	/// A point transform from one spatial reference to another, fixed when it is created.
	/// Geographic coordinates are longitude, latitude in degrees.
	/// </summary>
	public class XCoordinateTransformation : IDisposable
	{
		internal unsafe Elnovex.XDL.CC.XCoordinateTransformation* nativePointer;

		public unsafe XCoordinateTransformation()
		{
			this.nativePointer = (Elnovex.XDL.CC.XCoordinateTransformation*)XdlNative.Allocate(8ul);
			GC.KeepAlive(this);
		}

		~XCoordinateTransformation()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// False when either reference is null or has no coordinate system; the transform then
		/// leaves points alone.
		/// </summary>
		public unsafe bool CreateCoordinateTransform(ref XSpatialReference src, ref XSpatialReference dst)
		{
			bool ok = src != null && dst != null && CcNative.CTCreate(this.nativePointer, src.nativePointer, dst.nativePointer);
			GC.KeepAlive(src);
			GC.KeepAlive(dst);
			GC.KeepAlive(this);
			return ok;
		}

		/// <summary>
		/// Transforms x, y in place; false, with both unchanged, when it cannot.
		/// </summary>
		public unsafe bool TransformPt(ref double x, ref double y)
		{
			bool ok = CcNative.CTTransform(this.nativePointer, ref x, ref y);
			GC.KeepAlive(this);
			return ok;
		}

		/// <summary>
		/// Transforms x, y into tx, ty; false, with tx and ty unchanged, when it cannot.
		/// </summary>
		public bool TransformPt(double x, double y, ref double tx, ref double ty)
		{
			if (!this.TransformPt(ref x, ref y))
			{
				return false;
			}
			tx = x;
			ty = y;
			return true;
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			XdlNative.Free(this.nativePointer, 8ul);
			this.nativePointer = null;
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
}
