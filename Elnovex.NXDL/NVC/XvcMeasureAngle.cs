/*
 * Managed wrapper around a native XvcMeasureAngle object. One constructor adopts a native pointer
 * the caller supplies; the other allocates and constructs a new native object. Both constructors
 * hand the pointer to RegisterUnmanedObj from the XvcObj base. SetSR and FontSize cast the
 * inherited m_pObj to the native type and forward their values through NativeMethods, then call
 * GC.KeepAlive so the wrapper stays reachable until the native call has returned. Disposal runs an
 * empty hook and then defers to XvcObj.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using Elnovex.NXDL.NCC;

namespace Elnovex.NXDL.NVC
{

    public class XvcMeasureAngle : XvcObj
    {
        /// <summary>
        /// Adopts a native object that already exists. The pointer is only cast, with no type
        /// check, and later members cast m_pObj to XDL.XvcMeasureAngle*, so the caller must pass a
        /// pointer to that native type.
        /// </summary>
        public unsafe XvcMeasureAngle(IntPtr obj)
        {
            // finobj_1 becomes true only after registration finishes. If RegisterUnmanedObj
            // throws, the finally block sees false and calls base.Dispose(true) before the
            // exception propagates. Calling through base goes straight to XvcObj's version, not
            // this class's override.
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


        public unsafe XvcMeasureAngle()
        {
            var finobj_2 = false;
            try
            {
                // Raw native memory is requested first, and the native constructor then runs on it
                // in place. The same byte count is passed to operator_delete if that constructor
                // fails.
                var lnewmem_5 = ((XDL.XvcMeasureAngle*)(NativeMethods.operator_new(0x410ul)));
                var finmem_7 = false;
                XDL.XvcMeasureAngle* lret_11;
                try
                {
                    // A null allocation skips the native constructor and leaves lret_11 null, and
                    // that null value is what gets registered.
                    if (lnewmem_5 != null)
                    {
                        lret_11 = NativeMethods.XvcMeasureAngle_XvcMeasureAngle(lnewmem_5);
                    }
                    else
                    {
                        lret_11 = null;
                    }

                    finmem_7 = true;
                }

                finally
                {
                    // finmem_7 is still false here only if the native constructor threw. In that
                    // case the raw block is freed so it does not outlive the failed construction.
                    if (!finmem_7)
                    {
                        NativeMethods.operator_delete(lnewmem_5, 0x410ul);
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
        /// Does nothing if no native object is attached or pSR is null. pSR is only read into a
        /// local and never reassigned, so the caller's variable is unchanged despite the ref.
        /// </summary>
        public unsafe void SetSR(ref XSpatialReference pSR)
        {
            if (this.m_pObj != null)
            {
                XSpatialReference sr = pSR;
                if (!ReferenceEquals(sr, null))
                {
                    Elnovex.XDL.CC.XSpatialReference* pNativeSR;
                    // The spatial-reference wrapper's NativePtr is reinterpreted as the native CC
                    // type and passed without conversion.
                    IntPtr srPtr = sr.NativePtr;
                    pNativeSR
                        = ((Elnovex.XDL.CC.XSpatialReference*)srPtr.ToPointer());
                    NativeMethods.XvcMeasureAngle_SetSR(((XDL.XvcMeasureAngle*)m_pObj), pNativeSR);
                    GC.KeepAlive(this);
                }
            }
        }


        /// <summary>
        /// Write-only: the value goes straight to the native setter on the cast m_pObj.
        /// </summary>
        public unsafe double FontSize
        {
            set
            {
                NativeMethods.XvcMeasureAngle_set_FontSize(((XDL.XvcMeasureAngle*)m_pObj),
                value);
                GC.KeepAlive(this);
            }
        }


        /// <summary>
        /// The disposing path runs OnDisposing and the finalizer path runs OnFinalizing, and both
        /// hooks are empty here. The finally blocks make sure the matching base.Dispose call still
        /// runs if a hook throws.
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
