/*
 * Wraps a native mask band together with a second native object, an XMask kept in m_pMask. The
 * constructor builds the two in order: first the band, stored in m_pBand and registered, then the
 * mask. Each is placed by a Module1 clone call into a freshly reserved block. Dispose calls
 * DisposeUnmanaged, and so Release, on both the disposing and the finalizer path before handing
 * over to the base class.
 */
using System;
using System.Security;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Elnovex.NXDL.NCC;


namespace Elnovex.NXDL.NRS
{
    public partial class XDMBandMask : XDMBand
    {
        // Fields
        private XBandParamMask m_InputParam;
        /// <summary>
        /// Assigned only in the constructor; null when the mask block could not be reserved.
        /// </summary>
        private unsafe Elnovex.XDL.RS.XMask* m_pMask;

        // Methods
        public unsafe XDMBandMask()
        {
            Elnovex.XDL.RS.XMask* maskPtr;
            bool flag = false;
            try
            {
                // 0x23c0 must match the size passed to delete below.
                Elnovex.XDL.RS.XDMBandMask* objPtr = (Elnovex.XDL.RS.XDMBandMask*)Module1.AllocateMemory(0x23c0);
                bool flag2 = false;
                Elnovex.XDL.RS.XDMBandMask* maskPtr3 = null;
                try
                {
                    if (objPtr != null)
                    {
                        maskPtr3 = Module1.CloneBandMask(objPtr);
                        flag2 = true;
                    }
                    else
                    {
                        maskPtr3 = null;
                        flag2 = true;
                    }
                }
                finally
                {
                    if (!flag2)
                    {
                        Module1.delete((void*) objPtr, 0x23c0);
                    }
                }
                this.m_pBand = (Elnovex.XDL.RS.XDMBand*) maskPtr3;
                // The band is registered before the mask is built. If the mask step throws, the
                // outer finally's base.Dispose(true) still finds the band in place.
                this.RegisterUnmanedObj();
                // 0x98 must match the size passed to delete below. As with the band, the block is
                // freed only when CloneMask throws.
                Elnovex.XDL.RS.XMask* ptr = (Elnovex.XDL.RS.XMask*)Module1.AllocateMemory(0x98);
                bool flag3 = false;
                try
                {
                    if (ptr != null)
                    {
                        maskPtr = Module1.CloneMask(ptr);
                        flag3 = true;
                    }
                    else
                    {
                        maskPtr = null;
                        flag3 = true;
                    }
                }
                finally
                {
                    if (!flag3)
                    {
                        Module1.delete((void*) ptr, 0x98);
                    }
                }
                this.m_pMask = maskPtr;
                // Keeps this object reachable until both native pointers are stored.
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

        private void DisposeUnmanaged()
        {
            this.Release();
        }

        public bool SetInputParam(ref XBandParamMask param)
        {
            return BindInputParam(param, ref m_InputParam);
        }

        public XBandParamMask GetInputParam()
        {
            return this.m_InputParam;
        }

        /// <summary>
        /// Unlike the other band wrappers here, both branches call DisposeUnmanaged. Release
        /// therefore runs whether disposal comes from Dispose() or from finalization.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.DisposeUnmanaged();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    this.DisposeUnmanaged();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }
}
