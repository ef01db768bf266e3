using System;
using System.Collections.Generic;

namespace Elnovex.NXDL.NXVideo
{
    /// <summary>
    /// Pixel formats, numbered as the native XVideoPixelFormat.
    /// </summary>
    public enum eVideoPixFmt
    {
        NONE = -1,
        YUV420P = 0,
        RGB24 = 2,
        GRAY8 = 8,
        YUVJ420P = 12,
    }

    /// <summary>
    /// Video codecs. eVideoCodec, eMetadataType and XStreamInfo.CodecType share one numbering.
    /// </summary>
    public enum eVideoCodec
    {
        MPEG2VIDEO = 2,
    }

    public enum eMetadataType
    {
        Unknown = 0,
        KLV = 0x18001,
    }

    public enum eAudioSampleFormat
    {
        S16 = 1,
    }

    public enum eVideoFormatType
    {
        MPEG2TS = 0,
    }

    /// <summary>
    /// Value types of metadata items. The order matters (XUASDatalinkLocalSetInfo.IsNumeric):
    /// integers S8 to U64, then reals Real16 to Real64, then UTF8.
    /// </summary>
    public enum eMetadValType
    {
        Unknown = 0,
        S8, S16, S32, S64,
        U8, U16, U32, U64,
        Real16, Real32, Real64,
        UTF8,
    }

    public enum eMetadUnit
    {
        None = 0,
        US, MS, S,
        Degree, DegreePerSec,
        M, KM, MPS,
        MbarA, Celsium,
        Pixel, Percent, RPM, MHz, GB,
    }

    /// <summary>
    /// A user codec for a non-standard tag: gets the tag and its bytes, gives back the bytes to
    /// use instead (null: leave the tag as it is).
    /// </summary>
    public delegate byte[] XVideoMetadUserCodec(int tagID, byte[] data);

    /// <summary>
    /// The form the native codec calls: the tag, its bytes, and the buffer that takes the result.
    /// </summary>
    public unsafe delegate bool XVideoMetadUserCodecInner(int tagID, byte* data, int size, Elnovex.XDL.XTagValueBuffer* result);

    /// <summary>
    /// Maps an entity label to its ontology ID (0: unknown).
    /// </summary>
    public delegate ulong XVideoMetadQueryEntityLabel(string label);

    public unsafe delegate ulong XVideoMetadQueryEntityLabelInner(sbyte* label);

    /// <summary>
    /// A stream of a program: its ID and codec (numbered as eVideoCodec / eMetadataType).
    /// </summary>
    public class XStreamInfo
    {
        public int StreamID { get; set; }
        public int CodecType { get; set; }
    }

    /// <summary>
    /// A program of a video source: its ID, the IDs of its first video, audio and metadata
    /// streams (-1: none) and its streams by ID.
    /// </summary>
    public class XVideoProgramInfo
    {
        private readonly Dictionary<int, XStreamInfo> m_streams = new Dictionary<int, XStreamInfo>();

        public int ProgramID { get; set; }
        public int VideoStreamID { get; set; } = -1;
        public int AudioStreamID { get; set; } = -1;
        public int MetadStreamID { get; set; } = -1;

        public XStreamInfo this[int streamID]
        {
            get { XStreamInfo s; return m_streams.TryGetValue(streamID, out s) ? s : null; }
            set { m_streams[streamID] = value; }
        }
    }
}
