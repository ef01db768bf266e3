/*
 * Represents an ellipse annotation by the four corners of its bounding rectangle, held in _bound,
 * plus a 360-point polyline that approximates the outline. Set and the XML loader fill the
 * corners. CalcRange then rebuilds the axis-aligned range (MinX to MaxZ), and CalcSize derives
 * width, height and the polyline from the corners and RotateAngle. Rotation and moves shift the
 * corners and the polyline in place, while the scaling paths change only the corners and then call
 * CalcSize to rebuild the outline. HitTest reads the range, the polyline and the corners, so each
 * edit that changes corners follows them with CalcRange and, where the shape changes, CalcSize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows;
using System.Globalization;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    /// <summary>
    /// Ellipse annotation whose _bound corners run left-top, right-top, right-bottom, left-bottom,
    /// as CalcBound writes them and as the XML bounds name them.
    /// </summary>
    public class NanEllipse : NanObj
    {
        /// <summary>
        /// Side lengths of the corner rectangle, measured by CalcSize as distances between corners
        /// so they stay correct after rotation; Width and Height expose them read-only.
        /// </summary>
        double _width, _height;
        /// <summary>
        /// Ellipse Width
        /// </summary>
        public double Width
        {
            get { return _width; }
        }
        /// <summary>
        /// Ellipse Height
        /// </summary>
        public double Height
        {
            get { return _height; }
        }

        bool _disposed = false;
        /// <summary>
        /// Outline polyline of 360 points built by CalcSize; RotateObject and MoveObject shift
        /// these points directly, and HitTest uses them for the edge test.
        /// </summary>
        List<XVertex3d> _arrVertex = new List<XVertex3d>();
        /// <summary>
        /// Geometry drawn by the Path the constructor creates.
        /// </summary>
        internal EllipseGeometry EllipseGeo = new EllipseGeometry();
        /// <summary>
        /// The Path's Tag holds an NShapeTag whose parent is this object, linking the drawn shape
        /// back to the annotation.
        /// </summary>
        public NanEllipse() : base()
        {
            _type = eAnnType.Ellipse;
            _name = "Ellipse";

            ShapeObj = new Path();

            ((Path)ShapeObj).Data = EllipseGeo;

            Initialize(ShapeObj);

            NShapeTag shapeTag = new NShapeTag();
            shapeTag.parent = this;

            ShapeObj.Tag = shapeTag;
        }

        /// <summary>
        /// The _disposed flag makes the polyline clear run only once, while the base Dispose is
        /// still called on every invocation.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _arrVertex.Clear();
                }
                _disposed = true;
            }
            // Dispose the parent class
            base.Dispose(disposing);
        }

        /// <summary>
        /// Supplies the empty instance of the right type that base.Clone works on.
        /// </summary>
        protected override NanObj CreateClone()
        {
            return new NanEllipse();
        }

        /// <summary>
        /// After the base copy, the clone's range and polyline are recomputed from its corners.
        /// </summary>
        public override object Clone()
        {
            NanEllipse obj = (NanEllipse)base.Clone();
            obj.CalcRange();
            obj.CalcSize();
            return obj;
        }

        /// <summary>
        /// Element name written to XML; LoadObjFromXMLElem returns false for any element with
        /// another name.
        /// </summary>
        public static string ToObjectString()
        {
            return "NanEllipse";
        }
        
      
        /// <summary>
        /// Calculate the ellipse size (Unit: Map coordinates) 
        ///   Calculate the width and height by the coordinates of the bounding rectangle.  
        ///   Calculate the center point by the coordinates of the bounding rectangle. 
        ///   Calculate the polyline that approximates the ellipse.
        /// </summary>
        internal void CalcSize()
        {
            // Width is the distance from corner 0 to corner 1 and height from corner 0 to corner
            // 3; distances are unchanged by rotation. Example: corners (0,10), (20,10), (20,0),
            // (0,0) give width 20 and height 10.
            _width = Math.Sqrt(Math.Pow(_bound[0].x - _bound[1].x, 2) + Math.Pow(_bound[0].y - _bound[1].y, 2));
            _height = Math.Sqrt(Math.Pow(_bound[0].x - _bound[3].x, 2) + Math.Pow(_bound[0].y - _bound[3].y, 2));

            double radiusX = _width / 2;
            double radiusY = _height / 2;
            XVertex3d vt = new XVertex3d();
            // The middle of the corners' minimum and maximum is the centre even after rotation,
            // since the corners are symmetric about it; the example above gives (10,5).
            vt.x = (_bound.Min(t => t.x) + _bound.Max(t => t.x)) / 2;
            vt.y = (_bound.Min(t => t.y) + _bound.Max(t => t.y)) / 2;

            // Clearing first keeps the polyline at 360 points across repeated calls.
            _arrVertex.Clear();

            // The index runs from 360 down to 1 and is scaled by a fixed factor into the angle
            // passed to Cos and Sin; each point is first placed on the axis-aligned ellipse with
            // radii radiusX and radiusY around the centre.
            for (int i = 360; i > 0; i--)
            {
                float angle = (float)(i * 0.017444444444444446);
                XVertex3d vtAdd = new XVertex3d();
                vtAdd.x = vt.x + Math.Cos(angle) * radiusX;
                vtAdd.y = vt.y + Math.Sin(angle) * radiusY;
                vtAdd.z = 0;

                // Angles 0 and 360 skip the rotation, since both leave the points where they are;
                // any other angle turns each point about the centre so the outline lines up with
                // the rotated corners.
                if (RotateAngle != 0 && RotateAngle != 360)
                {
                    vtAdd = Nan.RotatePoint(vtAdd, vt.x, vt.y, RotateAngle);
                }

                _arrVertex.Add(vtAdd);
            }
        }

        /////////////////////////
        // Object Operations
        /// <summary>
        /// Set the coordinates of vertices
        /// </summary>
        public void Set(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            // CalcBound writes corners only while RotateAngle is 0, so the angle is reset first
            // through the base setter, which, unlike this class's override, rotates no points.
            base.SetRotateAngle(0); //Initialize rotation angle

            // The two points are opposite corners in either order; CalcBound sorts them into
            // minimum and maximum.
            CalcBound(x1, y1, x2, y2);

            CalcRange();
            CalcSize();
        }
        /// <summary>
        /// Turns the requested absolute angle into a delta from the current one; going from 30 to
        /// 90 rotates the shape by 60.
        /// </summary>
        public override void SetRotateAngle(double angle)
        {
            if (!IsRotatable) return;

            double diffAngle = angle - RotateAngle;
            RotateObject(diffAngle);
        }
        /// <summary>
        /// Rotates about the middle of the current range box.
        /// </summary>
        internal override void RotateObject(double diffAngle)
        {
            if (!IsRotatable) return;

            // Check if the object is available..
            if (!IsAvailable()) return;

            // Calculate the center values..
            double cx = (MinX + MaxX) / 2;
            double cy = (MinY + MaxY) / 2;

            RotateObject(diffAngle, cx, cy);
        }
        /// <summary>
        /// Corners and polyline are both rotated in place about (cx, cy), so CalcSize is not
        /// needed; the stored angle then advances by the same delta and the range is rebuilt,
        /// because a rotated rectangle has a different axis-aligned extent.
        /// </summary>
        internal override void RotateObject(double diffAngle, double cx, double cy)
        {
            if (!IsRotatable) return;

            // Check if the object is available..
            if (!IsAvailable()) return;

            // Rotate the object..
            XVertex3d vtCal = null;
            foreach (XVertex3d vt in _bound)
            {
                if (vt == null)
                    continue;

                vtCal = Nan.RotatePoint(vt, cx, cy, diffAngle);
                vt.x = vtCal.x;
                vt.y = vtCal.y;
            }

            foreach (XVertex3d vt in _arrVertex)
            {
                if (vt == null)
                    continue;

                vtCal = Nan.RotatePoint(vt, cx, cy, diffAngle);
                vt.x = vtCal.x;
                vt.y = vtCal.y;
            }

            // Set the rotation angle..
            base.SetRotateAngle(RotateAngle + diffAngle);
            CalcRange();
        }

        //Calculate the boundary rectangle using two points
        private void CalcBound(double startX, double startY, double endX, double endY)
        {
            // Starting from the opposite extremes makes the first comparisons always take the
            // start point. Example: (5,2) and (1,8) give minX 1, maxX 5, minY 2, maxY 8.
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;

            minX = (startX < minX) ? startX : minX;
            minY = (startY < minY) ? startY : minY;

            minX = (endX < minX) ? endX : minX;
            minY = (endY < minY) ? endY : minY;

            maxX = (startX > maxX) ? startX : maxX;
            maxY = (startY > maxY) ? startY : maxY;

            maxX = (endX > maxX) ? endX : maxX;
            maxY = (endY > maxY) ? endY : maxY;

            // Corner 0, written as LeftTop, takes maxY, so the example gives corner 0 at (1,8) and
            // corner 2 at (5,2); when RotateAngle is not 0 the corners are left as they are.
            if (RotateAngle == 0) 
            {
                _bound[0].x = minX;
                _bound[0].y = maxY;
                _bound[0].z = 0;

                _bound[1].x = maxX;
                _bound[1].y = maxY;
                _bound[1].z = 0;


                _bound[2].x = maxX;
                _bound[2].y = minY;
                _bound[2].z = 0;

                _bound[3].x = minX;
                _bound[3].y = minY;
                _bound[3].z = 0;
            }
        }

        /// <summary>
        /// The range is the axis-aligned box of the four corners, z included; for a rotated ellipse
        /// it encloses the rotated rectangle.
        /// </summary>
        public override void CalcRange()
        {
            // Reset to the opposite extremes so the first corner sets both minimum and maximum.
            MinY = MinZ = MinX = double.MaxValue;

            MaxY = MaxZ = MaxX = double.MinValue;

            foreach (XVertex3d bound in _bound)
            {
                if (bound == null)
                    return;

                MinX = (bound.x < MinX) ? bound.x : MinX;
                MinY = (bound.y < MinY) ? bound.y : MinY;
                MinZ = (bound.z < MinZ) ? bound.z : MinZ;

                MaxX = (bound.x > MaxX) ? bound.x : MaxX;
                MaxY = (bound.y > MaxY) ? bound.y : MaxY;
                MaxZ = (bound.z > MaxZ) ? bound.z : MaxZ;
            }

            return;
        }
         
        /// <summary>
        /// Change the coordinates of shape based on DC coordinate size change of image viewer
        /// </summary>
        internal override void Normalize(double sfX0, double sfX1, double sfY0, double sfY1)
        {
            // After the base adjusts the coordinates, CalcSize rebuilds width, height and polyline
            // to match them.
            base.Normalize(sfX0, sfX1, sfY0, sfY1);

            CalcSize();
        }
        /* Return
           0 : no hit
           1 : on the Control Points
           2 : on the border
           3 : inside hit
           8 : on the rotate point*/
        internal override NanObj HitTest(XVertex3d vt, double wpp, ref XHitFlag hit)
        {
            // Checks run in order: hidden, rotate handle, range box, scale handles, outline, then
            // filled interior; the first match wins.
            if (Hide)
            {
                hit.Flag = eHitFlag.NotHitted;
                hit.Index = -1;
                return null;
            }
            if (IsRotatable && CtrlRotate != null && CtrlRotate.IsMouseOver)
            {
                hit.Flag = eHitFlag.OnRotatePoint;
                hit.Index = -1;
                return this;
            }

            // The pick tolerance is XVCOBJ_HITTEST_WIDTH scaled by wpp; the edge test widens it by
            // the line thickness (ThickUnit times LineThick), while the range-box reject below
            // grows the box only by the tolerance.
            double offset = (wpp * Nan.XVCOBJ_HITTEST_WIDTH);
            double fthick = offset + ThickUnit * LineThick;

            ///Check mouse location with bounding rect
            if (vt.x < MinX - offset || vt.x > MaxX + offset
                || vt.y < MinY - offset || vt.y > MaxY + offset)
            {
                hit.Flag = eHitFlag.NotHitted;
                hit.Index = -1;
                return null;
            }

            //Check if the mouse point is on control points or edge.
            for (int i = 0; i < CtrlScale.Count; i++)
            {
                // A handle counts only when the mouse is over it and its Tag holds an eHitFlag;
                // hit.Index is set to that flag's integer value.
                if (CtrlScale[i] == null)
                    continue;

                if (CtrlScale[i].IsMouseOver && CtrlScale[i].Tag != null)
                {
                    hit.Flag = (eHitFlag)CtrlScale[i].Tag;
                    hit.Index = (int)hit.Flag;
                    return this;
                }
            }

            // The result of IsPtOnPoly replaces hit; a vertex hit is reported as OnEdge because
            // the polyline vertices are sample points on the outline, not handles.
            hit = Nan.IsPtOnPoly(vt, _arrVertex, offset, fthick, true, true);
            if (hit.Flag == eHitFlag.OnVertexPoint //like OnEdge
                || hit.Flag == eHitFlag.OnEdge)
            {
                hit.Flag = eHitFlag.OnEdge;
                return this;
            }

            //Check if the mouse point is inside the circle
            if (_isDrawFill && Nan.IsPtInPolyCN(vt, _bound))
            {
                // Reached only when fill is drawn and the point lies inside the corner polygon;
                // the ellipse test below then rejects the rectangle's corners outside the outline.
                // These hold the squared semi-axes.
                double radiusX = 0;
                double radiusY = 0;

                radiusX = Math.Pow(_width / 2, 2);
                radiusY = Math.Pow(_height / 2, 2);

                /// Formula for ellipse
                /// ((x-cx)^2/A^2) + ((y-cy)^2/B^2) = 1

                /// If (cx = 0, cy = 0), ellipse's centre
                /// Formula for wedged ellipse, if there is rotation angle
                /// (x*cosθ+ysinθ)^2/A^2 + (-x*sinθ+ycosθ)^2/B^2 = 1
                /// cx = (_bound[0].x + _bound[2].x)/2

                double cx = (_bound[0].x + _bound[2].x) * 0.5;
                double cy = (_bound[0].y + _bound[2].y) * 0.5;
                double cosA = Math.Cos(RotateAngle * Math.PI / 180.0);
                double sinA = Math.Sin(RotateAngle * Math.PI / 180.0);


                // The point is shifted to the centre and turned by minus RotateAngle into the
                // ellipse's own axes. Example: width 20, height 10, no rotation, centre (10,5):
                // point (15,5) gives 25/100 + 0 = 0.25, inside, while (19,9) gives 81/100 + 16/25
                // = 1.45, outside.
                if ((Math.Pow((vt.x - cx) * cosA + (vt.y - cy) * sinA, 2) / radiusX)
                     + (Math.Pow((-(vt.x - cx) * sinA) + (vt.y - cy) * cosA, 2) / radiusY) <= 1)
                {
                    hit.Flag = eHitFlag.InsideOfObject;
                    hit.Index = -1;
                    return this;
                }

                hit.Flag = eHitFlag.NotHitted;
                hit.Index = -1;
                return null;
            }

            hit.Flag = eHitFlag.NotHitted;
            hit.Index = -1;
            return null;
        }

        /// <summary>
        /// Zero moves return early; corners and polyline shift by the same delta, so the shape is
        /// unchanged and only the range is rebuilt.
        /// </summary>
        internal override void MoveObject(double dx, double dy, double dz = 0, int hitIndex = -1)
        {
            if (dx == 0 && dy == 0)
                return;

            for (int i = 0; i < _bound.Length; i++)
            {
                if (_bound[i] != null)
                {
                    _bound[i].x += dx;
                    _bound[i].y += dy;
                    _bound[i].z += dz;
                }
            }
            // Polyline points are not null-checked; CalcSize creates every one of them.
            for (int i = 0; i < (int)_arrVertex.Count; i++)
            {
                _arrVertex[i].x += dx;
                _arrVertex[i].y += dy;
                _arrVertex[i].z += dz;
            }
            CalcRange();
        }

        /// <summary>
        /// Handle-drag scaling: GetMoveScaleFactor turns the drag into per-axis factors and a base
        /// point, and ChangeScale may adjust the factors according to isSame.
        /// </summary>
        internal override void MoveScale(int nFlag, double dx, double dy, double dz = 0, 
                                double cx = 0, double cy = 0, double cz = 0, 
                                bool setCenter = false, bool isSame = false)
        {
            if (!IsScalable)
                return;

            if (dx == 0 && dy == 0)
                return;

            XVertex3d vtBase;
            XVertex3d vtScale = GetMoveScaleFactor(out vtBase, nFlag, dx, dy, dz, cx, cy, cz, setCenter);
            
            if (vtScale == null || vtScale == new XVertex3d(1, 1, 1))
                return;

            ChangeScale(ref vtScale, isSame);

            XVertex3d vtCal = null;
            // Unless setCenter is true, the passed centre is replaced by the middle of the range
            // box.
            if (setCenter == false)
            {
                cx = (MinX + MaxX) / 2;
                cy = (MinY + MaxY) / 2;
            }

            foreach (XVertex3d vt in _bound)
            {
                if (vt == null)
                    continue;

                // Each corner is turned back into the unrotated frame, scaled about vtBase, then
                // rotated back, so the scaling follows the ellipse's own axes; unrotated, with
                // base x 0 and factor 2, x 10 becomes 20.
                vtCal = Nan.RotatePoint(vt, cx, cy, -RotateAngle);
                vtCal = vtCal - vtBase;

                vtCal.x = vtCal.x * vtScale.x;
                vtCal.y = vtCal.y * vtScale.y;
                vtCal.z = vtCal.z * vtScale.z;

                vtCal = Nan.RotatePoint(vtCal + vtBase, cx, cy, RotateAngle);
                vt.x = vtCal.x;
                vt.y = vtCal.y;
                vt.z = vtCal.z;
            }

            // Only the corners were scaled, so CalcSize rebuilds width, height and polyline from
            // them.
            CalcRange();
            CalcSize();
        }
        /// <summary>
        /// isInGroup lets group scaling proceed even when the ellipse itself is not scalable; a
        /// null base point or factors of 1 change nothing.
        /// </summary>
        internal override void MoveScale(XVertex3d vBasePoint, double scaleX, double scaleY, bool isSameRatio = false, int nFlag = -1, double dx = 0, double dy = 0, bool isInGroup = false)
        {
            // Check if the object is available.. 
            if (IsScalable == false && isInGroup == false) return;

            if (vBasePoint == null || (scaleX == 1 && scaleY == 1)) return;

            ChangeScale(ref scaleX, ref scaleY, isSameRatio);

            // The current range centre and RotateAngle are handed to CalcScalingVertex together
            // with each corner.
            double cx = (MinX + MaxX) / 2;
            double cy = (MinY + MaxY) / 2;

            XVertex3d vtCal = null;

            foreach (XVertex3d vt in _bound)
            {
                if (vt == null)
                    continue;

                vtCal = Nan.CalcScalingVertex(vt, vBasePoint, scaleX, scaleY, cx, cy, RotateAngle);
                vt.x = vtCal.x;
                vt.y = vtCal.y;
                vt.z = vtCal.z;
            }

            CalcRange();
            CalcSize();
        }

        /// <summary>
        /// Use only scaling in Multiselect>Group
        /// </summary>
        internal override void MoveScaleInGroup(XVertex3d vBasePoint, double scaleX, double scaleY, double changeCx, double changeCy, bool isSameRatio = false)
        {
            // Scales with isInGroup set, then moves the result so its centre sits at the point the
            // group computed.
            MoveScale(vBasePoint, scaleX, scaleY, isSameRatio, -1, 0, 0, true);
            ChangeCenter(changeCx, changeCy);
        }
        internal override void ChangeCenter(double changeCx, double changeCy)
        {
            // Centre from the corners' minimum and maximum; a centre of (10,5) with a target of
            // (12,8) gives a move of (2,3).
            double cx = (Bound.Min(t => t.x) + Bound.Max(t => t.x)) / 2;
            double cy = (Bound.Min(t => t.y) + Bound.Max(t => t.y)) / 2;

            double dx = changeCx - cx;
            double dy = changeCy - cy;

            MoveObject(dx, dy);

            // MoveObject already shifted corners and polyline; CalcSize rebuilds size and outline
            // from the moved corners.
            CalcSize();
        }

        internal override void MoveScaleInGroup(double sfx0, double sfx1, double sfy0, double sfy1)
        {
            double obj_sfx0, obj_sfx1, obj_sfy0, obj_sfy1, obj_changedCx, obj_changedCy;
            // CalcObjectScale converts the group factors into this object's own linear factors and
            // new centre; the current centre is read before ApplyScale changes the corners.
            CalcObjectScale(sfx0, sfx1, sfy0, sfy1, out obj_sfx0, out obj_sfx1, out obj_sfy0, out obj_sfy1, out obj_changedCx, out obj_changedCy );
            double x = (_bound.Min(t => t.x) + _bound.Max(t => t.x)) / 2;
            double y = (_bound.Min(t => t.y) + _bound.Max(t => t.y)) / 2;
            ApplyScale(obj_sfx0, obj_sfx1, obj_sfy0,obj_sfy1,x,y,obj_changedCx,obj_changedCy);
        }

        /// <summary>
        /// Each corner maps as x times sf1 plus sf0 (and likewise y) in the unrotated frame, so sf1
        /// 2 and sf0 5 take x 3 to 11; rotation is undone about the old centre and reapplied about
        /// the changed centre, and z is left as is.
        /// </summary>
        internal void ApplyScale(double obj_sfx0, double obj_sfx1, double obj_sfy0, double obj_sfy1, double cx, double cy, double obj_changedCx, double obj_changedCy)
        {
            XVertex3d vt = null;

            foreach (XVertex3d vtO in _bound)
            {
                // The unrotated case works on a copy, so the stored corner is written only once
                // the whole transform is done.
                if (RotateAngle != 0 && RotateAngle != 360)
                {
                    vt = Nan.RotatePoint(vtO, cx, cy, -RotateAngle);
                }
                else
                    vt = new XVertex3d(vtO);

                vt.x = vt.x * obj_sfx1 + obj_sfx0;
                vt.y = vt.y * obj_sfy1 + obj_sfy0;

                if (RotateAngle != 0 && RotateAngle != 360)
                {
                    vt = Nan.RotatePoint(vt, obj_changedCx, obj_changedCy, RotateAngle);
                }

                vtO.x = vt.x;
                vtO.y = vt.y;
            }

            CalcRange();
            CalcSize();
        }


        /// <summary>
        /// Return : XML String of object
        /// </summary>
        internal override XmlElement GenerateObjXMLElem(XmlDocument doc)
        {
            //If not present 
            if (doc == null)
                return null;

            //Add Object Type
            XmlElement objList = doc.CreateElement(ToObjectString());

            //Add object basic informations
            SetBasicInfoXMLAttribute(objList);

            //Add draw infomation of object
            XmlElement drawInfo = GenerateDrawInfoXMLElem(doc);
            // Draw info is appended only when one is produced.
            if (drawInfo != null)
                objList.AppendChild(drawInfo);

            //Add object bounds information.
            string str = string.Empty;

            // Corners are written in _bound order 0 to 3 and keep their rotated positions rather
            // than an unrotated rectangle.
            XmlElement boundList = doc.CreateElement("Bounds");
            if (boundList != null)
            {
                XmlElement bound = doc.CreateElement("LeftTop");
                if (bound != null)
                {
                    // The "f12" format keeps twelve decimals. It uses the invariant culture, so
                    // the decimal separator is always a dot, and the reading code has to match it.
                    str = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", _bound[0].x, _bound[0].y, _bound[0].z);
                    bound.InnerText = str;
                    boundList.AppendChild(bound);
                }

                bound = doc.CreateElement("RightTop");

                if (bound != null)
                {
                    str = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", _bound[1].x, _bound[1].y, _bound[1].z);
                    bound.InnerText = str;
                    boundList.AppendChild(bound);
                }

                bound = doc.CreateElement("RightBottom");
                if (bound != null)
                {
                    str = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", _bound[2].x, _bound[2].y, _bound[2].z);
                    bound.InnerText = str;
                    boundList.AppendChild(bound);
                }

                bound = doc.CreateElement("LeftBottom");
                if (bound != null)
                {
                    str = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", _bound[3].x, _bound[3].y, _bound[3].z);
                    bound.InnerText = str;
                    boundList.AppendChild(bound);
                }

                objList.AppendChild(boundList);
            }
            return objList;
        }

        //Load Annotation Information from XML File 
        internal override bool LoadObjFromXMLElem(XmlElement elem)
        {
            //If not present
            if (elem == null)
                return false;

            //Return false if different object

            if (elem.Name != ToObjectString()) return false;

            //Load object basic informations
            GetBasicInfoXMLAttribute(elem);


            //Load draw infomation of object
            LoadDrawInfoFromXMLElem(elem);

            //Load object bounds information.
            XmlElement boundList = elem.SelectSingleNode("Bounds") as XmlElement;
            // A missing Bounds element or corner element leaves that corner at its current value
            // instead of failing.
            if (boundList != null)
            {
                XmlElement bound = boundList.SelectSingleNode("LeftTop") as XmlElement;
                if (bound != null)
                {
                    Nan.GetPosFromString(bound.InnerText, ref _bound[0].x, ref _bound[0].y, ref _bound[0].z);
                }

                bound = boundList.SelectSingleNode("RightTop") as XmlElement;
                if (bound != null)
                {
                    Nan.GetPosFromString(bound.InnerText, ref _bound[1].x, ref _bound[1].y, ref _bound[1].z);
                }

                bound = boundList.SelectSingleNode("RightBottom") as XmlElement;
                if (bound != null)
                {
                    Nan.GetPosFromString(bound.InnerText, ref _bound[2].x, ref _bound[2].y, ref _bound[2].z);

                }

                bound = boundList.SelectSingleNode("LeftBottom") as XmlElement;
                if (bound != null)
                {
                    Nan.GetPosFromString(bound.InnerText, ref _bound[3].x, ref _bound[3].y, ref _bound[3].z);
                }
            }


            // Range and polyline are not stored in the XML, so they are rebuilt from the loaded
            // corners and the current RotateAngle.
            CalcRange();
            CalcSize();
            return true;
        }

    }
}
