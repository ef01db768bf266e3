/*
 * Wraps a native raster file held in m_pXRSFile. The IntPtr constructor adopts an existing native
 * file and registers the wrapper with Xfn.AddToGCArray, while the parameterless one leaves the
 * pointer null. Getters read the spatial reference and pixel sizes through Module1 behind
 * null-pointer guards. The SAR-parameter and orbit setters build a native object, fill it from the
 * given value and bind it to the file. GetGeographicBound takes band 0's projected extent and
 * turns its corners into WGS84 points.
 */
using System;
using System.Security;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Elnovex.NXDL.NCC;


namespace Elnovex.NXDL.NRS
{
    public partial class XRSLoadFile : IDisposable
    {
        // Fields
        private XSpatialReference m_SR;
        /// <summary>
        /// Null after the parameterless constructor. The properties and IsValidGeoTransform check
        /// for that and fall back to null, -1.0, false or no action.
        /// </summary>
        internal unsafe Elnovex.XDL.RS.XRSFile* m_pXRSFile;

        // Methods
        public unsafe XRSLoadFile(IntPtr xrsFile)
        {
            // There is no null check: IntPtr.Zero yields a null m_pXRSFile, which the guarded
            // members then treat as no file.
            this.m_pXRSFile = (Elnovex.XDL.RS.XRSFile*) xrsFile.ToPointer();
            this.m_SR = null;
            Xfn.AddToGCArray(this);
        }

        public XRSLoadFile()
        {
            // m_pXRSFile keeps its default null here, and AddToGCArray is not called.
            this.m_SR = null;
        }

        private void _Dispose()
        {
            this.Release();
        }

        /// <summary>
        /// Returns the pointer as is, with no guard, giving IntPtr.Zero when no file is set. The
        /// caller must keep this wrapper alive while using the pointer.
        /// </summary>
        public unsafe IntPtr GetNativePtr()
        {
            IntPtr ptr2 = new IntPtr((void*) this.m_pXRSFile);
            IntPtr ptr = ptr2;
            GC.KeepAlive(this);
            return ptr;
        }

        /// <summary>
        /// Out arguments go straight into the array elements, in the order upper-left, upper-right,
        /// lower-right, lower-left. On failure the partly filled array is dropped and null is
        /// returned.
        /// </summary>
        public XGeoPoint[] GetGeographicBound()
        {
            XGeoPoint[] pointArray = new XGeoPoint[4];
            if (this.GetGeographicBound(out pointArray[0], out pointArray[1], out pointArray[2], out pointArray[3]))
            {
                return pointArray;
            }
            return null;
        }

