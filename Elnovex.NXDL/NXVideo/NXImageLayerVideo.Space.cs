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
        /// The channel whose frames the layer renders; null detaches it from the one it has. A
        /// disposed layer (its block freed, m_pLayerBase cleared) does nothing.
        /// </summary>
        public unsafe void SetVideoChannel(XVideoChannel channel)
        {
            if (m_VideoChannel != channel && m_pLayerBase != null)
            {
                Elnovex.XDL.VD.XImageLayerVideo.SetVideoChannel(m_pNativeLayer, channel != null ? channel.GetNativeChannel() : null);
                m_VideoChannel = channel;
            }
            GC.KeepAlive(this);
        }

        // The mapping between the view's world and space is the native sensor model's; this build
        // has none (as for the video view), so the cores map no point: false and a null point.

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
        public bool WorldToSpace(long nPts, XVertex2d ptWorld, double height, out XGeoPoint ptSpace)
        {
            ptSpace = null;
            return false;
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
        public bool SpaceToWorld(long nPts, XVertex3d ptSpace, out XVertex2d ptWorld)
        {
            ptWorld = null;
            return false;
        }
    }
}
