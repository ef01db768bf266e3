/*
 * Registers itself as an application-wide message filter on construction and hands mouse-wheel,
 * key-down and key-up messages to NXUspaceView.m_pEngine, so the engine can consume them before
 * any control sees them. Disposing removes the filter.
 */
using System;

namespace Elnovex.NXDL.NXUSpace
{
    public class NXUspaceMessageFilter : System.Windows.Forms.IMessageFilter, IDisposable
    {
        public NXUspaceMessageFilter()
        {
            System.Windows.Forms.Application.AddMessageFilter(this);
        }

        void vdUnInitHook()
        {
            System.Windows.Forms.Application.RemoveMessageFilter(this);
        }


        #region IMessageFilter Members

        public virtual bool PreFilterMessage(ref System.Windows.Forms.Message m)
        {
            const int WM_MOUSEWHEEL = 522;

            const int WM_KEYDOWN = 256;

            const int WM_KEYUP = 257;

            // All other messages return false, so they continue to their target window unchanged.
            if (m.Msg != WM_MOUSEWHEEL && m.Msg != WM_KEYDOWN && m.Msg != WM_KEYUP)
                return false;

            // With no engine set, the message is never filtered.
            if (NXUspaceView.m_pEngine != null)
            {
                // The engine's result decides: true stops the message here.
                bool ret = NXUspaceView.m_pEngine.PreTranslateMessage(ref m);
                // Keeps this filter reachable until the engine call returns.
                System.GC.KeepAlive(this);
                return ret;
            }

            return false;
        }
            
            #endregion

        #region IDisposable Members

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                vdUnInitHook();
            else
            {
                vdUnInitHook();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
