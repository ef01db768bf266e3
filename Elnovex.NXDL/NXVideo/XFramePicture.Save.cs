using System;
using System.Drawing;
using System.Drawing.Imaging;
using NativeFramePicture = Elnovex.XDL.VD.XFramePicture;

namespace Elnovex.NXDL.NXVideo
{
    public partial class XFramePicture
    {
        /// <summary>
        /// Frees the native frame and its pixels; a second call finds nothing to free.
        /// </summary>
        private unsafe void ReleaseNative()
        {
            NativeFramePicture.Delete(m_pFrame);
            m_pFrame = null;
        }

        /// <summary>
        /// Writes the frame as an image file under a writer key: PNG, JPEG, BMP, GIF or GTIFF (TIFF).
        /// The time, field of view, position and comment are not written as tags. False, with the
        /// reason in strError, for an empty path, an empty frame, another key or a failed write.
        /// </summary>
        public unsafe bool SaveFrame(string strFilePath, string strFormatKey, DateTime timeStamp, XAngle fov, XGeoPoint geoPos, string comment, out string strError, XThread thd)
        {
            ImageFormat format;
            switch ((strFormatKey ?? string.Empty).ToUpper())
            {
                case "PNG": format = ImageFormat.Png; break;
                case "JPEG": format = ImageFormat.Jpeg; break;
                case "BMP": format = ImageFormat.Bmp; break;
                case "GIF": format = ImageFormat.Gif; break;
                case "GTIFF": format = ImageFormat.Tiff; break;
                default: format = null; break;
            }
            strError = string.IsNullOrEmpty(strFilePath) ? "Invalid file path"
                : m_pFrame == null || m_pFrame->Data == null ? "Empty frame"
                : format == null ? string.Format("Image file format {0} is not supported", strFormatKey)
                : string.Empty;
            if (strError.Length == 0)
            {
                try
                {
                    using (Bitmap bmp = m_pFrame->ToBitmap())
                    {
                        bmp.Save(strFilePath, format);
                    }
                }
                catch (Exception e)
                {
                    strError = e.Message;
                }
            }
            GC.KeepAlive(this);
            return strError.Length == 0;
        }

        /// <summary>
        /// Draws the source rectangle of the frame into the destination rectangle of a width x
        /// height buffer (black elsewhere), each destination pixel taking the source pixel under
        /// its centre (the native frame's DrawInto). The buffer is shared by all resizes (Resize
        /// holds the lock); null for no frame or an empty size or rectangle.
        /// </summary>
        public static unsafe NXDL.NGR.XFrameCaptureBuffer ResizeCapture(XFramePicture frame, int srcX, int srcY, int srcWidth, int srcHeight, int width, int height, int dstX, int dstY, int dstWidth, int dstHeight)
        {
            NativeFramePicture* src = frame != null ? frame.m_pFrame : null;
            if (src == null || src->Data == null || width <= 0 || height <= 0 || srcWidth <= 0 || srcHeight <= 0 || dstWidth <= 0 || dstHeight <= 0)
                return null;
            if (m_resizeCapture == null)
                m_resizeCapture = new NXDL.NGR.XFrameCaptureBuffer(NXDL.NGR.XFrameCaptureBuffer.eCaptureMode.MANUAL, false, false, 1, 1);
            m_resizeCapture.SetSize(width, height, true);
            src->DrawInto((byte*)m_resizeCapture.RGBPtr.ToPointer(), m_resizeCapture.RGBDataLineSize, width, height, false, srcX, srcY, srcWidth, srcHeight, dstX, dstY, dstWidth, dstHeight);
            m_resizeCapture.Capture(true, false, false);
            GC.KeepAlive(frame);
            return m_resizeCapture;
        }
    }
}
