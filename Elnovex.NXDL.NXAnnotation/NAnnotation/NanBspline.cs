/*
 * Holds an ordered list of 3D control points (poles) for a curve annotation drawn as a WPF Path,
 * and moves, scales, rotates, hit-tests and serializes them. After poles move, scale or rotate,
 * CalcRange recomputes the axis-aligned Min/Max range and then CalcBound rebuilds the four-corner
 * _bound rectangle, turned by RotateAngle when the curve is rotated. Rotation and group scaling
 * take their centre from _bound, while the MoveScale overloads take it from the Min/Max range, so
 * both must be current before those calls. GetCurvePointArray turns an ordered point list into the
 * control points a PolyBezierSegment needs for a smooth curve through every point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

using System.Xml;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    public class NanBspline : NanObj
    {
        #region Fields
        bool _disposed = false;

        /// <summary>
        /// Control points in curve order; move, scale and rotate change these objects in place, so
        /// references returned by MoveVertex see later changes.
        /// </summary>
        protected List<XVertex3d> _poles = new List<XVertex3d>();
        #endregion

        #region Constructors
        /// <summary>
        /// Builds the Path shape and tags it with an NShapeTag whose parent is this object;
        /// InitPathShape then gives the Path its geometry.
        /// </summary>
        public NanBspline()
            : base()
        {
            this._type = eAnnType.Bspline;
            this._name = "Bspline";

            this.ShapeObj = new Path();
            this.Initialize(this.ShapeObj);
            NShapeTag shapeObjTag = new NShapeTag
            {
                parent = this
            };
            this.ShapeObj.Tag = shapeObjTag;

            this.SetIsDrawFill(false);
            this.SetScalable(true);
            this.InitPathShape();
        }
        #endregion

        #region Methods
        protected override void Dispose(bool disposing)
        {
            if (this._disposed == false)
            {
                this._disposed = true;
            }

            base.Dispose(disposing);
        }

        protected override NanObj CreateClone()
        {
            return new NanBspline();
        }

        /// <summary>
        /// The copy from base.Clone is cast to NanBspline, and each pole is re-added through
        /// AddPole. AddPole builds a new XVertex3d from the coordinates, so moving the clone's
        /// poles leaves this curve unchanged.
        /// </summary>
        public override object Clone()
        {
            NanBspline nan = (NanBspline)base.Clone();
            for (int i = 0; i < this._poles.Count; i++)
            {
                XVertex3d v = this._poles[i];
                nan.AddPole(v);
            }

            return nan;
        }

        /// <summary>
        /// Gives the Path one PathFigure whose only segment is a PolyBezierSegment over an empty
        /// PointCollection, so the shape has no points until that collection is filled.
        /// </summary>
        private void InitPathShape()
        {
            PointCollection pcoll = new PointCollection();
            PolyBezierSegment pbs = new PolyBezierSegment
            {
                Points = pcoll
            };
            PathSegmentCollection pathSgmts = new PathSegmentCollection
            {
                pbs
            };
            PathFigure pathFigure = new PathFigure
            {
                Segments = pathSgmts
            };
            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(pathFigure);
            ((Path)this.ShapeObj).Data = pathGeometry;
        }

        /// <summary>
        /// In a specified sequential set of points, calculate the suitable points need to draw curve with "PolyBezierSegment" method.
        /// </summary>
        /// <param name="sourcePointArray"> Original and sequential points with curves need to be drawn. </param>
        /// <returns> Targeted points set. </returns>
        internal static Point[] GetCurvePointArray(Point[] sourcePointArray)
        {
            // Fewer than two points give null. n points give 1 + 3(n − 1) points: the start point,
            // then, for each segment, two control points and its end point.
            if (sourcePointArray.Length < 2)
            {
                return null;
            }

            // Each inner control point is offset from its segment end by 0.175 of the chord
            // between that end's neighbours, which sets how round the curve is.
            double vectorMapRatio = 0.175;

            List<Point> curvedPointList = new List<Point>();
            curvedPointList.Add(sourcePointArray[0]);
            // For (0,0),(10,0),(20,10): in segment 0 the clamped index makes pre = cur = (0,0), so
            // control 1 is (1.75,0) and control 2 is (10,0) − 0.175·(20,10) = (6.5,−1.75), then
            // end (10,0). Segment 1 clamps nxt2 to (20,10), giving (13.5,1.75), (18.25,8.25) and
            // (20,10).
            for (int i = 0; i < sourcePointArray.Length - 1; i++)
            {
                Point prePoint = sourcePointArray[Math.Max(i - 1, 0)];
                Point curPoint = sourcePointArray[i];
                Point nxtPoint = sourcePointArray[i + 1];
                Point nxt2Point = sourcePointArray[Math.Min(i + 2, sourcePointArray.Length - 1)];

                double dx = nxtPoint.X - prePoint.X;
                double dy = nxtPoint.Y - prePoint.Y;

                Point monoCurvedPoint1 = new Point(curPoint.X + vectorMapRatio * dx, curPoint.Y + vectorMapRatio * dy);
                Point monoCurvedPoint2 = nxtPoint;

                dx = nxt2Point.X - curPoint.X;
                dy = nxt2Point.Y - curPoint.Y;

                Point monoCurvedPoint3 = new Point(nxtPoint.X - vectorMapRatio * dx, nxtPoint.Y - vectorMapRatio * dy);

                // The order matters because PolyBezierSegment reads each triple as first control
                // point, second control point, end point.
                curvedPointList.Add(monoCurvedPoint1);
                curvedPointList.Add(monoCurvedPoint3);
                curvedPointList.Add(monoCurvedPoint2);
            }

            return curvedPointList.ToArray();
        }

        /// <summary>
        /// Performs curve translation, object menu related function-allows the user to add new
        /// vertices to an object after it has been created.
        /// </summary>
        /// <param name="vt">XVertex3d</param>
        /// <returns>The index of the point that was added</returns>
        public int AddPole(XVertex3d vt)
        {
            // Returns -1 for a null vertex; otherwise the pole goes to the end and its index,
            // count − 1, is returned, so the first pole gets 0.
            if (vt == null)
            {
                return -1;
            }

            return this.AddPole(vt.x, vt.y, vt.z);
        }

        /// <summary>
        /// Performs curve translation, object menu related function-allows the user to add new
        /// vertices to an object after it has been created.
        /// </summary>
        /// <param name="vt">(x,y,z)</param>
        /// <returns>The index of the point that was added</returns>
        public int AddPole(double x, double y, double z)
        {
            this._poles.Add(new XVertex3d(x, y, z));

            return this._poles.Count - 1;
        }

        /// <summary>
        /// Obtains the value of the i_th control point of NanBspline.
        /// </summary>
        /// <param name="nIndex">The i_th control point.</param>
        /// <returns>The i_th control point of NanBspline.</returns>
        public XVertex3d GetPoleAt(int nIndex)
        {
            double x = 0;
            double y = 0;
            double z = 0;
            // Out-of-range indexes and null poles leave x, y and z at 0, so the result is (0,0,0)
            // rather than an error.
            this.GetPoleAt(nIndex, ref x, ref y, ref z);

            return new XVertex3d(x, y, z);
        }

        /// <summary>
        /// Obtains the value of the i_th control point of NanBspline.
        /// </summary>
        /// <param name="nIndex">The i_th control point.</param>
        public void GetPoleAt(int nIndex, ref double x, ref double y, ref double z)
        {
            if (nIndex < 0 || nIndex >= this._poles.Count)
            {
                return;
            }

            if (this._poles[nIndex] != null)
            {
                x = this._poles[nIndex].x;
                y = this._poles[nIndex].y;
                z = this._poles[nIndex].z;
            }
        }

        /// <summary>
        /// Get the number of vertices that make up an object
        /// </summary>
        /// <returns>Number of vertices that make up an object</returns>
        public int GetPoleSize()
        {
            return this._poles.Count;
        }

        /// <summary>
        /// Inserts a control point into NanBspline.
        /// </summary>
        /// <param name="nIndex">The location where the control point is inserted.</param>
        /// <param name="vt">The position of the points to be inserted.</param>
        public void InsertPoleAt(int nIndex, XVertex3d vt)
        {
            this.InsertPoleAt(nIndex, vt.x, vt.y, vt.z);
        }

        /// <summary>
        /// Inserts a control point into NanBspline.
        /// </summary>
        /// <param name="nIndex">The location where the control point is inserted.</param>
        public void InsertPoleAt(int nIndex, double x, double y, double z)
        {
            int count = this._poles.Count;
            // nIndex may equal the count, which appends; any index outside 0..count is ignored and
            // nothing is reported.
            if (nIndex < 0 || nIndex > count)
            {
                return;
            }

            this._poles.Insert(nIndex, new XVertex3d(x, y, z));
        }

        /// <summary>
        /// Delete the i_th control point of NanBspline.
        /// </summary>
        /// <param name="nIndex">The i_th control point.</param>
        public void RemovePoleAt(int nIndex)
        {
            int count = this._poles.Count;
            if (nIndex < 0 || nIndex >= count)
            {
                return;
            }

            this._poles.RemoveAt(nIndex);
        }

        public void RemoveAllPoles()
        {
            // Removes from the last index down, so each index stays valid while the list shrinks.
            for (int i = this._poles.Count - 1; i >= 0; i--)
            {
                this.RemovePoleAt(i);
            }

            this._poles.Clear();
        }

        /// <summary>
        /// Sets the value of the i_th control point of NanBspline.
        /// </summary>
        /// <param name="nIndex">The i_th control point.</param>
        /// <param name="vt">Set a point to taking place of the i_th control point.</param>
        public void SetPoleAt(int nIndex, XVertex3d vt)
        {
            if (vt == null)
            {
                return;
            }

            this.SetPoleAt(nIndex, vt.x, vt.y, vt.z);
        }

        /// <summary>
        /// Sets the value of the i_th control point of NanBspline.
        /// </summary>
        /// <param name="nIndex">The i_th control point.</param>
        /// <param name="x">The x coord of the point.</param>
        /// <param name="y">The y coord of the point.</param>
        /// <param name="z">The z coord of the point.</param>
        public void SetPoleAt(int nIndex, double x, double y, double z)
        {
            int count = this._poles.Count;
            if (nIndex < 0 || nIndex >= count)
            {
                return;
            }

            // Writes into the existing pole object instead of replacing it, so anyone holding that
            // XVertex3d sees the new coordinates.
            this._poles[nIndex].x = x;
            this._poles[nIndex].y = y;
            this._poles[nIndex].z = z;
        }

        internal override void MoveObject(double dx, double dy, double dz = 0, int hitIndex = -1)
        {
            // Only x and y move and dz is ignored; a move of zero on both returns before
            // CalcRange.
            if (dx == 0 && dy == 0)
            {
                return;
            }

            for (int i = 0; i < this._poles.Count; i++)
            {
                XVertex3d wpt = this._poles[i];
                if (wpt == null)
                {
                    continue;
                }

                wpt.x += dx;
                wpt.y += dy;
            }

            this.CalcRange();
        }

        internal override XVertex3d MoveVertex(int nIndex, double dx, double dy, double dz = 0)
        {
            int count = this._poles.Count;
            if (nIndex < 0 || nIndex >= count)
            {
                return null;
            }

            // Returns the pole object itself after the shift, not a copy; a bad index returns
            // null.
            XVertex3d wpv = this._poles[nIndex];
            wpv.x += dx;
            wpv.y += dy;

            this.CalcRange();

            return wpv;
        }

        internal override void MoveScale(int nFlag, double dx, double dy, double dz = 0, double cx = 0, double cy = 0, double cz = 0, bool setCenter = false, bool isSame = false)
        {
            if (!this.IsScalable || (dx == 0 && dy == 0))
            {
                return;
            }

            XVertex3d minPoint = new XVertex3d(0, 0, 0);
            // GetMoveScaleFactor supplies the per-axis factor and the reference point minPoint. A
            // null factor, or one that compares == to a new (1,1,1), leaves the poles as they are.
            XVertex3d scale = this.GetMoveScaleFactor(out minPoint, nFlag, dx, dy, dz, cx, cy, cz, setCenter);
            if (scale == null || scale == (new XVertex3d(1, 1, 1)))
            {
                return;
            }

            // Update Scale
            this.ChangeScale(ref scale, isSame);
            // Unless the caller gives a centre, the rotation pivot is the middle of the current
            // Min/Max range, which replaces cx and cy.
            if (!setCenter)
            {
                cx = (this.MinX + this.MaxX) / 2;
                cy = (this.MinY + this.MaxY) / 2;
            }

            for (int i = 0; i < this._poles.Count; i++)
            {
                XVertex3d bezier = this._poles[i];
                if (bezier == null)
                {
                    continue;
                }

                // Each pole is turned back by RotateAngle into the unrotated frame, scaled
                // relative to minPoint and turned forward again, so the stretch follows the
                // shape's own axes. Ignoring rotation, minPoint (1,1,0) with scale (2,1,1) moves
                // pole (3,4,0) to (1,1,0) + (4,3,0) = (5,4,0).
                XVertex3d v = Nan.RotatePoint(bezier, cx, cy, -this.RotateAngle) - minPoint;
                v.x *= scale.x;
                v.y *= scale.y;
                v.z *= scale.z;

                XVertex3d r = Nan.RotatePoint(v + minPoint, cx, cy, this.RotateAngle);
                bezier.x = r.x;
                bezier.y = r.y;
                bezier.z = r.z;
            }

            this.CalcRange();
        }

        internal override void MoveScale(XVertex3d vBasePoint, double scaleX, double scaleY, bool isSameRatio = false, int nFlag = -1, double dx = 0, double dy = 0,
    bool isInGroup = false)
        {
            // isInGroup lets group scaling through even when this curve isn't scalable on its own.
            if (!this.IsScalable && !isInGroup)
            {
                return;
            }

            // With no base point, or factors of exactly 1 on both axes, nothing changes and
            // CalcRange is skipped.
            if (vBasePoint == null || (scaleX == 1 && scaleY == 1))
            {
                return;
            }

            // Update Scale
            this.ChangeScale(ref scaleX, ref scaleY, isSameRatio);

            // Calculate center
            double cx = (this.MinX + this.MaxX) / 2;
            double cy = (this.MinY + this.MaxY) / 2;

            // The centre is taken before any pole moves; each pole gets the coordinates from
            // Nan.CalcScalingVertex written into the same object.
            for (int i = 0; i < this._poles.Count; i++)
            {
                XVertex3d bezier = this._poles[i];
                if (bezier == null)
                {
                    continue;
                }

                XVertex3d wpt = Nan.CalcScalingVertex(bezier, vBasePoint, scaleX, scaleY, cx, cy, this.RotateAngle);

                bezier.x = wpt.x;
                bezier.y = wpt.y;
                bezier.z = wpt.z;
            }

            this.CalcRange();
        }

        internal override void MoveScaleInGroup(XVertex3d vBasePoint, double scaleX, double scaleY, double changeCx, double changeCy, bool isSameRatio = false)
        {
            // Scales with the group flag set, then reads the centre of Bound and shifts the curve
            // so that centre lands on (changeCx, changeCy). A centre of (5,5) with a target of
            // (8,6) shifts by (3,1).
            this.MoveScale(vBasePoint, scaleX, scaleY, isSameRatio, isInGroup: true);
            var cx = (Bound.Min(t => t.x) + Bound.Max(t => t.x)) / 2;
            var cy = (Bound.Min(t => t.y) + Bound.Max(t => t.y)) / 2;
            var dx = changeCx - cx;
            var dy = changeCy - cy;


            this.MoveObject(dx, dy);
        }

        /// <summary>
        /// Move the bezier curve through the reference point.
        /// </summary>
        /// <param name="sfx0">Change in left-boundary ratio</param>
        /// <param name="sfx1">Change in right-boundary ratio</param>
        /// <param name="sfy0">Change in down-boundary ratio</param>
        /// <param name="sfy1">Change in up-boundary ratio</param>
        internal override void MoveScaleInGroup(double sfx0, double sfx1, double sfy0, double sfy1)
        {
            double ratioX, changeX;
            double ratioY, changeY;
            double changedCx, changedCy;
            // CalcObjectScale gives the per-axis ratio and offset, plus the centre the rotated
            // shape is turned back around.
            this.CalcObjectScale(sfx0, sfx1, sfy0, sfy1, out changeX, out ratioX, out changeY, out ratioY, out changedCx, out changedCy);

            double cx = (this._bound.Min(t => t.x) + this._bound.Max(t => t.x)) / 2;
            double cy = (this._bound.Min(t => t.y) + this._bound.Max(t => t.y)) / 2;
            XVertex3d newPoint = null;

            foreach (var v in this._poles)
            {
                // Angles 0 and 360 count as unrotated and skip both turns. Otherwise a pole is
                // turned back about the old bound centre, mapped as x·ratioX + changeX (x = 3,
                // ratioX = 2, changeX = 10 gives 16) and turned forward about the new centre. z is
                // left as it was.
                if (this.RotateAngle != 0 && this.RotateAngle != 360)
                {
                    newPoint = Nan.RotatePoint(v, cx, cy, -this.RotateAngle);
                }
                else
                {
                    newPoint = new XVertex3d(v);
                }
                newPoint.x = newPoint.x * ratioX + changeX;
                newPoint.y = newPoint.y * ratioY + changeY;
                if (this.RotateAngle != 0 && this.RotateAngle != 360)
                {
                    newPoint = Nan.RotatePoint(newPoint, changedCx, changedCy, this.RotateAngle);
                }
                v.x = newPoint.x;
                v.y = newPoint.y;
            }

            this.CalcRange();
        }

        /// <summary>
        /// Performs object rotation
        /// </summary>
        /// <param name="diffAngle">Rotation angle in radians with respect to rotCenter</param>
        internal override void RotateObject(double diffAngle, double cx, double cy)
        {
            if (!this.IsRotatable)
            {
                return;
            }

            XVertex3d wpv = null;

            // Rotate components
            foreach (XVertex3d p in this._poles)
            {
                if (p == null)
                {
                    continue;
                }

                wpv = Nan.RotatePoint(p, cx, cy, diffAngle);
                p.x = wpv.x;
                p.y = wpv.y;
            }

            // base.SetRotateAngle stores the new total angle. This class's override would call
            // RotateObject again before the angle is stored.
            base.SetRotateAngle(this.RotateAngle + diffAngle);
            this.CalcRange();
        }

        /// <summary>
        /// Performs object rotation
        /// </summary>
        /// <param name="diffAngle">Rotation angle in radians with respect to rotCenter</param>
        internal override void RotateObject(double diffAngle)
        {
            if (!this.IsRotatable)
            {
                return;
            }

            // Calculate rotation center
            double cx = (this._bound.Min(t => t.x) + this._bound.Max(t => t.x)) / 2;
            double cy = (this._bound.Min(t => t.y) + this._bound.Max(t => t.y)) / 2;

            this.RotateObject(diffAngle, cx, cy);
        }

        /// <summary>
        /// Called after the angle is changed
        /// </summary>
        /// <param name="angle">The value of the set angle</param>
        public override void SetRotateAngle(double angle)
        {
            if (!this.IsRotatable)
            {
                return;
            }

            // the angle that needs to be adjusted
            double dangle = angle - this.RotateAngle;

            this.RotateObject(dangle);
        }

        internal override NanObj HitTest(XVertex3d vt, double wpp, ref XHitFlag hit)
        {
            if (this.Hide)
            {
                hit.Flag = eHitFlag.NONE;
                hit.Index = -1;
                return null;
            }

            // hit test on rotate control point
            if (this.IsRotatable && this.CtrlRotate != null && this.CtrlRotate.IsMouseOver)
            {
                hit.Flag = eHitFlag.ROTATE;
                hit.Index = -1;
                return this;
            }

            // h is the pick tolerance from wpp and Nan.XVCOBJ_HITTEST_WIDTH, and r adds half of
            // LineThick scaled by ThickUnit. Points outside the bound box grown by r are rejected
            // before the polygon test.
            double h = wpp * Nan.XVCOBJ_HITTEST_WIDTH;
            double r = h + this.ThickUnit * (this.LineThick * 0.5);
            if (vt.x < this.Bound.Min(t => t.x) - r || vt.x > this.Bound.Max(t => t.x) + r ||
                    vt.y < this.Bound.Min(t => t.y) - r || vt.y > this.Bound.Max(t => t.y) + r
                    )
            {
                hit.Flag = eHitFlag.NONE;
                hit.Index = -1;
                return null;
            }

            // The test runs against the pole list and its result becomes hit; only INSIDE or
            // BORDER count as a hit here.
            hit = Nan.IsPtOnPoly(vt, this._poles, h, r, false, false);
            if (hit.Flag == eHitFlag.INSIDE || hit.Flag == eHitFlag.BORDER)
            {
                return this;
            }

            // A hovered scale handle's Tag holds its eHitFlag, which also becomes the index. If
            // nothing matches, null is returned with hit left as IsPtOnPoly set it.
            for (int i = 0; i < this.CtrlScale.Count; i++)
            {
                if (this.CtrlScale[i] != null && this.CtrlScale[i].IsMouseOver)
                {
                    if (this.CtrlScale[i].Tag != null)
                    {
                        hit.Flag = (eHitFlag)this.CtrlScale[i].Tag;
                        hit.Index = (int)hit.Flag;
                        return this;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Calculate the area of the bound.
        /// </summary>
        void CalcBound()
        {
            double minx, miny;
            minx = miny = double.MaxValue;
            double maxx, maxy;
            maxx = maxy = double.MinValue;

            // Unrotated, the corners come straight from the Min/Max range that CalcRange has just
            // filled: 0 is (MinX,MaxY), 1 top-right, 2 bottom-right, 3 bottom-left.
            if (this.RotateAngle == 0 || this.RotateAngle == 360)
            {
                this._bound[0].x = this.MinX;
                this._bound[0].y = this.MaxY;
                this._bound[0].z = 0.0;
                this._bound[1].x = this.MaxX;
                this._bound[1].y = this.MaxY;
                this._bound[1].z = 0.0;
                this._bound[2].x = this.MaxX;
                this._bound[2].y = this.MinY;
                this._bound[2].z = 0.0;
                this._bound[3].x = this.MinX;
                this._bound[3].y = this.MinY;
                this._bound[3].z = 0.0;

                return;
            }

            // Rotated, the centre comes from the previous _bound. Poles are turned back by
            // RotateAngle and their axis-aligned box is taken. Its corners, in the same order, are
            // then turned forward, leaving _bound an oriented rectangle around the curve.
            double cx = (this._bound.Min(t => t.x) + this._bound.Max(t => t.x)) / 2;
            double cy = (this._bound.Min(t => t.y) + this._bound.Max(t => t.y)) / 2;
            XVertex3d temp = null;
            for (int i = 0; i < this._poles.Count; i++)
            {
                temp = Nan.RotatePoint(this._poles[i], cx, cy, -this.RotateAngle);
                minx = temp.x < minx ? temp.x : minx;
                miny = temp.y < miny ? temp.y : miny;
                maxx = temp.x > maxx ? temp.x : maxx;
                maxy = temp.y > maxy ? temp.y : maxy;
            }

            this._bound[0].x = minx;
            this._bound[0].y = maxy;
            this._bound[0].z = 0.0;
            this._bound[1].x = maxx;
            this._bound[1].y = maxy;
            this._bound[1].z = 0.0;
            this._bound[2].x = maxx;
            this._bound[2].y = miny;
            this._bound[2].z = 0.0;
            this._bound[3].x = minx;
            this._bound[3].y = miny;
            this._bound[3].z = 0.0;
            XVertex3d v = null;
            for (int i = 0; i < this._bound.Length; i++)
            {
                v = Nan.RotatePoint(this._bound[i], cx, cy, this.RotateAngle);
                this._bound[i].x = v.x;
                this._bound[i].y = v.y;
            }
        }

        public override void CalcRange()
        {
            // Start values are inverted so the first pole sets both ends; with no poles the range
            // stays at MaxValue..MinValue.
            this.MinX = this.MinY = this.MinZ = double.MaxValue;
            this.MaxX = this.MaxY = this.MaxZ = double.MinValue;

            for (int i = 0; i < this._poles.Count; i++)
            {
                this.MinX = this._poles[i].x < this.MinX ? this._poles[i].x : this.MinX;
                this.MinY = this._poles[i].y < this.MinY ? this._poles[i].y : this.MinY;
                this.MinZ = this._poles[i].z < this.MinZ ? this._poles[i].z : this.MinZ;

                this.MaxX = this._poles[i].x > this.MaxX ? this._poles[i].x : this.MaxX;
                this.MaxY = this._poles[i].y > this.MaxY ? this._poles[i].y : this.MaxY;
                this.MaxZ = this._poles[i].z > this.MaxZ ? this._poles[i].z : this.MaxZ;
            }

            // CalcBound must run after the range is filled, because its unrotated branch reads
            // these values.
            this.CalcBound();
        }

        internal override void Normalize(double sfX0, double sfX1, double sfY0, double sfY1)
        {
            base.Normalize(sfX0, sfX1, sfY0, sfY1);

            for (int i = 0; i < this._poles.Count; i++)
            {
                XVertex3d vt = this._poles[i];

                // After the base object is normalized, each pole maps as x·sfX1 + sfX0 and y·sfY1
                // + sfY0; x = 4 with sfX1 = 0.5 and sfX0 = 10 becomes 12, and z is unchanged.
                vt.x = vt.x * sfX1 + sfX0;
                vt.y = vt.y * sfY1 + sfY0;
            }
        }

        public static string ToObjectString()
        {
            return "NanBspline";
        }

        internal override XmlElement GenerateObjXMLElem(XmlDocument doc)
        {
            if (doc == null)
            {
                return null;
            }

            // The root element carries the shared attributes, then a draw-info child when one is
            // produced, then Vertices with one Vertex per pole in order.
            XmlElement root = doc.CreateElement(NanBspline.ToObjectString());
            this.SetBasicInfoXMLAttribute(root);
            XmlElement elemGroup = this.GenerateDrawInfoXMLElem(doc);
            if (elemGroup != null)
            {
                root.AppendChild(elemGroup);
            }

            // Save vertices
            XmlElement elem = doc.CreateElement("Vertices");
            if (elem != null)
            {
                for (int i = 0; i < this._poles.Count; i++)
                {
                    XVertex3d tp = this._poles[i];
                    XmlElement child = doc.CreateElement("Vertex");
                    if (child != null)
                    {
                        // Twelve decimal places keep coordinates nearly lossless through save and
                        // load; the invariant culture's decimal separator is used.
                        string vt = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", tp.x, tp.y, tp.z);
                        child.InnerText = vt;
                        elem.AppendChild(child);
                    }
                }

                root.AppendChild(elem);
            }

            return root;
        }

        internal override bool LoadObjFromXMLElem(XmlElement elem)
        {
            if (elem == null)
            {
                return false;
            }

            if (elem.Name != NanBspline.ToObjectString())
            {
                return false;
            }

            // Shared attributes and draw info are read before the vertices, so they stay applied
            // even when a missing Vertices element makes the method return false.
            this.GetBasicInfoXMLAttribute(elem);
            this.LoadDrawInfoFromXMLElem(elem);

            // Load vertices
            XmlElement vertices = elem.SelectSingleNode("Vertices") as XmlElement;
            if (vertices == null)
            {
                return false;
            }

            double x = 0, y = 0, z = 0;
            // Starts at the first Vertex and follows sibling elements, stopping at the first
            // non-element node. Unparseable entries are skipped, and parsed ones are appended
            // after any poles already held.
            for (XmlElement tmp = vertices.SelectSingleNode("Vertex") as XmlElement; tmp != null;
                    tmp = tmp.NextSibling as XmlElement)
            {
                if (Nan.GetPosFromString(tmp.InnerText, ref x, ref y, ref z))
                {
                    this.AddPole(x, y, z);
                }
            }

            return true;
        }
        #endregion
    }
}
