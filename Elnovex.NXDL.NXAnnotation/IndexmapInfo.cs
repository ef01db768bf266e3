using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Elnovex.NXDL.NXAnnotation
{
    public class IndexmapInfo
    {
        /// <summary>
        /// Thumbnail name.
        /// </summary>
        public string Name { get; internal set; }
        /// <summary>
        /// Thumbnail file path.
        /// </summary>
        public string FilePath { get; internal set; }
        /// <summary>
        /// Thumbnail picture.
        /// </summary>
        public ImageSource Thumbnail { get; internal set; }
        /// <summary>
        /// These are the lower-left and upper-right corner positions of the thumbnail on the index
        /// map.
        /// </summary>
        public XVertex3d LL { get; internal set; }
        public XVertex3d UR { get; internal set; }
    }
}
