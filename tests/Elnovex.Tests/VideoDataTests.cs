using System;
using System.Collections.Generic;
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
    public class VideoDataTests
    {
        /// <summary>
        /// Frames recorded with UAS sensor parameters play back through an image video layer with
        /// their decoded attitude, position and time, and save as JPEG with that metadata; the
        /// second frame's packet holds only a time and the platform attitude (highest tag 7).
        /// </summary>
        [Fact]
        public unsafe void RecordedSensorParametersPlayBackDecodedAndSaveWithTheFrame()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ts");
            XFrameCaptureBuffer capture = new XFrameCaptureBuffer();
            List<string> saved = new List<string>();
            try
            {
                capture.SetSize(4, 3, true);
                using (XVideoEncoder encoder = new XVideoEncoder(null))
                {
                    Assert.True(encoder.Open(path));
                    long pts = long.MinValue;
                    Assert.True(encoder.EncodeVideoFrame(capture, false));
                    Assert.True(encoder.EncodeUasSensorParameters(new XVertex3d(30, 2, 3), new XVertex3d(127.5, 36.25, 150), null, false, null, new DateTime(2020, 1, 1, 0, 0, 1, DateTimeKind.Utc), true, ref pts, false));
                    Assert.True(encoder.EncodeVideoFrame(capture, false));
                    pts = long.MinValue;
                    Assert.True(encoder.EncodeUasSensorParameters(new XVertex3d(1, 2, 3), null, null, false, null, new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc), true, ref pts, false));
                }
                using (NXImageLayerVideo layer = new NXImageLayerVideo())
                using (XVideoChannel channel = new XVideoChannel())
                {
                    layer.OnRenderFrame += (sender, picture, sensor, metad, buffer) =>
                    {
                        Assert.True(metad.Decode());
                        string jpg = path + saved.Count + ".jpg";
                        string error;
                        using (XGeoPoint pos = metad.SensorPosition)
                        {
                            saved.Add(string.Format("{0} {1:F2} {2:F2} {3:F2} {4:F1} {5}", metad.Timestamp, metad.PlatformHeading.deg,
                                pos != null ? pos.LongitudeDegrees : 0, pos != null ? pos.LatitudeDegrees : 0, pos != null ? pos.Height : 0,
                                picture.SaveFrame(jpg, "JPG", metad, out error, null) && File.Exists(jpg)));
                        }
                        File.Delete(jpg);
                    };
                    Assert.True(channel.Open(path));
                    layer.SetVideoChannel(channel);
                    while (channel.NextFrame())
                    {
                    }
                    channel.Close();
                }
                Assert.Equal(new[] { "1577836801000000 30.00 127.50 36.25 150.0 True", "1577836800000000 1.00 0.00 0.00 0.0 True" }, saved);
            }
            finally
            {
                capture.Release();
                File.Delete(path);
            }
        }

        [Fact]
        public unsafe void EncoderRefusesWithoutAUrlOrParamOrWithATimeBefore1970()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ts");
            try
            {
                using (XVideoEncoder encoder = new XVideoEncoder(null))
                {
                    string error;
                    Assert.False(encoder.Open(new XEncodeParam(), out error));
                    Assert.False(string.IsNullOrEmpty(error));
                    Assert.False(encoder.Open((XEncodeParam)null));

                    Assert.True(encoder.Open(path));
                    // A time before 1970.
                    long pts = long.MinValue;
                    Assert.False(encoder.EncodeUasSensorParameters(new XVertex3d(1, 2, 3), null, null, false, null, new DateTime(1969, 12, 31), false, ref pts, false));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
