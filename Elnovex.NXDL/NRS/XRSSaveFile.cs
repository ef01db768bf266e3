/*
 * Wraps a native raster file for output, held in m_pXRSFile. AddBand binds existing bands to the
 * file by their native pointers. The spatial-reference, pixel-size, SAR-parameter and orbit
 * members follow the same guarded Module1 calls as XRSLoadFile. Disposal ends in Release on both
 * the disposing and the finalizer path.
 */
using System;
using System.Security;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Elnovex.NXDL.NCC;


namespace Elnovex.NXDL.NRS
{
    public partial class XRSSaveFile : IDisposable
    {
        // Fields
        protected XSpatialReference m_SR;
        /// <summary>
        /// Most members test this for null first; GetNativePtr and AddBand use it as it is.
        /// </summary>
        internal unsafe Elnovex.XDL.RS.XRSFile* m_pXRSFile;

        // Methods
        private void _Dispose()
        {
            this.Release();
        }

        /// <summary>
        /// Returns the pointer unchecked, giving IntPtr.Zero when unset. The caller must keep this
        /// wrapper alive while using the pointer.
        /// </summary>
        public unsafe IntPtr GetNativePtr()
        {
            IntPtr ptr2 = new IntPtr((void*) this.m_pXRSFile);
            IntPtr ptr = ptr2;
            GC.KeepAlive(this);
            return ptr;
        }

        /// <summary>
        /// A null band is ignored. Otherwise the band's native pointer, taken from its
        /// GetNativePtr, is bound to the file. band is taken by ref but never reassigned.
        /// </summary>
        public unsafe void AddBand(ref XDMBand band)
        {
            XDMBand band2 = band;
            if (band2 != null)
            {
                IntPtr nativePtr = band2.GetNativePtr();
                Module1.BindFileBand(this.m_pXRSFile, (Elnovex.XDL.RS.XDMBand*) nativePtr.ToPointer());
                GC.KeepAlive(this);
            }
        }

        // Properties
        public unsafe XSpatialReference SR
        {
            // Same caching as in XRSLoadFile: one managed wrapper, re-pointed at the native
            // reference on each read and returned every time.
            get
            {
                if (this.m_pXRSFile == null)
                {
                    return null;
                }
                if (this.m_SR == null)
                {
                    this.m_SR = new XSpatialReference();
                }
                IntPtr ptr = new IntPtr((void*) Module1.GetRsFileSpatialRef(this.m_pXRSFile));
                this.m_SR.SetSR(ptr);
                GC.KeepAlive(this);
                return this.m_SR;
            }
            set
            {
                // A null value or a missing native file is ignored silently.
                if ((this.m_pXRSFile != null) && (value != null))
                {
                    Elnovex.XDL.CC.XSpatialReference* pSR;
                    IntPtr nativePtr = value.NativePtr;
                    pSR = (Elnovex.XDL.CC.XSpatialReference*) nativePtr.ToPointer();
                    Module1.SetRsFileSpatialRefValue(this.m_pXRSFile, pSR);
                    GC.KeepAlive(this);
                }
            }
        }

        public unsafe double XPixelSize
        {
            get
            {
                Elnovex.XDL.RS.XRSFile* pXRSFile = this.m_pXRSFile;
                if (pXRSFile == null)
                {
                    // -1.0 signals that no native file is set; YPixelSize uses the same value.
                    return -1.0;
                }
                double xPixelSize = Module1.GetRsFileXPixelSize(pXRSFile);
                GC.KeepAlive(this);
                return xPixelSize;
            }
        }

        public unsafe double YPixelSize
        {
            get
            {
                Elnovex.XDL.RS.XRSFile* pXRSFile = this.m_pXRSFile;
                if (pXRSFile == null)
                {
                    return -1.0;
                }
                double yPixelSize = Module1.GetRsFileYPixelSize(pXRSFile);
                GC.KeepAlive(this);
                return yPixelSize;
            }
        }

        /// <summary>
        /// Write-only. A null value unbinds. Any other value is copied into a new native object,
        /// and that object is what gets bound.
        /// </summary>
        public unsafe XSarParameters SarParameters
        {
            set
            {
                Elnovex.XDL.RS.XSarParameters* parameters2;
                Elnovex.XDL.RS.XSarParameters* parameters;
                Elnovex.XDL.RS.XRSFile* pXRSFile = this.m_pXRSFile;
                if (pXRSFile != null)
                {
                    if (value == null)
                    {
                        Module1.BindFileSarParameters(pXRSFile, null);
                        GC.KeepAlive(this);
                    }
                    else
                    {
                        // 2792 is the byte size of the native object. The same size must be
                        // passed to delete below.
                        parameters2 = (Elnovex.XDL.RS.XSarParameters*)Module1.AllocateMemory(2792ul);
                        bool flag = false;
                        try
                        {
                            if (parameters2 != null)
                            {
                                // The block is freed only if CloneSarParameters throws, since flag
                                // is set on both branches.
                                parameters = Module1.CloneSarParameters(parameters2);
                                flag = true;
                            }
                            else
                            {
                                parameters = null;
                                flag = true;
                            }
                        }
                        finally
                        {
                            if (!flag)
                            {
                                Module1.delete((void*) parameters2, 2792ul);
                            }
                        }
                        // value.m_pSarParameters is only read; the file receives the new object.
                        Module1.CopySarParameters(parameters, value.m_pSarParameters);
                        Module1.BindFileSarParameters(this.m_pXRSFile, parameters);
                        GC.KeepAlive(this);
                    }
                }
            }
        }

        /// <summary>
        /// Write-only, mirroring SarParameters: null unbinds, otherwise a new native orbit is
        /// filled from value.m_pOrbit and bound.
        /// </summary>
        public unsafe XOrbit Orbit
        {
            set
            {
                Elnovex.XDL.RS.XOrbit* orbit2;
                Elnovex.XDL.RS.XOrbit* orbit;
                Elnovex.XDL.RS.XRSFile* pXRSFile = this.m_pXRSFile;
                if (pXRSFile != null)
                {
                    if (value == null)
                    {
                        Module1.BindFileOrbit(pXRSFile, null);
                        GC.KeepAlive(this);
                    }
                    else
                    {
                        // 222040 must match the size passed to delete below.
                        orbit2 = (Elnovex.XDL.RS.XOrbit*)Module1.AllocateMemory(222040ul);
                        bool flag = false;
                        try
                        {
                            if (orbit2 != null)
                            {
                                // flag is set on both branches, so orbit2 is freed only if
                                // CloneOrbit throws. A null allocation leaves orbit null.
                                orbit = Module1.CloneOrbit(orbit2);
                                flag = true;
                            }
                            else
                            {
                                orbit = null;
                                flag = true;
                            }
                        }
                        finally
                        {
                            if (!flag)
                            {
                                Module1.delete((void*) orbit2, 222040ul);
                            }
                        }
                        // value.m_pOrbit is only read; the file receives the new orbit object.
                        Module1.CopyOrbit(orbit, value.m_pOrbit);
                        Module1.BindFileOrbit(this.m_pXRSFile, orbit);
                        GC.KeepAlive(this);
                    }
                }
            }
        }

        /// <summary>
        /// Both branches end in Release, the disposing one through _Dispose.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this._Dispose();
            }
            else
            {
                this.Release();
            }
        }

        /// <summary>
        /// XDL 객체 자원을 해제하고 GC 정리 호출에서 제외합니다.
        /// </summary>
        public void Dispose()
        {
            // SuppressFinalize after Dispose(true) keeps the runtime from finalizing this already
            // released object.
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
