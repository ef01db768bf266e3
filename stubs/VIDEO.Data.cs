// Stand-in for the native metadata side of the video engine that part 014 wraps: tag-value sets
// (Elnovex.XDL.XTagValueSet, XTagValueBuffer), the MISB UAS Datalink and VMTI local-set encoders
// and decoders (VD.XUASLocalSetEncoder/Decoder, VD.XLocalSetDecoder, VD.XVMTILocalSetEncoder/
// Decoder), the UAS local-set tag info (VD.XUASDatalinkLSInfo), the KLV tokenizer, the BER codec,
// the ontology pool, targets (VD.XVTarget, VD.tagVTarget), the decode of a metadata frame
// (VD.XMetadFrame) and the MPEG-TS analysis block (Module1.ConstructMpegTSAnalysis).
// A tag-value set keeps each tag's bytes. The encoders give, and the decoders read, real local-set
// packets: MISB ST 0601 (UAS Datalink) and ST 0903 (VMTI), with BER lengths, BER-OID tags, the
// checksum item, integer-mapped reals and IMAPB (ST 1201) values, for the tags the tag info holds.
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
    /// Local-set packets (MISB ST 0601 and ST 0903): a 16-byte key, a BER length, then per item
    /// a BER-OID tag, a BER length and the bytes; the last item is the checksum (tag 1, 2 bytes).
    /// </summary>
    internal static unsafe class LocalSetPacket
    {
        internal static readonly byte[] UasKey = { 0x06, 0x0E, 0x2B, 0x34, 0x02, 0x0B, 0x01, 0x01, 0x0E, 0x01, 0x03, 0x01, 0x01, 0x00, 0x00, 0x00 };
        internal static readonly byte[] VmtiKey = { 0x06, 0x0E, 0x2B, 0x34, 0x02, 0x0B, 0x01, 0x01, 0x0E, 0x01, 0x03, 0x03, 0x06, 0x00, 0x00, 0x00 };

        /// <summary>
        /// The low n bytes of v, big-endian.
        /// </summary>
        internal static byte[] BigEndian(ulong v, int n)
        {
            byte[] b = new byte[n];
            for (int i = n - 1; i >= 0; i--, v >>= 8)
            {
                b[i] = (byte)v;
            }
            return b;
        }

        /// <summary>
        /// v in as few bytes as hold it (at least one).
        /// </summary>
        internal static byte[] UInt(ulong v)
        {
            int n = 1;
            while (n < 8 && (v >> (8 * n)) > 0)
            {
                n++;
            }
            return BigEndian(v, n);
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
        /// The checksum of the first n bytes: ST 0601's running 16-bit sum (each byte at an even
        /// index in the high byte), or the CRC-16-CCITT of ST 0903 (crc).
        /// </summary>
        internal static ushort Checksum(byte[] b, int n, bool crc)
        {
            int sum = crc ? 0xFFFF : 0;
            for (int i = 0; i < n; i++)
            {
                if (!crc)
                {
                    sum += b[i] << (8 * ((i + 1) % 2));
                    continue;
                }
                sum ^= b[i] << 8;
                for (int k = 0; k < 8; k++)
                {
                    sum = (sum & 0x8000) != 0 ? (sum << 1) ^ 0x1021 : sum << 1;
                }
            }
            return (ushort)sum;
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
        /// The items of a local-set packet with the key, or null when it is not one, an item runs
        /// past its end or (checkChecksum) its checksum item does not match.
        /// </summary>
        internal static SortedDictionary<int, byte[]> Parse(byte[] packet, byte[] key, bool crc, bool checkChecksum)
        {
            int valuePos = 0;
            int size = packet != null && packet.Length >= key.Length && Equal(packet, key) ? KlvSize(packet, 0, key.Length, out valuePos) : -1;
            SortedDictionary<int, byte[]> items = size < 0 ? null : ReadItems(packet, valuePos, size);
            byte[] sum;
            if (items != null && checkChecksum && items.TryGetValue(1, out sum) && (sum.Length != 2 || FromBigEndian(sum) != Checksum(packet, size - 2, crc)))
            {
                return null;
            }
            return items;
        }

        private static bool Equal(byte[] packet, byte[] key)
        {
            for (int i = 0; i < key.Length; i++)
            {
                if (packet[i] != key[i])
                {
                    return false;
                }
            }
            return true;
        }

        internal static void WriteItems(List<byte> b, IDictionary<int, byte[]> items)
        {
            foreach (KeyValuePair<int, byte[]> kv in items)
            {
                WriteOid(b, (ulong)kv.Key);
                WriteLength(b, (ulong)kv.Value.Length);
                b.AddRange(kv.Value);
            }
        }

        /// <summary>
        /// A packet of the items (tag 2, the time stamp, first) closed by its checksum item.
        /// </summary>
        internal static byte[] Build(byte[] key, SortedDictionary<int, byte[]> items, bool crc)
        {
            List<byte> body = new List<byte>();
            items.Remove(1);
            WriteItems(body, items);
            body.Add(1);
            body.Add(2);
            List<byte> packet = new List<byte>(key);
            WriteLength(packet, (ulong)body.Count + 2);
            packet.AddRange(body);
            packet.AddRange(BigEndian(Checksum(packet.ToArray(), packet.Count, crc), 2));
            return packet.ToArray();
        }

        internal static byte[] Part(byte[] b, int start, int n)
        {
            byte[] part = new byte[n];
            Array.Copy(b, start, part, 0, n);
            return part;
        }

        /// <summary>
        /// The UTF-8 text of an item, or null.
        /// </summary>
        internal static string Text(SortedDictionary<int, byte[]> items, int tag)
        {
            byte[] v;
            return items.TryGetValue(tag, out v) ? System.Text.Encoding.UTF8.GetString(v) : null;
        }

        /// <summary>
        /// A series: each element with its BER length before it.
        /// </summary>
        internal static byte[] Series(List<byte[]> elements)
        {
            List<byte> b = new List<byte>();
            foreach (byte[] e in elements)
            {
                WriteLength(b, (ulong)e.Length);
                b.AddRange(e);
            }
            return b.ToArray();
        }

        /// <summary>
        /// The elements of a series, up to one that runs past its end.
        /// </summary>
        internal static List<byte[]> ReadSeries(byte[] b)
        {
            List<byte[]> elements = new List<byte[]>();
            int pos = 0;
            long len;
            while ((len = ReadLength(b, ref pos, b.Length)) >= 0 && pos + len <= b.Length)
            {
                elements.Add(Part(b, pos, (int)len));
                pos += (int)len;
            }
            return elements;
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
            SortedDictionary<int, byte[]> items = LocalSetPacket.Parse(GetData(), LocalSetPacket.UasKey, false, decoder->StrictChecksum);
            if (!XLocalSetDecoder.Decode((XLocalSetDecoder*)decoder, items))
            {
                return false;
            }
            XUASLocalSetDecoder.ReadOntologies(decoder, items);
            fixed (XMetadFrame* p = &this)
            {
                NativeHeap.State<Decoded>(p).Items = items;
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
        /// Takes the items of a packet (Parse) as the set; false (and an empty set) for none.
        /// </summary>
        internal static bool Decode(XLocalSetDecoder* p, SortedDictionary<int, byte[]> items)
        {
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
        public XOntologyPool* Ontology;

        internal static XUASLocalSetDecoder* Construct(XUASLocalSetDecoder* p)
        {
            return Construct(p, true);
        }

        /// <summary>
        /// Strict: a packet whose checksum item does not match is refused.
        /// </summary>
        internal static XUASLocalSetDecoder* Construct(XUASLocalSetDecoder* p, bool bStrictChecksumKLV)
        {
            p->Base.LocalSet = XTagValueSet.New();
            p->StrictChecksum = bStrictChecksumKLV;
            p->Ontology = (XOntologyPool*)NativeHeap.Allocate((ulong)sizeof(XOntologyPool));
            return p;
        }

        /// <summary>
        /// Adds the ontologies of an embedded VMTI local set (tag 74) to the pool: each item of
        /// its ontology series (VMTI tag 103) gives an entity by its ID (1), with its ontology
        /// IRI (3) and class (4).
        /// </summary>
        internal static void ReadOntologies(XUASLocalSetDecoder* p, SortedDictionary<int, byte[]> items)
        {
            byte[] v;
            SortedDictionary<int, byte[]> vmti = items.TryGetValue(74, out v) ? LocalSetPacket.ReadItems(v, 0, v.Length) : null;
            XOntologyPool.State pool = XOntologyPool.Of(p->Ontology);
            foreach (byte[] e in vmti != null && vmti.TryGetValue(103, out v) ? LocalSetPacket.ReadSeries(v) : new List<byte[]>())
            {
                SortedDictionary<int, byte[]> o = LocalSetPacket.ReadItems(e, 0, e.Length);
                if (o == null || !o.TryGetValue(1, out v))
                {
                    continue;
                }
                string[] entity = { LocalSetPacket.Text(o, 3), LocalSetPacket.Text(o, 4), null };
                pool.Entities[LocalSetPacket.FromBigEndian(v)] = entity;
                if (entity[0] != null && Array.IndexOf(pool.IRIs, entity[0]) < 0)
                {
                    pool.IRIs = new List<string>(pool.IRIs) { entity[0] }.ToArray();
                }
            }
        }

        internal static XOntologyPool* GetOntology(XUASLocalSetDecoder* p)
        {
            return p->Ontology;
        }

        internal static void Delete(XUASLocalSetDecoder* p)
        {
            NativeHeap.Free(p->Ontology);
            XLocalSetDecoder.Delete(&p->Base);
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
            p->TimeStamp = ulong.MaxValue;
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

        /// <summary>
        /// The targets of the last packet decoded (native blocks the decoder owns).
        /// </summary>
        internal static List<IntPtr> Targets(XVMTILocalSetDecoder* p)
        {
            return NativeHeap.State<List<IntPtr>>(p);
        }

        /// <summary>
        /// Reads a VMTI packet (its checksum checked): its items into the set, its target series
        /// (tag 101) into targets. Pixel numbers need the frame width, the packet's (tag 8) or the
        /// one set; location offsets are from the frame centre set; each target gets the packet's
        /// time stamp (tag 2) or the one set.
        /// </summary>
        internal static bool Decode(XVMTILocalSetDecoder* p, byte[] packet)
        {
            SortedDictionary<int, byte[]> items = LocalSetPacket.Parse(packet, LocalSetPacket.VmtiKey, true, true);
            List<IntPtr> targets = Targets(p);
            XVMTILocalSetEncoder.Free(targets);
            targets.AddRange(ReadTargets(items, p->Width, p->CenterLon, p->CenterLat, p->TimeStamp));
            return XLocalSetDecoder.Decode(&p->Base, items);
        }

        /// <summary>
        /// The targets (native blocks the caller frees) of a VMTI set's target series (tag 101),
        /// none for a null set; the set's frame width (tag 8) and time stamp (tag 2) go before
        /// those given.
        /// </summary>
        internal static List<IntPtr> ReadTargets(SortedDictionary<int, byte[]> items, uint width, double centerLon, double centerLat, ulong time)
        {
            List<IntPtr> targets = new List<IntPtr>();
            byte[] series, v;
            if (items != null && items.TryGetValue(101, out series))
            {
                width = items.TryGetValue(8, out v) ? (uint)LocalSetPacket.FromBigEndian(v) : width;
                time = items.TryGetValue(2, out v) ? LocalSetPacket.FromBigEndian(v) : time;
                foreach (byte[] pack in LocalSetPacket.ReadSeries(series))
                {
                    targets.Add((IntPtr)XVTarget.Decode(pack, width, centerLon, centerLat, time));
                }
            }
            return targets;
        }

        /// <summary>
        /// The VMTI set of a data frame: the first VMTI packet among its KLVs, or the set embedded
        /// (tag 74) in a UAS one; null for none or one whose checksum does not match.
        /// </summary>
        internal static SortedDictionary<int, byte[]> FrameItems(byte[] data)
        {
            int valuePos, size;
            for (int pos = 0; data != null && pos < data.Length && (size = LocalSetPacket.KlvSize(data, pos, 16, out valuePos)) > 0; pos += size)
            {
                byte[] packet = LocalSetPacket.Part(data, pos, size), v;
                SortedDictionary<int, byte[]> items = LocalSetPacket.Parse(packet, LocalSetPacket.VmtiKey, true, true);
                SortedDictionary<int, byte[]> uas = LocalSetPacket.Parse(packet, LocalSetPacket.UasKey, false, true);
                if (items != null || (uas != null && uas.TryGetValue(74, out v) && (items = LocalSetPacket.ReadItems(v, 0, v.Length)) != null))
                {
                    return items;
                }
            }
            return null;
        }

        internal static void Delete(XVMTILocalSetDecoder* p)
        {
            XVMTILocalSetEncoder.Free(Targets(p));
            XLocalSetDecoder.Delete(&p->Base);
        }
    }

    /// <summary>
    /// The UAS local-set encoder: its tags, timestamp (tag 2) and version (tag 65).
    /// Numbers are coded as the tag info says (XUASDatalinkLSInfo.EncodeNumber).
    /// </summary>
    public unsafe struct XUASLocalSetEncoder
    {
        public XTagValueSet* LocalSet;
        public int Version;

        internal static XUASLocalSetEncoder* Construct(XUASLocalSetEncoder* p, int version)
        {
            p->LocalSet = XTagValueSet.New();
            p->Version = version;
            return p;
        }

        internal static void SetTimeStamp(XUASLocalSetEncoder* p, ulong time)
        {
            XTagValueSet.Items(p->LocalSet)[2] = LocalSetPacket.BigEndian(time, 8);
        }

        /// <summary>
        /// False: the frame sensor is opaque without the native sensor model, so it gives no values.
        /// </summary>
        internal static bool SetFrameSensor(XUASLocalSetEncoder* p, SM.XFrameSensor* sensor, bool setPositions, double centerHeight, double cornerHeight)
        {
            return false;
        }

        internal static bool SetTagItem(XUASLocalSetEncoder* p, int tagID, byte[] data)
        {
            XTagValueSet.Items(p->LocalSet)[tagID] = (byte[])data.Clone();
            return true;
        }

        /// <summary>
        /// False (nothing set) for a tag that holds no number or a value outside its range.
        /// </summary>
        private static bool SetNumber(XUASLocalSetEncoder* p, int tagID, double value, ulong integer)
        {
            byte[] data = XUASDatalinkLSInfo.EncodeNumber(tagID, value, integer);
            return data != null && SetTagItem(p, tagID, data);
        }

        internal static bool SetTagItemDouble(XUASLocalSetEncoder* p, int tagID, double value)
        {
            return SetNumber(p, tagID, value, (ulong)(long)Math.Round(value));
        }

        internal static bool SetTagItemUInt64(XUASLocalSetEncoder* p, int tagID, ulong value)
        {
            return SetNumber(p, tagID, value, value);
        }

        internal static bool SetTagItemSInt64(XUASLocalSetEncoder* p, int tagID, long value)
        {
            return SetNumber(p, tagID, value, (ulong)value);
        }

        internal static byte[] GetPacket(XUASLocalSetEncoder* p)
        {
            SortedDictionary<int, byte[]> items = new SortedDictionary<int, byte[]>(XTagValueSet.Items(p->LocalSet));
            items[65] = LocalSetPacket.BigEndian((ulong)p->Version, 1);
            return LocalSetPacket.Build(LocalSetPacket.UasKey, items, false);
        }

        internal static void Delete(XUASLocalSetEncoder* p)
        {
            NativeHeap.Free(p->LocalSet);
            NativeHeap.Free(p);
        }
    }

    /// <summary>
    /// The VMTI encoder keeps its timestamp, frame size and centre and the targets it is given,
    /// and gives them as a VMTI local set (ST 0903): time stamp (2), frame width and height (8, 9)
    /// and the target series (101).
    /// </summary>
    public unsafe struct XVMTILocalSetEncoder
    {
        public ulong TimeStamp;
        public uint Width, Height;
        public double CenterLon, CenterLat, CenterHeight;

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
            Free(Targets(p));
            Targets(p).AddRange(targets);
            return true;
        }

        internal static List<IntPtr> Targets(XVMTILocalSetEncoder* p)
        {
            return NativeHeap.State<List<IntPtr>>(p);
        }

        /// <summary>
        /// Frees the targets (native blocks) and empties the list.
        /// </summary>
        internal static void Free(List<IntPtr> targets)
        {
            foreach (IntPtr t in targets)
            {
                NativeHeap.Free((void*)t);
            }
            targets.Clear();
        }

        internal static byte[] GetPacket(XVMTILocalSetEncoder* p)
        {
            SortedDictionary<int, byte[]> items = new SortedDictionary<int, byte[]>();
            if (p->TimeStamp != 0)
            {
                items[2] = LocalSetPacket.BigEndian(p->TimeStamp, 8);
            }
            if (p->Width != 0)
            {
                items[8] = LocalSetPacket.UInt(p->Width);
                items[9] = LocalSetPacket.UInt(p->Height);
            }
            List<byte[]> packs = new List<byte[]>();
            foreach (IntPtr t in Targets(p))
            {
                packs.Add(XVTarget.Encode((XVTarget*)t, p->Width, p->CenterLon, p->CenterLat));
            }
            if (packs.Count > 0)
            {
                items[101] = LocalSetPacket.Series(packs);
            }
            return LocalSetPacket.Build(LocalSetPacket.VmtiKey, items, true);
        }

        internal static void Delete(XVMTILocalSetEncoder* p)
        {
            Free(Targets(p));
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

        /// <summary>
        /// A VTarget pack (ST 0903): the target ID (BER-OID), then centroid, top-left and
        /// bottom-right pixel numbers (1-3, row-major from 1; they need the frame width), the
        /// location as offsets from the frame centre (10, 11) and height (12), or in full when
        /// it is further than the offsets reach (17), the polygon's pixel numbers in a VMask (101)
        /// and the objects as a VObject series (107: class label 2, ontology ID 3, confidence 4).
        /// </summary>
        internal static byte[] Encode(XVTarget* t, uint width, double centerLon, double centerLat)
        {
            SortedDictionary<int, byte[]> items = new SortedDictionary<int, byte[]>();
            Shape shape = Of(t);
            if (width > 0 && t->CentroidX >= 0 && t->CentroidY >= 0)
            {
                items[1] = LocalSetPacket.UInt(Pixel(t->CentroidX, t->CentroidY, width));
            }
            if (width > 0 && t->SetBB)
            {
                items[2] = LocalSetPacket.UInt(Pixel(t->TopLeftX, t->TopLeftY, width));
                items[3] = LocalSetPacket.UInt(Pixel(t->BottomRightX, t->BottomRightY, width));
            }
            if (t->SetPos && Math.Abs(t->Lat - centerLat) < 19.2 && Math.Abs(t->Lon - centerLon) < 19.2)
            {
                items[10] = XBERCodec.Imap(-19.2, 19.2, 3, t->Lat - centerLat);
                items[11] = XBERCodec.Imap(-19.2, 19.2, 3, t->Lon - centerLon);
                items[12] = XBERCodec.Imap(-900, 19000, 2, t->Height);
            }
            else if (t->SetPos)
            {
                List<byte> location = new List<byte>(XBERCodec.Imap(-90, 90, 4, t->Lat));
                location.AddRange(XBERCodec.Imap(-180, 180, 4, t->Lon));
                location.AddRange(XBERCodec.Imap(-900, 19000, 2, t->Height));
                items[17] = location.ToArray();
            }
            if (width > 0 && t->SetPolygon)
            {
                List<byte> polygon = new List<byte>();
                for (int i = 0; i + 1 < shape.Polygon.Length; i += 2)
                {
                    LocalSetPacket.WriteOid(polygon, Pixel(shape.Polygon[i], shape.Polygon[i + 1], width));
                }
                List<byte> mask = new List<byte>();
                LocalSetPacket.WriteItems(mask, new SortedDictionary<int, byte[]> { { 1, polygon.ToArray() } });
                items[101] = mask.ToArray();
            }
            List<byte[]> objects = new List<byte[]>();
            for (int i = 0; t->SetObject && i < shape.OntologyIDs.Length; i++)
            {
                SortedDictionary<int, byte[]> o = new SortedDictionary<int, byte[]>();
                if (shape.Labels[i] != null)
                {
                    o[2] = System.Text.Encoding.UTF8.GetBytes(shape.Labels[i]);
                }
                o[3] = LocalSetPacket.UInt(shape.OntologyIDs[i]);
                o[4] = XBERCodec.Imap(0, 100, 2, shape.Confidences[i]);
                List<byte> b = new List<byte>();
                LocalSetPacket.WriteItems(b, o);
                objects.Add(b.ToArray());
            }
            if (objects.Count > 0)
            {
                items[107] = LocalSetPacket.Series(objects);
            }
            List<byte> pack = new List<byte>();
            LocalSetPacket.WriteOid(pack, t->TargetID);
            LocalSetPacket.WriteItems(pack, items);
            return pack.ToArray();
        }

        private static ulong Pixel(int x, int y, uint width)
        {
            return (ulong)y * width + (ulong)x + 1;
        }

        /// <summary>
        /// A target (native block) from a VTarget pack (see Encode); what the pack lacks or the
        /// frame width can't place stays unset.
        /// </summary>
        internal static XVTarget* Decode(byte[] pack, uint width, double centerLon, double centerLat, ulong time)
        {
            XVTarget* t = (XVTarget*)NativeHeap.Allocate((ulong)sizeof(XVTarget));
            Shape shape = Of(t);
            int pos = 0;
            long id = LocalSetPacket.ReadOid(pack, ref pos, pack.Length);
            SortedDictionary<int, byte[]> items = LocalSetPacket.ReadItems(pack, pos, pack.Length) ?? new SortedDictionary<int, byte[]>();
            t->PTS = long.MinValue;
            t->TimeStamp = time;
            t->TargetID = (ulong)Math.Max(id, 0);
            t->CentroidX = t->CentroidY = -1;
            byte[] v, v2;
            if (width > 0 && items.TryGetValue(1, out v))
            {
                Place(LocalSetPacket.FromBigEndian(v), width, out t->CentroidX, out t->CentroidY);
            }
            if (width > 0 && items.TryGetValue(2, out v) && items.TryGetValue(3, out v2))
            {
                t->SetBB = true;
                Place(LocalSetPacket.FromBigEndian(v), width, out t->TopLeftX, out t->TopLeftY);
                Place(LocalSetPacket.FromBigEndian(v2), width, out t->BottomRightX, out t->BottomRightY);
            }
            if (items.TryGetValue(10, out v) && items.TryGetValue(11, out v2))
            {
                t->SetPos = true;
                t->Lat = centerLat + XBERCodec.ImapReverse(-19.2, 19.2, v);
                t->Lon = centerLon + XBERCodec.ImapReverse(-19.2, 19.2, v2);
                t->Height = items.TryGetValue(12, out v) ? XBERCodec.ImapReverse(-900, 19000, v) : 0;
            }
            else if (items.TryGetValue(17, out v) && v.Length == 10)
            {
                t->SetPos = true;
                t->Lat = XBERCodec.ImapReverse(-90, 90, LocalSetPacket.Part(v, 0, 4));
                t->Lon = XBERCodec.ImapReverse(-180, 180, LocalSetPacket.Part(v, 4, 4));
                t->Height = XBERCodec.ImapReverse(-900, 19000, LocalSetPacket.Part(v, 8, 2));
            }
            SortedDictionary<int, byte[]> mask = width > 0 && items.TryGetValue(101, out v) ? LocalSetPacket.ReadItems(v, 0, v.Length) : null;
            if (mask != null && mask.TryGetValue(1, out v))
            {
                List<int> polygon = new List<int>();
                for (int p = 0; p < v.Length;)
                {
                    int x, y;
                    Place((ulong)LocalSetPacket.ReadOid(v, ref p, v.Length), width, out x, out y);
                    polygon.Add(x);
                    polygon.Add(y);
                }
                shape.Polygon = polygon.ToArray();
                t->SetPolygon = true;
            }
            List<byte[]> objects = items.TryGetValue(107, out v) ? LocalSetPacket.ReadSeries(v) : new List<byte[]>();
            shape.OntologyIDs = new ulong[objects.Count];
            shape.Confidences = new float[objects.Count];
            shape.Labels = new string[objects.Count];
            for (int i = 0; i < objects.Count; i++)
            {
                SortedDictionary<int, byte[]> o = LocalSetPacket.ReadItems(objects[i], 0, objects[i].Length) ?? new SortedDictionary<int, byte[]>();
                shape.Labels[i] = LocalSetPacket.Text(o, 2);
                shape.OntologyIDs[i] = o.TryGetValue(3, out v) ? LocalSetPacket.FromBigEndian(v) : 0;
                shape.Confidences[i] = o.TryGetValue(4, out v) ? (float)XBERCodec.ImapReverse(0, 100, v) : 0;
            }
            t->SetObject = objects.Count > 0;
            return t;
        }

        private static void Place(ulong pixel, uint width, out int x, out int y)
        {
            x = (int)((pixel - 1) % width);
            y = (int)((pixel - 1) / width);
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
    /// Tag info of the UAS Datalink local set (ST 0601) for the tags the library reads and writes:
    /// checksum, time stamp, image source sensor, platform and sensor attitude and position, field
    /// of view, slant range, target width, frame centre, corners and version. A Real16/Real32 tag
    /// holds a real mapped onto [min, max] by a 2/4-byte integer, signed when the range is
    /// symmetric; an integer tag holds its value in maxLength bytes.
    /// </summary>
    public unsafe struct XUASDatalinkLSInfo
    {
        public int Version;

        private static readonly Dictionary<int, XMetadItemTypeInfo> s_tags = Table();

        private static Dictionary<int, XMetadItemTypeInfo> Table()
        {
            Dictionary<int, XMetadItemTypeInfo> tags = new Dictionary<int, XMetadItemTypeInfo>
            {
                { 1, Info(eMetadValType.U16, 2, 0, ushort.MaxValue, eMetadUnit.None) },
                { 2, Info(eMetadValType.U64, 8, 0, ulong.MaxValue, eMetadUnit.US) },
                { 5, Info(eMetadValType.Real16, 2, 0, 360, eMetadUnit.Degree) },
                { 6, Info(eMetadValType.Real16, 2, -20, 20, eMetadUnit.Degree) },
                { 7, Info(eMetadValType.Real16, 2, -50, 50, eMetadUnit.Degree) },
                { 11, Info(eMetadValType.UTF8, 127, 0, 0, eMetadUnit.None) },
                { 13, Info(eMetadValType.Real32, 4, -90, 90, eMetadUnit.Degree) },
                { 14, Info(eMetadValType.Real32, 4, -180, 180, eMetadUnit.Degree) },
                { 15, Info(eMetadValType.Real16, 2, -900, 19000, eMetadUnit.M) },
                { 16, Info(eMetadValType.Real16, 2, 0, 180, eMetadUnit.Degree) },
                { 17, Info(eMetadValType.Real16, 2, 0, 180, eMetadUnit.Degree) },
                { 18, Info(eMetadValType.Real32, 4, 0, 360, eMetadUnit.Degree) },
                { 19, Info(eMetadValType.Real32, 4, -180, 180, eMetadUnit.Degree) },
                { 20, Info(eMetadValType.Real32, 4, 0, 360, eMetadUnit.Degree) },
                { 21, Info(eMetadValType.Real32, 4, 0, 5000000, eMetadUnit.M) },
                { 22, Info(eMetadValType.Real16, 2, 0, 10000, eMetadUnit.M) },
                { 23, Info(eMetadValType.Real32, 4, -90, 90, eMetadUnit.Degree) },
                { 24, Info(eMetadValType.Real32, 4, -180, 180, eMetadUnit.Degree) },
                { 25, Info(eMetadValType.Real16, 2, -900, 19000, eMetadUnit.M) },
                { 65, Info(eMetadValType.U8, 1, 0, byte.MaxValue, eMetadUnit.None) },
                { 74, Info(eMetadValType.Unknown, -1, 0, 0, eMetadUnit.None) },
            };
            for (int tag = 26; tag <= 33; tag++)
            {
                // Corner latitude and longitude offsets from the frame centre, point 1 to 4.
                tags[tag] = Info(eMetadValType.Real16, 2, -0.075, 0.075, eMetadUnit.Degree);
            }
            for (int tag = 82; tag <= 89; tag++)
            {
                // Corner latitude (even tags) and longitude, point 1 to 4.
                tags[tag] = tag % 2 == 0 ? tags[13] : tags[14];
            }
            return tags;
        }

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

        /// <summary>
        /// The bytes of a number for the tag: value mapped for a real tag, integer for an
        /// integer one; null for a tag that holds no number or a value outside its range.
        /// </summary>
        internal static byte[] EncodeNumber(int tagID, double value, ulong integer)
        {
            XMetadItemTypeInfo info;
            bool known = GetItemTypeInfo(tagID, out info);
            if (info.min == 0 && info.max == 360)
            {
                // A full-circle angle: -30 is 330.
                value = (value % 360 + 360) % 360;
            }
            if (!known || !XUASDatalinkLocalSetInfo.IsNumeric(info.valType) || !(value >= info.min && value <= info.max))
            {
                return null;
            }
            bool real = XUASDatalinkLocalSetInfo.IsReal(info.valType);
            return LocalSetPacket.BigEndian(real ? XBERCodec.Unmap(info.min, info.max, value, info.maxLength) : integer, info.maxLength);
        }

        /// <summary>
        /// The number the tag's bytes hold, or null for a tag that holds no number or for the
        /// error value.
        /// </summary>
        internal static double? DecodeNumber(int tagID, byte[] b)
        {
            XMetadItemTypeInfo info;
            if (b == null || b.Length == 0 || b.Length > 8 || !GetItemTypeInfo(tagID, out info) || !XUASDatalinkLocalSetInfo.IsNumeric(info.valType))
            {
                return null;
            }
            ulong raw = LocalSetPacket.FromBigEndian(b);
            int shift = 64 - 8 * b.Length;
            if (XUASDatalinkLocalSetInfo.IsReal(info.valType))
            {
                return XBERCodec.Mapped(info.min, info.max, raw, b.Length);
            }
            return info.valType <= eMetadValType.S64 ? (long)(raw << shift) >> shift : (double)raw;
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
        /// The n-byte integer (1, 2 or 4 bytes) that Map turns into value: signed when the range
        /// is symmetric.
        /// </summary>
        internal static ulong Unmap(double min, double max, double value, int n)
        {
            bool signed = min == -max;
            double intRange = Math.Pow(2, 8 * n) - (signed ? 2 : 1);
            double raw = Math.Round((value - (signed ? 0 : min)) * intRange / (max - min));
            return signed ? (ulong)(long)raw : (ulong)raw;
        }

        /// <summary>
        /// The value an n-byte integer maps onto [min, max] (null for another size, or for a
        /// signed integer's lowest value, reserved for "error").
        /// </summary>
        internal static double? Mapped(double min, double max, ulong raw, int n)
        {
            bool signed = min == -max;
            if (signed && raw == 1UL << (8 * n - 1))
            {
                return null;
            }
            switch (n)
            {
                case 1: return signed ? GetMappedValue(min, max, (sbyte)raw, 0) : GetMappedValue(min, max, (byte)raw, 0);
                case 2: return signed ? GetMappedValue(min, max, (short)raw, 0) : GetMappedValue(min, max, (ushort)raw, 0);
                case 4: return signed ? GetMappedValue(min, max, (int)raw, 0) : GetMappedValue(min, max, (uint)raw, 0);
                default: return null;
            }
        }

        /// <summary>
        /// IMAPB (ST 1201): x in [min, max] as an n-byte integer, scaled by a power of two so
        /// that the range fills the bytes, with zero kept exact where the range holds it.
        /// </summary>
        internal static byte[] Imap(double min, double max, int n, double x)
        {
            double scale, zero;
            ImapScale(min, max, n, out scale, out zero);
            return LocalSetPacket.BigEndian((ulong)Math.Floor(scale * (x - min) + zero), n);
        }

        internal static double ImapReverse(double min, double max, byte[] y)
        {
            double scale, zero;
            ImapScale(min, max, y.Length, out scale, out zero);
            return (LocalSetPacket.FromBigEndian(y) - zero) / scale + min;
        }

        private static void ImapScale(double min, double max, int n, out double scale, out double zero)
        {
            scale = Math.Pow(2, 8 * n - 1 - Math.Ceiling(Math.Log(max - min, 2)));
            zero = min < 0 && max > 0 ? scale * min - Math.Floor(scale * min) : 0;
        }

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
