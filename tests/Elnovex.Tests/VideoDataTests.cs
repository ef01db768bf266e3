using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Elnovex.NXDL;
using Elnovex.NXDL.NGR;
using Elnovex.NXDL.NXVideo;
using Xunit;

namespace Elnovex.Tests
{
    /// <summary>
    /// Part 014: recording with XVideoEncoder (pictures, data frames, sensor parameters).
    /// </summary>
    public class VideoDataTests : VideoTestBase
    {
        /// <summary>
        /// A frame recorded with UAS sensor parameters holding only a time and the platform
        /// attitude (highest tag 7) plays back with the time in microseconds and saves as JPEG
        /// with that metadata.
        /// </summary>
        [Fact]
        public unsafe void RecordedSensorTimePlaysBackInMicrosecondsAndSavesWithTheFrame()
        {
            string path = Path.Combine(m_dir, "uas.ts");
            XFrameCaptureBuffer capture = Frame((x, y) => Color.Red);
            using (XVideoEncoder encoder = new XVideoEncoder(null))
            {
                Assert.True(encoder.Open(path));
                long pts = long.MinValue;
                Assert.True(encoder.EncodeVideoFrame(capture, false));
                Assert.True(encoder.EncodeUasSensorParameters(new XVertex3d(1, 2, 3), null, null, false, null, new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc), true, ref pts, false));
            }
            capture.Release();

            List<string> played = new List<string>();
            NXImageLayerVideo layer = Own(new NXImageLayerVideo());
            layer.OnRenderFrame += (sender, picture, sensor, metad, buffer) =>
            {
                string error;
                Assert.True(metad.Decode());
                played.Add(metad.Timestamp + " " + picture.SaveFrame(Path.Combine(m_dir, "frame.jpg"), "JPG", metad, out error, null));
            };
            XVideoChannel channel = Open(path);
            layer.SetVideoChannel(channel);
            while (channel.NextFrame())
            {
            }
            Assert.Equal(new[] { "1577836800000000 True" }, played);
        }

        [Fact]
        public unsafe void EncoderRefusesWithoutParamOrWithATimeBefore1970()
        {
            using (XVideoEncoder encoder = new XVideoEncoder(null))
            {
                Assert.False(encoder.Open((XEncodeParam)null));

                Assert.True(encoder.Open(Path.Combine(m_dir, "uas.ts")));
                // A time before 1970.
                long pts = long.MinValue;
                Assert.False(encoder.EncodeUasSensorParameters(new XVertex3d(1, 2, 3), null, null, false, null, new DateTime(1969, 12, 31), false, ref pts, false));
            }
        }
    }
}
