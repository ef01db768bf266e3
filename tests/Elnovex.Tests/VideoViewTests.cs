using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Elnovex.NXDL.NGR;
using Elnovex.NXDL.NXVideo;
using Xunit;

namespace Elnovex.Tests
{
    /// <summary>
    /// Part 014: the video view on a host form playing a recorded stream, its overlay layers,
    /// frame capture, resize and save. The frames are 8 x 6 pixels; the view is 200 x 100, so a
    /// frame is shown 133 x 100 from x 33 (zoom-fit), its middle at (100, 50).
    /// </summary>
    public class VideoViewTests : VideoTestBase
    {
        private static readonly Color[] s_colours = { Color.FromArgb(255, 0, 0), Color.FromArgb(0, 255, 0), Color.FromArgb(0, 0, 255) };

        /// <summary>
        /// A capture buffer holding an 8 x 6 frame: left colour in columns 0-3, right in 4-7.
        /// </summary>
        private static XFrameCaptureBuffer Frame(Color left, Color right)
        {
            return Frame((x, y) => x < 4 ? left : right);
        }

        /// <summary>
        /// A stream of one frame a colour (PTS 100, 200, ...), each followed by a data frame.
        /// </summary>
        private unsafe string Record(params XFrameCaptureBuffer[] frames)
        {
            string path = Path.Combine(m_dir, "stream.xvd");
            using (XVideoEncoder encoder = new XVideoEncoder(null))
            {
                Assert.True(encoder.Open(path));
                for (int i = 0; i < frames.Length; i++)
                {
                    long pts = 100 * (i + 1);
                    Assert.True(encoder.EncodeVideoFrame(frames[i], false, ref pts, false));
                    Assert.True(encoder.EncodeDataFrame(new byte[] { (byte)i }, true));
                    frames[i].Release();
                }
            }
            return path;
        }

        private string RecordColours()
        {
            return Record(s_colours.Select(c => Frame(c, c)).ToArray());
        }

        private static Color Shown(Control view, int x, int y)
        {
            using (Bitmap shot = ImageViewTests.Screen(view))
            {
                return Color.FromArgb(shot.GetPixel(x, y).ToArgb());
            }
        }

        [Fact]
        public void RecordedStreamPlaysInTheViewFrameByFrame()
        {
            XVideoChannel channel;
            NXVideoView view = Play(RecordColours(), out channel);

            int frames = 0;
            while (channel.NextFrame())
            {
                Assert.Equal(s_colours[frames], Shown(view, 100, 50));
                Assert.Equal(Color.Black.ToArgb(), Shown(view, 10, 50).ToArgb());
                frames++;
            }
            Assert.Equal(3, frames);
        }

        [Fact]
        public void OverlayLayerRendersOnEachFrameWithItsPtsAndItsVerticesAreJoined()
        {
            NXVideoLayerOverlay overlay = Own(new NXVideoLayerOverlay());
            List<long> pts = new List<long>();
            overlay.OnRender += (layer, args) =>
            {
                if (pts.LastOrDefault() != args.PTS)
                    pts.Add(args.PTS);
                // The frame's diagonal, in frame pixels.
                args.Graphics.xglVertex3d(0, 0, 0);
                args.Graphics.xglVertex3d(8, 6, 0);
                return true;
            };
            XVideoChannel channel;
            NXVideoView view = Play(RecordColours(), out channel, overlay);

            while (channel.NextFrame())
            {
            }
            Assert.Equal(new long[] { 100, 200, 300 }, pts);
            using (Bitmap shot = ImageViewTests.Screen(view))
            {
                Assert.Contains(Color.Yellow.ToArgb(), new[] { 49, 50, 51 }.Select(y => shot.GetPixel(100, y).ToArgb()));
                Assert.Equal(s_colours[2].ToArgb(), shot.GetPixel(60, 80).ToArgb());
            }
        }

        [Fact]
        public void CapturedFrameIsResizedAndSavedAsPngAndJpeg()
        {
            XVideoChannel channel;
            NXVideoView view = Play(RecordColours(), out channel);
            view.FrameCapture = Own(new XFrameCaptureBufferOwner()).Buffer;
            Assert.True(channel.NextFrame());
            Assert.True(view.FrameCapture.Captured);

            XFramePicture frame = Own(new XFramePicture(view.FrameCapture, false));
            Assert.Equal(200, frame.XSize);
            Assert.Equal(100, frame.YSize);
            XFramePicture small = Own(frame.Resize(50, 25, true));
            Assert.Equal(50, small.XSize);
            Assert.Equal(25, small.YSize);

            string error;
            string png = Path.Combine(m_dir, "frame.png"), jpeg = Path.Combine(m_dir, "frame.jpg");
            Assert.True(small.SaveFrame(png, "png", null, out error, null));
            Assert.Contains("EXIF", error);
            Assert.True(small.SaveFrame(jpeg, "JPG", null, out error, null));
            Assert.Equal(string.Empty, error);
            foreach (string file in new[] { png, jpeg })
            {
                using (Bitmap saved = new Bitmap(file))
                {
                    Assert.Equal(new Size(50, 25), saved.Size);
                    Assert.True(saved.GetPixel(25, 12).R > 200 && saved.GetPixel(25, 12).G < 50);
                }
            }
        }

        /// <summary>
        /// A window-sized capture buffer the test disposes.
        /// </summary>
        private sealed class XFrameCaptureBufferOwner : IDisposable
        {
            internal readonly XFrameCaptureBuffer Buffer = new XFrameCaptureBuffer();

