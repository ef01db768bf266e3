/*
 * Records small 8 x 6 streams with XVideoEncoder, then plays them through a view on a host form
 * using the base class's Play. The tests check what the view shows at given window pixels, what
 * overlay layers receive, and how a captured frame is resized and saved. RecordColours writes a
 * three-frame file, with each picture followed by a one-byte data frame, and most tests play that
 * file. Shown reads one screen pixel of the view. The base class closes the forms and disposes the
 * owned objects after each test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Elnovex.NXDL;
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
        /// <summary>
        /// Index i gives the frame's PTS 100 * (i + 1) and its data byte i, so colour, PTS and data
        /// can all be matched by position.
        /// </summary>
        private static readonly Color[] s_colours = { Color.FromArgb(255, 0, 0), Color.FromArgb(0, 255, 0), Color.FromArgb(0, 0, 255) };

        /// <summary>
        /// A stream of one frame a colour (PTS 100, 200, 300), each followed by a data frame { i }.
        /// </summary>
        private unsafe string RecordColours()
        {
            string path = Path.Combine(m_dir, "stream.xvd");
            using (XVideoEncoder encoder = new XVideoEncoder(null))
            {
                Assert.True(encoder.Open(path));
                for (int i = 0; i < s_colours.Length; i++)
                {
                    // Frame calls the lambda for every pixel before it returns, so the captured
                    // loop variable still holds this pass's i.
                    XFrameCaptureBuffer frame = Frame((x, y) => s_colours[i]);
                    long pts = 100 * (i + 1);
                    Assert.True(encoder.EncodeVideoFrame(frame, false, ref pts, false));
                    // The data frame is encoded after its picture, and playback hands it to the
                    // layer with that picture, as the first test checks.
                    Assert.True(encoder.EncodeDataFrame(new byte[] { (byte)i }, true));
                    // A new buffer is made for each colour and released once it has been encoded.
                    frame.Release();
                }
            }
            return path;
        }

        private static Color Shown(Control view, int x, int y)
        {
            using (Bitmap shot = ImageViewTests.Screen(view))
            {
                // The pixel is rebuilt from its ARGB value so that Assert.Equal compares plain
                // values against the FromArgb colours in s_colours.
                return Color.FromArgb(shot.GetPixel(x, y).ToArgb());
            }
        }

        [Fact]
        public void RecordedStreamPlaysInTheViewFrameByFrame()
        {
            XVideoChannel channel;
            NXVideoView view = Play(RecordColours(), out channel);
            // The layer is attached before playback starts, so the list fills as each NextFrame
            // renders.
            var rendered = Rendered(channel);

            int frames = 0;
            while (channel.NextFrame())
            {
                // (100, 50) is the middle of the zoom-fit frame, so it shows that frame's single
                // colour.
                Assert.Equal(s_colours[frames], Shown(view, 100, 50));
                frames++;
            }
            Assert.Equal(3, frames);
            // Each frame comes with the data frame recorded after it.
            Assert.Equal(new[] { new byte[] { 0 }, new byte[] { 1 }, new byte[] { 2 } }, rendered.Select(f => f.Item5));
        }

        [Fact]
        public void OverlayLayerRendersOnEachFrameWithItsPts()
        {
            NXVideoLayerOverlay overlay = Own(new NXVideoLayerOverlay());
            List<long> pts = new List<long>();
            overlay.OnRender += (layer, args) =>
            {
                // The layer may be rendered more than once for the same frame, so only a PTS that
                // differs from the last one recorded is added. An empty list yields 0, so 100 is
                // taken first.
                if (pts.LastOrDefault() != args.PTS)
                    pts.Add(args.PTS);
                return true;
            };
            string path = RecordColours();
            XVideoChannel channel;
            NXVideoView view = Play(path, out channel, overlay);
            // Taken out and put back, it still renders.
            Assert.True(view.RemoveRenderLayer(overlay));
            Assert.True(view.AddRenderLayer(overlay));

            while (channel.NextFrame())
            {
            }
            Assert.Equal(new long[] { 100, 200, 300 }, pts);

            // So it does once its host's handle is made anew and the view registered again, which
            // keeps its crop: the left half of the frame, so the frame is shown from x 67.
            view.FrameCropLeft = 4;
            Form host = view.FindForm();
            foreach (string step in new[] { "DestroyHandle", "CreateHandle" })
            {
                // Control's protected DestroyHandle and then CreateHandle are invoked on the host
                // form, with DoEvents between them so the resulting window messages are processed.
                typeof(Control).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(host, null);
                Application.DoEvents();
            }
            // The earlier channel has reached its end, so a fresh channel is opened and fused to
            // the view again.
            view.SetVideoChannelFuse(channel = Open(path), false);
            pts.Clear();
            while (channel.NextFrame())
            {
                // By the time NextFrame returns, the overlay has already added this frame's PTS,
                // so pts.Count - 1 indexes the current colour. x 60 lies left of where the cropped
                // frame starts and should be black, while x 70 lies inside it.
                Assert.Equal(new[] { Color.FromArgb(0, 0, 0), s_colours[pts.Count - 1] }, new[] { Shown(view, 60, 50), Shown(view, 70, 50) });
            }
            Assert.Equal(new long[] { 100, 200, 300 }, pts);
        }

        /// <summary>
        /// A target boxed from pixel (2, 1) to (5, 4) of a blue frame, in a VMTI packet of its own
        /// and then embedded in a UAS one (tag 74): its box is drawn around those pixels, from
        /// window x 67 to 133 and y 17 to 83.
        /// </summary>
        [Fact]
        public unsafe void VmtiOverlayDrawsTheTargetsBoxAtItsPixels()
        {
            byte[] vmti;
            using (XVMTILocalSetEncoder encoder = new XVMTILocalSetEncoder())
            {
                // The box coordinates are given in frame pixels, so the frame size is set to the
                // recorded 8 x 6.
                encoder.SetFrameSize(8, 6);
                Assert.True(encoder.SetTargetSeries(new[] { new XVTarget { TargetID = 1, SetBoundingBox = true, TopLeft = new XVertex2i(2, 1), BottomRight = new XVertex2i(5, 4) } }));
                vmti = encoder.GetPacket();
            }
            byte[] uas;
            using (XUASLocalSetEncoder encoder = new XUASLocalSetEncoder())
            {
                // The VMTI set without its key and length.
                Assert.True(encoder.SetTagItemDefined(74, vmti.Skip(17).ToArray()));
                uas = encoder.GetPacket();
            }
            string path = Path.Combine(m_dir, "vmti.xvd");
            XFrameCaptureBuffer frame = Frame((x, y) => Color.Blue);
            using (XVideoEncoder encoder = new XVideoEncoder(null))
            {
                Assert.True(encoder.Open(path));
                // The same blue picture is recorded twice: first with the plain VMTI packet, then
                // with the UAS packet that embeds it. Both frames must show the same box.
                foreach (byte[] data in new[] { vmti, uas })
                {
                    Assert.True(encoder.EncodeVideoFrame(frame, false));
                    Assert.True(encoder.EncodeDataFrame(data, true));
                }
            }
            frame.Release();
            XVideoChannel channel;
            NXVideoView view = Play(path, out channel, Own(new NXVideoLayerOverlayVMTI()));

            while (channel.NextFrame())
            {
                using (Bitmap shot = ImageViewTests.Screen(view))
                {
                    Func<int, int, bool> box = (x, y) => shot.GetPixel(x, y).ToArgb() == Color.Yellow.ToArgb();
                    // Columns are 133 / 8 pixels wide from x 33, so the left edge is 33 + 2 * 16.6
                    // ≈ 67 and the right edge, after column 5, is 33 + 6 * 16.6 ≈ 133. Rows are
                    // 100 / 6 high, giving 17 and 83. Exactly two yellow hits per line means only
                    // the edges are drawn.
                    Assert.Equal(new[] { 67, 133 }, Enumerable.Range(0, 200).Where(x => box(x, 50)));
                    Assert.Equal(new[] { 17, 83 }, Enumerable.Range(0, 100).Where(y => box(100, y)));
                }
            }
        }

        [Fact]
        public void CapturedFrameIsResizedAndSavedAsPngAndJpeg()
        {
            XVideoChannel channel;
            NXVideoView view = Play(RecordColours(), out channel);
            XFrameCaptureBuffer capture = new XFrameCaptureBuffer();
            // The capture is set before the first NextFrame so that the first rendered frame lands
            // in it. It holds the view's 200 x 100 image, not the 8 x 6 source frame.
            view.FrameCapture = capture;
            try
            {
                Assert.True(channel.NextFrame());
                Assert.True(capture.Captured);

                XFramePicture frame = Own(new XFramePicture(capture, false));
                Assert.Equal(200, frame.XSize);
                Assert.Equal(100, frame.YSize);
                XFramePicture small = Own(frame.Resize(50, 25, true));
                Assert.Equal(50, small.XSize);
                Assert.Equal(25, small.YSize);

                string error;
                string png = Path.Combine(m_dir, "frame.png"), jpeg = Path.Combine(m_dir, "frame.jpg");
                Assert.True(small.SaveFrame(png, "png", null, out error, null));
                // Saving as PNG succeeds but leaves a message mentioning EXIF, whereas the JPEG
                // save below leaves the message empty.
                Assert.Contains("EXIF", error);
                Assert.True(small.SaveFrame(jpeg, "JPG", null, out error, null));
                Assert.Equal(string.Empty, error);
                foreach (string file in new[] { png, jpeg })
                {
                    using (Bitmap saved = new Bitmap(file))
                    {
                        Assert.Equal(new Size(50, 25), saved.Size);
                        // The centre pixel of the red first frame is checked with loose bounds
                        // because JPEG compression alters colours.
                        Assert.True(saved.GetPixel(25, 12).R > 200 && saved.GetPixel(25, 12).G < 50);
                    }
                }
            }
            finally
            {
                // The view is detached from the capture before the buffer is released.
                view.FrameCapture = null;
                capture.Release();
            }
        }

        [Fact]
        public void ClosingTheHostDestroysTheViewAndLayersLeaveOnlyTheirOwnView()
        {
            NXVideoLayerOverlay overlay = Own(new NXVideoLayerOverlay());
            XVideoChannel channel;
            NXVideoView view = Play(RecordColours(), out channel, overlay);
            NXVideoView other = Own(new NXVideoView());
            m_forms.Add(ImageViewTests.Host(other));

            // The other view never held the overlay, so removing it from there fails, while
            // removing it from its own view succeeds.
            Assert.False(other.RemoveRenderLayer(overlay));
            Assert.True(view.RemoveRenderLayer(overlay));

            // Closing the host form destroys the view through the engine.
            ImageViewTests.Close(other.FindForm());
            // VidViews lists the engine's views, and the closed host's view must no longer be
            // among them.
            Assert.DoesNotContain(other, NXVideoView.m_VidEngine.VidViews.Cast<NXVideoView>());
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

            // The wheel delta 120 sits in the high word of wParam. The overlay answers true, so
            // the filter reports the message as taken.
            Message wheel = Message.Create(view.Handle, 0x020A, (IntPtr)(120 << 16), IntPtr.Zero);
            Assert.True(Application.FilterMessage(ref wheel));
            Assert.Equal(new[] { 0x020A }, messages);
        }

        [Fact]
        public void ResizeWithoutFitCropsTheOverflowInsteadOfSqueezing()
        {
            // The red channel is 30 * x, giving 0 to 210 across the 8 columns, which fits in a
            // byte.
            XFrameCaptureBuffer buffer = Frame((x, y) => Color.FromArgb(30 * x, 0, 0));
            XFramePicture frame = Own(new XFramePicture(buffer, false));
            buffer.Release();

            // 8 x 6 into 4 x 6 keeps the scale 1: neighbouring pixels are neighbouring columns.
            XFramePicture small = Own(frame.Resize(4, 6, false));
            byte[] row = new byte[3 * 4];
            // Each row of the 4-pixel result is 3 * 4 = 12 bytes, so this offset reads row 3.
            Marshal.Copy(small.GetDataPtrRGB() + 3 * 4 * 3, row, 0, row.Length);
            // A step of 30 per pixel means adjacent source columns were kept. Squeezing 8 columns
            // into 4 would give steps of about 60.
            Assert.Equal(new[] { 30, 30, 30 }, new[] { row[3] - row[0], row[6] - row[3], row[9] - row[6] });
        }

        [Fact]
        public void SaveFrameFailsForAnEmptyPath()
        {
            XFrameCaptureBuffer buffer = Frame((x, y) => Color.Red);
            XFramePicture frame = Own(new XFramePicture(buffer, false));
            buffer.Release();
            string error;
            // An empty path makes the save fail and sets a non-empty error message.
            Assert.False(frame.SaveFrame("", "PNG", null, out error, null));
            Assert.NotEmpty(error);
        }
    }
}
