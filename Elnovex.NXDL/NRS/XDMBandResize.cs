/*
 * Pairs a resize parameter object with a native resize band. XBandParamResize only stores a source
 * band, a corner pair, pixel sizes, output dimensions, a mode flag, a resample method and a blank
 * value, and none of its setters check ranges or consistency. XDMBandResize allocates and
 * registers its native band in the constructor and keeps the parameter object through
 * BindInputParam, so after construction m_InputParam changes only through SetInputParam.
 */
using Elnovex.XDL.RS;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;


namespace Elnovex.NXDL.NRS
{
    public class XBandParamResize : XBandParamBase
    {
        /// <summary>
        /// Holds only a managed reference; nothing in this class passes it to native code.
        /// </summary>
        private XDMBand m_SrcBand;
        /// <summary>
        /// ptLL and ptUR are public fields of the value type Point, so param.ptLL.X = 10 edits the
        /// stored corner in place; a property would hand back a copy, and that assignment would not
        /// compile.
        /// </summary>
        public Point ptLL;
        public Point ptUR;
        private double m_dPixelSizeX;
        private double m_dPixelSizeY;
        private int m_nXSize;
        private int m_nYSize;
        private bool m_bResizeBySize;
        private eResampleMethod m_eResampleMethod;
        private double m_dBlankValue;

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

        public double PixelSizeX
        {
            get
            {
                return m_dPixelSizeX;
            }
            set
            {
                m_dPixelSizeX=value;
            }
        }

        public double PixelSizeY
        {
            get
            {
                return m_dPixelSizeY;
            }
            set
            {
                m_dPixelSizeY=value;
            }
        }

        public int XSize
        {
            get
            {
                return m_nXSize;
            }
            set
            {
                m_nXSize=value;
            }
        }

        public int YSize
        {
            get
            {
                return m_nYSize;
            }
            set
            {
                m_nYSize=value;
            }
        }

        public bool ResizeBySize
        {
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return m_bResizeBySize;
            }
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                m_bResizeBySize=value;
            }
        }

        public eResampleMethod ResampleMethod
        {
            get
            {
                return m_eResampleMethod;
            }
            set
            {
                m_eResampleMethod=value;
            }
        }

        public double BlankValue
        {
            get
            {
                return m_dBlankValue;
            }
            set
            {
                m_dBlankValue=value;
            }
        }

        /// <summary>
        /// Passes the same flag to XBandParamBase.Dispose and releases nothing of its own, not even
        /// the source band reference.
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

    //* 영상 크기, 해상도 변경
    public class XDMBandResize : XDMBand
    {

        /// <summary>
        /// Set by SetInputParam.
        /// </summary>
        private XBandParamResize m_InputParam = null;

        public unsafe XDMBandResize()
        {
            bool bConstructed = false;
            try
            {
                // 9032 bytes are requested here, and the same count goes to Module1.delete if
                // CloneResize throws, so both numbers must change together.
                XDL.RS.XDMBandResize* pAlloc = (XDL.RS.XDMBandResize*)Module1.AllocateMemory(9032ul);
                XDL.RS.XDMBandResize* pBand = null;
                bool bCreated = false;
                try
                {
                    // A null allocation leaves pBand null, and construction still finishes with
                    // m_pBand null rather than throwing.
                    if (pAlloc != null)
                        pBand = Module1.CloneResize(pAlloc);
                    bCreated = true;
                }
                finally
                {
                    if (!bCreated)
                        Module1.delete(pAlloc, 9032ul);
                }

                m_pBand = (XDL.RS.XDMBand*)pBand;

                RegisterUnmanedObj();
                m_InputParam = null;
                bConstructed = true;
            }
            finally
            {
                // bConstructed is false here only when a step above threw; the base Dispose(true)
                // then runs before the exception propagates.
                if (!bConstructed)
                    base.Dispose(true);
            }
        }

        public bool SetInputParam(ref XBandParamResize param)
        {
            // The ref argument is only read and the caller's variable is never reassigned here;
            // m_InputParam is passed by reference for BindInputParam to fill.
            return BindInputParam(param, ref m_InputParam);
        }

        public unsafe XBandParamResize GetInputParam()
        {
            return this.m_InputParam;
        }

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
