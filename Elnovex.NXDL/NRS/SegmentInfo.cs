/*
 * Holds one segment's data: an integer region id, an RGB colour as three separate bytes, a 64-bit
 * pixel count and a name. Each value sits behind a plain get/set property with no checks. Dispose
 * does no cleanup of its own and only suppresses finalization.
 */
using System;
using Elnovex;
using Elnovex.NXDL.NRS;

namespace Elnovex.NXDL.NRS
{
public class SegmentInfo : System.IDisposable
{
	#region  Construction/Destruction 
	public SegmentInfo()
	{
		// Callers reading strName before any set get an empty string, not null.
		strName = "";
	}

	private void Construct()
	{
	}
	#endregion

	#region  Public Member Variables 
	public int RegionId
		{
		get
			{
			return m_nID;
			}
		set
			{
			m_nID = value;
			}
		}
	public byte crRed
		{
		get
			{
			return m_crRed;
			}
		set
			{
			m_crRed = value;
			}
		}
	public byte crGreen
		{
		get
			{
			return m_crGreen;
			}
		set
			{
			m_crGreen = value;
			}
		}
	public byte crBlue
		{
		get
			{
			return m_crBlue;
			}
		set
			{
			m_crBlue = value;
			}
		}
	/// <summary>
	/// The 64-bit backing field holds pixel counts beyond the int range.
	/// </summary>
	public long PixelNum
		{
		get
			{
			return m_pxlnum;
			}
		set
			{
			m_pxlnum = value;
			}
		}
	public string strName
		{
		get
			{
			return m_strName;
			}
		set
			{
			m_strName = value;
			}
		}
	#endregion

	#region IDisposable Members
	protected virtual void Dispose(bool disposing)
	{
	}

	public void Dispose()
	{
		Dispose(true);	// Manually dispose, not called via finalizer.
		GC.SuppressFinalize(this);
		GC.KeepAlive(this);
	}
	#endregion

	#region  Private Member Variables 
	private int m_nID;
	private byte m_crRed, m_crGreen, m_crBlue;
	private Int64 m_pxlnum;
	private string m_strName;
	#endregion
}
}
