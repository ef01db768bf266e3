namespace Elnovex.NXDL.NRS
{
    /// <summary>
    /// Values by section; the overloads without a section use "BASIC".
    /// </summary>
    public partial class XRSMetaData
    {
        /// <summary>
        /// The section's keys in ordinal order; empty after disposal.
        /// </summary>
        public unsafe string[] GetKeyList(string strSection)
        {
            return (m_pMetaData != null) ? Module1.GetMetaDataKeyList(m_pMetaData, strSection) : new string[0];
        }

        /// <summary>
        /// An empty string for a key the section does not hold.
        /// </summary>
        public unsafe string GetValue(string strKey, string strSection)
        {
            return (m_pMetaData != null) ? Module1.GetMetaDataValue(m_pMetaData, strKey, strSection) : string.Empty;
        }

        public unsafe void SetValue(string strKey, string strValue, string strSection)
        {
            if (m_pMetaData != null)
            {
                Module1.SetMetaDataValue(m_pMetaData, strKey, strValue, strSection);
            }
        }

        /// <summary>
        /// Frees the native block and nulls the pointer, so a second call does nothing.
        /// </summary>
        private unsafe void ReleaseNative()
        {
            if (m_pMetaData != null)
            {
                Module1.delete(m_pMetaData, 144ul);
                m_pMetaData = null;
            }
        }
    }
}
