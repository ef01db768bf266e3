/*
 * Converts a VMTI target between the managed XVTarget and the native target: CopyFrom reads the
 * native fields and arrays, and ToNative allocates a new native target and fills it. Each optional
 * part (bounding box, polygon, world position, objects) is carried only when its Set flag is on
 * and its data is present. The polygon is a flat array of x,y ints, and the first object is held
 * apart from the rest.
 */
using System.Collections.Generic;

namespace Elnovex.NXDL.NXVideo
{
    public partial class XVTarget
    {
        /// <summary>
        /// Takes the values of the native target.
        /// </summary>
        public unsafe void CopyFrom(XDL.VD.XVTarget* pTarget)
        {
            // Shape holds the native target's arrays: polygon, ontology IDs, confidences and
            // labels.
            XDL.VD.XVTarget.Shape shape = XDL.VD.XVTarget.Of(pTarget);
            m_nPTS = pTarget->PTS;
            m_nTimeStamp = pTarget->TimeStamp;
            m_nTargetID = pTarget->TargetID;
            m_pCentroid = new XVertex2i(pTarget->CentroidX, pTarget->CentroidY);
            m_bSetBB = pTarget->SetBB;
            m_pTopLeft = m_bSetBB ? new XVertex2i(pTarget->TopLeftX, pTarget->TopLeftY) : null;
            m_pBottomRight = m_bSetBB ? new XVertex2i(pTarget->BottomRightX, pTarget->BottomRightY) : null;
            m_bSetPolygon = pTarget->SetPolygon && shape.Polygon != null;
            m_pPolyPos = null;
            if (m_bSetPolygon)
            {
                // Flat x,y pairs: a length of 6 gives 3 vertices, and with a length of 7 the odd
                // trailing value is dropped.
                m_pPolyPos = new XVertex2i[shape.Polygon.Length / 2];
                for (int i = 0; i < m_pPolyPos.Length; i++)
                {
                    m_pPolyPos[i] = new XVertex2i(shape.Polygon[2 * i], shape.Polygon[2 * i + 1]);
                }
            }
            m_bSetPos = pTarget->SetPos;
            // The world position keeps latitude, longitude and height in x, y and z.
            m_pWorldPos = m_bSetPos ? new XVertex3d(pTarget->Lat, pTarget->Lon, pTarget->Height) : null;
            // An object flag with no ontology IDs reads as no object, so objs[0] below always
            // exists.
            m_bSetObject = pTarget->SetObject && shape.OntologyIDs != null && shape.OntologyIDs.Length > 0;
            m_pObject = null;
            m_pMoreObjs = null;
            if (m_bSetObject)
            {
                XVObject[] objs = new XVObject[shape.OntologyIDs.Length];
                for (int i = 0; i < objs.Length; i++)
                {
                    // Confidences and labels are read at the same index as the ontology IDs; a
                    // null label sets SetLabel false.
                    objs[i] = new XVObject { OntologyID = shape.OntologyIDs[i], Confidence = shape.Confidences[i], Label = shape.Labels[i], SetLabel = shape.Labels[i] != null };
                }
                m_pObject = objs[0];
                // Three objects give m_pObject = objs[0] and m_pMoreObjs = objs[1..2]; a single
                // object leaves m_pMoreObjs null.
                m_pMoreObjs = objs.Length > 1 ? new List<XVObject>(objs).GetRange(1, objs.Length - 1).ToArray() : null;
            }
        }

        /// <summary>
        /// A native target (native heap) with this target's values.
        /// </summary>
        internal unsafe XDL.VD.XVTarget* ToNative()
        {
            // Each call allocates a new native target, and nothing here frees it.
            XDL.VD.XVTarget* p = (XDL.VD.XVTarget*)Module1.@new((ulong)sizeof(XDL.VD.XVTarget));
            XDL.VD.XVTarget.Shape shape = XDL.VD.XVTarget.Of(p);
            p->PTS = m_nPTS;
            p->TimeStamp = m_nTimeStamp;
            p->TargetID = m_nTargetID;
            // A missing centroid is written as (-1, -1).
            p->CentroidX = m_pCentroid != null ? m_pCentroid.X : -1;
            p->CentroidY = m_pCentroid != null ? m_pCentroid.Y : -1;
            // The box flag is set only when both corners exist, so the corner reads below never
            // touch null.
            p->SetBB = m_bSetBB && m_pTopLeft != null && m_pBottomRight != null;
            if (p->SetBB)
            {
                p->TopLeftX = m_pTopLeft.X;
                p->TopLeftY = m_pTopLeft.Y;
                p->BottomRightX = m_pBottomRight.X;
                p->BottomRightY = m_pBottomRight.Y;
            }
            p->SetPolygon = m_bSetPolygon && m_pPolyPos != null;
            if (p->SetPolygon)
            {
                shape.Polygon = new int[2 * m_pPolyPos.Length];
                for (int i = 0; i < m_pPolyPos.Length; i++)
                {
                    shape.Polygon[2 * i] = m_pPolyPos[i].X;
                    shape.Polygon[2 * i + 1] = m_pPolyPos[i].Y;
                }
            }
            p->SetPos = m_bSetPos && m_pWorldPos != null;
            if (p->SetPos)
            {
                p->Lat = m_pWorldPos.x;
                p->Lon = m_pWorldPos.y;
                p->Height = m_pWorldPos.z;
            }
            List<XVObject> objs = new List<XVObject>();
            if (m_bSetObject && m_pObject != null)
            {
                objs.Add(m_pObject);
                objs.AddRange(m_pMoreObjs ?? new XVObject[0]);
            }
            // SetObject follows whether any object was gathered; the three arrays are written even
            // when empty.
            p->SetObject = objs.Count > 0;
            shape.OntologyIDs = objs.ConvertAll(o => o.OntologyID).ToArray();
            shape.Confidences = objs.ConvertAll(o => o.Confidence).ToArray();
            // A label whose SetLabel is false goes out as null, matching how CopyFrom reads a null
            // label back.
            shape.Labels = objs.ConvertAll(o => o.SetLabel ? o.Label : null).ToArray();
            return p;
        }
    }
}
