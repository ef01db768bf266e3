/*
 * Holds a straight-line annotation as two mutable vertices, a start and an end. From them it
 * derives an axis-aligned range and a four-corner bound, and it moves, scales and hit-tests the
 * line. It also writes the line to XML and reads it back. Setting vertex coordinates does not
 * refresh the range, so callers must run CalcRange afterwards, as Clone does. Two Path objects
 * each carry one figure with one PolyLineSegment for use by other code, and two static helpers
 * compute a point set back from the end and three arrow points.
 */
using Elnovex.NXDL;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    public class NanLine : NanObj
    {
        #region Values/Vars

        /// <summary>
        /// Only records that disposal happened; Dispose still forwards to the base class on every
        /// call.
        /// </summary>
        private bool _disposed = false;

        // Start shape at beginning of line
        public eShapeType StartShapeID { get; set; }

        // End shape at end of line
        public eShapeType EndShapeID { get; set; }
        /// <summary>
        /// Vertex setters write into these existing objects rather than replacing them, so a
        /// reference from GetStartVertex or GetEndVertex sees later moves until MoveScaleInGroup
        /// assigns new results to the fields.
        /// </summary>
        protected XVertex3d _startVt = new XVertex3d();
        protected XVertex3d _endVt = new XVertex3d();
        /// <summary>
        /// The constructor gives each path one PathGeometry with one figure; GetPathFigure1 and
        /// GetPathFigure2 depend on that Figures[0] existing.
        /// </summary>
        protected Path _path1 = new Path();
        protected Path _path2 = new Path();
        private double _startShapeRatio = 3d;  // Shape ratio (length ratio between shape and line) of Start shape.
        private XVertex3d _diffVt = new XVertex3d();  // The distance vector between start vertex and end vertex.
        private double _endShapeRatio = 3d;
        /// <summary>
        /// Only CalcDifferenceLineVertex updates this, so it is stale after any move until that
        /// method runs again.
        /// </summary>
        internal XVertex3d DiffVt { get { return _diffVt; } }

        // The shape ratio (the length ratio between shape and line) of Start shape.
        // Generally, the default ratio value is 3.
        public double StartShapeRatio
        {
            get { return _startShapeRatio; }
            set
            {
                // Clamps to at least 1, so 0.5 becomes 1 and 2.5 is kept; NaN fails the comparison
                // and also becomes 1.
                if (value >= 1d)
                    _startShapeRatio = value;
                else
                    _startShapeRatio = 1d;
            }
        }


        // The shape ratio (the length ratio between shape and line) of End shape.
        // Generally, the default ratio value is 3.
        public double EndShapeRatio
        {
            get { return _endShapeRatio; }
            set
            {
                // Same clamp as StartShapeRatio: any value below 1, or NaN, is stored as 1.
                if (value >= 1d)
                    _endShapeRatio = value;
                else
                    _endShapeRatio = 1d;
            }
        }
        #endregion

        /// <summary>
        /// Sets the type and name, uses a WPF Line as the shape, and turns off fill, rotation and
        /// scaling for this annotation.
        /// </summary>
        public NanLine()
        {
            _type = eAnnType.Line;
            _name = "Line";
            ShapeObj = new System.Windows.Shapes.Line();

            Initialize(ShapeObj);
            // The tag carries a back-reference to this annotation; both paths get the same kind of
            // tag below.
            ShapeObj.Tag = new NShapeTag { parent = this };
            SetIsDrawFill(false);
            SetRotatable(false);
            SetScalable(false);

            // Builds the geometry chain PathGeometry → Figures → PathFigure → Segments → one empty
            // PolyLineSegment for the first path.
            PathFigure pf = new PathFigure();
            PathSegmentCollection psc = new PathSegmentCollection();
            PolyLineSegment pls = new PolyLineSegment();
            psc.Add(pls);
            pf.Segments = psc;
            PathFigureCollection pfc = new PathFigureCollection();
            pfc.Add(pf);
            PathGeometry pg = new PathGeometry();
            pg.Figures = pfc;
            _path1.Data = pg;

            // New objects are created for the second path; reusing the first set would make both
            // paths share and edit the same geometry.
            pf = new PathFigure();
            psc = new PathSegmentCollection();
            pls = new PolyLineSegment();
            psc.Add(pls);
            pf.Segments = psc;
            pfc = new PathFigureCollection();
            pfc.Add(pf);
            pg = new PathGeometry();
            pg.Figures = pfc;
            _path2.Data = pg;

            _path1.Tag = new NShapeTag { parent = this };
            _path2.Tag = new NShapeTag { parent = this };
        }

        #region IDispose
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }

            base.Dispose(disposing);
        }
        #endregion


        /// <summary>
        /// Supplies a blank instance of this type; Clone casts the result of base.Clone() to
        /// NanLine.
        /// </summary>
        protected override NanObj CreateClone()
        {
            return new NanLine();
        }


        /// <summary>
        /// Copies coordinates by value through the x,y,z setters, so the clone does not share
        /// vertex objects with this line; CalcRange then brings its range in line with the copied
        /// vertices.
        /// </summary>
        public override object Clone()
        {
            NanLine newObj = (NanLine)base.Clone();
            this.GetStartVertex();
            this.GetEndVertex();
            newObj.SetStartVertex(_startVt);
            newObj.SetEndVertex(_endVt);
            newObj.StartShapeID = this.StartShapeID;
            newObj.EndShapeID = this.EndShapeID;
            newObj.StartShapeRatio = this.StartShapeRatio;
            newObj.EndShapeRatio = this.EndShapeRatio;

            newObj.CalcRange();
            return newObj;
        }
        /// <summary>
        /// Serves as the XML element name on write and as the required name on load, so changing it
        /// stops existing data from loading.
        /// </summary>
        public static string ToObjectString()
        {
            return "NanLine";
        }

        #region Set/Get Vertex

        /// <summary>Set starting vertex coordinate</summary>
        /// <param name="vt"> Starting vertex coordinate.</param>
        public void SetStartVertex(XVertex3d vt)
        {
            // Copies the three coordinates, not the object, so later changes to vt do not affect
            // this line.
            SetStartVertex(vt.x, vt.y, vt.z);
        }
        /// <summary>Set starting vertex coordinate</summary>
        /// <param name="x">x</param>
        /// <param name="y">y</param>
        /// <param name="z">z</param>
        public void SetStartVertex(double x, double y, double z)
        {
            // Does not call CalcRange; MinX..MaxZ and the bound stay stale until it runs.
            _startVt.x = x;
            _startVt.y = y;
            _startVt.z = z;
        }

        /// <summary>Set Ending vertex coordinate</summary>
        /// <param name="vt">Ending vertex coordinate.</param>
        public void SetEndVertex(XVertex3d vt)
        {
            SetEndVertex(vt.x, vt.y, vt.z);
        }

        /// <summary>Set Ending vertex coordinate</summary>
        /// <param name="x">x</param>
        /// <param name="y">y</param>
        /// <param name="z">z</param>
        public void SetEndVertex(double x, double y, double z)
        {
            _endVt.x = x;
            _endVt.y = y;
            _endVt.z = z;
        }


        internal Path GetPath1()
        {
            return _path1;
        }


        internal Path GetPath2()
        {
            return _path2;
        }


        /// <summary>
        /// Assumes Data is still the PathGeometry set in the constructor with at least one figure.
        /// </summary>
        internal PathFigure GetPathFigure1()
        {
            if (_path1 == null)
                return null;
            return (_path1.Data as PathGeometry).Figures[0];
        }


        internal PathFigure GetPathFigure2()
        {
            if (_path2 == null)
                return null;
            return (_path2.Data as PathGeometry).Figures[0];
        }
        #endregion

        #region Overrides
        /// <summary> Calculates the range (MinX, MinY, MinZ, MaxX, MaxY, MaxZ) and the bound
        /// from the start and end vertices.</summary>
        public override void CalcRange()
        {
            // The fields start non-null, but MoveScaleInGroup assigns them from
            // Nan.CalcScalingVertex, so this guard keeps the range untouched if either is null.
            if (_startVt == null || _endVt == null)
                return;

            // Per-axis min and max; for example, start (5,2,0) and end (1,8,0) give Min (1,2,0)
            // and Max (5,8,0).
            MinX = _startVt.x < _endVt.x ? _startVt.x : _endVt.x;
            MinY = _startVt.y < _endVt.y ? _startVt.y : _endVt.y;
            MinZ = _startVt.z < _endVt.z ? _startVt.z : _endVt.z;
            MaxX = _startVt.x > _endVt.x ? _startVt.x : _endVt.x;
            MaxY = _startVt.y > _endVt.y ? _startVt.y : _endVt.y;
            MaxZ = _startVt.z > _endVt.z ? _startVt.z : _endVt.z;

            CalcBound();

        }

        /// <summary>
        /// Writes the corners (MinX,MaxY), (MaxX,MaxY), (MaxX,MinY), (MinX,MinY) with z flattened
        /// to 0; it needs _bound to hold at least four vertices.
        /// </summary>
        private void CalcBound()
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
        /// <summary>
        /// Index 0 moves the start vertex and 1 moves the end vertex. Any other index moves nothing
        /// and returns null, but the range is still recomputed. The result is the live vertex
        /// object, not a copy.
        /// </summary>
        internal override XVertex3d MoveVertex(int nIndex, double dx, double dy, double dz = 0)
        {
            XVertex3d vt = null;
            if (_startVt == null || _endVt == null)
                return null;

            if (nIndex == 0)
            {
                _startVt.x += dx;
                _startVt.y += dy;
                _startVt.z += dz;
                vt = _startVt;
            }

            if (nIndex == 1)
            {
                _endVt.x += dx;
                _endVt.y += dy;
                _endVt.z += dz;
                vt = _endVt;
            }
            CalcRange();
            return vt;
        }
        /// <summary>
        /// Returns at once when there is no base point or both scales are 1.
        /// </summary>
        internal override void MoveScaleInGroup(XVertex3d vBasePoint, double scaleX, double scaleY, double changeCx, double changeCy, bool isSameRatio = false)
        {
            if (vBasePoint == null || scaleX == 1 && scaleY == 1)
                return;

            ChangeScale(ref scaleX, ref scaleY, isSameRatio);
            // This centre from before scaling is passed to the scaling helper together with the
            // rotation angle.
            double xcen = (MinX + MaxX) / 2;
            double ycen = (MinY + MaxY) / 2;

            // Entire bounding box scaling - the Start and End vertex is scaled as same as topleft vertex
            _startVt = Nan.CalcScalingVertex(_startVt, vBasePoint, scaleX, scaleY, xcen, ycen, RotateAngle);
            _endVt = Nan.CalcScalingVertex(_endVt, vBasePoint, scaleX, scaleY, xcen, ycen, RotateAngle);
            CalcRange();

            // Recomputes the centre after scaling and shifts the line so it lands on the requested
            // centre; a new centre of (10,10) with changeCx 12 and changeCy 9 moves it by (2,-1).
            xcen = (MinX + MaxX) / 2;
            ycen = (MinY + MaxY) / 2;
            double dx = changeCx - xcen;
            double dy = changeCy - ycen;
            MoveObject(dx, dy);
        }

        /// <summary>
        /// Converts group factors into this object's factors; the changed-centre outputs are not
        /// used here.
        /// </summary>
        internal override void MoveScaleInGroup(double sfx0, double sfx1, double sfy0, double sfy1)
        {
            CalcObjectScale(sfx0, sfx1, sfy0, sfy1, out double l_sfx0, out double l_sfx1, out double l_sfy0, out double l_sfy1, out double obj_changedCx, out double obj_changedCy);
            ApplyScale(l_sfx0, l_sfx1, l_sfy0, l_sfy1);
        }

        /// <summary>
        /// Applies x' = x*sfx1 + sfx0, and likewise for y; with sfx1 = 2 and sfx0 = 5, x = 3
        /// becomes 11. The z coordinates are unchanged.
        /// </summary>
        internal void ApplyScale(double sfx0, double sfx1, double sfy0, double sfy1)
        {
            _startVt.x = _startVt.x * sfx1 + sfx0;
            _startVt.y = _startVt.y * sfy1 + sfy0;
            _endVt.x = _endVt.x * sfx1 + sfx0;
            _endVt.y = _endVt.y * sfy1 + sfy0;
            CalcRange();
        }

        /// <summary>Determine whether the object contains the specified vertex.</summary>
        /// <param name="vt">coordinates of a point</param>
        /// <param name="wpp">The specified shape contains the smallest unit of horizontal and vertical resolution per physical pixel.</param>
        /// <param name="hit">The result contained when checking the frame.</param>
        /// <returns>If the line contains the specified vertex, the line; otherwise null.</returns>
        internal override NanObj HitTest(XVertex3d vt, double wpp, ref XHitFlag hit)
        {
            // A hidden line never reports a hit and resets the flag and index.
            if (Hide)
            {
                hit.Flag = eHitFlag.H_NONE;
                hit.Index = -1;
                return null;
            }
            double edge = wpp * Nan.XVCOBJ_HITTEST_WIDTH;  // For easier selection, add 4 pixels margin.
            // Tolerance is the selection margin plus half the line thickness in world units; with
            // ThickUnit 1 and LineThick 2 this adds 1 to edge.
            double L_W = edge + ThickUnit * (LineThick / 2.0);
            // Rejects points outside the range widened by the tolerance before the exact segment
            // test.
            if (vt.x < MinX - L_W || vt.x > MaxX + L_W || vt.y < MinY - L_W || vt.y > MaxY + L_W)
            {
                hit.Flag = eHitFlag.H_NONE;
                hit.Index = -1;
                return null;
            }

            // Passes the segment as a two-point list to Nan.IsPtOnPoly, and this overwrites hit.
            List<XVertex3d> pts = new List<XVertex3d>();
            pts.Add(_startVt);
            pts.Add(_endVt);
            hit = Nan.IsPtOnPoly(vt, pts, edge, L_W, false, false);
            if (hit.Flag == eHitFlag.H_INBOUNDARY || hit.Flag == eHitFlag.H_ONBOUNDARY)
                return this;

            // If the point is not on the line, a scale handle under the mouse counts as a hit. Its
            // Tag holds the eHitFlag, and the index is set to that flag's numeric value.
            for (int i = 0; i < this.CtrlScale.Count; i++)
            {
                if (CtrlScale[i] != null)
                {
                    if (CtrlScale[i].IsMouseOver && CtrlScale[i].Tag != null)
                    {
                        hit.Flag = (eHitFlag)CtrlScale[i].Tag;
                        hit.Index = (int)hit.Flag;
                        return this;
                    }
                }
            }

            hit.Flag = eHitFlag.H_NONE;
            hit.Index = -1;
            return null;
        }

        /// <summary>Returns the coordinates of the start vertex.</summary>
        /// <returns>start vertex</returns>
        public XVertex3d GetStartVertex()
        {
            return _startVt;
        }

        /// <summary>Returns the coordinates of the end vertex.</summary>
        /// <returns>end vertex</returns>
        public XVertex3d GetEndVertex()
        {
            return _endVt;
        }
        /// <summary>
        /// Only x and y move; dz and hitIndex are ignored. A zero move returns before CalcRange.
        /// </summary>
        internal override void MoveObject(double dx, double dy, double dz = 0, int hitIndex = -1)
        {
            if (dx == 0 && dy == 0) return;   // prevent unnecessary calling
            if (_startVt != null)
            {
                _startVt.x += dx;
                _startVt.y += dy;
            }
            if (_endVt != null)
            {
                _endVt.x += dx;
                _endVt.y += dy;
            }
            this.CalcRange();
        }
        /// <summary>The length to find the straight line position of the vertices.</summary>
        /// <param name="start">시작정점</param>
        /// <param name="end">끝정점</param>
        /// <param name="distance">Length of the starting vertex in search of locations according to the lower-end vertex.</param>
        /// <param name="pt">If you find a vertex by the length of the starting vertex is returned, the result values not computed vertices vertices.</param>
        internal static void GetDistancePointOnLine(XVertex3d start, XVertex3d end, double distance, ref XVertex3d pt)
        {
            // Finds the point lying `distance` back from end toward start. Only pt.x and pt.y are
            // written, so pt must already exist.
            double dx = end.x - start.x;
            double dy = end.y - start.y;
            // Vertical case. If both vertices are equal, dy is 0, so pt becomes (start.x, end.y +
            // distance).
            if (start.x == end.x)
            {
                pt.x = start.x;
                if (dy > 0)
                    pt.y = end.y - distance;
                else
                    pt.y = end.y + distance;
                return;
            }
            if (start.y == end.y)
            {
                pt.y = start.y;
                if (dx > 0)
                    pt.x = end.x - distance;
                else
                    pt.x = end.x + distance;
                return;
            }

            // Uses absolute deltas to get an angle in the first quadrant, and each axis sign is
            // applied below. For start (0,0), end (3,4) and distance 2.5, the offset is (1.5,2)
            // and pt is (1.5,2).
            double theta = Math.Atan2(Math.Abs(dy), Math.Abs(dx));
            double offsetX = distance * Math.Cos(theta);
            double offsetY = distance * Math.Sin(theta);

            if (dx >= 0)
                pt.x = end.x - offsetX;
            else
                pt.x = end.x + offsetX;

            if (dy >= 0)
                pt.y = end.y - offsetY;
            else
                pt.y = end.y + offsetY;
        }
        /// <summary>Returns the position of the arrow by vertices.</summary>
        /// <param name="start">시작정점</param>
        /// <param name="end">끝정점</param>
        /// <param name="vert">An array of three points that receives the result</param>
        internal static void GetArrowPoints(XVertex3d start, XVertex3d end, ref XVertex3d[] vert)
        {
            // Builds a triangle with its base across start and its tip at end. vert[0] and vert[2]
            // must be existing objects; vert[1] is replaced by a new copy of end.
            double dx, dy;  //the difference
            double dlen;    // length
            double angle;
            double sinT, cosT;
            dx = end.x - start.x;
            dy = end.y - start.y;
            dlen = Math.Sqrt(dx * dx + dy * dy);
            angle = Math.Atan2(dy, dx);
            // The half-width is proportional to the line length, so the triangle's proportions
            // stay the same whatever its size.
            vert[0].y = dlen * 0.577;
            vert[1].y = -dlen * 0.577;
            vert[0].x = vert[1].x = 0;
            sinT = Math.Sin(angle);
            cosT = Math.Cos(angle);
            // vert[2] and vert[0] are start offset at right angles on opposite sides. For start
            // (0,0) and end (10,0), they are (0,5.77) and (0,-5.77), and vert[1] is (10,0). A
            // zero-length line puts all three at start.
            vert[2].x = start.x + (-vert[0].y) * sinT;
            vert[2].y = start.y + (vert[0].y) * cosT;
            vert[0].x = start.x + (-vert[1].y) * sinT;
            vert[0].y = start.y + (vert[1].y) * cosT;
            vert[1] = new XVertex3d(end);
        }

        /// <summary>
        /// The base class normalizes first, then both vertices get the same linear map as
        /// ApplyScale; the range is not recomputed here.
        /// </summary>
        internal override void Normalize(double sfX0, double sfX1, double sfY0, double sfY1)
        {
            base.Normalize(sfX0, sfX1, sfY0, sfY1);
            _startVt.x = _startVt.x * sfX1 + sfX0;
            _startVt.y = _startVt.y * sfY1 + sfY0;
            _endVt.x = _endVt.x * sfX1 + sfX0;
            _endVt.y = _endVt.y * sfY1 + sfY0;
        }


        #endregion

        internal void CalcDifferenceLineVertex()
        {
            // Stores end minus start, for example (1,1) to (4,5) gives (3,4).
            _diffVt = _endVt - _startVt;
        }


        #region Set/Get Attributes
        /// <summary>
        /// Adds the shape IDs as enum names and the ratios after the base draw properties; returns
        /// at once when the base produces no element.
        /// </summary>
        protected internal override XmlElement GenerateDrawInfoXMLElem(XmlDocument doc)
        {
            XmlElement elem = base.GenerateDrawInfoXMLElem(doc);
            if (elem == null)
                return elem;

            string val = string.Empty;

            System.Xml.XmlElement node = doc.CreateElement("StartShape");
            if (node != null)
            {
                val = this.StartShapeID.ToString();
                node.InnerText = val;
                elem.AppendChild(node);
            }

            node = doc.CreateElement("EndShape");
            if (node != null)
            {
                val = this.EndShapeID.ToString();
                node.InnerText = val;
                elem.AppendChild(node);
            }

            node = doc.CreateElement("StartShapeRatio");
            if (node != null)
            {
                // Ratios use the current culture both here and when TryParse reads them back,
                // unlike the vertex text, which uses the invariant culture.
                node.InnerText = _startShapeRatio.ToString();
                elem.AppendChild(node);
            }

            node = doc.CreateElement("EndShapeRatio");
            if (node != null)
            {
                node.InnerText = _endShapeRatio.ToString();
                elem.AppendChild(node);
            }

            return elem;
        }


        /// <summary>
        /// Accepts either the DrawProperties element itself or a parent holding one; if neither is
        /// found, returns false without loading anything.
        /// </summary>
        protected internal override bool LoadDrawInfoFromXMLElem(XmlElement elem)
        {
            if (elem == null)
                return false;
            if (elem.Name != "DrawProperties")
            {
                elem = elem.SelectSingleNode("DrawProperties") as XmlElement;
                if (elem == null)
                    return false;
            }

            base.LoadDrawInfoFromXMLElem(elem);

            string val = string.Empty;
            System.Xml.XmlElement node = elem.SelectSingleNode("StartShape") as XmlElement;
            if (node != null)
            {
                val = node.InnerText;
                // Enum.Parse throws when the text is not an eShapeType name.
                this.StartShapeID = (eShapeType)Enum.Parse(typeof(eShapeType), val);
            }

            node = elem.SelectSingleNode("EndShape") as XmlElement;
            if (node != null)
            {
                val = node.InnerText;
                this.EndShapeID = (eShapeType)Enum.Parse(typeof(eShapeType), val);
            }

            node = elem.SelectSingleNode("StartShapeRatio") as XmlElement;
            if (node != null)
            {
                val = node.InnerText;
                // A missing node keeps the current ratio, unparsable text resets it to 3, and
                // parsed values pass through the clamp, so 0 loads as 1.
                if (double.TryParse(val, out double d))
                {
                    this.StartShapeRatio = d;
                }
                else
                {
                    this.StartShapeRatio = 3;
                }
            }

            node = elem.SelectSingleNode("EndShapeRatio") as XmlElement;
            if (node != null)
            {
                val = node.InnerText;
                if (double.TryParse(val, out double d))
                {
                    this.EndShapeRatio = d;
                }
                else
                {
                    this.EndShapeRatio = 3;
                }
            }
            return true;
        }
        #endregion



        #region
        /// <summary>
        /// Writes an element named by ToObjectString with the basic attributes, the draw
        /// properties, then StartVertex and EndVertex.
        /// </summary>
        internal override XmlElement GenerateObjXMLElem(XmlDocument doc)
        {
            if (doc == null)
                return null;
            System.Xml.XmlElement elem = doc.CreateElement(ToObjectString());
            SetBasicInfoXMLAttribute(elem);

            System.Xml.XmlElement node = null;

            node = GenerateDrawInfoXMLElem(doc);
            if (node != null)
                elem.AppendChild(node);

            string val = string.Empty;

            node = doc.CreateElement("StartVertex");
            if (node != null)
            {
                // Writes invariant-culture text with twelve decimals, comma-separated, such as
                // "1.500000000000, 2.000000000000, 0.000000000000".
                val = string.Format(CultureInfo.InvariantCulture, "{0:f12}, {1:f12}, {2:f12}", _startVt.x, _startVt.y, _startVt.z);
                node.InnerText = val;
                elem.AppendChild(node);
            }

            node = doc.CreateElement("EndVertex");
            if (node != null)
            {
                val = string.Format(CultureInfo.InvariantCulture, "{0:f12}, {1:f12}, {2:f12}", _endVt.x, _endVt.y, _endVt.z);
                node.InnerText = val;
                elem.AppendChild(node);
            }

            return elem;
        }

        /// <summary>
        /// Loads only an element whose name matches ToObjectString, and ignores the draw-properties
        /// result.
        /// </summary>
        internal override bool LoadObjFromXMLElem(XmlElement elem)
        {
            if (elem == null)
                return false;

            if (elem.Name != ToObjectString())
            {
                return false;
            }

            GetBasicInfoXMLAttribute(elem);
            LoadDrawInfoFromXMLElem(elem);

            double x = 0;
            double y = 0;
            double z = 0;
            double x2 = 0;
            double y2 = 0;
            double z2 = 0;

            string val = string.Empty;
            System.Xml.XmlElement node = elem.SelectSingleNode("StartVertex") as XmlElement;
            // A missing StartVertex fails before any vertex changes.
            if (node == null)
            {
                return false;
            }
            val = node.InnerText;
            Nan.GetPosFromString(val, ref x, ref y, ref z);
            this._startVt.x = x;
            this._startVt.y = y;
            this._startVt.z = z;

            node = elem.SelectSingleNode("EndVertex") as XmlElement;
            // A missing EndVertex returns false after the start vertex has already been
            // overwritten.
            if (node == null)
            {
                return false;
            }
            val = node.InnerText;
            Nan.GetPosFromString(val, ref x2, ref y2, ref z2);
            this._endVt.x = x2;
            this._endVt.y = y2;
            this._endVt.z = z2;


            // The range is not recalculated here, so callers need CalcRange after loading.
            return true;
        }
        #endregion
    }
}
