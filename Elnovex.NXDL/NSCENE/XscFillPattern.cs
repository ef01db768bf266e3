/*
 * Wraps a 136-byte native fill pattern, built by ezd after Module1.@new and torn down by ezc
 * before Module1.delete. DisposeNative nulls the pointer, so later disposal calls do nothing. The
 * nested eFillPatternType lists eight pattern kinds numbered 0 through 7.
 */
using System;
using System.Runtime.ExceptionServices;
using Elnovex.XDL.SCENE;

namespace Elnovex.NXDL.NSCENE
{
    public class XscFillPattern : IDisposable
    {
        internal unsafe Elnovex.XDL.SCENE.XscFillPattern* m_pNative;

        public unsafe XscFillPattern()
        {
            var pthis = (Elnovex.XDL.SCENE.XscFillPattern*)global::Module1.@new(136ul);
            Elnovex.XDL.SCENE.XscFillPattern* pnative;
            try {
                // If allocation gives null, ezd is skipped and the wrapper keeps a null pointer,
                // which DisposeNative then ignores. If ezd throws, the block is freed and the
                // exception rethrown.
                pnative = pthis != null ? global::Module1.ezd(pthis) : null;
            } catch {
                if (pthis != null)
                    global::Module1.delete((void*)pthis, 136ul);
                throw;
            }
            m_pNative = pnative;
            System.GC.KeepAlive(this);
        }

        private void DisposeManaged()
        {
            DisposeNative();
        }

        private unsafe void DisposeNative()
        {
            var pNative = m_pNative;
            if (pNative != null) {
                // ezc runs before delete so the native object is torn down before its memory is
                // released.
                global::Module1.ezc(pNative);
                global::Module1.delete((void*)pNative, 136ul);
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

        public enum eFillPatternType
        {
            Solid = 0,
            BDiagonal = 1,
            Cross = 2,
            DiagCross = 3,
            FDiagonal = 4,
            Horizontal = 5,
            Vertical = 6,
            Hollow = 7,
        }
    }
}
