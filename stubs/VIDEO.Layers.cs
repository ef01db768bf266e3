// Stand-in for the native video layers, group, frame filter, matcher and stabilizer of part 014
// (Elnovex.XDL.VD.*, the matrix holders fa/fb, MT.XHomography, the frame queue ez, the sensor
// beam result xl, and the Module1 thunks they are called through). A layer on an image view, a
// frame filter, a group and a stabilizer are sinks of the native channels they are handed; a
// transcode or mosaic layer gets frames from the video view it is added to (XVideoLayer's
// OnFrame). The image video layers hand each frame to their render bridge; the transcode layer
// writes each frame it gets, cropped, with the data frames, to its output in the stand-in
// container until it is stopped; the mosaic layer keeps its settings and, while started, hands
// every FrameInterval-th frame's pixels to its update bridge (no stitching); the group calls its
// frame-filter function once every channel has a new frame; a frame filter calls its process
// function for each frame, in a queue of its own; the stabilizer feeds each frame to its match
// context's functions. Globe video layers, the sensor beam and the matcher keep the settings
// they are given. The stand-in's own choices, where the native core's are not known: a group's
// reference PTS of a channel PTS (jbj) is that PTS and its reference time (jbi) PTS / 1e6 (the
// PTS taken as microseconds); a transcode layer's RealTimeMode is false; a globe video layer's
// MaxRange starts at 100000.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Elnovex.XDL;
using Elnovex.XDL.IMAGE;
using Elnovex.XDL.VD;
using NX = Elnovex.NXDL.NXVideo;

namespace Elnovex.XDL
{
    /// <summary>
    /// A holder of float values (a 3x3 matrix: 9 floats, row by row).
    /// </summary>
    public unsafe struct fa
    {
        public float* Data;
    }

    /// <summary>
    /// The frame queue a frame filter is handed (an XVideoFileQueue).
    /// </summary>
    public struct ez
    {
        public long Reserved;
    }

    /// <summary>
    /// A sensor beam's result.
    /// </summary>
    public struct xl
    {
        public long Reserved;
    }
}

namespace Elnovex.XDL.MT
{
    /// <summary>
    /// A homography: a 3x3 native matrix (fb, XdlNative's MatrixHandle).
    /// </summary>
    public struct XHomography
    {
        public fb H;
    }
}

namespace Elnovex.XDL.VD
{
    public struct XVideoPlaybackLayerBase
    {
        public long Reserved;
    }

    /// <summary>
    /// A video layer on an image view: an image layer whose state also holds the channel it is a
    /// sink of and the render bridge it hands each frame to.
    /// </summary>
    public unsafe struct XImageLayerVideo
    {
        public XImageLayerBase Base;

        internal sealed class State : ImageLayerState
        {
            internal IntPtr Channel;
            internal NX.XVideoPlaybackLayer_Event_OnRenderFrame_Inner Render;
            /// <summary>
            /// A mosaic layer's mosaic, freed with the layer.
            /// </summary>
            internal IntPtr Mosaic;

            internal override void Release()
            {
                Attach(IntPtr.Zero);
                NativeHeap.Free((void*)Mosaic);
                base.Release();
            }

            internal void Attach(IntPtr channel)
            {
                if (Channel != IntPtr.Zero)
                {
                    ((XVideoChannel*)Channel)->RemoveSink(this);
                }
                Channel = channel;
                if (channel != IntPtr.Zero)
                {
                    ((XVideoChannel*)channel)->AddSink(this, (c, frame, metad) => Render((XVideoPlaybackLayerBase*)null, frame, null, metad, null));
                }
            }
        }

        internal static T* Create<T>(T* p, NX.XVideoPlaybackLayer_Event_OnRenderFrame_Inner render) where T : unmanaged
        {
            NativeHeap.State<State>(p).Render = render;
            return p;
        }

        internal static void SetVideoChannel(XImageLayerVideo* p, XVideoChannel* channel)
        {
            NativeHeap.State<State>(p).Attach((IntPtr)channel);
        }
    }

