/*
 * Base class for the native-object wrappers. It holds the raw native pointer m_pObj that every
 * derived class casts to its own native type, and it implements IDisposable. The shared
 * name-styling flags, the name font size and the property count all read m_pObj first. On null
 * they return false or 0, or ignore a write, instead of calling native code. Both disposal paths
 * end in ReleaseUnmanaged, explicit disposal by way of Destruct, and Dispose() then suppresses
 * finalization.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using Elnovex.NXDL.NCC;

namespace Elnovex.NXDL.NVC
{

    public partial class XvcObj : IDisposable
    {
        /// <summary>
        /// Raw native pointer shared with every derived wrapper, each of which casts it to its own
        /// native type. A null value means no native object is attached, and the accessors below
        /// test for it.
        /// </summary>
        internal unsafe XDL.XvcObj* m_pObj;

        /// <summary>
        /// Starts with no native object. Derived constructors register one afterwards.
        /// </summary>
        public unsafe XvcObj()
        {
            m_pObj = null;
        }


        /// <summary>
        /// Explicit-disposal cleanup, which comes down to ReleaseUnmanaged, the same call the
        /// finalizer path makes directly.
        /// </summary>
        private void Destruct()
        {
            ReleaseUnmanaged();
        }


        /// <summary>
        /// Both branches end in ReleaseUnmanaged. The disposing flag only chooses whether the call
        /// goes through Destruct.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(
            [MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                Destruct();
            }

            else
            {
                ReleaseUnmanaged();
            }
        }


        /// <summary>
        /// After releasing the native side, asks the runtime not to finalize this object, so the
        /// finalizer-path release does not run a second time.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }


        /// <summary>
        /// Returns false when no native object is attached, so false can mean either "not bold" or
        /// "no object".
        /// </summary>
        public unsafe bool NameBold
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (m_pObj == null)
                {
                    return false;
                }

                bool result = NativeMethods.XvcObj_NameBold(m_pObj);
                GC.KeepAlive(this);
                return result;
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                // Reads the pointer once into a local so the null test and the native call use the
                // same value. With no native object, the write is silently dropped.
                var pObj = m_pObj;
                if (pObj == null) { return; }
                NativeMethods.XvcObj_set_NameBold(pObj, value);
            }
        }


        /// <summary>
        /// Same null handling as NameBold: false when detached, and writes ignored.
        /// </summary>
        public unsafe bool NameItalic
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (m_pObj == null)
                {
                    return false;
                }

                bool result = NativeMethods.XvcObj_NameItalic(m_pObj);
                GC.KeepAlive(this);
                return result;
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                var pObj = m_pObj;
                if (pObj == null) { return; }
                NativeMethods.XvcObj_set_NameItalic(pObj, value);
            }
        }


        /// <summary>
        /// Same null handling as NameBold: false when detached, and writes ignored.
        /// </summary>
        public unsafe bool NameUnderline
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (m_pObj == null)
                {
                    return false;
                }

                bool result = NativeMethods.XvcObj_NameUnderline(m_pObj);
                GC.KeepAlive(this);
                return result;
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                var pObj = m_pObj;
                if (pObj == null) { return; }
                NativeMethods.XvcObj_set_NameUnderline(pObj, value);
            }
        }


        /// <summary>
        /// Same null handling as NameBold: false when detached, and writes ignored.
        /// </summary>
        public unsafe bool NameStrikeOut
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                if (m_pObj == null)
                {
                    return false;
                }

                bool result = NativeMethods.XvcObj_NameStrikeOut(m_pObj);
                GC.KeepAlive(this);
                return result;
            }

            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                var pObj = m_pObj;
                if (pObj == null) { return; }
                NativeMethods.XvcObj_set_NameStrikeOut(pObj, value);
            }
        }


        /// <summary>
        /// Write-only. The value is forwarded only when a native object is attached, and is
        /// otherwise discarded.
        /// </summary>
        public unsafe int NameFontSize
        {
            set
            {
                var pObj = m_pObj;
                if (pObj == null) { return; }
                NativeMethods.XvcObj_set_NameFontSize(pObj, value);
                GC.KeepAlive(this);
            }
        }


        /// <summary>
        /// Reports 0 when no native object is attached, which callers cannot tell apart from a
        /// native object that has no properties.
        /// </summary>
        public unsafe int NumProperties
        {
            get
            {
                if (m_pObj == null)
                {
                    return 0;
                }

                int result = NativeMethods.XvcObj_NumProperties(m_pObj);
                GC.KeepAlive(this);
                return result;
            }
        }


        /// <summary>
        /// Wraps the current m_pObj address, giving IntPtr.Zero when it is null. The result can be
        /// passed to a derived wrapper's IntPtr constructor.
        /// </summary>
        public unsafe IntPtr GetNativePtr()
        {
            IntPtr result = new IntPtr(m_pObj);
            GC.KeepAlive(this);
            return result;
        }

    }

}
