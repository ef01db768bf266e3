using System;
using System.Drawing;

namespace Elnovex.NXDL.NRS
{
	/// <summary>
	/// A display composite: a band a channel, each channel with its cut, stretch, statistics
	/// coverage and output range, and brightness, contrast and colour balance over them all.
	/// Channel i gives byte i of the 32-bit BGRA pixels of GetDIBits (0 blue, 1 green, 2 red), so
	/// a file's red band 1 goes to channel 2. Channels are 0 to 2; other indices are ignored.
	/// </summary>
	public class XDMComposite : IDisposable
	{
		internal unsafe Elnovex.XDL.RS.XDMComposite* m_pComp;
		/// <summary>
		/// Set when this wrapper built the native composite and so frees it.
		/// </summary>
		private bool m_bOwner;
		/// <summary>
		/// The bands given to SetBand, kept alive (with the files they belong to) while the
		/// native composite reads them.
		/// </summary>
		private readonly XDMBand[] m_Bands = new XDMBand[3];

		/// <summary>
		/// An RGB composite with no band; each channel cuts at 0 and 255 and stretches linearly
		/// over its whole band to the output range 0 to 255.
		/// </summary>
		public unsafe XDMComposite()
		{
			Elnovex.XDL.RS.XDMComposite* memory = (Elnovex.XDL.RS.XDMComposite*)Module1.AllocateMemory(512ul);
			bool created = false;
			Elnovex.XDL.RS.XDMComposite* native;
			try
			{
				native = (memory != null) ? Module1.CloneComposite(memory) : null;
				created = true;
			}
			finally
			{
				if (!created)
				{
					Module1.delete(memory, 512ul);
				}
			}
			m_pComp = native;
			m_bOwner = native != null;
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Wraps a composite that its owner frees, such as a manager's hit.
		/// </summary>
		internal unsafe XDMComposite(IntPtr comp)
		{
			m_pComp = (Elnovex.XDL.RS.XDMComposite*)comp.ToPointer();
		}

		~XDMComposite()
		{
			Dispose(false);
		}

		/// <summary>
		/// COMP_RGB with no native composite.
		/// </summary>
		public unsafe eCompMode Mode
		{
			get
			{
				eCompMode mode = (m_pComp != null) ? (eCompMode)Module1.GetCompositeMode(m_pComp) : eCompMode.COMP_RGB;
				GC.KeepAlive(this);
				return mode;
			}
			set
			{
				if (m_pComp != null) Module1.SetCompositeMode(m_pComp, (int)value);
				GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// The channel shows band; null empties the channel. The ref parameter is only read.
		/// </summary>
		public unsafe void SetBand(ref XDMBand band, int nIndex)
		{
			if (m_pComp != null && nIndex >= 0 && nIndex < m_Bands.Length)
			{
				m_Bands[nIndex] = band;
				Module1.SetCompositeBand(m_pComp, (band != null) ? (Elnovex.XDL.RS.XDMBand*)band.GetNativePtr().ToPointer() : null, nIndex);
			}
			GC.KeepAlive(this);
		}

		/// <summary>
		/// The channel's band, or null. The band stays the composite's: the wrapper keeps this
		/// composite alive as its parent.
		/// </summary>
		public unsafe XDMBand GetBand(int nIndex)
		{
			Elnovex.XDL.RS.XDMBand* pBand = (m_pComp != null) ? Module1.GetCompositeBand(m_pComp, nIndex) : null;
			if (pBand == null)
			{
				return null;
			}
			XDMBandRawImage band = new XDMBandRawImage(new IntPtr((void*)pBand));
			band.SetParent(this);
			return band;
		}

		public unsafe void SetCutType(eCompCutType type, int nIndex)
		{
			if (m_pComp != null) Module1.SetCompositeCutType(m_pComp, (int)type, nIndex);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// The cut's low end for CUT_DEFAULT.
		/// </summary>
		public unsafe void SetCutMin(double value, int nIndex)
		{
			if (m_pComp != null) Module1.SetCompositeCutMin(m_pComp, value, nIndex);
			GC.KeepAlive(this);
		}

		public unsafe void SetCutMax(double value, int nIndex)
		{
			if (m_pComp != null) Module1.SetCompositeCutMax(m_pComp, value, nIndex);
			GC.KeepAlive(this);
		}

		public unsafe void SetStretchType(eCompStretchType type, int nIndex)
		{
			if (m_pComp != null) Module1.SetCompositeStretchType(m_pComp, (int)type, nIndex);
			GC.KeepAlive(this);
		}

		public unsafe void SetStretchCoverage(eCompStretchCoverage coverage, int nIndex)
		{
			if (m_pComp != null) Module1.SetCompositeStretchCoverage(m_pComp, (int)coverage, nIndex);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// What the stretch's 0 becomes in the channel (0 until set).
		/// </summary>
		public unsafe void SetIntensity000(byte value, int nIndex)
		{
			if (m_pComp != null) Module1.SetCompositeIntensity000(m_pComp, value, nIndex);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// What the stretch's 255 becomes in the channel (255 until set).
		/// </summary>
		public unsafe void SetIntensity255(byte value, int nIndex)
		{
			if (m_pComp != null) Module1.SetCompositeIntensity255(m_pComp, value, nIndex);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Added to every channel's value, in 0-to-255 steps; 0 leaves it.
		/// </summary>
		public unsafe void SetBrightness(int value)
		{
			if (m_pComp != null) Module1.SetCompositeBrightness(m_pComp, value);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// In percent: spreads (above 0) or narrows (below 0) the values about 128; 0 leaves them.
		/// </summary>
		public unsafe void SetContrast(int value)
		{
			if (m_pComp != null) Module1.SetCompositeContrast(m_pComp, value);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Added to the red, green and blue bytes, after brightness and contrast.
		/// </summary>
		public unsafe void SetColorBalance(int red, int green, int blue)
		{
			if (m_pComp != null) Module1.SetCompositeColorBalance(m_pComp, red, green, blue);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// The world window (minx, miny)-(maxx, maxy) as width x height 32-bit BGRA pixels, rows
		/// from the top, each pixel the bands' nearest pixel to its centre; alpha is 255, and
		/// pixels outside a shown band are background. bytesPerLine becomes width * 4. Null, with
		/// bytesPerLine left, when the size is not positive or a shown channel has no band.
		/// </summary>
		public unsafe byte[] GetDIBits(double minx, double miny, double maxx, double maxy, int width, int height, ref int bytesPerLine, Color background)
		{
			if (m_pComp == null || width <= 0 || height <= 0)
			{
				return null;
			}
			byte[] bits = new byte[width * height * 4];
			bool done;
			fixed (byte* pBits = bits)
			{
				done = Module1.GetCompositeDIBits(m_pComp, minx, miny, maxx, maxy, width, height, pBits, background.ToArgb());
			}
			GC.KeepAlive(this);
			if (!done)
			{
				return null;
			}
			bytesPerLine = width * 4;
			return bits;
		}

		/// <summary>
		/// Frees the native composite when this wrapper built it, and lets go of the bands.
		/// </summary>
		protected virtual unsafe void Dispose(bool disposing)
		{
			if (m_bOwner && m_pComp != null)
			{
				Module1.DeleteComposite(m_pComp);
			}
			m_pComp = null;
			m_bOwner = false;
			Array.Clear(m_Bands, 0, m_Bands.Length);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
}
