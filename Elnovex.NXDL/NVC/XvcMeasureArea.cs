/*
 * Managed wrapper around a native XvcMeasureArea object that holds a list of 3D vertices.
 * Construction either adopts a supplied native pointer or allocates and constructs a new native
 * object, and then registers it with XvcObj. Add, GetSize, RemoveAt and RemoveAll each cast the
 * inherited m_pObj to the native type, forward to NativeMethods and end with GC.KeepAlive. None of
 * them check m_pObj themselves.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using Elnovex.NXDL.NCC;

namespace Elnovex.NXDL.NVC
{

    public class XvcMeasureArea : XvcObj
    {
        /// <summary>
        /// Adopts a native pointer after only a cast, so it must point to a native XvcMeasureArea
        /// for the later casts to be valid.
        /// </summary>
        public unsafe XvcMeasureArea(IntPtr obj)
        {
            // If RegisterUnmanedObj throws, finobj_1 stays false and the finally block calls
            // XvcObj's Dispose(true) directly, bypassing this class's override.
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


        public unsafe XvcMeasureArea()
        {
            var finobj_2 = false;
            try
            {
                // Allocates raw memory and then runs the native constructor in it. The byte count
                // here must match the one given to operator_delete below.
                var lnewmem_5 = ((XDL.XvcMeasureArea*)(NativeMethods.operator_new(0x3e8ul)));
                var finmem_7 = false;
                XDL.XvcMeasureArea* lret_11;
                try
                {
                    if (lnewmem_5 != null)
                    {
                        lret_11 = NativeMethods.XvcMeasureArea_XvcMeasureArea(lnewmem_5);
                    }
                    else
                    {
                        lret_11 = null;
                    }

                    finmem_7 = true;
                }

                finally
                {
                    // Runs only when the native constructor threw after allocation succeeded. The
                    // raw block is released before the exception leaves the constructor.
                    if (!finmem_7)
                    {
                        NativeMethods.operator_delete(lnewmem_5, 0x3e8ul);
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
        /// The vertex crosses to native code as three separate doubles, so a vertex (1, 2, 3)
        /// arrives as x=1, y=2, z=3. The returned int is whatever the native Add reports.
        /// </summary>
        public unsafe int Add(
            XVertex3d vt)
        {
            int result = NativeMethods.XvcMeasureArea_Add(((XDL.XvcMeasureArea*)m_pObj)
            , vt.x, vt.y, vt.z);
            GC.KeepAlive(this);
            return result;
        }


        /// <summary>
        /// Returns the native count without caching it, so each call queries the native object
        /// again.
        /// </summary>
        public unsafe int GetSize()
        {
            int result =
                NativeMethods.XvcMeasureArea_GetSize(((XDL.XvcMeasureArea*)m_pObj));
            GC.KeepAlive(this);
            return result;
        }




        /// <summary>
        /// The index is forwarded unchanged with no range check on the managed side.
        /// </summary>
        public unsafe void RemoveAt(
            int nIndex)
        {
            NativeMethods.XvcMeasureArea_RemoveAt(((XDL.XvcMeasureArea*)m_pObj),
            nIndex);
            GC.KeepAlive(this);
        }


        public unsafe void RemoveAll()
        {
            NativeMethods.XvcMeasureArea_RemoveAll(((XDL.XvcMeasureArea*)m_pObj));
            GC.KeepAlive(this);
        }


        /// <summary>
        /// Runs the empty hook for the current path, then always reaches XvcObj's Dispose with the
        /// same disposing flag through the finally block.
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
