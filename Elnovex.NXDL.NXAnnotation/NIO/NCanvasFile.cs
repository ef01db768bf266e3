using System;
using Elnovex.NXDL.NRS;
using Elnovex.NXDL.NXAnnotation.NAnnotation;

namespace Elnovex.NXDL.NXAnnotation.NIO
{
    /// <summary>
    /// A canvas: the background image, its header, the annotation vectors, and the .nemz package
    /// it was loaded from or saved to. Dispose releases the image and the vectors.
    /// </summary>
    public class NCanvasFile : IDisposable
    {
        public XRSLoadFile ImgFile { get; set; }
        public NanBase VecFile { get; set; }
        public NCanvasFileHeader Header { get; set; }
        public string FilePathNEMZ { get; set; }

        public void Dispose()
        {
            ImgFile?.Dispose();
            ImgFile = null;
            VecFile?.Dispose();
            VecFile = null;
        }
    }
}
