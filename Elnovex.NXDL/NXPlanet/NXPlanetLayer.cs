using System;
using Elnovex.NXDL.NGR;
using Elnovex.XDL.PLANET;

namespace Elnovex.NXDL.NXPlanet
{
    public delegate bool NXPlanetLayerRenderEvent(object sender, NXPlanetDrawArgs args);

    /// <summary>
    /// What the native layer calls as the view renders it, with the native draw args.
    /// </summary>
    public delegate bool NXPlanetLayerRenderEventInner(IntPtr pArgs);

    /// <summary>
    /// An application's render layer on an NXPlanetView: each time the view renders, OnRender
    /// gets draw args whose Graphics draws in geographic coordinates (longitude, latitude in
    /// degrees, altitude in metres).
    /// </summary>
    public class NXPlanetLayer : NXRenderLayer
    {
        /// <summary>
        /// Kept in a field so the delegate lives as long as the native layer holds it.
        /// </summary>
        private NXPlanetLayerRenderEventInner OnRenderInner;

        public event NXPlanetLayerRenderEvent OnRender;

        public unsafe NXPlanetLayer()
        {
            if (!Xfn.DesignMode)
            {
                OnRenderInner = Render;
                XPlanetLayer* p = Module1.XPlanetLayer_New((XPlanetLayer*)Module1.@new((ulong)sizeof(XPlanetLayer)), OnRenderInner);
                InitLayer(new IntPtr(p));
            }
        }

        private bool Render(IntPtr pArgs)
        {
            NXPlanetLayerRenderEvent handler = OnRender;
            using (NXPlanetDrawArgs args = new NXPlanetDrawArgs(pArgs))
            {
                return handler != null && handler(this, args);
            }
        }
    }

    public class NXPlanetDrawArgs : NXDrawArgs
    {
        internal NXPlanetDrawArgs(IntPtr pNative)
        {
            m_pNative = pNative;
            Graphics = new XPlanetGraphics(this);
        }

        internal IntPtr NativePtr
        {
            get { return m_pNative; }
        }

        public override eDrawArgsType Type
        {
            get { return eDrawArgsType.DAT_Planet; }
        }
    }

    /// <summary>
    /// Draws through the view's draw args: x is a longitude, y a latitude (degrees), z an altitude;
    /// the vertices of one render are joined by lines.
    /// </summary>
    public class XPlanetGraphics : XGraphics
    {
        private readonly NXPlanetDrawArgs m_DrawArgs;

        public XPlanetGraphics(NXPlanetDrawArgs args)
        {
            m_DrawArgs = args;
        }

        public override unsafe void xglVertex3d(double x, double y, double z)
        {
            Module1.XPlanetDrawArgs_Vertex((XPlanetDrawArgs*)m_DrawArgs.NativePtr, x, y, z);
            GC.KeepAlive(this);
        }

        public override void xglVertex3d(XVertex3d v)
        {
            xglVertex3d(v.x, v.y, v.z);
        }
    }
}
