using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Elnovex.NXDL.NXVideo
{
  /// <summary>
  /// Class NXVideoMessageFilter.
  /// </summary>
  ///
  /// <remarks>   1/21/2022. </remarks>
  ///
  /// <seealso cref="System.IDisposable"/>
  public class NXVideoMessageFilter : IMessageFilter, IDisposable
  {
    /// <summary>
    /// Message filter members.
    /// </summary>
    ///
    /// <remarks>   1/21/2022. </remarks>
    public NXVideoMessageFilter()
    {
      // Register the class as a message filter to retieve messges from the view window.
      Application.AddMessageFilter(this);
    }

    /// <summary>
    /// Remove a message filter from the message pump of the application.
    /// </summary>
    ///
    /// <remarks>   1/21/2022. </remarks>
    private void Unregister()
    {
      Application.RemoveMessageFilter(this);
    }

    /// <summary>
    /// Remove a message filter from the message pump of the application when the object is
    /// finalized.
    /// </summary>
    ///
    /// <remarks>   1/21/2022. </remarks>
    private void UnregisterOnFinalize()
    {
      Application.RemoveMessageFilter(this);
    }

    /// <summary>
    /// Filters out a message before it is dispatched.
    /// </summary>
    ///
    /// <remarks>   1/21/2022. </remarks>
    ///
    /// <param name="m">    [in,out] The Windows Message to process. </param>
    ///
    /// <returns>   True to filter the message and stop it from being dispatched; false to allow the
    ///             message to continue on to be dispatched. </returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public virtual bool PreFilterMessage(ref Message m)
    {
      // 522, 256 and 257 are the Windows WM_MOUSEWHEEL, WM_KEYDOWN and WM_KEYUP messages; every
      // other message goes straight on to its window.
      if ((m.Msg == XWndMsg.XWM_MOUSEWHEEL) || (m.Msg == XWndMsg.XWM_KEYDOWN) || (m.Msg == XWndMsg.XWM_KEYUP))
      {
        // With no active engine, even wheel and key messages are passed on untouched.
        if (NXVideoView.m_VidEngine != null)
        {
          // The engine's result decides whether the message is swallowed, and because m is passed
          // by ref the engine may also alter it before dispatch.
          bool swallowed = NXVideoView.m_VidEngine.PreTranslateMessage ( ref m);
          // Keeps this filter reachable until the engine call has returned.
          GC.KeepAlive( this );
          return swallowed;
        }
      }

      return false;
    }

    /// <summary>
    /// Releases the message filter.
    /// </summary>
    ///
    /// <remarks>   1/21/2022. </remarks>
    ///
    /// <param name="disposing">    True when called from Dispose; false when called during
    ///                             finalization. </param>
    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
      // Both branches take the filter off the message pump, so after either path no more messages
      // reach the engine.
      if (disposing)
      {
        Unregister();
      }
      else
      {
        UnregisterOnFinalize();
      }
    }

    #region IDisposable Members

    /// <summary>
    /// Releases the message filter.
    /// </summary>
    ///
    /// <remarks>   1/21/2022. </remarks>
    public void Dispose()
    {
      // dispose of the managed and unmanaged resources
      Dispose(true);
      // tell the GC that the Finalize process no longer needs to be run for this object.
      GC.SuppressFinalize(this);
    }
    #endregion
  }
}
