using System;
using System.Runtime.InteropServices;
using Elnovex.NXDL.NXImage;

namespace Elnovex.NXDL.NXVideo
{
    public partial class NXImageLayerVideo
    {
        /// <summary>
        /// Makes the native layer; it hands each frame of the channel set by SetVideoChannel to
        /// the OnRenderFrame bridge. A designer gets none.
        /// </summary>
        public unsafe NXImageLayerVideo()
        {
            lblName.Text = "Video Layer";
            Name = "NXImageLayerVideo";
            if (!DesignHelper.DesignMode)
            {
                OnRenderFrame_Inner = Bridge_OnRenderFrame;
                gchRenderFrameInner = GCHandle.Alloc(OnRenderFrame_Inner);
                m_pNativeLayer = Elnovex.XDL.VD.XImageLayerVideo.Create((Elnovex.XDL.VD.XImageLayerVideo*)Module1.@new((ulong)sizeof(Elnovex.XDL.VD.XImageLayerVideo)), OnRenderFrame_Inner);
                m_pLayerBase = (Elnovex.XDL.IMAGE.XImageLayerBase*)m_pNativeLayer;
            }
        }

        /// <summary>
        /// The channel whose frames the layer renders; null detaches it from the one it has.
        /// </summary>
        public unsafe void SetVideoChannel(XVideoChannel channel)
        {
            if (m_VideoChannel != channel && m_pNativeLayer != null)
            {
                Elnovex.XDL.VD.XImageLayerVideo.SetVideoChannel(m_pNativeLayer, channel != null ? channel.GetNativeChannel() : null);
                m_VideoChannel = channel;
            }
            GC.KeepAlive(this);
        }

        // With no sensor model in this build, the world of the view is taken as longitude and
        // latitude in degrees, and the space point is that place at the height given (ECR).

        [return: MarshalAs(UnmanagedType.U1)]
        public bool WorldToSpace(XVertex2d ptWorld, double height, out XGeoPoint ptSpace)
        {
            return WorldToSpace(XVideoChannel.InvalidPts, ptWorld, height, out ptSpace);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool WorldToSpace(XVertex2d ptWorld, double height, out XVertex3d ptSpace)
        {
            return WorldToSpace(XVideoChannel.InvalidPts, ptWorld, height, out ptSpace);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool WorldToSpace(long nPts, XVertex2d ptWorld, double height, out XGeoPoint ptSpace)
        {
            ptSpace = m_pNativeLayer != null && ptWorld != null ? XGeoPoint.FromDegree(ptWorld.x, ptWorld.y, height) : null;
            return ptSpace != null;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool WorldToSpace(long nPts, XVertex2d ptWorld, double height, out XVertex3d ptSpace)
        {
            XGeoPoint point;
            bool result = WorldToSpace(nPts, ptWorld, height, out point);
            ptSpace = result ? point.EcrCoord : null;
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool SpaceToWorld(XVertex3d ptSpace, out XVertex2d ptWorld)
        {
            return SpaceToWorld(XVideoChannel.InvalidPts, ptSpace, out ptWorld);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SpaceToWorld(long nPts, XVertex3d ptSpace, out XVertex2d ptWorld)
        {
            ptWorld = null;
            if (m_pNativeLayer == null || ptSpace == null)
            {
                return false;
            }
            XVertex3d deg = XGeoPoint.FromEcr(ptSpace.x, ptSpace.y, ptSpace.z).GetDegrees();
            ptWorld = new XVertex2d(deg.x, deg.y);
            return true;
        }
    }
}
