// Stand-in for the native metadata side of the video engine that part 014 wraps: tag-value sets
// (Elnovex.XDL.XTagValueSet, XTagValueBuffer), the MISB UAS Datalink and VMTI local-set encoders
// and decoders (VD.XUASLocalSetEncoder/Decoder, VD.XLocalSetDecoder, VD.XVMTILocalSetEncoder/
// Decoder), the UAS local-set tag info (VD.XUASDatalinkLSInfo), the KLV tokenizer, the BER codec,
// the ontology pool, targets (VD.XVTarget, VD.tagVTarget), the decode of a metadata frame
// (VD.XMetadFrame) and the MPEG-TS analysis block (Module1.ConstructMpegTSAnalysis).
// A tag-value set keeps each tag's bytes. An encoder keeps the tags, timestamp, sensor, frame size
// and centre and targets it is given; the UAS one gives its tags as a local-set packet (the 16-byte
// UAS key, a BER length, then per tag its BER-OID number, a BER length and the bytes), and a decoder
// reads such a packet back into its tag set. Numbers are kept as 8-byte big-endian values: the MISB
// value mappings, the checksum and the full tag tables are not rebuilt here (the tag info knows the
// platform and sensor tags the encoder writes). BER lengths and OIDs, the MISB linear value mapping
// and the IMAP length are real.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Elnovex.NXDL.NXVideo;

namespace Elnovex.XDL
{
    public unsafe struct XTagValueSet
    {
        public long Reserved;

        internal sealed class State
        {
            internal readonly SortedDictionary<int, byte[]> Items = new SortedDictionary<int, byte[]>();
        }

        internal static SortedDictionary<int, byte[]> Items(XTagValueSet* p)
        {
            return NativeHeap.State<State>(p).Items;
        }

        internal static XTagValueSet* New()
        {
            return (XTagValueSet*)NativeHeap.Allocate((ulong)sizeof(XTagValueSet));
        }

        /// <summary>
        /// Makes dst hold the tags of src (none when src is null).
        /// </summary>
        internal static void Copy(XTagValueSet* dst, XTagValueSet* src)
        {
            Fill(dst, src != null ? Items(src) : null);
        }

        /// <summary>
        /// Makes dst hold the tags given (none for null).
        /// </summary>
        internal static void Fill(XTagValueSet* dst, IDictionary<int, byte[]> src)
        {
            SortedDictionary<int, byte[]> items = Items(dst);
            items.Clear();
            if (src != null)
            {
                foreach (KeyValuePair<int, byte[]> kv in src)
                {
                    items[kv.Key] = kv.Value;
                }
            }
        }
    }

    /// <summary>
    /// The bytes of one tag value (native heap).
    /// </summary>
    public unsafe struct XTagValueBuffer
    {
        public byte* Data;
        public int Size;

        internal void SetData(byte[] data)
        {
            NativeHeap.Free(Data);
            Size = data.Length;
            Data = NativeHeap.Copy(data);
        }
    }
}

namespace Elnovex.XDL.VD
{
    /// <summary>
    /// Local-set packets: key, BER length, then BER-OID tag, BER length and bytes for each tag.
    /// </summary>
    internal static unsafe class LocalSetPacket
    {
        internal static readonly byte[] UasKey = { 0x06, 0x0E, 0x2B, 0x34, 0x02, 0x0B, 0x01, 0x01, 0x0E, 0x01, 0x03, 0x01, 0x01, 0x00, 0x00, 0x00 };

        internal static byte[] BigEndian(ulong v)
        {
            byte[] b = new byte[8];
            for (int i = 7; i >= 0; i--, v >>= 8)
            {
                b[i] = (byte)v;
            }
            return b;
        }

        internal static ulong FromBigEndian(byte[] b)
        {
            ulong v = 0;
            foreach (byte x in b)
            {
                v = (v << 8) | x;
            }
            return v;
        }

        /// <summary>
        /// Bytes of a BER length: one below 128, else one more than the bytes of the number.
        /// </summary>
        internal static int LengthBytes(ulong length)
        {
            if (length < 0x80)
            {
                return 1;
            }
            int n = 2;
            while ((length >>= 8) > 0)
            {
                n++;
            }
            return n;
        }

        /// <summary>
        /// Bytes of a BER-OID number: seven bits a byte.
        /// </summary>
        internal static int OidBytes(ulong tag)
        {
            int n = 1;
            while ((tag >>= 7) > 0)
            {
                n++;
            }
            return n;
        }

