/*
 * Wraps a 24-byte native line pattern created by ezf and destroyed by eze. LinePattern treats the
 * first four bytes of the native block as an int and maps it to the nested eLinePatternType. With
 * a null pointer it reads None and drops writes. Disposal frees the block once and clears the
 * pointer.
 */
using System;
using System.Runtime.ExceptionServices;
using Elnovex.XDL.SCENE;

namespace Elnovex.NXDL.NSCENE
{
    public class XscLinePattern : IDisposable
    {
        internal unsafe Elnovex.XDL.SCENE.XscLinePattern* m_pNative;

        public unsafe XscLinePattern()
        {
            var pthis = (Elnovex.XDL.SCENE.XscLinePattern*)global::Module1.@new(24ul);
            Elnovex.XDL.SCENE.XscLinePattern* pnative;
            try {
                pnative = pthis != null ? global::Module1.ezf(pthis) : null;
            } catch {
                if (pthis != null)
                    global::Module1.delete((void*)pthis, 24ul);
                throw;
            }
            m_pNative = pnative;
            System.GC.KeepAlive(this);
        }

        public unsafe eLinePatternType LinePattern
        {
            get
            {
                var pNative = m_pNative;
                if (pNative == null)
                    return XscLinePattern.eLinePatternType.None;
                // The int is cast without checking it against the enum, so a stored value such as
                // 7 comes back as an unnamed eLinePatternType value rather than failing.
                return (XscLinePattern.eLinePatternType)(*(int*)pNative);
            }
            set
            {
                var pNative = m_pNative;
                if (pNative != null)
                    *(int*)pNative = (int)value;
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
                global::Module1.eze(pNative);
                global::Module1.delete((void*)pNative, 24ul);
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

        /// <summary>
        /// Members are stored and read by their exact int value, so Texture round-trips as -1 and
        /// None as 0, and the other members keep the numbers listed here.
        /// </summary>
        public enum eLinePatternType
        {
            None = 0,
            Solid = 65535,
            Dash = 65520,
            Dot = 43690,
            DashDot = 64560,
            DashDotDot = 64716,
            Texture = -1,
        }
    }
}
