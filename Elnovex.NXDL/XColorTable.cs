/*
 * Stores a 256-entry color lookup table as three parallel red, green and blue byte arrays sharing
 * one index. Both setters ignore indexes outside 0 to 255 without error, and the getter reports
 * white for them.
 */
using Elnovex.NXDL;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Elnovex.NXDL
{
	public class XColorTable : IDisposable
	{
		/// <summary>
		/// The red array's length bounds every accessor, so the green and blue arrays must keep the
		/// same length.
		/// </summary>
		private byte[] m_R;

		private byte[] m_G;

		private byte[] m_B;

		public XColorTable()
		{
			this.m_R = new byte[256];
			this.m_G = new byte[256];
			this.m_B = new byte[256];
		}

		private void ReleaseManaged()
		{
		}

		private void ReleaseUnmanaged()
		{
		}

		public void SetCLT(int Idx, byte r, byte g, byte b)
		{
			if (Idx >= 0 && Idx < this.m_R.Length)
			{
				this.m_R[Idx] = r;
				this.m_G[Idx] = g;
				this.m_B[Idx] = b;
			}
		}

		public void SetCLT(int Idx, Color color)
		{
			if (Idx >= 0 && Idx < this.m_R.Length)
			{
				this.m_R[Idx] = color.R;
				this.m_G[Idx] = color.G;
				this.m_B[Idx] = color.B;
			}
		}

		public void GetCLT(int Idx, ref byte r, ref byte g, ref byte b)
		{
			if (Idx >= 0 && Idx < this.m_R.Length)
			{
				r = this.m_R[Idx];
				g = this.m_G[Idx];
				b = this.m_B[Idx];
			}
			else
			{
				// An index such as -1 or 256 gives white (255, 255, 255) rather than throwing.
				r = byte.MaxValue;
				g = byte.MaxValue;
				b = byte.MaxValue;
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Dispose() passes true, so only ReleaseManaged runs then; ReleaseUnmanaged runs only
			// when false is passed.
			if (disposing)
			{
				this.ReleaseManaged();
				return;
			}
			this.ReleaseUnmanaged();
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
