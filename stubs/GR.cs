// Stand-in for the native core's graphics objects that 003 wraps, with the flat call surface
// Elnovex.XDL.GR.Native. A frame capture buffer holds real RGB, grayscale and position pixel
// arrays of the size it is given; there is no OpenGL renderer here, so a capture leaves a blank
// (zero) frame, texture names are only counted out, effects and text printers keep the state
// they are given, and draw args pass vertices through unchanged. ViewMessage hands the wheel and key
// messages of a view's window to the view's bridges (the image, map and planet views); ViewLines
// joins by lines the vertices a render pass of the image or map view sends, or a vector object's;
// ViewPaint paints the image and planet views' windows through a back buffer.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Elnovex.NXDL;

namespace Elnovex.XDL.GR
{
    public unsafe struct XFrameCaptureBuffer
    {
        public enum CaptureMode
        {
            BASEMAP = 0,
            BASE = 1,
            LAYER = 2,
            ONSCREEN = 3,
            MANUAL = 4
        }

        public CaptureMode Mode;
        public int PixelAlign;
        public int ByteAlign;
        public int Width;
        public int Height;
        public bool Fixed;
        public bool VFlip;
        public bool EarthMode;
        public bool CapturePos;
        public bool UsePosOffset;
        public bool CaptureGrayscale;
        public bool CaptureYUV;
        public bool CaptureBGR;
        public bool CompleteMode;
        public bool EffectAsFlipped;
        public bool PixelProcessing;
        public bool Captured;
        public bool Blur;
        public bool Snow;
        public bool Rain;
        public bool Fog;
        public float SnowFactor;
        public float RainFactor;
        public float FogFactor;
        public uint ColorTexture;
        public ulong ID;
        public byte* RGB;
        public byte* Gray;
        public float* Pos;
    }

    /// <summary>
    /// A texture: its name and size.
    /// </summary>
    public struct tagXTexture
    {
        public uint ID;
        public int Width;
        public int Height;
    }

    /// <summary>
    /// A text printer: the font it prints with (face, height in points, FontStyle bits).
    /// </summary>
    public unsafe struct XTextPrinter
    {
        public float Height;
        public int Style;
        public bool Outline;
        public fixed char FaceName[32];
    }

    /// <summary>
    /// The base of every native render layer; the layers themselves are the views' types.
    /// </summary>
    public struct XRenderLayer
    {
    }

    internal static unsafe class Native
    {
        private static int s_textureNames;

        // ---- frame capture buffer ----

        /// <summary>
        /// Empty until SetSize; no request captured yet (ID ulong.MaxValue).
        /// </summary>
        internal static XFrameCaptureBuffer* CreateXFrameCaptureBuffer(XFrameCaptureBuffer.CaptureMode mode, bool verticalFlip, bool earthMode, int pixelAlign, int byteAlign)
        {
            XFrameCaptureBuffer* p = (XFrameCaptureBuffer*)NativeHeap.Allocate((ulong)sizeof(XFrameCaptureBuffer));
            p->Mode = mode;
            p->VFlip = verticalFlip;
            p->EarthMode = earthMode;
            p->PixelAlign = Math.Max(pixelAlign, 1);
            p->ByteAlign = Math.Max(byteAlign, 1);
            p->ColorTexture = (uint)Interlocked.Increment(ref s_textureNames);
            p->ID = ulong.MaxValue;
            return p;
        }

        internal static void DeleteXFrameCaptureBuffer(XFrameCaptureBuffer* p)
        {
            FreePixels(p);
            NativeHeap.Free(p);
        }

        private static void FreePixels(XFrameCaptureBuffer* p)
        {
            NativeHeap.Free(p->RGB);
            NativeHeap.Free(p->Gray);
            NativeHeap.Free(p->Pos);
            p->RGB = null;
            p->Gray = null;
            p->Pos = null;
        }

        /// <summary>
        /// Bytes in one line of pixels of bytesPerPixel: the width goes up to a whole number of
        /// pixel-alignment steps, then the bytes up to a whole number of byte-alignment steps.
        /// </summary>
        private static int LineSize(XFrameCaptureBuffer* p, int bytesPerPixel)
        {
            int width = (p->Width + p->PixelAlign - 1) / p->PixelAlign * p->PixelAlign;
            return (width * bytesPerPixel + p->ByteAlign - 1) / p->ByteAlign * p->ByteAlign;
        }

        internal static int XFrameCaptureBufferGetRGBDataLineSize(XFrameCaptureBuffer* p)
        {
            return LineSize(p, 3);
        }