        internal static void WriteLength(List<byte> b, ulong length)
        {
            int n = LengthBytes(length) - 1;
            if (n == 0)
            {
                b.Add((byte)length);
            }
            else
            {
                b.Add((byte)(0x80 | n));
            }
            for (int i = n - 1; i >= 0; i--)
            {
                b.Add((byte)(length >> (8 * i)));
            }
        }

        internal static void WriteOid(List<byte> b, ulong tag)
        {
            for (int i = OidBytes(tag) - 1; i >= 0; i--)
            {
                b.Add((byte)((i > 0 ? 0x80u : 0u) | ((tag >> (7 * i)) & 0x7F)));
            }
        }

        /// <summary>
        /// A BER length at pos, or -1 when it runs past end.
        /// </summary>
        internal static long ReadLength(byte[] b, ref int pos, int end)
        {
            if (pos >= end)
            {
                return -1;
            }
            int first = b[pos++];
            if (first < 0x80)
            {
                return first;
            }
            long v = 0;
            for (int i = 0; i < (first & 0x7F); i++)
            {
                if (pos >= end)
                {
                    return -1;
                }
                v = (v << 8) | b[pos++];
            }
            return v;
        }

        internal static long ReadOid(byte[] b, ref int pos, int end)
        {
            long v = 0;
            while (pos < end)
            {
                byte x = b[pos++];
                v = (v << 7) | (uint)(x & 0x7F);
                if (x < 0x80)
                {
                    return v;
                }
            }
            return -1;
        }

        /// <summary>
        /// The tags of the items from pos to end, or null when an item runs past end.
        /// </summary>
        internal static SortedDictionary<int, byte[]> ReadItems(byte[] b, int pos, int end)
        {
            SortedDictionary<int, byte[]> items = new SortedDictionary<int, byte[]>();
            while (pos < end)
            {
                long tag = ReadOid(b, ref pos, end);
                long len = ReadLength(b, ref pos, end);
                if (tag < 0 || len < 0 || pos + len > end)
                {
                    return null;
                }
                byte[] value = new byte[len];
                Array.Copy(b, pos, value, 0, len);
                items[(int)tag] = value;
                pos += (int)len;
            }
            return items;
        }

        /// <summary>
        /// The length of the KLV at pos with a key of keySize bytes (key, length and value), or -1.
        /// </summary>
        internal static int KlvSize(byte[] b, int pos, int keySize, out int valuePos)
        {
            valuePos = pos + keySize;
            long len = ReadLength(b, ref valuePos, b.Length);
            return len < 0 || valuePos + len > b.Length ? -1 : (int)(valuePos + len - pos);
        }

        /// <summary>
        /// The tags of a local-set packet with a 16-byte key, or null when it is not one.
        /// </summary>
        internal static SortedDictionary<int, byte[]> Parse(byte[] packet)
        {
            int valuePos = 0;
            int size = packet != null ? KlvSize(packet, 0, 16, out valuePos) : -1;
            return size < 0 ? null : ReadItems(packet, valuePos, size);
        }

        internal static byte[] Build(byte[] key, SortedDictionary<int, byte[]> items)
        {
            List<byte> body = new List<byte>();
            foreach (KeyValuePair<int, byte[]> kv in items)
            {
                WriteOid(body, (ulong)kv.Key);
                WriteLength(body, (ulong)kv.Value.Length);
                body.AddRange(kv.Value);
            }
            List<byte> packet = new List<byte>(key);
            WriteLength(packet, (ulong)body.Count);
            packet.AddRange(body);
            return packet.ToArray();
        }
    }

    public unsafe partial struct XMetadFrame
    {
        /// <summary>
        /// Constructs the frame in place on zeroed memory (no data yet).
        /// </summary>
        internal XMetadFrame* MakeClone()
        {
            fixed (XMetadFrame* p = &this) return p;
        }

        internal sealed class Decoded
        {
            internal SortedDictionary<int, byte[]> Items;
        }

        /// <summary>
        /// Decodes the frame's bytes into the decoder's tag set; the frame keeps the tags it gave.
        /// </summary>
        internal bool decodeLocalSet(XUASLocalSetDecoder* decoder)
        {
            if (!XLocalSetDecoder.Decode((XLocalSetDecoder*)decoder, GetData()))
            {
                return false;
            }
            fixed (XMetadFrame* p = &this)
            {
                NativeHeap.State<Decoded>(p).Items = new SortedDictionary<int, byte[]>(XTagValueSet.Items(decoder->Base.LocalSet));
            }
            return true;
        }

