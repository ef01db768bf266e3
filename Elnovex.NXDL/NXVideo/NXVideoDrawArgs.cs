/*
 * Holds the managed side of one native video draw-argument object: a raw pointer plus the
 * metadata, sensor, picture and capture-buffer frames attached for the current draw, each with the
 * timestamp at which it was attached. SetPtr binds a native object, clears the cached frames and
 * timestamps, and creates a fresh XVidGraphics. InvalidatePtr unbinds it again. While bound, PTS
 * and the frame setters read the native timestamp through Module1.ijp. While unbound, PTS reports
 * XVideoChannel.InvalidPts and the setters drop their values. Callers therefore need SetPtr before
 * assigning frames.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

using Elnovex.XDL;
using Elnovex.XDL.VD;
using Elnovex.NXDL;
using Elnovex.NXDL.NGR;
using Elnovex.NXDL.NSM;

namespace Elnovex.NXDL.NXVideo
{
    /// <summary>
    /// 화면갱신에 필요한 환경 정보 및 각종 시각화를 위한 도구들을 모아놓은 클래스
    /// </summary>
    public partial class NXVideoDrawArgs : NXDrawArgs
    {
        protected XFramePicture m_VideoFrame;
        protected XFrameMetad m_MetadFrame;
        protected XFrameSensor m_FrameSensor;
        protected XFrameCaptureBuffer m_PostFrameBuffer;

        protected long ptsVideo;
        protected long ptsMetad;
        protected long ptsFrameSensor;
        protected long ptsBuffer;

        public unsafe NXVideoDrawArgs()
        {
            // If any assignment below throws, fatalError stays true and the finally block releases
            // the base class before the exception leaves the constructor.
            bool fatalError = true;
            try
            {
                m_pNative = IntPtr.Zero;
                m_VideoFrame = null;
                m_MetadFrame = null;
                m_FrameSensor = null;
                m_PostFrameBuffer = null;
                // Graphics stays null until SetPtr binds a native object.
                Graphics = null;
                ptsVideo = XVideoChannel.InvalidPts;
                ptsMetad = XVideoChannel.InvalidPts;
                ptsFrameSensor = XVideoChannel.InvalidPts;
                ptsBuffer = XVideoChannel.InvalidPts;
                fatalError = false;
            }
            finally
            {
                if(fatalError) 
                    base.Dispose(true);
            }
        }

        /// <summary>
        /// Clears every cached frame and timestamp so nothing attached for an earlier native object
        /// survives the rebind. Each call also builds a new XVidGraphics bound to this instance.
        /// </summary>
        public void SetPtr(nint ntv)
        {
            m_pNative = ntv;
            m_VideoFrame = null;
            m_MetadFrame = null;
            m_FrameSensor = null;
            m_PostFrameBuffer = null;

            Graphics = new XVidGraphics(this);

            ptsVideo = XVideoChannel.InvalidPts;
            ptsMetad = XVideoChannel.InvalidPts;
            ptsFrameSensor = XVideoChannel.InvalidPts;
            ptsBuffer = XVideoChannel.InvalidPts;
        }

        /// <summary>
        /// Resets the pointer, frames and timestamps to the unbound state, but Graphics keeps the
        /// last XVidGraphics assigned by SetPtr.
        /// </summary>
        public unsafe void InvalidatePtr()
        {
            m_pNative = IntPtr.Zero;

            m_VideoFrame = null;
            m_MetadFrame = null;
            m_FrameSensor = null;
            m_PostFrameBuffer = null;

            ptsVideo = XVideoChannel.InvalidPts;
            ptsMetad = XVideoChannel.InvalidPts;
            ptsFrameSensor = XVideoChannel.InvalidPts;
            ptsBuffer = XVideoChannel.InvalidPts;

        }

        /// <summary>
        /// The three overloads below forward to the matching overload that takes a double, passing
        /// 0.0 for it.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool WorldToSpace(XVertex2d ptWorld, out XGeoPoint ptSpace)
        {
            return WorldToSpace(ptWorld, 0.0, out ptSpace);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool WorldToSpace(XVertex2d ptWorld, out XVertex3d ptSpace)
        {
            return WorldToSpace(ptWorld, 0.0, out ptSpace);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool WorldToSpace(long nPts, XVertex2d ptWorld, out XGeoPoint ptSpace)
        {
            return WorldToSpace(nPts, ptWorld, 0.0, out ptSpace);
        }

        /// <summary>
        /// Returns XVideoChannel.InvalidPts while unbound, otherwise whatever Module1.ijp reports
        /// for the native object.
        /// </summary>
        public unsafe long PTS
        {
            get
            {
                if (m_pNative == IntPtr.Zero)
                {
                    GC.KeepAlive(this);
                    return XVideoChannel.InvalidPts;
                }
                long result = Module1.ijp((XVideoDrawArgs*)m_pNative.ToPointer());
                // Keeps this object reachable until the native call has returned.
                GC.KeepAlive(this);
                return result;
            }
        }

        /// <summary>
        /// Write-only. The frame is stored only while a native object is bound, and ptsMetad then
        /// records the same value PTS would return at that moment; when unbound, both the frame and
        /// ptsMetad are left unchanged.
        /// </summary>
        public unsafe XFrameMetad MetadFrame
        {
            set
            {
                XVideoDrawArgs* ptr;
                if (m_pNative != IntPtr.Zero && (ptr = (XVideoDrawArgs*)(void*)m_pNative) != null)
                {
                    m_MetadFrame = value;
                    ptsMetad = Module1.ijp(ptr);
                }
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Same rule as MetadFrame: the frame is kept only while bound, and ptsFrameSensor records
        /// the native timestamp at assignment.
        /// </summary>
        public unsafe XFrameSensor FrameSensor
        {
            set
            {
                XVideoDrawArgs* ptr;
                if (m_pNative != IntPtr.Zero && (ptr = (XVideoDrawArgs*)(void*)m_pNative) != null)
                {
                    m_FrameSensor = value;
                    ptsFrameSensor = Module1.ijp(ptr);
                }
                GC.KeepAlive(this);
            }
        }

        public override eDrawArgsType Type
        {
            get { return eDrawArgsType.NVideo; }
        }

        private void DisposeManaged()
        {
            ReleaseNative();
        }

        /// <summary>
        /// Only clears the pointer; no native memory is freed through it here.
        /// </summary>
        private unsafe void ReleaseNative()
        {
            m_pNative = IntPtr.Zero;

            GC.KeepAlive(this);
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // On the disposing path the finally block still runs base.Dispose(true) despite the
            // return inside try, so the base class is released even if DisposeManaged throws.
            if (A_0)
            {
                try
                {
                    DisposeManaged();
                    return;
                }
                finally
                {
                    base.Dispose(true);
                }
            }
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
