using System;
using System.Runtime.InteropServices;
using Elnovex.NXDL.NSM;
using NativeEncoder = Elnovex.XDL.VD.XVideoEncoder;

namespace Elnovex.NXDL.NXVideo
{
    // The stand-in encoder does not use bWriteMetad or the Encode* methods' streamTimeBase (a pts
    // given is written as is).
    public unsafe partial class XVideoEncoder
    {
        /// <summary>
        /// Open the file to be encoded (made at param.URL). A wrapper made with no native encoder
        /// gets one here.
        /// </summary>
        /// <param name="param">Declare the basic information to be encoded</param>
        /// <param name="error">Why it failed, or null</param>
        /// <returns>Return true when the file is opened successfully ; otherwise, return false </returns>
        public bool Open(XEncodeParam param, out string error)
        {
            if (m_pVideoEncoder == null)
            {
                m_pVideoEncoder = NativeEncoder.New();
            }
            XEncodeProgramParam program = param.Program;
            XEncodeVideoParam video = program != null ? program.viParam : null;
            XEncodeMetadParam metad = program != null ? program.mdParam : null;
            bool result = NativeEncoder.Open(m_pVideoEncoder, param.URL, program != null ? program.ProgramID : 0,
                video != null ? video.StreamID : -1, metad != null ? metad.StreamID : -1, video != null ? video.viFPS : 0, out error);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Encode the captured frame (its RGB pixels) to the output file; false when it holds none.
        /// </summary>
        public bool EncodeVideoFrame(int streamID, NGR.XFrameCaptureBuffer buffer, bool bWriteMetad, ulong timestamp, ref long pts, bool streamTimeBase)
        {
            XDL.GR.XFrameCaptureBuffer* p = buffer != null ? (XDL.GR.XFrameCaptureBuffer*)buffer.GetNativeFBO().ToPointer() : null;
            IntPtr rgb = p != null ? buffer.RGBPtr : IntPtr.Zero;
            if (rgb == IntPtr.Zero)
            {
                return false;
            }
            int line = buffer.RGBDataLineSize, width = p->Width * 3;
            byte[] pixels = new byte[width * p->Height];
            for (int y = 0; y < p->Height; y++)
            {
                Marshal.Copy(rgb + y * line, pixels, y * width, width);
            }
            for (int i = 0; p->CaptureBGR && i < pixels.Length; i += 3)
            {
                byte b = pixels[i];
                pixels[i] = pixels[i + 2];
                pixels[i + 2] = b;
            }
            bool result = NativeEncoder.EncodeVideo(m_pVideoEncoder, streamID, p->Width, p->Height, XDL.VD.XVideoPixelFormat.PIX_FMT_RGB24, pixels, timestamp, ref pts);
            GC.KeepAlive(this);
            return result;
        }

        public bool EncodeVideoFrame(int streamID, NGR.XFrameCaptureBuffer buffer, bool bWriteMetad, ref long pts, bool streamTimeBase)
        {
            return EncodeVideoFrame(streamID, buffer, bWriteMetad, ulong.MaxValue, ref pts, streamTimeBase);
        }

        public bool EncodeVideoFrame(int streamID, NGR.XFrameCaptureBuffer buffer, bool bWriteMetad)
        {
            long pts = long.MinValue;
            return EncodeVideoFrame(streamID, buffer, bWriteMetad, ulong.MaxValue, ref pts, false);
        }

        /// <summary>
        /// Encode the frame (its pixels and timestamp) to the output file.
        /// </summary>
        public bool EncodeVideoFrame(int streamID, XFramePicture frame, ref long pts, bool streamTimeBase)
        {
            XDL.VD.XFramePicture* p = frame != null ? frame.GetNativeFrame() : null;
            if (p == null || p->Data == null)
            {
                return false;
            }
            bool result = NativeEncoder.EncodeVideo(m_pVideoEncoder, streamID, p->XSize, p->YSize, p->Format, XDL.NativeHeap.Bytes(p->Data, (int)p->Size), p->Timestamp, ref pts);
            GC.KeepAlive(this);
            return result;
        }

        public bool EncodeVideoFrame(int streamID, XFramePicture frame)
        {
            long pts = long.MinValue;
            return EncodeVideoFrame(streamID, frame, ref pts, false);
        }

        /// <summary>
        /// Encode the bytes of the metadata frame as the next data frame.
        /// </summary>
        public bool EncodeDataFrame(int programID, int streamID, XFrameMetad frame, bool followVideo, ref long pts, bool streamTimeBase)
        {
            XDL.VD.XMetadFrame* p = frame != null ? frame.GetFrame() : null;
            return p != null && EncodeDataFrame(programID, streamID, p->GetData(), followVideo, ref pts, streamTimeBase);
        }

        public bool EncodeDataFrame(int programID, int streamID, XFrameMetad frame, bool followVideo)
        {
            long pts = long.MinValue;
            return EncodeDataFrame(programID, streamID, frame, followVideo, ref pts, false);
        }

        public bool EncodeDataFrame(int programID, int streamID, byte[] data, bool followVideo, ref long pts, bool streamTimeBase)
        {
            bool result = NativeEncoder.EncodeData(m_pVideoEncoder, programID, streamID, data, followVideo, ulong.MaxValue, ref pts);
            GC.KeepAlive(this);
            return result;
        }

        public bool EncodeDataFrame(int programID, int streamID, byte[] data, bool followVideo)
        {
            long pts = long.MinValue;
            return EncodeDataFrame(programID, streamID, data, followVideo, ref pts, false);
        }

        /// <summary>
        /// Encode the sensor parameters as a UAS local set (platform heading, pitch, roll; sensor
        /// longitude, latitude, height; azimuth, elevation, roll; field of view) in a data frame.
        /// The attitudes are written as given (bMergeAttitude is not applied here).
        /// </summary>
        public bool EncodeUasSensorParameters(int programID, int streamID, XVertex3d platformYawPitchRollDegree, XVertex3d lonLatHgtDegree, XVertex3d sensorAziElevRollDegree, bool bMergeAttitude, XVertex2d fov, ulong timestamp, bool bFollowVideo, ref long pts, bool streamTimeBase)
        {
            using (XUASLocalSetEncoder ls = new XUASLocalSetEncoder())
            {
                SetSensorTags(ls, timestamp, platformYawPitchRollDegree);
                SetTags(ls, lonLatHgtDegree, 14, 13, 15);
                SetTags(ls, sensorAziElevRollDegree, 18, 19, 20);
                if (fov != null)
                {
                    ls.SetTagItemDefined(16, fov.x);
                    ls.SetTagItemDefined(17, fov.y);
                }
                return EncodeSensorPacket(programID, streamID, ls, timestamp, bFollowVideo, ref pts);
            }
        }

        /// <summary>
        /// Encode the frame sensor, timestamp and platform attitude as a UAS local set in a data
        /// frame; false when the local set refuses the sensor, as the stand-in does for every one
        /// (the frame sensor is opaque without the native sensor model).
        /// </summary>
        public bool EncodeFrameSensorParameters(int programID, int streamID, XFrameSensor frameSensor, XVertex3d platformYawPitchRollDegree, ulong timestamp, bool bFollowVideo, ref long pts, bool streamTimeBase)
        {
            using (XUASLocalSetEncoder ls = new XUASLocalSetEncoder())
            {
                if (!ls.SetFrameSensor(frameSensor, true, 0.0, 0.0))
                {
                    return false;
                }
                SetSensorTags(ls, timestamp, platformYawPitchRollDegree);
                return EncodeSensorPacket(programID, streamID, ls, timestamp, bFollowVideo, ref pts);
            }
        }

        private static void SetSensorTags(XUASLocalSetEncoder ls, ulong timestamp, XVertex3d platformYawPitchRollDegree)
        {
            if (timestamp != ulong.MaxValue)
            {
                ls.SetTimeStamp(timestamp);
            }
            SetTags(ls, platformYawPitchRollDegree, 5, 6, 7);
        }

        private static void SetTags(XUASLocalSetEncoder ls, XVertex3d v, int tagX, int tagY, int tagZ)
        {
            if (v != null)
            {
                ls.SetTagItemDefined(tagX, v.x);
                ls.SetTagItemDefined(tagY, v.y);
                ls.SetTagItemDefined(tagZ, v.z);
            }
        }

        private bool EncodeSensorPacket(int programID, int streamID, XUASLocalSetEncoder ls, ulong timestamp, bool bFollowVideo, ref long pts)
        {
            bool result = NativeEncoder.EncodeData(m_pVideoEncoder, programID, streamID, ls.GetPacket(), bFollowVideo, timestamp, ref pts);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Ties inputPts to the wallclock time: frames given no timestamp get one from it
        /// (bSetStartPts: the next frame given no PTS gets inputPts). A time before 1970 sets none,
        /// as the encode overloads refuse one.
        /// </summary>
        public void SetTimestampReference(int programID, long inputPts, Boolean streamTimeBase, DateTime timestamp, Boolean bSetStartPts)
        {
            long ticks = timestamp.Ticks - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;
            ulong time = (ulong)ticks / 10;
            if (m_pVideoEncoder != null && ticks >= 0)
            {
                NativeEncoder.SetTimestampReference(m_pVideoEncoder, inputPts, streamTimeBase, time, bSetStartPts);
            }
            GC.KeepAlive(this);
        }

        private bool MetadUserCodecInner(int tagID, byte* data, int size, XDL.XTagValueBuffer* result)
        {
            return XTagValueSet.CallUserCodec(UserCodec, tagID, data, size, result);
        }
    }
}
