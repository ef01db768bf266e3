/*
 * Wraps a native frame picture so managed code can read its size, pixel format and plane pointers,
 * save it with metadata, resize it, and pass it through native frame queues. Each constructor
 * allocates a 304-byte native block, stores the pointer returned by MakeClone, and frees the block
 * if MakeClone throws. Accessors fall back to zero, NONE or false when the native pointer is null.
 * They call GC.KeepAlive after the native call, so the finalizer cannot release the frame while
 * that call is still running. Both resize paths take one static lock around ResizeCapture, so
 * resizes from all instances run one at a time.
 */
using System;
using System.Text;
using System.Threading;
using System.Runtime.ExceptionServices;
using Elnovex.XDL;
using Elnovex.XDL.VD;
using Elnovex.XDL.GR;
using Elnovex.XDL.SM;
using Elnovex.XDL.IO;
using NativeFramePicture = Elnovex.XDL.VD.XFramePicture;

namespace Elnovex.NXDL.NXVideo
{
    public partial class XFramePicture : IDisposable
    {
        /// <summary>
        /// Native frame this wrapper works on. It is null when allocation returned null, which is
        /// why every accessor tests it first.
        /// </summary>
        protected unsafe NativeFramePicture* m_pFrame = null;
        protected byte[] m_arrData0 = null;
        protected byte[] m_arrData1 = null;
        protected byte[] m_arrData2 = null;
    
