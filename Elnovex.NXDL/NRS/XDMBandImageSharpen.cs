/*
 * Wraps a native image-sharpen band. One constructor copies settings from an existing native
 * sharpen band passed as an IntPtr; the other passes null to the same copy routine. Both start
 * with no parameter and with the three output band fields set to null. SetInputParam attaches an
 * XBandParamImageSharpen, and DoPCASharpenPreProcess runs the native sharpen routine on the band,
 * optionally with a thread object.
 */
using System;

namespace Elnovex.NXDL.NRS
{
    public class XDMBandImageSharpen : XDMBand
    {
        private XBandParamImageSharpen m_InputParam;

        private XDMBand m_pBandOutputR;

        private XDMBand m_pBandOutputG;

        private XDMBand m_pBandOutputB;

        /// <summary>
        /// masterBand must point to a native sharpen band or be zero, because it is cast to that
        /// native type with no check. IntPtr.Zero yields a null pointer, so it makes the same copy
        /// call as the parameterless constructor.
        /// </summary>
        public unsafe XDMBandImageSharpen(System.IntPtr masterBand)
        {
            try
            {
                // Both constructors allocate and delete the same fixed byte count, so if the copy
                // throws, the block is freed with its allocation size. A null allocation leaves
                // m_pBand null.
                Elnovex.XDL.RS.XDMBandImageSharpen* nativeMemory = (Elnovex.XDL.RS.XDMBandImageSharpen*)global::Module1.AllocateMemory(10768ul);
                Elnovex.XDL.RS.XDMBandImageSharpen* dataBand;
                try
                {
                    dataBand = nativeMemory != null ? global::Module1.CopySharpenSettings(nativeMemory, (Elnovex.XDL.RS.XDMBandImageSharpen*)masterBand.ToPointer()) : null;
                }
                catch
                {
                    global::Module1.delete(nativeMemory, 10768ul);
                    throw;
                }
                base.m_pBand = (Elnovex.XDL.RS.XDMBand*)dataBand;
                base.RegisterUnmanedObj();
                this.m_InputParam = null;
                this.m_pBandOutputR = null;
                this.m_pBandOutputG = null;
                this.m_pBandOutputB = null;
            }
            catch
            {
                // A failure at any step hands the partly built object to base disposal and then
                // rethrows the original exception.
                base.Dispose(true);
                throw;
            }
        }

        public unsafe XDMBandImageSharpen()
        {
            try
            {
                Elnovex.XDL.RS.XDMBandImageSharpen* nativeMemory = (Elnovex.XDL.RS.XDMBandImageSharpen*)global::Module1.AllocateMemory(10768ul);
                Elnovex.XDL.RS.XDMBandImageSharpen* dataBand;
                try
                {
                    dataBand = nativeMemory != null ? global::Module1.CopySharpenSettings(nativeMemory, null) : null;
                }
                catch
                {
                    global::Module1.delete(nativeMemory, 10768ul);
                    throw;
                }
                base.m_pBand = (Elnovex.XDL.RS.XDMBand*)dataBand;
                base.RegisterUnmanedObj();
                this.m_InputParam = null;
                this.m_pBandOutputR = null;
                this.m_pBandOutputG = null;
                this.m_pBandOutputB = null;
            }
            catch
            {
                base.Dispose(true);
                throw;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public bool SetInputParam(ref XBandParamImageSharpen param)
        {
            return BindInputParam(param, ref m_InputParam);
        }

        public XBandParamImageSharpen GetInputParam()
        {
            return this.m_InputParam;
        }

        public unsafe bool DoPCASharpenPreProcess(XThread thd)
        {
            bool flag = true;
            Elnovex.XDL.RS.XDMBand* pBand = this.m_pBand;
            // With no native band, the method returns false and calls nothing native.
            if (pBand == null)
            {
                return false;
            }
            if (thd != null)
            {
                // A thread supplies its native pointer through GetPercentThread. Without one, null
                // is passed, and in both cases the native result is compared with true.
                IntPtr percentThread = thd.GetPercentThread();
                Elnovex.XDL.RS.XDMBandImageSharpen* obj = (Elnovex.XDL.RS.XDMBandImageSharpen*)pBand;
                Elnovex.XDL.XThread* arg = (Elnovex.XDL.XThread*)percentThread.ToPointer();
                bool result = global::Module1.RunImageSharpen(obj, arg) == flag;
                // GC.KeepAlive holds this wrapper reachable until the native call has returned.
                System.GC.KeepAlive(this);
                return result;
            }
            bool result2 = global::Module1.RunImageSharpen((Elnovex.XDL.RS.XDMBandImageSharpen*)pBand, null) == flag;
            System.GC.KeepAlive(this);
            return result2;
        }
    }
}
