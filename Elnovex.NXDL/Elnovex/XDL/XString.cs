/*
 * An eight-byte native value kept as a blittable struct; Destroy hands the instance pointer to
 * Module1.edk.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Elnovex.XDL
{
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct XString
	{
		private long data;

		[SpecialName]
		public static unsafe void Destroy(XString* instance)
		{
			Module1.edk(instance);
		}
	}
}
