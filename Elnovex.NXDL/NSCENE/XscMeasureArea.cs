/*
 * Wraps a native area-measurement object that is also handled as a polygon. The point-editing
 * methods inherited from XscPolygon cast the same registered pointer to the native polygon type,
 * and this class adds an area query on top. Construction goes through the XscPolygon constructor
 * that creates no native polygon, so the only native object created is the measurement one.
 */
using System;
using System.Runtime.ExceptionServices;
using Elnovex.NXDL.NGR;

namespace Elnovex.NXDL.NSCENE
{
    public class XscMeasureArea : XscPolygon
    {
        #region Constructor and Destructor

        /// <summary>
        /// base(IntPtr.Zero) picks the XscPolygon constructor that only registers its argument. The
        /// caller's pointer is then registered as the object to use.
        /// </summary>
        public XscMeasureArea(IntPtr obj) : base(IntPtr.Zero)
        {
            RegisterUnmanedObj(obj);
        }

        public XscMeasureArea()
            : base(IntPtr.Zero)
        {
            unsafe
            {
                // The base constructor registers nothing; the measurement object is the one.
                IntPtr o = (IntPtr)Elnovex.XDL.SCENE.XscMeasureArea.CreateUnmanageObj();
                RegisterUnmanedObj(o);
                GC.KeepAlive(this); // For a safe clean-up by Garbage Collector.
            }
        }

        #endregion

        /// <summary>
        /// Asks the native object for the area with false first. If that returns 1.7e+308, the same
        /// value this method returns when the native object is unavailable or throws, it asks again
        /// with true and returns that second answer unchanged. Exceptions are only written to the
        /// console.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public double GetResultArea()
        {
            unsafe
            {
                try
                {
                    if (m_pObj != null && IsAvailable())
                    {
                        double result = ((Elnovex.XDL.SCENE.XscMeasureArea*)m_pObj)->GetResultArea(false);
                        if (result == 1.7e+308)
                            result = ((Elnovex.XDL.SCENE.XscMeasureArea*)m_pObj)->GetResultArea(true);

                        return result;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("   [XDL exception] XscMeasureArea::GetResultArea()");
                }

                return 1.7e+308;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool A_0)
        {
            if (A_0)
            {
                try
                {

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

                }
                finally
                {
                    base.Dispose(false);
                }
            }

        }
    }
}
