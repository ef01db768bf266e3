using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Elnovex.NXDL.NGR;
using Elnovex.NXDL.NXVideo;
using Xunit;

namespace Elnovex.Tests
{
    /// <summary>
    /// What the part 014 test classes share: a temp folder, the objects and host forms a test
    /// made (closed and disposed after it), 8 x 6 frames to record, and a view playing a file.
    /// </summary>
    public abstract class VideoTestBase : IDisposable
    {
        protected readonly string m_dir = Path.Combine(Path.GetTempPath(), "nxvideo-" + Guid.NewGuid().ToString("N"));
        private readonly List<IDisposable> m_owned = new List<IDisposable>();
        protected readonly List<Form> m_forms = new List<Form>();

        protected VideoTestBase()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            m_forms.ForEach(ImageViewTests.Close);
            m_owned.ForEach(o => o.Dispose());
            Directory.Delete(m_dir, true);
        }

        protected T Own<T>(T o) where T : IDisposable
        {
            m_owned.Add(o);
            return o;
        }

        /// <summary>
        /// A capture buffer holding an 8 x 6 frame whose pixel (x, y) has the colour pixel(x, y).
        /// </summary>
        protected static XFrameCaptureBuffer Frame(Func<int, int, Color> pixel)
        {
            XFrameCaptureBuffer buffer = new XFrameCaptureBuffer(XFrameCaptureBuffer.eCaptureMode.MANUAL, false, false, 1, 1);
            buffer.SetSize(8, 6, true);
            for (int y = 0; y < 6; y++)
            {
                for (int x = 0; x < 8; x++)
                {
                    Color c = pixel(x, y);
                    Marshal.Copy(new[] { c.R, c.G, c.B }, 0, buffer.RGBPtr + y * buffer.RGBDataLineSize + 3 * x, 3);
                }
            }
            return buffer;
        }

        /// <summary>
        /// A channel playing the file.
        /// </summary>
        protected XVideoChannel Open(string path)
        {
            XVideoChannel channel = Own(new XVideoChannel());
            Assert.True(channel.Open(path));
            return channel;
        }

        /// <summary>
        /// What an image video layer on the channel renders of each frame as the channel plays:
        /// size, first RGB pixel, and its data frame's PTS and bytes.
        /// </summary>
        protected unsafe List<Tuple<int, int, byte[], long, byte[]>> Rendered(XVideoChannel channel)
        {
            List<Tuple<int, int, byte[], long, byte[]>> frames = new List<Tuple<int, int, byte[], long, byte[]>>();
            NXImageLayerVideo layer = Own(new NXImageLayerVideo());
            layer.OnRenderFrame += (sender, picture, sensor, metad, capture) =>
            {
                byte[] rgb = new byte[3];
                Marshal.Copy(picture.GetDataPtrRGB(), rgb, 0, 3);
                frames.Add(Tuple.Create(picture.XSize, picture.YSize, rgb, metad.PTS, metad.GetFrame()->GetData()));
            };
            layer.SetVideoChannel(channel);
            return frames;
        }

        /// <summary>
        /// A view with the layers on a host form, fused with a channel playing the file.
        /// </summary>
        protected NXVideoView Play(string path, out XVideoChannel channel, params NXVideoLayer[] layers)
        {
            NXVideoView view = Own(new NXVideoView());
            m_forms.Add(ImageViewTests.Host(view));
            foreach (NXVideoLayer layer in layers)
            {
                Assert.True(view.AddRenderLayer(layer));
            }
            channel = Open(path);
            view.SetVideoChannelFuse(channel, false);
            return view;
        }
    }
}
