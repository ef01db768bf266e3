using System;
using System.Collections.Generic;
using System.Linq;
using Elnovex.XDL;
using Elnovex.XDL.VD;

namespace Elnovex.NXDL.NXVideo
{
    public partial class XFrameMetad
    {
        /// <summary>
        /// True while m_pFrame belongs to someone else (wrapped, not copied).
        /// </summary>
        private bool m_bWrapped;

        /// <summary>
        /// Wraps the native frame, or a copy of it (bCopy) that this object owns.
        /// </summary>
        public unsafe XFrameMetad(XMetadFrame* pFrame, bool bCopy) : this()
        {
            if (pFrame != null)
            {
                ReleaseNative();
                m_pFrame = bCopy ? XMetadFrame.Clone(pFrame) : pFrame;
                m_bWrapped = !bCopy;
            }
            if (m_pFrame != null)
            {
                m_nPts = m_pFrame->Pts;
                m_nTimestamp = m_pFrame->Timestamp;
                m_nStreamID = m_pFrame->StreamID;
            }
        }

        /// <summary>
        /// Decodes the frame as a UAS local set with a decoder of its own.
        /// </summary>
        public bool Decode()
        {
            using (XUASLocalSetDecoder decoder = new XUASLocalSetDecoder())
            {
                return Decode(decoder);
            }
        }

        /// <summary>
        /// The decoded tags' bytes by tag number, with a slot for every tag of the UAS tag table and
        /// every decoded tag (null where a tag is absent), or null before decoding.
        /// </summary>
        public unsafe byte[][] Items
        {
            get
            {
                SortedDictionary<int, byte[]> tags = m_bDecoded && m_pFrame != null ? m_pFrame->DecodedItems() : null;
                if (tags == null)
                {
                    return null;
                }
                byte[][] items = new byte[Math.Max(XUASDatalinkLSInfo.Tags.Max(), tags.Count > 0 ? tags.Keys.Max() : 0) + 1][];
                foreach (KeyValuePair<int, byte[]> kv in tags)
                {
                    items[kv.Key] = kv.Value;
                }
                return items;
            }
        }

        /// <summary>
        /// Takes the values of the decoded tags: platform heading, pitch, roll
        /// (5-7), sensor latitude, longitude, height (13-15), field of view (16, 17), sensor
        /// azimuth, elevation, roll (18-20), slant range (21), target width (22), frame centre
        /// (23-25) and the corners, in full (82-89) or as offsets from the frame centre (26-33).
        /// </summary>
        private unsafe void Update()
        {
            SortedDictionary<int, byte[]> tags = m_pFrame->DecodedItems();
            m_bDecoded = true;
            m_type = eMetadataType.KLV;
            m_attPlatform = Attitude(tags, 5, 6, 7);
            m_pos = Vertex(tags, 14, 13, 15);
            m_attSensor = Attitude(tags, 18, 19, 20);
            m_hFov = Real(tags, 16) ?? 0;
            m_vFov = Real(tags, 17) ?? 0;
            m_slantRange = Real(tags, 21) ?? -1;
            m_targetWidth = Real(tags, 22) ?? -1;
            m_posCenter = Vertex(tags, 24, 23, 25);
            m_arrCornerPos = null;
            for (int i = 0; i < 4; i++)
            {
                XVertex3d full = Vertex(tags, 83 + 2 * i, 82 + 2 * i, 0);
                XVertex3d offset = m_posCenter != null ? Vertex(tags, 27 + 2 * i, 26 + 2 * i, 0) : null;
                XVertex2d corner = full != null ? new XVertex2d(full.x, full.y) : offset != null ? new XVertex2d(m_posCenter.x + offset.x, m_posCenter.y + offset.y) : null;
                if (corner == null)
                    continue;
                m_arrCornerPos = m_arrCornerPos ?? new XVertex2d[4];
                m_arrCornerPos[i] = corner;
            }
        }

        /// <summary>
        /// The number a decoded tag holds, or null.
        /// </summary>
        private static double? Real(SortedDictionary<int, byte[]> tags, int tag)
        {
            byte[] b;
            return tags != null && tags.TryGetValue(tag, out b) ? XUASDatalinkLSInfo.DecodeNumber(tag, b) : null;
        }

        /// <summary>
        /// (x, y, z) from the tags (z: 0 when absent), or null without x and y.
        /// </summary>
        private static XVertex3d Vertex(SortedDictionary<int, byte[]> tags, int x, int y, int z)
        {
            double? vx = Real(tags, x), vy = Real(tags, y), vz = Real(tags, z);
            return vx.HasValue && vy.HasValue ? new XVertex3d(vx.Value, vy.Value, vz ?? 0) : null;
        }

        /// <summary>
        /// Three angles from the tags (0 where absent), or null when all are absent.
        /// </summary>
        private static XVertex3d Attitude(SortedDictionary<int, byte[]> tags, int x, int y, int z)
        {
            double? vx = Real(tags, x), vy = Real(tags, y), vz = Real(tags, z);
            return vx.HasValue || vy.HasValue || vz.HasValue ? new XVertex3d(vx ?? 0, vy ?? 0, vz ?? 0) : null;
        }

        private unsafe void ReleaseNative()
        {
            if (m_pFrame != null && !m_bWrapped)
            {
                XMetadFrame.Delete(m_pFrame);
            }
            m_pFrame = null;
        }
    }

    public partial class XUASDatalinkLocalSetInfo
    {
        public XUASDatalinkLocalSetInfo() : this(XMISBVersions.DefaultUASDatalinkLSVer)
        {
        }

        public unsafe XUASDatalinkLocalSetInfo(int nLSVersion)
        {
            m_nLSVersion = nLSVersion;
            m_dict = new Dictionary<int, string>();
            m_nativePtr = XUASDatalinkLSInfo.Construct((XUASDatalinkLSInfo*)Module1.@new((ulong)sizeof(XUASDatalinkLSInfo)), nLSVersion);
            m_hasOwnPtr = true;
        }

        /// <summary>
        /// The value type of the tag (Unknown for a tag with no info).
        /// </summary>
        public eMetadValType GetValueType(int nTag)
        {
            XMetadItemTypeInfo info;
            return GetItemTypeInfo(nTag, out info) ? info.valType : eMetadValType.Unknown;
        }

        public bool GetItemTypeInfo(int nTag, out XMetadItemTypeInfo info)
        {
            return XUASDatalinkLSInfo.GetItemTypeInfo(nTag, out info);
        }

        private unsafe void ReleaseNative()
        {
            if (m_hasOwnPtr)
            {
                NativeHeap.Free(m_nativePtr);
                m_hasOwnPtr = false;
            }
            m_nativePtr = null;
        }
    }
}
