/*
 * Scene point wrapper built on XscObj. One constructor adopts an existing native pointer. The
 * other allocates a 1016-byte block, constructs it with ezs and registers it with the base class.
 * Both SetPoint overloads pass x, y and z to ezr only when m_pObj is non-null and IsAvailable
 * agrees, and they log and swallow any exception. Disposal runs an empty local step and then
 * always reaches XscObj's Dispose.
 */
using Elnovex.XDL.SCENE;
using System;
using System.Runtime.ExceptionServices;

namespace Elnovex.NXDL.NSCENE
{
    public class XscPoint : XscObj
    {
        public XscPoint(nint obj)
        {
            // flag turns true only after registration succeeds. If the constructor is leaving by
            // exception, the finally calls base.Dispose(true) and the exception keeps propagating.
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

        public unsafe XscPoint()
        {
            bool flag = false;
            try
            {
                var pthis = (Elnovex.XDL.SCENE.XscPoint*)global::Module1.@new(1016ul);
                Elnovex.XDL.SCENE.XscPoint* nativeObj;
                try {
                    nativeObj = pthis != null ? global::Module1.ezs(pthis) : null;
                } catch {
                    if (pthis != null)
                        global::Module1.delete((void*)pthis, 1016ul);
                    throw;
                }
                // If Module1.@new returned null, ezs is skipped and a zero handle is registered.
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
        public unsafe void SetPoint(XscCoord pt)
        {
            try
            {
                if (m_pObj != null && IsAvailable())
                {
                    var point = (Elnovex.XDL.SCENE.XscPoint*)m_pObj;
                    // A null pt throws here, inside the try, so it is logged and the call returns
                    // without changing the point.
                    var x = pt.x;
                    var y = pt.y;
                    var z = pt.z;
                    global::Module1.ezr(point, x, y, z);
                }
                else return;
            }
            catch
            {
                System.Console.WriteLine("   [XDL exception] XscPoint::SetPoint()");
                return;
            }
            // Reached only when ezr completed; the early return and the catch both skip it.
            System.GC.KeepAlive(this);
        }


        [HandleProcessCorruptedStateExceptions]
        public unsafe void SetPoint(double x, double y, double z)
        {
            try
            {
                // As in the XscCoord overload, a null or unavailable pointer makes the call a
                // silent no-op.
                if (m_pObj != null && IsAvailable())
                {
                    var point = (Elnovex.XDL.SCENE.XscPoint*)m_pObj;
                    double x2 = x;
                    double y2 = y;
                    double z2 = z;
                    global::Module1.ezr(point, x2, y2, z2);
                }
                else return;
            }
            catch
            {
                System.Console.WriteLine("   [XDL exception] XscPoint::SetPoint()");
                return;
            }
            System.GC.KeepAlive(this);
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


        public enum ePointType
        {
            Dot = 0,
            Rect = 1,
            Triangle = 2,
            Cross = 3,
            X = 4,
        }
    }
}
