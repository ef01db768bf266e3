/*
 * Wraps a native prism object and offers the same guarded point editing as XscPolygon. Each point
 * is given as x and y plus a minHeight and maxHeight pair. Each method checks m_pObj and
 * IsAvailable() inside a try, forwards to the native prism, keeps the wrapper alive until the call
 * returns, and swallows exceptions after logging them to the console.
 */
using System;
using System.Runtime.ExceptionServices;

namespace Elnovex.NXDL.NSCENE
{
    public class XscPrism : XscObj
    {
        #region Constructor and Destructor

        /// <summary>
        /// Adopts an existing native prism pointer and registers it after the base constructor has
        /// run.
        /// </summary>
        public XscPrism(IntPtr obj) : base()
        {
            RegisterUnmanedObj(obj);
        }

        public XscPrism()
            : base()
        {
            unsafe
            {
                IntPtr o = (IntPtr)Elnovex.XDL.SCENE.XscPrism.CreateUnmanageObj();
                RegisterUnmanedObj(o);
                GC.KeepAlive(this); // For a safe clean-up by Garbage Collector.
            }
        }

        #endregion

        /// <summary>
        /// Appends a point with its own minHeight and maxHeight, passed through unchanged. No check
        /// here requires minHeight to be at most maxHeight.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void AddPoint(double x, double y, double minHeight, double maxHeight)
        {
            unsafe
            {
                try
                {
                    if (m_pObj != null && IsAvailable())
                    {
                        ((Elnovex.XDL.SCENE.XscPrism*)m_pObj)->AddPoint(x, y, minHeight, maxHeight);
                        GC.KeepAlive(this);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("   [XDL exception] XscPrism::AddPoint()");
                }
            }
        }

        /// <summary>
        /// Overwrites the point at index with new coordinates and heights. Range checking is left
        /// to the native object, and errors are only logged.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void SetPoint(int index, double x, double y, double minHeight, double maxHeight)
        {
            unsafe
            {
                try
                {
                    if (m_pObj != null && IsAvailable())
                    {
                        ((Elnovex.XDL.SCENE.XscPrism*)m_pObj)->SetPoint(index, x, y, minHeight, maxHeight);
                        GC.KeepAlive(this);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("   [XDL exception] XscPrism::SetPoint()");
                }

            }
        }

        /// <summary>
        /// Removes the point at index, with the index passed through unchanged. The caller sees no
        /// result or error.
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
                        ((Elnovex.XDL.SCENE.XscPrism*)m_pObj)->RemovePointAt(index);
                        GC.KeepAlive(this);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("   [XDL exception] XscPrism::RemovePointAt()");
                }

            }
        }

        /// <summary>
        /// Clears all points through the native object. When the object is missing, the call does
        /// nothing.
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
                        ((Elnovex.XDL.SCENE.XscPrism*)m_pObj)->RemoveAll();
                        GC.KeepAlive(this);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("   [XDL exception] XscPrism::RemoveAll()");
                }
            }
        }

        /// <summary>
        /// Inserts a point with its heights at index. A native exception is caught and logged, so
        /// the insert may silently not happen.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void InsertPointAt(int index, double x, double y, double minHeight, double maxHeight)
        {
            unsafe
            {
                try
                {
                    if (m_pObj != null && IsAvailable())
                    {
                        ((Elnovex.XDL.SCENE.XscPrism*)m_pObj)->InsertPointAt(index, x, y, minHeight, maxHeight);
                        GC.KeepAlive(this);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("   [XDL exception] XscPrism::InsertPointAt()");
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
