using Elnovex.NXDL.NCC;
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
            return this.LoadFile(null, strFileName, out strError, bCalcStatistics, CreateXLD);
        }

        /// <summary>
        /// strFileKey names the file's format ("GTiff", "TIFF", "XDM"), or is null to take it
        /// from the file. Null, with strError set, when the file is missing or unreadable.
        /// </summary>
        public unsafe XRSLoadFile LoadFile(string strFileKey, string strFileName, out string strError, bool bCalcStatistics, eIOCreateXLDMode CreateXLD)
        {
            strError = string.Empty;
            Elnovex.XDL.RS.XRSFile* pFile = Module1.LoadRsFile(strFileKey, strFileName, ref strError, bCalcStatistics, (int)CreateXLD);
            return (pFile == null) ? null : new XRSLoadFile(new IntPtr((void*)pFile));
        }

        /// <summary>
        /// Writes the bands bound to saveFile, with their rectangle, spatial reference, SAR
        /// parameters and orbit, to strFileName in the format strFormatKey names ("GTiff",
        /// "TIFF", "XDM"). thd, when given, gets the percent done. False, with strError set, on
        /// failure.
        /// </summary>
        public unsafe bool Export(ref XRSSaveFile saveFile, string strFileName, string strFormatKey, out string strError, XThread thd)
        {
            strError = string.Empty;
            if (saveFile == null || saveFile.m_pXRSFile == null)
            {
                strError = "There is no file to export.";
                return false;
            }
            Elnovex.XDL.XThread* pThread = (thd == null) ? null : (Elnovex.XDL.XThread*)thd.GetPercentThread().ToPointer();
            return Module1.ExportRsFile(saveFile.m_pXRSFile, strFileName, strFormatKey, ref strError, pThread);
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
            Module1.InitVectorIO();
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