        /// <summary>
        /// Clones pFrame into a fresh native block and passes bCopy through unchanged to the native
        /// MakeClone.
        /// </summary>
        public unsafe XFramePicture(NativeFramePicture* pFrame, bool bCopy)
        {
            NativeFramePicture* ptr = null;
            try
            {
                // The same size is passed to delete in the catch block below, so the two must stay
                // in step.
                ptr = (NativeFramePicture*)Module1.@new(304);
                if( ptr != null )
                    m_pFrame = ptr->MakeClone(pFrame, bCopy);
                else
                    m_pFrame = null;
            }
            catch
            {
                // Frees the raw block so a throwing MakeClone leaks nothing; the bare throw keeps
                // the original exception and stack.
                if(ptr!=null)
                    Module1.delete(ptr, 304);
                throw;
            }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Builds the picture from the capture buffer's native object; bYUV is forwarded to
        /// MakeClone, and Resize sets it from the source frame's isYUV.
        /// </summary>
        public unsafe XFramePicture(NXDL.NGR.XFrameCaptureBuffer capture, bool bYUV)
        {
            NativeFramePicture* ptr = null;
            try
            {
                ptr = (NativeFramePicture*)Module1.@new(304);
                if( ptr != null )
                    m_pFrame = ptr->MakeClone((Elnovex.XDL.GR.XFrameCaptureBuffer*)capture.GetNativeFBO().ToPointer(), bYUV);
                else
                    m_pFrame = null;
            }
            catch
            {
                if(ptr!=null)
                    Module1.delete(ptr, 304);
                throw;
            }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Creates a picture from the parameterless native clone path, called with 1.
        /// </summary>
        public unsafe XFramePicture()
        {
            NativeFramePicture* ptr = null;
            try
            {
                ptr = (NativeFramePicture*)Module1.@new(304);
                if( ptr != null )
                    m_pFrame = ptr->MakeClone(1);
                else
                    m_pFrame = null;
            }
            catch
            {
                if(ptr!=null)
                    Module1.delete(ptr, 304);
                throw;
            }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Runs only when Dispose was not called, because Dispose suppresses finalization.
        /// </summary>
        ~XFramePicture()
        {
            Dispose(false);
        }
        public unsafe int XSize
        {
            get 
            {
                // Reading the result before KeepAlive keeps this object reachable until getXSize
                // has returned.
                int ret = m_pFrame != null ? m_pFrame->getXSize() : 0;
                GC.KeepAlive(this);
                return ret;
            }    
        }
        public unsafe int YSize
        {
            get 
            {
                int ret = m_pFrame != null ? m_pFrame->getYSize() : 0;
                GC.KeepAlive(this);
                return ret;
            }    
        }
        public unsafe eVideoPixFmt PixelFormat
        {
            get 
                {
                    // The native format value is cast straight to eVideoPixFmt, so both enums must
                    // keep matching numeric values.
                    eVideoPixFmt ret = m_pFrame != null ? (eVideoPixFmt)m_pFrame->getPixelFormat() : eVideoPixFmt.NONE;
                    GC.KeepAlive(this);
                    return ret;
                }
        }
        public unsafe bool IsYUV420P()
        {
            bool ret = true;
            // True only for YUV420P and its JPEG-range variant YUVJ_420P; other planar YUV layouts
            // give false here but true in IsPlanarYUV.
            if( m_pFrame == null || (m_pFrame->getPixelFormat() != XVideoPixelFormat.PIX_FMT_YUV420P && m_pFrame->getPixelFormat() != XVideoPixelFormat.PIX_FMT_YUVJ_420P))
                ret = false;
            GC.KeepAlive(this);
            return ret;
        }
        public unsafe bool IsPlanarYUV()
        {
            bool ret = m_pFrame != null ? m_pFrame->isPlanarYUV() : false;
            GC.KeepAlive(this);
            return ret;
        }
        public unsafe bool IsYUV()
        {
            bool ret = m_pFrame != null ? m_pFrame->isYUV() : false;
            GC.KeepAlive(this);
            return ret;
        }
        public unsafe bool HasYPlane()
        {
            bool ret = m_pFrame != null ? m_pFrame->hasYComponent() : false;
            GC.KeepAlive(this);
            return ret;
        }
        public unsafe bool IsRGB24()
        {
            if( m_pFrame == null )
                return false;
            bool ret = m_pFrame->getPixelFormat() == XVideoPixelFormat.PIX_FMT_RGB24;
            GC.KeepAlive(this);
            return ret;
        }
        public unsafe bool IsGray()
        {
            if( m_pFrame == null )
                return false;
            bool ret = m_pFrame->getPixelFormat() == XVideoPixelFormat.PIX_FMT_GRAY8;
            GC.KeepAlive(this);
            return ret;
        }
        /// <summary>
        /// The Y pointer comes from different places by format. YUV frames use the Y component and
        /// GRAY8 frames use component 0, their only plane. Any other format, and a null frame, give
        /// a zero pointer.
        /// </summary>
        public unsafe IntPtr GetDataPtrY()
        {
            if( m_pFrame == null )
            {
                var ret = new IntPtr(0);
                GC.KeepAlive(this);
                return ret;
            }
            if( m_pFrame->isYUV() )
            {
                var ret = (IntPtr)m_pFrame->getComponentPtrY();
                GC.KeepAlive(this);
                return ret;
            }
            if( m_pFrame->getPixelFormat() == XVideoPixelFormat.PIX_FMT_GRAY8 )
            {
                var ret = (IntPtr)m_pFrame->getComponentPtr(0);
                GC.KeepAlive(this);
                return ret;
            }
            {
                var ret = new IntPtr(0);
                GC.KeepAlive(this);
                return ret;
            
            }
        }
        /// <summary>
        /// Unlike GetDataPtrY, the format is not checked here, so the result is whatever the native
        /// getter returns for the current format.
        /// </summary>
        public unsafe IntPtr GetDataPtrU()
        {
            IntPtr ret = m_pFrame != null ? (IntPtr)m_pFrame->getComponentPtrU() : new IntPtr(0);
            GC.KeepAlive(this);
            return ret;
        }
        public unsafe IntPtr GetDataPtrV()
        {
            IntPtr ret = m_pFrame != null ? (IntPtr)m_pFrame->getComponentPtrV() : new IntPtr(0);
            GC.KeepAlive(this);
            return ret;
        }
        public unsafe IntPtr GetDataPtrRGB()
        {
            IntPtr ret = m_pFrame != null ? (IntPtr)m_pFrame->getComponentPtrRGB() : new IntPtr(0);
            GC.KeepAlive(this);
            return ret;
        }
        /// <summary>
        /// The raw pointer does not keep this wrapper reachable, so the caller must hold the
        /// wrapper until it has finished with the pointer.
        /// </summary>
        public unsafe NativeFramePicture* GetFrame()
        {
            return m_pFrame;
        }
        /// <summary>
        /// Normalizes the format key and pulls the position, time, field of view and comment out of
        /// the metadata, then hands them to the save overload. For example "jpg" becomes JPEG,
        /// "tif" becomes GTIFF, and "png" becomes PNG with an EXIF warning. After a successful save
        /// strError holds that warning, or is empty for JPEG.
        /// </summary>
        public bool SaveFrame(string strFilePath, string strFormatKey, XFrameMetad metadata, out string strError, XThread thd)
        {
            if (!string.IsNullOrEmpty(strFilePath) && !string.IsNullOrEmpty(strFormatKey))
            {
                strError = string.Empty;
                var extKey = strFormatKey.ToUpper();
                if (extKey == "JPG" || extKey == "JPE")
                    extKey = "JPEG";
                else if (extKey == "TIF" || extKey == "TIFF")
                    extKey = "GTIFF";
                // The warning text is set here only for non-JPEG formats; an error of the save
                // replaces it.
                if(extKey != "JPEG")
                    strError = string.Format("Image file format {0} is not compatible with EXIF metadata. " +
                        "Meta data may not be saved.", strFormatKey);
                // Metadata that is not decoded yet is decoded here. If decoding fails the metadata
                // is treated as absent, so the image is still saved, just without tags.
                if (metadata != null && !metadata.Decoded && !metadata.Decode())
                    metadata = null;

                XAngle fov = null;
                XGeoPoint geoPos = null;
                byte[] data = null;
                // When there is no metadata, the default DateTime is passed as the timestamp.
                DateTime timeStamp = new DateTime();
                string comment = null;
                if (metadata != null)
                {
                    geoPos = metadata.SensorPosition;
                    timeStamp = XVideoChannel.TimeStampToDateTime(metadata.Timestamp);
                    // Horizontal FOV is preferred. Otherwise it is derived from the vertical FOV
                    // through the focal length in pixels, assuming square pixels. For 1920x1080 at
                    // a 60° vertical FOV: fy = 540 / tan 30° ≈ 935.3, and fov = 2·atan(960 /
                    // 935.3) ≈ 91.5°.
                    if (metadata.HorizontalFOV != null)
                        fov = metadata.HorizontalFOV;
                    else if (metadata.VerticalFOV != null)
                    {
                        var fy = YSize * 0.5 / Math.Tan(metadata.VerticalFOV.rad * 0.5);
                        fov = XAngle.FromRadian(2 * Math.Atan2(XSize * 0.5, fy));
                    }
                    var ptrData = metadata.Items;
                    if (ptrData != null)
                    {
                        // The item at index 11 of Items, when present, is decoded as UTF-8 and
                        // passed as the file comment.
                        data = ptrData[11];
                        if (data != null)
                            comment = Encoding.UTF8.GetString(data);
                    }
                }
                GC.KeepAlive(this);
                bool saved = SaveFrame(strFilePath, extKey, timeStamp, fov, geoPos, comment, out string saveError, thd);
                // On success the non-JPEG warning set above is kept; on failure it is replaced by
                // the save's own error.
                strError = saved ? strError : saveError;
                return saved;
            }
            else
            {
                // An empty path or key fails at once, before the metadata is touched.
                strError = "Invalid file path or format key";
                GC.KeepAlive(this);
                return false;
            }
        }
        
        #region internal functions

        public unsafe XFramePicture MakeClone()
        {
            return new XFramePicture(this.m_pFrame, true);
        }
        public unsafe NativeFramePicture* GetNativeFrame()
        {
            return m_pFrame;
        }
        /// <summary>
        /// Wraps the queue's front frame through the cloning constructor with bCopy false. It
        /// returns false, leaving frame null, when the queue pointer is null or FrontFrame returns
        /// null within the timeout.
        /// </summary>
        public static unsafe bool FrontFrameInQueue(IntPtr queue, out XFramePicture frame, UInt32 timeout)
        {
            NativeFramePicture* pRaw = null;
            XVideoFileQueue* queues = (XVideoFileQueue*)queue.ToPointer();
            frame = null;
            if( queues != null )
            {
                pRaw = queues->FrontFrame(timeout);
                if( pRaw != null )
                {
                    frame = new XFramePicture(pRaw, false);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Pushes the frame's native pointer with the flag false. It returns false for a null queue
        /// or frame, or when PushFrame fails within the timeout.
        /// </summary>
        public static unsafe bool PushFrameIntoQueue(IntPtr queue, XFramePicture frame, UInt32 timeout)
        {
            XVideoFileQueue* queues = (XVideoFileQueue*)queue.ToPointer();
            if( queues != null && frame != null) 
            {
                NativeFramePicture* pRaw = frame.m_pFrame;
                bool pushed = queues->PushFrame(pRaw, timeout, false);
                // Keeps frame reachable until PushFrame has returned, so its finalizer cannot
                // release the native frame mid-push.
                GC.KeepAlive(frame);
                if(pushed)
                    return true; 
            }
            return false;
        }
        /// <summary>
        /// Maps the source rectangle onto the destination rectangle inside a width×height capture.
        /// The result takes its YUV flag from this frame. It returns null when either size is zero
        /// or the capture yields nothing.
        /// </summary>
        public unsafe XFramePicture Resize(int srcX, int srcY, int srcWidth, int srcHeight, int width, int height, 
            int dstX, int dstY, int dstWidth, int dstHeight)
        {
            if( XSize != 0 && YSize != 0 && width != 0 && height != 0)
            {
                try
                {
                    // The lock is static, so resizes on every instance are serialized, not just on
                    // this one.
                    Monitor.Enter(m_lockReCap);
                    NXDL.NGR.XFrameCaptureBuffer fbo = ResizeCapture(this, srcX, srcY, srcWidth, srcHeight, 
                        width, height, dstX, dstY, dstWidth, dstHeight);
                    XFramePicture ret = null;
                    if (fbo != null)
                    {
                        NativeFramePicture* src = m_pFrame;
                        ret = new XFramePicture(fbo, src->isYUV());
                    }
                    return ret;
                }
                finally
                {
                    Monitor.Exit(m_lockReCap);
                }
            }
            return null;
        }
        /// <summary>
        /// zoomFit chooses letterboxing, where the whole frame is visible; otherwise the target is
        /// filled and the overflow cropped. The placement is computed by the static ResizeCapture.
        /// </summary>
        public unsafe XFramePicture Resize(int width, int height, bool zoomFit)
        {
            if( XSize != 0 && YSize != 0 && width != 0 && height != 0)
            {
                try
                {
                    Monitor.Enter(m_lockReCap);
                    NXDL.NGR.XFrameCaptureBuffer fbo = ResizeCapture(this, width, height, zoomFit);

                    XFramePicture ret = null;
                    if (fbo != null)
                    {
                        NativeFramePicture* src = m_pFrame;
                        ret = new XFramePicture(fbo, src->isYUV());
                    }
                    return ret;
                }
                finally
                {
                    Monitor.Exit(m_lockReCap);
                }
            }
            return null;
        }
        /// <summary>
        /// These fields are static and so shared by every instance; m_lockReCap is the object the
        /// resize methods lock on.
        /// </summary>
        private static NXDL.NGR.XFrameCaptureBuffer m_resizeCapture = null;
        static unsafe XVideoFrame* m_pReCapVidFrame = null;
        static unsafe XVideoFragmentShader* m_pReCapVidShader = null;
        static object m_lockReCap = new object();

        /// <summary>
        /// Scales the frame uniformly by f and centres it in the target. The smaller ratio fits and
        /// the larger one fills. Fitting 1920x1080 into 640x640 gives f = 1/3, w = 640, h = 360, x0
        /// = 0 and y0 = 140. It returns null for a null or empty frame or a zero target size.
        /// </summary>
        public static NXDL.NGR.XFrameCaptureBuffer ResizeCapture(XFramePicture frame, int width, int height, bool zoomFit)
        {
            if( frame != null && frame.XSize != 0 && frame.YSize != 0 )
            {
                if (width != 0 && height != 0)
                {
                    var fx = width / (double)frame.XSize;
                    var fy = height / (double)frame.YSize;

                    double f = 1;
                    if (zoomFit)
                        f = Math.Min(fx, fy);
                    else
                        f = Math.Max(fx, fy);

                    // Adding 0.5 rounds positive values. The cast truncates toward zero, so a
                    // negative result rounds up instead, for example -248.4 becomes -248.
                    int x0 = (int)(width * 0.5  - frame.XSize * 0.5 * f + 0.5);
                    int y0 = (int)(height * 0.5  - frame.YSize * 0.5 * f + 0.5);
                    int w = (int)(frame.XSize * f + 0.5);
                    int h = (int)(frame.YSize * f + 0.5);
                    int sx = 0, sy = 0, sw = frame.XSize, sh = frame.YSize;
              
                    // With fill, the offset goes negative: fill gives f = 0.444 and x0 = -106. The
                    // width is shrunk by twice the overflow and the offset clamped to 0, giving w
                    // = 853 - 212 = 641.
                    // The source is cropped by the same overflow scaled back by f.
                    if (x0 < 0)
                    {
                        w = w + x0 * 2;
                        sx = (int)(-x0 / f + 0.5);
                        sw = frame.XSize - sx * 2;
                        x0 = 0;
                    }
                    if (y0 < 0)
                    {
                        h = h + y0 * 2;
                        sy = (int)(-y0 / f + 0.5);
                        sh = frame.YSize - sy * 2;
                        y0 = 0;
                    }
                    // Snaps an offset of 1 to the edge. If the image would end exactly two pixels
                    // short of the far edge, it grows by one. For example, width 640, x0 0 and w
                    // 638 give w = 639.
                    x0 = x0 == 1 ? 0 : x0;
                    w = w + x0 == width - 2 ? w + 1 : w;
                    y0 = y0 == 1 ? 0 : y0;
                    h = h + y0 == height - 2 ? h + 1 : h;
                    return ResizeCapture(frame, sx, sy, sw, sh, width, height, x0, y0, w, h);
                }
                else
                    return null;
            }
            return null;

        }
        #endregion

        #region IDisposable Support

        private void Destroy()
        {
            ReleaseNative();
        }

        /// <summary>
        /// Both branches end in ReleaseNative, so explicit disposal and finalization release native
        /// memory the same way.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Destroy();
            }
            else
            {
                ReleaseNative();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Stops the finalizer from calling ReleaseNative a second time after an explicit
            // Dispose.
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        #endregion

    }
}