        /// <summary>
        /// The tags the last decode gave (null before one).
        /// </summary>
        internal SortedDictionary<int, byte[]> DecodedItems()
        {
            fixed (XMetadFrame* p = &this) return NativeHeap.State<Decoded>(p).Items;
        }
    }

    /// <summary>
    /// The base of the local-set decoders: the tag set of the last packet decoded.
    /// </summary>
    public unsafe struct XLocalSetDecoder
    {
        public XTagValueSet* LocalSet;

        internal static XTagValueSet* GetLocalSet(XLocalSetDecoder* p)
        {
            return p->LocalSet;
        }

        internal static bool HasTagItem(XLocalSetDecoder* p, int tagID)
        {
            return XTagValueSet.Items(p->LocalSet).ContainsKey(tagID);
        }

        /// <summary>
        /// Reads the packet's tags into the set; false (and an empty set) when it is no local set.
        /// </summary>
        internal static bool Decode(XLocalSetDecoder* p, byte[] packet)
        {
            SortedDictionary<int, byte[]> items = LocalSetPacket.Parse(packet);
            XTagValueSet.Fill(p->LocalSet, items);
            return items != null;
        }

        internal static void Delete(XLocalSetDecoder* p)
        {
            NativeHeap.Free(p->LocalSet);
            NativeHeap.Free(p);
        }
    }

    public unsafe struct XUASLocalSetDecoder
    {
        public XLocalSetDecoder Base;
        public bool StrictChecksum;

        internal static XUASLocalSetDecoder* Construct(XUASLocalSetDecoder* p)
        {
            return Construct(p, true);
        }

        /// <summary>
        /// The packets here carry no checksum, so the strict choice is only kept.
        /// </summary>
        internal static XUASLocalSetDecoder* Construct(XUASLocalSetDecoder* p, bool bStrictChecksumKLV)
        {
            p->Base.LocalSet = XTagValueSet.New();
            p->StrictChecksum = bStrictChecksumKLV;
            return p;
        }
    }

    public unsafe struct XVMTILocalSetDecoder
    {
        public XLocalSetDecoder Base;
        public uint Width, Height;
        public double CenterLon, CenterLat;
        public ulong TimeStamp;

        internal static XVMTILocalSetDecoder* Construct(XVMTILocalSetDecoder* p)
        {
            p->Base.LocalSet = XTagValueSet.New();
            return p;
        }

        internal static void SetFrameSize(XVMTILocalSetDecoder* p, uint width, uint height)
        {
            p->Width = width;
            p->Height = height;
        }

        internal static void SetFrameCenter(XVMTILocalSetDecoder* p, double lon, double lat)
        {
            p->CenterLon = lon;
            p->CenterLat = lat;
        }

        internal static void SetTimeStamp(XVMTILocalSetDecoder* p, ulong time)
        {
            p->TimeStamp = time;
        }
    }

    /// <summary>
    /// The UAS local-set encoder: its tags, timestamp (tag 2) and frame sensor.
    /// </summary>
    public unsafe struct XUASLocalSetEncoder
    {
        public XTagValueSet* LocalSet;
        public int Version;
        public SM.XFrameSensor* Sensor;

        internal static XUASLocalSetEncoder* Construct(XUASLocalSetEncoder* p, int version)
        {
            p->LocalSet = XTagValueSet.New();
            p->Version = version;
            return p;
        }

        internal static void SetTimeStamp(XUASLocalSetEncoder* p, ulong time)
        {
            XTagValueSet.Items(p->LocalSet)[2] = LocalSetPacket.BigEndian(time);
        }

        /// <summary>
        /// Keeps the sensor; the positions it would give need the photogrammetry, not rebuilt here.
        /// </summary>
        internal static bool SetFrameSensor(XUASLocalSetEncoder* p, SM.XFrameSensor* sensor, bool setPositions, double centerHeight, double cornerHeight)
        {
            p->Sensor = sensor;
            return sensor != null;
        }

        internal static bool SetTagItem(XUASLocalSetEncoder* p, int tagID, byte[] data)
        {
            XTagValueSet.Items(p->LocalSet)[tagID] = data;
            return true;
        }

