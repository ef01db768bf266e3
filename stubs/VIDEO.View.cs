// Stand-in for the native video engine's view side that part 014 wraps (Elnovex.XDL.VD: the
// engine, its views, overlay layers, draw args, frame clones and file queue; the reference count
// of VD objects; the holders and thunks of 014's Module1). A plain stand-in with no OpenGL or
// decoder. Every VD object handed to ReleaseVdObject (add a reference) or ReleaseVdObjectHandle
// (drop one) begins with an XvdObject, its count; the last drop disposes the object's state and
// frees it. The engine keeps its views. A view keeps its settings (zoom-fit, blanking, crop,
// coordinate system, capture buffers) and its layers; the refresh interval, fusion, fusion with the
// sensor model, trim, fusion reference, ignoreSM and stabilised metadata are only kept, and the
// post-processing capture buffer is kept but never filled. Given a channel a view becomes one of
// the channel's sinks: for each frame it calls OnFrame of each displayed layer, keeps a copy of the
// frame (and the size and timestamp of its data frame) and refreshes. A
// refresh, and each paint of its window, paints with GDI+: black, the frame (cropped) fitted into
// the window keeping its aspect (zoom-fit) or at one window pixel a frame pixel, centred, unless
// blanking; then each displayed overlay: the info overlay prints the frame's size and PTS, the
// metadata overlay its data frame's size and timestamp, an application overlay's bridge calls the
// layer's render (vertices in the view's coordinate system on the frame) and ortho render (window
// pixels), joining the vertices each sends by lines. A refresh also fills the frame capture
// buffer with the painted pixels (sized to the window unless fixed). Wheel and key messages for a
// view's window go to its overlays' bridges. Frames convert between RGB24, GRAY8 and planar YUV
// 4:2:0 with the full-range BT.601 formulas. A VMTI overlay draws the bounding boxes of the targets
// of its frame's VMTI set (own packet, or embedded in the UAS set), with the ID, class and
// confidence it is set to show; its trace settings are only kept.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Elnovex.NXDL.NXVideo;
using Elnovex.XDL;
using Elnovex.XDL.GR;
using Elnovex.XDL.VD;

/// <summary>
/// A native window handle as the video engine takes it.
/// </summary>
internal struct HWND__
{
}

namespace Elnovex.XDL
{
    /// <summary>
    /// A holder of float values laid out as fa (stubs/VIDEO.Layers.cs).
    /// </summary>
    public unsafe struct fe
    {
        public float* Data;
    }

    /// <summary>
    /// An array of 16-byte entries.
    /// </summary>
    public unsafe struct fc
    {
        public ff* Entries;
        public long Count;
    }

    public struct ff
    {
        public long First, Second;
    }

    /// <summary>
    /// Holders of one VD object (fd) or of the video engine (fm).
    /// </summary>
    public struct fd
    {
        public long Pointer;
    }

    public struct fm
    {
        public long Pointer;
    }

    public struct k
    {
        public struct __clr_placement_new_t
        {
        }
    }

    public struct o
    {
        public struct __clr_placement_new_t
        {
        }
    }

    public struct q
    {
        public struct __clr_placement_new_t
        {
        }
    }

    /// <summary>
    /// A geographic point: longitude, latitude (degrees) and altitude.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct XGeoPoint
    {
        public double Lon, Lat, Alt;
    }
}

namespace Elnovex.XDL.GR
{
    internal static unsafe class XViewBaseCalls
    {
        /// <summary>
        /// The capture buffer a video view fills on each refresh (only the video view calls it on
        /// its base).
        /// </summary>
        public static void SetFrameCapture(ref this XViewBase view, XFrameCaptureBuffer* buffer)
        {
            fixed (XViewBase* p = &view)
            {
                ((XVideoView*)p)->FrameCapture = buffer;
            }
        }
    }
}

namespace Elnovex.XDL.VD
{
    /// <summary>
    /// The head of every reference-counted VD object.
    /// </summary>
    public struct XvdObject
    {
        public long RefCount;
    }

    public unsafe struct XVideoEngine
    {
        public XvdObject Base;

        internal List<IntPtr> Views
        {
            get { fixed (XVideoEngine* p = &this) return NativeHeap.State<List<IntPtr>>(p); }
        }
    }

    public unsafe partial struct XFramePicture
    {
        private XFramePicture* Self
        {
            get { fixed (XFramePicture* p = &this) return p; }
        }

        /// <summary>
        /// This block becomes a copy of src (its own pixels); an empty frame for a null src.
        /// Shared frames are copies here too.
        /// </summary>
        public XFramePicture* MakeClone(XFramePicture* src, bool bCopy)
        {
            this = default(XFramePicture);
            if (src != null)
            {
                CopyFrom(src);
            }
            return Self;
        }

        /// <summary>
        /// An empty frame.
        /// </summary>
        public XFramePicture* MakeClone(int A_0)
        {
            this = default(XFramePicture);
            Format = XVideoPixelFormat.PIX_FMT_NONE;
            return Self;
        }

