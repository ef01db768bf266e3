/*
 * Keeps a polyline annotation as a list of 3D vertices behind a WPF Polyline shape, and edits that
 * list through add, insert, set and remove calls. Move, scale, rotate and normalize operations
 * change the vertex objects in place and then call CalcRange. CalcRange recomputes the axis
 * extents and then the four bound corners, which follow the current rotation angle. Hit testing
 * uses those bounds as a quick reject before the exact polyline test, and then checks the rotate
 * and scale handles. Save and load write the vertices as a list of "x,y,z" text nodes under a
 * Vertices element.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using System.Linq;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    public class NanPolyline : NanObj
    {
        private bool _disposed = false;

        /// <summary>
        /// Geometry methods change these vertex objects in place, so anything holding a vertex
        /// returned by MoveVertex sees later edits.
        /// </summary>
        internal List<XVertex3d> Vertices = new List<XVertex3d>();

        public NanPolyline()
        {
            _type = eAnnType.Polyline;
            _name = "Polyline";

            // The tag stores a back-reference to this annotation, so code that only has the WPF
            // shape can reach its owner. It is set after Initialize has received the shape.
            ShapeObj = new Polyline();

            this.Initialize(ShapeObj);

            NShapeTag tag = new NShapeTag();
            tag.parent = this;
            ShapeObj.Tag = tag;

            //shapeobj에 부모 정보를 보관..

            SetIsDrawFill(false);
            SetScalable(true);
        }

        protected override void Dispose(bool disposing)
        {
            if (_disposed == false)
            {
                _disposed = true;
            }

            base.Dispose(disposing);
        }

        protected override NanObj CreateClone()
        {
            return new NanPolyline();
        }

        public override object Clone()
        {
            // AddVertex builds a new XVertex3d from each coordinate triple, so the clone's
            // vertices are separate objects from this instance's vertices.
            NanPolyline obj = (NanPolyline)base.Clone();

            for (int i = 0; i < Vertices.Count; i++)
            {
                obj.AddVertex(Vertices[i]);
            }

            return obj;
        }

        public void AddVertex(XVertex3d vt)
        {
            if (vt == null) return;

            AddVertex(vt.x, vt.y, vt.z);
        }

        public void AddVertex(double x, double y, double z)
        {
            Vertices.Add(new XVertex3d(x, y, z));
        }

        public void InsertVertex(int nIndex, XVertex3d vt)
        {
            InsertVertex(nIndex, vt.x, vt.y, vt.z);
        }

        public void InsertVertex(int nIndex, double x, double y, double z)
        {
            // An index equal to Count is accepted and appends at the end. Any other index outside
            // the list is silently ignored.
            if ((nIndex < 0) || (nIndex > Vertices.Count)) return;

            Vertices.Insert(nIndex, new XVertex3d(x, y, z));
        }

        public void SetVertex(int nIndex, XVertex3d vt)
        {
            if (vt == null) return;

            SetVertex(nIndex, vt.x, vt.y, vt.z);
        }

        public void SetVertex(int nIndex, double x, double y, double z)
        {
            // Coordinates are written into the existing vertex object rather than replacing it, so
            // references held elsewhere follow the change.
            if ((nIndex < 0) || (nIndex >= Vertices.Count)) return;

            Vertices[nIndex].x = x;
            Vertices[nIndex].y = y;
            Vertices[nIndex].z = z;
        }

        public void RemoveVertexAt(int nIndex)
        {
            if ((nIndex < 0) || (nIndex >= Vertices.Count)) return;

            Vertices.RemoveAt(nIndex);
        }

        public void RemoveVertexAll()
        {
            for (int i = Vertices.Count - 1; i >= 0; i--)
            {
                RemoveVertexAt(i);
            }

            Vertices.Clear();
        }

        /// <summary>
        /// 저장되어 있는 Vertex 개수..
        /// </summary>
        /// <returns></returns>
        public int GetVertexCount()
        {
            return (Vertices.Count);
        }

        #region //Geometry

        internal override void MoveObject(double dx, double dy, double dz = 0, int hitIndex = -1)
        {
            // Only x and y are shifted, and a zero move skips the CalcRange call.
            if (dx == 0 && dy == 0) return;

            for (int i = 0; i < Vertices.Count; i++)
            {
                var vt = Vertices[i];
                if (vt == null) continue;

                vt.x += dx;
                vt.y += dy;
            }

            CalcRange();
        }

        internal override XVertex3d MoveVertex(int nIndex, double dx, double dy, double dz = 0)
        {
            // Returns the live stored vertex after the shift, or null when the index is outside
            // the list.
            if ((nIndex < 0) || (nIndex >= Vertices.Count)) return null;

            var vt = Vertices[nIndex];

            vt.x += dx;
            vt.y += dy;

            CalcRange();

            return vt;
        }

        internal override void MoveScale(int nFlag, double dx, double dy, double dz = 0.0, double cx = 0, double cy = 0, double cz = 0.0, bool setCenter = false, bool isSame = false)
        {
            if (!IsScalable) return;

            if (dx == 0 && dy == 0) return;

            XVertex3d vOriginCenter = new XVertex3d(0, 0, 0);
            // GetMoveScaleFactor returns the per-axis scale and also fills vOriginCenter, the
            // fixed point that the scaling is measured from.
            XVertex3d vScale = GetMoveScaleFactor(out vOriginCenter, nFlag, dx, dy, dz, cx, cy, cz, setCenter);

            if (vScale == null) return;

            if (vScale == new XVertex3d(1, 1, 1)) return;  //Scale factor 가 1,1,1 이면 skip...

            // ChangeScale receives vScale by reference and may adjust it, for example to one
            // common ratio when isSame is set.
            ChangeScale(ref vScale, isSame);

            // Without an explicit center, the rotation pivot becomes the midpoint of the axis
            // extents, for example MinX 2 and MaxX 8 give cx 5.
            if (!setCenter)
            {
                cx = (MinX + MaxX) / 2;
                cy = (MinY + MaxY) / 2;
            }

            foreach (var vt in Vertices)
            {
                if (vt != null)
                {
                    // Each vertex is unrotated into the shape's own axes, scaled relative to
                    // vOriginCenter, moved back and rotated again. For example, with no rotation,
                    // origin (0,0) and scale (2,2), the vertex (3,1) becomes (6,2).
                    XVertex3d vRaw = Nan.RotatePoint(vt, cx, cy, -RotateAngle) - vOriginCenter;

                    vRaw.x *= vScale.x;
                    vRaw.y *= vScale.y;
                    vRaw.z *= vScale.z;

                    XVertex3d vResult = Nan.RotatePoint(vRaw + vOriginCenter, cx, cy, RotateAngle);

                    vt.x = vResult.x;
                    vt.y = vResult.y;
                    vt.z = vResult.z;
                }

            }

            CalcRange();
        }

        internal override void MoveScale(XVertex3d vBasePoint, double scaleX, double scaleY, bool isSameRatio = false, int nFlag = -1, double dx = 0, double dy = 0, bool isInGroup = false)
        {
            // isInGroup lets group scaling go ahead even when this object is not scalable by
            // itself.
            if (!IsScalable && !isInGroup) return;

            if (vBasePoint == null || (scaleX == 1 && scaleY == 1)) return;

            ChangeScale(ref scaleX, ref scaleY, isSameRatio);

            double cx = (MinX + MaxX) / 2;
            double cy = (MinY + MaxY) / 2;

            foreach (var vt in Vertices)
            {
                if (vt != null)
                {
                    XVertex3d result = Nan.CalcScalingVertex(vt, vBasePoint, scaleX, scaleY, cx, cy, RotateAngle);

                    //Vertex 저장...
                    vt.x = result.x;
                    vt.y = result.y;
                    vt.z = result.z;                    
                }
            }

            CalcRange();
        }

        internal override void MoveScaleInGroup(XVertex3d vBasePoint, double scaleX, double scaleY, double changeCx, double changeCy, bool isSameRatio = false)
        {
            MoveScale(vBasePoint, scaleX, scaleY, isSameRatio, -1, 0d, 0d, true);

            // After scaling, the shape is translated so that its bound center lands on the center
            // the group asked for. For example, a bound center of (5,5) with changeCx 8 and
            // changeCy 4 gives a move of (3,-1).
            double diffx = changeCx - (this.Bound.Min(t => t.x) + this.Bound.Max(t => t.x)) / 2;
            double diffy = changeCy - (this.Bound.Min(t => t.y) + this.Bound.Max(t => t.y)) / 2;

            MoveObject(diffx, diffy);
        }

        internal override void MoveScaleInGroup(double sfx0, double sfx1, double sfy0, double sfy1)
        {
            double obj_sfx0, obj_sfx1, obj_sfy0, obj_sfy1, obj_changedCx, obj_changedCy;

            CalcObjectScale(sfx0, sfx1, sfy0, sfy1, out obj_sfx0, out obj_sfx1, out obj_sfy0, out obj_sfy1, out obj_changedCx, out obj_changedCy);

            // The pivot is the midpoint of the current bound corners, taken before the scale is
            // applied.
            double cx = (_bound.Min(t => t.x) + _bound.Max(t => t.x)) / 2;
            double cy = (_bound.Min(t => t.y) + _bound.Max(t => t.y)) / 2;

            ApplyScale(obj_sfx0, obj_sfx1, obj_sfy0, obj_sfy1, cx, cy, obj_changedCx, obj_changedCy);
        }

        internal void ApplyScale(double obj_sfx0,double obj_sfx1, double obj_sfy0, double obj_sfy1, double cx, double cy, double obj_changedCx, double obj_changedCy)
        {            
            XVertex3d result = null;
            foreach (var vt in Vertices)
            {
                // Both 0 and 360 count as no rotation, so the unrotate and rerotate steps are
                // skipped and the vertex is only copied.
                if (this.RotateAngle != 0 && this.RotateAngle != 360)
                {
                    result = Nan.RotatePoint(vt, cx, cy, -this.RotateAngle);
                }
                else
                {
                    result = new XVertex3d(vt);
                }

                // Linear map from the group's scale factors: x 10 with sfx1 2 and sfx0 5 gives 25.
                result.x = result.x * obj_sfx1 + obj_sfx0;
                result.y = result.y * obj_sfy1 + obj_sfy0;

                if (this.RotateAngle != 0 && this.RotateAngle != 360)
                {
                    // The rerotation pivots on the object's new center, not the old cx and cy, so
                    // the shape keeps its angle about where it moved.
                    result = Nan.RotatePoint(result, obj_changedCx, obj_changedCy, this.RotateAngle);
                }

                vt.x = result.x;
                vt.y = result.y;
            }
            CalcRange();
        }

        internal override void RotateObject(double diffAngle, double cx, double cy)
        {
            if (!IsRotatable) return;

            XVertex3d result = null;
            foreach (var vt in Vertices)
            {
                if (vt != null)
                {
                    result = Nan.RotatePoint(vt, cx, cy, diffAngle);

                    vt.x = result.x;
                    vt.y = result.y;
                }
            }

            //회전 각도 갯신.
            base.SetRotateAngle(RotateAngle + diffAngle);

            CalcRange();
        }

        internal override void RotateObject(double diffAngle)
        {
            if (!IsRotatable) return;

            // With no explicit pivot, the shape turns about the midpoint of its current bound
            // corners.
            double cx = (_bound.Min(t => t.x) + _bound.Max(t => t.x)) / 2;
            double cy = (_bound.Min(t => t.y) + _bound.Max(t => t.y)) / 2;

            RotateObject(diffAngle, cx, cy);
        }

        public override void SetRotateAngle(double angle)
        {
            if (!IsRotatable) return;

            // Turns an absolute angle into a difference: at a current angle of 30, a request for
            // 90 rotates the vertices by 60.
            double diffAngle = angle - this.RotateAngle;

            RotateObject(diffAngle);
        }

        #endregion        

        internal override NanObj HitTest(XVertex3d vt, double wpp, ref XHitFlag hit)
        {
            if (Hide)
            {
                hit.Flag = eHitFlag.None;
                hit.Index = -1;
                return null;
            }

            // vt: (x, y)

            if (IsRotatable && CtrlRotate != null && CtrlRotate.IsMouseOver)
            {
                hit.Flag = eHitFlag.Rotate;
                hit.Index = -1;

                return this;
            }

            double tolerance = wpp * Nan.XVCOBJ_HITTEST_WIDTH;

            // The margin widens the tolerance by half the drawn stroke. For example, a tolerance
            // of 2 with ThickUnit times LineThick of 4 gives a margin of 4.
            double margin = tolerance + ThickUnit * (LineThick * 0.5);

            // Quick reject against the bound corners, widened by the margin, before the costlier
            // per-segment test in IsPtOnPoly.
            if (vt.x < Bound.Min(t => t.x) - margin || vt.x > Bound.Max(t => t.x) + margin ||
                vt.y < Bound.Min(t => t.y) - margin || vt.y > Bound.Max(t => t.y) + margin)
            {
                hit.Flag = eHitFlag.None;
                hit.Index = -1;

                return null;
            }

            // The result of IsPtOnPoly replaces hit entirely, so its Flag and Index are what the
            // caller sees on a boundary or interior hit.
            hit = Nan.IsPtOnPoly(vt, Vertices, tolerance, margin, false);

            if (hit.Flag == eHitFlag.Boundary || hit.Flag == eHitFlag.Interior)
            {
                return this;
            }
            else
            {
                for (int i = 0; i < CtrlScale.Count; i++)
                {
                    if (CtrlScale[i] != null)
                    {
                        if (CtrlScale[i].IsMouseOver && CtrlScale[i].Tag != null)
                        {
                            // Scale handles store their hit flag in Tag, and the same value is
                            // reused as the handle index.
                            hit.Flag = (eHitFlag)CtrlScale[i].Tag;
                            hit.Index = (int)hit.Flag;

                            return this;
                        }
                    }
                }
            }

            return null;
        }

        private void CalcBound()
        {
            double minx, miny;
            minx = miny = double.MaxValue;

            double maxx, maxy;
            maxx = maxy = double.MinValue;
            // Without rotation the corners are the axis extents, in the order top-left, top-right,
            // bottom-right and bottom-left.
            if (RotateAngle == 0 || RotateAngle == 360)
            {
                _bound[0].x = MinX;
                _bound[0].y = MaxY;
                _bound[0].z = 0;

                _bound[1].x = MaxX;
                _bound[1].y = MaxY;
                _bound[1].z = 0;

                _bound[2].x = MaxX;
                _bound[2].y = MinY;
                _bound[2].z = 0;

                _bound[3].x = MinX;
                _bound[3].y = MinY;
                _bound[3].z = 0;
            }
            else
            {
                // The pivot comes from the bound corners as they were before this call, which is
                // the same pivot the rotation methods used.
                double cx = (_bound.Min(t => t.x) + _bound.Max(t => t.x)) / 2;
                double cy = (_bound.Min(t => t.y) + _bound.Max(t => t.y)) / 2;

                XVertex3d pos = null;

                for (int i = 0; i < Vertices.Count; i++)
                {
                    // Vertices are unrotated into the shape's own frame, so the box fits the shape
                    // tightly along its own axes instead of the screen axes.
                    pos = Nan.RotatePoint(Vertices[i], cx, cy, -this.RotateAngle);
                    minx = pos.x < minx ? pos.x : minx;
                    miny = pos.y < miny ? pos.y : miny;

                    maxx = pos.x > maxx ? pos.x : maxx;
                    maxy = pos.y > maxy ? pos.y : maxy;
                }

                _bound[0].x = minx;
                _bound[0].y = maxy;
                _bound[0].z = 0;

                _bound[1].x = maxx;
                _bound[1].y = maxy;
                _bound[1].z = 0;

                _bound[2].x = maxx;
                _bound[2].y = miny;
                _bound[2].z = 0;

                _bound[3].x = minx;
                _bound[3].y = miny;
                _bound[3].z = 0;

                XVertex3d result = null;
                // The four frame-aligned corners are then turned back by RotateAngle, which gives
                // an oriented rectangle in world coordinates.
                for (int i = 0; i < _bound.Length; i++)
                {
                    result = Nan.RotatePoint(_bound[i], cx, cy, this.RotateAngle);
                    _bound[i].x = result.x;
                    _bound[i].y = result.y;
                }
            }
        }

        public override void CalcRange()
        {
            // With no vertices the minimums stay at MaxValue and the maximums at MinValue, and
            // CalcBound then copies those values into the corners.
            MinY = MinZ = MinX = double.MaxValue;
            MaxY = MaxZ = MaxX = double.MinValue;

            for (int i = 0; i < Vertices.Count; i++)
            {
                if (MinX > Vertices[i].x)
                {
                    MinX = Vertices[i].x;
                }

                if (MinY > Vertices[i].y)
                {
                    MinY = Vertices[i].y;
                }

                if (MinZ > Vertices[i].z)
                {
                    MinZ = Vertices[i].z;
                }

                if (MaxX < Vertices[i].x)
                {
                    MaxX = Vertices[i].x;
                }

                if (MaxY < Vertices[i].y)
                {
                    MaxY = Vertices[i].y;
                }

                if (MaxZ < Vertices[i].z)
                {
                    MaxZ = Vertices[i].z;
                }
            }

            CalcBound();
        }

        internal override void Normalize(double sfX0, double sfX1, double sfY0, double sfY1)
        {
            // Base data is normalized first, and then each vertex x and y goes through the same
            // linear map, while z is left unchanged.
            base.Normalize(sfX0, sfX1, sfY0, sfY1);

            for (int i = 0; i < Vertices.Count; i++)
            {
                var vt = Vertices[i];

                vt.x = vt.x * sfX1 + sfX0;
                vt.y = vt.y * sfY1 + sfY0;
            }
        }

        public static string ToObjectString()
        {
            return "NanPolyline";
        }

        internal override XmlElement GenerateObjXMLElem(XmlDocument doc)
        {
            if (doc == null) return null;

            var item = doc.CreateElement(ToObjectString());

            SetBasicInfoXMLAttribute(item);

            //DrawInfo..
            var itemDrawInfo = GenerateDrawInfoXMLElem(doc);
            if (itemDrawInfo != null)
            {
                item.AppendChild(itemDrawInfo);
            }

            //Vertex는 따로...
            var itemVertices = doc.CreateElement("Vertices");

            if (itemVertices != null)
            {
                for (int i = 0; i < Vertices.Count; i++)
                {
                    var vt = Vertices[i];

                    var itemVertex = doc.CreateElement("Vertex");

                    if (itemVertex != null)
                    {
                        // Invariant culture with 12 decimals makes output that does not depend on
                        // the locale: (1.5, 2, 0) is written as
                        // "1.500000000000,2.000000000000,0.000000000000".
                        string strVertex
                        = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", vt.x, vt.y, vt.z);

                        itemVertex.InnerText = strVertex;

                        itemVertices.AppendChild(itemVertex);
                    }
                }

                item.AppendChild(itemVertices);
            }

            return item;
        }

        internal override bool LoadObjFromXMLElem(XmlElement elem)
        {
            if (elem == null) return false;
            if (elem.Name != ToObjectString())
            {
                return false;
            }

            //공통 부분 가져온다.
            GetBasicInfoXMLAttribute(elem);

            LoadDrawInfoFromXMLElem(elem);

            var itemVertices = elem.SelectSingleNode("Vertices") as XmlElement;
            if (itemVertices == null)
            {
                return false;
            }

            double x, y, z;
            x = y = z = 0;

            // The walk starts at the first Vertex element and follows element siblings whatever
            // their names. It stops at the first sibling that is not an element.
            for (var child = itemVertices.SelectSingleNode("Vertex") as XmlElement; child != null;
                child = child.NextSibling as XmlElement)
            {
                // Text that GetPosFromString cannot parse is skipped. Parsed vertices are appended
                // after any vertices the object already holds.
                if (Nan.GetPosFromString(child.InnerText, ref x, ref y, ref z))
                {
                    AddVertex(x, y, z);
                }
            }

            return true;
        }
    }
}