    public unsafe struct XImageLayerVideoMosaic
    {
        public XImageLayerVideo Base;
        public int Width, Height, MaxInputSize, Interval;
        public int TrimLeft, TrimRight, TrimTop, TrimBottom;
        public bool UseSensorModel, CalcMosaicParams;
        public XVideoMosaic* Mosaic;

        internal static XImageLayerVideoMosaic* Create(XImageLayerVideoMosaic* p, NX.XVideoPlaybackLayer_Event_OnRenderFrame_Inner render)
        {
            p->Mosaic = (XVideoMosaic*)NativeHeap.Allocate((ulong)sizeof(XVideoMosaic));
            NativeHeap.State<XImageLayerVideo.State>(p).Mosaic = (IntPtr)p->Mosaic;
            return XImageLayerVideo.Create(p, render);
        }
    }

    public struct XVideoMosaic
    {
        public long Reserved;
    }

    public struct XPlanetLayerVideo
    {
        public long Reserved;
        public bool ShowSensorBound;
        public float Height2D;
        public int GridCount;
        public float MaxRange;

        internal static unsafe XPlanetLayerVideo* Create(XPlanetLayerVideo* p)
        {
            p->MaxRange = 100000f;
            return p;
        }

        internal static unsafe bool get_ShowSensorBound(XPlanetLayerVideo* p) => p->ShowSensorBound;
        internal static unsafe void set_ShowSensorBound(XPlanetLayerVideo* p, bool value) => p->ShowSensorBound = value;
        internal static unsafe float get_Height2D(XPlanetLayerVideo* p) => p->Height2D;
        internal static unsafe void set_Height2D(XPlanetLayerVideo* p, float value) => p->Height2D = value;
        internal static unsafe int get_GridCount(XPlanetLayerVideo* p) => p->GridCount;
        internal static unsafe void set_GridCount(XPlanetLayerVideo* p, int value) => p->GridCount = value;
        internal static unsafe float get_MaxRange(XPlanetLayerVideo* p) => p->MaxRange;
        internal static unsafe void set_MaxRange(XPlanetLayerVideo* p, float value) => p->MaxRange = value;
    }

    public struct XPlanetLayerOnScreenVideo
    {
        public long Reserved;

        internal static unsafe XPlanetLayerOnScreenVideo* Create(XPlanetLayerOnScreenVideo* p) => p;
    }

    /// <summary>
    /// A mosaic layer of a video view; its state is the target of its OnFrame.
    /// </summary>
    public unsafe struct XVideoMosaicLayer
    {
        public XVideoLayer Base;

        internal sealed class State
        {
            internal NX.XVideo_Event_MosaicUpdateInner Update;
            internal int XSizeOut, YSizeOut, MaxInputSize, Left, Right, Top, Bottom;
            internal int Interval = 1;
            internal bool Started, UseSensorModel;
            internal long Count;

            /// <summary>
            /// Every Interval-th frame while started goes to the update bridge as R, G and B planes
            /// (a YUV frame as its gray Y plane).
            /// </summary>
            internal void OnFrame(XVideoChannel* channel, XFramePicture* frame, XMetadFrame* metad)
            {
                if (!Started || Count++ % Math.Max(Interval, 1) != 0)
                {
                    return;
                }
                int n = frame->XSize * frame->YSize;
                byte* rgb = (byte*)NativeHeap.Allocate((ulong)n * 3);
                bool color = frame->Format == XVideoPixelFormat.PIX_FMT_RGB24;
                for (int i = 0; i < n; i++)
                {
                    for (int b = 0; b < 3; b++)
                    {
                        rgb[b * n + i] = color ? frame->Data[i * 3 + b] : frame->Data[i];
                    }
                }
                Update?.Invoke(frame->Pts, frame->XSize, frame->YSize, rgb, rgb + n, rgb + 2 * n, default(NX.eVideoMosaicMode));
                NativeHeap.Free(rgb);
            }
        }

