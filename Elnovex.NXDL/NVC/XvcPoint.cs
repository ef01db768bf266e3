/*
 * Managed wrapper around a native XvcPoint object whose one stored vertex can be set. Construction
 * either adopts a supplied native pointer or allocates and constructs a new native object, and
 * registers it with XvcObj. The two SetVertex overloads reach the same native call, one from
 * separate coordinates and one from an XVertex3d. Each call ends with GC.KeepAlive. Disposal runs
 * an empty hook and then XvcObj's Dispose.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using Elnovex.NXDL.NCC;

namespace Elnovex.NXDL.NVC
{

    public class XvcPoint : XvcObj
    {
        /// <summary>
        /// Adopts an existing native object. The IntPtr is only cast, so it must point to a native
        /// XvcPoint.
        /// </summary>
        public unsafe XvcPoint(IntPtr obj)
        {
            // If RegisterUnmanedObj throws, the finally block calls XvcObj's Dispose(true) through
            // base, skipping this class's override.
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


        public unsafe XvcPoint()
        {
            var finobj_2 = false;
            try
            {
                // Allocates raw memory and runs the native constructor in it. The same byte count
                // appears in the operator_delete call, and the two must match.
                var lnewmem_5 = ((XDL.XvcPoint*)(NativeMethods.operator_new(0x548ul)));
                var finmem_7 = false;
                XDL.XvcPoint* lret_11;
                try
                {
                    if (lnewmem_5 != null)
                    {
                        lret_11 = NativeMethods.XvcPoint_XvcPoint(lnewmem_5);
                    }
                    else
                    {
                        lret_11 = null;
                    }

                    finmem_7 = true;
                }

                finally
                {
                    // Runs only when the native constructor threw after a successful allocation.
                    // The raw block is released before the exception leaves.
                    if (!finmem_7)
                    {
                        NativeMethods.operator_delete(lnewmem_5, 0x548ul);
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
        /// Passes the coordinates unchanged. m_pObj is cast without a null test.
        /// </summary>
        public unsafe void SetVertex(double x, double y, double z)
        {
            NativeMethods.XvcPoint_SetVertex(((XDL.XvcPoint*)m_pObj), x, y, z);
            GC.KeepAlive(this);
        }


        /// <summary>
        /// Equivalent to the coordinate overload: a vertex (1, 2, 3) produces the same native call
        /// as SetVertex(1, 2, 3).
        /// </summary>
        public unsafe void SetVertex(XVertex3d pos)
        {
            NativeMethods.XvcPoint_SetVertex(((XDL.XvcPoint*)m_pObj), pos.x, pos.y, pos.z);
            GC.KeepAlive(this);
        }


        /// <summary>
        /// The hook for the current path runs first, and the finally blocks make sure XvcObj's
        /// Dispose still runs with the same flag.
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
