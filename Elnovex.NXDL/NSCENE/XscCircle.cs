/*
 * Exposes a native circle to managed code by either adopting an existing native pointer or
 * allocating and constructing a new 1232-byte block, then handing the pointer to the base class
 * through RegisterUnmanedObj. SetPoint and Radius first check that the pointer is non-null and
 * still available, then forward to native routines. Any exception is written to the console and
 * swallowed, and Radius falls back to 0. Dispose runs the empty local cleanup hooks, then always
 * forwards the same disposing flag to the base class.
 */
using Elnovex.XDL.SCENE;
using System;
using System.Runtime.ExceptionServices;

namespace Elnovex.NXDL.NSCENE
{
    /// <summary>
    /// Wraps a native circle of 1232 bytes.
    /// </summary>
    public class XscCircle :XscObj
    {
        /// <summary>
        /// Adopts an existing native pointer and disposes the wrapper if registration throws.
        /// </summary>
        public XscCircle(nint obj)
        {
            // flag is set only after the last step succeeds, so the finally can tell a completed
            // construction from one interrupted by an exception.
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

        public unsafe XscCircle()
        {
            bool flag = false;
            try
            {
                // ext constructs the object inside the raw block, and its return value rather than
                // pthis is what gets registered.
                var pthis = (Elnovex.XDL.SCENE.XscCircle*)global::Module1.@new(1232ul);
                Elnovex.XDL.SCENE.XscCircle* nativeObj;
                try {
                    // A throwing native constructor frees the raw block before rethrowing.
                    nativeObj = pthis != null ? global::Module1.ext(pthis) : null;
                } catch {
                    if (pthis != null)
                        global::Module1.delete((void*)pthis, 1232ul);
                    throw;
                }
                // When allocation returned null, nativeObj is null and the handle registered here
                // is IntPtr.Zero.
                var handle = new IntPtr((void*)nativeObj);
                // The base takes ownership of the pointer from this point on.
                base.RegisterUnmanedObj(handle);
                // Keeps the wrapper reachable until registration has finished, so it cannot be
                // finalized in the middle of the constructor.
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
        /// Lets the catch-all below also intercept corrupted-state exceptions such as access
        /// violations from native code, on runtimes that honour this attribute.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public unsafe void SetPoint(XscCoord pt)
        {
            try
            {
                // Unavailable objects make this a no-op.
                if (m_pObj != null && IsAvailable())
                {
                    var circle = (Elnovex.XDL.SCENE.XscCircle*)m_pObj;
                    // The coordinates are read before the native call, so a null pt throws here
                    // and is logged like a native failure.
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
                // Unlike the double overload, this catch does not return, so KeepAlive below still
                // runs after logging.
                System.Console.WriteLine("   [XDL exception] XscCircle::SetPoint(XscCoord^ pt)");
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
                    var circle = (Elnovex.XDL.SCENE.XscCircle*)m_pObj;
                    double x2 = x;
                    double y2 = y;
                    double z2 = z;
                    // Calls the same native setter as the XscCoord overload, but with the values
                    // passed directly.
                    global::Module1.exs(circle, x2, y2, z2);
                }
                else
                {
                    return;
                }
            }
            catch
            {
                System.Console.WriteLine("   [XDL exception] XscCircle::SetPoint()");
                return;
            }
            System.GC.KeepAlive(this);
        }

        public virtual unsafe double Radius
        {
            [HandleProcessCorruptedStateExceptions]
            get
            {
                double retVal;
                try
                {
                    // A disposed or unregistered circle reports radius 0 instead of calling native
                    // code.
                    if (m_pObj != null && IsAvailable())
                    {
                        var circle = (Elnovex.XDL.SCENE.XscCircle*)(m_pObj);
                        // exq reads the radius from the native circle, and the wrapper is kept
                        // alive until that call returns.
                        var radius = global::Module1.exq(circle);
                        System.GC.KeepAlive(this);
                        retVal = radius;
                    }
                    else
                    {
                        retVal = 0d;
                    }
                }
                catch
                {
                    System.Console.WriteLine("   [XDL exception] XscCircle::Radius::get()");
                    retVal = 0d;
                }
                return retVal;
            }
        }


        private void DisposeManaged()
        {
        }

        private void DisposeNative()
        {
        }

        /// <summary>
        /// Both branches run the local hook first and forward the same disposing flag to the base
        /// in a finally, so base cleanup happens even if the hook throws.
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