        internal static XVideoMosaicLayer* Create(XVideoMosaicLayer* p, NX.XVideo_Event_MosaicUpdateInner update)
        {
            State s = new State { Update = update };
            XVideoLayer.Of(p).OnFrame = s.OnFrame;
            return p;
        }

        internal static State Of(XVideoMosaicLayer* p) => (State)XVideoLayer.Of(p).OnFrame.Target;
    }

    /// <summary>
    /// A transcode layer of a video view; its state is the target of its OnFrame.
    /// </summary>
    public unsafe struct XVideoTranscodeLayer
    {
        public enum ResizeMode
        {
            PRESERVE_RATIO_FULL = 0,
        }

        public XVideoLayer Base;

        internal sealed class State
        {
            internal string Url;
            internal BinaryWriter Output;
            internal bool Paused;
            internal ResizeMode Resize;
            internal int CropX, CropY, CropWidth, CropHeight;
            internal long LastDataPts = long.MinValue;

            internal void OnFrame(XVideoChannel* channel, XFramePicture* frame, XMetadFrame* metad)
            {
                if (Output == null || Paused)
                {
                    return;
                }
                if (metad != null && metad->Pts != LastDataPts)
                {
                    LastDataPts = metad->Pts;
                    VideoFile.Write(Output, new VideoPacket { Program = 1, Stream = metad->StreamID, Pts = metad->Pts, Timestamp = metad->Timestamp, Format = XVideoPixelFormat.PIX_FMT_NONE, Data = metad->GetData() });
                }
                int x = CropWidth > 0 ? Math.Min(CropX, frame->XSize) : 0;
                int y = CropHeight > 0 ? Math.Min(CropY, frame->YSize) : 0;
                int w = CropWidth > 0 ? Math.Min(CropWidth, frame->XSize - x) : frame->XSize;
                int h = CropHeight > 0 ? Math.Min(CropHeight, frame->YSize - y) : frame->YSize;
                VideoFile.Write(Output, new VideoPacket { IsVideo = true, Program = 1, Pts = frame->Pts, Timestamp = frame->Timestamp, XSize = w, YSize = h, Format = frame->Format, Data = Crop(frame, x, y, w, h) });
            }

            /// <summary>
            /// The pixels of the rectangle, plane by plane (a YUV 4:2:0 frame's U and V planes at
            /// half the size).
            /// </summary>
            private static byte[] Crop(XFramePicture* frame, int x, int y, int w, int h)
            {
                byte[] data = new byte[XFramePicture.SizeOf(w, h, frame->Format)];
                int bytes = frame->Format == XVideoPixelFormat.PIX_FMT_RGB24 ? 3 : 1;
                int dst = 0;
                for (int plane = 0; plane < (frame->isYUV() ? 3 : 1); plane++)
                {
                    int div = plane == 0 ? 1 : 2;
                    int stride = (frame->XSize + div - 1) / div * bytes;
                    int row = (w + div - 1) / div * bytes;
                    for (int r = 0; r < (h + div - 1) / div; r++)
                    {
                        Marshal.Copy((IntPtr)(frame->getComponentPtr(plane) + (long)(y / div + r) * stride + x / div * bytes), data, dst, row);
                        dst += row;
                    }
                }
                return data;
            }
        }

        internal static State Of(XVideoTranscodeLayer* p) => (State)XVideoLayer.Of(p).OnFrame.Target;

        /// <summary>
        /// The file the layer writes to once started.
        /// </summary>
        internal static bool Open(XVideoTranscodeLayer* p, string url)
        {
            if (string.IsNullOrEmpty(url) || Of(p).Output != null)
            {
                return false;
            }
            Of(p).Url = url;
            return true;
        }
    }

    public unsafe struct XVideoGroup
    {
        public long Reserved;
        public long FrameFilter;
        public int SyncThreshold, MaxSyncSlack, MaxInputDelay;
        public bool AnalysisMode, SyncGroupFilter, EnableVirtualMosaic, Paused;

