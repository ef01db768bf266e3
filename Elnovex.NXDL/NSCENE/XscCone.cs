/*
 * Wraps an unmanaged Elnovex.XDL.SCENE.XscCone in a managed class derived from XscObj. The default
 * constructor gets a block from Module1.@new, passes it to Module1.exy and registers the returned
 * pointer with RegisterUnmanedObj. The IntPtr constructor registers an existing pointer instead.
 * SetPoint and Radius reach the unmanaged object through m_pObj only while m_pObj is non-null and
 * IsAvailable() returns true, and they log and swallow any exception. Dispose(bool) runs the
 * member helper that matches its flag and then XscObj.Dispose with the same flag.
 */
using System;

using System.Runtime.ExceptionServices;

namespace Elnovex.NXDL.NSCENE
{
    public class XscCone : XscObj
    {
#region Constructor
        /// <summary>
        /// Takes an existing pointer without allocating. If RegisterUnmanedObj throws,
        /// Dispose(true) runs on the partly built wrapper and the exception is rethrown.
        /// </summary>
        public XscCone(System.IntPtr obj)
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

        unsafe public XscCone()
        {
            try
            {
                // The count 1240 given to Module1.@new is the same one given to Module1.delete
                // below, so the two must change together.
                Elnovex.XDL.SCENE.XscCone* p0 = (Elnovex.XDL.SCENE.XscCone*)(global::Module1.@new(1240));
                Elnovex.XDL.SCENE.XscCone* rp0;

                try
                {
                    // If Module1.@new returned null, Module1.exy is skipped and a zero pointer
                    // goes on to RegisterUnmanedObj.
                    if (p0 != null)
                    {
                        rp0 = global::Module1.exy(p0);
                    }
                    else
                    {
                        rp0 = (Elnovex.XDL.SCENE.XscCone*)(0L);
                    }
                }
                catch
                {
                    // Frees the block only when Module1.exy throws. On success the block is not
                    // released here.
                    global::Module1.delete((void*)(p0), 1240U);

                    throw;
                }

                System.IntPtr rint0 = new System.IntPtr(rp0);

                RegisterUnmanedObj(rint0);

                // Keeps this wrapper reachable until registration has finished, so the finalizer
                // cannot start Dispose(false) part-way through construction.
                System.GC.KeepAlive(this);
            }
            catch
            {
                // Catches failures from either step, including the rethrow after Module1.delete,
                // and runs Dispose(true) before the exception leaves the constructor.
                this.Dispose(true);
                throw;
            }
        }
#endregion

        /// <summary>
        /// Lets the catch below also receive corrupted-state exceptions, such as access violations
        /// raised inside Module1.exx.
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
                        // A null pt throws when pt.x is read inside the try, so it is logged the
                        // same way as a failure in Module1.exx.
                        global::Module1.exx((Elnovex.XDL.SCENE.XscCone*)(m_pObj), pt.x, pt.y, pt.z);
                    }
                }
            }
            catch
            {
                System.Console.WriteLine("   [XDL exception] XscCone::SetPoint");
                return;
            }


            // Keeps this wrapper alive until Module1.exx has returned, so the finalizer cannot
            // release m_pObj while the call is still using it.
            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Follows the same path as the XscCoord overload but passes the three values straight
        /// through.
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
                        global::Module1.exx((Elnovex.XDL.SCENE.XscCone*)(m_pObj), x, y, z);
                    }
                }
            }
            catch
            {
                System.Console.WriteLine("   [XDL exception] XscCone::SetPoint(double x, double y, double z)");
                return;
            }


            System.GC.KeepAlive(this);
        }

        // property XscCone::^Radius 
        unsafe public double Radius
        {
            // Returns what Module1.exu reports. It returns 1.0 when m_pObj is null, when
            // IsAvailable() is false or when the call throws, and callers cannot tell that
            // fallback from a real radius of 1.0.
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
                            double _ret = global::Module1.exu((Elnovex.XDL.SCENE.XscCone*)(m_pObj));

                            System.GC.KeepAlive(this);

                            return _ret;
                        }
                        
                    }

                }
                catch
                {
                    System.Console.WriteLine("   [XDL exception] XscCone::Radius::get()");
                }

                System.GC.KeepAlive(this);

                // For example, while IsAvailable() returns false, reading Radius skips Module1.exu
                // and yields 1.0 from here.
                return 1.0;
            }

            // Writes through Module1.exv. When the object is unavailable, the value is dropped
            // without any message.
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
                            global::Module1.exv((Elnovex.XDL.SCENE.XscCone*)(m_pObj), value);
                        }
                    }
                }
                catch
                {
                    System.Console.WriteLine("   [XDL exception] XscCone::Radius::set()");
                    return;
                }

                System.GC.KeepAlive(this);
            }
        }

#region IDisposable
        #region Destructor
        /// <summary>
        /// Finalizer path: passes false so that FinalizeMembers runs instead of DisposeMembers.
        /// </summary>
        ~XscCone()
        {
            Dispose(false);
        }
#endregion
        #region Protected Methods
        /// <summary>
        /// When keep is true, DisposeMembers runs; when keep is false (the finalizer's call),
        /// FinalizeMembers runs. Each finally makes XscObj.Dispose run with the same flag even if
        /// the helper throws.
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
