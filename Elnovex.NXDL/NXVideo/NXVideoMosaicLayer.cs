/*
 * Wraps a native mosaic layer. The sizing, margin, start, stop and reset calls, plus the
 * FrameInterval property, forward to m_pNativeLayer and do nothing when it is null. Managed
 * subscribers attach to OnMosaicUpdate, whose add and remove lock on the instance.
 * raise_OnMosaicUpdate passes its seven arguments unchanged to them. Disposal releases native
 * state and then calls NXVideoLayer.Dispose with the same flag.
 */
namespace Elnovex.NXDL.NXVideo {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data.SqlTypes;
    using System.Drawing.Imaging;
    using System.Drawing.Drawing2D;
    using System.Drawing.Text;
    using System.Runtime;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using System.ComponentModel.Design;
    using Elnovex.XDL;
    using Elnovex.XDL.VD;

    [ToolboxItem(true)]
    public partial class NXVideoMosaicLayer : NXVideoLayer {
        // Fields
        protected unsafe XVideoMosaicLayer* m_pNativeLayer;
        // Methods
        private void ReleaseManaged() {
            // Explicit disposal shares the native release with the false path.
            ReleaseNative();
        }
        /// <summary>
        /// The output size and maximum input size go to the native layer as given; this wrapper
        /// checks none of them. With a null pointer the call does nothing.
        /// </summary>
        public unsafe void SetMoasicImageSize(Int32 nXSizeOut, Int32 nYSizeOut, Int32 nMaxInputSize) {
            XVideoMosaicLayer* pNativeLayer = this.m_pNativeLayer;
            if (pNativeLayer != null) {
                Module1.imj(pNativeLayer, nXSizeOut, nYSizeOut, nMaxInputSize);
            }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Margins are forwarded in left, right, top, bottom order, not the common left, top,
        /// right, bottom order, so argument order matters when calling.
        /// </summary>
        public unsafe void SetInputFrameMargin(Int32 nLeft, Int32 nRight, Int32 nTop, Int32 nBottom) {
            XVideoMosaicLayer* pNativeLayer = this.m_pNativeLayer;
            if (pNativeLayer != null) {
                Module1.imi(pNativeLayer, nLeft, nRight, nTop, nBottom);
            }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// StartMosaic, StopMosaic and ResetMosaic each forward one call and return nothing, so a
        /// caller cannot tell from here whether a call had any effect.
        /// </summary>
        public unsafe void StartMosaic([MarshalAs(UnmanagedType.U1)] Boolean bUseSM) {
            XVideoMosaicLayer* pNativeLayer = this.m_pNativeLayer;
            if (pNativeLayer != null) {
                Module1.imh(pNativeLayer, bUseSM);
            }
            GC.KeepAlive(this);
        }
        public unsafe void StopMosaic() {
            XVideoMosaicLayer* pNativeLayer = this.m_pNativeLayer;
            if (pNativeLayer != null) {
                Module1.img(pNativeLayer);
            }
            GC.KeepAlive(this);
        }
        public unsafe void ResetMosaic() {
            XVideoMosaicLayer* pNativeLayer = this.m_pNativeLayer;
            if (pNativeLayer != null) {
                Module1.imf(pNativeLayer);
            }
            GC.KeepAlive(this);
        }
        // Properties
        public unsafe Int32 FrameInterval {
            
            get {
                XVideoMosaicLayer* pNativeLayer = this.m_pNativeLayer;
                Int32 result;
                if (pNativeLayer != null) {
                    result = Module1.imd(pNativeLayer);
                }
                else {
                    // The interval falls back to 1 when no native layer exists.
                    result = 1;
                }
                GC.KeepAlive(this);
                return result;
            }
            set {
                XVideoMosaicLayer* pNativeLayer = this.m_pNativeLayer;
                if (pNativeLayer != null) {
                    // Any Int32, including zero or a negative value, is forwarded unchecked.
                    Module1.imc(pNativeLayer, value);
                }
                GC.KeepAlive(this);
            }
        }
        // Events
        public event XVideo_Event_MosaicUpdate OnMosaicUpdate {
            
            // Synchronized locks on the instance, so concurrent subscription changes cannot drop a
            // handler.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                this.mosaicUpdateHandler = 
                    (XVideo_Event_MosaicUpdate)Delegate.Combine(this.mosaicUpdateHandler, value);
                GC.KeepAlive(this);
            }
            
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                this.mosaicUpdateHandler = 
                    (XVideo_Event_MosaicUpdate)Delegate.Remove(this.mosaicUpdateHandler, value);
                GC.KeepAlive(this);
            }
            
        } // end of event OnMosaicUpdate
        [SpecialName]
        protected void raise_OnMosaicUpdate(Int64 value0, Int32 value1, Int32 value2, Byte[] value3, 
                Byte[] value4, Byte[] value5, eVideoMosaicMode value6) {
            // The handler is copied to a local before the null check, so a concurrent remove
            // cannot null it in between. The byte arrays reach handlers as the same references
            // passed in, and nothing is returned.
            XVideo_Event_MosaicUpdate onMosaicUpdate = this.mosaicUpdateHandler;
            if ((onMosaicUpdate != null)) {
                onMosaicUpdate(value0, value1, value2, value3, value4, value5, value6);
            }
        }
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] Boolean A_0) {
            // On the explicit path, the native release runs first. base.Dispose(true) sits in
            // finally, so the base still runs if the release throws.
            if (A_0) {
                
                    try {
                        this.ReleaseManaged();
                    }finally {
                        base.Dispose(true);
                    }
                return;
            }

            // On the false path, the native release runs, then base.Dispose(false), again guarded
            // by finally.
            try {
                this.ReleaseNative();
            }finally {
                base.Dispose(false);
            }
        }
        // Fields
        private XVideo_Event_MosaicUpdate mosaicUpdateHandler;

        private Byte[] m_R;

        private Byte[] m_G;

        private Byte[] m_B;

        /// <summary>
        /// Delegate field of the inner type, with a matching GCHandle. A handle allocated on the
        /// delegate keeps it from being collected until the handle is freed.
        /// </summary>
        private XVideo_Event_MosaicUpdateInner OnMosaicUpdateInner;

        private GCHandle gchMosaicUpdateInner;
    }
}
