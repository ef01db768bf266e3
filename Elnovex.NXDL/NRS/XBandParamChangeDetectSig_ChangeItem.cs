using System;
using System.Drawing;

namespace Elnovex.NXDL.NRS
{
    /// <summary>
    /// One change-detection class transition. Codes are ushort, so 0 to 65535; any pair is
    /// accepted, including equal codes.
    /// </summary>
    public class XBandParamChangeDetectSig_ChangeItem : IDisposable
    {
        //----------------------
        // Constructors
        //----------------------

        public XBandParamChangeDetectSig_ChangeItem( ushort idFrom, ushort idTo, Color cr )
        {
            m_idFrom = idFrom;
            m_idTo = idTo;
            m_itemColor  = cr;
        }


        //----------------------
        // Properties
        //----------------------
        public ushort IDFrom
        {
            get { return m_idFrom; }
            set { m_idFrom = value; }
        }

        public ushort IDTo
        {
            get { return m_idTo; }
            set { m_idTo = value; }
        }

        public Color ItemColor
        {
            get { return m_itemColor; }
            set { m_itemColor = value; }
        }

        //--------------
        // IDispose
        //--------------
        protected virtual void Dispose( bool disposing )
        {
            // disposing is true only when called through Dispose(); neither branch releases
            // anything yet.
            if ( disposing )
            {
                // Dispose managed resources.
            }

            // Dispose unmanaged resources
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose( )
        {
            // Do not change this code. Put clean-up code in Dispose(bool disposing) above.
            Dispose( true );
            GC.SuppressFinalize( this );
            // Keeps this instance reachable until SuppressFinalize has run, so a finalizer in a
            // derived class cannot start mid-Dispose.
            GC.KeepAlive( this );
        }

        //--------------
        // Fields
        //--------------
        private ushort  m_idFrom;
        private ushort  m_idTo;
        private Color   m_itemColor;
    }
}