        /// <summary>
        /// The channels, a copy of each one's newest frame and data frame not yet handed on, and
        /// the PTS and timestamp of each one's newest frame (kept after the hand-off).
        /// </summary>
        internal sealed class State
        {
            internal readonly List<IntPtr> Channels = new List<IntPtr>();
            internal readonly Dictionary<IntPtr, IntPtr> Frames = new Dictionary<IntPtr, IntPtr>();
            internal readonly Dictionary<IntPtr, IntPtr> Data = new Dictionary<IntPtr, IntPtr>();
            internal readonly Dictionary<IntPtr, KeyValuePair<long, ulong>> Times = new Dictionary<IntPtr, KeyValuePair<long, ulong>>();
        }

        private XVideoGroup* Self
        {
            get { fixed (XVideoGroup* p = &this) return p; }
        }

        internal State Group
        {
            get { return NativeHeap.State<State>(Self); }
        }

        internal void SetChannels(XVideoChannel** channels, int count)
        {
            Clear();
            IntPtr self = (IntPtr)Self;
            for (int i = 0; i < count; i++)
            {
                Group.Channels.Add((IntPtr)channels[i]);
                channels[i]->AddSink(self, (c, f, m) => ((XVideoGroup*)self)->OnFrame(c, f, m));
            }
        }

        internal void Clear()
        {
            foreach (IntPtr c in Group.Channels)
            {
                ((XVideoChannel*)c)->RemoveSink((IntPtr)Self);
            }
            Group.Channels.Clear();
            Group.Times.Clear();
            Consume();
        }

        private void Consume()
        {
            foreach (IntPtr f in Group.Frames.Values)
            {
                XFramePicture.Delete((XFramePicture*)f);
            }
            foreach (IntPtr m in Group.Data.Values)
            {
                XMetadFrame.Delete((XMetadFrame*)m);
            }
            Group.Frames.Clear();
            Group.Data.Clear();
        }

        private void OnFrame(XVideoChannel* channel, XFramePicture* frame, XMetadFrame* metad)
        {
            State s = Group;
            if (Paused)
            {
                return;
            }
            IntPtr old;
            if (s.Frames.TryGetValue((IntPtr)channel, out old))
            {
                XFramePicture.Delete((XFramePicture*)old);
            }
            if (s.Data.TryGetValue((IntPtr)channel, out old))
            {
                XMetadFrame.Delete((XMetadFrame*)old);
                s.Data.Remove((IntPtr)channel);
            }
            s.Frames[(IntPtr)channel] = (IntPtr)XFramePicture.Clone(frame);
            s.Times[(IntPtr)channel] = new KeyValuePair<long, ulong>(frame->Pts, frame->Timestamp);
            if (metad != null)
            {
                s.Data[(IntPtr)channel] = (IntPtr)XMetadFrame.Clone(metad);
            }
            if (s.Frames.Count < s.Channels.Count)
            {
                return;
            }
            int n = s.Channels.Count;
            XVideoChannel** channels = stackalloc XVideoChannel*[n];
            XFramePicture** frames = stackalloc XFramePicture*[n];
            Elnovex.XDL.SM.XFrameSensor** sensors = stackalloc Elnovex.XDL.SM.XFrameSensor*[n];
            XMetadFrame** data = stackalloc XMetadFrame*[n];
            for (int i = 0; i < n; i++)
            {
                IntPtr c = s.Channels[i], m;
                channels[i] = (XVideoChannel*)c;
                frames[i] = (XFramePicture*)s.Frames[c];
                sensors[i] = null;
                data[i] = s.Data.TryGetValue(c, out m) ? (XMetadFrame*)m : null;
            }
            if (FrameFilter != 0)
            {
                Marshal.GetDelegateForFunctionPointer<NX.XVideoGroup_Event_FrameFilterInner>((IntPtr)FrameFilter)(Self, n, channels, frames, sensors, data);
            }
            Consume();
        }

        internal ulong RecordTimestamp(XVideoChannel* channel, long pts)
        {
            KeyValuePair<long, ulong> t;
            return Group.Times.TryGetValue((IntPtr)channel, out t) && t.Key == pts ? t.Value : NX.XVideoChannel.InvalidTimestamp;
        }
    }

