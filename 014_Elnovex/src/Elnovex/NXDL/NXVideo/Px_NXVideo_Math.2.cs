using System;
using System.Runtime.InteropServices;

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
        /// <summary>
        /// The user's matching: the native stabilizer calls its Match and Reset through the
        /// bridges for the frames of its channel.
        /// </summary>
        public unsafe void SetContext(IXVideoFrameMatchContext context)
        {
            m_context = context;
            if (m_pNativeContext == null)
            {
                m_pNativeContext = Module1.ilt((Elnovex.XDL.VD.XVideoFrameMatchContext*)Module1.@new(112UL));
                gchMatchInner = GCHandle.Alloc(OnMatch_Inner = Bridge_VideoFrameMatcher_Match);
                gchFeedAndMatchInner = GCHandle.Alloc(OnFeedAndMatch_Inner = Bridge_VideoFrameMatcher_FeedAndMatch);
                gchResetInner = GCHandle.Alloc(OnReset_Inner = Bridge_VideoFrameMatcher_Reset);
            }
            Module1.SetFrameMatchCallbacks(m_pNativeContext, OnMatch_Inner, OnFeedAndMatch_Inner, OnReset_Inner);
            Module1.VideoStabilizerSetContext(m_pNativeVidStab, m_pNativeContext);
        }

        private unsafe void DisposeNative()
        {
            ResetVideoChannel();
            if (m_pNativeVidStab != null)
            {
                Module1.VideoStabilizerSetContext(m_pNativeVidStab, null);
            }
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
            m_nNumOfMatches = 0;
            return true;
        }
    }
}
