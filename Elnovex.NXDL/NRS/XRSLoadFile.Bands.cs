using System;

namespace Elnovex.NXDL.NRS
{
    /// <summary>
    /// The file's bands, path and rectangle, and its release.
    /// </summary>
    public partial class XRSLoadFile
    {
        public unsafe int NumBand
        {
            get
            {
                int count = (this.m_pXRSFile != null) ? Module1.GetRsFileBandCount(this.m_pXRSFile) : 0;
                GC.KeepAlive(this);
                return count;
            }
        }

        /// <summary>
        /// Null when there is no such band. The band stays the file's: the wrapper keeps this file
        /// alive as its parent, and must not be used after the file is released.
        /// </summary>
        public unsafe XDMBand GetBandAt(int index)
        {
            Elnovex.XDL.RS.XDMBand* pBand = (this.m_pXRSFile != null) ? Module1.GetRsFileBand(this.m_pXRSFile, index) : null;
            if (pBand == null)
            {
                return null;
            }
            XDMBandRawImage band = new XDMBandRawImage(new IntPtr((void*)pBand));
            band.SetParent(this);
            return band;
        }

        /// <summary>
        /// The path the file was read from; null with no native file.
        /// </summary>
        public unsafe string FilePath
        {
            get
            {
                string path = (this.m_pXRSFile != null) ? Module1.GetRsFilePath(this.m_pXRSFile) : null;
                GC.KeepAlive(this);
                return path;
            }
        }

        /// <summary>
        /// Band 0's rectangle, in the order XDMBand.SetBoundRect takes it; the arguments stay as
        /// they are when the file has no band.
        /// </summary>
        public void GetBoundRect(ref double minx, ref double maxx, ref double miny, ref double maxy)
        {
            XDMBand band = this.GetBandAt(0);
            if (band != null)
            {
                band.GetBoundRect(ref minx, ref maxx, ref miny, ref maxy);
            }
        }

        /// <summary>
        /// Frees the native file with its bands; afterwards the file reads as having none.
        /// </summary>
        public unsafe void Release()
        {
            if (this.m_pXRSFile != null)
            {
                Module1.DeleteRsFile(this.m_pXRSFile);
                this.m_pXRSFile = null;
            }
            this.m_SR = null;
            Xfn.RemoveFromGCArray(this);
        }
    }
}
