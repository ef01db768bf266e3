using System.Runtime.InteropServices;
using Elnovex.NXDL.NGR;
using Elnovex.NXDL.NSM;

namespace Elnovex.NXDL.NXVideo
{
    /// <summary>
    /// How a transcode layer fits a cropped frame to its output (cast to the native ResizeMode).
    /// </summary>
    public enum eResizeMode
    {
        PRESERVE_RATIO_FULL = 0,
    }

    /// <summary>
    /// The kind of mosaic an update hands over (as the native mosaic numbers it).
    /// </summary>
    public enum eVideoMosaicMode
    {
    }

    public delegate void XVideo_Event_MosaicUpdate(long nPts, int nWidth, int nHeight, byte[] R, byte[] G, byte[] B, eVideoMosaicMode mode);

    public unsafe delegate void XVideo_Event_MosaicUpdateInner(long nPts, int nWidth, int nHeight, byte* R, byte* G, byte* B, eVideoMosaicMode mode);

    public delegate void XVideo_Event_TranscodeMetad(XVideoChannel channel, int streamID, long nPts, byte[] data);

    public delegate void XVideo_Event_TranscodeMetadUpdate(XVideoChannel channel, int streamID, long nPts, byte[] srcData, out byte[] outData);

    public unsafe delegate void XVideo_Event_TranscodeMetadUpdateInner(Elnovex.XDL.VD.XVideoChannel* pChannel, int streamID, long nPts, byte* pSrc, int nSrcSize, byte** ppOut, int* pOutSize);

    public delegate void XVideoGroup_Event_FrameFilter(XVideoGroup group, int count, XVideoChannel[] channels, XFramePicture[] frames, XFrameSensor[] sensors, XFrameMetad[] data);

    public unsafe delegate void XVideoGroup_Event_FrameFilterInner(Elnovex.XDL.VD.XVideoGroup* pGroup, int count, Elnovex.XDL.VD.XVideoChannel** channels, Elnovex.XDL.VD.XFramePicture** frames, Elnovex.XDL.SM.XFrameSensor** sensors, Elnovex.XDL.VD.XMetadFrame** data);

    public delegate void XVideoPlaybackLayer_Event_OnRenderFrame(object sender, XFramePicture frame, XFrameSensor sensor, XFrameMetad metad, XFrameCaptureBuffer capture);

    public unsafe delegate void XVideoPlaybackLayer_Event_OnRenderFrame_Inner(Elnovex.XDL.VD.XVideoPlaybackLayerBase* pLayer, Elnovex.XDL.VD.XFramePicture* pFrame, Elnovex.XDL.SM.XFrameSensor* pFrameSensor, Elnovex.XDL.VD.XMetadFrame* pMetad, Elnovex.XDL.GR.XFrameCaptureBuffer* pCapture);

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe delegate bool XVideoFrameMatcher_Event_Match_Inner(void* pHandle, Elnovex.XDL.VD.XFramePicture* frame1, Elnovex.XDL.VD.XFramePicture* frame2, Elnovex.XDL.MT.XHomography* H2to1);

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe delegate bool XVideoFrameMatcher_Event_FeedAndMatch_Inner(void* pHandle, Elnovex.XDL.VD.XFramePicture* frame, Elnovex.XDL.MT.XHomography* Hpre);

    [return: MarshalAs(UnmanagedType.U1)]
    public unsafe delegate bool XVideoFrameMatcher_Event_Reset_Inner(void* pHandle, [MarshalAs(UnmanagedType.U1)] bool bKeepLast);

    /// <summary>
    /// A user's frame matching: the homography taking frame2 to frame1, or taking a fed frame to
    /// the one fed before it, and a reset of what it keeps.
    /// </summary>
    public interface IXVideoFrameMatchContext
    {
        bool Match(XFramePicture frame1, XFramePicture frame2, out XMat3x3d H2to1);

        bool Match(XFramePicture frame, out XMat3x3d Hpre);

        bool Reset(bool bKeepLast);

        int NumOfMatches { get; }
    }
}
