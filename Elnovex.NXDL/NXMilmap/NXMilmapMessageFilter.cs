/*
 * Routes mouse-wheel, key-down and key-up messages from the application's message loop to the
 * shared map engine before normal dispatch, registering on construction and unregistering on
 * dispose.
 */
using System;
using System.Windows.Forms;

namespace Elnovex.NXDL.NXMilmap
{
  public class NXMilmapMessageFilter : IMessageFilter, IDisposable
  {
	public NXMilmapMessageFilter()
	{
      // Registration happens in the constructor, so each instance receives messages until it is
      // disposed.
      System.Windows.Forms.Application.AddMessageFilter(this);
    }

    private void Unregister()
    {
        System.Windows.Forms.Application.RemoveMessageFilter(this);
    }

	private void UnregisterOnFinalize()
    {
        System.Windows.Forms.Application.RemoveMessageFilter(this);
    }

    public virtual bool PreFilterMessage(ref Message m)
    {
      // Returning false lets Windows Forms dispatch every other message normally.
      if (m.Msg != XWndMsg.XWM_MOUSEWHEEL && m.Msg != XWndMsg.XWM_KEYDOWN && m.Msg != XWndMsg.XWM_KEYUP)
        return false;
      if (NXMilmapView.m_MapEngine != null)
      {
        bool swallowed = NXMilmapView.m_MapEngine.PreTranslateMessage(ref m);
        // Keeps this filter reachable until the engine call returns.
        GC.KeepAlive(this);
        return swallowed;
      }
      else
        return false;
    }

    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        this.Unregister();
      }
      else
      {
        this.UnregisterOnFinalize();
      }
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