    public unsafe struct XVideoSensorBeam
    {
        public long Reserved;
        public double F, Xpo, Ypo, Psx, Psy;
        public int Width, Height;
        public bool TopStartY;
    }

    /// <summary>
    /// A frame filter: a sink of the channel it is added to, calling its process function (a
    /// user's filter) or its owner's frame handler (a stabilizer's) for each frame.
    /// </summary>
    public unsafe struct XVideoFrameFilter
    {
        public long Reserved;
        public IntPtr Process, CleanUp;
        public bool Bypass;

        internal sealed class State
        {
            internal VideoSink OnFrame;
        }

        private XVideoFrameFilter* Self
        {
            get { fixed (XVideoFrameFilter* p = &this) return p; }
        }

        internal VideoSink Sink
        {
            get
            {
                IntPtr self = (IntPtr)Self;
                return NativeHeap.State<State>(Self).OnFrame ?? (NativeHeap.State<State>(Self).OnFrame = (c, f, m) => ((XVideoFrameFilter*)self)->CallProcess(c, f, m));
            }
            set { NativeHeap.State<State>(Self).OnFrame = value; }
        }

        private void CallProcess(XVideoChannel* channel, XFramePicture* frame, XMetadFrame* metad)
        {
            if (Bypass || Process == IntPtr.Zero)
            {
                return;
            }
            XVideoFileQueue* queueIn = (XVideoFileQueue*)NativeHeap.Allocate((ulong)sizeof(XVideoFileQueue));
            XVideoFileQueue* queueOut = (XVideoFileQueue*)NativeHeap.Allocate((ulong)sizeof(XVideoFileQueue));
            queueIn->PushFrame(frame, 0, false);
            NX.XVideoFrameFilter.CallProcess(Process, channel, (ez*)queueIn, (ez*)queueOut, 1);
            Free(queueIn);
            Free(queueOut);
        }

        /// <summary>
        /// Frees a queue and the frames in it (a filter's output goes nowhere further here).
        /// </summary>
        private static void Free(XVideoFileQueue* queue)
        {
            foreach (IntPtr f in NativeHeap.State<Queue<IntPtr>>(queue))
            {
                XFramePicture.Delete((XFramePicture*)f);
            }
            NativeHeap.Free(queue);
        }
    }

    /// <summary>
    /// A frame match context: the user's match, feed-and-match and reset functions.
    /// </summary>
    public unsafe struct XVideoFrameMatchContext
    {
        public long Reserved;
        public IntPtr Match, FeedAndMatch, Reset;

        /// <summary>
        /// Feeds a frame to the feed-and-match function, which gives H.
        /// </summary>
        internal bool Feed(XFramePicture* frame, MT.XHomography* H)
        {
            fixed (XVideoFrameMatchContext* self = &this)
            {
                return FeedAndMatch != IntPtr.Zero && Marshal.GetDelegateForFunctionPointer<NX.XVideoFrameMatcher_Event_FeedAndMatch_Inner>(FeedAndMatch)(self, frame, H);
            }
        }

        internal bool CallReset(bool keepLast)
        {
            fixed (XVideoFrameMatchContext* self = &this)
            {
                return Reset == IntPtr.Zero || Marshal.GetDelegateForFunctionPointer<NX.XVideoFrameMatcher_Event_Reset_Inner>(Reset)(self, keepLast);
            }
        }
    }

    public unsafe struct XVideoFrameMatcher
    {
        public long Reserved;
        public XVideoFrameMatchContext* Context;
        public ulong FrameCount;
    }

    /// <summary>
    /// A stabilizer: its filter is the channel's sink; each frame is fed to the match context and
    /// the homography to the frame before is kept.
    /// </summary>
    public unsafe struct XVideoStabilizer
    {
        public long Reserved;
        public XVideoFrameFilter Filter;
        public XVideoFrameMatcher Matcher;
        public int GroupSize, MaxInputSize;
        public float SmoothFactor;
        public MT.XHomography H;

