/*
 * Wraps a native scene object in a managed class. A constructor either adopts a native pointer the
 * caller already holds or asks the native library to create one, and both pass it to
 * RegisterUnmanedObj from the base class. The node and display-order members share one pattern:
 * check that m_pObj is set and IsAvailable() holds, cast it to the native scene type, make the
 * call, then keep this wrapper alive until the call returns. When there is no usable native object
 * they return fixed fallbacks and do not throw.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace Elnovex.NXDL.NSCENE
{
    public class XScene : XscObj
    {
        #region Constructor and Destructor

        /// <summary>
        /// Adopts an existing native scene. The base constructor runs first, then the given pointer
        /// is registered as this wrapper's native object.
        /// </summary>
        public XScene(IntPtr obj) : base()
        {
            RegisterUnmanedObj(obj);
        }

        public XScene()
            : base()
        {
            unsafe
            {
                // The new native pointer is converted to IntPtr so that it goes through the same
                // registration path as the adopting constructor.
                IntPtr o = (IntPtr)Elnovex.XDL.SCENE.XScene.CreateUnmanageObj();
                RegisterUnmanedObj(o);
                GC.KeepAlive(this); // For a safe clean-up by Garbage Collector.
            }
        }

        #endregion

        /// <summary>
        /// These values are cast to and from the native SCENE_DISPLAY_ORDER by their numbers
        /// (OrderNone 0, OrderByAddSequence 1, OrderByUserSequence 2), so the member order here
        /// must match the native enum.
        /// </summary>
        public enum eDisplayOrder
        {
            OrderNone,
            OrderByAddSequence,
            OrderByUserSequence
        };

        /// <summary>
        /// Returns the native scene's next ID, or -1 when there is no usable native object.
        /// </summary>
        public int GetNextID()
        {
            unsafe
            {
                if (m_pObj != null && IsAvailable())
                {
                    int result = ((Elnovex.XDL.SCENE.XScene*)m_pObj)->GetNextID();
                    // Keeps this wrapper reachable until the native call has returned, so the
                    // collector cannot finalize it while m_pObj is still in use.
                    GC.KeepAlive(this);
                    return result;
                }
            }

            return -1;
        }

        /// <summary>
        /// The return is marked for one-byte marshalling at an interop boundary. False also comes
        /// back when the wrapper has no usable native object.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean IsNodeExist(int nID)
        {
            unsafe
            {
                if (m_pObj != null && IsAvailable())
                {
                    Boolean result = ((Elnovex.XDL.SCENE.XScene*)m_pObj)->IsNodeExist(nID);
                    GC.KeepAlive(this);
                    return result;
                }
            }

            return false;
        }

        /// <summary>
        /// There is no try/catch here, so a native failure reaches the caller. A missing or
        /// unavailable native object gives false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean RemoveNode(int nID)
        {
            unsafe
            {
                if (m_pObj != null && IsAvailable())
                {
                    Boolean result = ((Elnovex.XDL.SCENE.XScene*)m_pObj)->RemoveNode(nID);
                    GC.KeepAlive(this);
                    return result;
                }
            }

            return false;
        }

        /// <summary>
        /// Does nothing when the native object is missing or unavailable, and the caller gets no
        /// signal in that case.
        /// </summary>
        public void RemoveAllNode()
        {
            unsafe
            {
                if (m_pObj != null && IsAvailable())
                {
                    ((Elnovex.XDL.SCENE.XScene*)m_pObj)->RemoveAllNode();
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// The getter reports OrderNone when there is no usable native object. In that same case
        /// the setter drops the value without a signal.
        /// </summary>
        public eDisplayOrder DisplayOrder
        {
            get
            {
                unsafe
                {
                    if (m_pObj != null && IsAvailable())
                    {
                        Elnovex.XDL.SCENE.XScene.SCENE_DISPLAY_ORDER result = ((Elnovex.XDL.SCENE.XScene*)m_pObj)->GetDisplayOrder();
                        GC.KeepAlive(this);
                        return (eDisplayOrder)result;
                    }
                }

                return eDisplayOrder.OrderNone;
            }

            set
            {
                unsafe
                {
                    if (m_pObj != null && IsAvailable())
                    {
                        ((Elnovex.XDL.SCENE.XScene*)m_pObj)->SetDisplayOrder((Elnovex.XDL.SCENE.XScene.SCENE_DISPLAY_ORDER)value);
                        GC.KeepAlive(this);
                    }
                }
            }
        }

        /// <summary>
        /// Both branches forward A_0 unchanged to the base Dispose from a finally block, so the
        /// base release runs whatever the try block does.
        /// </summary>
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
