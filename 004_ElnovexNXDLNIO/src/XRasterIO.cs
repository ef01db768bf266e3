using Elnovex.NXDL.NCC;
using Elnovex.NXDL.NCM;
using Elnovex.NXDL.NDB;
using Elnovex.NXDL.NMP;
using Elnovex.NXDL.NRS;
using Elnovex.NXDL.NVC;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace Elnovex.NXDL.NIO
{
    public partial class XRasterIO : IDisposable
    {
        public XRasterIO()
        {
        }

        private void ReleaseManaged()
        {
        }

        private void ReleaseUnmanaged()
        {
        }
        public XRSLoadFile LoadFile(string strFileName, out string strError, bool bCalcStatistics, eIOCreateXLDMode CreateXLD)
        {
            return this.LoadFile(strFileName, out strError, bCalcStatistics, CreateXLD, false);
        }

        public XRSLoadFile LoadFile(string strFileKey, string strFileName, out string strError, bool bCalcStatistics, eIOCreateXLDMode CreateXLD)
        {
            return this.LoadFile(strFileKey, strFileName, out strError, bCalcStatistics, CreateXLD, false);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            // Only one release path runs per call: explicit disposal (true) runs the managed
            // release alone, and the unmanaged release runs only when disposing is false.
            if (disposing)
            {
                this.ReleaseManaged();
            }
            else
            {
                this.ReleaseUnmanaged();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Once disposed explicitly, finalization is suppressed, so Dispose(false) is not
            // reached that way afterwards.
            GC.SuppressFinalize(this);
        }
    }

    public partial class XVectorIO : IDisposable
    {
        public unsafe XVectorIO()
        {
            Module1.dun();
        }

        private void ReleaseManaged()
        {
        }

        private void ReleaseUnmanaged()
        {
        }

        public XvcBase LoadFile(string strFileName, out string strError, ref XSpatialReference pInSR)
        {
            // The extra out value is discarded here; callers that need it use the fuller overload.
            bool flag;
            return this.LoadFile(strFileName, out strError, ref pInSR, out flag, true);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool disposing)
        {
            // As in XRasterIO, true runs only the managed release and false only the unmanaged
            // one.
            if (disposing)
            {
                this.ReleaseManaged();
            }
            else
            {
                this.ReleaseUnmanaged();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
