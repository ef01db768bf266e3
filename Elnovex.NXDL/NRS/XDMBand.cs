/*
 * Wraps a native raster band pointer in a disposable managed object. Each accessor copies m_pBand
 * and calls the matching Module1 function only when that pointer is non-null; otherwise it returns
 * a fixed fallback. After the native call it uses GC.KeepAlive so the finalizer cannot run while
 * native code still uses the band. Explicit Dispose and the finalizer both end in OnFinalize, and
 * SuppressFinalize prevents a second pass after Dispose. XDMBandRawImage keeps the same pointer
 * handling, adds a managed parent reference and has empty cleanup hooks.
 */
using System;

namespace Elnovex.NXDL.NRS
{
public partial class XDMBand : IDisposable
{
	/// <summary>
	/// Null means no native band. Every method checks for null and returns its fallback instead of
	/// calling Module1.
	/// </summary>
	protected unsafe Elnovex.XDL.RS.XDMBand* m_pBand;
	protected bool m_bRegistered;

	~XDMBand()
	{
		Dispose(false);
	}

	/// <summary>
	/// Does nothing without a band. Otherwise it passes the pointer to Module1.ReleaseObject, sets
	/// m_bRegistered and then records the same address through Xfn.AddToGCMapRS, in that order.
	/// </summary>
	protected unsafe void RegisterUnmanedObj()
	{
		Elnovex.XDL.RS.XDMBand* pBand;
		IntPtr ptrBand;
		pBand = m_pBand;
		if (pBand != null)
		{
			global::Module1.ReleaseObject((Elnovex.XDL.XObject*)pBand);
			m_bRegistered = true;
			ptrBand = new IntPtr((void*)m_pBand);
			Xfn.AddToGCMapRS(ptrBand);
			GC.KeepAlive(this);
		}
	}

	/// <summary>
	/// A zero IntPtr gives a wrapper whose calls all return fallbacks. The address is stored as
	/// given and is not registered; m_bRegistered starts false.
	/// </summary>
	public unsafe XDMBand(IntPtr band)
	{
		void* pointer;

		pointer = band.ToPointer();
		if (pointer == null)
		{
			m_pBand = null;
		}
		else
		{
			m_pBand = (Elnovex.XDL.RS.XDMBand*)pointer;
		}
		m_bRegistered = false;
	}

	public unsafe XDMBand()
	{
		m_pBand = null;
		m_bRegistered = false;
	}

	private void OnDispose()
	{
		OnFinalize();
	}

	/// <summary>
	/// Returns IntPtr.Zero when no band is held.
	/// </summary>
	public unsafe IntPtr GetNativePtr()
	{
		IntPtr pointer = new IntPtr((void*)m_pBand);
		GC.KeepAlive(this);
		return pointer;
	}

	/// <summary>
	/// The int sizes send this overload to SetBandWindow. Passing doubles for the last two
	/// arguments picks the overload below, which calls SetBandTransform, so the argument types
	/// decide which native call runs.
	/// </summary>
	public unsafe void SetBoundRect(double minx, double maxx, double miny, double maxy, int nXSize, int nYSize)
	{
		Elnovex.XDL.RS.XDMBand* pBand;
		pBand = m_pBand;
		if (pBand != null)
		{
			global::Module1.SetBandWindow(pBand,minx,maxx,miny,maxy,nXSize,nYSize);
		}
		GC.KeepAlive(this);
	}

	public unsafe void SetBoundRect(double minx, double maxx, double miny, double maxy, double psx, double psy)
	{
		Elnovex.XDL.RS.XDMBand* pBand;
		pBand = m_pBand;
		if (pBand != null)
		{
			global::Module1.SetBandTransform(pBand,minx,maxx,miny,maxy,psx,psy);
		}
		GC.KeepAlive(this);
	}

	public unsafe void RemoveGISAt(int nIndex)
	{
		Elnovex.XDL.RS.XDMBand* pBand;
		pBand = m_pBand;
		if (pBand != null)
		{
			global::Module1.SetBandIndex(pBand,nIndex);
		}
		GC.KeepAlive(this);
	}

	public unsafe void RemoveAllGIS()
	{
		Elnovex.XDL.RS.XDMBand* pBand;
		pBand = m_pBand;
		if (pBand != null)
		{
			global::Module1.ResetBand(pBand);
		}
		GC.KeepAlive(this);
	}

	/// <summary>
	/// Without a band this returns 1.7E+308 instead of reading a pixel, so callers can compare
	/// against that value.
	/// </summary>
	public unsafe double ReadPixel(int XLZ, int YLZ)
	{
		Elnovex.XDL.RS.XDMBand* pBand;
		double dValue;
		pBand = m_pBand;
		if (pBand != null)
		{
			dValue = global::Module1.GetBandValue(pBand,XLZ,YLZ);
			GC.KeepAlive(this);
		}
		else
		{
			dValue = 1.7E+308;
		}
		return dValue;
	}

	public unsafe bool IsDataTypeComplex()
	{
		Elnovex.XDL.RS.XDMBand* pBand;
		bool bResult;
		pBand = m_pBand;
		if (pBand != null)
		{
			bResult = global::Module1.IsBandComplex(pBand);
			GC.KeepAlive(this);
		}
		else
		{
			bResult = false;
		}
		return bResult;
	}

	/// <summary>
	/// The getters fall back to 0.0 for ULX, YSize for ULY and 1.0 for both pixel sizes. The
	/// setters are silently ignored when there is no band.
	/// </summary>
	public unsafe double ULX
	{
		get
		{
			Elnovex.XDL.RS.XDMBand* pBand;
			double dValue;
			pBand = m_pBand;
			if (pBand != null)
			{
				dValue = global::Module1.GetBandULX(pBand);
				GC.KeepAlive(this);
				return dValue;
			}
			else
			{
				GC.KeepAlive(this);
				return 0.0;
			}
		}
		set
		{
			if (m_pBand != null) global::Module1.SetBandULX(m_pBand, value);
		}
	}

