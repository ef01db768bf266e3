/*
 * Frees the native state of the frame matcher and the video stabilizer, and gives the frame-match
 * context's methods, which report no match. The stabilizer's release keeps an order: reset the
 * channel, detach the context from the native stabilizer, release its handle, free the context,
 * then free the three handles.
 */
using System;

namespace Elnovex.NXDL.NXVideo
{
    public partial class XVideoFrameMatcher
    {
        private unsafe void DisposeNative()
        {
            Module1.delete(m_pNativeMatcher, 504UL);
            Module1.delete(m_pNativeContext, 112UL);
            m_pNativeMatcher = null;
            m_pNativeContext = null;
        }
    }

    public partial class XVideoStabilizer
    {
        private unsafe void DisposeNative()
        {
            ResetVideoChannel();
            if (m_pNativeVidStab != null)
            {
                // Detaching the context before m_pNativeContext is deleted below keeps the native
                // stabilizer from pointing at freed memory.
                Module1.VideoStabilizerSetContext(m_pNativeVidStab, null);
            }
            // The native handle is released only when RemoveFromGCArray reports this object was
            // removed.
            if (DesignHelper.RemoveFromGCArray(this))
            {
                Module1.ReleaseVdObjectHandle((Elnovex.XDL.VD.XvdObject*)m_pNativeVidStab);
            }
            Module1.delete(m_pNativeContext, 112UL);
            m_pNativeVidStab = null;
            m_pNativeContext = null;
            DesignHelper.Free(ref gchMatchInner);
            DesignHelper.Free(ref gchFeedAndMatchInner);
            DesignHelper.Free(ref gchResetInner);
        }
    }

    public partial class XVideoFrameMatchContextFH
    {
        // No native feature matcher is in this build: the context finds no matches.

        public bool Match(XFramePicture frame1, XFramePicture frame2, out XMat3x3d H2to1)
        {
            H2to1 = null;
            return false;
        }

        public bool Match(XFramePicture frame, out XMat3x3d Hpre)
        {
            Hpre = null;
            return false;
        }

        public bool Reset(bool bKeepLast)
        {
            // Clears the match count whatever bKeepLast is, and always reports success.
            m_nNumOfMatches = 0;
            return true;
        }
    }
}
