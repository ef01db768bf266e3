/*
 * Managed wrapper around a native XvcMeasureDist object that keeps an ordered, index-addressed
 * list of 3D vertices. Construction either adopts a supplied native pointer or allocates a new
 * native object in place, then registers the pointer with XvcObj. The editing members (Add,
 * InsertAt, SetAt, RemoveAt, RemoveAll) and GetSize cast m_pObj to the native type and forward to
 * NativeMethods. Each call ends with GC.KeepAlive so the wrapper outlives the native call.
 * Disposal runs an empty hook and then hands off to XvcObj.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using Elnovex.NXDL.NCC;

namespace Elnovex.NXDL.NVC
{

    public class XvcMeasureDist : XvcObj
    {
        /// <summary>
        /// Wraps an existing native object. The IntPtr is only reinterpreted, so it must point to a
        /// native XvcMeasureDist.
        /// </summary>
        public unsafe XvcMeasureDist(IntPtr obj)
        {
            // finobj_1 is set only after registration succeeds. On an exception the finally block
            // calls XvcObj's Dispose(true) through base, skipping this class's override.
            var finobj_1 = false;
            try
            {
                RegisterUnmanedObj(((XDL.XvcObj*)obj.ToPointer()));
                GC.KeepAlive(this);
                finobj_1 = true;
            }

            finally
            {
                if (!finobj_1)
                {
                    base.Dispose(true);
                }
            }
        }


        public unsafe XvcMeasureDist()
        {
            var finobj_2 = false;
            try
            {
                // Two-step creation: raw memory first, then the native constructor in that memory.
                // The byte count is repeated in the operator_delete call and the two must stay
                // equal.
                var lnewmem_5 = ((XDL.XvcMeasureDist*)(NativeMethods.operator_new(0x3d8ul)));
                var finmem_7 = false;
                XDL.XvcMeasureDist* lret_11;
                try
                {
                    // On a null allocation the native constructor is skipped and a null pointer is
                    // registered.
                    if (lnewmem_5 != null)
                    {
                        lret_11 = NativeMethods.XvcMeasureDist_XvcMeasureDist(lnewmem_5);
                    }
                    else
                    {
                        lret_11 = null;
                    }

                    finmem_7 = true;
                }

                finally
                {
                    // Reached with finmem_7 false only if the native constructor threw. The raw
                    // block is then freed before the exception propagates.
                    if (!finmem_7)
                    {
                        NativeMethods.operator_delete(lnewmem_5, 0x3d8ul);
                    }
                }

                RegisterUnmanedObj(((XDL.XvcObj*)lret_11));
                GC.KeepAlive(this);
                finobj_2 = true;
            }

            finally
            {
                if (!finobj_2)
                {
                    base.Dispose(true);
                }
            }
        }


        private void OnDisposing()
        {
        }


        private void OnFinalizing()
        {
        }



        /// <summary>
        /// Splits the vertex into its x, y and z components for the native call. The int result
        /// comes straight from native code.
        /// </summary>
        public unsafe int Add(
            XVertex3d vt)
        {
            int result = NativeMethods.XvcMeasureDist_Add(((XDL.XvcMeasureDist*)m_pObj),
            vt.x, vt.y, vt.z);
            GC.KeepAlive(this);
            return result;
        }


        public unsafe int GetSize()
        {
            int result =
                NativeMethods.XvcMeasureDist_GetSize(((XDL.XvcMeasureDist*)m_pObj));
            GC.KeepAlive(this);
            return result;
        }


        /// <summary>
        /// Vertex components and nIndex are passed unchanged. The managed side does not check that
        /// the index is within GetSize.
        /// </summary>
        public unsafe void InsertAt(int nIndex, XVertex3d vt)
        {
            NativeMethods.XvcMeasureDist_InsertAt(((XDL.XvcMeasureDist*)m_pObj), nIndex,
            vt.x, vt.y, vt.z);
            GC.KeepAlive(this);
        }


        public unsafe void RemoveAt(
            int nIndex)
        {
            NativeMethods.XvcMeasureDist_RemoveAt(((XDL.XvcMeasureDist*)m_pObj), nIndex);
            GC.KeepAlive(this);
        }


        public unsafe void RemoveAll()
        {
            NativeMethods.XvcMeasureDist_RemoveAll(((XDL.XvcMeasureDist*)m_pObj));
            GC.KeepAlive(this);
        }


        /// <summary>
        /// Replaces the vertex at nIndex using the same component split as Add. For example,
        /// SetAt(0, (4, 5, 6)) sends 0, 4, 5, 6.
        /// </summary>
        public unsafe void SetAt(int nIndex, XVertex3d vt)
        {
            NativeMethods.XvcMeasureDist_SetAt(((XDL.XvcMeasureDist*)m_pObj), nIndex,
            vt.x, vt.y, vt.z);
            GC.KeepAlive(this);
        }


        /// <summary>
        /// The finally blocks make sure XvcObj's Dispose runs with the same disposing flag even if
        /// OnDisposing or OnFinalizing throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(
            [MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    OnDisposing();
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
                    OnFinalizing();
                }

                finally
                {
                    base.Dispose(false);
                }
            }
        }

    }

}
