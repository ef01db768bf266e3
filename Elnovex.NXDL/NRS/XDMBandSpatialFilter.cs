/*
 * Holds spatial-filter settings and wraps a native spatial-filter operator. The wrapper's
 * constructor allocates a native block, passes it to CloneSpatialFilter, stores the returned
 * pointer as the base band pointer and registers it. Failures at either stage are cleaned up by
 * nested finally blocks. Settings reach the base's BindInputParam through SetInputParam and are
 * read back with GetInputParam. Every Dispose only forwards its flag to the base.
 */
using Elnovex.XDL.RS;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NRS
{
    /// <summary>
    /// Input settings for spatial filtering; ParamValue1 to ParamValue4 carry method-specific
    /// values.
    /// </summary>
    public class XBandParamSpatialFilter: XBandParamBase
    {
        /// <summary>
        /// Held by reference; the setter neither copies nor checks it.
        /// </summary>
        private XDMBand m_SrcBand;
        /// <summary>
        /// When unset, it holds the enum's zero value, since no constructor here assigns a default
        /// method.
        /// </summary>
        private eSpatialFilterMethod m_eFilterMethod;
        /// <summary>
        /// Stored as given; nothing here checks it against the kernel matrix.
        /// </summary>
        private int m_nKernelSize;
        /// <summary>
        /// Kernel values for the filter; it may be null because nothing assigns a default.
        /// </summary>
        private XMatREAL64 m_KernelValue;
        /// <summary>
        /// All four values start at 0.0 and are stored without checks, whatever FilterMethod is set
        /// to.
        /// </summary>
        private double m_dParamValue1;
        private double m_dParamValue2;
        private double m_dParamValue3;
        private double m_dParamValue4;
        
        public XDMBand SrcBand
        {
            get
            {
                return m_SrcBand;
            }
            set
            {
                m_SrcBand=value;
            }
        }

        public eSpatialFilterMethod FilterMethod
        {
            get
            {
                return m_eFilterMethod;
            }
            set
            {
                m_eFilterMethod=value;
            }
        }

        public int KernelSize
        {
            get
            {
                return m_nKernelSize;
            }
            set
            {
                m_nKernelSize=value;
            }
        }

        public XMatREAL64 KernelValue
        {
            get
            {
                return m_KernelValue;
            }
            set
            {
                m_KernelValue=value;
            }
        }

        public double ParamValue1
        {
            get
            {
                return m_dParamValue1;
            }
            set
            {
                m_dParamValue1=value;
            }
        }

        public double ParamValue2
        {
            get
            {
                return m_dParamValue2;
            }
            set
            {
                m_dParamValue2=value;
            }
        }

        public double ParamValue3
        {
            get
            {
                return m_dParamValue3;
            }
            set
            {
                m_dParamValue3=value;
            }
        }

        public double ParamValue4
        {
            get
            {
                return m_dParamValue4;
            }
            set
            {
                m_dParamValue4=value;
            }
        }

        /// <summary>
        /// The try blocks are empty, so each branch amounts to calling the base with the flag it
        /// received.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool bDispose)
        {
            if (bDispose)
            {
                try
                {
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
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }

    //* 영상 필터링
    public class XDMBandSpatialFilter : XDMBand
    {

        /// <summary>
        /// Set by SetInputParam.
        /// </summary>
        private XBandParamSpatialFilter m_InputParam = null;

        /// <summary>
        /// bCreated covers only the clone: if CloneSpatialFilter throws, the raw block is freed
        /// with the same byte count. bConstructed covers the steps after that, so a throw while
        /// assigning or registering the pointer disposes the base rather than freeing raw memory.
        /// </summary>
        public unsafe XDMBandSpatialFilter()
        {
            bool bConstructed = false;
            try
            {
                // Size must match the one given to delete below.
                XDL.RS.XDMBandSpatialFilter* pAlloc = (XDL.RS.XDMBandSpatialFilter*)Module1.AllocateMemory(9192ul);
                // Starts null, so a null allocation skips the clone and leaves the band pointer
                // null.
                XDL.RS.XDMBandSpatialFilter* pBand = null;
                bool bCreated = false;
                try
                {
                    if (pAlloc != null)
                        pBand = Module1.CloneSpatialFilter(pAlloc);
                    // Set after the clone returns; only a thrown clone leaves this false and frees
                    // the allocation.
                    bCreated = true;
                }
                finally
                {
                    if (!bCreated)
                        Module1.delete(pAlloc, 9192ul);
                }
                // Assigned before RegisterUnmanedObj so the base registers this pointer, which is
                // null when allocation failed.
                m_pBand = (XDL.RS.XDMBand*)pBand;
                RegisterUnmanedObj();

                // Clears the stored settings after registration. GetInputParam returns null until
                // the field is assigned through SetInputParam.
                m_InputParam = null;
                bConstructed = true;
            }
            finally
            {
                // Tears down the base if construction failed after allocation.
                if (!bConstructed)
                    base.Dispose(true);
            }
        }

        /// <summary>
        /// param is only read; the field is passed by reference, so any value the base assigns
        /// while binding stays here. The base's result is returned unchanged.
        /// </summary>
        public bool SetInputParam(ref XBandParamSpatialFilter param)
        {
            return BindInputParam(param, ref m_InputParam);
        }

        /// <summary>
        /// Returns the stored field as it is, with no copy made.
        /// </summary>
        public unsafe XBandParamSpatialFilter GetInputParam()
        {
            return this.m_InputParam;
        }

        /// <summary>
        /// Both branches reduce to base.Dispose with the received flag.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool bDispose)
        {
            if (bDispose)
            {
                try
                {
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
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }
    }

}
