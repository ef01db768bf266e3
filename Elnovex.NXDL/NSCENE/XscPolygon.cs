/*
 * Wraps a native polygon and exposes editing of its point list, plus triangulation. Each method
 * checks that m_pObj is set and available, casts it to the native polygon, passes its arguments
 * through unchanged, and keeps the wrapper alive until the call returns. Exceptions, including
 * corrupted-state ones that the attribute lets the catch see, are written to the console and
 * swallowed, so no method reports a failure. XscMeasureArea inherits these methods and applies
 * them to its own registered pointer.
 */
using System;
using System.Runtime.ExceptionServices;

namespace Elnovex.NXDL.NSCENE
{
    public class XscPolygon : XscObj
    {
        #region Constructor and Destructor

        /// <summary>
        /// Adopts an existing native polygon pointer. XscMeasureArea calls this with IntPtr.Zero so
        /// that no native polygon is created.
        /// </summary>
        public XscPolygon(IntPtr obj) : base()
        {
            RegisterUnmanedObj(obj);
        }

        public XscPolygon()
            : base()
        {
            unsafe
            {
                // Creates a new native polygon and registers it as this wrapper's object.
                IntPtr o = (IntPtr)Elnovex.XDL.SCENE.XscPolygon.CreateUnmanageObj();
                RegisterUnmanedObj(o);
                GC.KeepAlive(this); // For a safe clean-up by Garbage Collector.
            }
        }

        #endregion

        /// <summary>
        /// Appends one x, y, z point through the native object. If the object is unavailable,
        /// nothing happens and the caller is not told.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void AddPoint(double x, double y, double z)
        {
            unsafe
            {
                try
                {
                    if (m_pObj != null && IsAvailable())
                    {
                        ((Elnovex.XDL.SCENE.XscPolygon*)m_pObj)->AddPoint(x, y, z);
                        GC.KeepAlive(this);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("   [XDL exception] XscPolygon::AddPoint");
                }

            }
        }

        /// <summary>
        /// The index goes to the native object unchanged; no range check is done here. A native
        /// exception is only logged, so the caller cannot tell whether the point was written.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void SetPoint(int index, double x, double y, double z)
        {
            unsafe
            {
                try
                {
                    if (m_pObj != null && IsAvailable())
                    {
                        ((Elnovex.XDL.SCENE.XscPolygon*)m_pObj)->SetPoint(index, x, y, z);
                        GC.KeepAlive(this);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("   [XDL exception] XscPolygon::SetPoint");
                }
            }
        }

        /// <summary>
        /// Removes the point at the given index. Any range checking happens in the native object,
        /// and failures end as a console line.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void RemovePointAt(int index)
        {
            unsafe
            {
                try
                {
                    if (m_pObj != null && IsAvailable())
                    {
                        ((Elnovex.XDL.SCENE.XscPolygon*)m_pObj)->RemovePointAt(index);
                        GC.KeepAlive(this);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("   [XDL exception] XscPolygon::RemovePointAt");
                }
            }
        }

        /// <summary>
        /// Clears every point through the native object, and failures are only logged.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void RemoveAll()
        {
            unsafe
            {
                try
                {
                    if (m_pObj != null && IsAvailable())
                    {
                        ((Elnovex.XDL.SCENE.XscPolygon*)m_pObj)->RemoveAll();
                        GC.KeepAlive(this);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("   [XDL exception] XscPolygon::RemoveAll");
                }
            }
        }

        /// <summary>
        /// Inserts a point at the given index, with the index passed through unchanged. Because
        /// failures are only logged, a rejected insert looks the same as a successful one.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void InsertPointAt(int index, double x, double y, double z)
        {
            unsafe
            {
                try
                {
                    if (m_pObj != null && IsAvailable())
                    {
                        ((Elnovex.XDL.SCENE.XscPolygon*)m_pObj)->InsertPointAt(index, x, y, z);
                        GC.KeepAlive(this);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("   [XDL exception] XscPolygon::InsertPointAt");
                }
            }
        }

        /// <summary>
        /// Unlike the other methods, the availability check sits outside the try here. Only the
        /// native triangulation call is guarded, so an exception from IsAvailable() reaches the
        /// caller.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void DoTriangulate()
        {
            unsafe
            {
                if (m_pObj != null && IsAvailable())
                {
                    try
                    {
                        ((Elnovex.XDL.SCENE.XscPolygon*)m_pObj)->DoTriangulate();
                        GC.KeepAlive(this);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("   [XDL exception] XscPolygon::DoTriangulate");
                    }
                }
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
