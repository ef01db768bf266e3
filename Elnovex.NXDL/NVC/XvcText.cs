/*
 * Managed wrapper around a native XvcText object that provides only construction. One constructor
 * adopts a supplied native pointer and the other allocates and constructs a new native object.
 * Both register the pointer with XvcObj. Every other member and disposal come from XvcObj
 * unchanged.
 */
using System;
using System.Runtime.ExceptionServices;
using Elnovex.NXDL.NCC;

namespace Elnovex.NXDL.NVC
{
    public class XvcText : XvcObj
    {
        /// <summary>
        /// Adopts an existing native object. The pointer is only cast, so it must point to a native
        /// XvcText.
        /// </summary>
        public unsafe XvcText(IntPtr obj)
        {
            // If registration throws, finobj_1 stays false and the finally block calls XvcObj's
            // Dispose(true).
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


        public unsafe XvcText()
        {
            var finobj_2 = false;
            try
            {
                // Raw memory is requested first and the native constructor runs in it. The same
                // byte count is given to operator_delete on failure.
                var lnewmem_5 = ((XDL.XvcText*)(NativeMethods.operator_new(0x3d8ul)));
                var finmem_7 = false;
                XDL.XvcText* lret_11;
                try
                {
                    if (lnewmem_5 != null)
                    {
                        lret_11 = NativeMethods.XvcText_XvcText(lnewmem_5);
                    }
                    else
                    {
                        lret_11 = null;
                    }

                    finmem_7 = true;
                }

                finally
                {
                    // Runs only when the native constructor threw. The raw block is freed before
                    // the exception leaves.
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
    }

}
