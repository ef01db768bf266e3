/*
 * Keeps one geographic position in four forms at once: longitude, latitude and height, plus
 * derived earth-centred (ECR), equidistant cylindrical (EEC) and Web-Mercator (WM) vertices. Every
 * setter of the angular form ends in llh, which stores the angles and height and recomputes the
 * three vertices. The ECR, EEC and WM setters first convert back to radians and then go through
 * SetRadians, so all four forms stay in step. The static From methods create a default point and
 * then apply one of these setters. Equality compares only the ECR vertex.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace Elnovex.NXDL
{
	public partial class XGeoPoint : IDisposable
	{

		private XAngle m_lat;
		private XAngle m_lon;

		private double m_hgt;
		private XVertex3d m_ecr;
		private XVertex3d m_eec;
		private XVertex3d m_wm;

		/// <summary>
		/// Copies each stored field of point without recomputing anything, so the copy holds the
		/// same derived vertices as the source; point must not be null.
		/// </summary>
		public XGeoPoint(XGeoPoint point)
		{
			XVertex3d a;
			XVertex3d xVertex3dR1;
			double radian;
			double radian1 = point.m_lat.rad;
			this.m_lat = new XAngle(radian1);
			radian = point.m_lon.rad;
			this.m_lon = new XAngle(radian);
			this.m_hgt = point.m_hgt;
			xVertex3dR1 = point.m_ecr;
			this.m_ecr = new XVertex3d(xVertex3dR1.x, xVertex3dR1.y, xVertex3dR1.z);
			a = point.m_eec;
			this.m_eec = new XVertex3d(a.x, a.y, a.z);
			a = point.m_wm;
			this.m_wm = new XVertex3d(a.x, a.y, a.z);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Same field-by-field copy as the constructor above, taking the source by reference.
		/// </summary>
		public XGeoPoint(ref XGeoPoint point)
		{
			XVertex3d a;
			XVertex3d xVertex3dR1;
			double radian;
			double radian1 = point.m_lat.rad;
			this.m_lat = new XAngle(radian1);
			radian = point.m_lon.rad;
			this.m_lon = new XAngle(radian);
			this.m_hgt = point.m_hgt;
			xVertex3dR1 = point.m_ecr;
			this.m_ecr = new XVertex3d(xVertex3dR1.x, xVertex3dR1.y, xVertex3dR1.z);
			a = point.m_eec;
			this.m_eec = new XVertex3d(a.x, a.y, a.z);
			a = point.m_wm;
			this.m_wm = new XVertex3d(a.x, a.y, a.z);
			GC.KeepAlive(this);
		}

		public XGeoPoint()
		{
			this.m_lat = new XAngle(0);
			this.m_lon = new XAngle(0);
			this.m_hgt = 0;
			this.m_ecr = new XVertex3d(0, 0, 0);
			this.m_eec = new XVertex3d(0, 0, 0);
			this.m_wm = new XVertex3d(0, 0, 0);
			// Fills the derived vertices from zero angles: N equals EarthR1 when latitude is 0, so
			// the default ECR vertex is (EarthR1, 0, 0), not the origin, while EEC and WM come out
			// at or very near (0, 0, 0).
			this.SetRadians(0, 0, 0);
		}

		private void m_vDispose()
		{
		}

		private void m_vDisposeUnmanaged()
		{
		}

		/// <summary>
		/// Note the argument order: longitude first, then latitude, then altitude, as in every
		/// angular From method here.
		/// </summary>
		public static XGeoPoint FromAngle(XAngle lon, XAngle lat, double alt)
		{
			XGeoPoint xGeoPoint = new XGeoPoint();
			xGeoPoint.llh(lon, lat, alt);
			return xGeoPoint;
		}

		public static XGeoPoint FromRadian(double lon, double lat, double alt)
		{
			XGeoPoint xGeoPoint = new XGeoPoint();
			xGeoPoint.SetRadians(lon, lat, alt);
			return xGeoPoint;
		}

		public static XGeoPoint FromDegree(double lon, double lat, double alt)
		{
			XGeoPoint xGeoPoint = new XGeoPoint();
			xGeoPoint.SetDegrees(lon, lat, alt);
			return xGeoPoint;
		}

		/// <summary>
		/// Routes through the EcrCoord setter, so the angles and height are solved from the vertex
		/// and all forms, ECR included, are then recomputed from them.
		/// </summary>
		public static XGeoPoint FromEcr(double x, double y, double z)
		{
			XGeoPoint xGeoPoint = new XGeoPoint();
			XVertex3d xVertex3d = new XVertex3d(x, y, z);
			xGeoPoint.EcrCoord = xVertex3d;
			return xGeoPoint;
		}

		public static XGeoPoint FromEcr(ref XVertex3d pos)
		{
			XGeoPoint xGeoPoint = new XGeoPoint();
			XVertex3d xVertex3d = pos;
			xGeoPoint.EcrCoord = xVertex3d;
			return xGeoPoint;
		}

		public static XGeoPoint FromEec(double x, double y, double z)
		{
			XGeoPoint xGeoPoint = new XGeoPoint();
			XVertex3d xVertex3d = new XVertex3d(x, y, z);
			xGeoPoint.EecCoord = xVertex3d;
			return xGeoPoint;
		}

		public static XGeoPoint FromEec(ref XVertex3d pos)
		{
			XGeoPoint xGeoPoint = new XGeoPoint();
			XVertex3d xVertex3d = pos;
			xGeoPoint.EecCoord = xVertex3d;
			return xGeoPoint;
		}

		public static XGeoPoint FromWM(double x, double y, double z)
		{
			XGeoPoint xGeoPoint = new XGeoPoint();
			XVertex3d xVertex3d = new XVertex3d(x, y, z);
			xGeoPoint.WmCoord = xVertex3d;
			return xGeoPoint;
		}

		public static XGeoPoint FromWM(ref XVertex3d pos)
		{
			XGeoPoint xGeoPoint = new XGeoPoint();
			XVertex3d xVertex3d = pos;
			xGeoPoint.WmCoord = xVertex3d;
			return xGeoPoint;
		}

		/// <summary>
		/// XConstants.Deg2Rad is pi/180. For example, 90 degrees becomes 1.5707963 radians.
		/// Height is stored unchanged.
		/// </summary>
		public void SetDegrees(double lon, double lat, double hgt)
		{
			this.m_lon.rad = lon * XConstants.Deg2Rad;
			this.m_lat.rad = lat * XConstants.Deg2Rad;
			this.m_hgt = hgt;
			// This call is what refreshes the ECR, EEC and WM forms; llh rewrites m_lon and m_lat
			// with the same radians.
			this.llh(this.m_lon, this.m_lat, hgt);
		}

		public XVertex3d GetDegrees()
		{
			double mHgt = this.m_hgt;
			// The result packs longitude in x, latitude in y and height in z, with both angles in
			// degrees.
			XVertex3d xVertex3d = new XVertex3d(this.LongitudeDegrees, this.LatitudeDegrees, mHgt);
			return xVertex3d;
		}

		public void SetRadians(double lon, double lat, double hgt)
		{
			this.m_lon.rad = lon;
			this.m_lat.rad = lat;
			this.m_hgt = hgt;
			this.llh(this.m_lon, this.m_lat, hgt);
		}

		public XVertex3d GetRadians()
		{
			double mLon;
			double mLat;
			double mHgt = this.m_hgt;
			mLat = this.m_lat.rad;
			mLon = this.m_lon.rad;
			return new XVertex3d(mLon, mLat, mHgt);
		}

		public XAngle Longitude
		{
			get
			{
				return this.m_lon;
			}
			set
			{
				this.llh(value, this.m_lat, this.m_hgt);
			}
		}

		public double LongitudeDegrees
		{
			get
			{
				double degrees = this.m_lon.rad * XConstants.Rad2Deg;
				GC.KeepAlive(this);
				return degrees;
			}
			set
			{
				double degrees = this.m_lat.rad * XConstants.Rad2Deg;
				// Keeps the current latitude by converting it back to degrees, so SetDegrees can
				// take both angles in the same unit.
				this.SetDegrees(value, degrees, this.m_hgt);
			}
		}

		public double LongitudeRadians
		{
			get
			{
				return this.m_lon.rad;
			}
			set
			{
				this.SetRadians(value, this.m_lat.rad, this.m_hgt);
			}
		}

		public XAngle Latitude
		{
			get
			{
				return this.m_lat;
			}
			set
			{
				this.llh(this.m_lon, value, this.m_hgt);
			}
		}

		public double LatitudeDegrees
		{
			get
			{
				double degrees = this.m_lat.rad * XConstants.Rad2Deg;
				GC.KeepAlive(this);
				return degrees;
			}
			set
			{
				double degrees = this.m_lon.rad * XConstants.Rad2Deg;
				this.SetDegrees(degrees, value, this.m_hgt);
			}
		}

		public double LatitudeRadians
		{
			get
			{
				return this.m_lat.rad;
			}
			set
			{
				this.SetRadians(this.m_lon.rad, value, this.m_hgt);
			}
		}

		public double Height
		{
			get
			{
				return this.m_hgt;
			}
			set
			{
				// Changing only the height still recomputes every derived vertex through
				// SetRadians.
				this.SetRadians(this.m_lon.rad, this.m_lat.rad, value);
			}
		}

		public XVertex3d ecr
		{
			get { return this.m_ecr; }
		}

		/// <summary>
		/// Earth-centred, earth-fixed metres on the WGS84 ellipsoid. Setting it finds the
		/// longitude, latitude and height by Bowring's formula.
		/// </summary>
		public XVertex3d EcrCoord
		{
			get
			{
				return this.m_ecr;
			}
			set
			{
				double a = XConstants.EarthR1;
				double e2 = XConstants.EarthEccen2;
				double b = a * Math.Sqrt(1.0 - e2);
				// p is the distance from the polar axis and theta the parametric latitude; b is
				// the polar radius derived from the equatorial radius and the squared
				// eccentricity.
				double p = Math.Sqrt(value.x * value.x + value.y * value.y);
				double theta = Math.Atan2(value.z * a, p * b);
				double sin = Math.Sin(theta);
				double cos = Math.Cos(theta);
				double lat = Math.Atan2(value.z + (a * a - b * b) / b * sin * sin * sin, p - e2 * a * cos * cos * cos);
				double n = a / Math.Sqrt(1.0 - e2 * Math.Sin(lat) * Math.Sin(lat));
				// Height uses the cosine form below 45 degrees of latitude and the sine form
				// above, so it never divides by a cosine or sine near zero. Example: value
				// (EarthR1, 0, 0) gives p = EarthR1, theta 0, lat 0, N = EarthR1 and height 0.
				double hgt = Math.Abs(lat) < Math.PI / 4.0 ? p / Math.Cos(lat) - n : value.z / Math.Sin(lat) - n * (1.0 - e2);
				// Longitude comes from atan2 of y and x, so it lies in the range -pi to pi.
				this.SetRadians(Math.Atan2(value.y, value.x), lat, hgt);
			}
		}

		/// <summary>
		/// Equidistant cylindrical metres: longitude and latitude times the equatorial radius, and
		/// the height.
		/// </summary>
		public XVertex3d EecCoord
		{
			get
			{
				return this.m_eec;
			}
			set
			{
				// Dividing by the equatorial radius inverts the x = a times lon and y = a times
				// lat mapping that llh writes.
				this.SetRadians(value.x / XConstants.EarthR1, value.y / XConstants.EarthR1, value.z);
			}
		}

		/// <summary>
		/// Web-Mercator metres on a sphere of the equatorial radius, and the height.
		/// </summary>
		public XVertex3d WmCoord
		{
			get
			{
				return this.m_wm;
			}
			set
			{
				// Inverse Mercator: at y = 0, 2·atan(exp(0)) is pi/2, so the latitude is 0; large
				// positive or negative y approaches the poles.
				double lat = 2.0 * Math.Atan(Math.Exp(value.y / XConstants.EarthR1)) - XConstants.HalfPI;
				this.SetRadians(value.x / XConstants.EarthR1, lat, value.z);
			}
		}

		/// <summary>
		/// Takes the radians of the angles, not the instances, and refreshes the ECR, EEC and WM
		/// forms from them.
		/// </summary>
		public void llh(XAngle lon, XAngle lat, double hgt)
		{
			double a = XConstants.EarthR1;
			double e2 = XConstants.EarthEccen2;
			this.m_lon.rad = lon.rad;
			this.m_lat.rad = lat.rad;
			this.m_hgt = hgt;
			double sinLat = Math.Sin(lat.rad);
			double cosLat = Math.Cos(lat.rad);
			// N is the prime-vertical radius of curvature; it equals a at the equator and grows
			// toward the poles as the sine term rises.
			double n = a / Math.Sqrt(1.0 - e2 * sinLat * sinLat);
			this.m_ecr.x = (n + hgt) * cosLat * Math.Cos(lon.rad);
			this.m_ecr.y = (n + hgt) * cosLat * Math.Sin(lon.rad);
			this.m_ecr.z = (n * (1.0 - e2) + hgt) * sinLat;
			this.m_eec.x = a * lon.rad;
			this.m_eec.y = a * lat.rad;
			this.m_eec.z = hgt;
			this.m_wm.x = a * lon.rad;
			// The Mercator y grows without bound as latitude approaches plus or minus 90 degrees,
			// so points near the poles get very large WM values.
			this.m_wm.y = a * Math.Log(Math.Tan(Math.PI / 4.0 + lat.rad / 2.0));
			this.m_wm.z = hgt;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsEqual(XGeoPoint val)
		{
			if (null == val)
			{
				return null == this;
			}
			if (null == this)
			{
				return false;
			}
			// Only the ECR vertex is compared; angles, height, EEC and WM play no direct part.
			bool equal = this.m_ecr.IsEqual(val.m_ecr);
			GC.KeepAlive(this);
			return equal;
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Both helpers have empty bodies, so neither branch releases anything.
			if (disposing)
			{
				this.m_vDisposeUnmanaged();
			}
			else
			{
				this.m_vDispose();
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
