// Stand-in for the native video encoder (Elnovex.XDL.VD.XVideoEncoder, with the audio and metadata
// parameter blocks Module1 releases) that XVideoEncoder wraps. It writes the stand-in container of
// stubs/VIDEO.cs: Open creates the file at the URL; each video frame is appended as its pixels (no
// codec) and each data frame as its bytes, with its program, stream, PTS and timestamp. A frame
// given no PTS gets the next one (video frames are counted from 0, or from the start PTS a
// timestamp reference sets); a data frame given none takes the last video frame's PTS when it
// follows the video, else its own count. A frame given no timestamp gets one from the timestamp
// reference (its time plus the PTS difference, in frames of the program's frame rate or in 90 kHz
// ticks of the stream time base), or none when no reference is set. Each packet is appended and
// the file closed again, so nothing stays open when the encoder is released (its last reference
// dropped through Module1.ReleaseVdObjectHandle).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Elnovex.XDL.VD
{
    public unsafe struct XVideoEncoder
    {
        public XvdObject Base;

        internal sealed class State
        {
            internal string Url;
            internal int Program, VideoStream, DataStream, Fps = 30;
            internal long NextPts, NextDataPts, LastVideoPts;
            internal ulong LastVideoTimestamp = ulong.MaxValue;
            internal bool HasReference, ReferenceStreamTimeBase;
            internal long ReferencePts;
            internal ulong ReferenceTime;
        }

        /// <summary>
        /// An encoder with one reference (its holder's), released through ReleaseVdObjectHandle.
        /// </summary>
        internal static XVideoEncoder* New()
        {
            XVideoEncoder* p = (XVideoEncoder*)NativeHeap.Allocate((ulong)sizeof(XVideoEncoder));
            p->Base.RefCount = 1;
            return p;
        }

        private static State Of(XVideoEncoder* p)
        {
            return NativeHeap.State<State>(p);
        }

        /// <summary>
        /// Creates the file at url for the program (its ID, video and data stream IDs, -1 for the
        /// defaults 0 and 1, and frame rate).
        /// </summary>
        internal static bool Open(XVideoEncoder* p, string url, int program, int videoStream, int dataStream, int fps, out string error)
        {
            State s = Of(p);
            s.Url = null;
            error = null;
            if (string.IsNullOrEmpty(url))
            {
                error = "No URL to encode to";
                return false;
            }
            try
            {
                VideoFile.Create(url).Close();
            }
            catch (Exception e)
            {
                error = e.Message;
                return false;
            }
            s.Url = url;
            s.Program = program;
            s.VideoStream = videoStream >= 0 ? videoStream : 0;
            s.DataStream = dataStream >= 0 ? dataStream : 1;
            s.Fps = fps > 0 ? fps : 30;
            return true;
        }

        internal static void SetTimestampReference(XVideoEncoder* p, long inputPts, bool streamTimeBase, ulong timestamp, bool bSetStartPts)
        {
            State s = Of(p);
            s.HasReference = true;
            s.ReferencePts = inputPts;
            s.ReferenceStreamTimeBase = streamTimeBase;
            s.ReferenceTime = timestamp;
            if (bSetStartPts)
            {
                s.NextPts = inputPts;
            }
        }

        private static ulong TimeOf(State s, long pts)
        {
            if (!s.HasReference)
            {
                return ulong.MaxValue;
            }
            long us = s.ReferenceStreamTimeBase ? (pts - s.ReferencePts) * 1000000 / 90000 : (pts - s.ReferencePts) * 1000000 / s.Fps;
            return (ulong)((long)s.ReferenceTime + us);
        }

        /// <summary>
        /// Appends a video frame of pixels (the next PTS when pts is long.MinValue; pts gives back
        /// the one written). False when no file is open.
        /// </summary>
        internal static bool EncodeVideo(XVideoEncoder* p, int streamID, int xSize, int ySize, XVideoPixelFormat format, byte[] pixels, ulong timestamp, ref long pts)
        {
            State s = p != null ? Of(p) : null;
            if (s == null || s.Url == null)
            {
                return false;
            }
            if (pts == long.MinValue)
            {
                pts = s.NextPts;
            }
            s.NextPts = pts + 1;
            s.LastVideoPts = pts;
            s.LastVideoTimestamp = timestamp != ulong.MaxValue ? timestamp : TimeOf(s, pts);
            return Append(s, new VideoPacket { IsVideo = true, Program = s.Program, Stream = streamID >= 0 ? streamID : s.VideoStream, Pts = pts, Timestamp = s.LastVideoTimestamp, XSize = xSize, YSize = ySize, Format = format, Data = pixels });
        }

        /// <summary>
        /// Appends a data frame of bytes (see EncodeVideo for pts; a data frame given no timestamp that
        /// follows the video takes the last video frame's). False when no file is open.
        /// </summary>
        internal static bool EncodeData(XVideoEncoder* p, int programID, int streamID, byte[] data, bool followVideo, ulong timestamp, ref long pts)
        {
            State s = p != null ? Of(p) : null;
            if (s == null || s.Url == null || data == null)
            {
                return false;
            }
            if (timestamp == ulong.MaxValue && followVideo)
            {
                timestamp = s.LastVideoTimestamp;
            }
            if (pts == long.MinValue)
            {
                pts = followVideo ? s.LastVideoPts : s.NextDataPts++;
            }
            if (timestamp == ulong.MaxValue)
            {
                timestamp = TimeOf(s, pts);
            }
            return Append(s, new VideoPacket { Program = programID >= 0 ? programID : s.Program, Stream = streamID >= 0 ? streamID : s.DataStream, Pts = pts, Timestamp = timestamp, Data = data });
        }

        private static bool Append(State s, VideoPacket packet)
        {
            try
            {
                using (BinaryWriter w = new BinaryWriter(File.Open(s.Url, FileMode.Append)))
                {
                    VideoFile.Write(w, packet);
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    public struct XEncodeAudioParam
    {
    }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    public struct XEncodeMetadParam
    {
    }
}
