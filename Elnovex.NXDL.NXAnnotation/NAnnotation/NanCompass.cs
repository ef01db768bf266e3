/*
 * Keeps a compass annotation as a CompassParts set of polygons and polylines whose vertices sit in
 * drawing coordinates and are changed in place. CreateCompass builds a template for each
 * eCompassType in a 0..1 square, and Set or SetCompassType stretch that template over a box.
 * Rotation, move and scale methods transform the vertices, then refresh the four corners in _bound
 * through CalcBound and the MinX..MaxY range through CalcRange. CalcCenter reads that range, so
 * the order of those refreshes decides which pivot later steps use. XML save and load carry the
 * type, draw info, bound and parts, and HitTest checks the padded box, the scale handles and then
 * the parts.
 */
using System.Linq;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{    
    /// <summary>
    /// Parts must be assigned by Set, SetCompassType, LoadObjFromXMLElem or Clone before the move,
    /// scale, range, hit-test, clone or save methods run, because they read Parts without a null
    /// check; SetRotateAngle is the one method that tests it for null.
    /// </summary>
    public class NanCompass : NanObj
    {
        /// <summary>
        /// Created as a Path and set up with Initialize in the constructor like ShapeObj, but it
        /// receives no NShapeTag there.
        /// </summary>
        internal Shape PolylineShapeObj;
        /// <summary>
        /// Built and initialized the same way as PolylineShapeObj.
        /// </summary>
        internal Shape SecondColorShapeObj;

        /// <summary>
        /// Chosen through SetCompassType, copied by Clone and read from the CompassType attribute
        /// on load; Set builds its template from whatever value is current.
        /// </summary>
        public eCompassType CompassType { get; internal set; }
        /// <summary>
        /// These vertices are the drawn geometry itself: moves, rotations and scales overwrite
        /// their x and y, and z in some paths, instead of keeping a separate transform.
        /// </summary>
        internal CompassParts Parts { get; private set; }

        public NanCompass()
        {
            // ToObjectString, not _name, gives the XML element name used for saving and loading.
            _type = eAnnType.Compass;
            _name = "Compass";
            
            // All three shapes are Path objects passed through the same Initialize call below.
            ShapeObj = new Path();
            PolylineShapeObj = new Path();
            SecondColorShapeObj = new Path();
            
            Initialize(ShapeObj);
            Initialize(PolylineShapeObj);
            Initialize(SecondColorShapeObj);

            // Only ShapeObj is tagged, so only that shape leads back to this annotation through
            // tag.parent.
            NShapeTag tag = new NShapeTag();
            tag.parent = this;
            ShapeObj.Tag = tag;
            
            // Rotation is switched off through SetRotatable, yet SetRotateAngle below still turns
            // Parts when it is called directly, and SetCompassType depends on that.
            SetRotatable(false);

            // Default colours for a new compass: red lines on a white background.
            _lineColor = Colors.Red;
            _backColor = Colors.White;
        }

        /// <summary>
        /// Returns a fresh NanCompass whose constructor has already built and initialized its three
        /// shapes.
        /// </summary>
        protected override NanObj CreateClone()
        {
            return new NanCompass();
        }

        /// <summary>
        /// CompassType is copied as a value, while Parts gets the object returned by
        /// CompassParts.Clone instead of the same reference. This throws when Parts is still null.
        /// </summary>
        public override object Clone()
        {
            var clone = (NanCompass)base.Clone();

            clone.CompassType = CompassType;
            clone.Parts = (CompassParts)Parts.Clone(); 
            return clone;
        }

        /// <summary>
        /// Hides the base static method with new. The returned name is the element name written by
        /// GenerateObjXMLElem and checked by LoadObjFromXMLElem, so changing it stops saved
        /// compasses from loading.
        /// </summary>
        public static new string ToObjectString()
        {
            return "NanCompass";
        }
        
        /// <summary>
        /// Returns null for a null document. Otherwise writes the basic attributes and the
        /// CompassType attribute, then appends draw info, bound and parts as children in that
        /// order, each only when its generator returns an element.
        /// </summary>
        internal override System.Xml.XmlElement GenerateObjXMLElem(System.Xml.XmlDocument doc)
        {
            if (doc == null)
            {
                return null;
            }
            var objElem = doc.CreateElement(ToObjectString());
            SetBasicInfoXMLAttribute(objElem);

            // Written as the enum member name so that LoadObjFromXMLElem can read it back with
            // Enum.TryParse.
            objElem.SetAttribute("CompassType", CompassType.ToString());

            var drawInfoElem = GenerateDrawInfoXMLElem(doc);
            if (drawInfoElem != null)
            {
                objElem.AppendChild(drawInfoElem);
            }

            var boundElem = GenerateBoundXMLElem(doc);
            if (boundElem != null)
            {
                objElem.AppendChild(boundElem);
            }

            var partsElem = Parts.GenerateObjXMLElem(doc);
            if (partsElem != null)
            {
                objElem.AppendChild(partsElem);
            }
            return objElem;
        }

        /// <summary>
        /// Returns false and changes nothing for a null element or one whose name is not
        /// "NanCompass". Otherwise it loads and returns true whatever the children hold. The bound
        /// is read last from the saved values rather than recomputed from Parts, and MinX..MaxY are
        /// not recalculated here.
        /// </summary>
        internal override bool LoadObjFromXMLElem(System.Xml.XmlElement elem)
        {
            if (elem == null)
            {
                return false;
            }

            if (elem.Name != ToObjectString())
            {
                return false;
            }

            GetBasicInfoXMLAttribute(elem);

            LoadDrawInfoFromXMLElem(elem);

            // A missing or unrecognized attribute falls back to Type0 instead of failing the load.
            if (System.Enum.TryParse(elem.GetAttribute("CompassType"), out eCompassType ct))
                CompassType = ct;
            else
                CompassType = eCompassType.Type0;
            // Looks for a direct child named by CompassParts.ToObjectString. Parts is replaced
            // with a new CompassParts before loading, so the previous parts are dropped even when
            // no such child exists and null is passed on.
            var partsElem = elem.SelectSingleNode(CompassParts.ToObjectString()) as System.Xml.XmlElement;
            Parts = new CompassParts();
            Parts.LoadObjFromXMLElem(partsElem);

            LoadBoundFromXMLElem(elem);
            return true;
        }
        /// <summary>
        /// Rebuilds the four _bound corners as the box of the parts in the compass's own unrotated
        /// frame. With no rotation the box comes straight from the vertices. Otherwise the parts
        /// are turned back by -RotateAngle about CalcCenter, measured, and turned forward again,
        /// and the new corners are turned forward by the same angle, so the box stays tight around
        /// a rotated compass. CalcCenter reads MinX..MaxY, which callers refresh with CalcRange
        /// only after this method, so the pivot is the range from before the current change.
        /// </summary>
        void CalcBound()
        {
            // Starting at the opposite extremes lets the first vertex set all four values; with no
            // vertices the corners end up at double.MaxValue and double.MinValue.
            double minx = double.MaxValue, maxx = double.MinValue;
            double miny = double.MaxValue, maxy = double.MinValue;
            var action = new System.Action(() => {
                foreach (var v in Parts)
                {
                    minx = System.Math.Min(minx, v.x);
                    maxx = System.Math.Max(maxx, v.x);
                    miny = System.Math.Min(miny, v.y);
                    maxy = System.Math.Max(maxy, v.y);
                }
                // Corner order is 0 = (minx, maxy), 1 = (maxx, maxy), 2 = (maxx, miny), 3 = (minx,
                // miny), the left-top, right-top, right-bottom, left-bottom order that HitTest
                // maps scale handles to. For vertices spanning x 2..6 and y 1..5 the corners are
                // (2,5), (6,5), (6,1), (2,1).
                _bound[0].x = minx;
                _bound[0].y = maxy;
                _bound[1].x = maxx;
                _bound[1].y = maxy;
                _bound[2].x = maxx;
                _bound[2].y = miny;
                _bound[3].x = minx;
                _bound[3].y = miny;
            }); 

            // Exact comparison: an angle of 360 takes the rotating branch even though it turns the
            // parts all the way round.
            if (RotateAngle == 0)
            {
                action();
            }
            else
            {
                var center = CalcCenter();
                // Turning by -RotateAngle undoes the current rotation, so the min/max inside
                // action measures the unrotated shape; z is overwritten too.
                foreach (var v in Parts)
                {
                    var rot = Nan.RotatePoint(v, center.x, center.y, -RotateAngle);
                    v.x = rot.x; v.y = rot.y; v.z = rot.z;
                }
                action();
                // Turns the parts back to where they were drawn; rounding from the two rotations
                // stays in the stored vertices.
                foreach (var v in Parts)
                {
                    var rot = Nan.RotatePoint(v, center.x, center.y, RotateAngle);
                    v.x = rot.x; v.y = rot.y; v.z = rot.z;
                }
                // The corners written by action are in the unrotated frame; turning them by
                // +RotateAngle about the same center places them around the drawn parts.
                foreach (var v in Bound)
                {
                    var rot = Nan.RotatePoint(v, center.x, center.y, RotateAngle);
                    v.x = rot.x; v.y = rot.y; v.z = rot.z;
                }
            }
        }

        /// <summary>
        /// Sets MinX..MaxY to the axis-aligned extent of the vertices as drawn, so for a rotated
        /// compass it follows the turned vertices, not the corners in _bound. With no parts the
        /// range is left at double.MaxValue and double.MinValue.
        /// </summary>
        public override void CalcRange()
        {
            double minx = double.MaxValue, maxx = double.MinValue;
            double miny = double.MaxValue, maxy = double.MinValue;
            foreach (var v in Parts)
            {
                minx = System.Math.Min(minx, v.x);
                maxx = System.Math.Max(maxx, v.x);
                miny = System.Math.Min(miny, v.y);
                maxy = System.Math.Max(maxy, v.y);
            }
            MinX = minx;
            MaxX = maxx;
            MinY = miny;
            MaxY = maxy;
        }
        /// <summary>
        /// Midpoint of the current range with z set to 0; a range of x 2..6 and y 1..5 gives (4, 3,
        /// 0). CalcBound and SetRotateAngle use this as their pivot.
        /// </summary>
        XVertex3d CalcCenter()
        {
            return new XVertex3d((MaxX + MinX) / 2, (MinY + MaxY) / 2, 0);
        }
        /// <summary>
        /// Swaps the template while keeping the box and the angle. The angle is first set to 0 so
        /// that _bound[3] and _bound[1] are the (minx, miny) and (maxx, maxy) corners of an
        /// axis-aligned box. The new template is stretched over that box, and restoring the old
        /// angle turns the new parts about the center and refreshes bound and range. Without the
        /// first SetRotateAngle(0) a rotated compass would be rebuilt between tilted corners.
        /// </summary>
        public void SetCompassType(eCompassType type)
        {
            var oldAngle = RotateAngle;
            SetRotateAngle(0);

            XVertex3d v0 = new XVertex3d(_bound[3]), v1 = new XVertex3d(_bound[1]);
            CompassType = type;
            Parts = CreateCompass(CompassType);
            double scaleX = 1.0, scaleY = 1.0, shiftX = 0, shiftY = 0;

            // The template's 0..1 span on each axis is paired with the box's span on that axis;
            // MoveVertexByScaleFactor then applies the resulting scale and shift to every vertex.
            Xfn.GetScaleFactor(0, 1, v0.x, v1.x, ref scaleX, ref shiftX);
            Xfn.GetScaleFactor(0, 1, v0.y, v1.y, ref scaleY, ref shiftY);

            foreach (var v in Parts)
            {
                MoveVertexByScaleFactor(v, scaleX, scaleY, shiftX, shiftY);
            }
            // The current angle is 0 at this point, so this turns the new parts by the full old
            // angle and recomputes _bound and the range.
            SetRotateAngle(oldAngle);
        }
        /// <summary>
        /// Places the current template in the box spanned by two opposite corners given in any
        /// order; the z arguments are ignored. Corners (5,8) and (1,2) give minx 1, miny 2, maxx 5,
        /// maxy 8 and bound corners (1,8), (5,8), (5,2), (1,2). No rotation is applied, and the
        /// range is set to the box itself rather than measured from the vertices.
        /// </summary>
        public void Set(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            var minx = System.Math.Min(x1, x2);
            var miny = System.Math.Min(y1, y2);
            var maxx = System.Math.Max(x1, x2);
            var maxy = System.Math.Max(y1, y2);

            // Replaces any existing parts, so earlier moves or scales of the parts are lost.
            Parts = CreateCompass(CompassType);
            double scaleX = 1.0, scaleY = 1.0, shiftX = 0, shiftY = 0;

            Xfn.GetScaleFactor(0, 1, minx, maxx, ref scaleX, ref shiftX);
            Xfn.GetScaleFactor(0, 1, miny, maxy, ref scaleY, ref shiftY);

            foreach (var v in Parts)
            {
                MoveVertexByScaleFactor(v, scaleX, scaleY, shiftX, shiftY);
            }

            // Set to the full box even when the template leaves margins. Type1 only reaches x
            // 0.10..0.90, so its bound and range here are wider than its vertices until a later
            // CalcBound or CalcRange measures them.
            _bound[0] = new XVertex3d(minx, maxy, 0);
            _bound[1] = new XVertex3d(maxx, maxy, 0);
            _bound[2] = new XVertex3d(maxx, miny, 0);
            _bound[3] = new XVertex3d(minx, miny, 0);
            MinX = minx;
            MinY = miny;
            MaxX = maxx;
            MaxY = maxy;
        }

        /// <summary>
        /// Rotates by the difference from the current angle about the range center, so going from
        /// 30 to 90 turns the parts by 60; only x and y are updated. With null Parts it returns
        /// before base.SetRotateAngle, leaving RotateAngle unchanged. After the base stores the new
        /// angle, CalcBound uses it to rebuild the tilted box and CalcRange measures the turned
        /// vertices.
        /// </summary>
        public override void SetRotateAngle(double angle)
        {
            var deltaAngle = angle - RotateAngle;
            if (Parts == null)
            {
                return;
            }
            XVertex3d center = CalcCenter();
            foreach (var v in Parts)
            {
                var nv = Nan.RotatePoint(v, center.x, center.y, deltaAngle);
                v.x = nv.x;
                v.y = nv.y;
            }

            base.SetRotateAngle(angle);

            CalcBound();
            CalcRange();
        }
        /// <summary>
        /// A zero dx and dy skip the move even when dz is not zero. Parts and the _bound corners
        /// shift by the same offset, so the box needs no recalculation; hitIndex plays no part
        /// here.
        /// </summary>
        internal override void MoveObject(double dx, double dy, double dz = 0, int hitIndex = -1)
        {
            if (dx == 0 && dy == 0)
            {
                return;
            }
            foreach (var v in Parts)
            {
                v.x += dx;
                v.y += dy;
                v.z += dz;
            }
            foreach (var v in _bound)
            {
                v.x += dx;
                v.y += dy;
                v.z += dz;
            }
            CalcRange();
        }
        /// <summary>
        /// Scales for a handle drag in the compass's own frame. Each vertex is turned back by
        /// -RotateAngle about (cx, cy), offset from the factor's center, multiplied by sf, shifted
        /// back and turned forward again. With no rotation, center (0,0) and sf (2,1,1), a vertex
        /// at (3,4) ends at (6,4). It returns early when scaling is disabled, when dx and dy are
        /// both 0, or when no change results.
        /// </summary>
        internal override void MoveScale(int nFlag, double dx, double dy, double dz = 0, double cx = 0, double cy = 0, double cz = 0, bool setCenter = false, bool isSame = false)
        {
            if (!IsScalable)
            {
                return;
            }
            if (dx == 0 && dy == 0)
            {
                return;
            }

            XVertex3d center = new XVertex3d(0, 0, 0);
            XVertex3d sf = GetMoveScaleFactor(out center, nFlag, dx, dy, dz, cx, cy, cz, setCenter);

            // No factor, or one equal to (1,1,1), means the drag produced no change.
            if (sf == null || sf == new XVertex3d(1.0, 1.0, 1.0))
            {
                return;
            }

            // ChangeScale may rewrite sf, depending on isSame, before it is applied.
            ChangeScale(ref sf, isSame);

            // Without setCenter the rotation pivot is the center of the current range;
            // GetMoveScaleFactor supplies the scaling center separately through center.
            if (!setCenter)
            {
                cx = (MinX + MaxX) / 2;
                cy = (MinY + MaxY) / 2;
            }

            // Null vertices are skipped rather than failing the whole scale.
            foreach (var v in Parts)
            {
                if (v != null)
                {
                    var gv = Nan.RotatePoint(v, cx, cy, -RotateAngle);
                    gv -= center;
                    gv.x *= sf.x;
                    gv.y *= sf.y;
                    gv.z *= sf.z;
                    var gnv = Nan.RotatePoint(gv + center, cx, cy, RotateAngle);
                    v.x = gnv.x;
                    v.y = gnv.y;
                    v.z = gnv.z;
                }
            }
            // CalcBound runs before CalcRange, so its pivot is the range from before the scaling.
            CalcBound();
            CalcRange();
            return;
        }
        
        /// <summary>
        /// Scales about vBasePoint and hands the range center and RotateAngle to
        /// Nan.CalcScalingVertex, so the scaling follows the compass's own frame. Group calls pass
        /// isInGroup to scale even when IsScalable is false. A null base point, or factors of
        /// exactly 1.0 on both axes, leave everything unchanged.
        /// </summary>
        internal override void MoveScale(XVertex3d vBasePoint, double scaleX, double scaleY, bool isSameRatio = false, int nFlag = -1, double dx = 0, double dy = 0, bool isInGroup = false)
        {
            if (!IsScalable && !isInGroup)
            {
                return;
            }

            if (vBasePoint == null)
            {
                return;
            }

            if (scaleX == 1.0 && scaleY == 1.0)
            {
                return;
            }

            // ChangeScale may adjust both factors when isSameRatio is set.
            ChangeScale(ref scaleX, ref scaleY, isSameRatio);

            // The center is taken once, before any vertex moves, so every vertex uses the same
            // pivot.
            var cx = (MinX + MaxX) / 2;
            var cy = (MinY + MaxY) / 2;

            foreach (var v in Parts)
            {
                if (v != null)
                {
                    var nv = Nan.CalcScalingVertex(v, vBasePoint, scaleX, scaleY, cx, cy, RotateAngle);
                    v.x = nv.x; v.y = nv.y; v.z = nv.z;
                }
            }
            CalcBound();
            CalcRange();
            return;
        }

        /// <summary>
        /// Scales with the group flag set, then shifts the whole compass so that the center of its
        /// new _bound lands on (changeCx, changeCy). If the scaled bound spans x 10..20 (center 15)
        /// and changeCx is 18, dx is 3. MoveObject does nothing when both offsets are 0.
        /// </summary>
        internal override void MoveScaleInGroup(XVertex3d vBasePoint, double scaleX, double scaleY, double changeCx, double changeCy, bool isSameRatio = false)
        {
            MoveScale(vBasePoint, scaleX, scaleY, isSameRatio, -1, 0, 0, isInGroup: true);

            // Measured after the scaling call, whose CalcBound has already rebuilt the corners.
            var cxBefore = (Bound.Min(t => t.x) + Bound.Max(t => t.x)) / 2;
            var cyBefore = (Bound.Min(t => t.y) + Bound.Max(t => t.y)) / 2;
            var dx = changeCx - cxBefore;
            var dy = changeCy - cyBefore;
            MoveObject(dx, dy, 0, -1);
            // Rebuilds the corners from the moved parts once more, pivoting on the range that
            // MoveObject just recalculated.
            CalcBound();

            return;
        }

        /// <summary>
        /// Applies a group scale given as offsets and factors: CalcObjectScale turns the four
        /// inputs into sfX0 and scaleX, sfY0 and scaleY, and a new center (cx, cy). Each vertex and
        /// each _bound corner is turned back about the old bound center, mapped with x * scaleX +
        /// sfX0 and y * scaleY + sfY0, then turned forward about the new center; scaleX 2 and sfX0
        /// 5 move x 3 to 11. Angles of 0 and 360 skip both turns. The corners are transformed
        /// rather than recomputed, and only the range is refreshed at the end.
        /// </summary>
        internal override void MoveScaleInGroup(double sfx0, double sfx1, double sfy0, double sfy1)
        {
            CalcObjectScale(sfx0, sfx1, sfy0, sfy1
                , out double sfX0, out double scaleX, out double sfY0, out double scaleY, out double cx, out double cy);
            // Taken from the corners before any of them change, so the parts and the corners share
            // one pivot for the reverse turn.
            var cx0 = (_bound.Min(t => t.x) + _bound.Max(t => t.x)) / 2;
            var cy0 = (_bound.Min(t => t.y) + _bound.Max(t => t.y)) / 2;

            XVertex3d calcVertex = null;

            foreach (var v in Parts)
            {
                if (RotateAngle != 0 && RotateAngle != 360)
                {
                    calcVertex = Nan.RotatePoint(v, cx0, cy0, -RotateAngle);
                }
                else
                {

                    calcVertex = new XVertex3d(v);
                }

                calcVertex.x = calcVertex.x * scaleX + sfX0;
                calcVertex.y = calcVertex.y * scaleY + sfY0;

                if (RotateAngle != 0 && RotateAngle != 360)
                {
                    calcVertex = Nan.RotatePoint(calcVertex, cx, cy, RotateAngle);
                }

                v.x = calcVertex.x;
                v.y = calcVertex.y;
            }

            foreach (var v in _bound)
            {
                if (RotateAngle != 0 && RotateAngle != 360)
                {
                    calcVertex = Nan.RotatePoint(v, cx0, cy0, -RotateAngle);
                }
                else
                {

                    calcVertex = new XVertex3d(v);
                }

                calcVertex.x = calcVertex.x * scaleX + sfX0;
                calcVertex.y = calcVertex.y * scaleY + sfY0;

                if (RotateAngle != 0 && RotateAngle != 360)
                {
                    calcVertex = Nan.RotatePoint(calcVertex, cx, cy, RotateAngle);
                }

                v.x = calcVertex.x;
                v.y = calcVertex.y;
            }

            CalcRange();
        }

        /// <summary>
        /// Returns this compass or null and fills hit. The checks run in order: the padded box,
        /// then the scale handles, then the polygons (edge or inside), then the polylines (edge
        /// only). A hidden compass reports no hit.
        /// </summary>
        internal override NanObj HitTest(XVertex3d vt, double wpp, ref XHitFlag hit)
        {
            if (Hide)
            {
                hit.Flag = eHitFlag.None;
                hit.Index = -1;
                return null;
            }
            // delta scales the fixed hit width by wpp, and tg adds half the line width in
            // ThickUnit, so delta 2, ThickUnit 1 and LineThick 4 give tg 4.
            double delta = wpp * Nan.XVCOBJ_HITTEST_WIDTH;
            double tg = delta + ThickUnit * (LineThick * 0.5);

            // 1. boundary check
            if (vt.x < Bound.Min(t => t.x) - tg
                || vt.x > Bound.Max(t => t.x) + tg
                || vt.y < Bound.Min(t => t.y) - tg
                || vt.y > Bound.Max(t => t.y) + tg)
            {
                // A point outside the axis-aligned extent of the four corners, grown by tg on
                // every side, cannot touch any part, so the finer tests are skipped.
                hit.Flag = eHitFlag.None;
                hit.Index = -1;
                return null;
            }

            // 2. scale handle check
            int resizeArrow = -1;
            // This test reads each handle's IsMouseOver state rather than vt, and the first
            // matching handle wins; handles with no Tag are passed over.
            for (int i = 0; i < CtrlScale.Count; i++)
            {
                if (CtrlScale[i] != null)
                {
                    if (CtrlScale[i].IsMouseOver && CtrlScale[i].Tag != null)
                    {
                        // Indices 0 to 3 are the corner handles in _bound order, and any further
                        // handle carries its eHitFlag in its Tag. hit.Index receives the flag's
                        // integer value, not i.
                        switch (i)
                        {
                            case 0: // left top
                                hit.Flag = eHitFlag.TopLeft;
                                resizeArrow = (int)eHitFlag.TopLeft;
                                break;
                            case 1: // right top
                                hit.Flag = eHitFlag.TopRight;
                                resizeArrow = (int)eHitFlag.TopRight;
                                break;
                            case 2: // right bottom
                                hit.Flag = eHitFlag.BottomRight;
                                resizeArrow = (int)eHitFlag.BottomRight;
                                break;
                            case 3: // left bottom
                                hit.Flag = eHitFlag.BottomLeft;
                                resizeArrow = (int)eHitFlag.BottomLeft;
                                break;
                            default:
                                hit.Flag = (eHitFlag)CtrlScale[i].Tag;
                                resizeArrow = (int)hit.Flag;
                                break;
                        }
                        hit.Index = resizeArrow;
                        return this;
                    }
                }
            }

            // polygon hit test and polyline hit test
            foreach (var polygon in Parts.Polygons)
            {
                // IsPtOnPoly overwrites hit on every pass, which is why hit is reset to None at
                // the end when nothing matched.
                hit = Nan.IsPtOnPoly(vt, polygon.Vertices, delta, tg, true, false);
                if (hit.Flag == eHitFlag.LineFirstVertex || hit.Flag == eHitFlag.LineSegment)
                {
                    hit.Flag = eHitFlag.Self;
                    hit.Index = -1;
                    return this;
                }
                else
                {
                    // A polygon also counts when the point lies inside it, so filled areas are hit
                    // anywhere within them.
                    if (Nan.IsPtInPolyCN(vt, polygon.Vertices))
                    {
                        hit.Flag = eHitFlag.Self;
                        hit.Index = -1;
                        return this;
                    }
                }
            }
            foreach (var polyline in Parts.Polylines)
            {
                // Polylines count only near their segments; they get no inside test.
                hit = Nan.IsPtOnPoly(vt, polyline.Vertices, delta, tg, true, false);
                if (hit.Flag == eHitFlag.LineFirstVertex || hit.Flag == eHitFlag.LineSegment)
                {
                    hit.Flag = eHitFlag.Self;
                    hit.Index = -1;
                    return this;
                }
            }

            hit.Flag = eHitFlag.None;
            hit.Index = -1;
            return null;
        }        
        /// <summary>
        /// Maps each vertex with x * sfX1 + sfX0 and y * sfY1 + sfY0, so x 0.5 with sfX1 200 and
        /// sfX0 10 becomes 110, then rebuilds the corners. z is untouched and the range is not
        /// recalculated, so CalcBound pivots on the range from before the mapping.
        /// </summary>
        internal override void Normalize(double sfX0, double sfX1, double sfY0, double sfY1)
        {
            foreach (var v in Parts)
            {
                v.x = v.x * sfX1 + sfX0;
                v.y = v.y * sfY1 + sfY0;
            }
            CalcBound();
        }
        /// <summary>
        /// Builds the template for a type with coordinates between 0 and 1, which Set and
        /// SetCompassType then stretch over the target box. Polylines are hit only along their
        /// segments, polygons also inside. A value matching no case returns empty parts.
        /// </summary>
        CompassParts CreateCompass(eCompassType type)
        {
            CompassParts parts = new CompassParts();

            switch (type)
            {
                // One closed polyline whose last vertex repeats the first, plus one seven-vertex
                // polygon.
                case eCompassType.Type0:
                    {
                        PolylinePart ppart;

                        ppart = new PolylinePart();
                        ppart.Vertices.Add(new XVertex3d(0.0, 0.0, 0));
                        ppart.Vertices.Add(new XVertex3d(0.0, 1.0, 0));
                        ppart.Vertices.Add(new XVertex3d(0.8, 0.4, 0));
                        ppart.Vertices.Add(new XVertex3d(0.8, 1.0, 0));
                        ppart.Vertices.Add(new XVertex3d(1.0, 1.0, 0));
                        ppart.Vertices.Add(new XVertex3d(1.0, 0.0, 0));
                        ppart.Vertices.Add(new XVertex3d(0.2, 0.6, 0));
                        ppart.Vertices.Add(new XVertex3d(0.2, 0.0, 0));
                        ppart.Vertices.Add(new XVertex3d(0.0, 0.0, 0));
                        parts.Polylines.Add(ppart);

                        PolygonPart pgnpart;

                        pgnpart = new PolygonPart();
                        pgnpart.Vertices.Add(new XVertex3d(0.4, 0.0, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.4, 0.7, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.2, 0.7, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.5, 1.0, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.8, 0.7, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.6, 0.7, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.6, 0.0, 0));
                        parts.Polygons.Add(pgnpart);
                        break;
                    }
                // Eight triangles meet at (0.50, 0.40), and four of them are flagged
                // IsSecondColorPart; four polylines and an eight-vertex polygon in the 0.80..1.00
                // band complete it. Its vertices span x only 0.10..0.90.
                case eCompassType.Type1:
                    {
                        PolylinePart ppart;

                        ppart = new PolylinePart();
                        ppart.Vertices.Add(new XVertex3d(0.46, 0.4, 0));
                        ppart.Vertices.Add(new XVertex3d(0.26, 0.64, 0));
                        ppart.Vertices.Add(new XVertex3d(0.50, 0.44, 0));
                        ppart.Vertices.Add(new XVertex3d(0.74, 0.64, 0));
                        ppart.Vertices.Add(new XVertex3d(0.54, 0.40, 0));
                        parts.Polylines.Add(ppart);

                        ppart = new PolylinePart();
                        ppart.Vertices.Add(new XVertex3d(0.54, 0.40, 0));
                        ppart.Vertices.Add(new XVertex3d(0.74, 0.16, 0));
                        ppart.Vertices.Add(new XVertex3d(0.50, 0.36, 0));
                        ppart.Vertices.Add(new XVertex3d(0.26, 0.16, 0));
                        ppart.Vertices.Add(new XVertex3d(0.46, 0.40, 0));
                        parts.Polylines.Add(ppart);

                        ppart = new PolylinePart();
                        ppart.Vertices.Add(new XVertex3d(0.26, 0.64, 0));
                        ppart.Vertices.Add(new XVertex3d(0.74, 0.16, 0));
                        parts.Polylines.Add(ppart);

                        ppart = new PolylinePart();
                        ppart.Vertices.Add(new XVertex3d(0.74, 0.64, 0));
                        ppart.Vertices.Add(new XVertex3d(0.26, 0.16, 0));
                        parts.Polylines.Add(ppart);

                        PolygonPart pgnpart;

                        pgnpart = new PolygonPart();
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.40, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.80, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.58, 0.48, 0));
                        pgnpart.IsSecondColorPart = true;
                        parts.Polygons.Add(pgnpart);

                        pgnpart = new PolygonPart();
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.40, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.90, 0.40, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.58, 0.32, 0));
                        pgnpart.IsSecondColorPart = true;
                        parts.Polygons.Add(pgnpart);

                        pgnpart = new PolygonPart();
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.40, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.00, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.42, 0.32, 0));
                        pgnpart.IsSecondColorPart = true;
                        parts.Polygons.Add(pgnpart);

                        pgnpart = new PolygonPart();
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.40, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.10, 0.40, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.42, 0.48, 0));
                        pgnpart.IsSecondColorPart = true;
                        parts.Polygons.Add(pgnpart);

                        pgnpart = new PolygonPart();
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.40, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.42, 0.48, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.80, 0));
                        parts.Polygons.Add(pgnpart);

                        pgnpart = new PolygonPart();
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.40, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.58, 0.48, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.90, 0.40, 0));
                        parts.Polygons.Add(pgnpart);

                        pgnpart = new PolygonPart();
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.40, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.58, 0.32, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.00, 0));
                        parts.Polygons.Add(pgnpart);

                        pgnpart = new PolygonPart();
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.40, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.42, 0.32, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.10, 0.40, 0));
                        parts.Polygons.Add(pgnpart);

                        pgnpart = new PolygonPart();
                        pgnpart.Vertices.Add(new XVertex3d(0.40, 0.80, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.40, 1.00, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.54, 0.89, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.54, 1.00, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.58, 1.00, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.58, 0.80, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.44, 0.91, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.44, 0.80, 0));
                        parts.Polygons.Add(pgnpart);
                        break;
                    }
                // Two crossing lines, a triangle and an eight-vertex polygon; the vertices reach y
                // 0.95 at most.
                case eCompassType.Type2:
                    {
                        PolylinePart ppart;

                        ppart = new PolylinePart();
                        ppart.Vertices.Add(new XVertex3d(0.0, 0.50, 0));
                        ppart.Vertices.Add(new XVertex3d(1.0, 0.50, 0));
                        parts.Polylines.Add(ppart);

                        ppart = new PolylinePart();
                        ppart.Vertices.Add(new XVertex3d(0.50, 0.00, 0));
                        ppart.Vertices.Add(new XVertex3d(0.50, 0.95, 0));
                        parts.Polylines.Add(ppart);

                        PolygonPart pgnpart;

                        pgnpart = new PolygonPart();
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.95, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.30, 0.50, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.50, 0));
                        parts.Polygons.Add(pgnpart);
                        
                        pgnpart = new PolygonPart();
                        pgnpart.Vertices.Add(new XVertex3d(0.30, 0.10, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.30, 0.40, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.60, 0.25, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.60, 0.40, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.70, 0.40, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.70, 0.10, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.40, 0.25, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.40, 0.10, 0));
                        parts.Polygons.Add(pgnpart);
                        break;
                    }
                // Same triangle and polygon as Type2, but the two lines are one four-vertex
                // polyline that doubles back along y 0.50, and a second line runs from the
                // triangle tip to (0.70, 0.50). Its vertices span y only 0.10..0.95.
                case eCompassType.Type3:
                    {
                        PolylinePart ppart;

                        ppart = new PolylinePart();
                        ppart.Vertices.Add(new XVertex3d(0.0, 0.50, 0));
                        ppart.Vertices.Add(new XVertex3d(1.0, 0.50, 0));
                        ppart.Vertices.Add(new XVertex3d(0.5, 0.50, 0));
                        ppart.Vertices.Add(new XVertex3d(0.5, 0.95, 0));
                        parts.Polylines.Add(ppart);

                        PolygonPart pgnpart;

                        pgnpart = new PolygonPart();
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.95, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.30, 0.50, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.50, 0));
                        parts.Polygons.Add(pgnpart);

                        pgnpart = new PolygonPart();
                        pgnpart.Vertices.Add(new XVertex3d(0.30, 0.10, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.30, 0.40, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.60, 0.25, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.60, 0.40, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.70, 0.40, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.70, 0.10, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.40, 0.25, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.40, 0.10, 0));
                        parts.Polygons.Add(pgnpart);
                        ppart = new PolylinePart();
                        ppart.Vertices.Add(new XVertex3d(0.50, 0.95, 0));
                        ppart.Vertices.Add(new XVertex3d(0.70, 0.50, 0));
                        parts.Polylines.Add(ppart);
                        break;
                    }
                // One closed eight-vertex polyline and one eight-vertex polygon; both span the
                // full 0..1 range on neither axis except the polyline, which reaches x 0..1 and y
                // 0..1.
                case eCompassType.Type4:
                    {
                        PolylinePart ppart;
                        ppart = new PolylinePart();
                        ppart.Vertices.Add(new XVertex3d(0.2, 0.0, 0));
                        ppart.Vertices.Add(new XVertex3d(0.2, 0.7, 0));
                        ppart.Vertices.Add(new XVertex3d(0.0, 0.7, 0));
                        ppart.Vertices.Add(new XVertex3d(0.5, 1.0, 0));
                        ppart.Vertices.Add(new XVertex3d(1.0, 0.7, 0));
                        ppart.Vertices.Add(new XVertex3d(0.8, 0.7, 0));
                        ppart.Vertices.Add(new XVertex3d(0.8, 0.0, 0));
                        ppart.Vertices.Add(new XVertex3d(0.2, 0.0, 0));
                        parts.Polylines.Add(ppart);

                        PolygonPart pgnpart;
                        
                        pgnpart = new PolygonPart();
                        pgnpart.Vertices.Add(new XVertex3d(0.30, 0.10, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.30, 0.50, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.60, 0.25, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.60, 0.50, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.70, 0.50, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.70, 0.10, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.40, 0.35, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.40, 0.10, 0));
                        parts.Polygons.Add(pgnpart);
                        break;
                    }
                // Two triangles meeting on y 0.375, two separate two-point polylines, and a
                // polygon in the 0.80..1.00 band whose last vertex is listed twice; the vertices
                // span x only 0.30..0.70.
                case eCompassType.Type5:
                    {
                        PolygonPart pgnpart;

                        pgnpart = new PolygonPart();
                        pgnpart.Vertices.Add(new XVertex3d(0.30, 0.375, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.75, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.375, 0));
                        parts.Polygons.Add(pgnpart);

                        pgnpart = new PolygonPart();
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.0, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.375, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.70, 0.375, 0));
                        parts.Polygons.Add(pgnpart);

                        PolylinePart ppart;

                        ppart = new PolylinePart();
                        ppart.Vertices.Add(new XVertex3d(0.50, 0.75, 0));
                        ppart.Vertices.Add(new XVertex3d(0.70, 0.375, 0));
                        parts.Polylines.Add(ppart);

                        ppart = new PolylinePart();
                        ppart.Vertices.Add(new XVertex3d(0.30, 0.375, 0));
                        ppart.Vertices.Add(new XVertex3d(0.50, 0.0, 0));
                        parts.Polylines.Add(ppart);

                        pgnpart = new PolygonPart();
                        pgnpart.Vertices.Add(new XVertex3d(0.40, 0.80, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.40, 1.00, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.54, 0.89, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.54, 1.00, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.58, 1.00, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.58, 0.80, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.44, 0.91, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.44, 0.80, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.44, 0.80, 0));
                        parts.Polygons.Add(pgnpart);
                        break;
                    }
                // Four polygons are built from (0.05, 0) or (0.95, 0) and points on x 0.50; two of
                // them are flagged IsSecondColorPart and two are not. A fifth polygon sits in the
                // 0.80..1.00 band.
                case eCompassType.Type6:
                    {
                        PolygonPart pgnpart;

                        pgnpart = new PolygonPart();
                        pgnpart.Vertices.Add(new XVertex3d(0.95, 0, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.75, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.54, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.95, 0, 0));
                        parts.Polygons.Add(pgnpart);

                        pgnpart = new PolygonPart();
                        pgnpart.Vertices.Add(new XVertex3d(0.05, 0.0, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.54, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.35, 0));
                        parts.Polygons.Add(pgnpart);

                        pgnpart = new PolygonPart();
                        pgnpart.Vertices.Add(new XVertex3d(0.05, 0.0, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.75, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.54, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.05, 0.0, 0));
                        pgnpart.IsSecondColorPart = true;
                        parts.Polygons.Add(pgnpart);

                        pgnpart = new PolygonPart();
                        pgnpart.Vertices.Add(new XVertex3d(0.95, 0, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.54, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.50, 0.35, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.95, 0, 0));
                        pgnpart.IsSecondColorPart = true;
                        parts.Polygons.Add(pgnpart);

                        pgnpart = new PolygonPart();
                        pgnpart.Vertices.Add(new XVertex3d(0.39, 0.80, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.39, 1.00, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.54, 0.89, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.54, 1.00, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.59, 1.00, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.59, 0.80, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.44, 0.91, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.44, 0.80, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.44, 0.80, 0));
                        parts.Polygons.Add(pgnpart);

                        break;
                    }
                // Two polygons and no polylines, so this type is hit only on polygon edges or
                // inside them.
                case eCompassType.Type7:
                    {
                        PolygonPart pgnpart;

                        pgnpart = new PolygonPart();
                        pgnpart.Vertices.Add(new XVertex3d(0.52, 0.29, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.36, 0.29, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.52, 0.52, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.52, 0.0, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.59, 0.0, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.59, 0.21, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.80, 0.21, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.80, 0.29, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.59, 0.29, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.59, 0.74, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.22, 0.21, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.52, 0.21, 0));
                        parts.Polygons.Add(pgnpart);

                        pgnpart = new PolygonPart();
                        pgnpart.Vertices.Add(new XVertex3d(0.47, 0.80, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.47, 1.00, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.62, 0.89, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.62, 1.00, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.67, 1.00, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.67, 0.80, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.52, 0.91, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.52, 0.80, 0));
                        pgnpart.Vertices.Add(new XVertex3d(0.52, 0.80, 0));
                        parts.Polygons.Add(pgnpart);
                        break;
                    }
            }
            return parts;
        }
    }
}
