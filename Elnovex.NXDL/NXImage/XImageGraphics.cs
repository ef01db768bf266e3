/*
 * XImageGraphics is an XGraphics whose vertices pass through its NXImageViewDrawArgs before
 * reaching glVertex3d. NXImageViewDrawArgs holds a native draw-args pointer set by SetPtr, which
 * also gives it a fresh XImageGraphics bound to itself. Invalidate and SendMessage forward to enj
 * and eni only while that pointer is non-null. Disposing either class just drops these references.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

using Elnovex.NXDL.NGR;

namespace Elnovex.NXDL.NXImage
{
    public class XImageGraphics : XGraphics
    {
        public XImageGraphics(NXImageViewDrawArgs args)
        {
            // If storing the args throws, the finally disposes the base object, since the
            // constructor never completed.
            bool b = false;
            try
            {
                this.m_DrawArgs = args;
                b = true;
            }
            finally
            {
                if (!b)
                {
                    // base destructor..
                    base.Dispose(true);
                }
            }
        }

        // Overloaded Dispose.
        [HandleProcessCorruptedStateExceptions()]
        override protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try { ReleaseManaged(); }
                finally { base.Dispose(/*disposing*/true); }
            }
            else
            {
                try { ReleaseUnmanaged(); }
                finally { base.Dispose(/*disposing*/false); }
            }
        }

        private void ReleaseManaged()
        {
            ReleaseUnmanaged();
        }

        private void ReleaseUnmanaged()
        {
            m_DrawArgs = null;
        }

        public override void xglVertex3d(double x, double y, double z)
        {
            xglVertex3d(new XVertex3d(x,y,z));
        }

        public override void xglVertex3d(XVertex3d v)
        {
            // A local copy is used so that a dispose clearing the field mid-call cannot cause a
            // null access.
            NXImageViewDrawArgs args = this.m_DrawArgs;
            if (args != null)
            {
                // The transformed vertex replaces the input; with no args, the coordinates are
                // sent unchanged.
                v = args.Vertex3d(v);
            }
            Module1.glVertex3d(v.x, v.y, v.z);

            GC.KeepAlive(this);
        }

        private NXImageViewDrawArgs m_DrawArgs;
    }

      public class NXImageViewDrawArgs : NXDrawArgs
      {
        public unsafe NXImageViewDrawArgs()
        {
            bool b = false;
            try
            {
                // Starts with a zero pointer and no Graphics, so Invalidate and SendMessage do
                // nothing until SetPtr is called.
                m_pNative = new IntPtr(0L);
                this.Graphics = null;
                b = true;
            }
            finally
            {
                if (!b)
                {
                    base.Dispose(true);
                }
            }
        }
        public void SetPtr(IntPtr ntv)
        {
            this.m_pNative = ntv;
            // Every call builds a new XImageGraphics and replaces the previous one, which is not
            // disposed here.
            this.Graphics = new XImageGraphics(this);
        }

        public unsafe void Invalidate()
        {
            Elnovex.XDL.IMAGE.XImageViewDrawArgs* p
         = (Elnovex.XDL.IMAGE.XImageViewDrawArgs*)m_pNative.ToPointer();
            if (p == null)
            {
                GC.KeepAlive(this);
                return;
            }
            Module1.enj(p);
            GC.KeepAlive(this);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SendMessage(ref System.Windows.Forms.Message msg)
        {
            Elnovex.XDL.IMAGE.XImageViewDrawArgs* p = (Elnovex.XDL.IMAGE.XImageViewDrawArgs*)m_pNative.ToPointer();
            if (p == null)
            {
                GC.KeepAlive(this);
                return false;
            }
            // WParam is read as Int64 and reinterpreted as ulong, while LParam stays signed. The
            // native result is returned unchanged.
            bool result = Module1.eni(p, (NativeWindowHandle*)msg.HWnd.ToPointer(),
                (uint)msg.Msg, (ulong)msg.WParam.ToInt64(), msg.LParam.ToInt64());
            GC.KeepAlive(this);
            return result;
        }

        public override eDrawArgsType Type
        {
            get
            {
                return eDrawArgsType.eIMAGE;
            }
        }

        private void ReleaseManaged()
        {
            ReleaseUnmanaged();
        }
        private unsafe void ReleaseUnmanaged()
        {
            // Only drops the pointer and Graphics; no native memory is released here.
            m_pNative = new IntPtr(0L);
            this.Graphics = null;
        }

        // Overloaded Dispose.
        [HandleProcessCorruptedStateExceptions()]
        override protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try { ReleaseManaged(); }
                finally { base.Dispose(true); }
            }
            else
            {
                try { ReleaseUnmanaged(); }
                finally { base.Dispose(/*disposing*/false); }
            }
        }
    }
}
