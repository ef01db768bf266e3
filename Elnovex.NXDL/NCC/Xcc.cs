using Elnovex.XDL.CC;

namespace Elnovex.NXDL.NCC
{
	/// <summary>
	/// Geodesy on the WGS84 ellipsoid.
	/// </summary>
	public static class Xcc
	{
		/// <summary>
		/// Metres along the ellipsoid between two longitude, latitude points.
		/// </summary>
		public static double CalcGeodeticDistance(XAngle lon1, XAngle lat1, XAngle lon2, XAngle lat2)
		{
			return CcNative.GeodeticDistance(lon1.rad, lat1.rad, lon2.rad, lat2.rad);
		}

		/// <summary>
		/// The MGRS reference to 1 m, e.g. "31NAA6602100000"; false, with mgrs unchanged, outside
		/// 80S to 84N.
		/// </summary>
		public static bool WGP2MGRS(XAngle lon, XAngle lat, ref string mgrs)
		{
			return CcNative.WgsToMgrs(lon.deg, lat.deg, ref mgrs);
		}
	}
}