        internal static bool SetTagItemDouble(XUASLocalSetEncoder* p, int tagID, double value)
        {
            return SetTagItem(p, tagID, LocalSetPacket.BigEndian((ulong)BitConverter.DoubleToInt64Bits(value)));
        }

        internal static bool SetTagItemUInt64(XUASLocalSetEncoder* p, int tagID, ulong value)
        {
            return SetTagItem(p, tagID, LocalSetPacket.BigEndian(value));
        }

        internal static bool SetTagItemSInt64(XUASLocalSetEncoder* p, int tagID, long value)
        {
            return SetTagItem(p, tagID, LocalSetPacket.BigEndian((ulong)value));
        }

        internal static byte[] GetPacket(XUASLocalSetEncoder* p)
        {
            return LocalSetPacket.Build(LocalSetPacket.UasKey, XTagValueSet.Items(p->LocalSet));
        }

        internal static void Delete(XUASLocalSetEncoder* p)
        {
            NativeHeap.Free(p->LocalSet);
            NativeHeap.Free(p);
        }
    }

    /// <summary>
    /// The VMTI encoder keeps its timestamp, frame size and centre and the targets it is given.
    /// </summary>
    public unsafe struct XVMTILocalSetEncoder
    {
        public ulong TimeStamp;
        public uint Width, Height;
        public double CenterLon, CenterLat, CenterHeight;

        internal sealed class State
        {
            internal readonly List<IntPtr> Targets = new List<IntPtr>();
        }

        internal static XVMTILocalSetEncoder* Construct(XVMTILocalSetEncoder* p)
        {
            return p;
        }

        internal static void SetTimeStamp(XVMTILocalSetEncoder* p, ulong time)
        {
            p->TimeStamp = time;
        }

        internal static bool SetFrameSize(XVMTILocalSetEncoder* p, uint width, uint height, bool bSet)
        {
            p->Width = width;
            p->Height = height;
            return true;
        }

        internal static bool SetFrameCenter(XVMTILocalSetEncoder* p, double lon, double lat, double height)
        {
            p->CenterLon = lon;
            p->CenterLat = lat;
            p->CenterHeight = height;
            return true;
        }

        /// <summary>
        /// The targets (native blocks) become the encoder's, in place of those it held.
        /// </summary>
        internal static bool SetTargetSeries(XVMTILocalSetEncoder* p, List<IntPtr> targets)
        {
            ClearTargets(p);
            NativeHeap.State<State>(p).Targets.AddRange(targets);
            return true;
        }

        internal static List<IntPtr> Targets(XVMTILocalSetEncoder* p)
        {
            return NativeHeap.State<State>(p).Targets;
        }

        private static void ClearTargets(XVMTILocalSetEncoder* p)
        {
            foreach (IntPtr t in Targets(p))
            {
                NativeHeap.Free((void*)t);
            }
            Targets(p).Clear();
        }

        internal static void Delete(XVMTILocalSetEncoder* p)
        {
            ClearTargets(p);
            NativeHeap.Free(p);
        }
    }

    /// <summary>
    /// A target: its scalars here, its polygon (x, y pairs) and objects (the first is the main
    /// one; a null label is none) in its state.
    /// </summary>
    public unsafe struct XVTarget
    {
        public long PTS;
        public ulong TimeStamp;
        public ulong TargetID;
        public int CentroidX, CentroidY, TopLeftX, TopLeftY, BottomRightX, BottomRightY;
        public double Lat, Lon, Height;
        public bool SetBB, SetPolygon, SetPos, SetObject;

        internal sealed class Shape
        {
            internal int[] Polygon;
            internal ulong[] OntologyIDs;
            internal float[] Confidences;
            internal string[] Labels;
        }

        internal static Shape Of(XVTarget* p)
        {
            return NativeHeap.State<Shape>(p);
        }
    }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    public struct tagVTarget
    {
        public double X, Y;
    }

    /// <summary>
    /// An ontology pool: its ontology IRIs and entities (ontology IRI, entity IRI, label) by ID.
    /// </summary>
    public unsafe struct XOntologyPool
    {
        public long Reserved;

        internal sealed class State
        {
            internal string[] IRIs = new string[0];
            internal readonly Dictionary<ulong, string[]> Entities = new Dictionary<ulong, string[]>();
        }

        internal static State Of(XOntologyPool* p)
        {
            return NativeHeap.State<State>(p);
        }
    }

