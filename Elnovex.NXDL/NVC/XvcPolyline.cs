/*
 * Managed wrapper around a native XvcPolyline object that stores an ordered, index-addressed list
 * of 3D vertices. Construction either adopts a supplied native pointer or allocates and constructs
 * a new native object, then registers it with XvcObj. Add, GetSize, InsertAt, SetAt, RemoveAt and
 * RemoveAll each cast the inherited m_pObj to the native type and forward through NativeMethods,
 * then call GC.KeepAlive so the wrapper stays alive through the native call. Disposal runs an
 * empty hook for the current path and then defers to XvcObj.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using Elnovex.NXDL.NCC;

namespace Elnovex.NXDL.NVC
{

    public class XvcPolyline : XvcObj
    {
        /// <summary>
        /// Adopts an existing native object. The IntPtr is only reinterpreted, so it must point to
        /// a native XvcPolyline.
        /// </summary>
        public unsafe XvcPolyline(IntPtr obj)
        {
            // finobj_1 is set only after registration succeeds. If registration throws, the
            // finally block calls XvcObj's Dispose(true) through base rather than this class's
            // override.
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


        public unsafe XvcPolyline()
        {
            var finobj_2 = false;
            try
            {
                // Two-step creation: allocate raw memory, then run the native constructor in it.
                // The byte count is repeated in operator_delete and both must stay equal.
                var lnewmem_5 = ((XDL.XvcPolyline*)(NativeMethods.operator_new(0x360ul)));
                var finmem_7 = false;
                XDL.XvcPolyline* lret_11;
                try
                {
                    // A null allocation skips the native constructor, so a null pointer reaches
                    // RegisterUnmanedObj.
                    if (lnewmem_5 != null)
                    {
                        lret_11 = NativeMethods.XvcPolyline_XvcPolyline(lnewmem_5);
                    }
                    else
                    {
                        lret_11 = null;
                    }

                    finmem_7 = true;
                }

                finally
                {
                    // Reached with finmem_7 false only when the native constructor threw. The raw
                    // block is then freed before the exception propagates.
                    if (!finmem_7)
                    {
                        NativeMethods.operator_delete(lnewmem_5, 0x360ul);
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
        /// Forwards the coordinates and returns the int from the native Add unchanged.
        /// </summary>
        public unsafe int Add(double x, double y, double z)
        {
            int result = NativeMethods.XvcPolyline_Add(((XDL.XvcPolyline*)m_pObj), x, y, z);
            GC.KeepAlive(this);
            return result;
        }


        /// <summary>
        /// Same native call as the coordinate overload: a vertex (1, 2, 3) sends 1, 2, 3.
        /// </summary>
        public unsafe int Add(XVertex3d vt)
        {
            int result = NativeMethods.XvcPolyline_Add(((XDL.XvcPolyline*)m_pObj), vt.x, vt.y, vt.z);
            GC.KeepAlive(this);
            return result;
        }


        /// <summary>
        /// Queries the native object on every call. Nothing is cached on the managed side.
        /// </summary>
        public unsafe int GetSize()
        {
            int result = NativeMethods.XvcPolyline_GetSize(((XDL.XvcPolyline*)m_pObj));
            GC.KeepAlive(this);
            return result;
        }


        /// <summary>
        /// nIndex and the components are forwarded unchanged. The managed side does not check that
        /// nIndex is within GetSize.
        /// </summary>
        public unsafe void InsertAt(int nIndex, XVertex3d vt)
        {
            NativeMethods.XvcPolyline_InsertAt(((XDL.XvcPolyline*)m_pObj), nIndex, vt.x, vt.y, vt.z);
            GC.KeepAlive(this);
        }


        public unsafe void RemoveAt(int nIndex)
        {
            NativeMethods.XvcPolyline_RemoveAt(((XDL.XvcPolyline*)m_pObj), nIndex);
            GC.KeepAlive(this);
        }


        public unsafe void RemoveAll()
        {
            NativeMethods.XvcPolyline_RemoveAll(((XDL.XvcPolyline*)m_pObj));
            GC.KeepAlive(this);
        }


        /// <summary>
        /// Replaces the vertex at nIndex with the same component split as Add. SetAt(1, (0, 0, 5))
        /// sends 1, 0, 0, 5.
        /// </summary>
        public unsafe void SetAt(int nIndex, XVertex3d vt)
        {
            NativeMethods.XvcPolyline_SetAt(((XDL.XvcPolyline*)m_pObj), nIndex, vt.x, vt.y, vt.z);
            GC.KeepAlive(this);
        }


        /// <summary>
        /// The finally blocks make sure XvcObj's Dispose runs with the same disposing flag even if
        /// a hook throws.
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
