/*
 * Wraps a native line object for managed callers. The parameterless constructor allocates a
 * fixed-size native block, builds the line in it, and registers the resulting pointer with the
 * base class. The IntPtr constructor registers an existing pointer instead. SetVertices passes
 * both end vertices to native code as six doubles. Dispose runs the empty hook for its path, then
 * the base release.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using Elnovex.NXDL.NCC;

namespace Elnovex.NXDL.NVC
{

    /// <summary>
    /// Managed wrapper for a native line segment defined by two end vertices.
    /// </summary>
    public class XvcLine : XvcObj
    {
        /// <summary>
        /// Takes over an existing native pointer; if registration fails, the wrapper is disposed.
        /// </summary>
        public unsafe XvcLine(IntPtr obj)
        {
            // Stays false until registration succeeds; the finally uses it to dispose a wrapper
            // whose registration threw.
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


        public unsafe XvcLine()
        {
            var finobj_2 = false;
            try
            {
                // Raw storage for the native line, built in place below.
                var lnewmem_5 = ((XDL.XvcLine*)(NativeMethods.operator_new(0x3a0ul)));
                var finmem_7 = false;
                XDL.XvcLine* lret_11;
                try
                {
                    // A null allocation skips the native constructor, so a null pointer gets
                    // registered and the wrapper stays empty.
                    if (lnewmem_5 != null)
                    {
                        lret_11 = NativeMethods.XvcLine_XvcLine(lnewmem_5);
                    }
                    else
                    {
                        lret_11 = null;
                    }

                    // Set only after the native constructor returns, so the finally below frees
                    // the storage only on a throw.
                    finmem_7 = true;
                }

                finally
                {
                    // Returns the storage only if the native constructor threw.
                    if (!finmem_7)
                    {
                        NativeMethods.operator_delete(lnewmem_5, 0x3a0ul);
                    }
                }

                // Reached only when construction returned normally, so operator_delete never runs
                // on an object that is being registered.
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


        public unsafe void SetVertices(
            XVertex3d vtStart, XVertex3d vtEnd)
        {
            // There is no null check here, unlike the base style properties, so an empty wrapper
            // passes a null pointer to native code.
            NativeMethods.XvcLine_SetVertices(((XDL.XvcLine*)m_pObj),
            vtStart.x, vtStart.y, vtStart.z, vtEnd.x, vtEnd.y, vtEnd.z);
            GC.KeepAlive(this);
        }


        /// <summary>
        /// The base release happens in finally, whatever the hook does.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(
            [MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // True takes the OnDisposing path and false the OnFinalizing path; both still end in
            // the base release.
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
