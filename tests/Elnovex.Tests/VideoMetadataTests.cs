/*
 * Tests cover the KLV metadata codec: UAS Datalink and VMTI local sets, the tokenizer, BER sizes
 * and mapped values, and tag type information. Most tests build packets with encoders, and
 * PlayedBack records them as data frames and plays the recording through an NXImageLayerVideo so
 * that the packets are decoded from what the layer delivers. UasPacket gives a packet with one tag
 * and a fixed timestamp. VMTI packets are built either with XVMTILocalSetEncoder or by hand from
 * bytes, and the tokenizer and BER checks call their static or instance methods directly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using Elnovex.NXDL;
using Elnovex.NXDL.NGR;
using Elnovex.NXDL.NXVideo;
using Xunit;

namespace Elnovex.Tests
{
    /// <summary>
    /// Part 014's metadata codec: UAS Datalink and VMTI local sets, the KLV tokenizer, BER and tag
    /// information.
    /// </summary>
    public class VideoMetadataTests : VideoTestBase
    {
        /// <summary>
        /// The metadata frames a recording of one video frame per packet, each followed by the
        /// packet as its data frame, plays back with.
        /// </summary>
        private unsafe List<XFrameMetad> PlayedBack(params byte[][] packets)
        {
            // Every packet goes into the same file after its own copy of the red video frame, so
            // played[k] holds packets[k].
            string path = Path.Combine(m_dir, "klv.ts");
            XFrameCaptureBuffer capture = Frame((x, y) => Color.Red);
            using (XVideoEncoder encoder = new XVideoEncoder(null))
            {
                Assert.True(encoder.Open(path));
                foreach (byte[] packet in packets)
                {
                    Assert.True(encoder.EncodeVideoFrame(capture, false));
                    Assert.True(encoder.EncodeDataFrame(packet, true));
                }
            }
            capture.Release();
            List<XFrameMetad> played = new List<XFrameMetad>();
            NXImageLayerVideo layer = Own(new NXImageLayerVideo());
            // Each rendered frame's metadata is cloned into the list, one entry per packet.
            layer.OnRenderFrame += (sender, picture, sensor, metad, buffer) => played.Add(Own(metad.MakeClone()));
            XVideoChannel channel = Open(path);
            layer.SetVideoChannel(channel);
            while (channel.NextFrame())
            {
            }
            return played;
        }

        /// <summary>
        /// 1577836800000000 µs since 1970 is 2020-01-01 00:00 UTC, the same value VideoDataTests
        /// reads back. The packet is built only if the encoder accepts the tag's value.
        /// </summary>
        private static byte[] UasPacket(int tagID, object value)
        {
            using (XUASLocalSetEncoder encoder = new XUASLocalSetEncoder())
            {
                encoder.SetTimeStamp(1577836800000000);
                Assert.True(encoder.SetTagItemDefined(tagID, value));
                return encoder.GetPacket();
            }
        }

        [Fact]
        public void WrongChecksumIsRefusedOnlyByAStrictDecoder()
        {
            byte[] packet = UasPacket(5, 90.0);
            // The high byte of the heading (tag 5, before the version and checksum items).
            packet[packet.Length - 9] ^= 0x40;
            List<XFrameMetad> played;
            using (XVMTILocalSetEncoder vmti = new XVMTILocalSetEncoder())
            {
                played = PlayedBack(packet, vmti.GetPacket());
            }
            // lenient is a clone of the played metadata, so both decoders work on the same packet.
            // other is the VMTI packet.
            XFrameMetad strict = played[0], lenient = strict.MakeClone(), other = played[1];

            using (XUASLocalSetDecoder decoder = new XUASLocalSetDecoder(true))
            {
                Assert.False(decoder.Decode(ref strict));
                // A failed strict decode leaves Decoded false.
                Assert.False(strict.Decoded);
            }
            using (XUASLocalSetDecoder decoder = new XUASLocalSetDecoder(false))
            {
                Assert.True(decoder.Decode(ref lenient));
                Assert.True(decoder.HasTagItem(5));
                // The lenient decoder keeps the corrupted heading, which no longer rounds to 90.0
                // at 2 decimal places.
                Assert.NotEqual(90.0, lenient.PlatformHeading.deg, 2);
                // Another local set's key.
                Assert.False(decoder.Decode(ref other));
            }
            lenient.Dispose();
        }

        /// <summary>
        /// The ontology series of a VMTI local set embedded in a UAS packet (tag 74) reaches the
        /// decoder's Ontology.
        /// </summary>
        [Fact]
        public void EmbeddedVmtiOntologiesReachTheDecodersOntology()
        {
            byte[] iri = Encoding.UTF8.GetBytes("http://o.org/v"), cls = Encoding.UTF8.GetBytes("Car");
            // The ontology bytes carry the id 7 and two strings, each after a length byte. The
            // VMTI set wraps them under tag 103 with a total length of the ontology plus its own
            // inner length byte.
            byte[] ontology = new byte[] { 1, 1, 7, 3, (byte)iri.Length }.Concat(iri).Concat(new byte[] { 4, (byte)cls.Length }).Concat(cls).ToArray();
            byte[] vmti = new byte[] { 103, (byte)(ontology.Length + 1), (byte)ontology.Length }.Concat(ontology).ToArray();
            // The VMTI bytes go into the UAS packet as the value of tag 74.
            XFrameMetad metad = PlayedBack(UasPacket(74, vmti))[0];

            using (XUASLocalSetDecoder decoder = new XUASLocalSetDecoder())
            {
                Assert.True(decoder.Decode(ref metad));
                // The decoder collects the embedded IRI, and Entities is keyed by the id 7,
                // pairing that IRI with the class "Car".
                Assert.Equal(new[] { "http://o.org/v" }, decoder.Ontology.OntologyIRIs);
                XOntologyItem item = decoder.Ontology.Entities[7];
                Assert.Equal("http://o.org/v Car", item.OntologyIRI + " " + item.EntityIRI);
            }
        }

        /// <summary>
        /// A UAS packet followed by a VMTI packet: KLV, tag-length-value and series tokens are
        /// found; a packet that is no KLV is refused.
        /// </summary>
        [Fact]
        public void TokenizerFindsKlvLocalSetAndSeriesTokens()
        {
            byte[] packet;
            using (XVMTILocalSetEncoder vmti = new XVMTILocalSetEncoder())
            {
                vmti.SetFrameSize(8, 6);
                Assert.True(vmti.SetTargetSeries(new[] { new XVTarget { TargetID = 1, Centroid = new XVertex2i(2, 3) } }));
                packet = UasPacket(5, 90.0).Concat(vmti.GetPacket()).ToArray();
            }
            // Key, BER length, items, checksum: ST 0601's 16-bit sum, then ST 0903's CRC-16-CCITT.
            Assert.Equal(new byte[] { 0x06, 0x0E, 0x2B, 0x34, 0x02, 0x0B, 0x01, 0x01, 0x0E, 0x01, 0x03, 0x01, 0x01, 0x00, 0x00, 0x00, 0x15, 0x02, 0x08, 0x00, 0x05, 0x9B, 0x08, 0xC1,
                0xFA, 0x40, 0x00, 0x05, 0x02, 0x40, 0x00, 0x41, 0x01, 0x0E, 0x01, 0x02, 0x70, 0x84, 0x06, 0x0E, 0x2B, 0x34, 0x02, 0x0B, 0x01, 0x01, 0x0E, 0x01, 0x03, 0x03, 0x06, 0x00,
                0x00, 0x00, 0x11, 0x08, 0x01, 0x08, 0x09, 0x01, 0x06, 0x65, 0x05, 0x04, 0x01, 0x01, 0x01, 0x1B, 0x01, 0x02, 0xEE, 0x1B }, packet);
            using (XKLVTokenizer tokenizer = new XKLVTokenizer())
            {
                // For the UAS packet followed by the VMTI packet, the tokenizer reports one KLV,
                // one tag-length-value and one series token.
                Assert.True(tokenizer.SetPacket(packet, 16));
                Assert.True(tokenizer.HasNextToken());
                Assert.Equal(new[] { 1, 1, 1 }, new[] { tokenizer.GetNumberOfKLVTokens(), tokenizer.GetNumberOfTLVTokens(), tokenizer.GetNumberOfSeriesTokens() });

                Assert.True(tokenizer.SetPacket(UasPacket(5, 90.0)));
                // A single-tag UAS packet, read with the default second argument, has no series
                // token.
                Assert.Equal(0, tokenizer.GetNumberOfSeriesTokens());

                // A buffer that is not KLV is refused, and afterwards the tokenizer has no token
                // left from the packet set earlier.
                Assert.False(tokenizer.SetPacket(new byte[] { 1, 2, 3, 0x7F, 4 }, 2));
                Assert.False(tokenizer.HasNextToken());
            }
        }

        [Fact]
        public void BerSizesMappedValuesAndImapLength()
        {
            // OID bytes hold 7 bits each: up to 127 fits in 1, up to 16383 in 2, and 16384 needs
            // 3. BER lengths up to 127 use the short form in 1 byte; above that they take 1 byte
            // plus the value's bytes, so 255 takes 2, 65535 takes 3 and 65536 takes 4.
            Assert.Equal(new[] { 1, 2, 2, 3 }, new[] { 127, 128, 16383, 16384 }.Select(XBERCodec.GetOIDEncodingBytes));
            Assert.Equal(new[] { 1, 2, 2, 3, 3, 4 }, new[] { 127, 128, 255, 256, 65535, 65536 }.Select(XBERCodec.GetLengthEncodingBytes));

            // The integer is scaled over its type's range onto [min, max]: ushort.MaxValue gives
            // max and 0 gives min. For signed types the range is symmetric, so -32767 maps to min
            // and int.MaxValue to max.
            Assert.Equal(360.0, XBERCodec.GetMappedValue(0, 360, ushort.MaxValue, 0));
            Assert.Equal(-900.0, XBERCodec.GetMappedValue(-900, 19000, (ushort)0, 0));
            Assert.Equal(-20.0, XBERCodec.GetMappedValue(-20, 20, (short)-32767, 0));
            Assert.Equal(90.0, XBERCodec.GetMappedValue(-90, 90, int.MaxValue, 0));
            Assert.Equal(100.0, XBERCodec.GetMappedValue(0, 100, byte.MaxValue, 0));

            // A range of 19900 at resolution 1 needs 19901 values, which fit in 2 bytes. A range
            // of 360 at 1e-6 needs 360 million values, beyond 3 bytes' 16.7 million, so it takes
            // 4.
            Assert.Equal(2, XBERCodec.IMAP_Length(-900, 19000, 1));
            Assert.Equal(4, XBERCodec.IMAP_Length(-180, 180, 1e-6));
        }

        /// <summary>
        /// A target series encoded with frame size and centre decodes back to the same targets;
        /// a VMTI packet with a wrong checksum, or a UAS one, is refused.
        /// </summary>
        [Fact]
        public void VmtiTargetSeriesDecodesBackWithFrameSizeAndCentre()
        {
            // The car sits on the frame's right edge, x = 639 in a 640-wide frame, and carries a
            // box, a polygon, a labelled object and an extra object without a label. far sets only
            // a location.
            XVTarget car = new XVTarget { TargetID = 300, Centroid = new XVertex2i(639, 2), SetBoundingBox = true, TopLeft = new XVertex2i(600, 0), BottomRight = new XVertex2i(639, 5),
                SetLocation = true, Location = new XVertex3d(37.5, 127.25, 80), SetPolygon = true, Polygon = new[] { new XVertex2i(1, 1), new XVertex2i(5, 1), new XVertex2i(3, 4) },
                SetObject = true, Object = new XVObject { OntologyID = 7, Confidence = 87.5f, Label = "car", SetLabel = true }, MoreObjects = new[] { new XVObject { OntologyID = 9, Confidence = 10 } } };
            XVTarget far = new XVTarget { TargetID = 2, Centroid = new XVertex2i(0, 479), SetLocation = true, Location = new XVertex3d(-10, 170, 0) };
            byte[] packet;
            using (XVMTILocalSetEncoder encoder = new XVMTILocalSetEncoder())
            {
                encoder.SetTimeStamp(1577836800000000);
                Assert.True(encoder.SetFrameSize(640, 480));
                // The encoder takes the centre as longitude then latitude, and the targets store
                // Location as latitude then longitude.
                Assert.True(encoder.SetFrameCenter(127.25, 37.5));
                Assert.True(encoder.SetTargetSeries(new[] { car, far }));
                packet = encoder.GetPacket();
            }

            using (XVMTILocalSetDecoder decoder = new XVMTILocalSetDecoder())
            {
                // The decoder is given the same centre as the encoder.
                decoder.SetFrameCenter(127.25, 37.5);
                Assert.True(decoder.Decode(packet));
                Assert.Equal(new[] { 1, 2, 8, 9, 101 }, decoder.TagList);
                XVTarget[] targets = decoder.GetTargetSeries();
                Assert.Equal(new ulong[] { 300, 2 }, targets.Select(t => t.TargetID));
                Assert.Equal("639,2 600,0 639,5 1,1 5,1 3,4", string.Join(" ", new[] { targets[0].Centroid, targets[0].TopLeft, targets[0].BottomRight }
                    .Concat(targets[0].Polygon).Select(v => v.X + "," + v.Y)));
                // The car is at the frame centre: a zero offset is exact.
                Assert.Equal(new[] { 37.5, 127.25 }, new[] { targets[0].Location.x, targets[0].Location.y }, new VideoDataTests.Near(1e-9));
                Assert.Equal(new[] { -10, 170.0 }, new[] { targets[1].Location.x, targets[1].Location.y }, new VideoDataTests.Near(1e-5));
                // Heights come back within 1 m.
                Assert.Equal(new[] { 80, 0.0 }, new[] { targets[0].Location.z, targets[1].Location.z }, new VideoDataTests.Near(1));
                // The extra object has no label, so its label prints as empty, hence the double
                // space. Confidences are rounded to one decimal.
                Assert.Equal("7 car 87.5 9  10", string.Join(" ", new[] { targets[0].Object, targets[0].MoreObjects[0] }.Select(o => o.OntologyID + " " + o.Label + " " + Math.Round(o.Confidence, 1))));
                // far's pixel (0, 479) is the opposite corner from the car. It takes the packet's
                // timestamp and leaves its unset parts false.
                Assert.Equal("0,479 1577836800000000 False False", targets[1].Centroid.X + "," + targets[1].Centroid.Y + " " + targets[1].TimeStamp + " " + targets[1].SetBoundingBox + " " + targets[1].SetObject);

                // Changing the last byte breaks the checksum, so the decode fails and the target
                // series comes back empty. A UAS packet is refused as well.
                packet[packet.Length - 1] ^= 1;
                Assert.False(decoder.Decode(packet));
                Assert.Empty(decoder.GetTargetSeries());
                Assert.False(decoder.Decode(UasPacket(5, 90.0)));
            }
        }

        /// <summary>
        /// A frame's centre, slant range and target width, and its corners as offsets from the
        /// centre or in full.
        /// </summary>
        [Fact]
        public void FrameCentreAndCornersDecodeFromOffsetsOrInFull()
        {
            byte[] offsets, full;
            using (XUASLocalSetEncoder encoder = new XUASLocalSetEncoder())
            {
                foreach (KeyValuePair<int, double> tag in new Dictionary<int, double> { { 21, 1500 }, { 22, 80 }, { 23, 37.5 }, { 24, 127.25 }, { 25, 40 } })
                    Assert.True(encoder.SetTagItemDefined(tag.Key, tag.Value));
                // Even tags 26, 28, 30 and 32 get latitude offsets 0.01, 0.03, 0.05 and 0.07, and
                // each odd tag gets longitude offset -0.07. Corner 1 is therefore (127.25 - 0.07,
                // 37.5 + 0.01) = (127.18, 37.51).
                for (int tag = 26; tag <= 33; tag++)
                    Assert.True(encoder.SetTagItemDefined(tag, tag % 2 == 0 ? 0.01 * (tag - 25) : -0.07));
                offsets = encoder.GetPacket();
            }
            using (XUASLocalSetEncoder encoder = new XUASLocalSetEncoder())
            {
                // Tags 82–89 give corners in full: even tags hold latitudes of minus the tag
                // number and odd tags longitudes of tag + 0.5, so corner 1 is (83.5, -82).
                for (int tag = 82; tag <= 89; tag++)
                    Assert.True(encoder.SetTagItemDefined(tag, tag % 2 == 0 ? -tag : tag + 0.5));
                full = encoder.GetPacket();
            }
            List<XFrameMetad> played = PlayedBack(offsets, full);
            // Decode is called on the metadata itself, without a separate decoder.
            Assert.True(played[0].Decode() && played[1].Decode());

            XFrameMetad a = played[0], b = played[1];
            // Mapped values are compared within 0.3.
            Assert.Equal(new[] { 1500, 80, 127.25, 37.5, 40 }, new[] { a.SlantRange, a.TargetWidth, a.FrameCenterPosition.lond, a.FrameCenterPosition.latd, a.FrameCenterPosition.hgt }, new VideoDataTests.Near(0.3));
            Assert.Equal(new[] { 127.18, 37.51, 127.18, 37.53, 127.18, 37.55, 127.18, 37.57 }, new[] { a.CornerLocation1, a.CornerLocation2, a.CornerLocation3, a.CornerLocation4 }.SelectMany(c => new[] { c.x, c.y }), new VideoDataTests.Near(1e-5));
            Assert.Equal(new[] { 83.5, -82, 85.5, -84, 87.5, -86, 89.5, -88 }, new[] { b.CornerLocation1, b.CornerLocation2, b.CornerLocation3, b.CornerLocation4 }.SelectMany(c => new[] { c.x, c.y }), new VideoDataTests.Near(1e-6));
            // Without tags 21–25, slant range and target width read -1 and there is no frame
            // centre.
            Assert.Equal(new[] { -1.0, -1.0 }, new[] { b.SlantRange, b.TargetWidth });
            Assert.Null(b.FrameCenterPosition);
        }

        /// <summary>
        /// A signed mapped tag's lowest integer is ST 0601's error value: the sensor latitude
        /// (tag 13) holding it gives no sensor position, and in full corner 3's latitude (tag 86)
        /// no corner 3, while corner 4 still reads.
        /// </summary>
        [Fact]
        public void ErrorValueOfASignedTagIsReadAsNoValue()
        {
            using (XUASLocalSetEncoder encoder = new XUASLocalSetEncoder())
            {
                // 0x80 0 0 0 is the lowest 32-bit integer, so the sensor position is dropped even
                // though tag 14 has a valid longitude.
                Assert.True(encoder.SetTagItemDefined(13, new byte[] { 0x80, 0, 0, 0 }));
                Assert.True(encoder.SetTagItemDefined(14, 127.25));
                // Corner 3's latitude holds the error value. Tags 88 and 89 give corner 4 as
                // latitude 37.25 and longitude 127.75.
                Assert.True(encoder.SetTagItemDefined(86, new byte[] { 0x80, 0, 0, 0 }));
                Assert.True(encoder.SetTagItemDefined(87, 127.5));
                Assert.True(encoder.SetTagItemDefined(88, 37.25));
                Assert.True(encoder.SetTagItemDefined(89, 127.75));
                XFrameMetad metad = PlayedBack(encoder.GetPacket())[0];
                Assert.True(metad.Decode());
                Assert.Null(metad.SensorPosition);
                Assert.Null(metad.CornerLocation3);
                Assert.Equal(new[] { 127.75, 37.25 }, new[] { metad.CornerLocation4.x, metad.CornerLocation4.y }, new VideoDataTests.Near(1e-6));
            }
        }

        /// <summary>
        /// Tag information gives value types, ranges and units; the encoder takes a defined tag's
        /// value only within its range, and cuts a string to the tag's length.
        /// </summary>
        [Fact]
        public void TagInfoGivesTypesRangesAndUnits()
        {
            using (XUASDatalinkLocalSetInfo info = new XUASDatalinkLocalSetInfo())
            {
                XMetadItemTypeInfo heading;
                // The heading, tag 5, is a 2-byte real from 0 to 360 in degrees.
                Assert.True(info.GetItemTypeInfo(5, out heading));
                Assert.Equal("Real16 2 0 360 deg", heading.valType + " " + heading.maxLength + " " + heading.min + " " + heading.max + " " + XMetadItemTypeInfo.GetUnitString(heading.unit));
                // Tag 2 is an integer timestamp, tag 13 a real and tag 11 a string that is not
                // numeric.
                Assert.Equal(new[] { true, true, true, true, false }, new[] { info.IsTimeStamp(2), info.IsInteger(2), info.IsReal(13), info.IsString(11), info.IsNumeric(11) });
                Assert.Equal(new[] { "us", "m", "" }, new[] { 2, 15, 65 }.Select(t => { XMetadItemTypeInfo i; info.GetItemTypeInfo(t, out i); return XMetadItemTypeInfo.GetUnitString(i.unit); }));
                // An undefined tag, such as 200, has type Unknown.
                Assert.Equal(eMetadValType.Unknown, info.GetValueType(200));
            }

            using (XUASLocalSetEncoder encoder = new XUASLocalSetEncoder())
            {
                // Tag 6 rejects 20.5 as outside its range but accepts -20, and the undefined tag
                // 200 is rejected.
                Assert.False(encoder.SetTagItemDefined(6, 20.5));
                Assert.False(encoder.SetTagItemDefined(200, 1));
                Assert.True(encoder.SetTagItemDefined(6, -20));
                // A 130-character string is accepted but stored cut to 127 bytes.
                Assert.True(encoder.SetTagItemDefined(11, new string('x', 130)));
                XFrameMetad metad = PlayedBack(encoder.GetPacket())[0];
                Assert.True(metad.Decode());
                Assert.Equal(127, metad.Items[11].Length);
            }
        }
    }
}
