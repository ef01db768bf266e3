/*
 * Wraps a native band-math band. The constructor reserves a native block, has Module1.CloneMath
 * build the object in it, stores the result in m_pBand and registers it. It calls
 * base.Dispose(true) if any step throws. SetInputParam hands its parameter and m_InputParam to
 * BindInputParam, and GetInputParam returns m_InputParam.
 */
using System.Security;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Elnovex.NXDL.NCC;


namespace Elnovex.NXDL.NRS
{
    public class XDMBandMath : XDMBand
    {
        // Fields
        private XBandParamMath m_InputParam;

        // Methods
        public unsafe XDMBandMath()
        {
            bool flag = false;
            try
            {
                // 0x2440 must match the size passed to delete below.
                Elnovex.XDL.RS.XDMBandMath* objPtr = (Elnovex.XDL.RS.XDMBandMath*)Module1.AllocateMemory(0x2440);
                bool flag2 = false;
                Elnovex.XDL.RS.XDMBandMath* mathPtr2 = null;
                // flag2 is set on both branches, so delete runs only when CloneMath throws. A null
                // allocation leaves m_pBand null.
                try
                {
                    if (objPtr != null)
                    {
                        mathPtr2 = Module1.CloneMath(objPtr);
                        flag2 = true;
                    }
                    else
                    {
                        mathPtr2 = null;
                        flag2 = true;
                    }
                }
                finally
                {
                    if (!flag2)
                    {
                        Module1.delete((void*) objPtr, 0x2440);
                    }
                }
                this.m_pBand = (Elnovex.XDL.RS.XDMBand*) mathPtr2;
                this.RegisterUnmanedObj();
                flag = true;
            }
            finally
            {
                // Reached with flag false only when a step above threw.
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

        /// <summary>
        /// param is taken by ref but not reassigned here; the result comes from BindInputParam.
        /// </summary>
        public bool SetInputParam(ref XBandParamMath param)
        {
            return BindInputParam(param, ref m_InputParam);
        }

        /// <summary>
        /// The parameters last given to SetInputParam, null before.
        /// </summary>
        public XBandParamMath GetInputParam()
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
