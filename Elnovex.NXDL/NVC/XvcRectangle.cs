/*
 * Managed wrapper around a native XvcRectangle object. Its geometry is set as two 3D points plus a
 * rotation angle. Construction either adopts a supplied native pointer or allocates and constructs
 * a new native object, then registers it with XvcObj. SetRect and RotAngle forward to
 * NativeMethods through m_pObj cast to the native type, while GetSize answers without any native
 * call. Disposal is inherited from XvcObj.
 */
using System;
using System.Runtime.ExceptionServices;
using Elnovex.NXDL.NCC;

namespace Elnovex.NXDL.NVC
{
    public class XvcRectangle : XvcObj
    {
        /// <summary>
        /// Adopts an existing native object. The pointer is only cast, so it must refer to a native
        /// XvcRectangle.
        /// </summary>
        public unsafe XvcRectangle(IntPtr obj)
        {
            // If registration throws, the finally block calls XvcObj's Dispose(true).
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


        public unsafe XvcRectangle()
        {
            var finobj_2 = false;
            try
            {
                // Allocates raw memory and runs the native constructor in it. The byte count must
                // match the one in the operator_delete call.
                var lnewmem_5 = ((XDL.XvcRectangle*)(NativeMethods.operator_new(0x3a0ul)));
                var finmem_7 = false;
                XDL.XvcRectangle* lret_11;
                try
                {
                    if (lnewmem_5 != null)
                    {
                        lret_11 = NativeMethods.XvcRectangle_XvcRectangle(lnewmem_5);
                    }
                    else
                    {
                        lret_11 = null;
                    }

                    finmem_7 = true;
                }

                finally
                {
                    // Frees the raw block only when the native constructor threw after allocation.
                    if (!finmem_7)
                    {
                        NativeMethods.operator_delete(lnewmem_5, 0x3a0ul);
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


        /// <summary>
        /// Sends the first point (x1, y1, z1) and then the second (x2, y2, z2) to native code in
        /// that order. m_pObj is not tested for null.
        /// </summary>
        public unsafe void SetRect(
            double x1,
            double y1,
            double z1,
            double x2,
            double y2,
            double z2)
        {
            NativeMethods.XvcRectangle_SetRect(((XDL.XvcRectangle*)m_pObj), x1, y1,
            z1, x2, y2, z2);
            GC.KeepAlive(this);
        }


        /// <summary>
        /// Always returns 4 without asking native code, whatever SetRect was given.
        /// </summary>
        public int GetSize() { GC.KeepAlive(this); return 4; }



        /// <summary>
        /// Write-only. With no native object attached the value is dropped without error.
        /// </summary>
        public unsafe double RotAngle
        {
            set
            {
                var pObj = m_pObj;
                if (pObj == null)
                {
                    return;
                }
                NativeMethods.XvcRectangle_set_RotAngle(((XDL.XvcRectangle*)pObj),
                value);
                GC.KeepAlive(this);
            }
        }


    }

}
