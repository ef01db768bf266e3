/*
 * Wraps a native frame capture buffer so managed code can set capture options and effects, trigger
 * a capture, and read back buffer pointers, line sizes and copied textures. Each member forwards
 * to an XDL.GR.Native function with the stored pointer nativeFBO, and most check that pointer
 * first, so after Release they return defaults or do nothing. Ownership is fixed at construction:
 * the pointer-taking constructor wraps an existing buffer and never deletes it, while the other
 * three create one through CreateXFrameCaptureBuffer and delete it on Release. GC.KeepAlive(this)
 * follows the native calls so the wrapper is not collected while native code still uses its
 * pointer.
 */
using System;

namespace Elnovex.NXDL.NGR
{
    public unsafe class XFrameCaptureBuffer : XResourceObject
    {
        /// <summary>
        /// Sentinel request ID of ulong.MaxValue; Capture passes request ID 0 to the native call,
        /// not this value.
        /// </summary>
        public static ulong NoRequestID = ulong.MaxValue;

        /// <summary>
        /// Cast straight to the native CaptureMode by number, so each value here must match the
        /// native order; LAYER (2) arrives as native mode 2.
        /// </summary>
        public enum eCaptureMode
        {
            BASEMAP = 0,
            BASE = 1,
            LAYER = 2,
            ONSCREEN = 3,
            MANUAL = 4
        }

        /// <summary>
        /// Wraps a native buffer owned elsewhere: autoRelease is false, so Release only drops the
        /// pointer and never deletes the buffer. The pointer is kept both typed, for native calls,
        /// and as the IntPtr that GetNativeFBO returns.
        /// </summary>
        public XFrameCaptureBuffer(IntPtr nativePtrFBO)
        {
            nativeFBO = (XDL.GR.XFrameCaptureBuffer*)nativePtrFBO.ToPointer();
            nativePtr = new IntPtr(nativeFBO);

            rgbData = null;
            grayscaleData = null;
            positionData = null;

            wos = new XVertex3d();

            autoRelease = false;
        }
        /// <summary>
        /// Creates and owns a new native buffer that Release deletes; pixelAlign and byteAlign go
        /// to the native create call unchanged.
        /// </summary>
        public XFrameCaptureBuffer(eCaptureMode mode, bool verticalFlip, bool earthMode, int pixelAlign, int byteAlign)
        {
            nativeFBO = XDL.GR.Native.CreateXFrameCaptureBuffer((XDL.GR.XFrameCaptureBuffer.CaptureMode)mode, verticalFlip, earthMode, pixelAlign, byteAlign);
            nativePtr = new IntPtr(nativeFBO);

            rgbData = null;
            grayscaleData = null;
            positionData = null;

            wos = new XVertex3d();

            autoRelease = true;
        }
        /// <summary>
        /// Same as the full constructor with pixelAlign 8 and byteAlign 1.
        /// </summary>
        public XFrameCaptureBuffer(eCaptureMode mode, bool verticalFlip, bool earthMode)
        {
            nativeFBO = XDL.GR.Native.CreateXFrameCaptureBuffer((XDL.GR.XFrameCaptureBuffer.CaptureMode)mode, verticalFlip, earthMode, 8, 1);
            nativePtr = new IntPtr(nativeFBO);

            rgbData = null;
            grayscaleData = null;
            positionData = null;

            wos = new XVertex3d();

            autoRelease = true;
        }
        /// <summary>
        /// Owned buffer in LAYER mode with vertical flip and earth mode on and alignments 8 and 1.
        /// </summary>
        public XFrameCaptureBuffer()
        {
            nativeFBO = XDL.GR.Native.CreateXFrameCaptureBuffer((XDL.GR.XFrameCaptureBuffer.CaptureMode)eCaptureMode.LAYER, true, true, 8, 1);
            nativePtr = new IntPtr(nativeFBO);

            rgbData = null;
            grayscaleData = null;
            positionData = null;

            wos = new XVertex3d();

            autoRelease = true;
        }

        /// <summary>
        /// Deletes the native buffer only when this wrapper created it, then clears the pointer
        /// either way, so a second Release does nothing and the null-checking members fall back to
        /// their defaults.
        /// </summary>
        public override void Release()
        {
            if (nativeFBO != null)
            {
                if (autoRelease)
                {
                    XDL.GR.Native.DeleteXFrameCaptureBuffer(nativeFBO);
                }

                nativeFBO = null;
            }
        }

        public bool Captured
        {
            // Returns false once released; KeepAlive runs after the native call so the wrapper
            // stays reachable until that call returns.
            get { bool bret = (nativeFBO!= null) ? XDL.GR.Native.XFrameCaptureBufferIsCaptured(nativeFBO) : false; GC.KeepAlive(this); return bret; }
        }

