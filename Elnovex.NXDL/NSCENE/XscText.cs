/*
 * Wraps a native text object on top of XscObj. Two of its three constructors adopt an existing
 * pointer: one forwards bAddToGC to the two-argument RegisterUnmanedObj, the other uses the
 * single-argument form. The third constructor allocates 1072 bytes, builds them with fbi and
 * registers the result. Both SetPoint overloads pass x, y and z to fbh only after the null and
 * IsAvailable checks, and any exception is logged and swallowed. Disposal runs an empty local step
 * and then XscObj's Dispose.
 */
using Elnovex.XDL.SCENE;
using System;
using System.Runtime.ExceptionServices;

namespace Elnovex.NXDL.NSCENE
{
    public class XscText : XscObj
    {
        public XscText(nint obj, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool bAddToGC)
        {
            bool flag = false;
            try
            {
                // bAddToGC is forwarded unchanged to the two-argument overload.
                this.RegisterUnmanedObj(obj, bAddToGC);
                flag = true;
            }
            finally
            {
                if (!flag)
                {
                    // Reached only when registration threw; the exception continues after
                    // base.Dispose(true).
                    base.Dispose(true);
                }
            }
        }


        public XscText(nint obj)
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

        public unsafe XscText()
        {
            bool flag = false;
            try
            {
                var pthis = (Elnovex.XDL.SCENE.XscText*)global::Module1.@new(1072ul);
                Elnovex.XDL.SCENE.XscText* nativeObj;
                try {
                    // A null allocation skips fbi and registers a zero handle. If fbi throws, the
                    // block is freed and the exception rethrown.
                    nativeObj = pthis != null ? global::Module1.fbi(pthis) : null;
                } catch {
                    if (pthis != null)
                        global::Module1.delete((void*)pthis, 1072ul);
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
        public unsafe void SetPoint(XscCoord pt)
        {
            try
            {
                if (m_pObj != null && IsAvailable())
                {
                    var point = (Elnovex.XDL.SCENE.XscText*)m_pObj;
                    // A null pt throws inside the try, so the failure is logged and the text
                    // position is left as it was.
                    var x = pt.x;
                    var y = pt.y;
                    var z = pt.z;
                    global::Module1.fbh(point, x, y, z);
                }
                else return;
            }
            catch
            {
                System.Console.WriteLine("   [XDL exception] XscText::SetPoint()");
                return;
            }
            // Skipped by the early return and by the catch; reached only after fbh completed.
            System.GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        public unsafe void SetPoint(double x, double y, double z)
        {
            try
            {
                if (m_pObj != null && IsAvailable())
                {
                    var point = (Elnovex.XDL.SCENE.XscText*)m_pObj;
                    double x2 = x;
                    double y2 = y;
                    double z2 = z;
                    global::Module1.fbh(point, x2, y2, z2);
                }
                else return;
            }
            catch
            {
                System.Console.WriteLine("   [XDL exception] XscText::SetPoint()");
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

        /// <summary>
        /// These numbers differ from XscLinePattern.eLinePatternType. Solid is 0 here but 65535
        /// there, and 0 there is None, so converting between the two through int mixes up members.
        /// </summary>
        public enum eTextBorderLinePatternType
        {
            Solid = 0,
            Dash = 1,
            Dot = 2,
            DashDot = 3,
            DashDotDot = 4,
        }
    }
}