    /// <summary>
    /// Tag info of the UAS Datalink local set, for the platform and sensor tags the encoder writes.
    /// </summary>
    public unsafe struct XUASDatalinkLSInfo
    {
        public int Version;

        private static readonly Dictionary<int, XMetadItemTypeInfo> s_tags = new Dictionary<int, XMetadItemTypeInfo>
        {
            { 2, Info(eMetadValType.U64, 8, 0, ulong.MaxValue, eMetadUnit.US) },
            { 5, Info(eMetadValType.U16, 2, 0, 360, eMetadUnit.Degree) },
            { 6, Info(eMetadValType.S16, 2, -20, 20, eMetadUnit.Degree) },
            { 7, Info(eMetadValType.S16, 2, -50, 50, eMetadUnit.Degree) },
            { 13, Info(eMetadValType.S32, 4, -90, 90, eMetadUnit.Degree) },
            { 14, Info(eMetadValType.S32, 4, -180, 180, eMetadUnit.Degree) },
            { 15, Info(eMetadValType.U16, 2, -900, 19000, eMetadUnit.M) },
            { 16, Info(eMetadValType.U16, 2, 0, 180, eMetadUnit.Degree) },
            { 17, Info(eMetadValType.U16, 2, 0, 180, eMetadUnit.Degree) },
            { 18, Info(eMetadValType.U32, 4, 0, 360, eMetadUnit.Degree) },
            { 19, Info(eMetadValType.S32, 4, -180, 180, eMetadUnit.Degree) },
            { 20, Info(eMetadValType.U32, 4, 0, 360, eMetadUnit.Degree) },
        };

        private static XMetadItemTypeInfo Info(eMetadValType type, int maxLength, double min, double max, eMetadUnit unit)
        {
            return new XMetadItemTypeInfo { valType = type, maxLength = maxLength, min = min, max = max, unit = unit };
        }

        internal static XUASDatalinkLSInfo* Construct(XUASDatalinkLSInfo* p, int version)
        {
            p->Version = version;
            return p;
        }

        /// <summary>
        /// Tag 2 (precision time stamp) and tag 72 (event start time) hold times.
        /// </summary>
        internal bool isTimeStamp(int tagID)
        {
            return tagID == 2 || tagID == 72;
        }

        /// <summary>
        /// The tags the table holds.
        /// </summary>
        internal static IEnumerable<int> Tags
        {
            get { return s_tags.Keys; }
        }

        internal static bool GetItemTypeInfo(int tagID, out XMetadItemTypeInfo info)
        {
            return s_tags.TryGetValue(tagID, out info);
        }
    }

    /// <summary>
    /// A KLV tokenizer over a packet it is given (the caller keeps the bytes pinned).
    /// </summary>
    public unsafe struct XKLVTokenizer
    {
        public byte* Packet;
        public int Size;
        public int KeySize;
        public int DefaultKeySize;

        internal static XKLVTokenizer* Construct(XKLVTokenizer* p, int keySize)
        {
            p->DefaultKeySize = keySize;
            return p;
        }

        internal static void DeletingDestructor(XKLVTokenizer* p, uint flags)
        {
            NativeHeap.Free(p);
        }

        /// <summary>
        /// Takes the packet when it starts with a whole KLV.
        /// </summary>
        internal static bool SetPacket(XKLVTokenizer* p, byte* data, int size, int keySize, bool copy)
        {
            p->Packet = data;
            p->Size = size;
            p->KeySize = keySize;
            return GetNumberOfKLVTokens(p) > 0;
        }

        internal static bool SetPacket(XKLVTokenizer* p, byte* data, int size, bool copy)
        {
            return SetPacket(p, data, size, p->DefaultKeySize, copy);
        }

        /// <summary>
        /// The values of the whole KLVs from the start of the packet.
        /// </summary>
        private static List<byte[]> Values(XKLVTokenizer* p)
        {
            byte[] b = NativeHeap.Bytes(p->Packet, p->Size);
            List<byte[]> values = new List<byte[]>();
            int pos = 0, valuePos, size;
            while (pos < b.Length && (size = LocalSetPacket.KlvSize(b, pos, p->KeySize, out valuePos)) > 0)
            {
                byte[] v = new byte[pos + size - valuePos];
                Array.Copy(b, valuePos, v, 0, v.Length);
                values.Add(v);
                pos += size;
            }
            return values;
        }

        internal static int GetNumberOfKLVTokens(XKLVTokenizer* p)
        {
            return Values(p).Count;
        }

