/*
 * Mirrors a native angle as one 8-byte double, with an empty in-place constructor.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Elnovex.XDL
{
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct XAngle
{
	public static unsafe void ConstructInPlace(XAngle* angle)
	{
	}

	private double m_Angle;
}

}
