using System;
using System.Collections.Generic;

namespace Elnovex.NXDL.NVC
{
    /// <summary>
    /// A vector data set, as XVectorIO.LoadFile returns it: its objects in file order. Dispose
    /// disposes them.
    /// </summary>
    public partial class XvcBase : IDisposable
    {
        private readonly List<XvcObj> m_objs = new List<XvcObj>();

        public int GetSize()
        {
            return m_objs.Count;
        }

        public XvcObj GetAt(int nIndex)
        {
            return m_objs[nIndex];
        }

        internal void Add(XvcObj obj)
        {
            m_objs.Add(obj);
        }

        public void Dispose()
        {
            foreach (XvcObj obj in m_objs)
            {
                obj.Dispose();
            }
            m_objs.Clear();
        }
    }
}
