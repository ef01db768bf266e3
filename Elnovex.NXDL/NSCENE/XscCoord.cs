/*
 * Wraps a 120-byte native coordinate. Each of the four constructors allocates the block with
 * Module1.@new and then runs one of the eye overloads. The overloads copy another wrapper's native
 * coordinate, take the x, y and z of an XVertex3d, take three doubles, or take no arguments. If
 * eye throws, the raw block is deleted and the exception rethrown. The x property works directly
 * on the first double of the native block, and both disposal paths end in fci.
 */
using System;
using System.Runtime.ExceptionServices;
using Elnovex.XDL.SCENE;

namespace Elnovex.NXDL.NSCENE
{
    public partial class XscCoord : IDisposable
    {
        internal unsafe Elnovex.XDL.SCENE.XscCoord* m_pObj;

        public unsafe XscCoord(ref XscCoord val)
        {
            var pthis = (Elnovex.XDL.SCENE.XscCoord*)global::Module1.@new(120ul);
            Elnovex.XDL.SCENE.XscCoord* pnative;
            try {
                // The copy reads val.m_pObj, so val must still hold a live native coordinate when
                // this runs.
                pnative = pthis != null ? global::Module1.eye(pthis, val.m_pObj) : null;
            } catch {
                if (pthis != null)
                    global::Module1.delete((void*)pthis, 120ul);
                throw;
            }
            m_pObj = pnative;
            System.GC.KeepAlive(this);
        }

        public unsafe XscCoord(ref XVertex3d val)
        {
            var pthis = (Elnovex.XDL.SCENE.XscCoord*)global::Module1.@new(120ul);
            Elnovex.XDL.SCENE.XscCoord* pnative;
            try {
                if (pthis != null) {
                    // The vertex is copied into a local before its three components are passed to
                    // eye.
                    var vertex = val;
                    pnative = global::Module1.eye(pthis, vertex.x, vertex.y, vertex.z);
                } else {
                    pnative = null;
                }
            } catch {
                if (pthis != null)
                    global::Module1.delete((void*)pthis, 120ul);
                throw;
            }
            m_pObj = pnative;
            System.GC.KeepAlive(this);
        }

        public unsafe XscCoord(double x, double y, double z)
        {
            var pthis = (Elnovex.XDL.SCENE.XscCoord*)global::Module1.@new(120ul);
            Elnovex.XDL.SCENE.XscCoord* pnative;
            try {
                pnative = pthis != null ? global::Module1.eye(pthis, x, y, z) : null;
            } catch {
                if (pthis != null)
                    global::Module1.delete((void*)pthis, 120ul);
                throw;
            }
            m_pObj = pnative;
            System.GC.KeepAlive(this);
        }

        public unsafe XscCoord()
        {
            var pthis = (Elnovex.XDL.SCENE.XscCoord*)global::Module1.@new(120ul);
            Elnovex.XDL.SCENE.XscCoord* pnative;
            try {
                pnative = pthis != null ? global::Module1.eye(pthis) : null;
            } catch {
                if (pthis != null)
                    global::Module1.delete((void*)pthis, 120ul);
                throw;
            }
            m_pObj = pnative;
            System.GC.KeepAlive(this);
        }

        public unsafe double x
        {
            // There is no null check here, unlike ShowName in XscAttrSet, so x must only be used
            // while m_pObj points at a constructed coordinate.
            get { return *(double*)m_pObj; }
            set { *(double*)m_pObj = value; }
        }

        private void DisposeManaged()
        {
            fci();
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            // Both branches end in fci, so Dispose(true) and Dispose(false) release the native
            // coordinate the same way.
            if (disposing) {
                DisposeManaged();
            } else {
                fci();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
            System.GC.KeepAlive(this);
        }
    }
}
