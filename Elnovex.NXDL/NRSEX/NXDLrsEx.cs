/*
 * Wraps native raster objects for managed callers: mosaic bands, shadow-enhance bands and their
 * parameters, a GCP generator and a mosaic helper. The band, generator and helper wrappers each
 * hold a native pointer. Most methods test that pointer for null, pass their arguments to a
 * Module1 function, and then call GC.KeepAlive(this) so the wrapper cannot be finalized while
 * native code is still running. XMosaicHelper hands out XDMBandMosaicLT wrappers by manager index
 * and band index, and those wrappers then take transparency and mask settings. Dispose(bool) sends
 * both explicit disposal and finalization to the native teardown.
 */
using Elnovex.NXDL.NRS;
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NRSEX
{
    public partial class XDMBandMosaicLT : XDMBand
    {
        /// <summary>
        /// Filled by SetInputParam through BindInputParam. GetInputParam returns whatever that call
        /// last left here.
        /// </summary>
        private XBandParamMosaicLT m_InputParam;

        /// <summary>
        /// Native mask used by RemoveMaskAllPolygons and SetMaskPolygonMode. While it is null, both
        /// methods do nothing.
        /// </summary>
        private unsafe Elnovex.XDL.RS.XMask* m_pMask;

        /// <summary>
        /// With true (explicit disposal) the unmanaged destructor path runs; with false (finalizer)
        /// nativeDestructorManaged runs directly. In both cases base.Dispose runs in a finally
        /// block, so the base class still cleans up if the native teardown throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([In][MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            if (A_0)
            {
                try
                {
                    ___nativeDestructorUnmanaged();
                }
                finally
                {
                    base.Dispose(true);
                }
                return;
            }
            try
            {
                nativeDestructorManaged();
            }
            finally
            {
                base.Dispose(false);
            }
        }

        /// <summary>
        /// Lets Dispose(true) and Dispose(false) reach the same teardown in
        /// nativeDestructorManaged.
        /// </summary>
        private void ___nativeDestructorUnmanaged()
        {
            nativeDestructorManaged();
        }

        /// <summary>
        /// The field is passed by ref, so BindInputParam decides both what gets stored and the
        /// result.
        /// </summary>
        public bool SetInputParam(ref XBandParamMosaicLT param)
        {
            return BindInputParam(param, ref m_InputParam);
        }

        public XBandParamMosaicLT GetInputParam()
        {
            return m_InputParam;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SetBandTransparent(XDMBand band, double transparent)
        {
            // With no native band the method returns false without calling into native code.
            if (m_pBand == null)
            {
                return false;
            }
            // Casts this band's pointer to the mosaic type and the other band's native pointer to
            // the base band type; the transparency value is passed through unchanged.
            bool result = Module1.dtc((Elnovex.XDL.RSEX.XDMBandMosaicLT*)m_pBand, (Elnovex.XDL.RS.XDMBand*)(void*)band.GetNativePtr(), transparent);
            GC.KeepAlive(this);
            return result;
        }

        public unsafe void RemoveMaskAllPolygons(XRSLoadFile xrsFile)
        {
            // The file and the mask must both exist; otherwise the call is skipped and nothing
            // reports it.
            if (xrsFile != null && m_pMask != null)
            {
                Module1.dtb(m_pMask, (Elnovex.XDL.RS.XRSFile*)(void*)xrsFile.GetNativePtr());
                GC.KeepAlive(this);
            }
        }

        public unsafe void SetMaskPolygonMode(XRSLoadFile xrsFile, eMaskPolygonMode mode)
        {
            if (xrsFile != null && m_pMask != null)
            {
                // The mode enum crosses to native code as its int value.
                Module1.dsz(m_pMask, (Elnovex.XDL.RS.XRSFile*)(void*)xrsFile.GetNativePtr(), (int)mode);
                GC.KeepAlive(this);
            }
        }
    }

    /// <summary>
    /// Parameter object for XDMBandShadowEnhance that carries only a source band. It holds no
    /// native pointer, so its destructor hooks are empty.
    /// </summary>
    public class XBandParamShadowEnhance : XBandParamBase
    {
        private XDMBand m_SrcBand;

        public XDMBand SrcBand
        {
            get
            {
                return m_SrcBand;
            }
            set
            {
                m_SrcBand = value;
            }
        }

        /// <summary>
        /// Copies the source band reference, not the band itself, and a null param gives a null
        /// SrcBand. If anything throws before flag is set, the finally block disposes the partly
        /// built base object.
        /// </summary>
        public XBandParamShadowEnhance(ref XBandParamShadowEnhance param)
        {
            bool flag = false;
            try
            {
                if (param == null)
                {
                    SrcBand = null;
                }
                else
                {
                    SrcBand = param.SrcBand;
                }
                GC.KeepAlive(this);
                flag = true;
            }
            finally
            {
                if (!flag)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Starts with no source band, so SetInputParam rejects this object until SrcBand is
        /// assigned.
        /// </summary>
        public XBandParamShadowEnhance()
        {
            bool flag = false;
            try
            {
                SrcBand = null;
                flag = true;
            }
            finally
            {
                if (!flag)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Base cleanup runs in finally on both paths, even though both hooks here are empty.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([In][MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            if (A_0)
            {
                try
                {
                    ___nativeDestructorUnmanaged();
                }
                finally
                {
                    base.Dispose(true);
                }
                return;
            }
            try
            {
                nativeDestructorManaged();
            }
            finally
            {
                base.Dispose(false);
            }
        }

        private void ___nativeDestructorUnmanaged()
        {
        }

        private void nativeDestructorManaged()
        {
        }
    }

    /// <summary>
    /// Band whose native object is created in the constructor and receives its source band through
    /// SetInputParam.
    /// </summary>
    public class XDMBandShadowEnhance : XDMBand
    {
        private XBandParamShadowEnhance m_InputParam;

        public unsafe XDMBandShadowEnhance()
        {
            // Allocates a raw block and, if that succeeds, passes it to CloneShadowEnhance, whose
            // result becomes m_pBand. A failed allocation leaves m_pBand null, and SetInputParam
            // then returns false.
            Elnovex.XDL.RSEX.XDMBandShadowEnhance* ptr = (Elnovex.XDL.RSEX.XDMBandShadowEnhance*)Module1.@new(9000uL);
            m_pBand = (Elnovex.XDL.RS.XDMBand*)((ptr == null) ? null : Module1.CloneShadowEnhance(ptr));
            RegisterUnmanedObj();
        }

        /// <summary>
        /// Same routing as the other bands: teardown first, then base.Dispose in finally.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([In][MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            if (A_0)
            {
                try
                {
                    ___nativeDestructorUnmanaged();
                }
                finally
                {
                    base.Dispose(true);
                }
                return;
            }
            try
            {
                nativeDestructorManaged();
            }
            finally
            {
                base.Dispose(false);
            }
        }
        private void nativeDestructorManaged()
        {
        }

        private void ___nativeDestructorUnmanaged()
        {
            nativeDestructorManaged();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SetInputParam(ref XBandParamShadowEnhance param)
        {
            // The parameter is stored before any check, so GetInputParam returns it even when this
            // method returns false.
            m_InputParam = param;
            XBandParamShadowEnhance xBandParamShadowEnhance = param;
            if (xBandParamShadowEnhance == null)
            {
                return false;
            }
            if (m_pBand == null)
            {
                return false;
            }
            // A parameter without a source band is rejected and the native band is left unchanged.
            if (xBandParamShadowEnhance.SrcBand == null)
            {
                GC.KeepAlive(this);
                return false;
            }
            // Only the source band's native pointer reaches native code; the parameter object
            // stays managed.
            Module1.dtp((Elnovex.XDL.RSEX.XDMBandShadowEnhance*)m_pBand, (Elnovex.XDL.RS.XDMBand*)(void*)param.SrcBand.GetNativePtr());
            GC.KeepAlive(this);
            return true;
        }

        public XBandParamShadowEnhance GetInputParam()
        {
            return m_InputParam;
        }
    }

    public partial class XGenPMAG : IDisposable
    {
        /// <summary>
        /// Native generator created in the constructor. The band, search, GCP and warp methods test
        /// it for null and return null, 0 or false, or do nothing, when it is missing.
        /// </summary>
        private unsafe Elnovex.XDL.RSEX.XGenPMAG* m_pGenPMAG;

        /// <summary>
        /// Cached wrappers created on the first request by GetImageBand and GetReferenceBand.
        /// </summary>
        private XDMBand m_pBandImg;

        private XDMBand m_pBandRef;

        /// <summary>
        /// Both branches run the same teardown, so disposal and finalization release the generator
        /// the same way.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([In][MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            if (A_0)
            {
                nativeDestructorManaged();
                return;
            }
            nativeDestructorManaged();
        }

        private void ___nativeDestructorUnmanaged()
        {
            nativeDestructorManaged();
        }

        public unsafe XDMBand GetImageBand()
        {
            // The native band is wrapped only once. For example, two calls return the same XDMBand
            // instance, so callers share any state set on it.
            if (m_pBandImg == null && m_pGenPMAG != null) m_pBandImg = new XDMBand(new IntPtr(Module1.GetPmagImageBand(m_pGenPMAG)));
            return m_pBandImg;
        }

        public unsafe XDMBand GetReferenceBand()
        {
            if (m_pBandRef == null && m_pGenPMAG != null) m_pBandRef = new XDMBand(new IntPtr(Module1.GetPmagReferenceBand(m_pGenPMAG)));
            return m_pBandRef;
        }

        public unsafe void SetSearchRange(int nX1, int nX2, int nY1, int nY2)
        {
            Elnovex.XDL.RSEX.XGenPMAG* pGenPMAG = m_pGenPMAG;
            if (pGenPMAG != null)
            {
                // The four bounds go to native code in the order x1, x2, y1, y2, not as x/y pairs.
                Module1.dua(pGenPMAG, nX1, nX2, nY1, nY2);
                GC.KeepAlive(this);
            }
        }

        public unsafe void RemoveAllTriWarp()
        {
            Elnovex.XDL.RSEX.XGenPMAG* pGenPMAG = m_pGenPMAG;
            if (pGenPMAG != null)
            {
                Module1.dty(pGenPMAG);
                GC.KeepAlive(this);
            }
        }

        public unsafe void AddBaseGCP(double xi, double yi, double xr, double yr)
        {
            Elnovex.XDL.RSEX.XGenPMAG* pGenPMAG = m_pGenPMAG;
            if (pGenPMAG != null)
            {
                Module1.dtx(pGenPMAG, xi, yi, xr, yr);
                GC.KeepAlive(this);
            }
        }

        public unsafe int GetNumBaseGCP()
        {
            if (m_pGenPMAG == null)
            {
                return 0;
            }
            // Returns 0 both when there is no generator and when native code reports none.
            int result = Module1.dtv(m_pGenPMAG);
            GC.KeepAlive(this);
            return result;
        }

        public unsafe void RemoveAllBaseGCP()
        {
            Elnovex.XDL.RSEX.XGenPMAG* pGenPMAG = m_pGenPMAG;
            if (pGenPMAG != null)
            {
                Module1.dtu(pGenPMAG);
                GC.KeepAlive(this);
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool GenerateGCP(XThread thd)
        {
            if (m_pGenPMAG == null)
            {
                return false;
            }
            // Without a thread, native code receives a null thread pointer; with one, it receives
            // the pointer from GetPercentThread.
            if (thd != null)
            {
                bool result = Module1.dtt(m_pGenPMAG, (Elnovex.XDL.XThread*)(void*)thd.GetPercentThread());
                GC.KeepAlive(this);
                return result;
            }
            bool result2 = Module1.dtt(m_pGenPMAG, (Elnovex.XDL.XThread*)null);
            GC.KeepAlive(this);
            return result2;
        }

        public unsafe void RemoveAll()
        {
            Elnovex.XDL.RSEX.XGenPMAG* pGenPMAG = m_pGenPMAG;
            if (pGenPMAG != null)
            {
                Module1.dts(pGenPMAG);
                GC.KeepAlive(this);
            }
        }

        public unsafe XGenPMAG()
        {
            Elnovex.XDL.RSEX.XGenPMAG* ptr = (Elnovex.XDL.RSEX.XGenPMAG*)Module1.@new(1192uL);
            // Allocates 1192 bytes and runs dub on them. If dub throws, flag stays false and the
            // finally block frees the same block with the same size, so the allocation does not
            // leak.
            bool flag = false;
            try
            {
                m_pGenPMAG = ((ptr == null) ? null : Module1.dub(ptr));
                flag = true;
            }
            finally
            {
                if (!flag)
                {
                    Module1.delete((void*)ptr, 1192uL);
                }
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// SuppressFinalize after Dispose(true) stops the finalizer from running the teardown a
        /// second time.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }

    /// <summary>
    /// Methods address mosaic managers by idxMng and bands within a manager by idxBand. The counts
    /// come from GetNumOfMosaicManager and GetNumOfBand.
    /// </summary>
    public class XMosaicHelper : IDisposable
    {
        private unsafe Elnovex.XDL.RSEX.XMosaicHelper* m_pMosaicHelper;

        public unsafe XMosaicHelper()
        {
            // If the allocation fails, m_pMosaicHelper stays null and every method then returns
            // its empty value: false, 0 or null.
            Elnovex.XDL.RSEX.XMosaicHelper* ptr = (Elnovex.XDL.RSEX.XMosaicHelper*)Module1.@new(464uL);
            m_pMosaicHelper = (ptr == null) ? null : Module1.CloneMosaicHelper(ptr);
        }

        /// <summary>
        /// Both branches run nativeDestructorManaged, which clears the pointer, so the helper is
        /// released at most once.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([In][MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            if (A_0)
            {
                nativeDestructorManaged();
                return;
            }
            nativeDestructorManaged();
        }
        private void ___nativeDestructorUnmanaged()
        {
            nativeDestructorManaged();
        }

        /// <summary>
        /// Runs duo on the native helper, then frees the 464 bytes allocated in the constructor.
        /// Setting the pointer to null makes a repeated Dispose call do nothing.
        /// </summary>
        private unsafe void nativeDestructorManaged()
        {
            void* native;
            Elnovex.XDL.RSEX.XMosaicHelper* ptr = m_pMosaicHelper;
            if (ptr != null)
            {
                native = ptr;
                Module1.duo((Elnovex.XDL.RSEX.XMosaicHelper*)native);
                Module1.delete(native, (ulong)464);
            }
            m_pMosaicHelper = null;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool AddXRSFile(XRSLoadFile xrsFile)
        {
            if (m_pMosaicHelper == null)
            {
                return false;
            }
            if (xrsFile == null)
            {
                return false;
            }
            // A wrapper can exist with no native file behind it; that case is rejected before the
            // pointer is passed on.
            if (xrsFile.GetNativePtr().ToPointer() == null)
            {
                GC.KeepAlive(this);
                return false;
            }
            // The same constant, -1.7E+308, is passed as the third argument for every file.
            bool result = Module1.dun(m_pMosaicHelper, (Elnovex.XDL.RS.XRSFile*)(void*)xrsFile.GetNativePtr(), -1.7E+308);
            GC.KeepAlive(this);
            return result;
        }

        public unsafe int GetNumOfMosaicManager()
        {
            if (m_pMosaicHelper == null)
            {
                return 0;
            }
            int result = Module1.duk(m_pMosaicHelper);
            GC.KeepAlive(this);
            return result;
        }

        public unsafe XDMBandMosaicLT GetDisplayBand(int idxMng)
        {
            if (m_pMosaicHelper == null)
            {
                return null;
            }
            // Each call builds a new wrapper around the returned pointer, so two calls with the
            // same index give distinct objects. A null native pointer gives null.
            Elnovex.XDL.RSEX.XDMBandMosaicLT* ptr = Module1.duj(m_pMosaicHelper, idxMng, false);
            XDMBandMosaicLT result = null;
            if (ptr != null)
            {
                result = new XDMBandMosaicLT(new IntPtr((void*)ptr));
            }
            GC.KeepAlive(this);
            return result;
        }

        public unsafe XDMBandMosaicLT GetBand(int idxMng, int idxBand)
        {
            if (m_pMosaicHelper == null)
            {
                return null;
            }
            // Same pattern as GetDisplayBand, with an added band index inside the manager.
            Elnovex.XDL.RSEX.XDMBandMosaicLT* ptr = Module1.dui(m_pMosaicHelper, idxMng, idxBand, false);
            XDMBandMosaicLT result = null;
            if (ptr != null)
            {
                result = new XDMBandMosaicLT(new IntPtr((void*)ptr));
            }
            GC.KeepAlive(this);
            return result;
        }

        public unsafe int GetNumOfBand(int idxMng)
        {
            if (m_pMosaicHelper == null)
            {
                return 0;
            }
            // Returns 0 both when there is no helper and when native code reports no bands for
            // idxMng.
            int result = Module1.duh(m_pMosaicHelper, idxMng);
            GC.KeepAlive(this);
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool ApplyMask(int idxMng)
        {
            if (m_pMosaicHelper == null)
            {
                return false;
            }
            // False covers both a missing helper and a native failure, so callers cannot tell the
            // two apart.
            bool result = Module1.dug(m_pMosaicHelper, idxMng);
            GC.KeepAlive(this);
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SetHistogramType(int idxMng, eMosaicHisto type)
        {
            if (m_pMosaicHelper == null)
            {
                return false;
            }
            // The histogram type enum crosses to native code as its int value.
            bool result = Module1.duf(m_pMosaicHelper, idxMng, (int)type);
            GC.KeepAlive(this);
            return result;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool DoRunHistogramMatching(int idxMng)
        {
            if (m_pMosaicHelper == null)
            {
                return false;
            }
            bool result = Module1.due(m_pMosaicHelper, idxMng);
            GC.KeepAlive(this);
            return result;
        }

        /// <summary>
        /// Same pattern as XGenPMAG: teardown, then finalization is suppressed so the native helper
        /// is not deleted twice.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