        /// <summary>
        /// Frees, with the stabilizer, its filter's state and the homography's values.
        /// </summary>
        internal sealed class State : IDisposable
        {
            internal IntPtr Self;

            public void Dispose()
            {
                XVideoStabilizer* p = (XVideoStabilizer*)Self;
                NativeHeap.DropState(&p->Filter);
                XdlNative.MatrixFree((MatrixHandle*)&p->H.H);
            }
        }

        internal void OnFrame(XVideoChannel* channel, XFramePicture* frame, XMetadFrame* metad)
        {
            Matcher.FrameCount++;
            if (Matcher.Context != null)
            {
                fixed (MT.XHomography* h = &H)
                {
                    Matcher.Context->Feed(frame, h);
                }
            }
        }
    }
}

internal unsafe partial class Module1
{
    // ---- image-view video layers ----
    internal static void iic(XImageLayerVideoMosaic* p, int width, int height, int maxInputSize, int interval)
    {
        p->Width = width;
        p->Height = height;
        p->MaxInputSize = maxInputSize;
        p->Interval = interval;
    }

    internal static XVideoMosaic* iib(XImageLayerVideoMosaic* p) => p->Mosaic;

    internal static void ihz(XImageLayerVideoMosaic* p, int left, int right, int top, int bottom)
    {
        p->TrimLeft = left;
        p->TrimRight = right;
        p->TrimTop = top;
        p->TrimBottom = bottom;
    }

    internal static bool ihy(XImageLayerVideoMosaic* p) => p->UseSensorModel;
    internal static void ihx(XImageLayerVideoMosaic* p, bool value) => p->UseSensorModel = value;
    internal static bool ihw(XImageLayerVideoMosaic* p) => p->CalcMosaicParams;
    internal static void ihv(XImageLayerVideoMosaic* p, bool value) => p->CalcMosaicParams = value;

    // ---- video-view mosaic layer ----
    internal static void imj(XVideoMosaicLayer* p, int xSizeOut, int ySizeOut, int maxInputSize)
    {
        XVideoMosaicLayer.State s = XVideoMosaicLayer.Of(p);
        s.XSizeOut = xSizeOut;
        s.YSizeOut = ySizeOut;
        s.MaxInputSize = maxInputSize;
    }

    internal static void imi(XVideoMosaicLayer* p, int left, int right, int top, int bottom)
    {
        XVideoMosaicLayer.State s = XVideoMosaicLayer.Of(p);
        s.Left = left;
        s.Right = right;
        s.Top = top;
        s.Bottom = bottom;
    }

    internal static void imh(XVideoMosaicLayer* p, bool useSM)
    {
        XVideoMosaicLayer.Of(p).UseSensorModel = useSM;
        XVideoMosaicLayer.Of(p).Started = true;
    }

    internal static void img(XVideoMosaicLayer* p) => XVideoMosaicLayer.Of(p).Started = false;
    internal static void imf(XVideoMosaicLayer* p) => XVideoMosaicLayer.Of(p).Count = 0;
    internal static int imd(XVideoMosaicLayer* p) => XVideoMosaicLayer.Of(p).Interval;
    internal static void imc(XVideoMosaicLayer* p, int value) => XVideoMosaicLayer.Of(p).Interval = value;

    // ---- transcode layer ----
    internal static XVideoTranscodeLayer* ind(XVideoTranscodeLayer* p)
    {
        XVideoLayer.Of(p).OnFrame = new XVideoTranscodeLayer.State().OnFrame;
        return p;
    }

    /// <summary>
    /// The rectangle each frame is cropped to (clipped to the frame); false for an empty one or one
    /// that starts left of or above the frame.
    /// </summary>
    internal static bool imt(XVideoTranscodeLayer* p, int x, int y, int width, int height, XVideoTranscodeLayer.ResizeMode mode)
    {
        if (x < 0 || y < 0 || width <= 0 || height <= 0)
        {
            return false;
        }
        XVideoTranscodeLayer.State s = XVideoTranscodeLayer.Of(p);
        s.CropX = x;
        s.CropY = y;
        s.CropWidth = width;
        s.CropHeight = height;
        s.Resize = mode;
        return true;
    }

