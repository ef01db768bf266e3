/*
 * Wraps a native transcode layer. Outside design mode, the constructor allocates and constructs
 * the native layer and stores it both as m_pNativeLayer and as the base m_pLayerBase. It also
 * creates a user-codec delegate kept alive by a GCHandle, and the UserCodec dictionary. Crop,
 * start, pause, resume and stop, plus ResizeMode and the read-only RealTimeMode, forward to that
 * pointer and fall back to false or a default when it is null. raise_OnTranscodedFrameMetadUpdate
 * hands per-frame data to a stored callback that must supply the output array. Disposal releases
 * native state before the base layer's Dispose.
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
    public partial class NXVideoTranscodeLayer : NXVideoLayer {
        // Fields
        protected unsafe XVideoTranscodeLayer* m_pNativeLayer;

        /// <summary>
        /// Public dictionary keyed by Int32. The constructor creates it only outside design mode,
        /// so in design mode it stays null.
        /// </summary>
        public Dictionary<Int32, XVideoMetadUserCodec> UserCodec;
        // Methods
        public unsafe NXVideoTranscodeLayer() {
            // initialized stays false until the constructor reaches its end, so the finally below
            // disposes the base layer if any step throws.
            bool initialized = false;
            try {
                this.lblName.Text = ("Video Transcode Layer");
                this.Name = ("NXVideoTranscodeLayer");
                this.m_pNativeLayer = null;
                // In design mode no native layer is created: m_pNativeLayer stays null and every
                // member takes its fallback path.
                if (DesignHelper.DesignMode) {
                    GC.KeepAlive(this);
                    initialized = true;
                    return;
                }
                XVideoTranscodeLayer* nativeLayer;
                // The native layer is obtained in two steps, allocation then construction. If
                // construction throws, constructed is still false, and the finally returns the
                // memory with the same size value that was given to new.
                XVideoTranscodeLayer* memory = (XVideoTranscodeLayer*)Module1.@new(560UL);
                bool constructed = false;
                try {
                    if (memory != null) {
                        nativeLayer = Module1.ind(memory);
                        constructed = true;
                    }
                    else {
                        // If allocation returned null, the layer is left null without throwing,
                        // and the native-backed members then take their null fallbacks.
                        nativeLayer = null;
                        constructed = true;
                    }
                }
                finally {
                    if (!constructed) {
                        Module1.delete((void*)memory, 560UL);
                    }
                }
                this.m_pNativeLayer = nativeLayer;
                // The same native object is also stored as the base class's XVideoLayer pointer,
                // so base members act on the layer constructed here.
                this.m_pLayerBase = (XVideoLayer*)nativeLayer;

                this.OnUserCodecInner =
                                new XVideoMetadUserCodecInner(this.MetadUserCodecInner);

                // The GCHandle keeps the delegate from being collected while the handle is held.
                this.gchUserCodecInner = GCHandle.Alloc(this.OnUserCodecInner);

                this.UserCodec = new Dictionary<Int32, XVideoMetadUserCodec>();
                initialized = true;
            }
            finally {
                if (!initialized) {
                    // Runs only when an earlier step threw; the base is disposed before the
                    // exception leaves the constructor.
                    base.Dispose(true);
                }
            }
        }
        private void ReleaseManaged() {
            // Explicit disposal shares the native release with the false path.
            ReleaseNative();
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe Boolean CropFrame(Int32 nXOffset, Int32 nYOffset, Int32 nWidth, Int32 nHeight, 
                eResizeMode mode) {
            XVideoTranscodeLayer* pNativeLayer = this.m_pNativeLayer;
            if (pNativeLayer != null) {
                // The managed eResizeMode is cast by numeric value to the native ResizeMode enum,
                // so the two enums must keep matching values. Returns the native result, or false
                // when there is no native layer.
                Boolean result = Module1.imt(pNativeLayer, nXOffset, nYOffset, nWidth, nHeight, 
                    (global::Elnovex.XDL.VD.XVideoTranscodeLayer.ResizeMode)mode);
                GC.KeepAlive(this);
                return result;
            }
            GC.KeepAlive(this);
            return false;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe Boolean StartTranscoding() {
            Boolean result;
            XVideoTranscodeLayer* pNativeLayer = this.m_pNativeLayer;
            if (pNativeLayer != null) {
                // Start, pause and resume return the native result. False also means no native
                // layer exists, so a caller cannot tell the two cases apart.
                result = Module1.ims(pNativeLayer);
            }
            else {
                result = false;
            }
            GC.KeepAlive(this);
            return result;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe Boolean PauseTranscoding() {
            Boolean result;
            XVideoTranscodeLayer* pNativeLayer = this.m_pNativeLayer;
            if (pNativeLayer != null) {
                result = Module1.imr(pNativeLayer);
            }
            else {
                result = false;
            }
            GC.KeepAlive(this);
            return result;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe Boolean ResumeTranscoding() {
            Boolean result;
            XVideoTranscodeLayer* pNativeLayer = this.m_pNativeLayer;
            if (pNativeLayer != null) {
                result = Module1.imq(pNativeLayer);
            }
            else {
                result = false;
            }
            GC.KeepAlive(this);
            return result;
        }
        /// <summary>
        /// Stop returns nothing, so a failed or skipped stop is not reported.
        /// </summary>
        public unsafe void StopTranscoding() {
            XVideoTranscodeLayer* pNativeLayer = this.m_pNativeLayer;
            if (pNativeLayer != null) {
                Module1.imp(pNativeLayer);
            }
            GC.KeepAlive(this);
        }
        // Properties
        public unsafe eResizeMode ResizeMode {
            
            get {
                XVideoTranscodeLayer* pNativeLayer = this.m_pNativeLayer;
                eResizeMode result;
                if (pNativeLayer != null) {
                    result = (eResizeMode)Module1.imo(pNativeLayer);
                }
                else {
                    // With no native layer, ResizeMode reads PRESERVE_RATIO_FULL, and the setter
                    // below does nothing.
                    result = eResizeMode.PRESERVE_RATIO_FULL;
                }
                GC.KeepAlive(this);
                return result;
            }
            set {
                XVideoTranscodeLayer* pNativeLayer = this.m_pNativeLayer;
                if (pNativeLayer != null) {
                    Module1.imn(pNativeLayer, 
                        (global::Elnovex.XDL.VD.XVideoTranscodeLayer.ResizeMode)value);
                }
                GC.KeepAlive(this);
            }
        }
        /// <summary>
        /// Read-only: there is no setter, and it reads false when no native layer exists.
        /// </summary>
        public unsafe Boolean RealTimeMode {
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                Boolean result;
                XVideoTranscodeLayer* pNativeLayer = this.m_pNativeLayer;
                if (pNativeLayer != null) {
                    result = Module1.imm(pNativeLayer);
                }
                else {
                    result = false;
                }
                GC.KeepAlive(this);
                return result;
            }
        }
        [SpecialName]
        public void raise_OnTranscodedFrameMetadUpdate(XVideoChannel channel, Int32 streamID, 
                Int64 nPts, Byte[] srcData, ref Byte[] outData) {
            // outData is passed by ref but forwarded as out, so a callback must assign it. With no
            // callback, the caller's array is left as it was.
            if (this._TranscodeMetadUpdateCallback != null) {
                this._TranscodeMetadUpdateCallback(channel, streamID, nPts, 
                    srcData, out outData);
            }
             
            GC.KeepAlive(this);
        }
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] Boolean A_0) {
            // On the explicit path, the native release runs, then base.Dispose(true) in finally.
            if (A_0) {
                
                    try {
                        this.ReleaseManaged();
                    }finally {
                        base.Dispose(true);
                    }
                return;
            }

            // On the false path, the native release runs, then base.Dispose(false), which still
            // runs if the release throws.
            try {
                this.ReleaseNative();
            }finally {
                base.Dispose(false);
            }
        }
        // Fields
        private XTagValueSet m_LocalSet;

        /// <summary>
        /// Delegate bound to MetadUserCodecInner in the constructor; gchUserCodecInner holds the
        /// handle that keeps it alive.
        /// </summary>
        private XVideoMetadUserCodecInner OnUserCodecInner;

        private GCHandle gchUserCodecInner;

        private Byte[] m_TranscodeDataPacket;

        private GCHandle m_gchDataPacket;

        /// <summary>
        /// Inner delegate for transcode metadata, paired with gchMetadUpdateInner. The public
        /// callback that raise_OnTranscodedFrameMetadUpdate invokes is
        /// _TranscodeMetadUpdateCallback.
        /// </summary>
        private XVideo_Event_TranscodeMetadUpdateInner 
                OnTranscodeMetadUpdateCallbackEventInner;

        private XVideo_Event_TranscodeMetadUpdate 
                _TranscodeMetadUpdateCallback;

        private GCHandle gchMetadUpdateInner;
    }
}
