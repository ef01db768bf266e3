/*
 * Video layers, the video group and the stabilizer are tested on streams recorded by Record into
 * VideoTestBase's m_dir and read back with its Open helper. The transcode test attaches a
 * transcode layer to a played channel, writes a cropped copy, then replays that copy and checks
 * size, pixels, PTS and data of each frame. The group test steps two channels of the same
 * recording and logs each synchronized group through Sync. It then attaches a stabilizer to a
 * third channel with the logging Context as its match context. The last test adds video layers to
 * an image view and a globe hosted in forms kept in m_forms, then removes them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Elnovex.NXDL.NGR;
using Elnovex.NXDL.NSM;
using Elnovex.NXDL.NXImage;
using Elnovex.NXDL.NXPlanet;
using Elnovex.NXDL.NXVideo;
using Xunit;

namespace Elnovex.Tests
{
    /// <summary>
    /// Part 014: the video layers (transcode, image view, globe), the video group and the
    /// stabilizer, on a recorded stream of three 8 x 6 frames (PTS 100, 200, 300, timestamps 1000
    /// times those) whose pixel (x, y) of frame i is (20x, 40y, 50i), each after a data frame
    /// { i, 7 } with its PTS.
    /// </summary>
    public class VideoLayerTests : VideoTestBase
    {
        /// <summary>
        /// Each of the three frames is a data frame followed by a video frame sharing one PTS. The
        /// largest channel values are 20·7 = 140, 40·5 = 200 and 50·2 = 100, all within the 0–255
        /// range Color.FromArgb accepts. Each capture buffer is released once it has been encoded.
        /// </summary>
        private unsafe string Record(string name)
        {
            string path = Path.Combine(m_dir, name);
            using (XVideoEncoder encoder = new XVideoEncoder(null))
            {
                Assert.True(encoder.Open(path));
                for (int i = 0; i < 3; i++)
                {
                    XFrameCaptureBuffer buffer = Frame((x, y) => Color.FromArgb(20 * x, 40 * y, 50 * i));
                    long pts = 100 * (i + 1);
                    Assert.True(encoder.EncodeDataFrame(new byte[] { (byte)i, 7 }, false, ref pts, false));
                    Assert.True(encoder.EncodeVideoFrame(buffer, false, 1000 * (ulong)pts, ref pts, false));
                    buffer.Release();
                }
            }
            return path;
        }

        [Fact]
        public void TranscodeLayerWritesTheFramesCroppedWithTheirDataAndTheFilePlaysBack()
        {
            string output = Path.Combine(m_dir, "cropped.xvd");
            NXVideoTranscodeLayer transcode = Own(new NXVideoTranscodeLayer());
            XVideoChannel channel;
            Play(Record("stream.xvd"), out channel, transcode);
            Assert.True(transcode.Open(output));
            // The crop is 4 x 3 from (2, 1), so the output frames are 4 x 3 and their first pixel
            // is (20·2, 40·1, 50i) = (40, 40, 50i).
            Assert.True(transcode.CropFrame(2, 1, 4, 3, eResizeMode.PRESERVE_RATIO_FULL));
            // Transcoding is started before the channel is stepped, and it is stopped only after
            // NextFrame returns false.
            Assert.True(transcode.StartTranscoding());
            while (channel.NextFrame())
            {
            }
            transcode.StopTranscoding();

            // The cropped file is reopened so that the test can check what was actually written.
            channel = Open(output);
            var frames = Rendered(channel);
            while (channel.NextFrame())
            {
            }
            Assert.Equal(3, frames.Count);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(4, frames[i].Item1);
                Assert.Equal(3, frames[i].Item2);
                // The crop's corner is the frame's pixel (2, 1).
                Assert.Equal(new byte[] { 40, 40, (byte)(50 * i) }, frames[i].Item3);
                // PTS and data frame {i, 7} pass through the transcode unchanged.
                Assert.Equal(100 * (i + 1), frames[i].Item4);
                Assert.Equal(new byte[] { (byte)i, 7 }, frames[i].Item5);
            }
        }

        /// <summary>
        /// Logs each synchronized group as one string per call. Each channel appears as its index
        /// in group.Channels, its frame size, its PTS and the first byte of its data frame.
        /// </summary>
        private class Sync
        {
            internal readonly List<string> Calls = new List<string>();

            internal unsafe void OnSyncFrameGroup(XVideoGroup group, int count, XVideoChannel[] channels, XFramePicture[] frames, XFrameSensor[] sensors, XFrameMetad[] data)
            {
                Calls.Add(string.Join(" ", Enumerable.Range(0, count).Select(i => Array.IndexOf(group.Channels, channels[i]) + ":" + frames[i].XSize + "x" + frames[i].YSize + "@" + data[i].PTS + "=" + data[i].GetFrame()->GetData()[0])));
            }
        }

        /// <summary>
        /// A logging stub for the match context: pair matching always fails, matching a single
        /// frame returns an identity Hpre, and NumOfMatches counts every logged call.
        /// </summary>
        private class Context : IXVideoFrameMatchContext
        {
            internal readonly List<string> Calls = new List<string>();

            public bool Match(XFramePicture frame1, XFramePicture frame2, out XMat3x3d H2to1)
            {
                Calls.Add("pair");
                H2to1 = null;
                return false;
            }

            public bool Match(XFramePicture frame, out XMat3x3d Hpre)
            {
                Calls.Add("feed " + frame.XSize + "x" + frame.YSize);
                Hpre = new XMat3x3d();
                Hpre.Identity();
                return true;
            }

            public bool Reset(bool bKeepLast)
            {
                Calls.Add("reset " + bKeepLast);
                return true;
            }

            public int NumOfMatches
            {
                get { return Calls.Count; }
            }
        }

        [Fact]
        public void GroupOfTwoChannelsCallsTheFrameFilterAndTheStabilizerTheMatchContext()
        {
            string path = Record("stream.xvd");
            XVideoChannel first = Open(path), second = Open(path);
            XVideoGroup group = Own(new XVideoGroup());
            Sync sync = new Sync();
            group.OnSyncFrameGroup += sync.OnSyncFrameGroup;
            // Index 1 picks the second channel as the reference.
            Assert.True(group.SetChannels(new[] { first, second }, 1));
            Assert.Same(second, group.ReferenceChannel);

            // The filter runs once both channels have a new frame.
            Assert.True(first.NextFrame());
            Assert.Empty(sync.Calls);
            Assert.True(second.NextFrame());
            Assert.True(second.NextFrame());
            Assert.True(first.NextFrame());
            Assert.Equal(new[] { "0:8x6@100=0 1:8x6@100=0", "0:8x6@200=1 1:8x6@200=1" }, sync.Calls);
            // The frames handed on keep their record timestamps.
            Assert.Equal(200000UL, group.GetRecordTimestamp(first, 200));

            // The stabilizer gets a fresh channel, separate from the two in the group.
            XVideoStabilizer stabilizer = Own(new XVideoStabilizer());
            Context context = new Context();
            stabilizer.Context = context;
            XVideoChannel stabilized = Open(path);
            stabilizer.SetVideoChannel(stabilized);
            // Each of the two frames is passed to Match(frame, out Hpre) and logged as a feed. The
            // stabilizer's Reset then calls the context's Reset with false.
            Assert.True(stabilized.NextFrame());
            Assert.True(stabilized.NextFrame());
            stabilizer.Reset();
            Assert.Equal(new[] { "feed 8x6", "feed 8x6", "reset False" }, context.Calls);

            // Detached, the stabilizer is fed no more frames.
            stabilizer.ResetVideoChannel();
            Assert.True(stabilized.NextFrame());
            // Only entries after the first three are checked, so the earlier feeds do not count
            // against this check.
            Assert.DoesNotContain("feed 8x6", context.Calls.Skip(3));
        }

        [Fact]
        public void VideoLayersAreAddedToAndRemovedFromTheImageViewAndTheGlobe()
        {
            NXImageLayer imageLayer = Own(new NXImageLayerVideo());
            NXImageView imageView = Own(new NXImageView());
            m_forms.Add(ImageViewTests.Host(imageView));
            // The view takes the layer by ref and lists it in Layers.
            Assert.True(imageView.AddImageLayer(ref imageLayer));
            Assert.Contains(imageLayer, imageView.Layers.Cast<object>());

            NXRenderLayer globeLayer = Own(new NXPlanetLayerVideo());
            NXPlanetView planetView = Own(new NXPlanetView());
            m_forms.Add(ImageViewTests.Host(planetView));
            Assert.True(planetView.AddRenderLayer(ref globeLayer));
            Assert.False(planetView.AddRenderLayer(ref globeLayer));

            Assert.True(imageView.RemoveImageLayer(imageLayer));
            Assert.DoesNotContain(imageLayer, imageView.Layers.Cast<object>());
            Assert.True(planetView.RemoveRenderLayer(ref globeLayer));
            Assert.False(planetView.RemoveRenderLayer(ref globeLayer));
        }
    }
}
