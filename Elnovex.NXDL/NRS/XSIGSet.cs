/*
 * Keeps an ordered ArrayList of XSIG entries, with add, indexed read, count and removal.
 * CalcStatistics passes the band list and thread to each entry's own CalcStatistics in list order.
 * Disposing with true runs Destruct, which is empty.
 */
using System;
using System.Collections;
using Elnovex;
using Elnovex.NXDL.NRS;
using System.Runtime.ExceptionServices;

namespace Elnovex.NXDL.NRS
{
public class XSIGSet : System.IDisposable
{

	public XSIGSet()
	{
	}
	private void Destruct()
	{
	}
	private void ReleaseUnmanaged()
	{
	}

	public void AddSIG(XSIG sig)
	{
	  m_arrSIG.Add(sig);
	}
	public XSIG GetSIGAt(int nIndex)
	{
		// An out-of-range index gives null rather than an exception; RemoveSIGAt has no such
		// check, so ArrayList.RemoveAt throws there.
		if((nIndex >= 0) && (nIndex < m_arrSIG.Count))
		  {
		  XSIG sig=(XSIG)m_arrSIG[nIndex];
		  GC.KeepAlive(this);
		  return sig;
		  }
		return null;
	}
	public int GetSIGSize()
	{
	int count=m_arrSIG.Count;
	GC.KeepAlive(this);
	return count;
	}
	public void RemoveSIGAt(int nIndex)
	{
	m_arrSIG.RemoveAt(nIndex);
	}
	public void RemoveAll()
	{
	m_arrSIG.Clear();
	}

	public bool CalcStatistics(ArrayList bands,XThread thd)
	{
		if(bands==null)
		  return false;
		for(int i=0;i<m_arrSIG.Count;i++)
		  {
			XSIG sig=(XSIG)m_arrSIG[i];
			// Null entries are skipped. The first failure stops the loop, so with three entries
			// where the second fails, the third is never computed.
			if(sig!=null)
			if(!sig.CalcStatistics(bands,thd))
			  return false;
		  }
		return true;
	}

	readonly ArrayList m_arrSIG=new ArrayList();

	[HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			// Dispose of managed resources.
			Destruct();
		}
		else
		{
			// Release unmanaged resources.
			ReleaseUnmanaged();
		}
	}

	public void Dispose()
	{
		Dispose(true);	// Manually dispose, not called via finalizer.
		GC.SuppressFinalize(this);
	}
}
}
