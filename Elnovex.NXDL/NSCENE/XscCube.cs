/*
 * Wraps an unmanaged Elnovex.XDL.SCENE.XscCube in a managed XscObj subclass. The object is either
 * built through Module1.@new and Module1.eyh or taken from an existing pointer, and in both cases
 * it is registered with RegisterUnmanedObj. Both SetPoint overloads forward to Module1.eyg only
 * while m_pObj is non-null and IsAvailable() is true, and print failures to the console instead of
 * throwing.
 */
using System;

using System.Runtime.ExceptionServices;

namespace Elnovex.NXDL.NSCENE
{
    public class XscCube : XscObj
    {
#region Constructor
        /// <summary>
        /// Takes an existing pointer without allocating. A failure during registration runs
        /// Dispose(true) and then rethrows.
        /// </summary>
        public XscCube(System.IntPtr obj)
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

        unsafe public XscCube()
        {
            try
            {
                // 1064 is passed both here and to Module1.delete below, so the two values must
                // stay equal.
                Elnovex.XDL.SCENE.XscCube* pNsCube = (Elnovex.XDL.SCENE.XscCube*)(global::Module1.@new(1064));
                Elnovex.XDL.SCENE.XscCube* rpNsCube;

                try
                {
                    // A null block skips Module1.eyh, and a zero pointer is then registered.
                    if (pNsCube != null)
                    {
                        rpNsCube = global::Module1.eyh(pNsCube);
                    }
                    else
                    {
                        rpNsCube = (Elnovex.XDL.SCENE.XscCube*)(0L);
                    }
                }
                catch
                {
                    // Releases the block only when Module1.eyh throws, then rethrows to the outer
                    // catch, which also runs Dispose(true).
                    global::Module1.delete((void*)(pNsCube), 1064U);

                    throw;
                }


                System.IntPtr rintNsCube = new System.IntPtr(rpNsCube);

                RegisterUnmanedObj(rintNsCube);

                // Keeps the wrapper reachable until registration is done, so the finalizer cannot
                // run mid-construction.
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
        /// Allows the catch to see corrupted-state exceptions from Module1.eyg as well as ordinary
        /// ones.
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
                        // Reading pt.x from a null pt throws inside the try, so that case is
                        // logged rather than passed to the caller.
                        global::Module1.eyg((Elnovex.XDL.SCENE.XscCube*)(m_pObj), pt.x, pt.y, pt.z);
                    }
                }
            }
            catch
            {
                System.Console.WriteLine("   [XDL exception] XscCube::SetPoint");
                return;
            }

            // Keeps this wrapper alive past the Module1.eyg call, so the finalizer cannot release
            // m_pObj during it.
            System.GC.KeepAlive(this);
        }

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
                        global::Module1.eyg((Elnovex.XDL.SCENE.XscCube*)(m_pObj), x, y, z);
                    }
                }
            }
            catch
            {
                System.Console.WriteLine("   [XDL exception] XscCube::SetPoint(double x, double y, double z)");
                return;
            }

            System.GC.KeepAlive(this);
        }

#region IDisposable
        #region Destructor
        /// <summary>
        /// Finalizer path: Dispose(false) selects FinalizeMembers.
        /// </summary>
        ~XscCube()
        {
            Dispose(false);
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// A true flag runs DisposeMembers and a false one runs FinalizeMembers. In both cases the
        /// finally hands the same flag to XscObj.Dispose, even if the helper throws.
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