            public void Dispose()
            {
                Buffer.Release();
            }
        }

        [Fact]
        public void EngineTakesAViewOnceAndAgainAfterDestroyingItAndLayersLeaveOnlyTheirOwnView()
        {
            NXVideoLayerOverlay overlay = Own(new NXVideoLayerOverlay());
            XVideoChannel channel;
            NXVideoView view = Play(RecordColours(), out channel, overlay);
            NXVideoView other = Own(new NXVideoView());
            m_forms.Add(ImageViewTests.Host(other));

            Assert.False(other.RemoveRenderLayer(overlay));
            Assert.True(view.RemoveRenderLayer(overlay));
            Assert.False(view.RemoveRenderLayer(overlay));

            NXVideoView v = view;
            Assert.False(NXVideoView.m_VidEngine.AddView(ref v));
            Assert.True(NXVideoView.m_VidEngine.DestoryView(ref v));
            Assert.False(view.RefreshScreen());
            Assert.False(NXVideoView.m_VidEngine.DestoryView(ref v));
            Assert.True(NXVideoView.m_VidEngine.AddView(ref v));
            Assert.True(view.RefreshScreen());

            // Closing the host form destroys the view through the engine.
            ImageViewTests.Close(other.FindForm());
            Assert.DoesNotContain(other, NXVideoView.m_VidEngine.VidViews.Cast<NXVideoView>());
        }

        [Fact]
        public void CropShowsOnlyTheFramePixelsLeftAndNegativeEdgesAreIgnored()
        {
            XVideoChannel channel;
            NXVideoView view = Play(Record(Frame(Color.FromArgb(255, 0, 0), Color.FromArgb(0, 255, 0))), out channel);
            view.FrameCropLeft = 4;
            view.FrameCropLeft = -1;
            Assert.Equal(4, view.FrameCropLeft);
            Assert.True(channel.NextFrame());

            // The right half (4 x 6) fills the window's height: 67 x 100 from x 67, all green.
            Assert.Equal(Color.FromArgb(0, 255, 0), Shown(view, 75, 50));
            Assert.Equal(Color.FromArgb(0, 255, 0), Shown(view, 125, 50));
            Assert.Equal(Color.Black.ToArgb(), Shown(view, 60, 50).ToArgb());
        }

        [Fact]
        public void WheelMessagesForTheViewGoToItsOverlays()
        {
            NXVideoLayerOverlay overlay = Own(new NXVideoLayerOverlay());
            List<int> messages = new List<int>();
            overlay.OnPreTranslateMessage += (NXVideoLayer layer, ref Message m) =>
            {
                messages.Add(m.Msg);
                return true;
            };
            XVideoChannel channel;
            NXVideoView view = Play(RecordColours(), out channel, overlay);

            Message wheel = Message.Create(view.Handle, 0x020A, (IntPtr)(120 << 16), IntPtr.Zero);
            Assert.True(Application.FilterMessage(ref wheel));
            Message paint = Message.Create(view.Handle, 0x000F, IntPtr.Zero, IntPtr.Zero);
            Assert.False(NXVideoView.m_VidEngine.PreTranslateMessage(ref paint));
            overlay.LayerVisible = false;
            Assert.False(NXVideoView.m_VidEngine.PreTranslateMessage(ref wheel));
            Assert.Equal(new[] { 0x020A }, messages);
        }

        [Fact]
        public void ResizeDrawsTheSourceRectangleIntoTheTargetRectangle()
        {
            XFrameCaptureBuffer buffer = Frame(Color.FromArgb(255, 0, 0), Color.FromArgb(0, 255, 0));
            XFramePicture frame = Own(new XFramePicture(buffer, false));
            buffer.Release();

            // The frame's right half into the top-left quarter of a 4 x 4 target.
            XFramePicture small = Own(frame.Resize(4, 0, 4, 6, 4, 4, 0, 0, 2, 2));
            string error, path = Path.Combine(m_dir, "quarter.bmp");
            Assert.True(small.SaveFrame(path, "BMP", null, out error, null));
            using (Bitmap saved = new Bitmap(path))
            {
                Assert.Equal(Color.FromArgb(0, 255, 0).ToArgb(), saved.GetPixel(1, 1).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), saved.GetPixel(2, 1).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), saved.GetPixel(1, 2).ToArgb());
            }
            Assert.Null(frame.Resize(0, 0, 8, 6, 0, 4, 0, 0, 2, 2));
        }

        [Fact]
        public void SaveFrameFailsForAnEmptyPathAnUnknownFormatOrAnEmptyFrame()
        {
            XFrameCaptureBuffer buffer = Frame(Color.Red, Color.Red);
            XFramePicture frame = Own(new XFramePicture(buffer, false));
            buffer.Release();
            string error;
            Assert.False(frame.SaveFrame("", "PNG", null, out error, null));
            Assert.NotEmpty(error);
            Assert.False(frame.SaveFrame(Path.Combine(m_dir, "a.xyz"), "XYZ", null, out error, null));
            Assert.NotEmpty(error);
            Assert.False(Own(new XFramePicture()).SaveFrame(Path.Combine(m_dir, "b.png"), "PNG", null, out error, null));
            Assert.NotEmpty(error);
            Assert.False(File.Exists(Path.Combine(m_dir, "b.png")));
        }
    }
}