        /// <summary>
        /// No token is read out, so the tokenizer stays at the first one.
        /// </summary>
        internal static bool HasNextToken(XKLVTokenizer* p)
        {
            return GetNumberOfKLVTokens(p) > 0;
        }

        private static List<SortedDictionary<int, byte[]>> Sets(XKLVTokenizer* p)
        {
            List<SortedDictionary<int, byte[]>> sets = new List<SortedDictionary<int, byte[]>>();
            foreach (byte[] v in Values(p))
            {
                SortedDictionary<int, byte[]> items = LocalSetPacket.ReadItems(v, 0, v.Length);
                if (items != null)
                {
                    sets.Add(items);
                }
            }
            return sets;
        }

        /// <summary>
        /// The tag-length-value items of the KLVs that are local sets.
        /// </summary>
        internal static int GetNumberOfTLVTokens(XKLVTokenizer* p)
        {
            int n = 0;
            foreach (SortedDictionary<int, byte[]> items in Sets(p))
            {
                n += items.Count;
            }
            return n;
        }

        /// <summary>
        /// The VMTI target series items (tag 101) in those local sets.
        /// </summary>
        internal static int GetNumberOfSeriesTokens(XKLVTokenizer* p)
        {
            int n = 0;
            foreach (SortedDictionary<int, byte[]> items in Sets(p))
            {
                n += items.ContainsKey(101) ? 1 : 0;
            }
            return n;
        }
    }

    /// <summary>
    /// BER lengths and OIDs, the MISB linear mapping of an n-byte integer onto [min, max], and the
    /// IMAP (ST 1201) length.
    /// </summary>
    public static unsafe class XBERCodec
    {
        private static int Put(byte* buffer, int size, int offset, List<byte> b)
        {
            for (int i = 0; buffer != null && i < b.Count && offset + i < size; i++)
            {
                buffer[offset + i] = b[i];
            }
            return b.Count;
        }

        internal static int GetOIDEncodingBytes(byte* buffer, int size, int tagID, int offset)
        {
            List<byte> b = new List<byte>();
            LocalSetPacket.WriteOid(b, (ulong)tagID);
            return Put(buffer, size, offset, b);
        }

        internal static int GetLengthEncodingBytes(byte* buffer, int size, uint length, int offset)
        {
            List<byte> b = new List<byte>();
            LocalSetPacket.WriteLength(b, length);
            return Put(buffer, size, offset, b);
        }

        /// <summary>
        /// Unsigned: min + value (max - min) / (2^(8n) - 1); signed: the middle of [min, max] plus
        /// value (max - min) / (2^(8n) - 2).
        /// </summary>
        private static double Map(double min, double max, double value, double intRange)
        {
            return intRange % 2 == 1 ? min + value * (max - min) / intRange : (min + max) / 2 + value * (max - min) / intRange;
        }

        internal static double GetMappedValue(double min, double max, int value, double resolution) { return Map(min, max, value, 4294967294.0); }
        internal static double GetMappedValue(double min, double max, uint value, double resolution) { return Map(min, max, value, 4294967295.0); }
        internal static double GetMappedValue(double min, double max, short value, double resolution) { return Map(min, max, value, 65534.0); }
        internal static double GetMappedValue(double min, double max, ushort value, double resolution) { return Map(min, max, value, 65535.0); }
        internal static double GetMappedValue(double min, double max, sbyte value, double resolution) { return Map(min, max, value, 254.0); }
        internal static double GetMappedValue(double min, double max, byte value, double resolution) { return Map(min, max, value, 255.0); }

        /// <summary>
        /// Bits: ceil(log2(max - min)) - floor(log2(precision)) + 1, in whole bytes.
        /// </summary>
        internal static int IMAP_Length(double min, double max, double precision)
        {
            int bits = (int)Math.Ceiling(Math.Log(max - min, 2)) - (int)Math.Floor(Math.Log(precision, 2)) + 1;
            return (bits + 7) / 8;
        }
    }

    [StructLayout(LayoutKind.Sequential, Size = 648)]
    public struct XMpegTSAnalysis
    {
    }
}

internal unsafe partial class Module1
{
    internal static Elnovex.XDL.VD.XMpegTSAnalysis* ConstructMpegTSAnalysis(Elnovex.XDL.VD.XMpegTSAnalysis* p)
    {
        return p;
    }
}