        /// <summary>
        /// A frame of the capture buffer's pixels: RGB24, or planar YUV 4:2:0 when bYUV.
        /// </summary>
        public XFramePicture* MakeClone(GR.XFrameCaptureBuffer* capture, bool bYUV)
        {
            this = default(XFramePicture);
            if (capture == null || capture->RGB == null)
            {
                Format = XVideoPixelFormat.PIX_FMT_NONE;
                return Self;
            }
            int w = capture->Width, h = capture->Height, line = GR.Native.XFrameCaptureBufferGetRGBDataLineSize(capture);
            Allocate(w, h, bYUV ? XVideoPixelFormat.PIX_FMT_YUV420P : XVideoPixelFormat.PIX_FMT_RGB24);
            Pts = long.MinValue;
            Timestamp = ulong.MaxValue;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    byte* px = capture->RGB + (long)y * line + 3 * x;
                    if (capture->CaptureBGR)
                    {
                        SetRGB(x, y, px[2], px[1], px[0]);
                    }
                    else
                    {
                        SetRGB(x, y, px[0], px[1], px[2]);
                    }
                }
            }
            return Self;
        }

        internal void CopyFrom(XFramePicture* src)
        {
            if (Data == null || XSize != src->XSize || YSize != src->YSize || Format != src->Format)
            {
                Allocate(src->XSize, src->YSize, src->Format);
            }
            Pts = src->Pts;
            Timestamp = src->Timestamp;
            Buffer.MemoryCopy(src->Data, Data, Size, Math.Min(Size, src->Size));
        }

        public int getXSize() { return XSize; }
        public int getYSize() { return YSize; }
        public XVideoPixelFormat getPixelFormat() { return Format; }

        public bool isYUV()
        {
            return Format == XVideoPixelFormat.PIX_FMT_YUV420P || Format == XVideoPixelFormat.PIX_FMT_YUVJ_420P;
        }

        public bool isPlanarYUV() { return isYUV(); }
        public bool hasYComponent() { return isYUV() || Format == XVideoPixelFormat.PIX_FMT_GRAY8; }

        private int ChromaX { get { return (XSize + 1) / 2; } }
        private int ChromaY { get { return (YSize + 1) / 2; } }

        /// <summary>
        /// Plane i (Y, U, V) of a YUV frame, or the pixels (i 0) of a packed one.
        /// </summary>
        public byte* getComponentPtr(int i)
        {
            if (Data == null || i < 0 || i > (isYUV() ? 2 : 0))
            {
                return null;
            }
            return Data + (i == 0 ? 0 : (long)XSize * YSize + (i - 1) * (long)ChromaX * ChromaY);
        }

        public byte* getComponentPtrY() { return isYUV() ? getComponentPtr(0) : null; }
        public byte* getComponentPtrU() { return isYUV() ? getComponentPtr(1) : null; }
        public byte* getComponentPtrV() { return isYUV() ? getComponentPtr(2) : null; }
        public byte* getComponentPtrRGB() { return Format == XVideoPixelFormat.PIX_FMT_RGB24 ? Data : null; }

        private static byte Clamp(double v)
        {
            return (byte)(v < 0 ? 0 : v > 255 ? 255 : v + 0.5);
        }

        /// <summary>
        /// The gray (Y) value of a colour.
        /// </summary>
        internal static byte Luma(byte r, byte g, byte b)
        {
            return Clamp(0.299 * r + 0.587 * g + 0.114 * b);
        }

        /// <summary>
        /// The colour of pixel (x, y).
        /// </summary>
        internal void GetRGB(int x, int y, out byte r, out byte g, out byte b)
        {
            long i = (long)y * XSize + x;
            switch (Format)
            {
                case XVideoPixelFormat.PIX_FMT_RGB24:
                    r = Data[3 * i];
                    g = Data[3 * i + 1];
                    b = Data[3 * i + 2];
                    return;
                case XVideoPixelFormat.PIX_FMT_GRAY8:
                    r = g = b = Data[i];
                    return;
                case XVideoPixelFormat.PIX_FMT_YUV420P:
                case XVideoPixelFormat.PIX_FMT_YUVJ_420P:
                    long c = (long)(y / 2) * ChromaX + x / 2;
                    double Y = Data[i], U = getComponentPtr(1)[c] - 128.0, V = getComponentPtr(2)[c] - 128.0;
                    r = Clamp(Y + 1.402 * V);
                    g = Clamp(Y - 0.344136 * U - 0.714136 * V);
                    b = Clamp(Y + 1.772 * U);
                    return;
                default:
                    r = g = b = 0;
                    return;
            }
        }

        /// <summary>
        /// Sets pixel (x, y); in a YUV frame the chroma of its 2 x 2 block is the last pixel's.
        /// </summary>
        internal void SetRGB(int x, int y, byte r, byte g, byte b)
        {
            long i = (long)y * XSize + x;
            switch (Format)
            {
                case XVideoPixelFormat.PIX_FMT_RGB24:
                    Data[3 * i] = r;
                    Data[3 * i + 1] = g;
                    Data[3 * i + 2] = b;
                    break;
                case XVideoPixelFormat.PIX_FMT_GRAY8:
                    Data[i] = Luma(r, g, b);
                    break;
                case XVideoPixelFormat.PIX_FMT_YUV420P:
                case XVideoPixelFormat.PIX_FMT_YUVJ_420P:
                    long c = (long)(y / 2) * ChromaX + x / 2;
                    Data[i] = Luma(r, g, b);
                    getComponentPtr(1)[c] = Clamp(128 - 0.168736 * r - 0.331264 * g + 0.5 * b);
                    getComponentPtr(2)[c] = Clamp(128 + 0.5 * r - 0.418688 * g - 0.081312 * b);
                    break;
            }
        }

        /// <summary>
        /// Draws the source rectangle (frame pixels) into the destination rectangle of a width x
        /// height image of 3-byte pixels (RGB, or BGR), line bytes a row, each destination pixel
        /// taking the source pixel under its centre; the image's other pixels stay as they are.
        /// </summary>
        internal void DrawInto(byte* image, int line, int width, int height, bool bgr, double srcX, double srcY, double srcW, double srcH, double dstX, double dstY, double dstW, double dstH)
        {
            for (int y = Math.Max((int)Math.Floor(dstY), 0); y < Math.Min(Math.Ceiling(dstY + dstH), height); y++)
            {
                double v = (y + 0.5 - dstY) / dstH;
                int sy = (int)Math.Floor(srcY + v * srcH);
                for (int x = Math.Max((int)Math.Floor(dstX), 0); x < Math.Min(Math.Ceiling(dstX + dstW), width); x++)
                {
                    double u = (x + 0.5 - dstX) / dstW;
                    int sx = (int)Math.Floor(srcX + u * srcW);
                    if (u < 0 || u >= 1 || v < 0 || v >= 1 || sx < 0 || sy < 0 || sx >= XSize || sy >= YSize)
                    {
                        continue;
                    }
                    byte* px = image + (long)y * line + 3 * x;
                    GetRGB(sx, sy, out px[bgr ? 2 : 0], out px[1], out px[bgr ? 0 : 2]);
                }
            }
        }

        /// <summary>
        /// The frame as a 24-bit bitmap.
        /// </summary>
        internal Bitmap ToBitmap()
        {
            Bitmap bmp = new Bitmap(Math.Max(XSize, 1), Math.Max(YSize, 1), PixelFormat.Format24bppRgb);
            BitmapData bits = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            try
            {
                DrawInto((byte*)bits.Scan0, bits.Stride, XSize, YSize, true, 0, 0, XSize, YSize, 0, 0, XSize, YSize);
            }
            finally
            {
                bmp.UnlockBits(bits);
            }
            return bmp;
        }
    }

    /// <summary>
    /// A queue of frames (copies), front first.
    /// </summary>
    public unsafe struct XVideoFileQueue
    {
        public long Reserved;

        private Queue<IntPtr> Frames
        {
            get { fixed (XVideoFileQueue* p = &this) return NativeHeap.State<Queue<IntPtr>>(p); }
        }

        /// <summary>
        /// The front frame (the queue keeps it), or null when the queue is empty: frames are
        /// pushed only by the caller's own thread, so waiting could not fill it.
        /// </summary>
        public XFramePicture* FrontFrame(uint timeout)
        {
            return Frames.Count > 0 ? (XFramePicture*)Frames.Peek() : null;
        }

        public bool PushFrame(XFramePicture* frame, uint timeout, bool A_2)
        {
            if (frame == null)
            {
                return false;
            }
            Frames.Enqueue((IntPtr)XFramePicture.Clone(frame));
            return true;
        }
    }

    /// <summary>
    /// What the stand-in draws for a layer; other layers draw nothing.
    /// </summary>
    internal enum XVideoLayerKind
    {
        None = 0,
        Bridge = 1,
        Info = 2,
        Metadata = 3,
    }

    public unsafe partial struct XVideoLayer
    {
        public void SetDisplay(bool value)
        {
            fixed (XVideoLayer* p = &this) Of(p).Display = value;
        }

        public bool IsDisplay()
        {
            fixed (XVideoLayer* p = &this) return Of(p).Display;
        }
    }

    public struct XVideoLayerOverlay
    {
        public XVideoLayer Base;

        /// <summary>
        /// With bShowInfo the layer prints the frame's size and PTS.
        /// </summary>
        public XVideoLayerOverlay(bool bShowInfo)
        {
            Base = default(XVideoLayer);
            Base.Kind = bShowInfo ? XVideoLayerKind.Info : XVideoLayerKind.None;
        }
    }

    public struct XVideoLayerMetadataOverlay
    {
        public XVideoLayerOverlay Base;

        public XVideoLayerMetadataOverlay()
        {
            Base = new XVideoLayerOverlay(false);
            Base.Base.Kind = XVideoLayerKind.Metadata;
        }
    }

    /// <summary>
    /// An application overlay: GCHandles of its render, ortho-render and message callbacks, and
    /// the content layer it carries (a VMTI overlay) or null.
    /// </summary>
    public unsafe struct XVideoLayerOverlayBridge
    {
        public XVideoLayerOverlay Base;
        public IntPtr Render, OrthoRender, PreTranslateMessage;
        public XVideoLayerOverlayVMTI* Content;

        internal T Callback<T>(IntPtr handle) where T : class
        {
            return handle != IntPtr.Zero ? GCHandle.FromIntPtr(handle).Target as T : null;
        }
    }

    public struct XVideoLayerOverlayVMTI
    {
        public bool ShowID, ShowTrace, ShowClass, ShowConfidence;
        public int TraceDuration, FontSize, LineWidth;
    }

    /// <summary>
    /// What an overlay's render gets: its view and the PTS of the frame shown.
    /// </summary>
    public unsafe struct XVideoDrawArgs
    {
        public XVideoView* View;
        public long Pts;
    }

    public struct XVideoFrame
    {
        public long Reserved;
    }

    public struct XVideoFragmentShader
    {
        public long Reserved;
    }

    internal sealed class VideoViewState
    {
        internal NXVideoView View;
        internal PaintEventHandler Paint;
        internal readonly List<IntPtr> Layers = new List<IntPtr>();
        internal VideoSink Sink;
        internal byte[] Metad;
        internal ulong MetadTimestamp;
        internal bool Painting;
    }

    public unsafe struct XVideoView
    {
        /// <summary>
        /// The numbers of NXVideoView.eCoordSystem.
        /// </summary>
        public enum CoordinateSystem
        {
            ORIGIN_AT_CENTER = 0,
            IMAGE = 1,
            IMAGE_FROM_BOTTOM = 2,
        }

        public XViewBase Base;
        public bool ZoomFit, Blank, Fusion, FusionWithSM, StabilizeMetad, IgnoreSM;
        public int RefreshInterval;
        public int CropLeft, CropRight, CropTop, CropBottom;
        public int TrimLeft, TrimRight, TrimTop, TrimBottom;
        public float FusionRatio, FusionDx, FusionDy;
        public CoordinateSystem Coord;
        public GR.XFrameCaptureBuffer* FrameCapture, PostFrameCapture;
        public XVideoChannel* Channel;
        /// <summary>
        /// The current frame (the view's copy), or null before the first.
        /// </summary>
        public XFramePicture* Frame;

        private XVideoView* Self
        {
            get { fixed (XVideoView* p = &this) return p; }
        }

        internal VideoViewState State
        {
            get { return NativeHeap.State<VideoViewState>(Self); }
        }

        internal static XVideoView* New(NXVideoView view)
        {
            XVideoView* p = (XVideoView*)NativeHeap.Allocate((ulong)sizeof(XVideoView));
            p->ZoomFit = true;
            p->Coord = CoordinateSystem.IMAGE;
            VideoViewState s = p->State;
            s.View = view;
            IntPtr self = (IntPtr)p;
            s.Paint = (sender, e) => ((XVideoView*)self)->RefreshScreen();
            s.Sink = (channel, frame, metad) => ((XVideoView*)self)->OnFrame(channel, frame, metad);
            view.Paint += s.Paint;
            return p;
        }

        /// <summary>
        /// Leaves its channel and window and frees the view and its frame.
        /// </summary>
        internal void Delete()
        {
            VideoViewState s = State;
            ResetVideoChannel(true);
            s.View.Paint -= s.Paint;
            XFramePicture.Delete(Frame);
            NativeHeap.Free(Self);
        }

        public bool AutoZoomFit() { return ZoomFit; }
        public void AutoZoomFit(bool value) { ZoomFit = value; }
        public bool IsBlanking() { return Blank; }
        public void Blanking(bool value) { Blank = value; }
        public void SetRefreshInterval(int value) { RefreshInterval = value; }
        public void SetPostFrameCapture(GR.XFrameCaptureBuffer* buffer) { PostFrameCapture = buffer; }
        public CoordinateSystem GetCoordinateSys() { return Coord; }
        public void SetCoordinateSys(CoordinateSystem value) { Coord = value; }
        public void EnableVideoFusion(bool value) { Fusion = value; }
        public void SetFusionWithSensorModel(bool value) { FusionWithSM = value; }
        public bool EnableStabilizeMetadata() { return StabilizeMetad; }
        public void EnableStabilizeMetadata(bool value) { StabilizeMetad = value; }

        public void TrimFuseChannel(int left, int right, int top, int bottom)
        {
            TrimLeft = left;
            TrimRight = right;
            TrimTop = top;
            TrimBottom = bottom;
        }

        public void SetFusionReference(float ratioPixelSize, float dxBase, float dyBase)
        {
            FusionRatio = ratioPixelSize;
            FusionDx = dxBase;
            FusionDy = dyBase;
        }

        public void SetFrameCrop(int left, int right, int top, int bottom)
        {
            CropLeft = left;
            CropRight = right;
            CropTop = top;
            CropBottom = bottom;
        }

        public bool AddRenderLayer(XVideoLayer* layer)
        {
            List<IntPtr> layers = State.Layers;
            if (layer == null || layers.Contains((IntPtr)layer))
            {
                return false;
            }
            layers.Add((IntPtr)layer);
            return true;
        }

        public bool RemoveRenderLayer(XVideoLayer* layer)
        {
            return State.Layers.Remove((IntPtr)layer);
        }

        /// <summary>
        /// The view becomes a sink of the channel (leaving the one it had); a null channel leaves.
        /// </summary>
        public void AddVideoChannel(XVideoChannel* channel, bool ignoreSM)
        {
            ResetVideoChannel(true);
            IgnoreSM = ignoreSM;
            Channel = channel;
            if (channel != null)
            {
                channel->AddSink((IntPtr)Self, State.Sink);
            }
        }

        public void ResetVideoChannel(bool A_0)
        {
            if (Channel != null)
            {
                Channel->RemoveSink((IntPtr)Self);
                Channel = null;
            }
        }

        /// <summary>
        /// Sensor-model geolocation is not stood in for: no point is found.
        /// </summary>
        internal bool WorldToSpace(long pts, double x, double y, double height, out double lon, out double lat, out double alt)
        {
            lon = lat = alt = 0;
            return false;
        }

        private void OnFrame(XVideoChannel* channel, XFramePicture* frame, XMetadFrame* metad)
        {
            VideoViewState s = State;
            foreach (IntPtr layer in s.Layers.ToArray())
            {
                XVideoLayer.State layerState = XVideoLayer.Of((void*)layer);
                if (layerState.Display && layerState.OnFrame != null)
                {
                    layerState.OnFrame(channel, frame, metad);
                }
            }
            if (Frame == null)
            {
                Frame = (XFramePicture*)NativeHeap.Allocate((ulong)sizeof(XFramePicture));
            }
            Frame->CopyFrom(frame);
            s.Metad = metad != null ? metad->GetData() : null;
            s.MetadTimestamp = metad != null ? metad->Timestamp : 0;
            RefreshScreen();
        }

        public void RefreshScreen()
        {
            Refresh(ulong.MaxValue);
        }

        public void RequestRender(ulong requestID)
        {
            Refresh(requestID);
        }

        /// <summary>
        /// Paints the window (if shown) and the capture buffer (if any); a refresh asked for while
        /// refreshing is dropped.
        /// </summary>
        private void Refresh(ulong requestID)
        {
            VideoViewState s = State;
            NXVideoView view = s.View;
            if (s.Painting || view == null || view.IsDisposed)
            {
                return;
            }
            Size size = view.ClientSize;
            if (size.Width <= 0 || size.Height <= 0)
            {
                return;
            }
            s.Painting = true;
            try
            {
                using (Bitmap image = new Bitmap(size.Width, size.Height, PixelFormat.Format24bppRgb))
                {
                    Draw(image, size, s);
                    ViewPaint.Show(view, image);
                    if (FrameCapture != null)
                    {
                        Capture(image, requestID);
                    }
                }
            }
            finally
            {
                s.Painting = false;
            }
        }

        /// <summary>
        /// The frame's pixels shown (crop) and the window rectangle they fill.
        /// </summary>
        private void Placement(Size size, out RectangleF src, out RectangleF dst)
        {
            src = new RectangleF(CropLeft, CropTop, Math.Max(Frame->XSize - CropLeft - CropRight, 1), Math.Max(Frame->YSize - CropTop - CropBottom, 1));
            float f = ZoomFit ? Math.Min(size.Width / src.Width, size.Height / src.Height) : 1f;
            dst = new RectangleF((size.Width - src.Width * f) / 2, (size.Height - src.Height * f) / 2, src.Width * f, src.Height * f);
        }

        /// <summary>
        /// The window point of a point in the view's coordinate system on the frame.
        /// </summary>
        private PointF Place(double x, double y, RectangleF src, RectangleF dst)
        {
            double fx = x, fy = y;
            if (Coord == CoordinateSystem.ORIGIN_AT_CENTER)
            {
                fx = x + Frame->XSize / 2.0;
                fy = Frame->YSize / 2.0 - y;
            }
            else if (Coord == CoordinateSystem.IMAGE_FROM_BOTTOM)
            {
                fy = Frame->YSize - y;
            }
            return Pixel(fx, fy, src, dst);
        }

        /// <summary>
        /// The window point of a point in frame pixels.
        /// </summary>
        private static PointF Pixel(double x, double y, RectangleF src, RectangleF dst)
        {
            return new PointF((float)(dst.X + (x - src.X) * dst.Width / src.Width), (float)(dst.Y + (y - src.Y) * dst.Height / src.Height));
        }

        /// <summary>
        /// The frame (on black), then the overlays.
        /// </summary>
        private void Draw(Bitmap image, Size size, VideoViewState s)
        {
            RectangleF src = RectangleF.Empty, dst = RectangleF.Empty;
            Func<double, double, PointF> window = (x, y) => new PointF((float)x, (float)y), place = window, pixel = window;
            if (Frame != null && Frame->Data != null)
            {
                Placement(size, out src, out dst);
                IntPtr self = (IntPtr)Self;
                place = (x, y) => ((XVideoView*)self)->Place(x, y, src, dst);
                pixel = (x, y) => Pixel(x, y, src, dst);
                using (Graphics g = Graphics.FromImage(image))
                {
                    g.Clear(Color.Black);
                }
                if (!Blank)
                {
                    BitmapData bits = image.LockBits(new Rectangle(Point.Empty, size), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
                    Frame->DrawInto((byte*)bits.Scan0, bits.Stride, size.Width, size.Height, true, src.X, src.Y, src.Width, src.Height, dst.X, dst.Y, dst.Width, dst.Height);
                    image.UnlockBits(bits);
                }
            }
            using (Graphics g = Graphics.FromImage(image))
            {
                Overlays(g, place, pixel, window, s);
            }
        }

        private void Overlays(Graphics g, Func<double, double, PointF> place, Func<double, double, PointF> pixel, Func<double, double, PointF> window, VideoViewState s)
        {
            XVideoDrawArgs* args = (XVideoDrawArgs*)NativeHeap.Allocate((ulong)sizeof(XVideoDrawArgs));
            IntPtr pArgs = (IntPtr)args;
            args->View = Self;
            args->Pts = Frame != null ? Frame->Pts : long.MinValue;
            try
            {
                foreach (IntPtr l in s.Layers.ToArray())
                {
                    XVideoLayer* layer = (XVideoLayer*)l;
                    if (layer->Kind == XVideoLayerKind.None || !XVideoLayer.Of(layer).Display)
                    {
                        continue;
                    }
                    if (layer->Kind == XVideoLayerKind.Bridge)
                    {
                        XVideoLayerOverlayBridge* bridge = (XVideoLayerOverlayBridge*)layer;
                        NXVideoLayerOverlay_Event_Render_Inner render = bridge->Callback<NXVideoLayerOverlay_Event_Render_Inner>(bridge->Render);
                        NXVideoLayerOverlay_Event_OrthoRender_Inner ortho = bridge->Callback<NXVideoLayerOverlay_Event_OrthoRender_Inner>(bridge->OrthoRender);
                        if (bridge->Content != null && Frame != null)
                        {
                            Targets(g, bridge->Content, pixel, s);
                        }
                        ViewLines.Pass(g, place, () => render?.Invoke(pArgs));
                        ViewLines.Pass(g, window, () => ortho?.Invoke(pArgs));
                        continue;
                    }
                    string text = layer->Kind == XVideoLayerKind.Info
                        ? (Frame != null ? string.Format("{0} x {1}  PTS {2}", Frame->XSize, Frame->YSize, Frame->Pts) : "No video")
                        : (s.Metad != null ? string.Format("Data {0} bytes  {1:u}", s.Metad.Length, Elnovex.NXDL.NXVideo.XVideoChannel.TimeStampToDateTime(s.MetadTimestamp)) : "No data");
                    g.DrawString(text, s.View.Font, Brushes.Yellow, 4, layer->Kind == XVideoLayerKind.Info ? 4 : 20);
                }
            }
            finally
            {
                NativeHeap.Free(args);
            }
        }

        /// <summary>
        /// The bounding boxes of the targets of the frame's VMTI set (its own packet or the one
        /// embedded in its UAS set) that the overlay shows, around their pixels, in its line width;
        /// above each, what the overlay shows of its ID, class and confidence.
        /// </summary>
        private void Targets(Graphics g, XVideoLayerOverlayVMTI* vmti, Func<double, double, PointF> pixel, VideoViewState s)
        {
            List<IntPtr> targets = XVMTILocalSetDecoder.ReadTargets(XVMTILocalSetDecoder.FrameItems(s.Metad), (uint)Frame->XSize, 0, 0, ulong.MaxValue);
            using (Pen pen = new Pen(Color.Yellow, vmti->LineWidth))
            using (Font font = new Font(s.View.Font.FontFamily, vmti->FontSize))
            {
                foreach (IntPtr p in targets)
                {
                    XVTarget* t = (XVTarget*)p;
                    if (t->SetBB && Module1.ioi(vmti, t->TargetID))
                    {
                        PointF a = pixel(t->TopLeftX, t->TopLeftY), b = pixel(t->BottomRightX + 1, t->BottomRightY + 1);
                        g.DrawRectangle(pen, a.X, a.Y, b.X - a.X, b.Y - a.Y);
                        XVTarget.Shape shape = XVTarget.Of(t);
                        string text = string.Join(" ", new[] { vmti->ShowID ? t->TargetID.ToString() : null, vmti->ShowClass && t->SetObject ? shape.Labels[0] : null,
                            vmti->ShowConfidence && t->SetObject ? shape.Confidences[0] + "%" : null }.Where(x => x != null));
                        g.DrawString(text, font, Brushes.Yellow, a.X, a.Y - font.GetHeight(g));
                    }
                }
            }
            XVMTILocalSetEncoder.Free(targets);
        }

        /// <summary>
        /// The painted pixels into the capture buffer (sized to the window unless its size is
        /// fixed), which is then captured with the request ID.
        /// </summary>
        private void Capture(Bitmap image, ulong requestID)
        {
            GR.XFrameCaptureBuffer* cap = FrameCapture;
            if (!cap->Fixed && (cap->Width != image.Width || cap->Height != image.Height))
            {
                GR.Native.XFrameCaptureBufferSetSize(cap, image.Width, image.Height, false);
            }
            if (cap->RGB == null)
            {
                return;
            }
            bool bgr = cap->CaptureBGR;
            using (Bitmap copy = cap->Width != image.Width || cap->Height != image.Height ? new Bitmap(image, cap->Width, cap->Height) : null)
            {
                Bitmap scaled = copy ?? image;
                int line = GR.Native.XFrameCaptureBufferGetRGBDataLineSize(cap), grayLine = GR.Native.XFrameCaptureBufferGetDataLineSize(cap);
                BitmapData bits = scaled.LockBits(new Rectangle(0, 0, cap->Width, cap->Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
                for (int y = 0; y < cap->Height; y++)
                {
                    for (int x = 0; x < cap->Width; x++)
                    {
                        byte* c = (byte*)bits.Scan0 + (long)y * bits.Stride + 3 * x;
                        byte* px = cap->RGB + (long)y * line + 3 * x;
                        px[0] = bgr ? c[0] : c[2];
                        px[1] = c[1];
                        px[2] = bgr ? c[2] : c[0];
                        cap->Gray[(long)y * grayLine + x] = XFramePicture.Luma(c[2], c[1], c[0]);
                    }
                }
                scaled.UnlockBits(bits);
            }
            GR.Native.XFrameCaptureBufferCapture(cap, true, false, false, requestID);
        }

        /// <summary>
        /// Wheel and key messages for the view go to its displayed overlays' bridges; true when one
        /// of them is done with it.
        /// </summary>
        internal bool Message(IntPtr hwnd, uint msg, ulong wParam, long lParam)
        {
            foreach (IntPtr l in State.Layers.ToArray())
            {
                XVideoLayerOverlayBridge* bridge = (XVideoLayerOverlayBridge*)l;
                if (bridge->Base.Base.Kind == XVideoLayerKind.Bridge && XVideoLayer.Of(bridge).Display)
                {
                    NXVideoLayerOverlay_Event_PreTranslateMessage_Inner handler = bridge->Callback<NXVideoLayerOverlay_Event_PreTranslateMessage_Inner>(bridge->PreTranslateMessage);
                    if (handler != null && handler(hwnd, msg, wParam, lParam))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}

internal unsafe partial class Module1
{
    /// <summary>
    /// Adds a reference to a VD object.
    /// </summary>
    internal static void ReleaseVdObject(XvdObject* p)
    {
        if (p != null)
        {
            p->RefCount++;
        }
    }

    /// <summary>
    /// Drops a reference; the last one disposes the object's state and frees it.
    /// </summary>
    internal static void ReleaseVdObjectHandle(XvdObject* p)
    {
        if (p == null || --p->RefCount > 0)
        {
            return;
        }
        (NativeHeap.State<object>(p) as IDisposable)?.Dispose();
        NativeHeap.Free(p);
    }

    /// <summary>
    /// A video engine with one reference (its holder's).
    /// </summary>
    internal static XVideoEngine* CreateVideoEngine()
    {
        XVideoEngine* p = (XVideoEngine*)NativeHeap.Allocate((ulong)sizeof(XVideoEngine));
        p->Base.RefCount = 1;
        return p;
    }

    /// <summary>
    /// Drops a reference to the engine; the last one frees it and the views it still has.
    /// </summary>
    internal static void ijs(ulong engine)
    {
        XVideoEngine* p = (XVideoEngine*)engine;
        if (--p->Base.RefCount > 0)
        {
            return;
        }
        foreach (IntPtr v in p->Views)
        {
            ((XVideoView*)v)->Delete();
        }
        NativeHeap.Free(p);
    }

    internal static void ijr(ulong engine)
    {
        ((XVideoEngine*)engine)->Base.RefCount++;
    }

    /// <summary>
    /// Frees a matrix holder's buffer.
    /// </summary>
    internal static void fvm(fa* a)
    {
        NativeHeap.Free(a->Data);
        a->Data = null;
    }

    /// <summary>
    /// A new view on the window, or null when the window is no video view.
    /// </summary>
    internal static XVideoView* iju(XVideoEngine* engine, HWND__* hwnd)
    {
        NXVideoView view = Control.FromHandle((IntPtr)hwnd) as NXVideoView;
        if (view == null)
        {
            return null;
        }
        XVideoView* p = XVideoView.New(view);
        engine->Views.Add((IntPtr)p);
        return p;
    }

    /// <summary>
    /// Frees one of the engine's views; false for a view it does not have.
    /// </summary>
    internal static bool ijv(XVideoEngine* engine, XVideoView* view)
    {
        if (!engine->Views.Remove((IntPtr)view))
        {
            return false;
        }
        view->Delete();
        return true;
    }

    /// <summary>
    /// A wheel or key message for a view's window (a wheel one also while the mouse is over the
    /// view) goes to that view.
    /// </summary>
    internal static bool VideoEnginePreTranslateMessage(XVideoEngine* engine, IntPtr hwnd, uint msg, ulong wParam, long lParam)
    {
        if (msg != Elnovex.NXDL.XWndMsg.XWM_MOUSEWHEEL && msg != Elnovex.NXDL.XWndMsg.XWM_KEYDOWN && msg != Elnovex.NXDL.XWndMsg.XWM_KEYUP)
        {
            return false;
        }
        foreach (IntPtr v in engine->Views.ToArray())
        {
            NXVideoView view = ((XVideoView*)v)->State.View;
            if (ViewMessage.IsFor(view, view != null && view.IsUnderMouse(), hwnd, msg))
            {
                return ((XVideoView*)v)->Message(hwnd, msg, wParam, lParam);
            }
        }
        return false;
    }

    internal static long ijp(XVideoDrawArgs* args) => args->Pts;

    internal static bool ipe(XVideoLayer* layer) => layer->IsDisplay();
    internal static void ipf(XVideoLayer* layer, bool value) => layer->SetDisplay(value);

    /// <summary>
    /// An application overlay calling back through the GCHandles of its delegates.
    /// </summary>
    internal static XVideoLayerOverlayBridge* NewVideoLayerOverlayBridge(IntPtr render, IntPtr orthoRender, IntPtr preTranslateMessage)
    {
        XVideoLayerOverlayBridge* p = (XVideoLayerOverlayBridge*)NativeHeap.Allocate((ulong)sizeof(XVideoLayerOverlayBridge));
        p->Base.Base.Kind = XVideoLayerKind.Bridge;
        p->Render = render;
        p->OrthoRender = orthoRender;
        p->PreTranslateMessage = preTranslateMessage;
        return p;
    }

    internal static void DeleteVideoLayerOverlayBridge(XVideoLayerOverlayBridge* p)
    {
        NativeHeap.Free(p->Content);
        NativeHeap.Free(p);
    }

    /// <summary>
    /// A VMTI overlay as the content of the bridge.
    /// </summary>
    internal static XVideoLayerOverlayVMTI* NewVideoLayerOverlayVMTI(XVideoLayerOverlayBridge* bridge)
    {
        XVideoLayerOverlayVMTI* p = (XVideoLayerOverlayVMTI*)NativeHeap.Allocate((ulong)sizeof(XVideoLayerOverlayVMTI));
        p->TraceDuration = 1000;
        p->FontSize = 9;
        p->LineWidth = 1;
        bridge->Content = p;
        return p;
    }

    internal static bool ipc(XVideoLayerOverlayVMTI* p) => p->ShowID;
    internal static void ipb(XVideoLayerOverlayVMTI* p, bool value) => p->ShowID = value;
    internal static bool ipa(XVideoLayerOverlayVMTI* p) => p->ShowTrace;
    internal static void ioz(XVideoLayerOverlayVMTI* p, bool value) => p->ShowTrace = value;
    internal static bool ioy(XVideoLayerOverlayVMTI* p) => p->ShowClass;
    internal static void iox(XVideoLayerOverlayVMTI* p, bool value) => p->ShowClass = value;
    internal static bool iow(XVideoLayerOverlayVMTI* p) => p->ShowConfidence;
    internal static void iov(XVideoLayerOverlayVMTI* p, bool value) => p->ShowConfidence = value;
    internal static int iou(XVideoLayerOverlayVMTI* p) => p->TraceDuration;
    internal static void iot(XVideoLayerOverlayVMTI* p, int value) => p->TraceDuration = value;
    internal static int ios(XVideoLayerOverlayVMTI* p) => p->FontSize;
    internal static void ior(XVideoLayerOverlayVMTI* p, int value) => p->FontSize = value;
    internal static int ioq(XVideoLayerOverlayVMTI* p) => p->LineWidth;
    internal static void iop(XVideoLayerOverlayVMTI* p, int value) => p->LineWidth = value;

    /// <summary>
    /// Targets are shown unless hidden.
    /// </summary>
    internal static bool ioi(XVideoLayerOverlayVMTI* p, ulong targetID) => !NativeHeap.State<HashSet<ulong>>(p).Contains(targetID);

    internal static void ioj(XVideoLayerOverlayVMTI* p, ulong targetID, bool visible)
    {
        HashSet<ulong> hidden = NativeHeap.State<HashSet<ulong>>(p);
        if (visible)
        {
            hidden.Remove(targetID);
        }
        else
        {
            hidden.Add(targetID);
        }
    }
}