    /// <summary>
    /// Starts writing to the output opened; false with none, or when already writing.
    /// </summary>
    internal static bool ims(XVideoTranscodeLayer* p)
    {
        XVideoTranscodeLayer.State s = XVideoTranscodeLayer.Of(p);
        if (s.Url == null || s.Output != null)
        {
            return false;
        }
        s.Output = VideoFile.Create(s.Url);
        s.Paused = false;
        return true;
    }

    internal static bool imr(XVideoTranscodeLayer* p) => SetPaused(XVideoTranscodeLayer.Of(p), true);
    internal static bool imq(XVideoTranscodeLayer* p) => SetPaused(XVideoTranscodeLayer.Of(p), false);

    private static bool SetPaused(XVideoTranscodeLayer.State s, bool paused)
    {
        s.Paused = paused && s.Output != null;
        return s.Output != null;
    }

    internal static void imp(XVideoTranscodeLayer* p)
    {
        XVideoTranscodeLayer.State s = XVideoTranscodeLayer.Of(p);
        s.Output?.Dispose();
        s.Output = null;
        s.Url = null;
    }

    internal static XVideoTranscodeLayer.ResizeMode imo(XVideoTranscodeLayer* p) => XVideoTranscodeLayer.Of(p).Resize;
    internal static void imn(XVideoTranscodeLayer* p, XVideoTranscodeLayer.ResizeMode value) => XVideoTranscodeLayer.Of(p).Resize = value;
    internal static bool imm(XVideoTranscodeLayer* p) => false;

    // ---- group ----
    internal static XVideoGroup* jbq(XVideoGroup* p) => p;
    internal static void jbm(XVideoGroup* p) => p->Clear();
    internal static void jbl(XVideoGroup* p) => p->Paused = false;
    internal static void jbk(XVideoGroup* p) => p->Paused = true;
    internal static long jbj(XVideoGroup* p, XVideoChannel* channel, long pts) => pts;
    internal static double jbi(XVideoGroup* p, XVideoChannel* channel, long pts) => pts / 1e6;
    internal static ulong jbh(XVideoGroup* p, XVideoChannel* channel, long pts) => p->RecordTimestamp(channel, pts);

    /// <summary>
    /// No output URL can be given to a group here, so muxing never starts.
    /// </summary>
    internal static bool jbf(XVideoGroup* p, long pts) => false;
    internal static bool jbe(XVideoGroup* p, long pts) => false;
    internal static void jbd(XVideoGroup* p) { }
    internal static int jbc(XVideoGroup* p) => p->SyncThreshold;
    internal static void jbb(XVideoGroup* p, int value) => p->SyncThreshold = value;
    internal static int jba(XVideoGroup* p) => p->MaxSyncSlack;
    internal static void jaz(XVideoGroup* p, int value) => p->MaxSyncSlack = value;
    internal static int jay(XVideoGroup* p) => p->MaxInputDelay;
    internal static void jax(XVideoGroup* p, int value) => p->MaxInputDelay = value;
    internal static bool jaw(XVideoGroup* p) => p->AnalysisMode;
    internal static void jav(XVideoGroup* p, bool value) => p->AnalysisMode = value;
    internal static bool jau(XVideoGroup* p) => p->SyncGroupFilter;
    internal static void jat(XVideoGroup* p, bool value) => p->SyncGroupFilter = value;
    internal static bool jas(XVideoGroup* p) => p->EnableVirtualMosaic;
    internal static void jar(XVideoGroup* p, bool value) => p->EnableVirtualMosaic = value;
    internal static void jaq(XVideoGroup* p, long frameFilter) => p->FrameFilter = frameFilter;
    internal static void VideoGroupSetChannels(XVideoGroup* p, XVideoChannel** channels, int count) => p->SetChannels(channels, count);

