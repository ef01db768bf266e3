/*
 * Wraps an unmanaged Elnovex.XDL.SCENE.XscCylinder behind an XscObj subclass. Construction either
 * adopts an existing pointer or builds a new object through Module1.@new and Module1.eym, then
 * registers the pointer with RegisterUnmanedObj. SetPoint and Radius forward to Module1 functions
 * only while m_pObj is non-null and IsAvailable() holds. Their failures are written to the console
 * and never rethrown.
 */
using System.Runtime.ExceptionServices;

namespace Elnovex.NXDL.NSCENE
{
    public class XscCylinder : XscObj
    {
#region Constructor
        /// <summary>
        /// Registers a pointer the caller already holds. If registration fails, Dispose(true) runs
        /// before the exception is rethrown.
        /// </summary>
        public XscCylinder(System.IntPtr obj)
        {
            try
            {
                RegisterUnmanedObj(obj);
            }
            catch
            {
                this.Dispose(true);
                throw;
            }
        }

        unsafe public XscCylinder()
        {
            try
            {
                // The 1672 here and the 1672U given to Module1.delete must match.
                Elnovex.XDL.SCENE.XscCylinder* p0 = (Elnovex.XDL.SCENE.XscCylinder*)(global::Module1.@new(1672));
                Elnovex.XDL.SCENE.XscCylinder* rp0;

                try
                {
                    // If Module1.@new yields null, Module1.eym is not called and a zero pointer is
                    // registered.
                    if (p0 != null)
                    {
                        rp0 = global::Module1.eym(p0);
                    }
                    else
                    {
                        rp0 = (Elnovex.XDL.SCENE.XscCylinder*)(0L);
                    }
                }
                catch
                {
                    // Frees the block only when Module1.eym throws. The rethrow then reaches the
                    // outer catch, which also runs Dispose(true).
                    global::Module1.delete((void*)(p0), 1672U);

                    throw;
                }

                System.IntPtr rint0 = new System.IntPtr(rp0);

                RegisterUnmanedObj(rint0);

                System.GC.KeepAlive(this);
            }
            catch
            {
                this.Dispose(true);
                throw;
            }
        }
#endregion

        /// <summary>
        /// Unlike the point-based shapes, this takes no z: it passes x, y and a height range of
        /// minHeight and maxHeight, in that order, to Module1.eyl.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        unsafe public void SetPoint(double x, double y, double minHeight, double maxHeight)
        {
            try
            {
                // check ObjectDisposedException
                if (m_pObj != null)
                {
                    if (IsAvailable())
                    {
                        // Runs only when m_pObj is set and IsAvailable() is true. Otherwise the
                        // call does nothing and reports nothing.
                        global::Module1.eyl((Elnovex.XDL.SCENE.XscCylinder*)(m_pObj), x, y, minHeight, maxHeight);
                    }
                }

            }
            catch
            {
                System.Console.WriteLine("   [XDL exception] XscCylinder::SetPoint()");
                // Returns before GC.KeepAlive, so the console line is the only sign of the
                // failure.
                return;
            }

            System.GC.KeepAlive(this);
        }

        // property XscCylinder::^Radius 
        unsafe public double Radius
        {
            // Returns what Module1.eyi gives, or 0.0 when the object is unavailable or the call
            // throws, so a fallback reads the same as a zero radius.
            [HandleProcessCorruptedStateExceptions]
            get
            {
                try
                {
                    // check ObjectDisposedException
                    if (m_pObj != null)
                    {
                        if (IsAvailable())
                        {
                            double _ret = global::Module1.eyi((Elnovex.XDL.SCENE.XscCylinder*)(m_pObj));

                            System.GC.KeepAlive(this);

                            return _ret;
                        }
                        
                    }

                }
                catch
                {
                    System.Console.WriteLine("   [XDL exception] XscCylinder::Radius::get()");
                }

                System.GC.KeepAlive(this);

                // This fallback is 0.0, while the cone and sphere wrappers return 1.0 in the same
                // case.
                return 0.0;
            }

            // Sends value to Module1.eyj. An unavailable object drops it silently.
            [HandleProcessCorruptedStateExceptions]
            set
            {
                try
                {
                    // check ObjectDisposedException
                    if (m_pObj != null)
                    {
                        if (IsAvailable())
                        {
                            global::Module1.eyj((Elnovex.XDL.SCENE.XscCylinder*)(m_pObj), value);
                        }
                    }

                }
                catch
                {
                    System.Console.WriteLine("   [XDL exception] XscCylinder::Radius::set()");
                    return;
                }


                System.GC.KeepAlive(this);
            }
        }

#region IDisposable
        #region Destructor
        /// <summary>
        /// Finalizer path: Dispose(false) routes to FinalizeMembers.
        /// </summary>
        ~XscCylinder()
        {
            Dispose(false);
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// A true flag runs DisposeMembers and a false one runs FinalizeMembers. The finally makes
        /// sure XscObj.Dispose still runs with that flag if either helper throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool keep)
        {
            if (keep)
            {
                try
                {
                    DisposeMembers();
                }
                finally
                {
                    base.Dispose(keep);
                }
                return;
            }

            try
            {
                FinalizeMembers();
            }
            finally
            {
                base.Dispose(keep);
            }
        }
#endregion
#endregion
        // diposing IDisposable members
        void DisposeMembers()
        {
        }

        // finalize IDisposable members
        void FinalizeMembers()
        {
        }
    }
}