        internal static int XFrameCaptureBufferGetDataLineSize(XFrameCaptureBuffer* p)
        {
            return LineSize(p, 1);
        }

        /// <summary>
        /// A position is three floats (x, y, z).
        /// </summary>
        internal static int XFrameCaptureBufferGetPosDataLineSize(XFrameCaptureBuffer* p)
        {
            return LineSize(p, 3 * sizeof(float));
        }

        /// <summary>
        /// Gives the buffer new RGB, grayscale and position arrays of the size; the frame held
        /// before is dropped.
        /// </summary>
        internal static void XFrameCaptureBufferSetSize(XFrameCaptureBuffer* p, int nWidth, int nHeight, bool bFixed)
        {
            FreePixels(p);
            p->Width = Math.Max(nWidth, 0);
            p->Height = Math.Max(nHeight, 0);
            p->Fixed = bFixed;
            p->Captured = false;
            if (p->Width > 0 && p->Height > 0)
            {
                p->RGB = (byte*)NativeHeap.Allocate((ulong)XFrameCaptureBufferGetRGBDataLineSize(p) * (ulong)p->Height);
                p->Gray = (byte*)NativeHeap.Allocate((ulong)XFrameCaptureBufferGetDataLineSize(p) * (ulong)p->Height);
                p->Pos = (float*)NativeHeap.Allocate((ulong)XFrameCaptureBufferGetPosDataLineSize(p) * (ulong)p->Height);
            }
        }

        /// <summary>
        /// Captures the frame into the buffer; fails while the buffer has no size. The request ID
        /// becomes the buffer's ID.
        /// </summary>
        internal static bool XFrameCaptureBufferCapture(XFrameCaptureBuffer* p, bool bCaptureRGB, bool bCaptureOtherColors, bool bCapturePosition, ulong requestID)
        {
            if (p->RGB == null)
            {
                return false;
            }
            p->Captured = true;
            p->ID = requestID;
            return true;
        }

        internal static bool XFrameCaptureBufferIsCaptured(XFrameCaptureBuffer* p)
        {
            return p->Captured;
        }

        /// <summary>
        /// Captures here finish at once, so bWait (wait for a pending capture) changes nothing.
        /// </summary>
        internal static ulong XFrameCaptureBufferGetID(XFrameCaptureBuffer* p, bool bWait)
        {
            return p->ID;
        }

        internal static byte* XFrameCaptureBufferGetRGBBuffer(XFrameCaptureBuffer* p, int* pWidth, int* pHeight, bool bWait)
        {
            Size(p, pWidth, pHeight);
            return p->RGB;
        }

        internal static byte* XFrameCaptureBufferGetGrayscaleBuffer(XFrameCaptureBuffer* p, int* pWidth, int* pHeight, bool bWait)
        {
            Size(p, pWidth, pHeight);
            return p->Gray;
        }

        private static void Size(XFrameCaptureBuffer* p, int* pWidth, int* pHeight)
        {
            if (pWidth != null)
            {
                *pWidth = p->Width;
            }
            if (pHeight != null)
            {
                *pHeight = p->Height;
            }
        }

        internal static bool XFrameCaptureBufferGetCapturePos(XFrameCaptureBuffer* p) { return p->CapturePos; }
        internal static void XFrameCaptureBufferSetCapturePos(XFrameCaptureBuffer* p, bool value) { p->CapturePos = value; }
        internal static bool XFrameCaptureBufferGetUsePosOffset(XFrameCaptureBuffer* p) { return p->UsePosOffset; }
        internal static void XFrameCaptureBufferSetUsePosOffset(XFrameCaptureBuffer* p, bool value) { p->UsePosOffset = value; }
        internal static bool XFrameCaptureBufferGetCaptureGrayscale(XFrameCaptureBuffer* p) { return p->CaptureGrayscale; }
        internal static void XFrameCaptureBufferSetCaptureGrayscale(XFrameCaptureBuffer* p, bool value) { p->CaptureGrayscale = value; }
        internal static bool XFrameCaptureBufferGetCaptureYUV(XFrameCaptureBuffer* p) { return p->CaptureYUV; }
        internal static void XFrameCaptureBufferSetCaptureYUV(XFrameCaptureBuffer* p, bool value) { p->CaptureYUV = value; }
        internal static bool XFrameCaptureBufferGetCaptureBGR(XFrameCaptureBuffer* p) { return p->CaptureBGR; }
        internal static void XFrameCaptureBufferSetCaptureBGR(XFrameCaptureBuffer* p, bool value) { p->CaptureBGR = value; }
        internal static void XFrameCaptureBufferSetCompleteMode(XFrameCaptureBuffer* p, bool value) { p->CompleteMode = value; }
        internal static bool XFrameCaptureBufferIsVFlip(XFrameCaptureBuffer* p) { return p->VFlip; }
        internal static void XFrameCaptureBufferSetEffectAsFlipped(XFrameCaptureBuffer* p, bool value) { p->EffectAsFlipped = value; }
        internal static uint XFrameCaptureBufferGetColorTextureID(XFrameCaptureBuffer* p) { return p->ColorTexture; }

