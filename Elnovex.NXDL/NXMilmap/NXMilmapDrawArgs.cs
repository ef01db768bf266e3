/*
 * Wraps a native draw-arguments pointer, held in m_pNative, so managed code can read and set
 * drawing parameters through calls into Module1. The parameterless constructor leaves the pointer
 * zero and Graphics null. SetPtr attaches a pointer and binds a new XMilmapGraphics to this
 * object. While the pointer is zero, Invalidate and the property setters return without calling
 * native code, and DrawingRatio reads as 1. Dispose clears the pointer and Graphics again before
 * handing off to the base class.
 */
using System;

namespace Elnovex.NXDL.NXMilmap
{
    public partial class NXMilmapDrawArgs : Elnovex.NXDL.NGR.NXDrawArgs
    {
        public unsafe NXMilmapDrawArgs()
        {
            m_pNative = new IntPtr(0);
            base.Graphics = null;
        }

        /// <summary>
        /// Replaces any earlier Graphics with a new XMilmapGraphics over this object. Passing
        /// IntPtr.Zero still creates Graphics, but every native call below is then skipped.
        /// </summary>
        public void SetPtr(IntPtr ntv)
        {
            m_pNative = ntv;
            base.Graphics = new XMilmapGraphics(this);
        }

        public unsafe void Invalidate()
        {
            // A zero IntPtr casts to a null pointer, so calls made before SetPtr or after Dispose
            // stop at the check below.
            Elnovex.XDL.MILMAP.XMilmapDrawArgs* pNtv = (Elnovex.XDL.MILMAP.XMilmapDrawArgs*)m_pNative.ToPointer();
            if (pNtv == null)
            {
                // KeepAlive keeps this object reachable, and so unfinalized, until the pointer it
                // holds is no longer in use by this method.
                GC.KeepAlive(this);
                return;
            }
            global::Module1.eby(pNtv);
            GC.KeepAlive(this);
        }

        public unsafe double DrawingRatio
        {
            get
            {
                Elnovex.XDL.MILMAP.XMilmapDrawArgs* pNtv = (Elnovex.XDL.MILMAP.XMilmapDrawArgs*)m_pNative.ToPointer();
                if (pNtv == null)
                {
                    GC.KeepAlive(this);
                    // Without a native object the ratio reads as 1, for example on args built by
                    // the parameterless constructor.
                    return 1;
                }
                double dRet = global::Module1.ebv(pNtv);
                GC.KeepAlive(this);
                return dRet;
            }
            set
            {
                Elnovex.XDL.MILMAP.XMilmapDrawArgs* pNtv = (Elnovex.XDL.MILMAP.XMilmapDrawArgs*)m_pNative.ToPointer();
                if (pNtv == null)
                {
                    GC.KeepAlive(this);
                    return;
                }
                global::Module1.ebu(pNtv, value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Brightness, Saturation and Contrast are write-only. Each value is passed unchanged to
        /// its Module1 call and is dropped while the pointer is null.
        /// </summary>
        public unsafe float Brightness
        {
            set
            {
                Elnovex.XDL.MILMAP.XMilmapDrawArgs* pNtv = (Elnovex.XDL.MILMAP.XMilmapDrawArgs*)m_pNative.ToPointer();
                if (pNtv == null)
                {
                    GC.KeepAlive(this);
                    return;
                }
                global::Module1.ebq(pNtv, value);
            }
        }

        public unsafe float Saturation
        {
            set
            {
                Elnovex.XDL.MILMAP.XMilmapDrawArgs* pNtv = (Elnovex.XDL.MILMAP.XMilmapDrawArgs*)m_pNative.ToPointer();
                if (pNtv == null)
                {
                    GC.KeepAlive(this);
                    return;
                }
                global::Module1.ebp(pNtv, value);
            }
        }

        public unsafe float Contrast
        {
            set
            {
                Elnovex.XDL.MILMAP.XMilmapDrawArgs* pNtv = (Elnovex.XDL.MILMAP.XMilmapDrawArgs*)m_pNative.ToPointer();
                if (pNtv == null)
                {
                    GC.KeepAlive(this);
                    return;
                }
                global::Module1.ebr(pNtv, value);
            }
        }

        public override Elnovex.NXDL.NGR.eDrawArgsType Type
        {
            get
            {
                return Elnovex.NXDL.NGR.eDrawArgsType.DAT_Milmap;
            }
        }

        private void ReleaseManaged()
        {
            ReleaseNative();
        }

        private unsafe void ReleaseNative()
        {
            m_pNative = new IntPtr(0);
            base.Graphics = null;
        }

        /// <summary>
        /// Both branches clear the pointer and Graphics. The finally blocks make base.Dispose run
        /// with the same flag even if the release step throws.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
        protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool A_0)
        {
            if (A_0)
            {
                try
                {
                    ReleaseManaged();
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
                    ReleaseNative();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }
}
