/*
 * Wraps a native land-cover-to-GIS band. The constructor reserves a native block, has
 * Module1.CloneLandCover build the object in it, stores the result in m_pBand and registers it. It
 * calls base.Dispose(true) if any step throws. SetInputParam hands its parameter and the
 * m_InputParam field to BindInputParam, and GetInputParam returns the field.
 */
using System.Security;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Elnovex.NXDL.NCC;


namespace Elnovex.NXDL.NRS
{
    public class XDMBandLandCover2GIS : XDMBand
    {
        // Fields
        private XBandParamLandCover2GIS m_InputParam;

        // Methods
        public unsafe XDMBandLandCover2GIS()
        {
            bool flag = false;
            try
            {
                // 0x2a80 must match the size passed to delete below.
                Elnovex.XDL.RS.XDMBandLandCover2GIS* objPtr = (Elnovex.XDL.RS.XDMBandLandCover2GIS*)Module1.AllocateMemory(0x2a80);
                bool flag2 = false;
                Elnovex.XDL.RS.XDMBandLandCover2GIS* pBand = null;
                // flag2 is set on both branches, so delete runs only when CloneLandCover throws. A
                // null allocation leaves pBand, and therefore m_pBand, null.
                try
                {
                    if (objPtr != null)
                    {
                        pBand = Module1.CloneLandCover(objPtr);
                        flag2 = true;
                    }
                    else
                    {
                        pBand = null;
                        flag2 = true;
                    }
                }
                finally
                {
                    if (!flag2)
                    {
                        Module1.delete((void*) objPtr, 0x2a80);
                    }
                }
                this.m_pBand = (Elnovex.XDL.RS.XDMBand*) pBand;
                this.RegisterUnmanedObj();
                // m_InputParam is not assigned in this constructor and keeps its default null.
                flag = true;
            }
            finally
            {
                // Reached with flag false only when a step above threw, so the base class can
                // release what was already set up.
                if (!flag)
                {
                    base.Dispose(true);
                }
            }
        }

        private void DisposeUnmanaged()
        {
        }

        private void DisposeManaged()
        {
        }

        public bool SetInputParam(ref XBandParamLandCover2GIS param)
        {
            return BindInputParam(param, ref m_InputParam);
        }

        /// <summary>
        /// The parameters last given to SetInputParam, null before.
        /// </summary>
        public XBandParamLandCover2GIS GetInputParam()
        {
            return this.m_InputParam;
        }

        /// <summary>
        /// The base Dispose runs in finally with the same flag even if the empty hook throws.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                try
                {
                    this.DisposeManaged();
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
