using System;

namespace Elnovex.NXDL.NXVideo
{
    /// <summary>
    /// Holds information about a target entity.  The entity can be a point,
    /// a bounding box, or a polygon or a full 3D location.
    /// </summary>
    public partial class XVTarget
    {
        
        long m_nPTS;                    // video PTS
        ulong m_nTimeStamp;             // GMS absolute timestamp
        ulong m_nTargetID;              // id in the source video

        XVertex2i m_pCentroid;            // The center of position
        XVertex2i m_pTopLeft;             // BoundingBox position (top-left)
        XVertex2i m_pBottomRight;         // BoundingBox position (bottom-right)
        XVertex2i[] m_pPolyPos;           // Polygon position

        XVertex3d m_pWorldPos;            // Lat(lon):deg, Lon(lat):deg, H(hei):m

        XVObject m_pObject;               // attributes of object (object id, confidence, string label (optional})
        XVObject[] m_pMoreObjs;           // Multiple Objects

        Boolean m_bSetBB;               // has boundingbox
        Boolean m_bSetPolygon;          // has polygon
        Boolean m_bSetPos;              // has position (world) pos
        Boolean m_bSetObject;           // has object (object id, confidence, string label (optional})



        public long PTS
        {
            get
            {
                return m_nPTS;
            }
            set
            {
                m_nPTS = value;
            }
        }

        public ulong TimeStamp
        {
            get
            {
                return m_nTimeStamp;
            }
            set
            {
                m_nTimeStamp = value;
            }
        }

        public ulong TargetID
        {
            get
            {
                return m_nTargetID;
            }
            set
            {
                m_nTargetID = value;
            }
        }
        

        public XVertex2i Centroid
        {
            get
            {
                return m_pCentroid;
            }
            set
            {
                m_pCentroid = value;
            }
        }

        public XVertex2i TopLeft
        {
            get
            {
                return m_pTopLeft;
            }
            set
            {
                m_pTopLeft = value;
            }
        }

        public XVertex2i BottomRight
        {
            get
            {
                return m_pBottomRight;
            }
            set
            {
                m_pBottomRight = value;
            }
        }

        public XVertex2i[] Polygon
        {
            get
            {
                return m_pPolyPos;
            }
            set
            {
                m_pPolyPos = value;
            }
        }

        public XVertex3d Location
        {
            get
            {
                return m_pWorldPos;
            }
            set
            {
                m_pWorldPos = value;
            }
        }
        

        public XVObject Object
        {
            get
            {
                return m_pObject;
            }
            set
            {
                m_pObject = value;
            }
        }
        public XVObject[] MoreObjects
        {
            get
            {
                return m_pMoreObjs;
            }
            set
            {
                m_pMoreObjs = value;
            }
        }
        /// <summary>
        /// Setting this flag does not create corner points; TopLeft and BottomRight must be
        /// assigned as well.
        /// </summary>
        public Boolean SetBoundingBox
        {
            get
            {
                return m_bSetBB;
            }

            set
            {
                m_bSetBB = value;
            }
        }

        public Boolean SetPolygon
        {
            get
            {
                return m_bSetPolygon;
            }

            set
            {
                m_bSetPolygon = value;
            }
        }

        public Boolean SetLocation
        {
            get
            {
                return m_bSetPos;
            }

            set
            {
                m_bSetPos = value;
            }
        }

        public Boolean SetObject
        {
            get
            {
                return m_bSetObject;
            }

            set
            {
                m_bSetObject = value;
            }
        }

        public unsafe XVTarget(XDL.VD.XVTarget* pTarget)
        {
            // Int64.MinValue for PTS and UInt64.MaxValue for the timestamp mark values that have
            // not been set.
            m_nPTS = Int64.MinValue;
            m_nTimeStamp = UInt64.MaxValue;    
            m_nTargetID = 0;

            // (-1, -1) marks a missing centroid, since pixel positions are not negative.
            m_pCentroid = new XVertex2i(-1, -1);

            // Geometry stays null until assigned. The SetBoundingBox, SetPolygon, SetLocation and
            // SetObject flags say which parts hold real data, so check the flag before reading.
            m_pTopLeft = null;                 // BoundingBox position (top-left)
            m_pBottomRight = null;             // BoundingBox position (bottom-right)
            m_pPolyPos = null;                  // Polygon position

            m_pWorldPos = null;               // Lat(lon):deg, Lon(lat):deg, H(hei):m

            m_pObject = null;                  // object id, confidence, string label (optional})
            m_pMoreObjs = null;                // Multiple Objects

            m_bSetBB = false;                        // has boundingbox
            m_bSetPolygon = false;                   // has polygon
            m_bSetPos = false;                       // has position (world) pos
            m_bSetObject = false;                    // has object (object id, confidence, string label (optional})

            // A null native target leaves all the defaults above in place.
            if (null != pTarget)
            {
                this.CopyFrom(pTarget);
            }
        }

        public XVTarget()
        {
            m_nPTS = Int64.MinValue;
            m_nTimeStamp = UInt64.MaxValue;    
            m_nTargetID = 0;

            m_pCentroid = new XVertex2i(-1, -1);

            m_pTopLeft = null;                 // BoundingBox position (top-left)
            m_pBottomRight = null;             // BoundingBox position (bottom-right)
            m_pPolyPos = null;                  // Polygon position

            m_pWorldPos = null;               // Lat(lon):deg, Lon(lat):deg, H(hei):m

            m_pObject = null;                 // object id, confidence, string label (optional})
            m_pMoreObjs = null;                // Multiple Objects

            m_bSetBB = false;                        // has boundingbox
            m_bSetPolygon = false;                   // has polygon
            m_bSetPos = false;                       // has position (world) pos
            m_bSetObject = false;                    // has object (object id, confidence, string label (optional})
        }
    }

}
