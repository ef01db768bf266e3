/*
 * Models a trapezoid annotation (or a parallelogram, when flagged) as four vertices derived from a
 * four-corner bounding rectangle kept in _bound. Set builds an axis-aligned bound from two points,
 * and CalcVertices insets that bound: a trapezoid loses 20% of its top edge at each end, and a
 * parallelogram has vertices 0 and 2 shifted by a quarter of the shorter side. Most edits
 * (scaling, moving the center, dragging vertex 0) change the vertices and then recompute in a
 * fixed order: CalcRange for the axis-aligned extent, CalcBound for the possibly rotated bounding
 * rectangle, and CalcSize for Width and Height. The shape round-trips through XML with its
 * vertices, bound and parallelogram flag.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Xml;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    /// <summary>
    /// Defines a trapezoid constructed by the 4 vertices
    /// </summary>
    public class NanTrapezoid : NanPolygon
    {
        /// <summary>
        /// Length of the bound edge from corner 0 to corner 1, cached by CalcSize; it is stale
        /// until CalcSize runs after the bound changes.
        /// </summary>
        private double _width;
        /// <summary>
        /// Gets the width of the trapezoid (longer line side)
        /// </summary>
        public double Width
        {
            get { return _width; }
        }

        /// <summary>
        /// Length of the bound edge from corner 0 to corner 3, cached by CalcSize together with
        /// _width.
        /// </summary>
        private double _height;
        /// <summary>
        /// Gets the height of the trapezoid
        /// </summary>
        public double Height
        {
            get { return _height; }
        }

        /// <summary>
        /// If TRUE, the trapezoid is same as the parallelogram
        /// </summary>
        public bool IsParallelogram { get; internal set; } 

        #region Constructors

        /// <summary>
        /// Constructs a new trapezoid
        /// </summary>
        public NanTrapezoid()
        {
            // The type tag and name go through the base fields, because the only public flag
            // setter here is internal.
            _type = eAnnType.Trapezoid;
            _name = "Trapezoid";
            // Four placeholder vertices are created up front because CalcVertices, HitTest and
            // MoveVertex write to and read from Vertices by index 0..3.
            for (int i = 0; i < 4; i++) Vertices.Add(new XVertex3d(0, 0, 0));
            SetScalable(true);
        }

        /// <summary>
        /// Creates a clone of this trapezoid (without handling tracker Pathes)
        /// </summary>
        protected override NanObj CreateClone()
        {
            // Returns a bare trapezoid with the constructor's defaults; Clone below restores the
            // parallelogram flag and recomputes range and size on the copy.
            return new NanTrapezoid();
        }

        /// <summary>
        /// Creates a clone of thir trapezoid (with handling tracker Pathes)
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // The base clone is cast back to this type, so CreateClone must keep returning a
            // NanTrapezoid.
            NanTrapezoid _obj = (NanTrapezoid)base.Clone();
            _obj.IsParallelogram = IsParallelogram;
            // Only the first four vertices are kept, matching the fixed layout that the
            // index-based methods expect.
            if (_obj.Vertices.Count > 4) _obj.Vertices.RemoveRange(4, _obj.Vertices.Count - 4);
            // Range runs before size so that MinX..MaxY match the trimmed vertex list; CalcSize
            // itself reads only the bound.
            _obj.CalcRange();
            _obj.CalcSize();
            return _obj;
        }

        /// <summary>
        /// Returns object name as string
        /// </summary>
        public static string ToObjectString()
        {
            return "NanTrapezoid";
        }

        internal override XmlElement GenerateObjXMLElem(XmlDocument doc)
        {
            // With no document there is nothing to build, and callers get null instead of an
            // element.
            if (doc == null) return null;
            // The element name is the same string that LoadObjFromXMLElem checks, so the two
            // methods must stay in step.
            XmlElement elem = doc.CreateElement(ToObjectString());

            SetBasicInfoXMLAttribute(elem);
            XmlElement drawInfoElem = base.GenerateDrawInfoXMLElem(doc);
            if (drawInfoElem != null) elem.AppendChild(drawInfoElem);

            // One scratch string is reused for every vertex text and later for the flag text.
            string strVertex = "";
            // Create "Vertices" ELement and add to the object
            XmlElement verticesElem = doc.CreateElement("Vertices");
            if (verticesElem != null)
            {
                // Every vertex in the list is written, not just four, so the output mirrors
                // whatever the list holds.
                for (int i = 0; i < Vertices.Count; i++)
                {
                    XVertex3d vt = Vertices[i];
                    XmlElement childElem = doc.CreateElement("Vertex");
                    if (childElem != null)
                    {
                        // Twelve fixed decimals per coordinate, in the invariant culture's number
                        // format.
                        strVertex = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", vt.x, vt.y, vt.z);
                        // Example: a vertex (2, 4, 0) is written as
                        // "2.000000000000,4.000000000000,0.000000000000".
                        childElem.InnerText = strVertex;
                        verticesElem.AppendChild(childElem);
                    }
                }
                // The Vertices element is appended even if it has no children, so a loader always
                // finds it.
                elem.AppendChild(verticesElem);
            }

            // Create "Bound" ELement and add to the object
            elem.AppendChild(GenerateBoundXMLElem(doc));

            // Create "IsParallelogram" Element and add to the object
            XmlElement isParallelogramElem = doc.CreateElement("IsParallelogram");
            if (isParallelogramElem != null)
            {
                // bool.ToString writes "True" or "False", which Convert.ToBoolean in the loader
                // reads back.
                strVertex = IsParallelogram.ToString();
                isParallelogramElem.InnerText = strVertex;
                elem.AppendChild(isParallelogramElem);
            }

            return elem;
        }

        /// <summary>
        /// Restores the shape from an element written by GenerateObjXMLElem, returns false if the
        /// name does not match or the Vertices element is missing, and leaves earlier partial
        /// changes in place on that failure.
        /// </summary>
        internal override bool LoadObjFromXMLElem(XmlElement elem)
        {
            if (elem == null) return false;
            // Rejects elements of other annotation types, so a caller can offer one element to
            // several loaders.
            if (elem.Name != ToObjectString()) return false;
            GetBasicInfoXMLAttribute(elem);
            // Basic attributes and draw info load before the geometry, so a failure on Vertices
            // below leaves those already applied.
            LoadDrawInfoFromXMLElem(elem);

            // Get "Vertices" Element
            XmlElement posElem = elem.SelectSingleNode("Vertices") as XmlElement;
            if (posElem == null) return false;
            double x = 0, y = 0, z = 0;
            string strPos = string.Empty;
            // Get Vertex child elments and fill its content
            Vertices.Clear();
            // Starts at the first Vertex child and walks following siblings; the walk ends at the
            // first sibling that is not an element, because the cast then gives null.
            for (XmlElement node = posElem.SelectSingleNode("Vertex") as XmlElement; node != null; node = node.NextSibling as XmlElement)
            {
                strPos = node.InnerText;
                // Text that does not parse is skipped without adding a vertex, so the list can
                // hold fewer than four entries afterwards.
                if(Nan.GetPosFromString(strPos, ref x, ref y, ref z))
                {
                    Vertices.Add(new XVertex3d(x, y, z));
                }
            }

            // The bound loads after the vertices; CalcSize below reads only the bound.
            LoadBoundFromXMLElem(elem);

            // Get "IsParallelogram" Element
            XmlElement isPallElem = elem.SelectSingleNode("IsParallelogram") as XmlElement;
            // A missing IsParallelogram element keeps the current flag value.
            if(isPallElem != null)
            {
                strPos = isPallElem.InnerText;
                // Convert.ToBoolean ignores case but throws FormatException for text other than
                // true or false.
                IsParallelogram = Convert.ToBoolean(strPos);
            }

            // Width and Height are rebuilt from the loaded bound because they are not stored in
            // the XML.
            CalcSize();
            return true;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Sets the coordinates of 2 anchor vertices and the flag whether whether the trapezoid is same as the parallelogram
        /// </summary>
        /// <param name="x1">X coordinate of the 1st vertex</param>
        /// <param name="y1">Y coordinate of the 1st vertex</param>
        /// <param name="z1">Z coordinate of the 1st vertex</param>
        /// <param name="x2">X coordinate of the 2nd vertex</param>
        /// <param name="y2">Y coordinate of the 2nd vertex</param>
        /// <param name="z2">Z coordinate of the 2nd vertex</param>
        /// <param name="isInitialParallelogram">If TRUE, the trapezoid will set like a line, and after setting, its vertices are changagle like the Parallelogram</param>
        public void Set(double x1, double y1, double z1, double x2, double y2, double z2, bool isInitialParallelogram = false)
        {
            // Resetting the angle makes the bound below axis-aligned, which the parallelogram
            // branch of CalcVertices relies on to skip its rotation.
            _rotateAngle = 0;

            // Get minX, minY, maxX, maxY
            double minX, minY, maxX, maxY;
            // Starting at the extreme opposite values lets the first comparison take each point's
            // coordinate; z values of the inputs are ignored.
            minX = minY = double.MaxValue;
            maxX = maxY = double.MinValue;

            // Example: points (0,0) and (10,4) give minX 0, minY 0, maxX 10, maxY 4.
            minX = (x1 < minX) ? x1 : minX;
            minY = (y1 < minY) ? y1 : minY;
            minX = (x2 < minX) ? x2 : minX;
            minY = (y2 < minY) ? y2 : minY;

            maxX = (x1 > maxX) ? x1 : maxX;
            maxY = (y1 > maxY) ? y1 : maxY;
            maxX = (x2 > maxX) ? x2 : maxX;
            maxY = (y2 > maxY) ? y2 : maxY;
            
            // Set the bound vertices from the two points
            _bound[0].x = minX;     _bound[0].y = maxY;     _bound[0].z = 0;
            // Corners run 0 top-left, 1 top-right, 2 bottom-right, 3 bottom-left (with y up), so
            // edge 0-1 is the top (Width) and edge 0-3 is a side (Height).
            _bound[1].x = maxX;     _bound[1].y = maxY;     _bound[1].z = 0;
            _bound[2].x = maxX;     _bound[2].y = minY;     _bound[2].z = 0;
            _bound[3].x = minX;     _bound[3].y = minY;     _bound[3].z = 0;

            // The flag must be set before CalcVertices, because it picks the parallelogram or
            // trapezoid branch.
            IsParallelogram = isInitialParallelogram;

            // Constructs paralogram using two bound points.
            CalcVertices();

            // Range follows the new vertices, and size follows the bound set above.
            CalcRange();
            CalcSize();
        }

        /// <summary>
        /// Calculates 4 trapezoid vertices from the bound points and the current rotation angle
        /// </summary>
        internal void CalcVertices()
        {
            // Works on _bound and the current angle, so the bound must already be up to date.
            XVertex3d[] vts = CalcVertices(_bound, RotateAngle);
            // Writes into the existing vertex objects in place rather than replacing them, so
            // Vertices must already hold at least four entries.
            for (int i = 0; i < vts.Length; i++)
            {
                Vertices[i].x = vts[i].x;
                Vertices[i].y = vts[i].y;
                Vertices[i].z = vts[i].z;
            }
        }

        /// <summary>
        /// Derives four shape vertices from a four-corner bound that may be rotated by angle,
        /// without changing the bound or the object's vertices.
        /// </summary>
        internal XVertex3d[] CalcVertices(XVertex3d[] bound, double angle)
        {
            XVertex3d[] vertices = new XVertex3d[4];

            double cx, cy;

            for (int i = 0; i < bound.Length; i++)
            {
                // Starts from copies of the bound corners so the caller's bound is not changed by
                // the edits below.
                vertices[i] = new XVertex3d(bound[i]);
            }

            // Center of the bound
            cx = (bound.Min(t => t.x) + bound.Max(t => t.x)) / 2;
            // The center is the middle of the bound's axis-aligned extent, which for a rotated
            // rectangle is still its true center.
            cy = (bound.Min(t => t.y) + bound.Max(t => t.y)) / 2;

            // If shorter side of the both is same, it makes a pallaelogram.
            if (IsParallelogram)
            {
                // The parallelogram offset is applied along x, so a rotated bound is first turned
                // back to axis-aligned around its center.
                if (angle != 0 && angle != 360)
                {
                    for (int i = 0; i < vertices.Length; i++)
                    {
                        vertices[i] = Nan.RotatePoint(vertices[i], cx, cy, -angle);
                    }
                }

                // calc lengths of the sides from Vertice 0 to 1 and from Vertice 0 to 3
                double Vertice0Vertext1, Vertice0Vertext3, movedValue;
                // Length of the top edge (corner 0 to 1) and of the left edge (corner 0 to 3).
                Vertice0Vertext1 = Math.Sqrt(Math.Pow((vertices[1].x - vertices[0].x), 2) + Math.Pow((vertices[1].y - vertices[0].y), 2));
                Vertice0Vertext3 = Math.Sqrt(Math.Pow((vertices[3].x - vertices[0].x), 2) + Math.Pow((vertices[3].y - vertices[0].y), 2));

                // Decides the smaller side of the parallelogram, Gets the 25% of the value, and makes it to the moved X value.
                movedValue = 0;
                // Example: for a 10 by 4 bound the shorter side is 4, so the offset is 1; vertex 0
                // goes from (0,4) to (1,4) and vertex 2 from (10,0) to (9,0), giving top and
                // bottom edges of length 9 that are still parallel.
                if (Vertice0Vertext1 < Vertice0Vertext3) movedValue = Vertice0Vertext1 * 0.25;
                else movedValue = Vertice0Vertext3 * 0.25;

                // Move the each X value of the Verices
                vertices[0].x += movedValue;
                vertices[2].x -= movedValue;

                // The same angle used to unrotate is applied again to restore the shape's
                // orientation.
                if (angle != 0 && angle != 360)
                {
                    for (int i = 0; i < vertices.Length; i++)
                    {
                        vertices[i] = Nan.RotatePoint(vertices[i], cx, cy, angle);
                    }
                }
            }
            // If not, it makes a trapezoid shape as this code.
            else
            {
                // A fifth of the top edge vector, taken along the edge so that it also works for a
                // rotated bound without unrotating it.
                var diff = (bound[1] - bound[0]) * 0.4 / 2;

                // Example: bound (0,4),(10,4),(10,0),(0,0) gives diff (2,0), a top edge from (2,4)
                // to (8,4) and an untouched bottom edge from (0,0) to (10,0).
                vertices[0] = bound[0] + diff;
                vertices[1] = bound[1] - diff;
                vertices[2] = new XVertex3d(bound[2]);
                vertices[3] = new XVertex3d(bound[3]);
            }

            // The array always has four entries, but they are filled from bound.Length, so a
            // shorter bound leaves slots null.
            return vertices;
        }

        /// <summary>
        /// Calculates for minX, maxX, minY, maxY of 4 trapezoid vertice
        /// </summary>
        private void CalcBound()
        {
            // Calcutlate minX, maxX, minY, maxY
            double minX, minY, maxX, maxY;
            // These accumulators are used only in the rotated branch.
            minX = minY = double.MaxValue;
            maxX = maxY = double.MinValue;

            // Calculates bounding vertices with rotating 
            if (RotateAngle == 0 || RotateAngle == 360)
            {
                // With no rotation the bound is the axis-aligned range, so CalcRange must have run
                // on the current vertices first.
                _bound[0].x = MinX; _bound[0].y = MaxY; _bound[0].z = 0;
                _bound[1].x = MaxX; _bound[1].y = MaxY; _bound[1].z = 0;
                _bound[2].x = MaxX; _bound[2].y = MinY; _bound[2].z = 0;
                _bound[3].x = MinX; _bound[3].y = MinY; _bound[3].z = 0;
            }
            // Calcultes the bound for rotated vertices.
            else
            {
                // Rotation pivot is the center of the current axis-aligned range, the same pivot
                // RotateObject uses when no center is given.
                var center = CalcCenter();
                XVertex3d rotVt = null;  
                // Once, make rotatated vertices and caclulate minX, maxX, minY, maxY
                for (int i = 0; i < Vertices.Count; i++)
                {
                    // Each vertex is turned back by the angle so that a tight axis-aligned box can
                    // be measured in the shape's own frame.
                    rotVt = Nan.RotatePoint(Vertices[i], center.x, center.y, -RotateAngle);
                    minX = (rotVt.x < minX) ? rotVt.x : minX;
                    minY = (rotVt.y < minY) ? rotVt.y : minY;
                    maxX = (rotVt.x > maxX) ? rotVt.x : maxX;
                    maxY = (rotVt.y > maxY) ? rotVt.y : maxY;
                }
                // Sets the bounding vertices from the minX, maxX, minY, maxY
                _bound[0].x = minX; _bound[0].y = maxY; _bound[0].z = 0;
                // The box corners use the same corner order as in Set.
                _bound[1].x = maxX; _bound[1].y = maxY; _bound[1].z = 0;
                _bound[2].x = maxX; _bound[2].y = minY; _bound[2].z = 0;
                _bound[3].x = minX; _bound[3].y = minY; _bound[3].z = 0;

                // To make the rectangle, Make rotated with the clockwise for this one.
                XVertex3d result = null;
                for(int i = 0; i <  _bound.Length; i++)
                {
                    // Rotating the box corners forward by the angle turns the box back into the
                    // shape's orientation, which gives a rotated rectangle that contains the
                    // vertices.
                    result = Nan.RotatePoint(_bound[i], center.x, center.y, RotateAngle);
                    _bound[i].x = result.x;
                    _bound[i].y = result.y;
                }
            }
        }

        /// <summary>
        /// Calculates range of all verices
        /// </summary>
        public override void CalcRange()
        {
            // With no vertices the extremes stay at MaxValue and MinValue.
            MinY = MinZ = MinX = double.MaxValue;
            MaxY = MaxZ = MaxX = double.MinValue;
            for (int i = 0; i < Vertices.Count; i++)
            {
                MinX = (Vertices[i].x < MinX) ? Vertices[i].x : MinX;
                MinY = (Vertices[i].y < MinY) ? Vertices[i].y : MinY;
                MinZ = (Vertices[i].z < MinZ) ? Vertices[i].z : MinZ;
                MaxX = (Vertices[i].x > MaxX) ? Vertices[i].x : MaxX;
                MaxY = (Vertices[i].y > MaxY) ? Vertices[i].y : MaxY;
                MaxZ = (Vertices[i].z > MaxZ) ? Vertices[i].z : MaxZ;
            }
        }

        private XVertex3d CalcCenter()
        {
            // Midpoint of the range box, z included; for a rotated shape this is the center of its
            // axis-aligned extent.
            return (new XVertex3d(MinX, MinY, MinZ) + new XVertex3d(MaxX, MaxY, MaxZ))/2;
        }

        /// <summary>
        /// Calculates width and height
        /// </summary>
        internal void CalcSize()
        {
            // Edge lengths are measured with Euclidean distance so they stay correct for a rotated
            // bound; for the 10 by 4 example Width is 10 and Height is 4. z is ignored.
            _width = Math.Sqrt(Math.Pow(_bound[0].x - _bound[1].x, 2) + Math.Pow(_bound[0].y - _bound[1].y, 2));
            _height = Math.Sqrt(Math.Pow(_bound[0].x - _bound[3].x, 2) + Math.Pow(_bound[0].y - _bound[3].y, 2));
        }
        #endregion

        /// <summary>
        /// Tests whether the given point hits the trapezoid, its frame or its trackers
        /// </summary>
        internal override NanObj HitTest(XVertex3d vt, double wpp, ref XHitFlag hit)
        {
            // A hidden shape reports no hit, even over its controls.
            if (Hide)
            {
                hit.Flag = eHitFlag.HIT_NONE;
                hit.Index = -1;
                return null;
            }

            // The rotate handle is checked before any geometry, so hovering it wins over the shape
            // underneath.
            if (IsRotatable && CtrlRotate != null && CtrlRotate.IsMouseOver)
            {
                hit.Flag = eHitFlag.HIT_ROTATE;
                hit.Index = -1;
                return this;
            }

            // wl is the base tolerance, wpp times the hit-test constant; wd widens it by half the
            // scaled line thickness so that thick strokes are easier to hit.
            double wl = wpp * Nan.XVCOBJ_HITTEST_WIDTH;
            double wd = wl + ThickUnit * (LineThick * 0.5);
            // Quick rejection: a point outside the bound's axis-aligned extent widened by wd
            // cannot touch the shape, so the polygon test below is skipped.
            if (vt.x < Bound.Min(t => t.x) - wd) { hit.Flag = eHitFlag.HIT_NONE; hit.Index = -1; return null; }
            if (vt.x > Bound.Max(t => t.x) + wd) { hit.Flag = eHitFlag.HIT_NONE; hit.Index = -1; return null; }
            if (vt.y < Bound.Min(t => t.y) - wd) { hit.Flag = eHitFlag.HIT_NONE; hit.Index = -1; return null; }
            if (vt.y > Bound.Max(t => t.y) + wd) { hit.Flag = eHitFlag.HIT_NONE; hit.Index = -1; return null; }
            
            // The result replaces hit, so its Index (an edge or vertex position) feeds the tracker
            // switch below.
            hit = Nan.IsPtOnPoly(vt, Vertices, wl, wd, true, false); // pnt in line frame
            // Only a line hit with index 0 or a fill hit counts as a hit on the body here; other
            // line hits fall through to the tracker check.
            if ((hit.Flag == eHitFlag.HIT_LINE && hit.Index == 0) || hit.Flag == eHitFlag.HIT_FILL)
            {
                return this;
            }

            // track
            for (int i = 0; i < CtrlScale.Count; i++)
            {
                // Only a hovered tracker with a Tag counts; the first one found in list order is
                // used.
                if (CtrlScale[i] != null && CtrlScale[i].IsMouseOver && CtrlScale[i].Tag != null)
                {
                    // Index 0..3 from the polygon test is mapped to the scale flags 4, 6, 7 and 5;
                    // any other index takes the tracker's own Tag as both flag and index.
                    switch (hit.Index)
                    {
                        case 0: hit.Flag = eHitFlag.HIT_SCALE_4; hit.Index = 4; break;
                        case 1: hit.Flag = eHitFlag.HIT_SCALE_6; hit.Index = 6; break;
                        case 2: hit.Flag = eHitFlag.HIT_SCALE_7; hit.Index = 7; break;                        
                        case 3: hit.Flag = eHitFlag.HIT_SCALE_5; hit.Index = 5; break;
                        default: hit.Flag = (eHitFlag)CtrlScale[i].Tag; hit.Index = (int)hit.Flag; break;                        
                    }
                    return this;
                }
            }

            // Inside a filled shape counts as a move hit; an outline-only shape is not hit by
            // points in its interior.
            if (_isDrawFill && Nan.IsPtInPolyCN(vt, Vertices))
            {
                hit.Flag = eHitFlag.HIT_MOVE;
                hit.Index = -1;
                return this;
            }
            hit.Flag = eHitFlag.HIT_NONE;
            hit.Index = -1;
            return null;
        }

        internal override void MoveScale(int nFlag, double dx, double dy, double dz = 0, double cx = 0, double cy = 0, double cz = 0, bool setCenter = false, bool isSame = false)
        {
            // After the base transform, the bound and size are rebuilt from the vertices; this
            // overload leaves range recomputation to the base call.
            base.MoveScale(nFlag, dx, dy, dz, cx, cy, cz, setCenter, isSame);
            CalcBound();
            CalcSize();
        }

        internal override void MoveScale(XVertex3d vBasePoint, double scaleX, double scaleY, bool isSameRatio = false, int nFlag = -1, double dx = 0, double dy = 0, bool isInGroup = false)
        {
            base.MoveScale(vBasePoint, scaleX, scaleY, isSameRatio, nFlag, dx, dy, isInGroup);
            // CalcRange must come before CalcBound because the unrotated branch of CalcBound
            // copies the range.
            CalcRange();
            CalcBound();
            CalcSize();
        }
        internal override void MoveScaleInGroup(XVertex3d vBasePoint, double scaleX, double scaleY, double changeCx, double changeCy, bool isSameRatio = false)
        {            
            // Scales with isInGroup set, then moves the shape so that its center lands on the
            // given point.
            MoveScale(vBasePoint, scaleX, scaleY, isSameRatio, -1, 0, 0, true);
            ChangeCenter(changeCx, changeCy);
        }

        internal override void ChangeCenter(double changeCx, double changeCy)
        {
            // The current center is the middle of the bound's axis-aligned extent.
            double cx = (Bound.Min(t => t.x) + Bound.Max(t => t.x)) / 2;
            double cy = (Bound.Min(t => t.y) + Bound.Max(t => t.y)) / 2;

            // Example: a bound spanning x 0..10 and y 0..4 has center (5,2); a target of (7,2)
            // gives a shift of (2,0).
            double dx = changeCx - cx;
            double dy = changeCy - cy;            

            // Calls the base version directly, not the override below, and then rebuilds range,
            // bound and size itself.
            base.MoveObject(dx, dy);

            CalcRange();
            CalcBound();
            CalcSize();
        }

        internal override XVertex3d MoveVertex(int nIndex, double dx, double dy, double dz = 0)
        {
            // Only vertex 0 can be dragged; any other index, or fewer than four vertices, returns
            // null without changing anything.
            if (nIndex != 0 || Vertices.Count < 4) return null;

            bool isSuccess = false;

            // The parallelogram helper moves vertex 0 and its opposite vertex 2; the trapezoid
            // helper moves both ends of the top edge, vertices 0 and 1.
            if(IsParallelogram) isSuccess = MoveVertexOnSameLineOnParallelogram(Vertices[0], Vertices[1], new XVertex3d(dx, dy, dz));
            else isSuccess = MoveVertexOnSameLineTrapezoid(Vertices[0], Vertices[1], new XVertex3d(dx, dy, dz));
            // A rejected move returns null and leaves range, bound and size as they were.
            if (!isSuccess) return null;

            CalcRange();
            CalcBound();
            CalcSize();
            // Returns the same vertex object that lives in the list, not a copy.
            return Vertices[0];
        }


        /// <summary>
        /// Slides vertex 0 along the line of edge 0-1 and moves vertex 2 by the opposite amount, so
        /// the shape stays a parallelogram; returns false for a zero drag or when vertex 0 would
        /// leave the bound.
        /// </summary>
        private bool MoveVertexOnSameLineOnParallelogram(XVertex3d v1, XVertex3d v2, XVertex3d diff)
        {
            // A drag with no component larger than double.Epsilon is treated as no move.
            if (Math.Abs(diff.x) <= double.Epsilon && Math.Abs(diff.y) <= double.Epsilon && Math.Abs(diff.z) <= double.Epsilon) return false;
            // Orders the two edge ends by x so the direction vector points rightward and its slope
            // sign is consistent.
            XVertex3d right = (v2.x - v1.x > double.Epsilon) ? v2 : v1;
            XVertex3d left = (right == v2) ? v1 : v2;
            XVertex3d vDiff = right - left;
            // For a horizontal edge only x changes, and vertex 0 must stay strictly between bound
            // corners 0 and 1 in x.
            if (Math.Abs(vDiff.y) <= double.Epsilon)
            {
                double value = Vertices[0].x + diff.x;
                if (value >= Bound[1].x || value <= Bound[0].x) return false;
                Vertices[0].x += diff.x;
                Vertices[2].x -= diff.x;
            }
            else
            {
                // 기울기
                double grad = vDiff.y / vDiff.x;
                // For a steep edge the y drag drives the move and x follows as dy/grad; example:
                // grad 2 and dy 4 move vertex 0 by (2,4) and vertex 2 by (-2,-4).
                if (grad < -1.0 || grad > 1.0)
                {
                    double value = Vertices[0].x + (diff.y / grad);
                    // Which bound corner lies on which side depends on the edge direction, so the
                    // allowed x interval is flipped when vertex 1 is left of vertex 0.
                    if (Vertices[1].x < Vertices[0].x)
                    {
                        if (value >= Bound[0].x || value <= Bound[1].x) return false;
                    }
                    else
                    {
                        if (value <= Bound[0].x || value >= Bound[1].x) return false;
                    }
                    Vertices[0].x += diff.y / grad;
                    Vertices[0].y += diff.y;
                    Vertices[2].x -= diff.y / grad;
                    Vertices[2].y -= diff.y;
                }
                else
                {
                    // For a shallow edge the x drag drives the move and y follows as dx*grad, so
                    // the point stays on the edge line.
                    double value = Vertices[0].x + (diff.x);
                    if (Vertices[1].x < Vertices[0].x)
                    {
                        if (value >= Bound[0].x || value <= Bound[1].x) return false;
                    }
                    else
                    {
                        if (value <= Bound[0].x || value >= Bound[1].x) return false;
                    }
                    Vertices[0].x += diff.x;
                    Vertices[0].y += diff.x * grad;
                    Vertices[2].x -= diff.x;
                    Vertices[2].y -= diff.x * grad;
                }
            }
            return true;
        }

        /// <summary>
        /// Slides vertices 0 and 1 toward or away from each other along their edge, so the top edge
        /// shrinks or grows evenly about its middle; returns false for a zero drag or when vertex 0
        /// would pass the bound corner or meet vertex 1.
        /// </summary>
        private bool MoveVertexOnSameLineTrapezoid(XVertex3d v1, XVertex3d v2, XVertex3d diff)
        {
            if (Math.Abs(diff.x) <= double.Epsilon && Math.Abs(diff.y) <= double.Epsilon && Math.Abs(diff.z) <= double.Epsilon) return false;
            XVertex3d right = (v2.x - v1.x > double.Epsilon) ? v2 : v1;
            XVertex3d left = (right == v2) ? v1 : v2;
            XVertex3d vDiff = right - left;
            // Horizontal edge example: vertex 0 at x 2 and vertex 1 at x 8 with dx 1 become 3 and
            // 7; dx 3 would make both 5 and is rejected, as is dx -2 when bound corner 0 is at x
            // 0.
            if (Math.Abs(vDiff.y) <= double.Epsilon)
            {
                double value1 = Vertices[0].x + diff.x;
                double value2 = Vertices[1].x - diff.x;
                if (value1 >= value2 || value1 <= Bound[0].x) return false;
                Vertices[0].x += diff.x;
                Vertices[1].x -= diff.x;
            }
            else
            {
                // 기울기
                double grad = vDiff.y / vDiff.x;
                // Steep edges use the y drag and shallow edges use the x drag, as in the
                // parallelogram helper, with vertex 1 mirroring vertex 0.
                if (grad < -1.0 || grad > 1.0)
                {
                    double value1 = Vertices[0].x + diff.y / grad;
                    double value2 = Vertices[1].x - diff.y / grad;
                    // When the edge runs right to left, the inequalities are reversed so that
                    // vertex 0 still stays between its bound corner and vertex 1.
                    if (Vertices[1].x < Vertices[0].x)
                    {
                        if (value1 >= Bound[0].x || value1 <= value2) return false;
                    }
                    else
                    {
                        if (value1 <= Bound[0].x || value1 >= value2) return false;
                    }
                    Vertices[0].x += diff.y / grad;
                    Vertices[0].y += diff.y;
                    Vertices[1].x -= diff.y / grad;
                    Vertices[1].y -= diff.y;
                }
                else
                {
                    double value1 = Vertices[0].x + diff.x;
                    double value2 = Vertices[1].x - diff.x;
                    if (Vertices[1].x < Vertices[0].x)
                    {
                        if (value1 >= Bound[0].x || value1 <= value2) return false;
                    }
                    else
                    {
                        if (value1 <= Bound[0].x || value1 >= value2) return false;
                    }
                    Vertices[0].x += diff.x;
                    Vertices[0].y += diff.x * grad;
                    Vertices[1].x -= diff.x;
                    Vertices[1].y -= diff.x * grad;
                }

            }
            return true;
        }

        internal override void MoveObject(double dx, double dy, double dz = 0, int hitIndex = -1)
        {
            // Returns early when both dx and dy are zero, even if dz is not zero.
            if (dx == 0 && dy == 0) return;
            // Bound and vertices are shifted together; a pure translation keeps Width, Height and
            // the bound's shape, so only the range is recomputed.
            for (int i = 0; i < _bound.Length; i++)
            {
                _bound[i].x += dx;
                _bound[i].y += dy;
                _bound[i].z += dz;
            }
            for (int i = 0; i < Vertices.Count; i++)
            {
                Vertices[i].x += dx;
                Vertices[i].y += dy;
                Vertices[i].z += dz;
            }
            CalcRange();
        }

        internal override void MoveScaleInGroup(double sfx0, double sfx1, double sfy0, double sfy1)
        {
            double xform0;
            double xform1;
            double yform0;
            double yform1;
            double ax;
            double ay;

            // CalcObjectScale supplies the linear maps x*xform1+xform0 and y*yform1+yform0 plus
            // the pivot (ax, ay) used to rotate back.
            CalcObjectScale(sfx0, sfx1, sfy0, sfy1, out xform0, out xform1, out yform0, out yform1, out ax, out ay);

            // The unrotation pivot is the center of the bound's axis-aligned extent.
            double cx = (_bound.Min(t => t.x) + _bound.Max(t => t.x)) / 2;
            double cy = (_bound.Min(t => t.y) + _bound.Max(t => t.y)) / 2;

            XVertex3d rotVt = null;
            foreach (XVertex3d vt in Vertices)
            {
                // Each vertex is scaled in the shape's unrotated frame so that the axes of the
                // scale match the shape's own sides.
                if (RotateAngle != 0 && RotateAngle != 360)
                {
                    rotVt = Nan.RotatePoint(vt, cx, cy, -RotateAngle);
                }
                else
                {
                    rotVt = new XVertex3d(vt);
                }
                rotVt.x = rotVt.x * xform1 + xform0;
                rotVt.y = rotVt.y * yform1 + yform0;
                if (RotateAngle != 0 && RotateAngle != 360)
                {
                    // The rotation back uses the pivot from CalcObjectScale, not the center the
                    // vertex was unrotated around.
                    rotVt = Nan.RotatePoint(rotVt, ax, ay, RotateAngle);
                }
                // Only x and y are written back; z keeps its old value.
                vt.x = rotVt.x;
                vt.y = rotVt.y;
            }
            
            // Range first, then bound, then size, because CalcBound reads the range.
            CalcRange();
            CalcBound();
            CalcSize();
        }

        internal override void RotateObject(double diffAngle)
        {
            if (!IsRotatable) return;
            // Without an explicit pivot the shape turns about the center of its axis-aligned
            // range.
            XVertex3d ct = CalcCenter();
            RotateObject(diffAngle, ct.x, ct.y);
        }
        internal override void RotateObject(double diffAngle, double cx, double cy)
        {
            if (!IsRotatable) return;
            XVertex3d rotVt = null;
            foreach (XVertex3d vt in Vertices)
            {
                // Null entries in the list are skipped rather than rotated.
                if (vt != null)
                {
                    rotVt = Nan.RotatePoint(vt, cx, cy, diffAngle);
                    vt.x = rotVt.x;
                    vt.y = rotVt.y;
                }
            }
            // The angle is accumulated without wrapping, so 350 plus 20 stores 370, which the 0
            // and 360 checks elsewhere treat as rotated.
            _rotateAngle = RotateAngle + diffAngle;
            CalcRange();
            // Size is not recomputed, because rotating the rectangle keeps its edge lengths.
            CalcBound();
        }

        public override void SetRotateAngle(double angle)
        {
            if (!IsRotatable) return;
            // Turns the absolute target into a relative turn; example: from 30 to 90 rotates by 60
            // about the range center.
            double diffAngle = angle - RotateAngle;
            RotateObject(diffAngle);
        }

        internal override void Normalize(double sfX0, double sfX1, double sfY0, double sfY1)
        {
            base.Normalize(sfX0, sfX1, sfY0, sfY1);
            // Width and Height are refreshed from the bound after the base normalization.
            CalcSize();
        }

        #region Not Supported
        /// <summary>
        /// These vertex-editing calls do nothing when made through this type, which keeps the fixed
        /// four-vertex layout intact.
        /// </summary>
        public void AddVertex(XVertex3d vt) { }
        public void AddVertex(double x, double y, double z) { }
        public void InsertVertex(int nIndex, XVertex3d vt) { }
        public void InsertVertex(int nIndex, double x, double y, double z) { }
        public void SetVertex(int nIndex, XVertex3d vt) { }
        public void SetVertex(int nIndex, double x, double y, double z) { }
        public void RemoveVertexAt(int nIndex) {}
        public void RemoveVertexAll() { }
        #endregion Not Supported
    }
}
