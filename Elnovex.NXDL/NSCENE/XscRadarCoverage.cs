/*
 * Wraps an unmanaged Elnovex.XDL.SCENE.XscRadarCoverage as an XscObj subclass. Construction goes
 * through Module1.@new and Module1.fbc, or adopts an existing pointer, and the pointer is then
 * registered with RegisterUnmanedObj. The methods set a position, add coverage data from an XGrid,
 * clear colour or coverage data, and read a section count. Each call goes to a Module1 function
 * only while m_pObj is non-null and IsAvailable() is true. Failures are logged to the console, and
 * methods that return a value fall back to false or 0 instead of throwing.
 */
using System.Runtime.ExceptionServices;

namespace Elnovex.NXDL.NSCENE
{
    public class XscRadarCoverage : XscObj
    {
#region Constructor
        /// <summary>
        /// Adopts an existing pointer. If registration fails, Dispose(true) runs and the exception
        /// is rethrown.
        /// </summary>
        public XscRadarCoverage(System.IntPtr obj)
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

        unsafe public XscRadarCoverage()
        {
            try
            {
                // 1368 must equal the 1368U passed to Module1.delete below.
                Elnovex.XDL.SCENE.XscRadarCoverage* p0 = (Elnovex.XDL.SCENE.XscRadarCoverage*)(global::Module1.@new(1368));
                Elnovex.XDL.SCENE.XscRadarCoverage* rp0;

                try
                {
                    if (p0 != null)
                    {
                        // Called only for a non-null block. Otherwise a zero pointer is
                        // registered.
                        rp0 = global::Module1.fbc(p0);
                    }
                    else
                    {
                        rp0 = (Elnovex.XDL.SCENE.XscRadarCoverage*)(0L);
                    }
                }
                catch
                {
                    // Frees the block when Module1.fbc throws. The rethrow then reaches the outer
                    // catch, which also runs Dispose(true).
                    global::Module1.delete((void*)(p0), 1368U);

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
        /// Lets the catch receive corrupted-state exceptions from Module1.fbb as well as ordinary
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
                        // A null pt throws when pt.x is read inside the try, so it ends in the
                        // console message instead of reaching the caller.
                        global::Module1.fbb((Elnovex.XDL.SCENE.XscRadarCoverage*)(m_pObj), pt.x, pt.y, pt.z);
                    }
                }
                
            }
            catch
            {
                System.Console.WriteLine("   [XDL exception] XscRadarCoverage::SetPoint(XscCoord^ pt)");
            }

            System.GC.KeepAlive(this);
        }

        /// <summary>
        /// Calls the same Module1.fbb as the XscCoord overload, with the three values passed
        /// directly.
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
                        global::Module1.fbb((Elnovex.XDL.SCENE.XscRadarCoverage*)(m_pObj), x, y, z);
                    }
                }
                
            }
            catch
            {
                System.Console.WriteLine("   [XDL exception] XscRadarCoverage::SetPoint()");
                // Returns before GC.KeepAlive, while the XscCoord overload falls through to it
                // after logging.
                return;
            }

            System.GC.KeepAlive(this);
        }


        /// <summary>
        /// Calls Module1.faw on the object. If the object is unavailable, nothing is cleared and
        /// nothing is reported.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        unsafe public void RemoveAllMajorColor()
        {
            try
            {
                // check ObjectDisposedException
                if (m_pObj != null)
                {
                    if (IsAvailable())
                    {
                        global::Module1.faw((Elnovex.XDL.SCENE.XscRadarCoverage*)(m_pObj));
                    }
                }

            }
            catch
            {
                System.Console.WriteLine("   [XDL exception] XscRadarCoverage::RemoveAllMajorColor()");
            }

            System.GC.KeepAlive(this);
        }


        /// <summary>
        /// Returns the bool from Module1.fay, or false when the object is unavailable or anything
        /// in the try throws. The caller therefore cannot tell a rejected grid from an unavailable
        /// wrapper.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        unsafe public bool AddCoverageData(XGrid grid, double angStart, double angWidth, double pixelsize)
        {
            try
            {
                // check ObjectDisposedException
                if (m_pObj != null)
                {
                    if (IsAvailable())
                    {
                        // grid.NativePtr is read inside the try, so a null grid is caught, logged
                        // and reported as false.
                        System.IntPtr pnsGrid = grid.NativePtr;
                        // The IntPtr is converted to an Elnovex.XDL.XGrid pointer and handed to
                        // Module1.fay with angStart, angWidth and pixelsize in that order.
                        bool _ret = global::Module1.fay((Elnovex.XDL.SCENE.XscRadarCoverage*)(m_pObj), (Elnovex.XDL.XGrid*)(pnsGrid.ToPointer()), angStart, angWidth, pixelsize);

                        System.GC.KeepAlive(this);

                        return _ret;
                    }
                    
                }

                
            }
            catch
            {
                System.Console.WriteLine("   [XDL exception] XscRadarCoverage::AddCoverageData()");
            }

            System.GC.KeepAlive(this);

            // Reached when m_pObj is null, when IsAvailable() is false or after a logged
            // exception.
            return false;
        }


        /// <summary>
        /// Calls Module1.fax. An exception is logged, and control then reaches GC.KeepAlive.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        unsafe public void RemoveAllCoverageData()
        {
            try
            {
                // check ObjectDisposedException
                if (m_pObj != null)
                {
                    if (IsAvailable())
                    {
                        global::Module1.fax((Elnovex.XDL.SCENE.XscRadarCoverage*)(m_pObj));
                    }
                }

            }
            catch
            {
                System.Console.WriteLine("   [XDL exception] XscRadarCoverage::RemoveAllCoverageData()");
            }

            System.GC.KeepAlive(this);  
        }


        /// <summary>
        /// Returns the count from Module1.faz. The fallback of 0 for an unavailable object or a
        /// thrown exception looks the same as a real count of zero.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        unsafe public int GetNumberOfSection()
        {
            try
            {
                // check ObjectDisposedException
                if (m_pObj != null)
                {
                    if (IsAvailable())
                    {
                        // The wrapper is kept alive only after Module1.faz has returned, so m_pObj
                        // stays valid for the whole call.
                        int cnt = global::Module1.faz((Elnovex.XDL.SCENE.XscRadarCoverage*)(m_pObj));

                        System.GC.KeepAlive(this);

                        return cnt;
                    }
                    
                }

            }
            catch
            {
                System.Console.WriteLine("   [XDL exception] XscRadarCoverage::GetNumberOfSection()");
            }

            System.GC.KeepAlive(this);

            return 0;
        }
#region IDisposable
        #region Destructor
        /// <summary>
        /// Finalizer path: passes false so that FinalizeMembers runs.
        /// </summary>
        ~XscRadarCoverage()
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
