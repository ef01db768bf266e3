/*
 * Describes one band's placement in a mosaic: the source band, an X and Y offset, and a
 * transparent value. It is a plain holder. Dispose(bool) is empty, so disposing an instance
 * releases nothing, not even the referenced SrcBand.
 */
using System;
using System.Security;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Elnovex.NXDL.NCC;


namespace Elnovex.NXDL.NRS
{
    public class XMosaicBandInfo : IDisposable
    {
        // Fields
        private XDMBand m_SrcBand;
        private double m_offsetX;
        private double m_offsetY;
        private double m_TransparentValue;

        // Methods
        public XMosaicBandInfo()
        {
            this.m_SrcBand = null;
            this.m_offsetX = 0.0;
            this.m_offsetY = 0.0;
            // 1.7e+308 is the default. It is close to, but not equal to, double.MaxValue, so a
            // test against the default must use this exact value.
            this.m_TransparentValue = 1.7e+308;
        }

        // Properties
        public XDMBand SrcBand
        {
            get
            {
                return this.m_SrcBand;
            }
            set
            {
                this.m_SrcBand = value;
            }
        }

        public double offsetX
        {
            get
            {
                return this.m_offsetX;
            }
            set
            {
                this.m_offsetX = value;
            }
        }

        public double offsetY
        {
            get
            {
                return this.m_offsetY;
            }
            set
            {
                this.m_offsetY = value;
            }
        }

        public double TransparentValue
        {
            get
            {
                return this.m_TransparentValue;
            }
            set
            {
                this.m_TransparentValue = value;
            }
        }

        /// <summary>
        /// Empty, so the public Dispose only suppresses finalization; a derived class can override
        /// it to free its own resources.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }

        /// <summary>
        /// XDL 객체 자원을 해제하고 GC 정리 호출에서 제외합니다.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
