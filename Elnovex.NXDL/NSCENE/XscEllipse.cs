/*
 * Exposes a native ellipse to managed code by adopting an existing pointer or allocating and
 * constructing a new 1248-byte block, which is then registered with the base class. SetPoint
 * reuses the circle's centre setter on the ellipse pointer, while SetAxis passes both axes to the
 * ellipse's own native routine. Every setter checks that the pointer is non-null and still
 * available and returns silently otherwise. Each setter also logs and swallows any exception.
 * Dispose calls the empty local hooks and always forwards the disposing flag to the base class.
 */
using Elnovex.XDL.SCENE;
using System;
using System.Runtime.ExceptionServices;

namespace Elnovex.NXDL.NSCENE
{
    /// <summary>
    /// Wraps a native ellipse of 1248 bytes.
    /// </summary>
    public class XscEllipse : XscObj
    {
        /// <summary>
        /// Registers an adopted pointer and disposes the wrapper if registration throws.
        /// </summary>
        public XscEllipse(nint obj)
        {
            // flag becomes true only after registration returns, which is how the finally knows
            // whether to dispose.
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

        public unsafe XscEllipse()
        {
            bool flag = false;
            try
            {
                // The raw block is allocated first; ezb then constructs into it, and its return
                // value is what gets registered.
                var pthis = (Elnovex.XDL.SCENE.XscEllipse*)global::Module1.@new(1248ul);
                Elnovex.XDL.SCENE.XscEllipse* nativeObj;
                try {
                    // The raw block is released only when the native constructor throws.
                    nativeObj = pthis != null ? global::Module1.ezb(pthis) : null;
                } catch {
                    if (pthis != null)
                        global::Module1.delete((void*)pthis, 1248ul);
                    throw;
                }
                // A null allocation leaves nativeObj null, so IntPtr.Zero is registered.
                var handle = new IntPtr((void*)nativeObj);
                // After this point the base class owns the native pointer.
                base.RegisterUnmanedObj(handle);
                // Keeps the wrapper reachable until registration completes, so it cannot be
                // finalized during construction.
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

        /// <summary>
        /// Lets the catch-all also intercept corrupted-state exceptions raised by native code,
        /// where the runtime honours the attribute.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public unsafe void SetPoint(XscCoord pt)
        {
            try
            {
                if (m_pObj != null && IsAvailable())
                {
                    // The pointer is cast to the circle type and passed to the circle's centre
                    // setter; this relies on the native ellipse sharing that layout.
                    var circle = (Elnovex.XDL.SCENE.XscCircle*)m_pObj;
                    // A null pt throws while x is read, and the catch below logs and swallows that
                    // exception.
                    var x = pt.x;
                    var y = pt.y;
                    var z = pt.z;
                    global::Module1.exs(circle, x, y, z);
                }
                else
                {
                    return;
                }
            }
            catch
            {
                // This catch does not return, so KeepAlive below still runs after logging, unlike
                // the other setters.
                System.Console.WriteLine("   [XDL exception] XscEllipse::SetPoint(XscCoord^ pt)");
            }
            System.GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        public unsafe void SetPoint(double x, double y, double z)
        {
            try
            {
                if (m_pObj != null && IsAvailable())
                {
                    // Same circle-typed centre setter as the XscCoord overload.
                    var circle = (Elnovex.XDL.SCENE.XscCircle*)m_pObj;
                    double x2 = x;
                    double y2 = y;
                    double z2 = z;
                    global::Module1.exs(circle, x2, y2, z2);
                }
                else
                {
                    return;
                }
            }
            catch
            {
                System.Console.WriteLine("   [XDL exception] XscEllipse::SetPoint()");
                return;
            }
            System.GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        public unsafe void SetAxis(double axis1, double axis2)
        {
            try
            {
                if (m_pObj != null && IsAvailable())
                {
                    var ellipse = (Elnovex.XDL.SCENE.XscEllipse*)m_pObj;
                    // The two axis values are passed in order without validation; zero or negative
                    // values go straight to native code.
                    double radius = axis1;
                    double radius2 = axis2;
                    // eza receives axis1 then axis2; for example, SetAxis(4, 2) passes 4 as the
                    // first value and 2 as the second.
                    global::Module1.eza(ellipse, radius, radius2);
                }
                else return;
            }
            catch
            {
                System.Console.WriteLine("   [XDL exception] XscEllipse::SetAxis()");
                return;
            }
            // This line is reached only on success, because unavailable objects and caught
            // exceptions return early.
            System.GC.KeepAlive(this);
        }

        private void DisposeManaged()
        {
        }

        private void DisposeNative()
        {
        }

        /// <summary>
        /// Each branch forwards the same disposing flag to the base in a finally, so base cleanup
        /// runs even if a local hook throws.
        /// </summary>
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
    }
}
