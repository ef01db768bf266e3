/*
 * Wraps an unmanaged Elnovex.XDL.SCENE.XscPolyLineEx whose points each carry x, y and a height
 * range of minHeight and maxHeight instead of a z value. Construction either adopts an existing
 * pointer or builds a new object through Module1.@new and Module1.fao, and then registers the
 * pointer with RegisterUnmanedObj. The point methods forward to Module1 functions only while
 * m_pObj is non-null and IsAvailable() is true, and log native failures instead of throwing. In
 * SetPoint and InsertPointAt, the try covers only the native call, so an exception from
 * IsAvailable itself reaches the caller.
 */
using System;

using System.Runtime.ExceptionServices;

namespace Elnovex.NXDL.NSCENE
{
    public class XscPolyLineEx : XscObj
    {
#region Constructor
        /// <summary>
        /// Registers an existing pointer. If that fails, Dispose(true) runs and the exception is
        /// rethrown.
        /// </summary>
        public XscPolyLineEx(System.IntPtr obj)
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

        unsafe public XscPolyLineEx()
        {
            try
            {
                // 1112 is shared with the Module1.delete call below, so the two values must change
                // together.
                Elnovex.XDL.SCENE.XscPolyLineEx* p0 = (Elnovex.XDL.SCENE.XscPolyLineEx*)(global::Module1.@new(1112));
                Elnovex.XDL.SCENE.XscPolyLineEx* rp0;

                try
                {
                    if (p0 != null)
                    {
                        // A null block skips Module1.fao and leads to a zero pointer being
                        // registered.
                        rp0 = global::Module1.fao(p0);
                    }
                    else
                    {
                        rp0 = (Elnovex.XDL.SCENE.XscPolyLineEx*)(0L);
                    }
                }
                catch
                {
                    // Frees the block only on a failure in Module1.fao, then rethrows to the outer
                    // catch.
                    global::Module1.delete((void*)(p0), 1112U);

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
        /// Sends the four values to Module1.fan in the order x, y, minHeight, maxHeight. If the
        /// object is unavailable, nothing is added.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        unsafe public void AddPoint(double x, double y, double minHeight, double maxHeight)
        {
            try
            {
                // check ObjectDisposedException
                if (m_pObj != null)
                {
                    if (IsAvailable())
                    {
                        // A failure here is logged, and control still reaches GC.KeepAlive below.
                        global::Module1.fan((Elnovex.XDL.SCENE.XscPolyLineEx*)(m_pObj), x, y, minHeight, maxHeight);
                    }
                }

            }
            catch
            {
                System.Console.WriteLine("   [XDL exception] XscPolyLineEx::AddPoint");
            }

            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// The availability checks sit outside the try, so only an exception from Module1.fai is
        /// caught. index is forwarded without any bounds check.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        unsafe public void SetPoint(int index, double x, double y, double minHeight, double maxHeight)
        {
            // check ObjectDisposedException
            if (m_pObj != null)
            {
                if (IsAvailable())
                {
                    try
                    {
                        global::Module1.fai((Elnovex.XDL.SCENE.XscPolyLineEx*)(m_pObj), index, x, y, minHeight, maxHeight);
                    }
                    catch
                    {
                        System.Console.WriteLine("   [XDL exception] XscPolyLineEx::SetPoint");
                    }

                    // Runs only on the available path. When m_pObj is null or IsAvailable() is
                    // false, the method returns without calling it.
                    System.GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// Passes index unchecked to Module1.fal and logs any exception instead of throwing.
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
                        global::Module1.fal((Elnovex.XDL.SCENE.XscPolyLineEx*)(m_pObj), index);
                    }
                }
            }
            catch
            {
                System.Console.WriteLine("   [XDL exception] XscPolyLineEx::RemovePointAt");
            }

            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Calls Module1.fak on the object. An unavailable object makes this do nothing.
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
                        global::Module1.fak((Elnovex.XDL.SCENE.XscPolyLineEx*)(m_pObj));
                    }
                }

            }
            catch
            {
                System.Console.WriteLine("   [XDL exception] XscPolyLineEx::RemoveAll");
            }

            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Has the same shape as SetPoint: the checks sit outside the try, and index and the four
        /// values go to Module1.faj as given.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        unsafe public void InsertPointAt(int index, double x, double y, double minHeight, double maxHeight)
        {
            // check ObjectDisposedException
            if (m_pObj != null)
            {
                if (IsAvailable())
                {
                    try
                    {
                        global::Module1.faj((Elnovex.XDL.SCENE.XscPolyLineEx*)(m_pObj), index, x, y, minHeight, maxHeight);
                    }
                    catch
                    {
                        System.Console.WriteLine("   [XDL exception] XscPolyLineEx::InsertPointAt");
                    }

                    // Reached after either success or a logged failure of Module1.faj, but not
                    // when the object is unavailable.
                    System.GC.KeepAlive(this);
                }
            }
        }

#region IDisposable
        #region Destructor
        /// <summary>
        /// Finalizer path: Dispose(false) selects FinalizeMembers.
        /// </summary>
        ~XscPolyLineEx()
        {
            Dispose(false);
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// When keep is true, DisposeMembers runs; when it is false, FinalizeMembers runs. The
        /// finally passes the same flag on to XscObj.Dispose even if the helper throws.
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
