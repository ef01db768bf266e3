/*
 * Wraps a native MPEG-TS analysis object so managed code owns its lifetime: the constructor
 * allocates and constructs it natively, and Dispose frees it.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;


namespace Elnovex.NXDL.NXVideo
{
    public class NXMpegTSAnalysis : IDisposable
    {
        private unsafe Elnovex.XDL.VD.XMpegTSAnalysis* m_pTSAnalysis;

        public unsafe NXMpegTSAnalysis()
        {
            // The same 648-byte size is passed to delete on the failure path and in Dispose.
            Elnovex.XDL.VD.XMpegTSAnalysis* analysis = (Elnovex.XDL.VD.XMpegTSAnalysis*)global::Module1.@new((ulong)648);
            Elnovex.XDL.VD.XMpegTSAnalysis* constructed = null;
            bool succeeded = false;
            try
            {
                if (analysis != null)
                {
                    constructed = global::Module1.ConstructMpegTSAnalysis(analysis);
                }
                succeeded = true;
            }
            finally
            {
                // If construction throws, the raw allocation is released here before the exception
                // propagates.
                if (!succeeded)
                {
                    global::Module1.delete((void*)analysis, (ulong)648);
                }
            }

            // Stays null if allocation failed, which Dispose tolerates.
            m_pTSAnalysis = constructed;
            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions()]
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (m_pTSAnalysis != null)
            {
                global::Module1.delete((void*)m_pTSAnalysis, (ulong)648);
                // Clearing the pointer turns a repeated Dispose into a no-op rather than a double
                // delete.
                m_pTSAnalysis = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
