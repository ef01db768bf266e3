using System;

namespace Elnovex.NXDL.NXVideo
{
    /// <summary>
    /// A video source (a file) played frame by frame: each NextFrame hands the next frame, with the
    /// last data frame before it, to the views, layers and filters that take the channel. A channel
    /// must outlive the views and layers that play it: they keep its native pointer.
    /// </summary>
    public unsafe class XVideoChannel : IDisposable
    {
        /// <summary>
        /// No PTS or timestamp.
        /// </summary>
        public const long InvalidPts = long.MinValue;
        public const ulong InvalidTimestamp = ulong.MaxValue;

        private static readonly DateTime s_epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private Elnovex.XDL.VD.XVideoChannel* m_pChannel;

        public XVideoChannel()
        {
            m_pChannel = (Elnovex.XDL.VD.XVideoChannel*)Module1.@new((ulong)sizeof(Elnovex.XDL.VD.XVideoChannel));
        }

        ~XVideoChannel()
        {
            Dispose(false);
        }

        public Elnovex.XDL.VD.XVideoChannel* GetNativeChannel()
        {
            return m_pChannel;
        }

        /// <summary>
        /// A timestamp (microseconds since 1970-01-01 UTC) as a UTC time; the default time for
        /// InvalidTimestamp.
        /// </summary>
        public static DateTime TimeStampToDateTime(ulong timestamp)
        {
            return timestamp == InvalidTimestamp ? new DateTime() : s_epoch.AddTicks((long)timestamp * 10);
        }

        /// <summary>
        /// Opens the file at url; false when it is missing or no video file.
        /// </summary>
        public bool Open(string url)
        {
            bool ret = m_pChannel != null && m_pChannel->Open(url);
            GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// Plays the next frame; false at the end of the file or when none is open.
        /// </summary>
        public bool NextFrame()
        {
            bool ret = m_pChannel != null && m_pChannel->NextFrame();
            GC.KeepAlive(this);
            return ret;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (m_pChannel != null)
            {
                Module1.delete(m_pChannel, (ulong)sizeof(Elnovex.XDL.VD.XVideoChannel));
                m_pChannel = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
