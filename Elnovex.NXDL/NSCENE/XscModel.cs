/*
 * Wraps a native model object and adds no members of its own. A constructor adopts an existing
 * native pointer or creates a new native model, then registers it through the base class, and
 * Dispose forwards straight to the base.
 */
using System;
using System.Runtime.ExceptionServices;

namespace Elnovex.NXDL.NSCENE
{
    public class XscModel : XscObj
    {
        #region Constructor and Destructor

        public XscModel(IntPtr obj) : base()
        {
            RegisterUnmanedObj(obj);
        }

        public XscModel()
            : base()
        {
            unsafe
            {
                // Creates the native model and converts its pointer to IntPtr, so it is registered
                // the same way as an adopted pointer.
                IntPtr o = (IntPtr)Elnovex.XDL.SCENE.XscModel.CreateUnmanageObj();
                RegisterUnmanedObj(o);
                GC.KeepAlive(this); // For a safe clean-up by Garbage Collector.
            }
        }

        #endregion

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
