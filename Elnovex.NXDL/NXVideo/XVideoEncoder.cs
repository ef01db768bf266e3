using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Elnovex.NXDL.NSM;
using Elnovex.NXDL.NGR;
using System.Collections.Generic;
using Elnovex.XDL;
using Elnovex.XDL.VD;

namespace Elnovex.NXDL.NXVideo
{
    /// <summary>
    /// XVideoEncoder is used to encode and compress videos.
    /// </summary>
    public unsafe partial class XVideoEncoder : IDisposable
    {
        Elnovex.XDL.VD.XVideoEncoder* m_pVideoEncoder;
        XTagValueSet m_LocalSet;
        XVideoMetadUserCodecInner OnUserCodecInner;
        System.Runtime.InteropServices.GCHandle gchUserCodecInner;

        /// <summary>
        /// Stays null when the object comes from the protected constructor.
        /// </summary>
        public Dictionary<int, XVideoMetadUserCodec> UserCodec;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="pVideo">Native XVideoEncoder object pointer</param>
        public XVideoEncoder(Elnovex.XDL.VD.XVideoEncoder* pVideo)
        {
            m_pVideoEncoder = pVideo;
            // The pointer is stored and then passed to ReleaseVdObject at once, while Dispose2
            // later passes it to ReleaseVdObjectHandle. The two calls work as a pair on the same
            // native object, so keep them matched if either one changes.
            if (pVideo != null) Module1.ReleaseVdObject((XvdObject*)pVideo);
            m_LocalSet = new XTagValueSet(null);
            OnUserCodecInner = MetadUserCodecInner;
            // The GCHandle holds the MetadUserCodecInner delegate so it is not collected while
            // native code may still call it. Dispose2 frees the handle.
            gchUserCodecInner = System.Runtime.InteropServices.GCHandle.Alloc(OnUserCodecInner);
            UserCodec = new Dictionary<int, XVideoMetadUserCodec>();
            // Registering here is what lets Dispose2 release the native encoder. An instance that
            // was never added to the array never has its pointer released.
            DesignHelper.AddToGCArray(this);
        }
        protected XVideoEncoder()
        {
            // The protected constructor starts with no native encoder and leaves UserCodec null.
            // Code that relies on this constructor must set both before calling members that use
            // them.
            m_pVideoEncoder = (Elnovex.XDL.VD.XVideoEncoder*)0;
            m_LocalSet = new XTagValueSet(null);
            OnUserCodecInner = MetadUserCodecInner;
            gchUserCodecInner = System.Runtime.InteropServices.GCHandle.Alloc(OnUserCodecInner);
            UserCodec = null;
            DesignHelper.AddToGCArray(this);
        }
        public Elnovex.XDL.VD.XVideoEncoder* GetNativeEncoder()
        {
            return this.m_pVideoEncoder;
        }

        private void DisposeUnmanaged()
        {
            this.Dispose2();
        }

