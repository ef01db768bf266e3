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
        /// Sensor parameters recorded with a frame play back with it: a strict UAS decoder reads
        /// each value back within its tag's resolution and the time in microseconds, and the
        /// frame saves as JPEG with that metadata.
        /// </summary>
        [Fact]
        public unsafe void RecordedSensorParametersDecodeBackWithinTheirResolution()
        {
            string path = Path.Combine(m_dir, "uas.ts");
            XFrameCaptureBuffer capture = Frame((x, y) => Color.Red);
            using (XVideoEncoder encoder = new XVideoEncoder(null))
            {
                Assert.True(encoder.Open(path));
                long pts = long.MinValue;
                Assert.True(encoder.EncodeVideoFrame(capture, false));
                Assert.True(encoder.EncodeUasSensorParameters(new XVertex3d(250.5, -12.25, 33.3), new XVertex3d(127.123456, -37.654321, 1234.5),
                    new XVertex3d(300.1, -45.6, -2.2), false, new XVertex2d(30.5, 17.25), new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc), true, ref pts, false));
            }
            capture.Release();

            List<string> played = new List<string>();
            NXImageLayerVideo layer = Own(new NXImageLayerVideo());
            layer.OnRenderFrame += (sender, picture, sensor, metad, buffer) =>
            {
                using (XUASLocalSetDecoder decoder = new XUASLocalSetDecoder(true))
                {
                    Assert.True(decoder.Decode(ref metad));
                    Assert.Equal(new[] { 1, 2, 5, 6, 7, 13, 14, 15, 16, 17, 18, 19, 20, 65 }, decoder.TagList);
                }
                // Within half a step: 2-byte angles 0.006 degree or finer, 4-byte ones 1e-7, height 0.3 m.
                Assert.Equal(new[] { 250.5, -12.25, 33.3 }, new[] { metad.PlatformHeading.deg, metad.PlatformPitch.deg, metad.PlatformRoll.deg }, new Near(0.0028));
                Assert.Equal(new[] { 127.123456, -37.654321 }, new[] { metad.SensorPosition.lond, metad.SensorPosition.latd }, new Near(1e-6));
                Assert.Equal(new[] { 1234.5 }, new[] { metad.SensorPosition.hgt }, new Near(0.16));
                // A full-circle angle of -2.2 degrees comes back as 357.8.
                Assert.Equal(new[] { 300.1, -45.6, 357.8 }, new[] { metad.RelativeAzimuth.deg, metad.RelativeElevation.deg, metad.RelativeRoll.deg }, new Near(1e-6));
                Assert.Equal(new[] { 30.5, 17.25 }, new[] { metad.HorizontalFOV.deg, metad.VerticalFOV.deg }, new Near(0.0014));
                string error;
                played.Add(metad.Timestamp + " " + picture.SaveFrame(Path.Combine(m_dir, "frame.jpg"), "JPG", metad, out error, null));
            };
            XVideoChannel channel = Open(path);
            layer.SetVideoChannel(channel);
            while (channel.NextFrame())
            {
            }
            Assert.Equal(new[] { "1577836800000000 True" }, played);
        }

        /// <summary>
        /// Compares numbers to within a tolerance.
        /// </summary>
        internal sealed class Near : IEqualityComparer<double>
        {
            private readonly double m_tolerance;

            public Near(double tolerance)
            {
                m_tolerance = tolerance;
            }

            public bool Equals(double a, double b)
            {
                return Math.Abs(a - b) <= m_tolerance;
            }

            public int GetHashCode(double d)
            {
                return 0;
            }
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
