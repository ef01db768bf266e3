/*
 * A mutable 2D integer vector whose operators always return new instances. Scaling and division
 * compute in double and cast back to int. Length and normalization both derive from the squared
 * length, norm2.
 */
using System;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL
{
	public class XVertex2i
	{
		public int X;

		public int Y;

		public XVertex2i(XVertex2i val)
		{
			X = val.X;
			Y = val.Y;
		}

		public XVertex2i(int xVal, int yVal)
		{
			X = xVal;
			Y = yVal;
		}

		public XVertex2i()
		{
			Y = 0;
			X = 0;
		}

		public static XVertex2i operator +(XVertex2i v1, XVertex2i v2)
		{
			return new XVertex2i(v1.X + v2.X, v1.Y + v2.Y);
		}

		public static XVertex2i operator -(XVertex2i v1)
		{
			return new XVertex2i(-v1.X, -v1.Y);
		}

		public static XVertex2i operator -(XVertex2i v1, XVertex2i v2)
		{
			return new XVertex2i(v1.X - v2.X, v1.Y - v2.Y);
		}

		/// <summary>
		/// Scalar-first multiply truncates toward zero without rounding, so 0.5 * (3, 3) gives (1,
		/// 1).
		/// </summary>
		public static XVertex2i operator *(double times, XVertex2i v1)
		{
			return new XVertex2i((int)(v1.X * times), (int)(v1.Y * times));
		}

		/// <summary>
		/// Vector-first multiply adds 0.5 before the cast, so (3, 3) * 0.5 gives (2, 2), unlike the
		/// scalar-first form.
		/// </summary>
		public static XVertex2i operator *(XVertex2i v1, double times)
		{
			return new XVertex2i((int)(v1.X * times + 0.5), (int)(v1.Y * times + 0.5));
		}

		public static XVertex2i operator /(XVertex2i v1, double divisor)
		{
			return new XVertex2i((int)((double)v1.X / divisor + 0.5), (int)((double)v1.Y / divisor + 0.5));
		}

		public double dotProduct(XVertex2i v1)
		{
			return (double)(v1.Y * Y) + (double)(v1.X * X);
		}

		/// <summary>
		/// Widens each component to double before multiplying, whereas the instance overload
		/// multiplies in int first.
		/// </summary>
		public static double dotProduct(XVertex2i v1, XVertex2i v2)
		{
			return (double)v1.Y * (double)v2.Y + (double)v1.X * (double)v2.X;
		}

		/// <summary>
		/// Each component ends up between -1 and 1 and is then truncated, so (3, 4) becomes (0, 0)
		/// while (0, 5) becomes (0, 1).
		/// </summary>
		public void Normalize()
		{
			double length = Math.Sqrt(norm2());
			GC.KeepAlive(this);
			X = (int)((double)X / length);
			Y = (int)((double)Y / length);
		}

		public XVertex2i GetNormalize()
		{
			double length = Math.Sqrt(norm2());
			GC.KeepAlive(this);
			return new XVertex2i((int)((double)X / length), (int)((double)Y / length));
		}

		public double norm()
		{
			double length = Math.Sqrt(norm2());
			GC.KeepAlive(this);
			return length;
		}

		public double norm2()
		{
			int y = Y;
			int x = X;
			return x * x + (double)(y * y);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public bool IsEqual(XVertex2i val)
		{
			// On an instance call, this is non-null, so a null argument returns false.
			if (null == val)
			{
				return null == this;
			}
			if (null == this)
			{
				return false;
			}
			int result;
			if (X == val.X && Y == val.Y)
			{
				result = 1;
			}
			else
			{
				result = 0;
			}
			return (byte)result != 0;
		}

		public double Length
		{
			get
			{
				double length = Math.Sqrt(norm2());
				GC.KeepAlive(this);
				return length;
			}
		}
	}
}