        private void Dispose2()
        {
            // The delegate handle is freed first and on every dispose path. After the first call
            // IsAllocated is false, so a repeated Dispose does not free it twice.
            if (gchUserCodecInner.IsAllocated)
                gchUserCodecInner.Free();
            // The native encoder handle is released only when this wrapper was still registered in
            // the GC array. A second Dispose then finds it removed and skips the release, and the
            // pointer is cleared below either way.
            if (DesignHelper.RemoveFromGCArray(this))
            {
                Elnovex.XDL.VD.XVideoEncoder* pEncoder = m_pVideoEncoder;
                if (pEncoder != null) Module1.ReleaseVdObjectHandle((XvdObject*)pEncoder);
            }
            m_pVideoEncoder = (Elnovex.XDL.VD.XVideoEncoder*)0;
            XTagValueSet localSet = m_LocalSet;
            if (localSet != null) ((IDisposable)localSet).Dispose();
            // Keeps this object reachable until the native release and the local set disposal
            // above have finished.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Open the file to be encoded. The XEncodeParam is read from URL.
        /// </summary>
        /// <param name="strURL">Absolute path of input file</param>
        /// <returns>Return true when the file is opened successfully ; otherwise, return false </returns>
        public bool Open(string strURL)
        {
            XEncodeParam _param = new XEncodeParam();
            _param.URL = strURL;
            string error = null;
            // This overload builds an XEncodeParam that holds only the URL. Any error text from
            // the full Open is thrown away, and only the bool result reaches the caller.
            return Open(_param,out error);
        }
        /// <summary>
        /// Open the file to be encoded.
        /// </summary>
        /// <param name="param">Declare the basic information to be encoded</param>
        /// <returns>Return true when the file is opened successfully ; otherwise, return false </returns>
        public bool Open(XEncodeParam param)
        {
            string error = null;
            // A null param returns false instead of being passed on.
            if (param == null)
            {
                return false;
            }
            return Open(param, out error);
            
        }

        /// <summary>
        /// Encode the next video frame to the output file.
        /// </summary>
        /// <param name="buffer">Next video frame to be encoded</param>
        /// <param name="bWriteMetad">Whether write metadata( LocalSet, MISB 601.9, MISB ST 1010 )</param>
        /// <param name="timestamp">Timestamp for this frame. XVideoEncoder.InvalidTimeStamp is not allowed. (Wallclock time in microsecond and Gregorian Calendar)</param>
        /// <returns>Return true when success ; otherwise, return false </returns>
        public bool EncodeVideoFrame(XFrameCaptureBuffer buffer, bool bWriteMetad, ulong timestamp, ref long pts, bool streamTimeBase)
        {
            // A stream id of -1 is passed to the overload that does the work whenever the caller
            // does not choose a stream.
            return this.EncodeVideoFrame(-1, buffer, bWriteMetad, timestamp, ref pts, streamTimeBase);
        }
        public bool EncodeVideoFrame(XFrameCaptureBuffer buffer, bool bWriteMetad, ref long pts, bool streamTimeBase)
        {
            return this.EncodeVideoFrame(-1, buffer, bWriteMetad, ref pts, streamTimeBase);
        }
        public bool EncodeVideoFrame(XFrameCaptureBuffer buffer, bool bWriteMetad)
        {
            return this.EncodeVideoFrame(-1, buffer, bWriteMetad);
        }
        /// <summary>
        /// Encode the next video frame to the output file.
        /// </summary>
        /// <param name="frame">Next video frame to be encoded</param>
        /// <returns>Return true when success ; otherwise, return false </returns>
        public bool EncodeVideoFrame(XFramePicture frame, ref long pts, bool streamTimeBase)
        {
            return this.EncodeVideoFrame(-1, frame, ref pts, streamTimeBase);
        }
        public bool EncodeVideoFrame(XFramePicture frame)
        {
            return this.EncodeVideoFrame(-1, frame);
        }
        /// <summary>
        /// Encode the next data frame to the output file.
        /// </summary>
        /// <param name="programID">Set the program id ( MPEG-TS Program ID )</param>
        /// <param name="frame">Next metadata frame to be encoded</param>
        /// <param name="followVideo">Whether to follow the timestamp of original video stream if user did not specify in program. Do not set follow-video to be true if no input video exists.</param>
        /// <returns>Return true when success ; otherwise, return false </returns>
        public bool EncodeDataFrame(int programID, XFrameMetad frame, bool followVideo, ref long pts, bool streamTimeBase)
        {
            return this.EncodeDataFrame(programID, -1, frame, followVideo, ref pts, streamTimeBase);
        }
        public bool EncodeDataFrame(int programID, XFrameMetad frame, bool followVideo)
        {
            return this.EncodeDataFrame(programID, -1, frame, followVideo);
        }
        public bool EncodeDataFrame(int programID, byte[] data, bool followVideo, ref long pts, bool streamTimeBase)
        {
            return this.EncodeDataFrame(programID, -1, data, followVideo, ref pts, streamTimeBase);
        }
        public bool EncodeDataFrame(int programID, byte[] data, bool followVideo)
        {
            return this.EncodeDataFrame(programID, -1, data, followVideo);
        }
        public bool EncodeDataFrame(XFrameMetad frame, bool followVideo, ref long pts, bool streamTimeBase)
        {
            // Overloads without a program id but with a pts pass program 1. The plain overload,
            // which has no pts, passes -1 instead, so the two forms can target different programs.
            return this.EncodeDataFrame(1, -1, frame, followVideo, ref pts, streamTimeBase);
        }
        public bool EncodeDataFrame(XFrameMetad frame, bool followVideo)
        {
            // Unlike the pts overload above, this one passes program -1 rather than 1.
            return this.EncodeDataFrame(-1, -1, frame, followVideo);
        }
        public bool EncodeDataFrame(byte[] data, bool followVideo, ref long pts, bool streamTimeBase)
        {
            return this.EncodeDataFrame(1, -1, data, followVideo, ref pts, streamTimeBase);
        }
        public bool EncodeDataFrame(byte[] data, bool followVideo)
        {
            // Program -1 is passed here as well, unlike the byte[] pts overload, which passes 1.
            return this.EncodeDataFrame(-1, -1, data, followVideo);
        }
        /// <summary>
        /// Encode the sensor parameters to the output file for UAS platforms.
        /// </summary>
        /// <param name="programID">Set the program id ( MPEG-TS Program ID )</param>
        /// <param name="platformYawPitchRollDegree">Platform yaw pitch roll ( in degree )</param>
        /// <param name="lonLatHgtDegree">Platform longitude latitude height ( in degree )</param>
        /// <param name="sensorAziElevRollDegree">Sensor azimuth elevation roll ( in degree )</param>
        /// <param name="bMergeAttitude">Whether to encode the combined result of sensorAziElevRollDegree and platformYawPitchRollDegree. When this flag is set to true, user should be sure about which is the final rotation sequence from earth / platform to sensor.
        /// </param>
        /// <param name="fov">Sensor field of view ( in degree )</param>
        /// <param name="timestamp">Timestamp for the sensor. XVideoEncoder.InvalidTimeStamp is not allowed. (Wallclock time in microsecond and Gregorian Calendar)</param>
        /// <param name="bFollowVideo">Whether to follow the timestamp of original video stream if user did not specify in program. Do not set follow-video to be true if no input video exists.</param>
        /// <returns>Return true when success ; otherwise, return false </returns>
        public bool EncodeUasSensorParameters(int programID, int streamID, XVertex3d platformYawPitchRollDegree, XVertex3d lonLatHgtDegree, XVertex3d sensorAziElevRollDegree, bool bMergeAttitude, XVertex2d fov, DateTime timestamp, bool bFollowVideo, ref long pts, bool streamTimeBase)
        {
            // Rejects timestamps before the Unix epoch and returns false without encoding. The
            // difference is in 100 ns ticks, so dividing by 10 gives microseconds since
            // 1970-01-01; for example, 1970-01-01 00:00:01 is 10,000,000 ticks past the epoch and
            // becomes 1,000,000.
            long tick = timestamp.Ticks;
            DateTime dt2070 = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            long tick2070 = dt2070.Ticks;
            if (tick < tick2070)
            {
                GC.KeepAlive(this);
                return false;
            }

            // The cast to ulong happens before the division, and the earlier check keeps the
            // difference non-negative. Timestamp.Ticks is read without regard to DateTime.Kind, so
            // a local or unspecified time is measured as if it were UTC.
            return this.EncodeUasSensorParameters(programID, streamID, platformYawPitchRollDegree, lonLatHgtDegree, sensorAziElevRollDegree, bMergeAttitude, fov, (ulong)(tick - tick2070) / 10, bFollowVideo, ref pts, streamTimeBase);
        }
        /// <returns>Return true when success ; otherwise, return false </returns>
        public bool EncodeUasSensorParameters(int programID, int streamID, XVertex3d platformYawPitchRollDegree, XVertex3d lonLatHgtDegree, XVertex3d sensorAziElevRollDegree, bool bMergeAttitude, XVertex2d fov, bool bFollowVideo)
        {
            // Overloads without a timestamp pass ulong.MaxValue, the same value as
            // InvalidTimeStamp, and pts long.MinValue with streamTimeBase false. This marks both
            // the wallclock time and the pts as unset for the overload that does the work.
            long pts = long.MinValue;
            bool streamTimeBase = false;
            return EncodeUasSensorParameters(programID, streamID, platformYawPitchRollDegree, lonLatHgtDegree,
                sensorAziElevRollDegree, bMergeAttitude, fov, ulong.MaxValue, bFollowVideo, ref pts, streamTimeBase);
        }
        public bool EncodeUasSensorParameters(int programID, XVertex3d platformYawPitchRollDegree, XVertex3d lonLatHgtDegree, XVertex3d sensorAziElevRollDegree, bool bMergeAttitude, XVertex2d fov, DateTime timestamp, bool bFollowVideo, ref long pts, bool streamTimeBase)
        {
            long tick = timestamp.Ticks;
            DateTime dt2070 = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            long tick2070 = dt2070.Ticks;
            if (tick < tick2070)
            {
                GC.KeepAlive(this);
                return false;
            }

            return this.EncodeUasSensorParameters(programID, -1, platformYawPitchRollDegree, lonLatHgtDegree, sensorAziElevRollDegree, bMergeAttitude, fov, (ulong)(tick - tick2070) / 10, bFollowVideo, ref pts, streamTimeBase);
        }
        public bool EncodeUasSensorParameters(int programID, XVertex3d platformYawPitchRollDegree, XVertex3d lonLatHgtDegree, XVertex3d sensorAziElevRollDegree, bool bMergeAttitude, XVertex2d fov, bool bFollowVideo)
        {
            long pts = long.MinValue;
            bool streamTimeBase = false;
            return EncodeUasSensorParameters(programID, -1, platformYawPitchRollDegree, lonLatHgtDegree,
                sensorAziElevRollDegree, bMergeAttitude, fov, ulong.MaxValue, bFollowVideo, ref pts, streamTimeBase);
        }
        public bool EncodeUasSensorParameters(int programID, XVertex3d platformYawPitchRollDegree, XVertex3d lonLatHgtDegree, XVertex3d sensorAziElevRollDegree, bool bMergeAttitude, XVertex2d fov, ulong timestamp, bool bFollowVideo, ref long pts, bool streamTimeBase)
        {
            return EncodeUasSensorParameters(programID, -1, platformYawPitchRollDegree, lonLatHgtDegree,
                 sensorAziElevRollDegree, bMergeAttitude, fov, timestamp, bFollowVideo, ref pts, streamTimeBase);
        }
        public bool EncodeUasSensorParameters(XVertex3d platformYawPitchRollDegree, XVertex3d lonLatHgtDegree, XVertex3d sensorAziElevRollDegree, bool bMergeAttitude, XVertex2d fov, DateTime timestamp, bool bFollowVideo, ref long pts, bool streamTimeBase)
        {
            long tick = timestamp.Ticks;
            DateTime dt2070 = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            long tick2070 = dt2070.Ticks;
            if (tick < tick2070)
            {
                GC.KeepAlive(this);
                return false;
            }

            return this.EncodeUasSensorParameters(platformYawPitchRollDegree, lonLatHgtDegree, sensorAziElevRollDegree, bMergeAttitude, fov, (ulong)(tick - tick2070) / 10, bFollowVideo, ref pts, streamTimeBase);
        }
        public bool EncodeUasSensorParameters(XVertex3d platformYawPitchRollDegree, XVertex3d lonLatHgtDegree, XVertex3d sensorAziElevRollDegree, bool bMergeAttitude, XVertex2d fov, bool bFollowVideo)
        {
            long pts = long.MinValue;
            bool streamTimeBase = false;
            // The sensor overloads without a program id always pass program 1 and stream -1.
            return EncodeUasSensorParameters(1, -1, platformYawPitchRollDegree, lonLatHgtDegree,
               sensorAziElevRollDegree, bMergeAttitude, fov, ulong.MaxValue, bFollowVideo, ref pts, streamTimeBase);
        }
        public bool EncodeUasSensorParameters(XVertex3d platformYawPitchRollDegree, XVertex3d lonLatHgtDegree, XVertex3d sensorAziElevRollDegree, bool bMergeAttitude, XVertex2d fov, ulong timestamp, bool bFollowVideo, ref long pts, bool streamTimeBase)
        {
            return EncodeUasSensorParameters(1, -1, platformYawPitchRollDegree, lonLatHgtDegree,
                 sensorAziElevRollDegree, bMergeAttitude, fov, timestamp, bFollowVideo, ref pts, streamTimeBase);
        }
        /// <summary>
        /// Encode the sensor parameters to the output file for a frame-type sensor platform.
        /// </summary>
        /// <param name="programID">Set the program id ( MPEG-TS Program ID )</param>
        /// <param name="platformYawPitchRollDegree">Platform yaw pitch roll ( in degree )</param>
        /// <param name="timestamp">Timestamp for the sensor. XVideoEncoder.InvalidTimeStamp is not allowed. (Wallclock time in microsecond and Gregorian Calendar)</param>
        /// <param name="bFollowVideo">Whether to follow the timestamp of original video stream if user did not specify in program. Do not set follow-video to be true if no input video exists.</param>
        /// <returns>Return true when success ; otherwise, return false </returns>
        public bool EncodeFrameSensorParameters(int programID, int streamID, XFrameSensor frameSensor, XVertex3d platformYawPitchRollDegree, DateTime timestamp, bool bFollowVideo, ref long pts, bool streamTimeBase)
        {
            long tick = timestamp.Ticks;
            DateTime dt2070 = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            long tick2070 = dt2070.Ticks;
            if (tick < tick2070)
            {
                GC.KeepAlive(this);
                return false;
            }

            return this.EncodeFrameSensorParameters(programID, streamID, frameSensor, platformYawPitchRollDegree, (ulong)(tick - tick2070) / 10, bFollowVideo, ref pts, streamTimeBase);
        }
        /// <param name="platformYawPitchRollDegree">Platform yaw pitch roll ( in degree )</param>
        /// <returns>Return true when success ; otherwise, return false </returns>
        public bool EncodeFrameSensorParameters(int programID, int streamID, XFrameSensor frameSensor, XVertex3d platformYawPitchRollDegree, bool bFollowVideo)
        {
            long pts = long.MinValue;
            bool streamTimeBase = false;
            return EncodeFrameSensorParameters(programID, streamID, frameSensor, platformYawPitchRollDegree, ulong.MaxValue, bFollowVideo, ref pts, streamTimeBase);
        }
        public bool EncodeFrameSensorParameters(int programID, XFrameSensor frameSensor, XVertex3d platformYawPitchRollDegree, DateTime timestamp, bool bFollowVideo, ref long pts, bool streamTimeBase)
        {
            long tick = timestamp.Ticks;
            DateTime dt2070 = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            long tick2070 = dt2070.Ticks;
            if (tick < tick2070)
            {
                GC.KeepAlive(this);
                return false;
            }

            return this.EncodeFrameSensorParameters(programID, -1, frameSensor, platformYawPitchRollDegree, (ulong)(tick - tick2070) / 10, bFollowVideo, ref pts, streamTimeBase);
        }
        public bool EncodeFrameSensorParameters(int programID, XFrameSensor frameSensor, XVertex3d platformYawPitchRollDegree, bool bFollowVideo)
        {
            long pts = long.MinValue;
            bool streamTimeBase = false;
            return this.EncodeFrameSensorParameters(programID, -1, frameSensor, platformYawPitchRollDegree, ulong.MaxValue, bFollowVideo, ref pts, streamTimeBase);
        }
        public bool EncodeFrameSensorParameters(int programID, XFrameSensor frameSensor, XVertex3d platformYawPitchRollDegree, ulong timestamp, bool bFollowVideo, ref long pts, bool streamTimeBase)
        {
            return EncodeFrameSensorParameters(programID, -1, frameSensor, platformYawPitchRollDegree, timestamp, bFollowVideo, ref pts, streamTimeBase);
        }
        public bool EncodeFrameSensorParameters(XFrameSensor frameSensor, XVertex3d platformYawPitchRollDegree, DateTime timestamp, bool bFollowVideo, ref long pts, bool streamTimeBase)
        {
            long tick = timestamp.Ticks;
            DateTime dt2070 = new System.DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            long tick2070 = dt2070.Ticks;
            if (tick < tick2070)
            {
                GC.KeepAlive(this);
                return false;
            }

            return this.EncodeFrameSensorParameters(1, -1, frameSensor, platformYawPitchRollDegree, (ulong)(tick - tick2070) / 10, bFollowVideo, ref pts, streamTimeBase);
        }
        public bool EncodeFrameSensorParameters(XFrameSensor frameSensor, XVertex3d platformYawPitchRollDegree, bool bFollowVideo)
        {
            long pts = long.MinValue;
            bool streamTimeBase = false;
            return this.EncodeFrameSensorParameters(1, -1, frameSensor, platformYawPitchRollDegree, ulong.MaxValue, bFollowVideo, ref pts, streamTimeBase);
        }
        public bool EncodeFrameSensorParameters(XFrameSensor frameSensor, XVertex3d platformYawPitchRollDegree, ulong timestamp, bool bFollowVideo, ref long pts, bool streamTimeBase)
        {
            return this.EncodeFrameSensorParameters(1, -1, frameSensor, platformYawPitchRollDegree, timestamp, bFollowVideo, ref pts, streamTimeBase);
        }

        public void SetTimestampReference(long inputPts, Boolean streamTimeBase, DateTime timestamp, Boolean bSetStartPts)
        {
            this.SetTimestampReference(-1, inputPts, streamTimeBase, timestamp, bSetStartPts);
        }
        /// <summary>
        /// A public static field, not a constant, so any caller can change it. The no-timestamp
        /// overloads pass ulong.MaxValue directly and do not read this field.
        /// </summary>
        public static ulong InvalidTimeStamp = ulong.MaxValue;

        /// <summary>
        /// Close the file to be encoded or file to be encoded has ended. 
        /// </summary>
        /// <param name="disposing">Disposing ( True / False ).</param>
        [HandleProcessCorruptedStateExceptions()]
        protected virtual void Dispose(bool disposing)
        {
            // Both branches end up in Dispose2, so a finalizer-style call with disposing false
            // releases the same resources as an explicit Dispose.
            if (disposing)
            {
                this.DisposeUnmanaged();
            }
            else
            {
                this.Dispose2();
            }
        }

        /// <summary>
        /// Close the file to be encoded or file to be encoded has ended. 
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // The finalizer is suppressed only after native release, so cleanup cannot run twice
            // through the finalizer.
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