	public unsafe double ULY
	{
		get
		{
			Elnovex.XDL.RS.XDMBand* pBand;
			double dValue;
			pBand = m_pBand;
			if (pBand != null)
			{
				dValue = global::Module1.GetBandULY(pBand);
				GC.KeepAlive(this);
				return dValue;
			}
			else
			{
				GC.KeepAlive(this);
				return this.YSize;
			}
		}
		set
		{
			if (m_pBand != null) global::Module1.SetBandULY(m_pBand, value);
		}
	}

	public unsafe double XPixelSize
	{
		get
		{
			Elnovex.XDL.RS.XDMBand* pBand;
			double dValue;
			pBand = m_pBand;
			if (pBand != null)
			{
				dValue = global::Module1.GetBandXPixelSize(pBand);
				GC.KeepAlive(this);
				return dValue;
			}
			else
			{
				GC.KeepAlive(this);
				return 1.0;
			}
		}
		set
		{
			if (m_pBand != null) global::Module1.SetBandXPixelSize(m_pBand, value);
		}
	}

	public unsafe double YPixelSize
	{
		get
		{
			Elnovex.XDL.RS.XDMBand* pBand;
			double dValue;
			pBand = m_pBand;
			if (pBand != null)
			{
				dValue = global::Module1.GetBandYPixelSize(pBand);
				GC.KeepAlive(this);
				return dValue;
			}
			else
			{
				GC.KeepAlive(this);
				return 1.0;
			}
		}
		set
		{
			if (m_pBand != null) global::Module1.SetBandYPixelSize(m_pBand, value);
		}
	}

	public unsafe bool ForceFreeTempMemory
	{
		set
		{
			Elnovex.XDL.RS.XDMBand* pBand;
			pBand = m_pBand;
			if (pBand != null)
			{
				global::Module1.SetBandForceFreeTempMemory(pBand, value);
				GC.KeepAlive(this);
			}
		}
	}

	/// <summary>
	/// Only swaps the pointer: it does so when both this and a hold bands, and otherwise returns
	/// this unchanged. Nothing is copied or released, and m_bRegistered is left as it was, so
	/// afterwards both wrappers point to a's native band.
	/// </summary>
	public unsafe XDMBand op_Assign(XDMBand a)
	{
		Elnovex.XDL.RS.XDMBand* pThisBand;
		Elnovex.XDL.RS.XDMBand* pOtherBand;
		pThisBand = m_pBand;
		if (pThisBand == null)
		{
			return this;
		}
		else
		{
			if (a == null)
			{
				return this;
			}
			pOtherBand = a.m_pBand;
			if (pOtherBand == null)
			{
				return this;
			}
			else
			{
				m_pBand = pOtherBand;
				return this;
			}
		}
	}

	/// <summary>
	/// Compares native addresses, not contents. The result is false if band is null or this wrapper
	/// holds no band, even when both wrappers are empty.
	/// </summary>
	public unsafe bool IsEqual(XDMBand band)
	{
		Elnovex.XDL.RS.XDMBand* pThisBand;
		Elnovex.XDL.RS.XDMBand* pOtherBand;
		if (band == null)
		{
			return false;
		}
		else
		{
			pThisBand = m_pBand;
			if (pThisBand == null)
			{
				return false;
			}
			else
			{
				pOtherBand = band.m_pBand;
				return pThisBand == pOtherBand;
			}
		}
	}

	/// <summary>
	/// Dispose(true) reaches OnFinalize through OnDispose, and the finalizer reaches it directly,
	/// so both paths run the same cleanup.
	/// </summary>
	[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose(System.Boolean disposing)
	{
			if (disposing)
			{
				OnDispose();
			}
			else
			{
				OnFinalize();
			}
	}
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
		GC.KeepAlive(this);
	}
}

/// <summary>
/// Adds a managed parent reference, which it only stores and returns, to the band wrapper.
/// </summary>
public class XDMBandRawImage : XDMBand
{
	protected object m_Parent;

	/// <summary>
	/// The base constructor has already set m_pBand to null. If the cast or store throws,
	/// bConstructed stays false and the finally block disposes the base before the exception
	/// leaves.
	/// </summary>
	public unsafe XDMBandRawImage(IntPtr obj)
	{
		bool bConstructed;

		bConstructed = false;
		try
		{
			Elnovex.XDL.RS.XDMBand* pBand = (Elnovex.XDL.RS.XDMBand*)obj.ToPointer();
			m_pBand = pBand;
			bConstructed = true;
		}
		finally
		{
			if (!bConstructed) 
			    base.Dispose(true);
		}
	}

	public XDMBandRawImage()
	{
		bool bConstructed;

		bConstructed = false;
		try
		{
			m_Parent = null;
			bConstructed = true;
		}
		finally
		{
			if (!bConstructed)
				base.Dispose(true);
		}
	}

	private void OnDispose()
	{
	}

	private void OnFinalize()
	{
	}

	public void SetParent(object obj)
	{
		m_Parent = obj;
	}

	public object GetParent()
	{
		return m_Parent;
	}

	/// <summary>
	/// The empty local hooks run first. The finally block then makes sure base.Dispose runs with
	/// the same flag even if a hook throws.
	/// </summary>
	[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
	protected override void Dispose(System.Boolean disposing)
	{
			if (disposing)
			{
				try
				{
					OnDispose();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
			    try
			    {
				    OnFinalize();
			    }
			    finally
			    {
				    base.Dispose(false);
			    }
			}
	}
}
}
