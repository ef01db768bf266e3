/*
 * Wraps a native index-transform band. The constructor reserves a native block, has
 * Module1.CloneIndexTrans build the object in it, stores the result in the base class's m_pBand
 * and registers it. If any step throws, base.Dispose(true) undoes the partly built object.
 * SetInputParam passes its parameter and the m_InputParam field to BindInputParam, and
 * GetInputParam returns that field.
 */
using System.Security;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Elnovex.NXDL.NCC;


namespace Elnovex.NXDL.NRS
{
    public class XDMBandIndexTransform : XDMBand
    {
        // Fields
        private XBandParamIndexTransform m_InputParam;

        // Methods
        public unsafe XDMBandIndexTransform()
        {
            bool flag = false;
            try
            {
                // The same 0x24f0 size goes to delete in the finally below, so the two values must
                // change together.
                Elnovex.XDL.RS.XDMBandIndexTrans* objPtr = (Elnovex.XDL.RS.XDMBandIndexTrans*)Module1.AllocateMemory(0x24f0);
                bool flag2 = false;
                Elnovex.XDL.RS.XDMBandIndexTrans* trans2 = null;
                // flag2 is set on both branches, so the block is freed only when CloneIndexTrans
                // throws. When allocation returns null, trans2 stays null and so does m_pBand.
                try
                {
                    if (objPtr != null)
                    {
                        trans2 = Module1.CloneIndexTrans(objPtr);
                        flag2 = true;
                    }
                    else
                    {
                        trans2 = null;
                        flag2 = true;
                    }
                }
                finally
                {
                    if (!flag2)
                    {
                        Module1.delete((void*) objPtr, 0x24f0);
                    }
                }
                this.m_pBand = (Elnovex.XDL.RS.XDMBand*) trans2;
                this.RegisterUnmanedObj();
                this.m_InputParam = null;
                flag = true;
            }
            finally
            {
                // flag is still false only if something above threw.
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
        public bool SetInputParam(ref XBandParamIndexTransform param)
        {
            return BindInputParam(param, ref m_InputParam);
        }

        /// <summary>
        /// The parameters last given to SetInputParam, null before.
        /// </summary>
        public XBandParamIndexTransform GetInputParam()
        {
            return this.m_InputParam;
        }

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
