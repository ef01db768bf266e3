using System;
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
        [Fact]
        public unsafe void RecordedPicturesAndDataFramesPlayBackFrameByFrame()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ts");
            XFrameCaptureBuffer capture = new XFrameCaptureBuffer();
            try
            {
                capture.SetSize(4, 3, true);
                using (XVideoEncoder encoder = new XVideoEncoder(null))
                {
                    Assert.True(encoder.Open(path));
                    for (int i = 0; i < 3; i++)
                    {
                        Assert.True(encoder.EncodeVideoFrame(capture, false));
                        Assert.True(encoder.EncodeDataFrame(new byte[] { 1, 2, (byte)i }, true));
                    }
                }
                using (XVideoChannel channel = new XVideoChannel())
                {
                    Assert.True(channel.Open(path));
                    Assert.True(channel.NextFrame());
                    Assert.True(channel.NextFrame());
                    Assert.True(channel.NextFrame());
                    Assert.False(channel.NextFrame());
                    channel.Close();
                }
            }
            finally
            {
                capture.Release();
                File.Delete(path);
            }
        }

        [Fact]
        public unsafe void EncoderRefusesWithoutAFilePixelsSensorOrValidTime()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ts");
            XFrameCaptureBuffer capture = new XFrameCaptureBuffer();
            XFrameCaptureBuffer empty = new XFrameCaptureBuffer();
            try
            {
                capture.SetSize(2, 2, true);
                using (XVideoEncoder encoder = new XVideoEncoder(null))
                {
                    // Nothing is open yet.
                    Assert.False(encoder.EncodeVideoFrame(capture, false));
                    Assert.False(encoder.EncodeDataFrame(new byte[] { 1 }, false));
                    string error;
                    Assert.False(encoder.Open(new XEncodeParam(), out error));
                    Assert.False(string.IsNullOrEmpty(error));
                    Assert.False(encoder.Open((XEncodeParam)null));

                    Assert.True(encoder.Open(path));
                    // A capture buffer with no pixels, a missing sensor, a time before 1970.
                    Assert.False(encoder.EncodeVideoFrame(empty, false));
                    Assert.False(encoder.EncodeFrameSensorParameters(null, new XVertex3d(1, 2, 3), false));
                    long pts = long.MinValue;
                    Assert.False(encoder.EncodeUasSensorParameters(new XVertex3d(1, 2, 3), null, null, false, null, new DateTime(1969, 12, 31), false, ref pts, false));
                    Assert.True(encoder.EncodeUasSensorParameters(new XVertex3d(1, 2, 3), null, null, false, null, new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc), false, ref pts, false));
                }
            }
            finally
            {
                capture.Release();
                empty.Release();
                File.Delete(path);
            }
        }
    }
}
