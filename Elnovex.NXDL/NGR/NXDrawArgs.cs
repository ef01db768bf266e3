using System;

namespace Elnovex.NXDL.NGR
{
    /// <summary>
    /// What a view passes to its render callbacks: its native draw args and the graphics that
    /// draws through them. Each view has its own kind (Type).
    /// </summary>
    public abstract class NXDrawArgs : IDisposable
    {
        /// <summary>
        /// The view's native draw args; zero while not bound to one.
        /// </summary>
        protected IntPtr m_pNative;

        /// <summary>
        /// The graphics bound to the native draw args; null while not bound.
        /// </summary>
        public XGraphics Graphics { get; protected set; }

        public abstract eDrawArgsType Type { get; }

        /// <summary>
        /// The vertex in the coordinates the view draws in; while not bound, a copy of v.
        /// </summary>
        public unsafe XVertex3d Vertex3d(XVertex3d v)
        {
            double x = v.x, y = v.y, z = v.z;
            if (m_pNative != IntPtr.Zero)
            {
                XDL.GR.Native.XDrawArgsVertex3d(m_pNative.ToPointer(), &x, &y, &z);
            }
            GC.KeepAlive(this);
            return new XVertex3d(x, y, z);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
