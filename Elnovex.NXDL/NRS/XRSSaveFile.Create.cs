using System;

namespace Elnovex.NXDL.NRS
{
    /// <summary>
    /// Making and releasing the file that bands are bound to before XRasterIO.Export writes it.
    /// </summary>
    public partial class XRSSaveFile
    {
        /// <summary>
        /// An empty native file: no band, an empty spatial reference.
        /// </summary>
        public unsafe XRSSaveFile()
        {
            this.m_pXRSFile = Module1.NewRsFile();
            this.m_SR = null;
        }

        ~XRSSaveFile()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Frees the native file and what is bound to it, except the bands, which stay their
        /// owners'.
        /// </summary>
        public unsafe void Release()
        {
            if (this.m_pXRSFile != null)
            {
                Module1.DeleteRsFile(this.m_pXRSFile);
                this.m_pXRSFile = null;
            }
            this.m_SR = null;
        }
    }
}
