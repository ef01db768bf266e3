/*
 * Carries the settings for a band-math operation: a list of bands, three expression strings held
 * as IF, THEN and ELSE, a clip flag and a value to use when a division by zero occurs. The strings
 * are stored as given, with no parsing or null check here. The object is handed to
 * XDMBandMath.SetInputParam, and disposal only forwards to the base class.
 */
using System.Collections;
using System.Security;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Elnovex.NXDL.NCC;


namespace Elnovex.NXDL.NRS
{
    public class XBandParamMath : XBandParamBase
    {
        // Fields
        protected ArrayList m_BandList = new ArrayList();
        private string m_ExpressionIF;
        private string m_ExpressionELSE;
        private string m_ExpressionTHEN;
        private bool m_UseClip;
        /// <summary>
        /// Stays 0.0 until ValueForDivideByZero is set.
        /// </summary>
        private double m_ValueForDivideByZero;

        // Methods
        private void DisposeUnmanaged()
        {
        }

        private void DisposeManaged()
        {
        }

        // Properties
        public ArrayList ArrBandList
        {
            // There is no setter: the list created with the object is the only one. Callers fill
            // it through this getter, and it is never null.
            get
            {
                return this.m_BandList;
            }
        }

        public string ExpressionIF
        {
            get
            {
                return this.m_ExpressionIF;
            }
            set
            {
                this.m_ExpressionIF = value;
            }
        }

        public string ExpressionTHEN
        {
            get
            {
                return this.m_ExpressionTHEN;
            }
            set
            {
                this.m_ExpressionTHEN = value;
            }
        }

        public string ExpressionELSE
        {
            get
            {
                return this.m_ExpressionELSE;
            }
            set
            {
                this.m_ExpressionELSE = value;
            }
        }

        public bool UseClip
        {
            // U1 makes the bool one byte when marshalled, matching the attribute on the setter's
            // value.
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return this.m_UseClip;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                this.m_UseClip = value;
            }
        }

        public double ValueForDivideByZero
        {
            get
            {
                return this.m_ValueForDivideByZero;
            }
            set
            {
                this.m_ValueForDivideByZero = value;
            }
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
