/*
 * Forwards each vertex that XGraphics hands to a Milmap view, whether given as three doubles or as
 * an XVertex3d, to Module1.glVertex3d unchanged. The adapter holds the NXMilmapDrawArgs it was
 * built with and drops that reference on disposal, whether disposal comes from Dispose or from the
 * finalizer.
 */
using System;
using System.Runtime.InteropServices;
using Elnovex.XDL;
using Elnovex.NXDL.NGR;

namespace Elnovex.NXDL.NXMilmap
{
    /// <summary>
    /// Graphics adapter that sends vertices straight to the view that renders (Module1.glVertex3d).
    /// </summary>
    public   class XMilmapGraphics : XGraphics
    {
        private NXMilmapDrawArgs m_DrawArgs;

        /// <summary>
        /// The native vertex entry point the other views' graphics call too.
        /// </summary>
        private static void glVertex3d(double x, double y, double z) => Module1.glVertex3d(x, y, z);

        public XMilmapGraphics(NXMilmapDrawArgs args)
        {
            try
            {
                this.m_DrawArgs = args;
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }
        ~XMilmapGraphics()
        {
            this.Dispose(false);
        }
        private void OnDispose()
        {
            ReleaseDrawArgs();
        }
        private void ReleaseDrawArgs()
        {
            this.m_DrawArgs = null;
        }
        public override void xglVertex3d(double x, double y, double z)
        {
            glVertex3d(x, y, z);
            // Keeps this adapter reachable until the forwarded call returns, so the finalizer
            // cannot run Dispose(false) while a vertex is still being sent.
            GC.KeepAlive(this);
        }
        public override void xglVertex3d(XVertex3d v)
        {
            glVertex3d(v.x, v.y, v.z);
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Both branches drop the draw-args reference first and then call the base Dispose with the
        /// same flag inside finally, so base cleanup still runs if the release step throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    OnDispose();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    ReleaseDrawArgs();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }
}
