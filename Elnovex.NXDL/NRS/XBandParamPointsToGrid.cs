using System.Collections;

namespace Elnovex.NXDL.NRS
{
    /// <summary>
    /// Input for points to grid: the points (XVertex3d, z the value), and the grid's pixel sizes
    /// and the value of cells that no point falls in.
    /// </summary>
    public class XBandParamPointsToGrid : XBandParamBase
    {
        private readonly ArrayList m_arrPoint = new ArrayList();
        private double m_dPixelSizeX = 1.0;
        private double m_dPixelSizeY = 1.0;
        private double m_dBlankValue;

        public ArrayList ArrPoint
        {
            get
            {
                return m_arrPoint;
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
                m_dPixelSizeX = value;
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
                m_dPixelSizeY = value;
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
                m_dBlankValue = value;
            }
        }
    }
}
