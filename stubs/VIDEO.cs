// Stand-in for the native video engine (Elnovex.XDL.VD.*) that part 014 wraps: the shared base.
// A frame picture is a real pixel buffer from the native heap (RGB24 packed, GRAY8, or planar
// YUV 4:2:0 as Y, U and V planes one after the other). A video file is the stand-in's own
// container: a header, then packets (a video frame with its size, format and pixels, or a data
// frame with its bytes), each with its program, stream, PTS and timestamp. There is no codec: a
// frame is stored as its pixels.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Elnovex.XDL;

namespace Elnovex.XDL.VD
{
    /// <summary>
    /// The native pixel formats (numbered as eVideoPixFmt).
    /// </summary>
    public enum XVideoPixelFormat
    {
        PIX_FMT_NONE = -1,
        PIX_FMT_YUV420P = 0,
        PIX_FMT_RGB24 = 2,
        PIX_FMT_GRAY8 = 8,
        PIX_FMT_YUVJ_420P = 12,
    }

    public unsafe partial struct XFramePicture
    {
        public int XSize, YSize;
        public XVideoPixelFormat Format;
        public long Pts;
        public ulong Timestamp;
        /// <summary>
        /// The pixels (native heap), Size bytes.
        /// </summary>
        public byte* Data;
        public long Size;

