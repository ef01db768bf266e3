/*
 * Base wrapper for scene objects whose native pointer m_pObj starts null and is filled in by
 * derived constructors through RegisterUnmanedObj. Before touching native memory, callers check
 * the pointer and then IsAvailable, which asks Xfn.LookupGCMapSC about that pointer. NumProperties
 * follows this pattern and turns a null pointer, a failed lookup or any thrown exception into 0.
 * Disposal on either path goes through fck. XscObjEx adds Draw and OrthoDraw overrides that return
 * true without drawing.
 */
using Elnovex.NXDL.NGR;
using Elnovex.XDL.SCENE;
using System;
using System.Runtime.ExceptionServices;

namespace Elnovex.NXDL.NSCENE
{
    public partial class XscObj : System.IDisposable
    {
        internal unsafe Elnovex.XDL.SCENE.XscObj* m_pObj;
        protected XscObj_Draw_Inner CallbackDraw;
        protected XscObj_Draw_Inner CallbackOrthoDraw;
        /// <summary>
        /// The GCHandle fields are not assigned in the constructor, so they start as default
        /// handles that are not allocated.
        /// </summary>
        protected System.Runtime.InteropServices.GCHandle m_gcHandleDraw;
        protected System.Runtime.InteropServices.GCHandle m_gcHandleOrthoDraw;

        public unsafe XscObj()
        {
            m_pObj = (Elnovex.XDL.SCENE.XscObj*)0;
            CallbackDraw = null;
            CallbackOrthoDraw = null;
        }

        private void DisposeManaged()
        {
            fck();
        }

        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        protected unsafe bool IsAvailable()
        {
            bool retVal;
            // The native pointer is passed as an IntPtr; a null m_pObj becomes IntPtr.Zero.
            var handle = new IntPtr((void*)m_pObj);
            retVal = Xfn.LookupGCMapSC(handle);
            System.GC.KeepAlive(this);
            return retVal;
        }

        public unsafe int NumProperties
        {
            [HandleProcessCorruptedStateExceptions]
            get
            {
                int retVal;
                try {
                    // The null test runs first, so IsAvailable and ezo are never reached for a
                    // null pointer.
                    if (m_pObj != null && this.IsAvailable()) {
                        var count = global::Module1.ezo(m_pObj);
                        System.GC.KeepAlive(this);
                        retVal = count;
                    } else {
                        retVal = 0;
                    }
                } catch {
                    System.Console.WriteLine("   [XDL exception] XscObj::NumProperties::get");
                    retVal = 0;
                }
                return retVal;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing) {
                DisposeManaged();
            } else {
                fck();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
            System.GC.KeepAlive(this);
        }
    }
    /// <summary>
    /// Draw and OrthoDraw both report true and leave their arguments untouched.
    /// </summary>
    public class XscObjEx : XscObj
    {
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool Draw(NXDrawArgs Args, XscAttrSet AttrSet)
        {
            return true;
        }


        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public override bool OrthoDraw(NXDrawArgs Args, XscAttrSet AttrSet)
        {
            return true;
        }


        private void DisposeManaged()
        {
        }

        private void DisposeNative()
        {
        }

        /// <summary>
        /// The finally blocks make sure XscObj's Dispose still runs if the derived step throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
            if (disposing) {
                try {
                    DisposeManaged();
                } finally {
                    base.Dispose(true);
                }
            } else {
                try {
                    DisposeNative();
                } finally {
                    base.Dispose(false);
                }
            }
        }
    }
}
