/*
 * Holds the settings for a tile merge (a transparent value, a flag for whether it applies, and a
 * list of bands); nothing here checks or uses them, and Dispose only passes its flag to the base
 * class.
 */
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Elnovex.NXDL.NRS
{
    /// <summary>
    /// Tile merge input; the band list is exposed read-only and starts empty.
    /// </summary>
    public class XBandParamTileMerge: XBandParamBase
    {
        /// <summary>
        /// Created with the object and never replaced, so every caller of ArrBandList gets this
        /// same instance and bands added through it stay here.
        /// </summary>
        private System.Collections.ArrayList m_BandList = new System.Collections.ArrayList();
        private double m_dTransparentValue;
        private bool m_bUseTransparent;
        
        public double TransparentValue
        {
            get
            {
                return m_dTransparentValue;
            }
            set
            {
                m_dTransparentValue=value;
            }
        }

        public bool UseTransparent
        {
            // MarshalAs U1 makes the bool cross into native code as a single byte, on both get and
            // set.
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return m_bUseTransparent;
            }
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            set
            {
                m_bUseTransparent=value;
            }
        }

        public System.Collections.ArrayList ArrBandList
        {
            get
            {
                return m_BandList;
            }
        }

        /// <summary>
        /// Both branches pass the same flag to XBandParamBase.Dispose, and the finally makes sure
        /// that call runs; this class frees nothing of its own.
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
