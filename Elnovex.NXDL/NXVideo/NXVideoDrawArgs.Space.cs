using System;
using System.Runtime.InteropServices;
using Elnovex.XDL.VD;

namespace Elnovex.NXDL.NXVideo
{
    public partial class NXVideoDrawArgs
    {
        /// <summary>
        /// The ground point (at height) seen at a point of the frame drawn, or of the frame at
        /// nPts, through the view drawing; false while detached or when the frame has no sensor
        /// model.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool WorldToSpace(XVertex2d ptWorld, double height, out XGeoPoint ptSpace)
        {
            return WorldToSpace(PTS, ptWorld, height, out ptSpace);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool WorldToSpace(XVertex2d ptWorld, double height, out XVertex3d ptSpace)
        {
            XGeoPoint geo;
            bool ret = WorldToSpace(PTS, ptWorld, height, out geo);
            ptSpace = ret ? geo.EcrCoord : new XVertex3d();
            return ret;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool WorldToSpace(long nPts, XVertex2d ptWorld, double height, out XGeoPoint ptSpace)
        {
            double lon = 0, lat = 0, alt = 0;
            XVideoDrawArgs* args = (XVideoDrawArgs*)m_pNative.ToPointer();
            bool ret = args != null && args->View->WorldToSpace(nPts, ptWorld.x, ptWorld.y, height, out lon, out lat, out alt);
            ptSpace = XGeoPoint.FromDegree(lon, lat, alt);
            GC.KeepAlive(this);
            return ret;
        }
    }
}
