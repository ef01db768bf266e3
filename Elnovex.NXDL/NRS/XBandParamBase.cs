/*
 * A base class with no state. Its constructor and Dispose(bool) do nothing, so Dispose() only
 * calls the overridable Dispose(true) and suppresses finalization.
 */
using System;

using Elnovex;
using Elnovex.NXDL.NRS;

namespace Elnovex.NXDL.NRS
{
public class XBandParamBase:System.IDisposable
{
	public XBandParamBase()
	{
	}
	private void Construct()
	{
	}
	private void Destruct()
	{
	}
	#region IDisposable Members
	[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
	protected virtual void Dispose(bool disposing)
	{
	}

	public void Dispose()
	{
		Dispose(true);	// Manually dispose, not called via finalizer.
		System.GC.SuppressFinalize(this);
	}
	#endregion
}
}
