/*
 * Wraps a native rectangle on top of XscObj. One constructor adopts an existing pointer; the other
 * allocates 1128 bytes, builds them with fbf and registers the result. Set passes x1, y1, x2, y2
 * and hgt unchanged to fbe, and DoTriangulate treats the same object as a polygon and calls ezt.
 * Each native call is guarded by a null check and IsAvailable. Exceptions from the native call are
 * logged to the console instead of propagating.
 */
using Elnovex.XDL.SCENE;
using System;
using System.Runtime.ExceptionServices;

namespace Elnovex.NXDL.NSCENE
{
    public class XscRectangle : XscObj
    {
        public XscRectangle(nint obj)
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

        public unsafe XscRectangle()
        {
            bool flag = false;
            try
            {
                // If fbf throws, the block is freed and the exception rethrown; flag stays false
                // and base.Dispose(true) runs before the exception leaves.
                var pthis = (Elnovex.XDL.SCENE.XscRectangle*)global::Module1.@new(1128ul);
                Elnovex.XDL.SCENE.XscRectangle* nativeObj;
                try {
                    nativeObj = pthis != null ? global::Module1.fbf(pthis) : null;
                } catch {
                    if (pthis != null)
                        global::Module1.delete((void*)pthis, 1128ul);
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

        [HandleProcessCorruptedStateExceptions]
        public unsafe void Set(double x1, double y1, double x2, double y2, double hgt)
        {
            try
            {
                // A null or unavailable pointer returns at once, skipping the KeepAlive below.
                if (m_pObj != null && IsAvailable())
                {
                    var rect = (Elnovex.XDL.SCENE.XscRectangle*)m_pObj;
                    var nX1 = x1;
                    var nY1 = y1;
                    var nX2 = x2;
                    var nY2 = y2;
                    var nHeight = hgt;
                    global::Module1.fbe(rect, nX1, nY1, nX2, nY2, nHeight);
                }
                else return;
            }
            catch
            {
                // Unlike XscPoint.SetPoint, this catch does not return, so KeepAlive still runs
                // after a logged failure.
                System.Console.WriteLine("   [XDL exception] XscRectangle::Set");
            }
            System.GC.KeepAlive(this);
        }


        [HandleProcessCorruptedStateExceptions]
        public unsafe void DoTriangulate()
        {
            // The guard sits outside the try here, so an exception from IsAvailable propagates to
            // the caller instead of being logged.
            if (m_pObj != null && IsAvailable())
            {
                try
                {
                    // m_pObj is reinterpreted as an XscPolygon pointer for ezt.
                    var polygon = (Elnovex.XDL.SCENE.XscPolygon*)m_pObj;
                    global::Module1.ezt(polygon);
                }
                catch
                {
                    System.Console.WriteLine("   [XDL exception] XscRectangle::DoTriangulate");
                }
                // Runs whether ezt succeeded or its exception was logged.
                System.GC.KeepAlive(this);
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
                    // Runs even if DisposeManaged throws, so XscObj's disposal is not skipped.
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
