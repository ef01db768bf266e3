// Stand-in for the native video engine (Elnovex.XDL.VD.*) that part 014 wraps.
using System;

namespace Elnovex.XDL.VD
{
    public struct XVideoChannel
    {
        public long Reserved;
    }

    public struct XFramePicture
    {
        public long Reserved;
    }
}
