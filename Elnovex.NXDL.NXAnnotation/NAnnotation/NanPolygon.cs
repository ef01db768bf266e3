/*
 * Models a polygon annotation as an ordered list of world-coordinate vertices drawn through a WPF
 * Polygon whose Tag points back to this object. Vertex edits ignore out-of-range indices, and
 * every move, scale and rotation changes the vertices in place and then calls CalcRange, which
 * refreshes the axis extents and the four-corner _bound that hit testing and the centre-based
 * operations read. When RotateAngle is neither 0 nor 360, _bound is the unrotated box turned by
 * that angle, so scaling turns vertices back, scales them, then turns them again. XML output nests
 * draw properties and a Vertices list whose order loading replays.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Xml;
using System.Linq;
using Elnovex.NXDL;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    public class NanPolygon : NanObj
    {
        /// <summary>
        /// Marks the first Dispose call; base.Dispose still runs every time.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Ordered outline whose order is both the drawing and the saving order. Entries belong to
        /// this object: the adders copy coordinates into new XVertex3d instances and edits change
        /// entries in place.
        /// </summary>
        internal List<XVertex3d> Vertices = new List<XVertex3d>();


        public NanPolygon()
        {
            _type = eAnnType.Polygon;
            _name = "Polygon";

            ShapeObj = new Polygon();
            Initialize(ShapeObj);

            // The tag's parent link lets the WPF shape be traced back to this annotation.
            NShapeTag shapeTag = new NShapeTag();
            shapeTag.parent = this;
            ShapeObj.Tag = shapeTag;

            SetScalable(true);
        }

        protected override void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                this._disposed = true;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Return same type object. If you expand NanPolygon to other class, the other class
        /// should override this function to return same type object.
        /// Note, this function doesn't handle clone value, Clone() does it.
        /// </summary>
        /// <returns></returns>
        protected override NanObj CreateClone()
        {
            return new NanPolygon();
        }

        public override object Clone()
        {
            // The clone's list is emptied first and refilled through AddVertex, which builds a new
            // XVertex3d per point, so the copy shares no vertex objects with this polygon.
            NanPolygon r = (NanPolygon)(base.Clone());
            r.Vertices.Clear();
            for(int k=0; k<Vertices.Count; k++)
            {
                XVertex3d vt = Vertices[k];
                r.AddVertex(vt);
            }
            return r;
        }

        /// <summary>
        /// Add the geographical coordinate data to this object
        /// </summary>
        public void AddVertex(XVertex3d? vt)
        {
            // A null vertex is ignored.
            if (vt is null)
            {
                return;
            }
            AddVertex(vt.x, vt.y, vt.z);
        }

        /// <summary>
        /// Add the geographical coordinate data to this object
        /// </summary>
        public void AddVertex(double x, double y, double z)
        {
#pragma warning disable CS8604 // Possible null reference argument for parameter 'item' in 'List<XVertex3d>.List()'.
            // A fresh vertex is stored, so later changes to the caller's object do not reach the
            // polygon.
            Vertices.Add(new XVertex3d(x, y, z));
#pragma warning restore CS8604 // Possible null reference argument for parameter 'item' in 'List<XVertex3d>.List()'.
        }

        /// <summary>
        /// Insert the geographical coordinate data to this object
        /// </summary>
        public void InsertVertex(int nIndex, XVertex3d vt)
        {
            InsertVertex(nIndex, vt.x, vt.y, vt.z);
        }

        /// <summary>
        /// Insert the geographical coordinate data to this object
        /// </summary>
        public void InsertVertex(int nIndex, double x, double y, double z)
        {
            int nVtx = Vertices.Count;
            // nIndex may equal the count, which appends. Example: with 3 vertices, indices 0 to 3
            // are accepted and 4 or -1 is ignored without error.
            if (nIndex < 0 || nIndex > nVtx) return;

#pragma warning disable CS8604 // Possible null reference argument for parameter 'item' in 'List<XVertex3d>.List()'.
            Vertices.Insert(nIndex, new XVertex3d(x, y, z));
#pragma warning restore CS8604 // Possible null reference argument for parameter 'item' in 'List<XVertex3d>.List()'.
        }

        /// <summary>
        /// Set the geographical coordinate data to this object
        /// </summary>
        public void SetVertex(int nIndex, XVertex3d? vt)
        {
            if (vt is null)
            {
                return;
            }
            SetVertex(nIndex, vt.x, vt.y, vt.z);
        }

        /// <summary>
        /// Set the geographical coordinate data to this object
        /// </summary>
        public void SetVertex(int nIndex, double x, double y, double z)
        {
            int nVtx = Vertices.Count;
            // Out-of-range indices are ignored; otherwise the existing vertex object is changed in
            // place rather than replaced.
            if (nIndex < 0 || nIndex >= nVtx) return;

            Vertices[nIndex].x = x;
            Vertices[nIndex].y = y;
            Vertices[nIndex].z = z;
        }

        /// <summary>
        /// Remove the geographical coordinate data that has the designated index among the geographical coordinates of the object
        /// </summary>
        public void RemoveVertexAt(int nIndex)
        {
            int nVtx = Vertices.Count;
            if (nIndex < 0 || nIndex >= nVtx) return;

            Vertices.RemoveAt(nIndex);
        }

        public void RemoveVertexAll()
        {
            // Removes from the end so the remaining indices stay valid; the following Clear leaves
            // the list empty either way.
            for (int i = Vertices.Count - 1; i >= 0; i--)
            {
                RemoveVertexAt(i);
            }

            Vertices.Clear();
        }

        public int GetVertexCount()
        {
            return Vertices.Count;
        }

        internal override void MoveObject(double dx, double dy, double dz = 0, int hitIndex = -1)
        {
            // A pure zero move returns at once; dz is ignored, null entries are passed over, and
            // only x and y shift before the range is refreshed.
            if (dx == 0 && dy == 0)
                return;

            for (int i = 0; i < Vertices.Count; i++)
            {
                var v = Vertices[i];
                if (v is null)
                    continue;

                v.x += dx;
                v.y += dy;
            }

            CalcRange();
        }

        /// <summary>
        /// Returns the moved vertex itself, or null when nIndex is out of range; the range and
        /// bound are refreshed after the move.
        /// </summary>
        internal override XVertex3d? MoveVertex(int nIndex, double dx, double dy, double dz = 0)
        {
            int nNum = Vertices.Count;
            if (nIndex < 0 || nIndex >= nNum)
                return null;

            var Item = Vertices[nIndex];

            Item.x += dx;
            Item.y += dy;

            CalcRange();

            return Item;
        }

        internal override void MoveScale(int nFlag, double dx, double dy, double dz = 0, double cx = 0, double cy = 0, double cz = 0, bool setCenter = false, bool isSame = false)
        {
            // Nothing happens when scaling is switched off or the drag is zero in both axes.
            if (!IsScalable || (dx == 0 && dy == 0))
                return;

            XVertex3d? nc = new XVertex3d(0, 0, 0);

            // GetMoveScaleFactor yields the per-axis factors and fills nc through out, replacing
            // the zero vertex made above.
            XVertex3d? mSF = GetMoveScaleFactor(out nc, nFlag, dx, dy, dz, cx, cy, cz, setCenter);
            if (mSF == null || mSF == new XVertex3d(1, 1, 1))
                return;

            ChangeScale(ref mSF, isSame);
            // Without setCenter the rotation pivot is the centre of the current axis range,
            // overriding the cx and cy passed in.
            if (setCenter == false)
            {
                cx = (MinX + MaxX) / 2;
                cy = (MinY + MaxY) / 2;
            }
            foreach (var item in Vertices)
            {
                if (item is null)
                    continue;
                // Each vertex is turned back by RotateAngle about (cx, cy), shifted by -nc, scaled
                // per axis, shifted back and turned again. Example: angle 0, nc (0, 0) and factors
                // (2, 1, 1) move (3, 4) to (6, 4).
                XVertex3d v1 = Nan.RotatePoint(item, cx, cy, -RotateAngle) - nc;

                // 회전 취소 후 도형 변환
                v1.x *= mSF.x;
                v1.y *= mSF.y;
                v1.z *= mSF.z;

                // 다시 회전 적용
                XVertex3d v2 = Nan.RotatePoint(v1 + nc, cx, cy, RotateAngle);
                item.x = v2.x;
                item.y = v2.y;
                item.z = v2.z;
            }

            CalcRange();
        }

        internal override void MoveScale(XVertex3d vBasePoint, double scaleX, double scaleY, bool isSameRatio = false, int nFlag = -1, double dx = 0, double dy = 0, bool isInGroup = false)
        {
            // isInGroup lets a group scale this polygon even when IsScalable is false; a null base
            // point or a 1:1 scale still returns early.
            if (!IsScalable && !isInGroup)
                return;
            if (vBasePoint is null || (scaleX == 1 && scaleY == 1))
                return;

            ChangeScale(ref scaleX, ref scaleY, isSameRatio);

            // The centre is taken from the range before any vertex moves, so every vertex is
            // scaled about the same pivot.
            double cx = (MinX + MaxX) / 2;
            double cy = (MinY + MaxY) / 2;

            foreach (var item in Vertices)
            {
                if (item is null)
                    continue;

                XVertex3d v = Nan.CalcScalingVertex(item, vBasePoint, scaleX, scaleY, cx, cy, RotateAngle);
                item.x = v.x;
                item.y = v.y;
                item.z = v.z;
            }

            CalcRange();
        }

        internal override void MoveScaleInGroup(XVertex3d vBasePoint, double scaleX, double scaleY, double changeCx, double changeCy, bool isSameRatio = false)
        {
            // Scales as a group member, then shifts the whole polygon so the centre of its bound
            // lands on (changeCx, changeCy). Example: bound centre (5, 5) and target (8, 3) give a
            // move of (3, -2).
            MoveScale(vBasePoint, scaleX, scaleY, isSameRatio, -1, 0, 0, true);

            double cx, cy;
            cx = (Bound.Min(t => t.x) + Bound.Max(t => t.x)) / 2;
            cy = (Bound.Min(t => t.y) + Bound.Max(t => t.y)) / 2;

            double dx, dy;
            dx = changeCx - cx;
            dy = changeCy - cy;
            MoveObject(dx, dy);
        }

        internal override void MoveScaleInGroup(double sfx0, double sfx1, double sfy0, double sfy1)
        {
            double obj_sfx0, obj_sfx1, obj_sfy0, obj_sfy1, obj_changedCx, obj_changedCy;
            // CalcObjectScale turns the group's linear factors into this object's own factors and
            // target centre; the current bound centre is read before ApplyScale changes any
            // vertex.
            CalcObjectScale(sfx0, sfx1, sfy0, sfy1, out obj_sfx0, out obj_sfx1, out obj_sfy0, out obj_sfy1, out obj_changedCx, out obj_changedCy);

            double cx, cy;
            cx = (_bound.Min(t => t.x) + _bound.Max(t => t.x)) / 2;
            cy = (_bound.Min(t => t.y) + _bound.Max(t => t.y)) / 2;

            ApplyScale(obj_sfx0, obj_sfx1, obj_sfy0, obj_sfy1, cx, cy, obj_changedCx, obj_changedCy);
        }

        /// <summary>
        /// For a rotated polygon each vertex is turned back about (cx, cy), mapped linearly, and
        /// turned forward about the target centre; at 0 or 360 degrees only the linear map applies.
        /// Example: x 3 with obj_sfx1 2 and obj_sfx0 1 gives 7. z is left as it was.
        /// </summary>
        internal void ApplyScale(double obj_sfx0, double obj_sfx1, double obj_sfy0, double obj_sfy1, double cx, double cy, double obj_changedCx, double obj_changedCy)
        {
            XVertex3d? v = null;

            foreach (var item in Vertices)
            {
                if (RotateAngle != 0.0f && RotateAngle != 360.0f)
                    v = Nan.RotatePoint(item, cx, cy, -RotateAngle);
                else
                    v = new XVertex3d(item);

                v.x = v.x * obj_sfx1 + obj_sfx0;
                v.y = v.y * obj_sfy1 + obj_sfy0;
                if (RotateAngle != 0.0f && RotateAngle != 360.0f)
                    v = Nan.RotatePoint(v, obj_changedCx, obj_changedCy, RotateAngle);

                item.x = v.x;
                item.y = v.y;
            }

            CalcRange();
        }

        internal override void RotateObject(double diffAngle, double cx, double cy)
        {
            if (IsRotatable == false)
                return;

            XVertex3d? v = null;

            foreach (var item in Vertices)
            {
                if (item is null)
                    continue;

                v = Nan.RotatePoint(item, cx, cy, diffAngle);
                item.x = v.x;
                item.y = v.y;
            }

            // base.SetRotateAngle records the new total without touching vertices; calling this
            // class's override instead would rotate the vertices a second time through
            // RotateObject. Example: 30 plus a diff of 15 stores 45.
            base.SetRotateAngle(RotateAngle + diffAngle);

            CalcRange();

            return;
        }

        internal override void RotateObject(double diffAngle)
        {
            if (IsRotatable == false)
                return;

            // The pivot is the midpoint of the extents of the four _bound corners, which for a
            // rotated bound is still the centre of the rotated rectangle.
            double cx = (_bound.Min(t => t.x) + _bound.Max(t => t.x)) / 2;
            double cy = (_bound.Min(t => t.y) + _bound.Max(t => t.y)) / 2;

            RotateObject(diffAngle, cx, cy);
        }

        // Set rotate angle by absolute angle
        public override void SetRotateAngle(double angle)
        {
            if (IsRotatable == false)
                return;

            // Turns an absolute angle into a delta from the stored angle. Example: stored 30 and
            // requested 90 rotate by 60 about the bound centre.
            double dAngle = angle - RotateAngle;
            RotateObject(dAngle);
        }

        internal override NanObj? HitTest(XVertex3d vt, double wpp, ref XHitFlag hit)
        {
            if (Hide)
            {
                hit.Flag = eHitFlag.NULL;
                hit.Index = -1;
                return null;
            }

            // The rotate handle is tested first, so a pointer over it wins over any edge, handle
            // or fill hit.
            if (IsRotatable && CtrlRotate is not null && CtrlRotate.IsMouseOver)
            {
                hit.Flag = eHitFlag.ROTATE;
                hit.Index = -1;
                return this;
            }

            // nLS is the pick tolerance scaled by wpp, and nRH adds half the line thickness in
            // ThickUnit. Example: nLS 6, ThickUnit 1 and LineThick 4 give nRH 6 + 2 = 8.
            double nLS = wpp * Nan.XVCOBJ_HITTEST_WIDTH;
            double nRH = nLS + (ThickUnit * (double)(LineThick * 0.5f));

            // bound 영역안에 있는 경우만 처리한다.
            if ((vt.x < Bound.Min(t => t.x) - nRH || vt.x > Bound.Max(t => t.x) + nRH) ||
            (vt.y < Bound.Min(t => t.y) - nRH || vt.y > Bound.Max(t => t.y) + nRH))
            {
                hit.Flag = eHitFlag.NULL;
                hit.Index = -1;
                return null!;
            }

            // Edges and vertices are tried before the scale handles and the interior, so a point
            // near the outline reports HIT_SIDE or HIT_VERTEX.
            hit = Nan.IsPtOnPoly(vt, Vertices, nLS, nRH, true, false);
            if (hit.Flag == eHitFlag.HIT_SIDE ||
            hit.Flag == eHitFlag.HIT_VERTEX)
                return this;

            // A hovered scale handle stores its eHitFlag in Tag; the same value, cast to int,
            // becomes Index.
            for (int i = 0; i < CtrlScale.Count; i++)
            {
                if (CtrlScale[i] is not null && CtrlScale[i]!.IsMouseOver && CtrlScale[i]!.Tag is not null)
                {
                    hit.Flag = (eHitFlag)(CtrlScale[i]!.Tag!);
                    hit.Index = (int)(hit.Flag);
                    return this;
                }
            }

            // The interior counts only when fill is drawn, so an unfilled polygon is picked only
            // on its outline or handles.
            if (_isDrawFill && Nan.IsPtInPolyCN(vt, Vertices))
            {
                hit.Flag = eHitFlag.HIT_CENTER;
                hit.Index = -1;
                return this;
            }

            hit.Flag = eHitFlag.NULL;
            hit.Index = -1;
            return null!;
        }

        /// <summary>
        /// At 0 or 360 degrees the corners are the axis range, starting at (MinX, MaxY) and going
        /// on through (MaxX, MaxY), (MaxX, MinY) and (MinX, MinY); at any other angle a box aligned
        /// with the polygon's own rotation is built.
        /// </summary>
        private void CalcBound()
        {
            double iMinX, iMinY, iMaxX, iMaxY;
            iMinX = iMinY = System.Double.MaxValue;
            iMaxX = iMaxY = System.Double.MinValue;

            if (RotateAngle == 0.0f || RotateAngle == 360.0f)
            {
                _bound[0].x = MinX; _bound[0].y = MaxY; _bound[0].z = 0;
                _bound[1].x = MaxX; _bound[1].y = MaxY; _bound[1].z = 0;
                _bound[2].x = MaxX; _bound[2].y = MinY; _bound[2].z = 0;
                _bound[3].x = MinX; _bound[3].y = MinY; _bound[3].z = 0;

                return;
            }

            // The pivot comes from the previous _bound, so it must be read before the corners are
            // overwritten below.
            double cx, cy;
            cx = (_bound.Min(t => t.x) + _bound.Max(t => t.x)) / 2;
            cy = (_bound.Min(t => t.y) + _bound.Max(t => t.y)) / 2;

            XVertex3d? vt = null;

            for (int i = 0; i < Vertices.Count; i++)
            {
                // Vertices are turned back into the unrotated frame so that their extents there
                // form the box.
                vt = Nan.RotatePoint(Vertices[i], cx, cy, -RotateAngle);
                iMinX = vt.x < iMinX ? vt.x : iMinX;
                iMinY = vt.y < iMinY ? vt.y : iMinY;
                iMaxX = vt.x > iMaxX ? vt.x : iMaxX;
                iMaxY = vt.y > iMaxY ? vt.y : iMaxY;
            }

            _bound[0].x = iMinX; _bound[0].y = iMaxY; _bound[0].z = 0;
            _bound[1].x = iMaxX; _bound[1].y = iMaxY; _bound[1].z = 0;
            _bound[2].x = iMaxX; _bound[2].y = iMinY; _bound[2].z = 0;
            _bound[3].x = iMinX; _bound[3].y = iMinY; _bound[3].z = 0;

            XVertex3d? v = null;

            // The corners are turned forward by RotateAngle about the same pivot to match the
            // drawn shape.
            for (int i = 0; i < _bound.Length; i++)
            {
                v = Nan.RotatePoint(_bound[i], cx, cy, RotateAngle);
                _bound[i].x = v.x;
                _bound[i].y = v.y;
            }
        }

        public override void CalcRange()
        {
            // With no vertices the Min values stay at Double.MaxValue and the Max values at
            // Double.MinValue.
            MinX = MinY = MinZ = System.Double.MaxValue;
            MaxX = MaxY = MaxZ = System.Double.MinValue;

            for (int i = 0; i < Vertices.Count; i++)
            {
                MinX = Vertices[i].x < MinX ? Vertices[i].x : MinX;
                MinY = Vertices[i].y < MinY ? Vertices[i].y : MinY;
                MinZ = Vertices[i].z < MinZ ? Vertices[i].z : MinZ;

                MaxX = Vertices[i].x > MaxX ? Vertices[i].x : MaxX;
                MaxY = Vertices[i].y > MaxY ? Vertices[i].y : MaxY;
                MaxZ = Vertices[i].z > MaxZ ? Vertices[i].z : MaxZ;
            }

            CalcBound();
        }

        internal override void Normalize(double sfX0, double sfX1, double sfY0, double sfY1)
        {
            // Applies x * sfX1 + sfX0 and y * sfY1 + sfY0 to each vertex after the base step,
            // leaving z untouched. Example: y 2 with sfY1 -1 and sfY0 10 becomes 8.
            base.Normalize(sfX0, sfX1, sfY0, sfY1);

            for (int i = 0; i < Vertices.Count; i++)
            {
                var var = Vertices[i];
                var.x = var.x * sfX1 + sfX0;
                var.y = var.y * sfY1 + sfY0;
            }
        }

        public static new string ToObjectString()
        {
            return "NanPolygon";
        }

        internal override XmlElement? GenerateObjXMLElem(XmlDocument? doc)
        {
            // IMPORTANT :: Children의 순서는 DrawPropertyies가 우선 위치한 후 Vertex가 저장 되었던 순서과 같다.
            if (doc == null)
                return null;

            // Output is the ToObjectString element with basic attributes, then draw properties,
            // then Vertices, the order LoadObjFromXMLElem reads.
            XmlElement r = doc.CreateElement(NanPolygon.ToObjectString());

            SetBasicInfoXMLAttribute(r);

            XmlElement? sub = GenerateDrawInfoXMLElem(doc);
            if (sub != null)
                r.AppendChild(sub);

            // Vertex 저장
            sub = doc.CreateElement("Vertices");
            if (sub != null)
            {
                for (int i = 0; i < Vertices.Count; i++)
                {
                    var item = Vertices[i];
                    XmlElement? vertex = doc.CreateElement("Vertex");
                    if (vertex != null)
                    {
                        // Invariant culture and twelve decimals keep the separator fixed; for
                        // example (1, -2.5, 0) is written as
                        // 1.000000000000,-2.500000000000,0.000000000000.
                        string str = FormattableString.Invariant($"{item.x:f12},{item.y:f12},{item.z:f12}");
                        vertex.InnerText = str;
                        sub.AppendChild(vertex);
                    }
                }
                r.AppendChild(sub);
            }

            return r;
        }

        internal override bool LoadObjFromXMLElem(XmlElement? elem)
        {
            // IMPORTANT :: Children의 순서는 DrawPropertyies가 우선 위치한 후 Vertex가 저장 되었던 순서과 같다.
            double x = 0, y = 0, z = 0; string? str = string.Empty;

            if (elem == null)
                return false;
            if (elem.Name != NanPolygon.ToObjectString())
                return false;

            // Basic attributes and draw properties are applied before Vertices is looked up, so a
            // missing Vertices element returns false after they are already set.
            GetBasicInfoXMLAttribute(elem);

            LoadDrawInfoFromXMLElem(elem);

            // Vertex
            XmlElement? vertices = elem.SelectSingleNode("Vertices") as XmlElement;
            if (vertices == null)
                return false;
            // Vertices that are read are appended to whatever the list already holds.
            XmlElement? vertex = vertices.SelectSingleNode("Vertex") as XmlElement;
            while (vertex is not null)
            {
                // Text that GetPosFromString rejects is skipped; the walk follows NextSibling and
                // ends at the first sibling that is not an element.
                if (Nan.GetPosFromString(vertex.InnerText, ref x, ref y, ref z))
                    AddVertex(x, y, z);

                vertex = vertex.NextSibling as XmlElement;
            }

            return true;
        }
    }
}