        public IntPtr GetNativeFBO()
        {
            return nativePtr;
        }

        public IntPtr RGBPtr
        {
            // Passes null for both extra pointer arguments and false as the last one; yields a
            // zero IntPtr once released.
            get { IntPtr ret = nativeFBO != null ? new IntPtr(XDL.GR.Native.XFrameCaptureBufferGetRGBBuffer(nativeFBO, null, null, false)) : new IntPtr(); GC.KeepAlive(this); return ret; }
        }

        public IntPtr GrayscalePtr
        {
            get { IntPtr ret = nativeFBO != null ? new IntPtr(XDL.GR.Native.XFrameCaptureBufferGetGrayscaleBuffer(nativeFBO, null, null, false)) : new IntPtr(); GC.KeepAlive(this); return ret; }            
        }

        public XVertex3d WorldOffset
        {
            get { return wos; }
        }

        /// <summary>
        /// This getter and the next three call native code without a null check, so read them only
        /// before Release.
        /// </summary>
        public int DataLineSize
        {
            get { var ret = XDL.GR.Native.XFrameCaptureBufferGetDataLineSize(nativeFBO); GC.KeepAlive(this); return ret; }            
        }

        public int RGBDataLineSize
        {
            get { var ret = XDL.GR.Native.XFrameCaptureBufferGetRGBDataLineSize(nativeFBO); GC.KeepAlive(this); return ret; }            
        }

        public int PosDataLineSize
        {
            get { var ret = XDL.GR.Native.XFrameCaptureBufferGetPosDataLineSize(nativeFBO); GC.KeepAlive(this); return ret; }            
        }

        public ulong ID
        {
            get { var ret = XDL.GR.Native.XFrameCaptureBufferGetID(nativeFBO, false); GC.KeepAlive(this); return ret; }            
        }

        public bool CapturePosition
        {
            // These capture-option getters return false and their setters do nothing once
            // released.
            get { bool bret= (nativeFBO!= null) ? XDL.GR.Native.XFrameCaptureBufferGetCapturePos(nativeFBO) : false; GC.KeepAlive(this); return bret; }
            set { if (nativeFBO != null) { XDL.GR.Native.XFrameCaptureBufferSetCapturePos(nativeFBO, value); }; GC.KeepAlive(this); }
        }
        public bool UsePositionOffset
        {
            get { bool bret= (nativeFBO != null) ? XDL.GR.Native.XFrameCaptureBufferGetUsePosOffset(nativeFBO) : false; GC.KeepAlive(this); return bret; }
            set { if (nativeFBO != null) { XDL.GR.Native.XFrameCaptureBufferSetUsePosOffset(nativeFBO, value); }; GC.KeepAlive(this); }
        }
        public bool CaptureGrayscale
        {
            get { bool bret= (nativeFBO != null) ? XDL.GR.Native.XFrameCaptureBufferGetCaptureGrayscale(nativeFBO) : false; GC.KeepAlive(this); return bret; }
            set { if (nativeFBO != null) { XDL.GR.Native.XFrameCaptureBufferSetCaptureGrayscale(nativeFBO, value); }; GC.KeepAlive(this); }
        }
        public bool CaptureYUV
        {
            get { bool bret= (nativeFBO != null) ? XDL.GR.Native.XFrameCaptureBufferGetCaptureYUV(nativeFBO) : false; GC.KeepAlive(this); return bret; }
            set { if (nativeFBO != null) { XDL.GR.Native.XFrameCaptureBufferSetCaptureYUV(nativeFBO, value); }; GC.KeepAlive(this); }
        }

        public bool CaptureBGR
        {
            get { bool bret= (nativeFBO != null) ? XDL.GR.Native.XFrameCaptureBufferGetCaptureBGR(nativeFBO) : false; GC.KeepAlive(this); return bret; }
            set { if (nativeFBO != null) { XDL.GR.Native.XFrameCaptureBufferSetCaptureBGR(nativeFBO, value); }; GC.KeepAlive(this); }
        }

        public bool CompleteMode
        {
            set { if (nativeFBO != null) { XDL.GR.Native.XFrameCaptureBufferSetCompleteMode(nativeFBO, value); }; GC.KeepAlive(this); }
        }

        public bool VerticalFlip
        {
            // Unlike the other bool getters, this one returns true rather than false after
            // release.
            get { bool ret = (nativeFBO != null) ? XDL.GR.Native.XFrameCaptureBufferIsVFlip(nativeFBO) : true; GC.KeepAlive(this); return ret; }
        }

        public bool ApplyEffectAsFlipped
        {
            set { if (nativeFBO != null) { XDL.GR.Native.XFrameCaptureBufferSetEffectAsFlipped(nativeFBO, value); }; GC.KeepAlive(this); }
        }

