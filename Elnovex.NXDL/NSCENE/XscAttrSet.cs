/*
 * Wraps an 80-byte native attribute set. The constructor allocates the block with Module1.@new and
 * builds it with exp. Disposal runs exo before handing the block back to Module1.delete. ShowName
 * reads and writes the first byte of that block directly. The native pointer is the only state:
 * once disposal clears it, ShowName reads false and ignores writes.
 */
using System.Runtime.ExceptionServices;
using Elnovex.XDL.SCENE;

namespace Elnovex.NXDL.NSCENE
{
    public class XscAttrSet : System.IDisposable
    {
        internal unsafe Elnovex.XDL.SCENE.XscAttrSet* m_pNative;

        public unsafe XscAttrSet()
        {
            // If exp throws, the catch frees the raw 80-byte block so it does not leak, then
            // rethrows, so no wrapper is produced.
            var pthis = (Elnovex.XDL.SCENE.XscAttrSet*)global::Module1.@new(80ul);
            Elnovex.XDL.SCENE.XscAttrSet* pnative;
            try {
                pnative = pthis != null ? global::Module1.exp(pthis) : null;
            } catch {
                if (pthis != null)
                    global::Module1.delete((void*)pthis, 80ul);
                throw;
            }
            m_pNative = pnative;
            System.GC.KeepAlive(this);
        }

        public unsafe bool ShowName
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                var pNative = m_pNative;
                if (pNative == null)
                    return false;
                // Any nonzero byte counts as true; the setter stores the bool through a bool
                // pointer into that same first byte.
                return *(byte*)pNative != 0;
            }
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                var pNative = m_pNative;
                if (pNative != null)
                    *(bool*)pNative = value;
            }
        }

        private void DisposeManaged()
        {
            DisposeNative();
        }

        private unsafe void DisposeNative()
        {
            var pNative = m_pNative;
            if (pNative != null) {
                global::Module1.exo(pNative);
                global::Module1.delete((void*)pNative, 80ul);
                // Clearing the pointer makes any later disposal a no-op instead of a second exo
                // and delete.
                m_pNative = null;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing) {
                DisposeManaged();
            } else {
                DisposeNative();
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
