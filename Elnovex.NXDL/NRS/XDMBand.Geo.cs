using System;
using Elnovex.NXDL.NCC;

namespace Elnovex.NXDL.NRS
{
	/// <summary>
	/// The band's size in pixels, its spatial reference and its rectangle on the map.
	/// </summary>
	public partial class XDMBand
	{
		private XSpatialReference m_SR;

		/// <summary>
		/// 0 with no native band. Setting a size keeps the pixels both sizes share.
		/// </summary>
		public unsafe int XSize
		{
			get
			{
				int nSize = (m_pBand != null) ? global::Module1.GetBandXSize(m_pBand) : 0;
				GC.KeepAlive(this);
				return nSize;
			}
			set
			{
				if (m_pBand != null) global::Module1.SetBandXSize(m_pBand, value);
			}
		}

		public unsafe int YSize
		{
			get
			{
				int nSize = (m_pBand != null) ? global::Module1.GetBandYSize(m_pBand) : 0;
				GC.KeepAlive(this);
				return nSize;
			}
			set
			{
				if (m_pBand != null) global::Module1.SetBandYSize(m_pBand, value);
			}
		}

		/// <summary>
		/// As XRSLoadFile.SR: one managed reference, re-pointed at the band's own on every read;
		/// setting copies the value into the band's. Null with no native band.
		/// </summary>
		public unsafe XSpatialReference SR
		{
			get
			{
				if (m_pBand == null)
				{
					return null;
				}
				if (m_SR == null)
				{
					m_SR = new XSpatialReference();
				}
				m_SR.SetSR(new IntPtr((void*)global::Module1.GetBandSpatialRef(m_pBand)));
				GC.KeepAlive(this);
				return m_SR;
			}
			set
			{
				if (m_pBand != null && value != null)
				{
					global::Module1.SetBandSpatialRefValue(m_pBand, (Elnovex.XDL.CC.XSpatialReference*)value.NativePtr.ToPointer());
					GC.KeepAlive(this);
				}
			}
		}

		/// <summary>
		/// The rectangle the band covers, in the order SetBoundRect takes it.
		/// </summary>
		public void GetBoundRect(ref double minx, ref double maxx, ref double miny, ref double maxy)
		{
			minx = ULX;
			maxy = ULY;
			maxx = minx + XPixelSize * XSize;
			miny = maxy - YPixelSize * YSize;
		}

		/// <summary>
		/// Map coordinates to pixel coordinates (column, row from the top), in place.
		/// </summary>
		public void WorldToPixel(ref double x, ref double y)
		{
			x = (x - ULX) / XPixelSize;
			y = (ULY - y) / YPixelSize;
		}

		/// <summary>
		/// Hands a processing band its parameters (the SetInputParam of each band class) and,
		/// once they are bound, keeps them in <paramref name="stored"/>; false (leaving
		/// <paramref name="stored"/> as it was) without parameters, without a native band, or
		/// when a source the processing needs is missing.
		/// </summary>
		protected unsafe bool BindInputParam<T>(T param, ref T stored) where T : XBandParamBase
		{
			bool bound = param != null && m_pBand != null && global::Module1.SetBandParam(m_pBand, param);
			GC.KeepAlive(this);
			if (bound)
				stored = param;
			return bound;
		}

		/// <summary>
		/// Frees the native band when this wrapper registered it; a wrapped pointer stays with its
		/// owner. Either way this wrapper lets go of it.
		/// </summary>
		private unsafe void OnFinalize()
		{
			if (m_bRegistered && m_pBand != null)
			{
				global::Module1.DeleteBand(m_pBand);
			}
			m_pBand = null;
			m_bRegistered = false;
		}
	}
}
