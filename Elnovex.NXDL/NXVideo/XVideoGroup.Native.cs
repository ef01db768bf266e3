using System;
using Elnovex.NXDL.NSM;

namespace Elnovex.NXDL.NXVideo
{
    public partial class XVideoGroup
    {
        /// <summary>
        /// The channels the group syncs, the one at nRefIdx giving the reference timeline (and
        /// starting the group); the group becomes a sink of each. False for no channels or an
        /// index outside them.
        /// </summary>
        public unsafe bool SetChannels(XVideoChannel[] channels, int nRefIdx)
        {
            if (m_pVideoGroup == null || channels == null || channels.Length == 0 || nRefIdx < 0 || nRefIdx >= channels.Length)
            {
                return false;
            }
            Elnovex.XDL.VD.XVideoChannel** natives = stackalloc Elnovex.XDL.VD.XVideoChannel*[channels.Length];
            for (int i = 0; i < channels.Length; i++)
            {
                natives[i] = channels[i].GetNativeChannel();
            }
            global::Module1.VideoGroupSetChannels(m_pVideoGroup, natives, channels.Length);
            m_arrChannels = channels;
            m_nRefIdx = nRefIdx;
            m_refChannel = channels[nRefIdx];
            m_startChannel = channels[nRefIdx];
            GC.KeepAlive(this);
            return true;
        }

        /// <summary>
        /// The native group's frame filter: its channels, frames and data go to OnSyncFrameGroup,
        /// each channel as the one of the group with that native channel.
        /// </summary>
        private unsafe void GroupFrameFilter_Inner(Elnovex.XDL.VD.XVideoGroup* pGroup, int count, Elnovex.XDL.VD.XVideoChannel** channels, Elnovex.XDL.VD.XFramePicture** frames, Elnovex.XDL.SM.XFrameSensor** sensors, Elnovex.XDL.VD.XMetadFrame** data)
        {
            XVideoChannel[] arrChannels = new XVideoChannel[count];
            XFramePicture[] arrFrames = new XFramePicture[count];
            XFrameSensor[] arrSensors = new XFrameSensor[count];
            XFrameMetad[] arrData = new XFrameMetad[count];
            XVideoChannel[] known = m_arrChannels ?? new XVideoChannel[0];
            for (int i = 0; i < count; i++)
            {
                arrChannels[i] = Array.Find(known, c => c.GetNativeChannel() == channels[i]);
                arrFrames[i] = frames[i] != null ? new XFramePicture(frames[i], false) : null;
                arrSensors[i] = sensors[i] != null ? new XFrameSensor(new IntPtr(sensors[i])) : null;
                arrData[i] = data[i] != null ? new XFrameMetad(data[i], false) : null;
            }
            raise_OnSyncFrameGroup(this, count, arrChannels, arrFrames, arrSensors, arrData);
        }

        private unsafe void ReleaseUnmanaged()
        {
            if (DesignHelper.RemoveFromGCArray(this) && m_pVideoGroup != null)
            {
                global::Module1.jbm(m_pVideoGroup);
                global::Module1.delete(m_pVideoGroup, 3096uL);
            }
            m_pVideoGroup = null;
            DesignHelper.Free(ref gchFrameFilterInner);
            m_arrChannels = null;
        }
    }
}
