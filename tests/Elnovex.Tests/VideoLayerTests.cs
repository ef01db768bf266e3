using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Elnovex.NXDL;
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
    /// stabilizer, on a recorded stream of three 8 x 6 frames (PTS 100, 200, 300) whose pixel
    /// (x, y) of frame i is (20x, 40y, 50i), each after a data frame { i, 7 } with its PTS.
    /// </summary>
    public class VideoLayerTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "nxvideo-layers-" + Guid.NewGuid().ToString("N"));
        private readonly List<IDisposable> m_owned = new List<IDisposable>();
        private readonly List<Form> m_forms = new List<Form>();

        public VideoLayerTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            m_forms.ForEach(ImageViewTests.Close);
            m_owned.ForEach(o => o.Dispose());
            Directory.Delete(m_dir, true);
        }

        private T Own<T>(T o) where T : IDisposable
        {
            m_owned.Add(o);
            return o;
        }

        private unsafe string Record(string name)
        {
            string path = Path.Combine(m_dir, name);
            using (XVideoEncoder encoder = new XVideoEncoder(null))
            {
                Assert.True(encoder.Open(path));
                for (int i = 0; i < 3; i++)
                {
                    XFrameCaptureBuffer buffer = new XFrameCaptureBuffer(XFrameCaptureBuffer.eCaptureMode.MANUAL, false, false, 1, 1);
                    buffer.SetSize(8, 6, true);
                    for (int y = 0; y < 6; y++)
                    {
                        for (int x = 0; x < 8; x++)
                        {
                            Marshal.Copy(new[] { (byte)(20 * x), (byte)(40 * y), (byte)(50 * i) }, 0, buffer.RGBPtr + y * buffer.RGBDataLineSize + 3 * x, 3);
                        }
                    }
                    long pts = 100 * (i + 1);
                    Assert.True(encoder.EncodeDataFrame(new byte[] { (byte)i, 7 }, false, ref pts, false));
                    Assert.True(encoder.EncodeVideoFrame(buffer, false, ref pts, false));
                    buffer.Release();
                }
            }
            return path;
        }

        private XVideoChannel Open(string path)
        {
            XVideoChannel channel = Own(new XVideoChannel());
            Assert.True(channel.Open(path));
            return channel;
        }

        /// <summary>
        /// What an image video layer renders of each frame of the file: size, first RGB pixel,
        /// and its data frame's PTS and bytes.
        /// </summary>
        private unsafe List<Tuple<int, int, byte[], long, byte[]>> Rendered(string path)
        {
            List<Tuple<int, int, byte[], long, byte[]>> frames = new List<Tuple<int, int, byte[], long, byte[]>>();
            NXImageLayerVideo layer = Own(new NXImageLayerVideo());
            layer.OnRenderFrame += (sender, picture, sensor, metad, capture) =>
            {
                byte[] rgb = new byte[3];
                Marshal.Copy(picture.GetDataPtrRGB(), rgb, 0, 3);
                frames.Add(Tuple.Create(picture.XSize, picture.YSize, rgb, metad.PTS, metad.GetFrame()->GetData()));
            };
            XVideoChannel channel = Open(path);
            layer.SetVideoChannel(channel);
            while (channel.NextFrame())
            {
            }
            return frames;
        }

        private NXVideoView Play(XVideoChannel channel, NXVideoLayer layer)
        {
            NXVideoView view = Own(new NXVideoView());
            m_forms.Add(ImageViewTests.Host(view));
            Assert.True(view.AddRenderLayer(layer));
            view.SetVideoChannelFuse(channel, false);
            return view;
        }

        [Fact]
        public void TranscodeLayerWritesTheFramesCroppedWithTheirDataAndTheFilePlaysBack()
        {
            string output = Path.Combine(m_dir, "cropped.xvd");
            NXVideoTranscodeLayer transcode = Own(new NXVideoTranscodeLayer());
            XVideoChannel channel = Open(Record("stream.xvd"));
            Play(channel, transcode);
            Assert.True(transcode.Open(output));
            Assert.True(transcode.CropFrame(2, 1, 4, 3, eResizeMode.PRESERVE_RATIO_FULL));
            Assert.True(transcode.StartTranscoding());
            while (channel.NextFrame())
            {
            }
            transcode.StopTranscoding();

            var frames = Rendered(output);
            Assert.Equal(3, frames.Count);
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(4, frames[i].Item1);
                Assert.Equal(3, frames[i].Item2);
                // The crop's corner is the frame's pixel (2, 1).
                Assert.Equal(new byte[] { 40, 40, (byte)(50 * i) }, frames[i].Item3);
                Assert.Equal(100 * (i + 1), frames[i].Item4);
                Assert.Equal(new byte[] { (byte)i, 7 }, frames[i].Item5);
            }
        }

        private class Sync
        {
            internal readonly List<string> Calls = new List<string>();

            internal unsafe void OnSyncFrameGroup(XVideoGroup group, int count, XVideoChannel[] channels, XFramePicture[] frames, XFrameSensor[] sensors, XFrameMetad[] data)
            {
                Calls.Add(string.Join(" ", Enumerable.Range(0, count).Select(i => Array.IndexOf(group.Channels, channels[i]) + ":" + frames[i].XSize + "x" + frames[i].YSize + "@" + data[i].PTS + "=" + data[i].GetFrame()->GetData()[0])));
            }
        }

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
            Assert.True(group.SetChannels(new[] { first, second }, 1));
            Assert.Same(second, group.ReferenceChannel);

            // The filter runs once both channels have a new frame.
            Assert.True(first.NextFrame());
            Assert.Empty(sync.Calls);
            Assert.True(second.NextFrame());
            Assert.True(second.NextFrame());
            Assert.True(first.NextFrame());
            Assert.Equal(new[] { "0:8x6@100=0 1:8x6@100=0", "0:8x6@200=1 1:8x6@200=1" }, sync.Calls);

            XVideoStabilizer stabilizer = Own(new XVideoStabilizer());
            Context context = new Context();
            stabilizer.SetContext(context);
            XVideoChannel stabilized = Open(path);
            stabilizer.SetVideoChannel(stabilized);
            Assert.True(stabilized.NextFrame());
            Assert.True(stabilized.NextFrame());
            stabilizer.Reset();
            Assert.Equal(new[] { "feed 8x6", "feed 8x6", "reset False" }, context.Calls);
        }

        [Fact]
        public unsafe void VideoLayersAreAddedToAndRemovedFromTheImageViewAndTheGlobeAndRenderTheRecordedFrames()
        {
            NXImageLayer imageLayer = Own(new NXImageLayerVideo());
            NXImageView imageView = Own(new NXImageView());
            m_forms.Add(ImageViewTests.Host(imageView));
            Assert.True(imageView.AddImageLayer(ref imageLayer));
            Assert.Contains(imageLayer, imageView.Layers.Cast<object>());

            NXRenderLayer globeLayer = Own(new NXPlanetLayerVideo());
            NXPlanetView planetView = Own(new NXPlanetView());
            m_forms.Add(ImageViewTests.Host(planetView));
            Assert.True(planetView.AddRenderLayer(ref globeLayer));
            Assert.False(planetView.AddRenderLayer(ref globeLayer));

            List<long> pts = new List<long>();
            List<byte> data = new List<byte>();
            ((NXImageLayerVideo)imageLayer).OnRenderFrame += (sender, picture, sensor, metad, capture) =>
            {
                pts.Add(metad.PTS);
                data.Add(metad.GetFrame()->GetData()[0]);
            };
            XVideoChannel channel = Open(Record("stream.xvd"));
            ((NXImageLayerVideo)imageLayer).SetVideoChannel(channel);
            while (channel.NextFrame())
            {
            }
            Assert.Equal(new long[] { 100, 200, 300 }, pts);
            Assert.Equal(new byte[] { 0, 1, 2 }, data);

            Assert.True(imageView.RemoveImageLayer(imageLayer));
            Assert.DoesNotContain(imageLayer, imageView.Layers.Cast<object>());
            Assert.True(planetView.RemoveRenderLayer(ref globeLayer));
            Assert.False(planetView.RemoveRenderLayer(ref globeLayer));
        }
    

        [Fact]
        public void TranscodeLayerRefusesWithoutAnOutputOrARectangleAndSkipsFramesWhilePaused()
        {
            string output = Path.Combine(m_dir, "paused.xvd");
            NXVideoTranscodeLayer transcode = Own(new NXVideoTranscodeLayer());
            XVideoChannel channel = Open(Record("stream.xvd"));
            Play(channel, transcode);
            Assert.False(transcode.StartTranscoding());
            Assert.False(transcode.PauseTranscoding());
            Assert.False(transcode.CropFrame(0, 0, 0, 3, eResizeMode.PRESERVE_RATIO_FULL));
            Assert.False(transcode.CropFrame(-1, 0, 4, 3, eResizeMode.PRESERVE_RATIO_FULL));
            Assert.False(transcode.Open(""));

            Assert.True(transcode.Open(output));
            Assert.True(transcode.StartTranscoding());
            Assert.False(transcode.Open(output));
            Assert.False(transcode.StartTranscoding());
            Assert.True(transcode.PauseTranscoding());
            Assert.True(channel.NextFrame());
            Assert.True(transcode.ResumeTranscoding());
            while (channel.NextFrame())
            {
            }
            transcode.StopTranscoding();
            // Stopping closes the output: starting again needs a new one.
            Assert.False(transcode.StartTranscoding());

            // Uncropped, from the frame after the pause on.
            var frames = Rendered(output);
            Assert.Equal(new long[] { 200, 300 }, frames.Select(f => f.Item4));
            Assert.All(frames, f => Assert.Equal(8, f.Item1));
        }

        [Fact]
        public void GroupAndStabilizerStopWhenPausedClearedDetachedOrWithoutAHandler()
        {
            string path = Record("stream.xvd");
            XVideoChannel first = Open(path), second = Open(path);
            XVideoGroup group = Own(new XVideoGroup());
            Assert.False(group.SetChannels(new XVideoChannel[0], 0));
            Assert.False(group.SetChannels(new[] { first, second }, 2));
            Assert.Equal(0, group.Count);
            Sync sync = new Sync();
            group.OnSyncFrameGroup += sync.OnSyncFrameGroup;
            Assert.True(group.SetChannels(new[] { first, second }, 0));

            group.Pause();
            Assert.True(first.NextFrame());
            Assert.True(second.NextFrame());
            group.Resume();
            group.OnSyncFrameGroup -= sync.OnSyncFrameGroup;
            Assert.True(first.NextFrame());
            Assert.True(second.NextFrame());
            group.OnSyncFrameGroup += sync.OnSyncFrameGroup;
            group.Clear();
            Assert.Equal(0, group.Count);
            Assert.True(first.NextFrame());
            Assert.True(second.NextFrame());
            Assert.Empty(sync.Calls);

            XVideoStabilizer stabilizer = Own(new XVideoStabilizer());
            Context context = new Context();
            stabilizer.SetContext(context);
            XVideoChannel stabilized = Open(path);
            stabilizer.SetVideoChannel(stabilized);
            stabilizer.ResetVideoChannel();
            Assert.True(stabilized.NextFrame());
            Assert.DoesNotContain(context.Calls, c => c.StartsWith("feed"));
        }

        [Fact]
        public void ImageVideoLayerFollowsOnlyItsCurrentChannelAndMapsWorldAndSpaceBothWays()
        {
            string path = Record("stream.xvd");
            NXImageLayerVideo layer = Own(new NXImageLayerVideo());
            int frames = 0;
            layer.OnRenderFrame += (sender, picture, sensor, metad, capture) => frames++;
            XVideoChannel old = Open(path), current = Open(path);
            layer.SetVideoChannel(old);
            layer.SetVideoChannel(current);
            Assert.True(old.NextFrame());
            Assert.Equal(0, frames);
            Assert.True(current.NextFrame());
            Assert.Equal(1, frames);
            layer.SetVideoChannel(null);
            Assert.True(current.NextFrame());
            Assert.Equal(1, frames);

            XVertex3d space;
            Assert.True(layer.WorldToSpace(new XVertex2d(127, 37.5), out space));
            XVertex2d world;
            Assert.True(layer.SpaceToWorld(XGeoPoint.FromEcr(space.x, space.y, space.z), out world));
            Assert.Equal(127, world.x, 6);
            Assert.Equal(37.5, world.y, 6);
            Assert.False(layer.SpaceToWorld((XGeoPoint)null, out world));
            Assert.Null(world);
        }
    }
}
