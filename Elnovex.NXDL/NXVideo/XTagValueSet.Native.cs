using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NXVideo
{
    public unsafe partial class XTagValueSet
    {
        /// <summary>
        /// Wraps the native set pMap (not owned); null starts empty.
        /// </summary>
        public XTagValueSet(XDL.XTagValueSet* pMap)
        {
            m_pMap = pMap;
            m_pBuffer = null;
            m_bAlloc = false;
        }

        /// <summary>
        /// The tags of the set, in order (empty while it wraps none).
        /// </summary>
        public int[] TagList
        {
            get
            {
                int[] tags = m_pMap != null ? new List<int>(XDL.XTagValueSet.Items(m_pMap).Keys).ToArray() : new int[0];
                GC.KeepAlive(this);
                return tags;
            }
        }

        /// <summary>
        /// Makes this set hold the tags of pMap, in a native set of its own.
        /// </summary>
        public void CopyFrom(XDL.XTagValueSet* pMap)
        {
            if (!m_bAlloc)
            {
                m_pOwn = XDL.XTagValueSet.New();
                m_bAlloc = true;
            }
            XDL.XTagValueSet.Copy(m_pOwn, pMap);
            m_pMap = m_pOwn;
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The set CopyFrom made (m_bAlloc); Wrap may point m_pMap elsewhere, this stays to free.
        /// </summary>
        private XDL.XTagValueSet* m_pOwn;

        private void DisposeNative()
        {
            if (m_bAlloc)
            {
                XDL.NativeHeap.Free(m_pOwn);
                m_pOwn = null;
                m_bAlloc = false;
            }
            m_pMap = null;
        }

        /// <summary>
        /// Calls the user codec the dictionary holds for the tag (none: false).
        /// </summary>
        internal static unsafe bool CallUserCodec(Dictionary<int, XVideoMetadUserCodec> codecs, int tagID, byte* data, int size, XDL.XTagValueBuffer* result)
        {
            XVideoMetadUserCodec codec = null;
            codecs?.TryGetValue(tagID, out codec);
            return CallUserCodec(codec, tagID, data, size, result);
        }

        /// <summary>
        /// Calls the user codec for the tag's bytes and puts what it gives in result; false when
        /// there is no codec or it gives nothing.
        /// </summary>
        internal static bool CallUserCodec(XVideoMetadUserCodec codec, int tagID, byte* data, int size, XDL.XTagValueBuffer* result)
        {
            byte[] value = codec != null ? codec(tagID, XDL.NativeHeap.Bytes(data, size)) : null;
            if (value == null || result == null)
            {
                return false;
            }
            result->SetData(value);
            return true;
        }
    }
}