        /// <summary>
        /// Does nothing after release; width, height and bFixed go to native code unchanged.
        /// </summary>
        public void SetSize(int nWidth, int nHeight, bool bFixed) 
        {
            if (nativeFBO != null) { XDL.GR.Native.XFrameCaptureBufferSetSize(nativeFBO, nWidth, nHeight, bFixed); }
            GC.KeepAlive(this);
        }

        public UInt32 ColorTextureID
        {
            // Returns 0 once released.
            get { uint ret = (nativeFBO != null) ? XDL.GR.Native.XFrameCaptureBufferGetColorTextureID(nativeFBO) : 0; GC.KeepAlive(this); return ret; }
        }

        /// <summary>
        /// Returns null after release or when the native copy fails; the copy is a new texture that
        /// the returned wrapper owns and deletes on Release.
        /// </summary>
        public XTexture CopyColorTexture()
        {
            XDL.GR.tagXTexture* pTexture;
            XTexture pRet = null;
            if (nativeFBO != null)
            {
                pTexture = XDL.GR.Native.XFrameCaptureBufferCopyColorTexture(nativeFBO, null);
                if (pTexture != null)
                {
                    var ptr = new IntPtr(pTexture);
                    pRet = new XTexture(ptr, true);
                }
            }
            GC.KeepAlive(this);
            return pRet;
        }
        /// <summary>
        /// Follows CopyColorTexture for the grayscale texture: null after release or when the
        /// native copy returns null.
        /// </summary>
        public XTexture CopyGrayscaleTexture()
        {
            XDL.GR.tagXTexture* pTexture;
            XTexture pRet = null;
            if (nativeFBO != null)
            {
                pTexture = XDL.GR.Native.XFrameCaptureBufferCopyGrayscaleTexture(nativeFBO, null);
                if (pTexture != null)
                {
                    var ptr = new IntPtr(pTexture);
                    pRet = new XTexture(ptr, true);
                }
            }
            GC.KeepAlive(this);
            return pRet;
        }

        /// <summary>
        /// This and the other effect setters skip the null check, so call them only while the
        /// native buffer exists; the factor values pass through unchanged.
        /// </summary>
        public void SetEffectBlur(bool bEnable)
        {
            XDL.GR.Native.XFrameCaptureBufferSetEffectBlur(nativeFBO, bEnable);
            GC.KeepAlive(this);
        }
        public void SetEffectSnow(bool bEnable, float fSnowflakeFactor)
        {
            XDL.GR.Native.XFrameCaptureBufferSetEffectSnow(nativeFBO, bEnable, fSnowflakeFactor); 
            GC.KeepAlive(this);
        }
        public void SetEffectRain(bool bEnable, float fRainfallFactor)
        {
            XDL.GR.Native.XFrameCaptureBufferSetEffectRain(nativeFBO, bEnable, fRainfallFactor);  
            GC.KeepAlive(this);
        }
        public void SetEffectFog(bool bEnable, float fFogFactor)
        {
            XDL.GR.Native.XFrameCaptureBufferSetEffectFog(nativeFBO, bEnable, fFogFactor);
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Returns false without a native call after release; otherwise returns the native result.
        /// </summary>
        public bool BeginPixelProcessingMode(bool bUseBaseContext)
        {
            bool bret = false;
            if (nativeFBO != null)
            {
                bret = XDL.GR.Native.XFrameCaptureBufferBeginPixelProcessingMode(nativeFBO, bUseBaseContext);
            };
            GC.KeepAlive(this);
            return bret;
        }

        /// <summary>
        /// Does nothing after release.
        /// </summary>
        public void EndPixelProcessingMode(bool bResetContext)
        {
            if (nativeFBO != null)
            {
                XDL.GR.Native.XFrameCaptureBufferEndPixelProcessingMode(nativeFBO, bResetContext); 
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The three flags choose which outputs the native capture fills, with request ID 0;
        /// returns false after release without calling native code.
        /// </summary>
        public bool Capture(bool bCaptureRGB, bool bCaptureOtherColors, bool bCapturePosition)
        {
            bool bret = false;
            if (nativeFBO != null)
            {
                bret = XDL.GR.Native.XFrameCaptureBufferCapture(nativeFBO, bCaptureRGB, bCaptureOtherColors, bCapturePosition, (ulong)0);
            }
            GC.KeepAlive(this);
            return bret;
        }

        /// <summary>
        /// Null after Release; the guarded members test it before any native call.
        /// </summary>
        private unsafe XDL.GR.XFrameCaptureBuffer *nativeFBO;
        private IntPtr nativePtr;
        private byte[] rgbData;
        private byte[] grayscaleData;
        private float[] positionData;
        private XVertex3d wos;
        /// <summary>
        /// True only for buffers created by this class; decides whether Release deletes the native
        /// buffer.
        /// </summary>
        private bool autoRelease;

    }
}
