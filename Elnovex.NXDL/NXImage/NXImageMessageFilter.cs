/*
 * Registers itself as an application-wide message filter on construction and removes itself on
 * Dispose. Wheel and key messages are offered to the image engine that NXImageView shares; other
 * messages pass untouched.
 */
using System;
using System.Windows.Forms;

namespace Elnovex.NXDL.NXImage
{
  public class NXImageMessageFilter : IMessageFilter, IDisposable
  {
    public NXImageMessageFilter()
    {
      Application.AddMessageFilter(this);
    }

    public virtual bool PreFilterMessage(ref Message m)
    {
      // Only mouse-wheel (522), key-down (256) and key-up (257) reach the engine; a true result
      // from the engine swallows the message.
      if (m.Msg != XWndMsg.XWM_MOUSEWHEEL && m.Msg != XWndMsg.XWM_KEYDOWN && m.Msg != XWndMsg.XWM_KEYUP)
        return false;
      NXImageEngine engine = NXImageView.m_ImageEngine;
      // With no shared engine yet, the message is never swallowed.
      bool swallowed = engine != null && engine.PreTranslateMessage(ref m);
      GC.KeepAlive(this);
      return swallowed;
    }

    protected virtual void Dispose(bool disposing)
    {
      // Removal runs on every Dispose call, whatever the value of disposing.
      Application.RemoveMessageFilter(this);
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
