using System;

namespace Elnovex.NXDL.NXVideo
{
    public partial class NXVideoView
    {
        /// <summary>
        /// The ground point (at height) seen at a point of the current frame, or of the frame at
        /// nPts, in the view's coordinate system. False when the frame has no sensor model.
        /// </summary>
        public bool WorldToSpace(XVertex2d ptWorld, double height, out XGeoPoint ptSpace)
        {
            return WorldToSpace(XVideoChannel.InvalidPts, ptWorld, height, out ptSpace);
        }

        public bool WorldToSpace(XVertex2d ptWorld, double height, out XVertex3d ptSpace)
        {
            return WorldToSpace(XVideoChannel.InvalidPts, ptWorld, height, out ptSpace);
        }

        public unsafe bool WorldToSpace(long nPts, XVertex2d ptWorld, double height, out XGeoPoint ptSpace)
        {
            double lon = 0, lat = 0, alt = 0;
            bool ret = m_pVideoView != null && m_pVideoView->WorldToSpace(nPts, ptWorld.x, ptWorld.y, height, out lon, out lat, out alt);
            ptSpace = XGeoPoint.FromDegree(lon, lat, alt);
            GC.KeepAlive(this);
            return ret;
        }

        /// <summary>
        /// The same point as earth-centred (ECR) coordinates.
        /// </summary>
        public bool WorldToSpace(long nPts, XVertex2d ptWorld, double height, out XVertex3d ptSpace)
        {
            XGeoPoint geo;
            bool ret = WorldToSpace(nPts, ptWorld, height, out geo);
            ptSpace = ret ? geo.EcrCoord : new XVertex3d();
            return ret;
        }
    }
}
