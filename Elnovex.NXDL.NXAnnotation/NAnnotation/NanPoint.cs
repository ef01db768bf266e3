/*
 * Represents a single-point annotation: one world-coordinate vertex drawn through a WPF Path, with
 * a marker type and size that this class stores, clones and saves but does not draw itself.
 * Internal getters hand out cached WPF geometries for the caller to fill. Moves and scales edit
 * the vertex and then call CalcRange, which collapses the range to that one point and rebuilds the
 * bound corners from it. Hit testing checks a small square around the vertex. Persistence writes
 * basic attributes, draw properties extended with PointType and PointSize, and a Position element,
 * and loading reads them back in that order.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using Elnovex.NXDL;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    public class NanPoint : NanObj
    {
        /// <summary>
        /// Set on the first Dispose call; base.Dispose still runs on every call, so repeat calls
        /// are passed through to NanObj.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// SetPosition, MoveObject and Normalize update this object in place, so a reference taken
        /// from Position follows those changes.
        /// </summary>
        XVertex3d _position = new XVertex3d();
        public XVertex3d Position
        {
            get { return _position; }
        }

        /// <summary>
        /// Marker shape and size are only stored, cloned and written to or read from XML here, with
        /// PointSize defaulting to 1.
        /// </summary>
        ePointType PointType = ePointType.Circle;
        double PointSize = 1f;

        /// <summary>
        /// Cached geometries are created once per point and reused, so each getter call returns the
        /// same instances rather than new ones.
        /// </summary>
        EllipseGeometry? _ellipseGeo1 = new EllipseGeometry();
        EllipseGeometry? _ellipseGeo2 = new EllipseGeometry();
        EllipseGeometry? _ellipseGeo3 = new EllipseGeometry();

        RectangleGeometry? _rectGeo1 = new RectangleGeometry();

        LineGeometry? _line1 = new LineGeometry();
        LineGeometry? _line2 = new LineGeometry();
        LineGeometry? _line3 = new LineGeometry();
        LineGeometry? _line4 = new LineGeometry();

        /// <summary>
        /// Shared group for the composite marker types; each getter that returns it clears its
        /// Children first, so the caller must add the returned pieces again after every call.
        /// </summary>
        GeometryGroup? _geoGroup = new GeometryGroup();

        public NanPoint()
        {
            _type = eAnnType.Point;
            _name = "Point";

            ShapeObj = new Path();
            Initialize(ShapeObj);

            SetIsDrawFill(true);
            SetIsDrawBorder(true);
            SetRotatable(false);
            SetScalable(false);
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
        /// Return same type object. If you expand NanPoint to other class, the other class
        /// should override this function to return same type object.
        /// Note, this function doesn't handle clone value, Clone() does it.
        /// </summary>
        /// <returns></returns>
        protected override NanObj CreateClone()
        {
            return new NanPoint();
        }

        public override object Clone()
        {
            // SetPosition copies the three coordinates into the clone's own vertex instead of
            // sharing this Position object, so later moves of either point stay independent.
            NanPoint r = (NanPoint)(base.Clone());
            r.SetPosition(this.Position);
            r.PointType = this.PointType;
            r.PointSize = this.PointSize;

            return r;
        }

        /// <summary>
        /// Set the geographical coordinate data to this object
        /// </summary>
        public void SetPosition(XVertex3d? pos)
        {
            // A null position is ignored and the current coordinates are kept.
            if (pos is null)
            {
                return;
            }

            SetPosition(pos.x, pos.y, pos.z);
        }

        /// <summary>
        /// Set the geographical coordinate data to this object
        /// </summary>
        public void SetPosition(double x, double y, double z)
        {
            _position.x = x;
            _position.y = y;
            _position.z = z;
        }

        public void SetPointSize(double val)
        {
            PointSize = val;
        }

        public void SetPointType(ePointType type)
        {
            PointType = type;
        }

        public double GetPointSize()
        {
            return PointSize;
        }

        public ePointType GetPointType()
        {
            return PointType;
        }

        /// <summary>
        /// The same cached ellipse instance comes back through ref on every call.
        /// </summary>
        internal void GetCircleTypeGeometryElem(ref EllipseGeometry ellipseGeo)
        {
            ellipseGeo = _ellipseGeo1!;
        }

        internal void GetRectTypeGeometryElem(ref RectangleGeometry rectGeo)
        {
            rectGeo = _rectGeo1!;
        }

        /// <summary>
        /// Clears the shared group and returns the first two cached lines; the X getter below
        /// returns exactly the same pieces, so both marker types share one set of geometries.
        /// </summary>
        internal void GetCrossTypeGeometryElem(ref LineGeometry line1, ref LineGeometry line2, ref GeometryGroup geoGroup)
        {
            _geoGroup!.Children.Clear();

            line1 = _line1!;
            line2 = _line2!;
            geoGroup = _geoGroup;
        }

        internal void GetXTypeGeometryElem(ref LineGeometry line1, ref LineGeometry line2, ref GeometryGroup geoGroup)
        {
            _geoGroup!.Children.Clear();

            line1 = _line1!;
            line2 = _line2!;
            geoGroup = _geoGroup;
        }

        /// <summary>
        /// Returns the first ellipse and all four cached lines along with the emptied group; the
        /// cross-X getter below hands out the same set.
        /// </summary>
        internal void GetCrossHairTypeGeometryElem(ref EllipseGeometry ellipseGeo, ref LineGeometry line1, ref LineGeometry line2, ref LineGeometry line3, ref LineGeometry line4, ref GeometryGroup geoGroup)
        {
            _geoGroup!.Children.Clear();

            ellipseGeo = _ellipseGeo1!;
            line1 = _line1!;
            line2 = _line2!;
            line3 = _line3!;
            line4 = _line4!;
            geoGroup = _geoGroup;
        }

        internal void GetCrossXTypeGeometryElem(ref EllipseGeometry ellipseGeo, ref LineGeometry line1, ref LineGeometry line2, ref LineGeometry line3, ref LineGeometry line4, ref GeometryGroup geoGroup)
        {
            _geoGroup!.Children.Clear();

            ellipseGeo = _ellipseGeo1!;
            line1 = _line1!;
            line2 = _line2!;
            line3 = _line3!;
            line4 = _line4!;
            geoGroup = _geoGroup;
        }

        /// <summary>
        /// The only getter that hands out all three cached ellipses; its ref parameters are
        /// nullable to match the nullable fields.
        /// </summary>
        internal void GetCirclePointTypeGeometryElem(ref EllipseGeometry? ellipseGeo1, ref EllipseGeometry? ellipseGeo2, ref EllipseGeometry? ellipseGeo3, ref GeometryGroup? geoGroup)
        {
            _geoGroup!.Children.Clear();

            ellipseGeo1 = _ellipseGeo1;
            ellipseGeo2 = _ellipseGeo2;
            ellipseGeo3 = _ellipseGeo3;
            geoGroup = _geoGroup;
        }

        internal override void MoveObject(double dx, double dy, double dz = 0, int hitIndex = -1)
        {
            // Only x and y move and dz is ignored; a zero move returns before CalcRange. Example:
            // Position (10, 5) with dx 2 and dy -1 becomes (12, 4), and the range collapses to
            // that point.
            if (dx == 0 && dy == 0)
                return;

            Position.x += dx;
            Position.y += dy;

            CalcRange();
        }

        internal override void MoveScaleInGroup(XVertex3d vBasePoint, double scaleX, double scaleY, double changeCx, double changeCy, bool isSameRatio = false)
        {
            // Returns without change for a null base point or a 1:1 scale. ChangeScale may rewrite
            // both factors through ref before use, and the position is then scaled about
            // vBasePoint with no centre offset and no rotation.
            if (vBasePoint is null || (scaleX == 1 && scaleY == 1))
                return;

            ChangeScale(ref scaleX, ref scaleY, isSameRatio);

            _position = Nan.CalcScalingVertex(Position, vBasePoint, scaleX, scaleY, 0, 0, 0);
            CalcRange();
        }

        internal override void MoveScaleInGroup(double sfx0, double sfx1, double sfy0, double sfy1)
        {
            // Same linear map as Normalize, but followed by CalcRange. Example: x 3 with sfx1 2
            // and sfx0 10 gives 16.
            Position.x = Position.x * sfx1 + sfx0;
            Position.y = Position.y * sfy1 + sfy0;

            CalcRange();
        }

        internal override NanObj? HitTest(XVertex3d vt, double wpp, ref XHitFlag hit)
        {
            if (Hide)
            {
                hit.Flag = eHitFlag.NULL;
                hit.Index = -1;
                return null;
            }

            // The hit box is a square of half-width seven times wpp around the point, tested with
            // strict comparisons, and a hit always reports HIT_VERTEX at index 0. Example: wpp 0.5
            // gives td 3.5, so a click offset by (3, -2) hits and one offset by (4, 0) misses.
            double td = wpp * 7;

            if ((Math.Abs(vt.x - Position.x) < td) && (Math.Abs(vt.y - Position.y) < td))
            {
                hit.Flag = eHitFlag.HIT_VERTEX;
                hit.Index = 0;
                return this;
            }

            hit.Flag = eHitFlag.NULL;
            hit.Index = -1;
            return null;
        }

        /// <summary>
        /// Fills the corners only when RotateAngle is exactly 0 or 360, starting at (MinX, MaxY)
        /// and going through (MaxX, MaxY), (MaxX, MinY) and (MinX, MinY); at other angles _bound
        /// keeps its previous contents. Since the range is a single point, all four corners
        /// coincide.
        /// </summary>
        private void CalcBound()
        {
            if (RotateAngle == 0.0f || RotateAngle == 360.0f)
            {
                _bound[0].x = MinX; _bound[0].y = MaxY; _bound[0].z = 0;
                _bound[1].x = MaxX; _bound[1].y = MaxY; _bound[1].z = 0;
                _bound[2].x = MaxX; _bound[2].y = MinY; _bound[2].z = 0;
                _bound[3].x = MinX; _bound[3].y = MinY; _bound[3].z = 0;
            }
        }

        public override void CalcRange()
        {
            // Seeding with the extreme values and comparing against a single vertex leaves every
            // Min equal to the matching Max, so the range is the point itself.
            MinX = MinY = MinZ = System.Double.MaxValue;
            MaxX = MaxY = MaxZ = System.Double.MinValue;

            MinX = Position.x < MinX ? Position.x : MinX;
            MinY = Position.y < MinY ? Position.y : MinY;
            MinZ = Position.z < MinZ ? Position.z : MinZ;
            MaxX = Position.x > MaxX ? Position.x : MaxX;
            MaxY = Position.y > MaxY ? Position.y : MaxY;
            MaxZ = Position.z > MaxZ ? Position.z : MaxZ;

            CalcBound();
        }

        internal override void Normalize(double sfX0, double sfX1, double sfY0, double sfY1)
        {
            base.Normalize(sfX0, sfX1, sfY0, sfY1);

            // Maps x and y linearly as x * sfX1 + sfX0; z is untouched and the range is not
            // recalculated here.
            Position.x = Position.x * sfX1 + sfX0;
            Position.y = Position.y * sfY1 + sfY0;
        }

        public static new string ToObjectString()
        {
            return "NanPoint";
        }

        protected internal override XmlElement? GenerateDrawInfoXMLElem(XmlDocument? doc)
        {
            XmlElement? r = base.GenerateDrawInfoXMLElem(doc);
            if (r == null)
                return r;

            string str = string.Empty;
            XmlElement? sub;

            sub = doc?.CreateElement("PointType");
            if (sub != null)
            {
                str = PointType.ToString();
                sub.InnerText = str;
                r.AppendChild(sub);
            }
            sub = doc?.CreateElement("PointSize");
            if (sub != null)
            {
                str = $"{PointSize}";
                sub.InnerText = str;
                r.AppendChild(sub);
            }

            return r;
        }

        protected internal override bool LoadDrawInfoFromXMLElem(XmlElement? elem)
        {
            if (elem == null)
                return false;
            // Accepts either the DrawProperties element itself or a parent that contains it, so
            // LoadObjFromXMLElem can pass the whole NanPoint element.
            if (elem.Name != "DrawProperties")
            {
                elem = elem.SelectSingleNode("DrawProperties") as XmlElement;
                if (elem == null)
                    return false;
            }

            base.LoadDrawInfoFromXMLElem(elem);

            string str = string.Empty;

            XmlElement? sub;
            sub = elem.SelectSingleNode("PointType") as XmlElement;
            if (sub != null)
            {
                str = sub.InnerText;
                PointType = (ePointType)(Enum.Parse(typeof(ePointType), str));
            }
            sub = elem.SelectSingleNode("PointSize") as XmlElement;
            if (sub != null)
            {
                str = sub.InnerText;
                PointSize = Convert.ToDouble(str);
            }

            return true;
        }

        internal override XmlElement? GenerateObjXMLElem(XmlDocument? doc)
        {
            if (doc == null)
                return null;

            // The element name comes from ToObjectString, which LoadObjFromXMLElem checks when
            // reading it back.
            XmlElement r = doc.CreateElement(NanPoint.ToObjectString());

            SetBasicInfoXMLAttribute(r);

            XmlElement? sub = GenerateDrawInfoXMLElem(doc);
            if (sub != null)
                r.AppendChild(sub);

            // 좌표 저장
            sub = doc.CreateElement("Position");
            if (sub != null)
            {
                // Invariant culture with twelve decimals, comma separated; for example (1.5, 2, 0)
                // becomes 1.500000000000,2.000000000000,0.000000000000.
                string str = FormattableString.Invariant($"{Position.x:f12},{Position.y:f12},{Position.z:f12}");
                sub.InnerText = str;
                r.AppendChild(sub);
            }

            return r;
        }

        internal override bool LoadObjFromXMLElem(XmlElement? elem)
        {
            // IMPORTANT :: Children의 순서는 DrawPropertyies가 우선 위치한 후 Vertex가 저장 되었던 순서과 같다.
            double x = 0, y = 0, z = 0; string str = string.Empty;

            if (elem == null)
                return false;
            if (elem.Name != NanPoint.ToObjectString())
                return false;

            // Basic attributes and draw properties are applied before Position is looked up, so a
            // missing Position returns false after those have already changed this object.
            GetBasicInfoXMLAttribute(elem);

            LoadDrawInfoFromXMLElem(elem);

            // Vertex
            XmlElement? vertex = elem.SelectSingleNode("Position") as XmlElement;
            if (vertex == null)
                return false;

            // x, y and z start at 0, and SetPosition runs with whatever GetPosFromString leaves in
            // them.
            Nan.GetPosFromString(vertex.InnerText, ref x, ref y, ref z);
            SetPosition(x, y, z);

            return true;
        }
    }
}
