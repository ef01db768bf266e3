/*
 * Extends the overlay layer with a second native pointer, m_pNativeContentLayer. Display options
 * (ID, trace, class, confidence, trace duration, font size, line width) and per-target visibility
 * are read and written through it. Every accessor reads the pointer once and calls into Module1
 * when it is set; otherwise it falls back to a fixed default or drops the write. Disposal clears
 * this pointer first and then hands off to NXVideoLayerOverlay.Dispose, so the overlay's own
 * release runs after it.
 */
namespace Elnovex.NXDL.NXVideo {
    using System;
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
    public partial class NXVideoLayerOverlayVMTI : NXVideoLayerOverlay {
        // Fields
        protected unsafe XVideoLayerOverlayVMTI* m_pNativeContentLayer;

        // Methods
        private void ReleaseManaged() {
            // Explicit disposal and the false path both end in ReleaseNative. The explicit path
            // does no extra work of its own.
            ReleaseNative();
        }
        private unsafe void ReleaseNative() {
            // Only clears the pointer. After this, every property getter returns its fallback
            // value and every setter does nothing.
            this.m_pNativeContentLayer = null;
        }
        // Properties
        public unsafe Boolean ShowID {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                // Reading into a local once keeps the check and the call on the same pointer
                // value. GC.KeepAlive runs on both branches here.
                XVideoLayerOverlayVMTI* pNativeContentLayer = 
                        this.m_pNativeContentLayer;
                Boolean result;
                if (pNativeContentLayer != null) {
                    // The pointer is passed as XVideoLayerOverlayVMTI* directly, without the
                    // base-type cast that LayerVisible uses.
                    result = Module1.ipc(pNativeContentLayer);
                }
                else {
                    result = false;
                }
                GC.KeepAlive(this);
                return result;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set {
                XVideoLayerOverlayVMTI* pNativeContentLayer = 
                        this.m_pNativeContentLayer;
                if (pNativeContentLayer != null) {
                    // A write made while the pointer is null is not stored anywhere, so reading
                    // the value back afterwards gives false.
                    Module1.ipb(pNativeContentLayer, value);
                }
                GC.KeepAlive(this);
            }
        }
        public unsafe Boolean ShowTrace {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                XVideoLayerOverlayVMTI* pNativeContentLayer = 
                        this.m_pNativeContentLayer;
                Boolean result;
                if (pNativeContentLayer != null) {
                    result = Module1.ipa(pNativeContentLayer);
                }
                else {
                    result = false;
                }
                GC.KeepAlive(this);
                return result;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set {
                XVideoLayerOverlayVMTI* pNativeContentLayer = 
                        this.m_pNativeContentLayer;
                if (pNativeContentLayer != null) {
                    Module1.ioz(pNativeContentLayer, value);
                }
                GC.KeepAlive(this);
            }
        }
        /// <summary>
        /// ShowClass and ShowConfidence follow the same pattern as ShowID and ShowTrace: read the
        /// pointer once, check for null, fall back to false. Each has its own getter and setter
        /// call.
        /// </summary>
        public unsafe Boolean ShowClass {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                XVideoLayerOverlayVMTI* pNativeContentLayer = 
                        this.m_pNativeContentLayer;
                Boolean result;
                if (pNativeContentLayer != null) {
                    result = Module1.ioy(pNativeContentLayer);
                }
                else {
                    result = false;
                }
                GC.KeepAlive(this);
                return result;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set {
                XVideoLayerOverlayVMTI* pNativeContentLayer = 
                        this.m_pNativeContentLayer;
                if (pNativeContentLayer != null) {
                    Module1.iox(pNativeContentLayer, value);
                }
                GC.KeepAlive(this);
            }
        }
        public unsafe Boolean ShowConfidence {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                XVideoLayerOverlayVMTI* pNativeContentLayer = 
                        this.m_pNativeContentLayer;
                Boolean result;
                if (pNativeContentLayer != null) {
                    result = Module1.iow(pNativeContentLayer);
                }
                else {
                    result = false;
                }
                GC.KeepAlive(this);
                return result;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set {
                XVideoLayerOverlayVMTI* pNativeContentLayer = 
                        this.m_pNativeContentLayer;
                if (pNativeContentLayer != null) {
                    Module1.iov(pNativeContentLayer, value);
                }
                GC.KeepAlive(this);
            }
        }
        public unsafe Int32 TraceDuration {
            
            get {
                XVideoLayerOverlayVMTI* pNativeContentLayer = 
                        this.m_pNativeContentLayer;
                Int32 result;
                if (pNativeContentLayer != null) {
                    result = Module1.iou(pNativeContentLayer);
                }
                else {
                    // 1000 is a constant returned only while no native layer exists; it is not
                    // read from anywhere.
                    result = 1000;
                }
                GC.KeepAlive(this);
                return result;
            }
            set {
                XVideoLayerOverlayVMTI* pNativeContentLayer = 
                        this.m_pNativeContentLayer;
                if (pNativeContentLayer != null) {
                    // The value goes to the native layer unchecked; this wrapper does not reject
                    // zero or negative durations.
                    Module1.iot(pNativeContentLayer, value);
                }
                GC.KeepAlive(this);
            }
        }
        public unsafe Int32 FontSize {
            
            get {
                XVideoLayerOverlayVMTI* pNativeContentLayer = 
                        this.m_pNativeContentLayer;
                Int32 result;
                if (pNativeContentLayer != null) {
                    result = Module1.ios(pNativeContentLayer);
                }
                else {
                    // The font size falls back to 9 when the pointer is null.
                    result = 9;
                }
                GC.KeepAlive(this);
                return result;
            }
            set {
                XVideoLayerOverlayVMTI* pNativeContentLayer = 
                        this.m_pNativeContentLayer;
                if (pNativeContentLayer != null) {
                    Module1.ior(pNativeContentLayer, value);
                }
                GC.KeepAlive(this);
            }
        }
        public unsafe Int32 LineWidth {
            
            get {
                XVideoLayerOverlayVMTI* pNativeContentLayer = 
                        this.m_pNativeContentLayer;
                Int32 result;
                if (pNativeContentLayer != null) {
                    result = Module1.ioq(pNativeContentLayer);
                }
                else {
                    // The line width falls back to 1. As with the other integer properties, the
                    // setter forwards any Int32 without a range check.
                    result = 1;
                }
                GC.KeepAlive(this);
                return result;
            }
            set {
                XVideoLayerOverlayVMTI* pNativeContentLayer = 
                        this.m_pNativeContentLayer;
                if (pNativeContentLayer != null) {
                    Module1.iop(pNativeContentLayer, value);
                }
                GC.KeepAlive(this);
            }
        }
        // Methods
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe Boolean GetTargetVisible(UInt64 targetID) {
            XVideoLayerOverlayVMTI* pNativeContentLayer;
            // Visibility defaults to true, so with no native layer every target ID reports
            // visible. This is the opposite of the display flags, which default to false.
            Boolean visible = true;
            pNativeContentLayer = this.m_pNativeContentLayer;
            if (pNativeContentLayer != null) {
                visible = Module1.ioi(pNativeContentLayer, targetID);
            }
            GC.KeepAlive(this);
            return visible;
        }
        public unsafe void SetTargetVisible(UInt64 targetID, 
                [MarshalAs(UnmanagedType.U1)] Boolean visible) {
            XVideoLayerOverlayVMTI* pNativeContentLayer = 
                this.m_pNativeContentLayer;
            if (pNativeContentLayer != null) {
                // Sets one target's visibility by its 64-bit ID. With a null pointer the call is
                // dropped, so GetTargetVisible keeps answering true for that ID.
                Module1.ioj(pNativeContentLayer, targetID, visible);
            }
            GC.KeepAlive(this);
        }
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] Boolean A_0) {
            // On the explicit path, this class's pointer is cleared first. Then base.Dispose(true)
            // runs in finally and enters NXVideoLayerOverlay.Dispose(true), which does the
            // overlay's release and continues to NXVideoLayer. The order is: VMTI pointer cleared,
            // overlay released, base layer disposed.
            if (A_0) {
                
                    try {
                        this.ReleaseManaged();
                    }finally {
                        base.Dispose(true);
                    }
                return;
            }

            // The false path repeats the chain with false: this pointer is cleared, then the
            // overlay's false path runs even if clearing throws.
            try {
                this.ReleaseNative();
            }finally {
                base.Dispose(false);
            }
        }
    }
}