    // ---- frame filter ----
    internal static XVideoFrameFilter* NewVideoFrameFilter(IntPtr process, IntPtr cleanUp)
    {
        XVideoFrameFilter* p = (XVideoFrameFilter*)@new((ulong)sizeof(XVideoFrameFilter));
        p->Process = process;
        p->CleanUp = cleanUp;
        return p;
    }

    /// <summary>
    /// Tells the filter's owner it is deleted, then frees it.
    /// </summary>
    internal static void DeleteVideoFrameFilter(XVideoFrameFilter* p)
    {
        if (p->CleanUp != IntPtr.Zero)
        {
            NX.XVideoFrameFilter.CallCleanUp(p->CleanUp, true);
        }
        NativeHeap.Free(p);
    }

    internal static void iie(XVideoChannel* channel, XVideoFrameFilter* filter) => channel->RemoveSink((IntPtr)filter);
    internal static void ilg(XVideoChannel* channel, XVideoFrameFilter* filter) => channel->AddSink((IntPtr)filter, filter->Sink);
    internal static bool jaa(XVideoFrameFilter* p) => p->Bypass;
    internal static void izz(XVideoFrameFilter* p, bool value) => p->Bypass = value;

    // ---- matcher, context, stabilizer ----
    internal static XVideoFrameMatcher* ilu(XVideoFrameMatcher* p) => p;
    internal static XVideoFrameMatchContext* ilt(XVideoFrameMatchContext* p) => p;

    internal static void SetFrameMatchCallbacks(XVideoFrameMatchContext* p, Delegate match, Delegate feedAndMatch, Delegate reset)
    {
        p->Match = Marshal.GetFunctionPointerForDelegate(match);
        p->FeedAndMatch = Marshal.GetFunctionPointerForDelegate(feedAndMatch);
        p->Reset = Marshal.GetFunctionPointerForDelegate(reset);
    }

    internal static void VideoStabilizerSetContext(XVideoStabilizer* p, XVideoFrameMatchContext* context) => p->Matcher.Context = context;

    internal static void ilq(XVideoFrameMatcher* p, bool keepLast)
    {
        p->FrameCount = 0;
        if (p->Context != null)
        {
            p->Context->CallReset(keepLast);
        }
    }

    internal static ulong ilo(XVideoFrameMatcher* p) => p->FrameCount;

    internal static XVideoStabilizer* ili(XVideoStabilizer* p, int groupSize)
    {
        p->GroupSize = groupSize;
        IntPtr self = (IntPtr)p;
        p->Filter.Sink = (c, f, m) => ((XVideoStabilizer*)self)->OnFrame(c, f, m);
        NativeHeap.State<XVideoStabilizer.State>(p).Self = self;
        return p;
    }

    internal static XVideoFrameFilter* ilh(XVideoStabilizer* p, bool create) => &p->Filter;
    internal static void ilf(XVideoStabilizer* p, bool keepLast) => ilq(&p->Matcher, keepLast);

    internal static void ile(XVideoStabilizer* p, int groupSize)
    {
        if (groupSize > 0)
        {
            p->GroupSize = groupSize;
        }
        ilq(&p->Matcher, false);
    }

    internal static float ilb(XVideoStabilizer* p) => p->SmoothFactor;
    internal static void ila(XVideoStabilizer* p, float value) => p->SmoothFactor = value;
    internal static int ikz(XVideoStabilizer* p) => p->MaxInputSize;
    internal static void iky(XVideoStabilizer* p, int value) => p->MaxInputSize = value;

    // ---- sensor beam ----
    internal static bool jcp(XVideoSensorBeam* p, double f, double xpo, double ypo, int nW, int nH, double psx, double psy, bool topStartY)
    {
        p->F = f;
        p->Xpo = xpo;
        p->Ypo = ypo;
        p->Width = nW;
        p->Height = nH;
        p->Psx = psx;
        p->Psy = psy;
        p->TopStartY = topStartY;
        return true;
    }
}
