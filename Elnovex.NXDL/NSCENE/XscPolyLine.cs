/*
 * Wraps an unmanaged Elnovex.XDL.SCENE.XscPolyLine that holds an indexed list of 3D points. The
 * object is built through Module1.@new and Module1.fah, or an existing pointer is adopted, and the
 * pointer is registered with RegisterUnmanedObj. Each point method forwards its arguments to one
 * Module1 function, but only while m_pObj is non-null and IsAvailable() is true. A failure is
 * logged to the console and execution falls through to GC.KeepAlive, so these methods do not throw
 * from the native calls. The nested eLineType enum is declared in another part of this partial
 * class.
 */
using System;

using System.Runtime.ExceptionServices;

namespace Elnovex.NXDL.NSCENE
{
    public partial class XscPolyLine : XscObj
    {
#region Constructor
        /// <summary>
        /// Adopts an existing pointer. If RegisterUnmanedObj throws, the wrapper is disposed with
        /// true and the exception is rethrown.
        /// </summary>
        public XscPolyLine(System.IntPtr obj)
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

        unsafe public XscPolyLine()
        {
            try
            {
                // The size 960 must stay equal to the 960U given to Module1.delete in the catch
                // below.
                Elnovex.XDL.SCENE.XscPolyLine* p0 = (Elnovex.XDL.SCENE.XscPolyLine*)(global::Module1.@new(960));
                Elnovex.XDL.SCENE.XscPolyLine* rp0;

                try
                {
                    if (p0 != null)
                    {
                        // Runs only for a non-null block. Otherwise a zero pointer is registered.
                        rp0 = global::Module1.fah(p0);
                    }
                    else
                    {
                        rp0 = (Elnovex.XDL.SCENE.XscPolyLine*)(0L);
                    }
                }
                catch
                {
                    // Frees the block when Module1.fah throws, then rethrows so that the outer
                    // catch can run Dispose(true).
                    global::Module1.delete((void*)(p0), 960U);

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
        /// Lets the catch receive corrupted-state exceptions from Module1.fae as well as ordinary
        /// exceptions.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        unsafe public void AddPoint(double x, double y, double z)
        {
            try
            {
                // check ObjectDisposedException
                if (m_pObj != null)
                {
                    if (IsAvailable())
                    {
                        global::Module1.fae((Elnovex.XDL.SCENE.XscPolyLine*)(m_pObj), x, y,z);
                    }
                }

            }
            catch
            {
                // No return here: after a logged failure, control still reaches GC.KeepAlive
                // below.
                System.Console.WriteLine("   [XDL exception] XscPolyLine::AddPoint");
            }

            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// index is forwarded to Module1.faf exactly as given, with no bounds check in this
        /// wrapper. Whatever Module1.faf does with an out-of-range value either takes effect or is
        /// logged here.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        unsafe public void SetPoint(int index, double x, double y, double z)
        {
            try
            {
                // check ObjectDisposedException
                if (m_pObj != null)
                {
                    if (IsAvailable())
                    {
                        global::Module1.faf((Elnovex.XDL.SCENE.XscPolyLine*)(m_pObj), index, x, y, z);
                    }
                }
            }
            catch
            {
                System.Console.WriteLine("   [XDL exception] XscPolyLine::SetPoint");
            }

            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Forwards index unchecked to Module1.fac. Any exception it raises is written to the
        /// console and swallowed.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        unsafe public void RemovePointAt(int index)
        {
            try
            {
                // check ObjectDisposedException
                if (m_pObj != null)
                {
                    if (IsAvailable())
                    {
                        global::Module1.fac((Elnovex.XDL.SCENE.XscPolyLine*)(m_pObj), index);
                    }
                }

            }
            catch
            {
                System.Console.WriteLine("   [XDL exception] XscPolyLine::RemovePointAt");
            }

            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Calls Module1.fab with no arguments besides the object. If the object is unavailable,
        /// nothing happens.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        unsafe public void RemoveAll()
        {
            try
            {
                // check ObjectDisposedException
                if (m_pObj != null)
                {
                    if (IsAvailable())
                    {
                        global::Module1.fab((Elnovex.XDL.SCENE.XscPolyLine*)(m_pObj));
                    }
                }

            }
            catch
            {
                System.Console.WriteLine("   [XDL exception] XscPolyLine::RemoveAll");
            }

            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Passes index and the three coordinates to Module1.fag in that order. As with SetPoint,
        /// index is not validated here.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        unsafe public void InsertPointAt(int index, double x, double y, double z)
        {
            try
            {
                // check ObjectDisposedException
                if (m_pObj != null)
                {
                    if (IsAvailable())
                    {
                        global::Module1.fag((Elnovex.XDL.SCENE.XscPolyLine*)(m_pObj), index, x, y, z);
                    }
                }

            }
            catch
            {
                System.Console.WriteLine("   [XDL exception] XscPolyLine::InsertPointAt");
            }

            System.GC.KeepAlive(this);
        }

#region IDisposable
        #region Destructor
        /// <summary>
        /// Finalizer path: passes false so that FinalizeMembers runs.
        /// </summary>
        ~XscPolyLine()
        {
            Dispose(false);
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// A true flag runs DisposeMembers and a false one runs FinalizeMembers. Each finally makes
        /// XscObj.Dispose run with the same flag even if the helper throws.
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
