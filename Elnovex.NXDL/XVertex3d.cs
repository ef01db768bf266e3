/*
 * Keeps a 3D vector as three public doubles; the operators and static products build results from
 * their operands' coordinates, IsEqual backs ==, != and Equals, and Length feeds Normalize.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL
{
    /// <summary>
    /// A mutable 3D point or vector. The operators always return new instances; only Normalize
    /// changes this instance. == and != compare the coordinates, and treat two nulls as equal.
    /// </summary>
    public class XVertex3d
    {
        public double x;
        public double y;
        public double z;

        /// <summary>
        /// val is dereferenced, so a null argument throws NullReferenceException.
        /// </summary>
        public XVertex3d(XVertex3d val)
        {
            this.x = val.x;
            this.y = val.y;
            this.z = val.z;
        }

        public XVertex3d(double xVal, double yVal, double zVal)
        {
            this.x = xVal;
            this.y = yVal;
            this.z = zVal;
        }

        public XVertex3d()
        {
            this.z = 0.0;
            this.y = 0.0;
            this.x = 0.0;
        }

        public static XVertex3d operator +(XVertex3d v1, XVertex3d v2)
        {
            return new XVertex3d(v1.x + v2.x, v1.y + v2.y, v1.z + v2.z);
        }

        public static XVertex3d operator -(XVertex3d v1)
        {
            return new XVertex3d(-v1.x, -v1.y, -v1.z);
        }

        public static XVertex3d operator -(XVertex3d v1, XVertex3d v2)
        {
            return new XVertex3d(v1.x - v2.x, v1.y - v2.y, v1.z - v2.z);
        }

        /// <summary>
        /// Both operand orders exist so 2 * v and v * 2 both compile.
        /// </summary>
        public static XVertex3d operator *(double times, XVertex3d v1)
        {
            return new XVertex3d(v1.x * times, v1.y * times, v1.z * times);
        }

        public static XVertex3d operator *(XVertex3d v1, double times)
        {
            return new XVertex3d(v1.x * times, v1.y * times, v1.z * times);
        }

        /// <summary>
        /// A zero divisor throws nothing: each coordinate becomes an infinity, or NaN where it was
        /// 0.
        /// </summary>
        public static XVertex3d operator /(XVertex3d v1, double divisor)
        {
            return new XVertex3d(v1.x / divisor, v1.y / divisor, v1.z / divisor);
        }

        public static bool operator ==(XVertex3d v1, XVertex3d v2)
        {
            // The casts to object keep these null checks from calling this operator again.
            if ((object)v1 == null)
            {
                return (object)v2 == null;
            }
            return v1.IsEqual(v2);
        }

        public static bool operator !=(XVertex3d v1, XVertex3d v2)
        {
            return !(v1 == v2);
        }

        public override bool Equals(object obj)
        {
            // Any obj that is not an XVertex3d becomes null through as, so the result is false.
            return this.IsEqual(obj as XVertex3d);
        }

        public override int GetHashCode()
        {
            // Scaling y and z by different factors makes swapped coordinates, such as (1,2,3) and
            // (2,1,3), usually hash differently.
            return this.x.GetHashCode() ^ (this.y.GetHashCode() * 397) ^ (this.z.GetHashCode() * 17);
        }

        /// <summary>
        /// Compares x, y and z exactly, with no tolerance. A null argument returns false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsEqual(XVertex3d val)
        {
            if ((object)val == null)
            {
                return false;
            }
            // A NaN coordinate never compares equal, so a vertex holding NaN is not equal to
            // itself.
            return this.x == val.x && this.y == val.y && this.z == val.z;
        }

        public static double dotProduct(XVertex3d v1, XVertex3d v2)
        {
            return v1.x * v2.x + v1.y * v2.y + v1.z * v2.z;
        }

        public static XVertex3d crossProduct(XVertex3d v1, XVertex3d v2)
        {
            // For example, (1,0,0) and (0,1,0) give (0*0-0*1, 0*0-1*0, 1*1-0*0) = (0,0,1).
            return new XVertex3d(v1.y * v2.z - v1.z * v2.y, v1.z * v2.x - v1.x * v2.z, v1.x * v2.y - v1.y * v2.x);
        }

        /// <summary>
        /// Divides in place by the length. A zero vector gives 0/0, which makes x, y and z NaN.
        /// </summary>
        public void Normalize()
        {
            // Length is read once, before any coordinate changes; re-reading it after x is divided
            // would give y and z a different divisor.
            double length = this.Length;
            this.x = this.x / length;
            this.y = this.y / length;
            this.z = this.z / length;
        }

        public double Length
        {
            get
            {
                // For example, (3,4,0) gives sqrt(9+16+0) = 5.
                return Math.Sqrt(this.x * this.x + this.y * this.y + this.z * this.z);
            }
        }
    }
}
