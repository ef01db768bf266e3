using Elnovex.NXDL.NCC;
using Elnovex.NXDL.NVC;

namespace Elnovex.NXDL.NIO
{
    public partial class XVectorIO
    {
        /// <summary>
        /// No vector format is read in this build yet: null, with strError set.
        /// </summary>
        public XvcBase LoadFile(string strFileName, out string strError, ref XSpatialReference pInSR, out bool bTransformed, bool bTransform)
        {
            bTransformed = false;
            strError = "Vector files are not read in this build.";
            return null;
        }
    }
}
