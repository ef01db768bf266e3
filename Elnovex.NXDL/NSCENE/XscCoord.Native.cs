namespace Elnovex.NXDL.NSCENE
{
    public partial class XscCoord
    {
        /// <summary>
        /// y and z follow x in the native block; no null check, as for x.
        /// </summary>
        public unsafe double y
        {
            get { return ((double*)m_pObj)[1]; }
            set { ((double*)m_pObj)[1] = value; }
        }

        public unsafe double z
        {
            get { return ((double*)m_pObj)[2]; }
            set { ((double*)m_pObj)[2] = value; }
        }

        private unsafe void fci()
        {
            if (m_pObj != null)
            {
                global::Module1.delete((void*)m_pObj, 120ul);
                m_pObj = null;
            }
        }
    }
}
