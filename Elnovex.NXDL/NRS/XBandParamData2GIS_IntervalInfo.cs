/*
 * Holds one named interval: an integer id, a lower and an upper double bound, and a color. The
 * constructor sets all of them, and the properties can replace any of them afterward. Dispose
 * releases nothing; it only calls the overridable Dispose(bool) and stops finalization.
 */
using System;
using System.Drawing;

namespace Elnovex.NXDL.NRS
{
    public class XBandParamData2GIS_IntervalInfo : IDisposable
    {
        //----------------------
        // Constructors
        //----------------------

        public XBandParamData2GIS_IntervalInfo( int id, double min, double max, Color cr, string name )
        {
            // Values are stored as given; nothing ties min to max, so a range such as 5 to 2 is
            // kept unchanged.
            m_id = id;
            m_min = min;
            m_max = max;
            m_gisColor = cr;
            m_name = name;
        }

        //----------------------
        // Properties
        //----------------------

        public int ID
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public double Min
        {
            get { return m_min; }
            set { m_min = value; }
        }

        public double Max
        {
            get { return m_max; }
            set { m_max = value; }
        }

        public Color GISColor
        {
            get { return m_gisColor; }
            set { m_gisColor = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        //--------------
        // IDispose
        //--------------
        protected virtual void Dispose( bool disposing )
        {
            // Both branches are empty, so after Dispose every field, including the name and color,
            // stays readable.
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
            // Keeps the object reachable until both calls above have returned.
            GC.KeepAlive( this );
        }

        //--------------
        // Fields
        //--------------
        private int     m_id;
        private double  m_min;
        private double  m_max;
        private Color   m_gisColor;
        /// <summary>
        /// May be null, since nothing here checks the name passed in.
        /// </summary>
        private string m_name;
    }
}