        /// <summary>
        /// Returns false and leaves all four points at their defaults when the first band's spatial
        /// reference is not projected or when no transform to WGS84 can be built.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool GetGeographicBound(out XGeoPoint ul, out XGeoPoint ur, out XGeoPoint lr, out XGeoPoint ll)
        {
            double y;
            double x;
            XCoordinateTransformation transformation;
            XDMBand band;
            XSpatialReference reference;
            double uly;
            double ulx;
            double lry;
            double lrx;
            ul = default(XGeoPoint);
            ur = default(XGeoPoint);
            lr = default(XGeoPoint);
            ll = default(XGeoPoint);
            XSpatialReference src = null;
            reference = null;
            // Only the first band is consulted; its origin, pixel size and pixel counts define the
            // extent.
            band = this.GetBandAt(0);
            src = band.SR;
            if (src.CoordType != eCoordType.eCT_Projected)
            {
                GC.KeepAlive(this);
                return false;
            }
            ulx = band.ULX;
            uly = band.ULY;
            // Despite its name, xPixelSize holds the pixel count XSize, which is multiplied by the
            // pixel width. Example: ULX 500000, XPixelSize 30 and XSize 1000 give lrx = 30 * 1000
            // + 500000 = 530000.
            double xPixelSize = band.XSize;
            lrx = (band.XPixelSize * xPixelSize) + ulx;
            double yPixelSize = band.YSize;
            // The Y term is subtracted, so with a positive YPixelSize the lower edge lies below
            // ULY. Example: ULY 4000000, YPixelSize 30 and YSize 1000 give lry = 3970000.
            lry = uly - (band.YPixelSize * yPixelSize);
            reference = new XSpatialReference();
            // The target system is geographic WGS84, so the transformed coordinates are passed to
            // FromDegree below, x first and then y, with a height of 0.
            reference.SetWellKnownGeogCS("WGS84");
            transformation = new XCoordinateTransformation();
            if (!transformation.CreateCoordinateTransform(ref src, ref reference))
            {
                GC.KeepAlive(this);
                return false;
            }
            // TransformPt overwrites its arguments in place, so x and y are reloaded from the
            // stored edges before each corner.
            x = ulx;
            y = uly;
            transformation.TransformPt(ref x, ref y);
            ul = XGeoPoint.FromDegree(x, y, 0.0);
            x = lrx;
            y = uly;
            transformation.TransformPt(ref x, ref y);
            ur = XGeoPoint.FromDegree(x, y, 0.0);
            x = lrx;
            y = lry;
            transformation.TransformPt(ref x, ref y);
            lr = XGeoPoint.FromDegree(x, y, 0.0);
            x = ulx;
            y = lry;
            transformation.TransformPt(ref x, ref y);
            ll = XGeoPoint.FromDegree(x, y, 0.0);
            // Both temporaries are disposed once the four corners are done.
            if (reference != null)
            {
                ((IDisposable)reference).Dispose();
            }
            if (transformation != null)
            {
                ((IDisposable)transformation).Dispose();
            }
            GC.KeepAlive(this);
            return true;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsValidGeoTransform()
        {
            // Despite the method's name, the result is whether Module1.IsRsFileOpen reports the
            // native file open; with no file it is false.
            Elnovex.XDL.RS.XRSFile* pXRSFile = this.m_pXRSFile;
            if (pXRSFile == null)
            {
                return false;
            }
            bool flag = Module1.IsRsFileOpen(pXRSFile);
            GC.KeepAlive(this);
            return flag;
        }

        // Properties
        public unsafe XSpatialReference SR
        {
            // One managed XSpatialReference is created on first use and then re-pointed at the
            // file's native reference on each read. Every call therefore returns the same
            // instance, and earlier callers see the latest state.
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
            // A null value or a missing native file is ignored silently; otherwise the value's
            // native pointer is handed to SetRsFileSpatialRefValue.
            set
            {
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
                    // -1.0 signals that no native file is set; YPixelSize below uses the same
                    // value.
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
        /// Write-only. A null value unbinds by passing null to BindFileSarParameters. Any other
        /// value is copied into a freshly built native object that is then bound.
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
                        // 2792 must match the size passed to delete below; the block is freed only
                        // when CloneSarParameters throws.
                        parameters2 = (Elnovex.XDL.RS.XSarParameters*)Module1.AllocateMemory(2792ul);
                        bool flag = false;
                        try
                        {
                            if (parameters2 != null)
                            {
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
                        // The object bound to the file is the new one, filled from
                        // value.m_pSarParameters, not value's own native object.
                        Module1.CopySarParameters(parameters, value.m_pSarParameters);
                        Module1.BindFileSarParameters(this.m_pXRSFile, parameters);
                        GC.KeepAlive(this);
                    }
                }
            }
        }

        /// <summary>
        /// Write-only, with the same flow as SarParameters: null unbinds, otherwise a new native
        /// orbit is filled from value.m_pOrbit and bound.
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
                        Module1.CopyOrbit(orbit, value.m_pOrbit);
                        Module1.BindFileOrbit(this.m_pXRSFile, orbit);
                        GC.KeepAlive(this);
                    }
                }
            }
        }

        /// <summary>
        /// Both branches end in Release, the disposing one by way of _Dispose.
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
