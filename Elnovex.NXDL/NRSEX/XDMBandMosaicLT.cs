using Elnovex.NXDL.NRS;
using System;

namespace Elnovex.NXDL.NRSEX
{
    /// <summary>
    /// How the mosaic helper matches the files' histograms: not at all, or each later file to the
    /// first one's mean and spread.
    /// </summary>
    public enum eMosaicHisto
    {
        None = 0,
        MeanStdDev = 1
    }

    /// <summary>
    /// The settings of a mosaic band; it has none of its own yet.
    /// </summary>
    public class XBandParamMosaicLT : XBandParamBase
    {
    }

    public partial class XDMBandMosaicLT
    {
        /// <summary>
        /// Wraps a mosaic band that the helper owns; the helper frees it.
        /// </summary>
        public XDMBandMosaicLT(IntPtr band) : base(band)
        {
        }

        /// <summary>
        /// The band stays the helper's: there is nothing of this wrapper's own to free.
        /// </summary>
        private void nativeDestructorManaged()
        {
        }
    }

    public partial class XGenPMAG
    {
        /// <summary>
        /// Frees the native generator and the image and reference bands it holds; a second call
        /// does nothing.
        /// </summary>
        private unsafe void nativeDestructorManaged()
        {
            if (m_pGenPMAG != null)
            {
                global::Module1.DeletePmag(m_pGenPMAG);
            }
            m_pGenPMAG = null;
            m_pBandImg = null;
            m_pBandRef = null;
        }
    }
}
