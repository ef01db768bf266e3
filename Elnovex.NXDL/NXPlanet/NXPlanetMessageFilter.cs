/*
 * Registers itself with the Windows Forms message loop on construction and offers mouse-wheel and
 * key messages to the shared planet engine before dispatch, until Dispose unregisters it.
 */
using Elnovex.NXDL.NXPlanet;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Elnovex.NXDL.NXPlanet
{
  public class NXPlanetMessageFilter : IMessageFilter, IDisposable
  {
    public NXPlanetMessageFilter()
    {
      Application.AddMessageFilter(this);
    }

    private void RemoveFilter()
    {
      Application.RemoveMessageFilter(this);
    }

    private void RemoveFilterOnFinalize()
    {
      Application.RemoveMessageFilter(this);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool PreFilterMessage(ref Message m)
    {
      // Returning false leaves the message for normal dispatch.
      if (m.Msg != XWndMsg.XWM_MOUSEWHEEL && m.Msg != XWndMsg.XWM_KEYDOWN && m.Msg != XWndMsg.XWM_KEYUP)
        return false;

      if (NXPlanetView.m_PlanetEngine != null)
      {
        // True from the engine means the message is consumed and never dispatched to its window.
        bool swallowed = NXPlanetView.m_PlanetEngine.PreTranslateMessage(ref m);
        // Keeps this filter reachable until the engine call returns.
        GC.KeepAlive(this);

        return swallowed;
      }
      else
        return false;
    }

    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      if (disposing)
      {
        RemoveFilter();
      }
      else
      {
        RemoveFilterOnFinalize();
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
