/*
 * Represents a rotation as a quaternion with public x, y, z and w parts, starting at the identity
 * (0, 0, 0, 1). Rotate builds the parts from an axis and angle, Normalize scales them to unit
 * length, ConvAxis applies the rotation to a vertex, and the * operator composes two quaternions.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Elnovex.NXDL
{
	public class XQuaternion
	{

		public double x;

		public double y;

		public double z;

		public double w;

		public XQuaternion(double _x, double _y, double _z, double _w)
		{
			this.x = _x;
			this.y = _y;
			this.z = _z;
			this.w = _w;
		}

		public XQuaternion()
		{

			this.z = 0;
			this.y = 0;
			this.x = 0;
			this.w = 1;
		}

		public void Identity()
		{

			this.z = 0;
			this.y = 0;
			this.x = 0;
			this.w = 1;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsIdentity()
		{

			int num;
			// Exact comparison: Rotate with a zero angle gives exactly (0, 0, 0, 1), but values
			// that only round to these do not count.
			if (this.x == 0 && this.y == 0 && this.z == 0 && this.w == 1)
			{
				num = 1;
			}
			else
			{
				num = 0;
			}
			return (byte)num != 0;
		}

		public void Rotate(XVertex3d vAxis, XAngle angle)
		{

			this.Rotate(vAxis.x, vAxis.y, vAxis.z, angle);
		}

		public void Rotate(double xA, double yA, double zA, XAngle angle)
		{

			// Overwrites rather than composes with the current rotation, and the axis is not
			// normalized here, so the result has unit length only if the axis does. Example: axis
			// (0, 0, 1) and angle pi give (0, 0, 1, w) with w very near 0.
			double halfAngle = angle.rad * 0.5;
			double _sin = Math.Sin(halfAngle);
			this.x = _sin * xA;
			this.y = _sin * yA;
			this.z = _sin * zA;
			this.w = Math.Cos(halfAngle);
		}

		public void Normalize()
		{

			double mW;
			double mZ;
			double mY;
			double mX;
			double _length;
			mW = this.w;
			mZ = this.z;
			mY = this.y;
			mX = this.x;
			_length = Math.Sqrt(mX * mX + mY * mY + mZ * mZ + mW * mW);
			// A zero-length quaternion cannot be scaled, so it falls back to the identity;
			// otherwise (0, 0, 0, 2), say, becomes (0, 0, 0, 1).
			if (_length != 0)
			{
				this.x = mX / _length;
				this.y = mY / _length;
				this.z = mZ / _length;
				this.w = mW / _length;
			}
			else
			{
				this.z = 0;
				this.y = 0;
				this.x = 0;
				this.w = 1;
			}
		}

		public void ConvAxis(ref XVertex3d vAxis)
		{

			XVertex3d xVertex3dC;
			XVertex3d xVertex3d;
			double qx = this.x;
			double xx = qx * qx;
			double qy = this.y;
			double yy = qy * qy;
			double qz = this.z;
			double zz = qz * qz;
			double yx = qy * qx;
			double zx = qz * qx;
			double zy = qz * qy;
			double qw = this.w;
			double wx = qw * qx;
			double wy = qw * qy;
			double wz = qw * qz;
			xVertex3dC = vAxis;
			// The components are copied first so each row below reads the original x, y and z; the
			// rows form the rotation matrix of a unit quaternion.
			XVertex3d xVertex3d1 = new XVertex3d(xVertex3dC.x, xVertex3dC.y, xVertex3dC.z);
			xVertex3d = vAxis;
			xVertex3d.x = xVertex3d1.x * (1 - (zz + yy) * 2) + xVertex3d1.y * ((yx - wz) * 2) + xVertex3d1.z * ((wy + zx) * 2);
			xVertex3d.y = xVertex3d1.y * (1 - (zz + xx) * 2) + xVertex3d1.x * ((wz + yx) * 2) + xVertex3d1.z * ((zy - wx) * 2);
			xVertex3d.z = xVertex3d1.x * ((zx - wy) * 2) + xVertex3d1.y * ((wx + zy) * 2) + xVertex3d1.z * (1 - (yy + xx) * 2);
		}

		public static XQuaternion operator *(XQuaternion q1, XQuaternion q2)
		{

			XQuaternion xQuaternion = new XQuaternion();
			// Hamilton product q1 times q2, which is not commutative: swapping the operands flips
			// the sign of the cross terms.
			xQuaternion.x = q1.x * q2.w + q1.w * q2.x + q1.y * q2.z - q1.z * q2.y;
			xQuaternion.y = q1.w * q2.y + q1.y * q2.w + q1.z * q2.x - q1.x * q2.z;
			xQuaternion.z = q1.w * q2.z + q1.z * q2.w + q1.x * q2.y - q1.y * q2.x;
			xQuaternion.w = q1.w * q2.w - q1.x * q2.x - q1.y * q2.y - q1.z * q2.z;
			return xQuaternion;
		}
	}
}