        /// <summary>
        /// The bytes a frame of this size and format takes.
        /// </summary>
        public static long SizeOf(int xSize, int ySize, XVideoPixelFormat format)
        {
            long n = (long)xSize * ySize;
            switch (format)
            {
                case XVideoPixelFormat.PIX_FMT_RGB24:
                    return n * 3;
                case XVideoPixelFormat.PIX_FMT_GRAY8:
                    return n;
                case XVideoPixelFormat.PIX_FMT_YUV420P:
                case XVideoPixelFormat.PIX_FMT_YUVJ_420P:
                    return n + 2 * (((long)xSize + 1) / 2 * ((ySize + 1) / 2));
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Gives this frame a zeroed buffer of the size and format, freeing the one it had.
        /// </summary>
        public void Allocate(int xSize, int ySize, XVideoPixelFormat format)
        {
            NativeHeap.Free(Data);
            XSize = xSize;
            YSize = ySize;
            Format = format;
            Size = SizeOf(xSize, ySize, format);
            Data = (byte*)NativeHeap.Allocate((ulong)Size);
        }

        /// <summary>
        /// Frees the pixels.
        /// </summary>
        public void FreeData()
        {
            NativeHeap.Free(Data);
            Data = null;
            Size = 0;
        }

        /// <summary>
        /// A new frame (native heap) holding a copy of src.
        /// </summary>
        internal static XFramePicture* Clone(XFramePicture* src)
        {
            XFramePicture* p = (XFramePicture*)NativeHeap.Allocate((ulong)sizeof(XFramePicture));
            p->CopyFrom(src);
            return p;
        }

        /// <summary>
        /// Frees a frame made on the native heap, with its pixels.
        /// </summary>
        internal static void Delete(XFramePicture* p)
        {
            if (p != null)
            {
                p->FreeData();
                NativeHeap.Free(p);
            }
        }
    }

    /// <summary>
    /// One packet of a stand-in video file.
    /// </summary>
    internal sealed class VideoPacket
    {
        internal bool IsVideo;
        internal int Program, Stream;
        internal long Pts;
        internal ulong Timestamp;
        internal int XSize, YSize;
        internal XVideoPixelFormat Format;
        internal byte[] Data;
    }

    /// <summary>
    /// The stand-in's container: "XVDF", a version, then packets until the end of the file.
    /// </summary>
    internal static class VideoFile
    {
        private const uint Magic = 0x46445658;

        internal static BinaryWriter Create(string path)
        {
            BinaryWriter w = new BinaryWriter(File.Create(path));
            w.Write(Magic);
            w.Write(1);
            return w;
        }

        internal static void Write(BinaryWriter w, VideoPacket p)
        {
            w.Write(p.IsVideo);
            w.Write(p.Program);
            w.Write(p.Stream);
            w.Write(p.Pts);
            w.Write(p.Timestamp);
            w.Write(p.XSize);
            w.Write(p.YSize);
            w.Write((int)p.Format);
            w.Write(p.Data.Length);
            w.Write(p.Data);
        }

        /// <summary>
        /// The packets of the file at path, or null when it is missing, not a stand-in video file or
        /// cut short.
        /// </summary>
        internal static List<VideoPacket> Read(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            using (BinaryReader r = new BinaryReader(File.OpenRead(path)))
            {
                try
                {
                    if (r.BaseStream.Length < 8 || r.ReadUInt32() != Magic || r.ReadInt32() != 1)
                    {
                        return null;
                    }
                    List<VideoPacket> packets = new List<VideoPacket>();
                    while (r.BaseStream.Position < r.BaseStream.Length)
                    {
                        VideoPacket p = new VideoPacket();
                        p.IsVideo = r.ReadBoolean();
                        p.Program = r.ReadInt32();
                        p.Stream = r.ReadInt32();
                        p.Pts = r.ReadInt64();
                        p.Timestamp = r.ReadUInt64();
                        p.XSize = r.ReadInt32();
                        p.YSize = r.ReadInt32();
                        p.Format = (XVideoPixelFormat)r.ReadInt32();
                        int size = r.ReadInt32();
                        p.Data = r.ReadBytes(size);
                        if (p.Data.Length < size)
                        {
                            return null;
                        }
                        packets.Add(p);
                    }
                    return packets;
                }
                catch (EndOfStreamException)
                {
                    return null;
                }
            }
        }
    }

    /// <summary>
    /// A data (metadata) frame: its stream, PTS, timestamp and bytes (native heap).
    /// </summary>
    public unsafe partial struct XMetadFrame
    {
        public int StreamID;
        public long Pts;
        public ulong Timestamp;
        public byte* Data;
        public int Size;

        internal static XMetadFrame* New(int streamID, long pts, ulong timestamp, byte[] data)
        {
            XMetadFrame* p = (XMetadFrame*)NativeHeap.Allocate((ulong)sizeof(XMetadFrame));
            p->StreamID = streamID;
            p->Pts = pts;
            p->Timestamp = timestamp;
            p->SetData(data);
            return p;
        }

        internal static XMetadFrame* Clone(XMetadFrame* src)
        {
            return New(src->StreamID, src->Pts, src->Timestamp, src->GetData());
        }

        /// <summary>
        /// Frees a data frame made by New, with its bytes.
        /// </summary>
        internal static void Delete(XMetadFrame* p)
        {
            if (p != null)
            {
                NativeHeap.Free(p->Data);
                NativeHeap.Free(p);
            }
        }

        internal void SetData(byte[] data)
        {
            NativeHeap.Free(Data);
            Size = data != null ? data.Length : 0;
            Data = NativeHeap.Copy(data);
        }

        internal byte[] GetData()
        {
            return NativeHeap.Bytes(Data, Size);
        }
    }

    /// <summary>
    /// What a channel hands each frame to (a view, a playback layer, a filter, a group ...): the
    /// frame and the last data frame whose PTS is at or before the frame's (or null). Both live
    /// only for the call.
    /// </summary>
    internal unsafe delegate void VideoSink(XVideoChannel* channel, XFramePicture* frame, XMetadFrame* metad);

    /// <summary>
    /// The base of every native video-view layer. What a layer does with each frame it is shown
    /// (a transcode layer writes it, a mosaic layer adds it, an overlay calls its bridge ...) is
    /// the OnFrame callback its kind sets when it is made; the view calls it for each of its
    /// layers that is displayed.
    /// </summary>
    public unsafe partial struct XVideoLayer
    {
        public long Reserved;
        internal XVideoLayerKind Kind;

        internal sealed class State
        {
            internal bool Display = true;
            internal VideoSink OnFrame;
        }

        internal static State Of(void* layer)
        {
            return NativeHeap.State<State>(layer);
        }
    }

    /// <summary>
    /// A channel plays a stand-in video file frame by frame: NextFrame takes the next video packet,
    /// the data packets before it and those right after it that carry no later PTS (data that
    /// follows its video), and hands the frame to every sink.
    /// </summary>
    public unsafe partial struct XVideoChannel
    {
        public long Reserved;

        internal sealed class State
        {
            internal List<VideoPacket> Packets;
            internal int Position;
            internal readonly Dictionary<object, VideoSink> Sinks = new Dictionary<object, VideoSink>();
            internal byte[] LastData;
            internal int LastStream;
            internal long LastDataPts;
            internal ulong LastDataTimestamp;

            internal void Keep(VideoPacket data)
            {
                LastData = data.Data;
                LastStream = data.Stream;
                LastDataPts = data.Pts;
                LastDataTimestamp = data.Timestamp;
            }
        }

        private XVideoChannel* Self
        {
            get { fixed (XVideoChannel* p = &this) return p; }
        }

        internal State Play
        {
            get { return NativeHeap.State<State>(Self); }
        }

        internal bool Open(string url)
        {
            List<VideoPacket> packets = VideoFile.Read(url);
            Play.Packets = packets;
            Play.Position = 0;
            Play.LastData = null;
            return packets != null;
        }

        internal void AddSink(object key, VideoSink sink)
        {
            Play.Sinks[key] = sink;
        }

        /// <summary>
        /// Takes the key's sink off; a channel freed meanwhile (its state gone) has none to take.
        /// </summary>
        internal void RemoveSink(object key)
        {
            NativeHeap.Find<State>(Self)?.Sinks.Remove(key);
        }

        /// <summary>
        /// Hands the next video frame to the sinks; false at the end of the file or when none is open.
        /// </summary>
        internal bool NextFrame()
        {
            State s = Play;
            while (s.Packets != null && s.Position < s.Packets.Count)
            {
                VideoPacket p = s.Packets[s.Position++];
                if (!p.IsVideo)
                {
                    s.Keep(p);
                    continue;
                }
                while (s.Position < s.Packets.Count && !s.Packets[s.Position].IsVideo && s.Packets[s.Position].Pts <= p.Pts)
                {
                    s.Keep(s.Packets[s.Position++]);
                }
                XFramePicture* frame = (XFramePicture*)NativeHeap.Allocate((ulong)sizeof(XFramePicture));
                frame->Allocate(p.XSize, p.YSize, p.Format);
                frame->Pts = p.Pts;
                frame->Timestamp = p.Timestamp;
                Marshal.Copy(p.Data, 0, (IntPtr)frame->Data, (int)Math.Min(frame->Size, p.Data.Length));
                XMetadFrame* metad = s.LastData != null ? XMetadFrame.New(s.LastStream, s.LastDataPts, s.LastDataTimestamp, s.LastData) : null;
                try
                {
                    foreach (VideoSink sink in new List<VideoSink>(s.Sinks.Values))
                    {
                        sink(Self, frame, metad);
                    }
                }
                finally
                {
                    XFramePicture.Delete(frame);
                    XMetadFrame.Delete(metad);
                }
                return true;
            }
            return false;
        }
    }
}
