/*
 * Mirrors an 8-byte native handle; Destroy passes the handle's address to Module1.ReleaseFnHandle
 * so the native side releases it.
 */
using System;
using System.Drawing;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
namespace Elnovex.XDL
{
	[NativeCppClass,
		StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct NativeHandle2
	{
		private Int64 __FuncOwnedV;
		public static unsafe void Destroy(NativeHandle2* A_0)
		{
			Module1.ReleaseFnHandle(A_0);
		}
	}
}
