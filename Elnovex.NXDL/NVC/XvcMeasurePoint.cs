/*
 * Managed wrapper around a native XvcMeasurePoint object that holds a single 3D vertex.
 * Construction either adopts a supplied native pointer or allocates and constructs a new native
 * object, then registers it with XvcObj. SetVertex forwards the three components through
 * NativeMethods using the inherited m_pObj cast to the native type. Disposal runs an empty hook
 * before deferring to XvcObj.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using Elnovex.NXDL.NCC;

namespace Elnovex.NXDL.NVC
{

    public class XvcMeasurePoint : XvcObj
    {
        /// <summary>
        /// Adopts an existing native object. The pointer is only cast, so it must refer to a native
        /// XvcMeasurePoint.
        /// </summary>
        public unsafe XvcMeasurePoint(IntPtr obj)
        {
            // If registration throws, finobj_1 stays false and XvcObj's Dispose(true) runs
            // directly through base.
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


        public unsafe XvcMeasurePoint()
        {
            var finobj_2 = false;
            try
            {
                // Raw memory is allocated first and the native constructor runs in it.
                // operator_delete below uses the same byte count.
                var lnewmem_5 = ((XDL.XvcMeasurePoint*)(NativeMethods.operator_new(0x3b8ul)));
                var finmem_7 = false;
                XDL.XvcMeasurePoint* lret_11;
                try
                {
                    if (lnewmem_5 != null)
                    {
                        lret_11 = NativeMethods.XvcMeasurePoint_XvcMeasurePoint(lnewmem_5);
                    }
                    else
                    {
                        lret_11 = null;
                    }

                    finmem_7 = true;
                }

                finally
                {
                    // Frees the raw block only when the native constructor threw, so a failed
                    // construction does not keep that memory.
                    if (!finmem_7)
                    {
                        NativeMethods.operator_delete(lnewmem_5, 0x3b8ul);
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
        /// Sends x, y and z as separate doubles. The vertex (1, 2, 3) reaches native code as 1, 2,
        /// 3. m_pObj is not checked for null here.
        /// </summary>
        public unsafe void SetVertex(
            XVertex3d vt)
        {
            NativeMethods.XvcMeasurePoint_SetVertex(((XDL.XvcMeasurePoint*)m_pObj),
            vt.x, vt.y, vt.z);
            GC.KeepAlive(this);
        }


        /// <summary>
        /// Whichever hook runs, the finally blocks pass the same disposing flag on to
        /// XvcObj.Dispose.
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
