/*
 * Wraps a native distance-measurement object under XscPolyLine and adds a distance query on the
 * registered pointer. Construction passes IntPtr.Zero to the XscPolyLine constructor. It then
 * registers either the caller's pointer or a newly created native measurement object.
 */
using System;
using System.Runtime.ExceptionServices;
using Elnovex.NXDL.NGR;

namespace Elnovex.NXDL.NSCENE
{
    public class XscMeasureDist : XscPolyLine
    {
        #region Constructor and Destructor

        /// <summary>
        /// The base call gets IntPtr.Zero, and the caller's pointer is registered afterwards as
        /// this wrapper's native object.
        /// </summary>
        public XscMeasureDist(IntPtr obj) : base(IntPtr.Zero)
        {
            RegisterUnmanedObj(obj);
        }

        public XscMeasureDist()
            : base(IntPtr.Zero)
        {
            unsafe
            {
                IntPtr o = (IntPtr)Elnovex.XDL.SCENE.XscMeasureDist.CreateUnmanageObj();
                RegisterUnmanedObj(o);
                GC.KeepAlive(this); // For a safe clean-up by Garbage Collector.
            }
        }

        #endregion

        /// <summary>
        /// Queries the native distance with false first. A result of 1.7e+308, which is also this
        /// method's own fallback for an unavailable object or a caught exception, triggers a second
        /// query with true, and that answer is returned unchanged.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public double GetResultDistance()
        {
            unsafe
            {
                try
                {
                    if (m_pObj != null && IsAvailable())
                    {
                        double result = ((Elnovex.XDL.SCENE.XscMeasureDist*)m_pObj)->GetResultDistance(false);
                        if (result == 1.7e+308)
                            result = ((Elnovex.XDL.SCENE.XscMeasureDist*)m_pObj)->GetResultDistance(true);

                        return result;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("   [XDL exception] XscMeasureDist::GetResultDistance()");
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