        internal static void XFrameCaptureBufferSetEffectBlur(XFrameCaptureBuffer* p, bool bEnable)
        {
            p->Blur = bEnable;
        }

        internal static void XFrameCaptureBufferSetEffectSnow(XFrameCaptureBuffer* p, bool bEnable, float fSnowflakeFactor)
        {
            p->Snow = bEnable;
            p->SnowFactor = fSnowflakeFactor;
        }

        internal static void XFrameCaptureBufferSetEffectRain(XFrameCaptureBuffer* p, bool bEnable, float fRainfallFactor)
        {
            p->Rain = bEnable;
            p->RainFactor = fRainfallFactor;
        }

        internal static void XFrameCaptureBufferSetEffectFog(XFrameCaptureBuffer* p, bool bEnable, float fFogFactor)
        {
            p->Fog = bEnable;
            p->FogFactor = fFogFactor;
        }

        internal static bool XFrameCaptureBufferBeginPixelProcessingMode(XFrameCaptureBuffer* p, bool bUseBaseContext)
        {
            p->PixelProcessing = true;
            return true;
        }

        internal static void XFrameCaptureBufferEndPixelProcessingMode(XFrameCaptureBuffer* p, bool bResetContext)
        {
            p->PixelProcessing = false;
        }

        internal static tagXTexture* XFrameCaptureBufferCopyColorTexture(XFrameCaptureBuffer* p, tagXTexture* pTexture)
        {
            return CopyTexture(p, pTexture);
        }

        internal static tagXTexture* XFrameCaptureBufferCopyGrayscaleTexture(XFrameCaptureBuffer* p, tagXTexture* pTexture)
        {
            return CopyTexture(p, pTexture);
        }

        /// <summary>
        /// Copies the captured frame into pTexture, or into a new texture that the caller owns when
        /// pTexture is null. Null when nothing is captured.
        /// </summary>
        private static tagXTexture* CopyTexture(XFrameCaptureBuffer* p, tagXTexture* pTexture)
        {
            if (!p->Captured)
            {
                return null;
            }
            if (pTexture == null)
            {
                pTexture = (tagXTexture*)NativeHeap.Allocate((ulong)sizeof(tagXTexture));
                pTexture->ID = (uint)Interlocked.Increment(ref s_textureNames);
            }
            pTexture->Width = p->Width;
            pTexture->Height = p->Height;
            return pTexture;
        }

        internal static void DeleteXTexture(tagXTexture* p)
        {
            NativeHeap.Free(p);
        }

        // ---- text printer, render layer, draw args ----

        internal static XTextPrinter* CreateXTextPrinter(string faceName, float height, int style, bool bOutline)
        {
            XTextPrinter* p = (XTextPrinter*)NativeHeap.Allocate((ulong)sizeof(XTextPrinter));
            p->Height = height;
            p->Style = style;
            p->Outline = bOutline;
            for (int i = 0; i < faceName.Length && i < 31; i++)
            {
                p->FaceName[i] = faceName[i];
            }
            return p;
        }

        internal static void DeleteXTextPrinter(XTextPrinter* p)
        {
            NativeHeap.Free(p);
        }

        /// <summary>
        /// Deletes a layer through its base, whichever view's layer it is.
        /// </summary>
        internal static void DeleteXRenderLayer(XRenderLayer* p)
        {
            NativeHeap.Free(p);
        }

        /// <summary>
        /// Maps a vertex into the coordinates the view draws in. With no renderer the view draws in
        /// the coordinates it is given, so the vertex stays as it is.
        /// </summary>
        internal static void XDrawArgsVertex3d(void* pArgs, double* x, double* y, double* z)
        {
        }
    }

