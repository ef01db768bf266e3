/*
 * Disposable wrapper around a native text printer pointer that starts null; Dispose routes through
 * finalize to Dispose_, then suppresses finalization.
 */
using System;

namespace Elnovex.NXDL.NGR
{
    public unsafe partial class XTextPrinter : IDisposable
    {
        public XTextPrinter()
        {
            m_pPrinter = null;
        }

        protected virtual void Dispose(bool bUnmanagedNativeCall)
        {
            finalize();
        }

        /// <summary>
        /// Forwards with false as the second argument.
        /// </summary>
        public bool Initialize(System.Drawing.Font font)
        {
            return Initialize(font, false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        private void finalize()
        {
            Dispose_();
        }

        private unsafe XDL.GR.XTextPrinter *m_pPrinter;
    };
}
