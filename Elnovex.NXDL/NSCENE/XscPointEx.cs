/*
 * Extends XscPoint with a 1216-byte native object built by ezp. Both constructors first run
 * XscPoint(IntPtr.Zero), which registers a zero handle. They then register their own pointer,
 * either the one passed in or the freshly constructed one. SetPoint comes from XscPoint, and
 * disposal chains through XscPoint to XscObj.
 */
using Elnovex.XDL.SCENE;
using System;
using System.Runtime.ExceptionServices;

namespace Elnovex.NXDL.NSCENE
{
    public class XscPointEx : XscPoint
    {
        /// <summary>
        /// RegisterUnmanedObj is called twice on this object: with zero by the base constructor,
        /// then with obj here.
        /// </summary>
        public XscPointEx(nint obj) : base(IntPtr.Zero)
        {
            bool flag = false;
            try
            {
                this.RegisterUnmanedObj(obj);
                flag = true;
            }
            finally
            {
                if (!flag)
                {
                    base.Dispose(true);
                }
            }
        }

        public unsafe XscPointEx() : base(IntPtr.Zero)
        {
            bool flag = false;
            try
            {
                var pthis = (Elnovex.XDL.SCENE.XscPointEx*)global::Module1.@new(1216ul);
                Elnovex.XDL.SCENE.XscPointEx* nativeObj;
                try {
                    // If ezp throws, the 1216-byte block is deleted and the exception rethrown.
                    // That leaves flag false and triggers base.Dispose(true).
                    nativeObj = pthis != null ? global::Module1.ezp(pthis) : null;
                } catch {
                    if (pthis != null)
                        global::Module1.delete((void*)pthis, 1216ul);
                    throw;
                }
                var handle = new IntPtr((void*)nativeObj);
                base.RegisterUnmanedObj(handle);
                System.GC.KeepAlive(this);
                flag = true;
            }
            finally
            {
                if (!flag)
                {
                    base.Dispose(true);
                }
            }
        }


        private void DisposeManaged()
        {
        }

        private void DisposeNative()
        {
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    DisposeManaged();
                }
                finally
                {
                    // Runs even if DisposeManaged throws, so XscPoint's disposal is not skipped.
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    DisposeNative();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }
}