    internal static class ViewMessage
    {
        /// <summary>
        /// Whether the message is the view's: one for its window, or a wheel message while the
        /// mouse is over it.
        /// </summary>
        internal static bool IsFor(Control view, bool underMouse, IntPtr hwnd, uint msg)
        {
            return view != null && view.IsHandleCreated && (view.Handle == hwnd || (msg == XWndMsg.XWM_MOUSEWHEEL && underMouse));
        }

        /// <summary>
        /// A wheel or key message to the view's bridges: on the wheel the bridge decides, and when
        /// it lets the view, zoom gets the step (1 in, -1 out; the other way round with inverse) and
        /// the mouse in client pixels.
        /// True when the message is done with: the wheel always, a key when the host's handler
        /// stopped it.
        /// </summary>
        internal static bool Handle(Control view, uint msg, ulong wParam, long lParam, bool inverse, Func<MouseEventArgs, bool> wheel, Func<KeyEventArgs, bool> keyDown, Func<KeyEventArgs, bool> keyUp, Action<int, Point> zoom)
        {
            if (msg == XWndMsg.XWM_MOUSEWHEEL)
            {
                int delta = (short)(wParam >> 16);
                Point p = view.PointToClient(new Point((short)lParam, (short)(lParam >> 16)));
                if (wheel(new MouseEventArgs(MouseButtons.None, 0, p.X, p.Y, delta)))
                {
                    zoom((delta > 0) != inverse ? 1 : -1, p);
                }
                return true;
            }
            if (msg == XWndMsg.XWM_KEYDOWN || msg == XWndMsg.XWM_KEYUP)
            {
                KeyEventArgs e = new KeyEventArgs((Keys)(int)wParam | Control.ModifierKeys);
                return !(msg == XWndMsg.XWM_KEYDOWN ? keyDown(e) : keyUp(e));
            }
            return false;
        }
    }

    internal static class ViewLines
    {
        [ThreadStatic]
        private static List<PointF> s_vertices;
        [ThreadStatic]
        private static Func<double, double, PointF> s_place;

        /// <summary>
        /// Runs a render pass, placing each vertex it sends in the window, then joins them by
        /// lines; an outer pass gets its vertices back after a nested one.
        /// </summary>
        internal static void Pass(Graphics g, Func<double, double, PointF> place, Action render)
        {
            List<PointF> outer = s_vertices;
            Func<double, double, PointF> outerPlace = s_place;
            List<PointF> vertices = new List<PointF>();
            s_vertices = vertices;
            s_place = place;
            try
            {
                render();
            }
            finally
            {
                s_vertices = outer;
                s_place = outerPlace;
            }
            Join(g, vertices, false);
        }

        /// <summary>
        /// Joins the vertices by lines, the last back to the first when closed.
        /// </summary>
        internal static void Join(Graphics g, List<PointF> vertices, bool closed)
        {
            if (vertices.Count > 1 && closed)
            {
                g.DrawPolygon(Pens.Yellow, vertices.ToArray());
            }
            else if (vertices.Count > 1)
            {
                g.DrawLines(Pens.Yellow, vertices.ToArray());
            }
        }

        /// <summary>
        /// A vertex of the pass that renders on this thread; none does: nothing is drawn.
        /// </summary>
        internal static void Vertex(double x, double y)
        {
            s_vertices?.Add(s_place(x, y));
        }
    }

    internal static class ViewPaint
    {
        /// <summary>
        /// Paints the view's window now through a back buffer, if it is shown; a paint asked for
        /// while painting is dropped. After runs once the window has the frame, still inside the
        /// paint.
        /// </summary>
        internal static void Paint(Control view, Size size, ref bool painting, Action<Graphics> draw, Action after = null)
        {
            if (painting || view == null || view.IsDisposed || !view.IsHandleCreated || !view.Visible || size.Width <= 0 || size.Height <= 0)
            {
                return;
            }
            painting = true;
            try
            {
                using (Bitmap back = new Bitmap(size.Width, size.Height))
                {
                    using (Graphics g = Graphics.FromImage(back))
                    {
                        g.Clear(Color.Black);
                        draw(g);
                    }
                    Show(view, back);
                }
                after?.Invoke();
            }
            finally
            {
                painting = false;
            }
        }

        /// <summary>
        /// Puts a finished frame on the view's window, if it is shown.
        /// </summary>
        internal static void Show(Control view, Image frame)
        {
            if (view.IsDisposed || !view.IsHandleCreated || !view.Visible)
            {
                return;
            }
            using (Graphics window = view.CreateGraphics())
            {
                window.DrawImageUnscaled(frame, 0, 0);
            }
        }
    }
}
