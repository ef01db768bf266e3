/*
 * Managed wrapper around a native XvcTextBox object that provides only construction. It either
 * adopts a supplied native pointer or allocates and constructs a new native object, and both paths
 * register the pointer with XvcObj. Name styling, property count and disposal are inherited from
 * XvcObj unchanged.
 */
using System;
using System.Runtime.ExceptionServices;
using Elnovex.NXDL.NCC;

namespace Elnovex.NXDL.NVC
{
    public class XvcTextBox : XvcObj
    {
        /// <summary>
        /// Adopts an existing native object. The IntPtr is only reinterpreted, so it must point to
        /// a native XvcTextBox.
        /// </summary>
        public unsafe XvcTextBox(IntPtr obj)
        {
            // finobj_1 becomes true only after registration. If registration throws, the finally
            // block calls XvcObj's Dispose(true).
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


        public unsafe XvcTextBox()
        {
            var finobj_2 = false;
            try
            {
                // Two-step creation: raw memory first, then the native constructor in place. The
                // byte count must equal the one passed to operator_delete.
                var lnewmem_5 = ((XDL.XvcTextBox*)(NativeMethods.operator_new(0x460ul)));
                var finmem_7 = false;
                XDL.XvcTextBox* lret_11;
                try
                {
                    if (lnewmem_5 != null)
                    {
                        lret_11 = NativeMethods.XvcTextBox_XvcTextBox(lnewmem_5);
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
                    // block is freed so it is not left behind.
                    if (!finmem_7)
                    {
                        NativeMethods.operator_delete(lnewmem_5, 0x460ul);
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
    }

}
