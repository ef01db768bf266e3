using System;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NXVideo
{
    public abstract partial class XVideoFrameFilter
    {
        /// <summary>
        /// Makes the native filter, which calls FilterProcess for each frame of the channel set by
        /// SetVideoChannel.
        /// </summary>
        protected unsafe XVideoFrameFilter()
        {
            _ProcessInner = FilterProcess_Inner;
            gchProcessInner = GCHandle.Alloc(_ProcessInner);
            _CleanUpInner = CleanUp_Inner;
            gchCleanUpInner = GCHandle.Alloc(_CleanUpInner);
            m_pNative = global::Module1.NewVideoFrameFilter(Marshal.GetFunctionPointerForDelegate(_ProcessInner), Marshal.GetFunctionPointerForDelegate(_CleanUpInner));
        }

        /// <summary>
        /// How the native filter calls the functions it was given.
        /// </summary>
        internal static unsafe bool CallProcess(IntPtr fn, Elnovex.XDL.VD.XVideoChannel* pChannel, Elnovex.XDL.ez* pQueueIn, Elnovex.XDL.ez* pQueueOut, int nFinalQueueSize)
        {
            return Marshal.GetDelegateForFunctionPointer<XVideoFrameFilter_ProcessInner>(fn)(pChannel, pQueueIn, pQueueOut, nFinalQueueSize);
        }

        internal static void CallCleanUp(IntPtr fn, bool bDeleted)
        {
            Marshal.GetDelegateForFunctionPointer<XVideoFrameFilter_CleanUpInner>(fn)(bDeleted);
        }

        /// <summary>
        /// Detaches the filter from its channel and deletes the native filter, which calls CleanUp.
        /// </summary>
        private unsafe void DisposeNative()
        {
            SetVideoChannel(null);
            if (m_pNative != null)
            {
                global::Module1.DeleteVideoFrameFilter(m_pNative);
            }
            m_pNative = null;
            DesignHelper.Free(ref gchProcessInner);
            DesignHelper.Free(ref gchCleanUpInner);
        }
    }
}
