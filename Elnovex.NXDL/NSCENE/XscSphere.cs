/*
 * Wraps an unmanaged Elnovex.XDL.SCENE.XscSphere in an XscObj subclass. The default constructor
 * gets a block from Module1.@new, passes it to Module1.fbn and registers the returned pointer,
 * while the IntPtr constructor registers a pointer that already exists. SetPoint and Radius
 * forward to Module1 functions only while m_pObj is non-null and IsAvailable() is true. Failures
 * are printed to the console and swallowed, and the Radius getter falls back to 1.0.
 */
using System;

using System.Runtime.ExceptionServices;

namespace Elnovex.NXDL.NSCENE
{
    public class XscSphere : XscObj
    {
#region Constructor
        /// <summary>
        /// Takes over an existing pointer. If RegisterUnmanedObj throws, Dispose(true) runs before
        /// the exception is rethrown.
        /// </summary>
        public XscSphere(System.IntPtr obj)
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

        unsafe public XscSphere()
        {
            try
            {
                // The value 1048 given here must stay equal to the 1048U given to Module1.delete
                // below.
                Elnovex.XDL.SCENE.XscSphere* pNsSphere = (Elnovex.XDL.SCENE.XscSphere*)(global::Module1.@new(1048));
                Elnovex.XDL.SCENE.XscSphere* rpNsSphere;

                try
                {
                    // A null block skips Module1.fbn, and a zero pointer is registered instead.
                    if (pNsSphere != null)
                    {
                        rpNsSphere = global::Module1.fbn(pNsSphere);
                    }
                    else
                    {
                        rpNsSphere = (Elnovex.XDL.SCENE.XscSphere*)(0L);
                    }
                }
                catch
                {
                    // Frees the block only when Module1.fbn throws. The rethrow then lets the
                    // outer catch run Dispose(true).
                    global::Module1.delete((void*)(pNsSphere), 1048U);

                    throw;
                }

                // Wraps whatever Module1.fbn returned, which need not equal pNsSphere, and passes
                // it to RegisterUnmanedObj.
                System.IntPtr rintNsSphere = new System.IntPtr(rpNsSphere);

                RegisterUnmanedObj(rintNsSphere);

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
        /// Lets the catch see corrupted-state exceptions from Module1.fbm as well as ordinary ones.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        unsafe public void SetPoint(XscCoord pt)
        {
            try
            {   
                // check ObjectDisposedException
                if (m_pObj != null)
                {
                    if (IsAvailable())
                    {
                        // A null pt throws on pt.x inside the try, so it is logged instead of
                        // passed to the caller.
                        global::Module1.fbm((Elnovex.XDL.SCENE.XscSphere*)(m_pObj), pt.x, pt.y, pt.z);
                    }
                }
                
            }
            catch
            {
                System.Console.WriteLine("   [XDL exception] XscSphere::SetPoint()");
                return;
            }

            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Same path as the XscCoord overload, with the coordinates passed through directly.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        unsafe public void SetPoint(double x, double y, double z)
        {
            try
            {
                // check ObjectDisposedException
                if (m_pObj != null)
                {
                    if (IsAvailable())
                    {
                        global::Module1.fbm((Elnovex.XDL.SCENE.XscSphere*)(m_pObj), x, y, z);
                    }
                }
                
            }
            catch
            {
                System.Console.WriteLine("   [XDL exception] XscSphere::SetPoint()");
                return;
            }

            System.GC.KeepAlive(this);
        }

        // property XscSphere::^Radius
        unsafe 
        public double Radius
        {
            // Returns the value from Module1.fbj, or 1.0 when the object is unavailable or the
            // call throws.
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
                            // Runs only when m_pObj is set and IsAvailable() is true, and the
                            // wrapper is kept alive until the value has been read.
                            double _ret = global::Module1.fbj((Elnovex.XDL.SCENE.XscSphere*)(m_pObj));

                            System.GC.KeepAlive(this);

                            return _ret;
                        }
                        
                    }

                }
                catch
                {
                    System.Console.WriteLine("   [XDL exception] XscSphere::Radius::get()");
                }

                System.GC.KeepAlive(this);

                // For example, with IsAvailable() false, Radius reads 1.0 here whatever value was
                // last set.
                return 1.0;
            }

            // Writes value through Module1.fbk. An unavailable object drops the value without a
            // message, and a thrown exception returns before GC.KeepAlive.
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
                            global::Module1.fbk((Elnovex.XDL.SCENE.XscSphere*)(m_pObj), value);
                        }
                    }
                    
                }
                catch
                {
                    System.Console.WriteLine("   [XDL exception] XscSphere::Radius::set()");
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
        ~XscSphere()
        {
            Dispose(false);
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// When keep is true, DisposeMembers runs; when it is false, FinalizeMembers runs. The
        /// finally blocks make XscObj.Dispose run with the same flag even if the helper throws.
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
