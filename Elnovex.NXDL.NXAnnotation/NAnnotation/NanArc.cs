/*
 * Models an elliptical arc annotation: four bounding-box corners in _bound define the ellipse, and
 * _pointStart and _pointEnd mark where the arc begins and ends. Each geometric edit (Set, move,
 * scale, group scale, endpoint drag, rotate, normalize, XML load, clone) updates corners and
 * endpoints together. Most edits then call CalcArcVertices to resample the arc into arcHitVertices
 * and CalcRange to refresh the axis-aligned extents. Rotation is held in RotateAngle, so many
 * steps turn points back about the box centre, work in the unrotated frame, and turn them forward
 * again. HitTest classifies a click using the control handles, the sampled arc and the box
 * outline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows.Shapes;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using Path = System.Windows.Shapes.Path;
using static System.Math;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    public class NanArc : NanObj
    {
        /// <summary>
        /// End points in world coordinates with any rotation already applied, so each computation
        /// that needs the ellipse equation first turns copies of them back by RotateAngle.
        /// </summary>
        protected XVertex3d _pointStart = new XVertex3d(0, 0, 0);
        protected XVertex3d _pointEnd = new XVertex3d(0, 0, 0);

        // 圆弧具体路径上的点
        private List<XVertex3d> arcHitVertices = new List<XVertex3d>();

        public XVertex3d PointStart => _pointStart;

        public XVertex3d PointEnd => _pointEnd;

        /// <summary>
        /// Reaches the single ArcSegment that InitPathShape built, through the Path's geometry; the
        /// casts only work while ShapeObj still holds that geometry.
        /// </summary>
        private ArcSegment arcSegment => (ArcSegment)((PathGeometry)((Path)ShapeObj).Data).Figures[0].Segments[0];

        /// <summary>
        /// Creates the Path, tags it with an NShapeTag pointing back here, turns fill off and
        /// rotation on, and installs an empty arc geometry; the endpoints stay at the origin and
        /// arcHitVertices stays empty until Set, LoadObjFromXMLElem or Clone fills them.
        /// </summary>
        public NanArc()
        {
            _name = "Arc";
            _type = eAnnType.Arc;

            ShapeObj = new Path();  // 先生成一个path, 可以通过形变为其它图形对象
            base.Initialize(ShapeObj);

            NShapeTag nst = new NShapeTag();
            nst.parent = this;
            (ShapeObj as Path).Tag = nst;

            SetIsDrawFill(false);   // 因为这个是个物体，所以把填充关掉

            SetRotatable(true);

            InitPathShape();
        }

        /// <summary>
        /// The same name is used to write the element and to check it on load, which keeps the two
        /// in step.
        /// </summary>
        public static string ToObjectString()
        {
            return "NanArc";
        }

        // 获得包围盒：因为不能有弧形，所以是矩形： 将包围盒链接起来就行。
        public override void CalcRange()
        {
            // 包围盒
            double minX = double.MaxValue, minY = double.MaxValue;
            double maxX = double.MinValue, maxY = double.MinValue;

            // Extents come only from the four corners and not from the arc samples, so the range
            // covers the whole ellipse box even for a short arc; with an empty _bound the MaxValue
            // and MinValue seeds are stored unchanged.
            foreach (XVertex3d pt in _bound)
            {
                minX = Math.Min(minX, pt.x);
                minY = Math.Min(minY, pt.y);
                maxX = Math.Max(maxX, pt.x);
                maxY = Math.Max(maxY, pt.y);
            }

            MinX = minX;
            MinY = minY;
            MinZ = 0;
            MaxX = maxX;
            MaxY = maxY;
            MaxZ = 0;
        }

        /// <summary>
        /// Returns a new default-built NanArc; Clone casts base.Clone's result to NanArc, which
        /// depends on that result being of this type.
        /// </summary>
        protected override NanObj CreateClone()
        {
            return new NanArc();
        }


        // 调用方的拷贝必须改
        public override Object Clone()
        {
            // The endpoints are copied as new vertices so the clone does not share them with this
            // object. The hit samples are rebuilt from the clone's own corners and endpoints
            // rather than copied.
            NanArc clone = (NanArc)base.Clone();

            // 拷贝自己的属性
            clone._pointStart = new XVertex3d(_pointStart.x, _pointStart.y, _pointStart.z);
            clone._pointEnd = new XVertex3d(_pointEnd.x, _pointEnd.y, _pointEnd.z);
            clone.CalcArcVertices();
            clone.CalcRange();

            return clone;
        }

        // 将对象特有的信息转换为XmlElement对象
        internal override XmlElement GenerateObjXMLElem(XmlDocument doc)
        {
            // A null document gives null, not an exception.
            if (doc == null)
                return null;

            XmlElement result = doc.CreateElement(ToObjectString());
            SetBasicInfoXMLAttribute(result);

            XmlElement drawInfoElem = GenerateDrawInfoXMLElem(doc);
            if (drawInfoElem != null)
                result.AppendChild(drawInfoElem);
            XmlElement boundElem = GenerateBoundXMLElem(doc);
            if (boundElem != null)
                result.AppendChild(boundElem);

            // The endpoints are written after the shared draw info and bound, in the text form
            // Nan.XVertex3dToString produces; LoadObjFromXMLElem reads them back with
            // Nan.GetPosFromString.
            XmlElement startElem = doc.CreateElement("PointStart");
            if (startElem != null)
            {
                startElem.InnerText = Nan.XVertex3dToString(_pointStart);
                result.AppendChild(startElem);
            }

            XmlElement endElem = doc.CreateElement("PointEnd");
            if (endElem != null)
            {
                endElem.InnerText = Nan.XVertex3dToString(_pointEnd);
                result.AppendChild(endElem);
            }

            return result;
        }

        // 从XML对象载入注解
        // 根据各个子类特征进行创建
        internal override bool LoadObjFromXMLElem(XmlElement elem)
        {
            // Null input, or an element not named NanArc, returns false before any field is
            // touched.
            if (elem == null)
                return false;

            if (elem.Name != ToObjectString())
                return false;

            GetBasicInfoXMLAttribute(elem);
            LoadDrawInfoFromXMLElem(elem);
            LoadBoundFromXMLElem(elem);

            XmlElement startElem = elem.SelectSingleNode("PointStart") as XmlElement;
            if (startElem != null)
            {
                // The current coordinates are passed by ref as defaults, so a component the parser
                // does not set keeps its old value; an absent PointStart element leaves the point
                // as it was.
                double x = _pointStart.x, y = _pointStart.y, z = _pointStart.z;
                Nan.GetPosFromString(startElem.InnerText, ref x, ref y, ref z);
                _pointStart.x = x;
                _pointStart.y = y;
                _pointStart.z = z;
            }

            XmlElement endElem = elem.SelectSingleNode("PointEnd") as XmlElement;
            if (endElem != null)
            {
                double x = _pointEnd.x, y = _pointEnd.y, z = _pointEnd.z;
                Nan.GetPosFromString(endElem.InnerText, ref x, ref y, ref z);
                _pointEnd.x=x;
                _pointEnd.y=y;
                _pointEnd.z=z;
            }

            // Hit samples and range are derived data, so they are rebuilt from the loaded corners
            // and endpoints instead of being stored in the XML.
            CalcArcVertices();
            CalcRange();
            return true;
        }

        /// <summary>
        /// Builds a PathGeometry holding one figure with one counterclockwise ArcSegment, which is
        /// the layout the arcSegment property indexes into; the segment's point and size keep their
        /// defaults here.
        /// </summary>
        private void InitPathShape()
        {
            ArcSegment arcSegment = new ArcSegment();
            arcSegment.Point = new Point();
            arcSegment.SweepDirection = SweepDirection.Counterclockwise;
            var arcSegmentCollection = new PathSegmentCollection();
            arcSegmentCollection.Add(arcSegment);
            var arcPathFigure = new PathFigure();
            arcPathFigure.Segments = arcSegmentCollection;
            var arcGeometry = new PathGeometry();
            arcGeometry.Figures.Add(arcPathFigure);
            (ShapeObj as Path).Data = arcGeometry;
        }

        // 计算圆弧命中线段的点
        private void CalcArcVertices()
        {
            // The list starts empty, so every early return below leaves the arc with no hit
            // samples.
            arcHitVertices.Clear();

            // 计算椭圆中心点
            XVertex3d centerPosition = new XVertex3d();
            // The ellipse centre is the midpoint of the corners' axis-aligned extents. Rotating a
            // rectangle about its own centre leaves that midpoint where it is, so the same centre
            // serves in both the rotated and the unrotated frame.
            centerPosition.x = (_bound.Min(t => t.x) + _bound.Max(t => t.x)) / 2;
            centerPosition.y = (_bound.Min(t => t.y) + _bound.Max(t => t.y)) / 2;

            XVertex3d pointStart = new XVertex3d(_pointStart);
            XVertex3d pointEnd = new XVertex3d(_pointEnd);

            // 起始点和结束点角度
            XVertex3d[] boundClone = new XVertex3d[_bound.Length];
            for (int n = 0; n < _bound.Length; n++)
            {
                boundClone[n] = new XVertex3d(_bound[n]);
            }

            // The angle is reduced modulo 360. When it is nonzero, the endpoints and corners are
            // turned back by -angle, so the ellipse is axis-aligned again with the corners in the
            // order Set lays them out.
            double angle = RotateAngle % 360;
            if (angle != 0 && angle != 360)  // 如果在旋转状态： 先得到原始状态下的点。
            {
                pointStart = Nan.RotatePoint(_pointStart, centerPosition.x, centerPosition.y, -angle);
                pointEnd = Nan.RotatePoint(_pointEnd, centerPosition.x, centerPosition.y, -angle);
                for (int n = 0; n < _bound.Length; n++)
                {
                    boundClone[n] = Nan.RotatePoint(_bound[n], centerPosition.x, centerPosition.y, -angle);
                }
            }

            XVertex3d vecStart = pointStart - centerPosition;
            XVertex3d vecEnd = pointEnd - centerPosition;

            // The reference direction is the vector to corner 1 with its y set to zero; in Set's
            // layout corner 1 has the largest x, so angles are measured from +x.
            XVertex3d vecBase = boundClone[1] - centerPosition;
            XVertex3d xAxisUnitVec = new XVertex3d(0, 0, 0);
            vecBase.y = 0;

            // Returns the unsigned angle in degrees (0 to 180) between a vector and the reference
            // direction, using acos of the normalized dot product. If an endpoint sits exactly on
            // the centre, the result is NaN, every comparison below is false, and the method
            // returns with no samples.
            Func<XVertex3d, double> func = (vt) => { return Math.Acos(XVertex3d.dotProduct(vt, vecBase) / ((vt.Length) * (vecBase.Length))) * 180 / Math.PI; };

            double startAngle = func(vecStart);
            double endAngle = func(vecEnd);

            // IsLeftSide decides which half-plane each endpoint lies in, and those angles are
            // mirrored to 360 minus the value, so the pair spans 0 to 360; for example, an acos
            // result of 90 on that side becomes 270.
            if (Nan.IsLeftSide(vecStart, vecBase, xAxisUnitVec))
            {
                startAngle = 360 - startAngle;
            }
            if (Nan.IsLeftSide(vecEnd, vecBase, xAxisUnitVec))
            {
                endAngle = 360 - endAngle;
            }

            double realStart = 0;
            double realEnd = 0;
            // If the start angle is past the end angle, it is moved down by 360, so sampling
            // always runs forward from start to end. Example: start 300 and end 30 become -60 and
            // 30, which gives 90 samples.
            if (startAngle > endAngle)
            {
                startAngle -= 360;  // 确保arcSegment.Size为正值
            }

            if (startAngle < endAngle)
            {
                realStart = startAngle;
                realEnd = endAngle;
            }
            else if (startAngle > endAngle)
            {
                realStart = endAngle;
                realEnd = startAngle;
            }
            else
            {
                // Equal start and end angles, or NaN angles, produce no arc.
                return;
            }

            // 计算椭圆的横轴纵轴的长度
            double xWidth = Sqrt(Pow(boundClone[0].x - boundClone[1].x, 2) + Pow(boundClone[0].y - boundClone[1].y, 2)) / 2;
            double yHeight = Sqrt(Pow(boundClone[0].x - boundClone[3].x, 2) + Pow(boundClone[0].y - boundClone[3].y, 2)) / 2;

            // A box with zero width or height yields no samples.
            if (xWidth <= 0 || yHeight <= 0)
            {
                return;
            }

            // Takes one sample per whole degree from realStart while below realEnd, so the last
            // sample falls less than one degree short of the end.
            for (double i = realStart; i < realEnd; i++)
            {
                float rad = (float)(i * 0.017444444444444446);
                XVertex3d temp = new XVertex3d();

                // 使用圆的极坐标公式，求出圆弧上的点，并加入到HitVertex的集合中
                temp.x = centerPosition.x + Cos(rad) * xWidth;
                temp.y = centerPosition.y + Sin(rad) * yHeight;
                temp.z = 0;

                // Samples were made in the unrotated frame, so they are turned forward by the same
                // angle about the same centre to land on the drawn arc.
                if (angle != 0 && angle != 360)  // 如果在旋转状态
                {
                    temp = Nan.RotatePoint(temp, centerPosition.x, centerPosition.y, angle);
                }

                arcHitVertices.Add(temp);
            }
        }

        // 设置圆弧, 内部确定比例关系
        public void Set(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            // 包围盒
            double minX = double.MaxValue, minY = double.MaxValue;
            double maxX = double.MinValue, maxY = double.MinValue;
            // Sorts the two given points into a minimum and maximum per axis, so either diagonal
            // pair of corners may be passed in; every z is stored as 0.
            minX = x1 < minX ? x1 : minX;
            minY = y1 < minY ? y1 : minY;
            minX = x2 < minX ? x2 : minX;
            minY = y2 < minY ? y2 : minY;
            maxX = x1 > maxX ? x1 : maxX;
            maxY = y1 > maxY ? y1 : maxY;
            maxX = x2 > maxX ? x2 : maxX;
            maxY = y2 > maxY ? y2 : maxY;

            // Corners are written into the existing _bound entries clockwise from top-left
            // (minX,maxY), then top-right, bottom-right and bottom-left. CalcArcVertices and
            // GetPosInBoundCrossDiagonal index the corners by this order.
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

            // The default arc runs from the middle of the right edge to the middle of the bottom
            // edge. Example: Set(0,0,0, 20,10,0) gives start (20,5) and end (10,0).
            _pointStart = new XVertex3d(maxX, (maxY + minY) / 2, 0);
            _pointEnd = new XVertex3d((maxX + minX) / 2, minY, 0);

            // CalcArcVertices reads only the corners and endpoints, not MinX and the other
            // extents, so its order relative to CalcRange does not matter here.
            CalcRange();

            CalcArcVertices();
        }

        // 碰撞测试
        internal override NanObj HitTest(XVertex3d vt, double wpp, ref XHitFlag hit)
        {
            // 输出点类型。
            if (Hide == true)
            {
                // A hidden arc never reports a hit.
                hit.Flag = eHitFlag.NANHT_NONE;
                hit.Index = -1;
                return null;
            }

            // The rotation handle is checked first, before the box test, so it can be grabbed even
            // when it lies outside the tolerance box.
            if (CtrlRotate != null && CtrlRotate.IsMouseOver)   // 处理旋转的点
            {
                hit.Flag = eHitFlag.NANHT_ROTATE;
                hit.Index = -1;
                return this;
            }

            //  增加四个像素的容差：  这里采用包围盒的方式进行碰撞，
            double distance = wpp * Nan.XVCOBJ_HITTEST_WIDTH + ThickUnit * (LineThick * 0.5);

            // Quick reject: the point must lie inside the corners' extents grown by the tolerance,
            // which is a screen-space margin (wpp times Nan.XVCOBJ_HITTEST_WIDTH) plus half the
            // scaled line thickness.
            if (vt.x < Bound.Min(t => t.x) - distance || vt.x > Bound.Max(t => t.x) + distance ||
                vt.y < Bound.Min(t => t.y) - distance || vt.y > Bound.Max(t => t.y) + distance)
            {
                hit.Flag = eHitFlag.NANHT_NONE;
                hit.Index = -1;
                return null;
            }
            // 先判定控制点的碰撞情况
            for (int i = 0; i < CtrlVertex.Count; i++)
            {
                // Endpoint handles win over scale handles; Index is the handle's list position,
                // and MoveVertex accepts 0 for the start and 1 for the end.
                if (CtrlVertex[i] != null && CtrlVertex[i].IsMouseOver && CtrlVertex[i].Tag != null)
                {
                    hit.Flag = eHitFlag.NANHT_VERTEX;
                    hit.Index = i;
                    return this;
                }
            }

            // 调整控制点对应矩形的控制点，将原始枚举eHitFlag中对应矩形的控制点更为圆弧含义的eHitFlag。
            for (int i = 0; i < CtrlScale.Count; i++)
            {
                if (CtrlScale[i] != null && CtrlScale[i].IsMouseOver && CtrlScale[i].Tag != null)
                {
                    // The first four scale handles are given the arc's top, bottom, left and right
                    // meanings. Any later handle passes its Tag through as the flag, so that Tag
                    // must hold an eHitFlag, and Index is the flag's numeric value.
                    switch (i)
                    {
                        case 0:
                            hit.Flag = eHitFlag.NANHT_TOP;
                            hit.Index = (int)eHitFlag.NANHT_TOP;
                            break;
                        case 1:
                            hit.Flag = eHitFlag.NANHT_BOTTOM;
                            hit.Index = (int)eHitFlag.NANHT_BOTTOM;
                            break;
                        case 2:
                            hit.Flag = eHitFlag.NANHT_LEFT;
                            hit.Index = (int)eHitFlag.NANHT_LEFT;
                            break;
                        case 3:
                            hit.Flag = eHitFlag.NANHT_RIGHT;
                            hit.Index = (int)eHitFlag.NANHT_RIGHT;
                            break;
                        default:
                            hit.Flag = (eHitFlag)CtrlScale[i].Tag;
                            hit.Index = (int)hit.Flag;
                            break;
                    }
                    return this;
                }
            }
            // A point within the tolerance of the sampled arc polyline counts as a hit on the
            // line.
            if (Nan.IsPtOnPoly(vt, arcHitVertices, distance, false).Flag != eHitFlag.NANHT_NONE)
            {
                hit.Flag = eHitFlag.NANHT_LINE;
                hit.Index = -1;
                return this;
            }

            // 计算射线和每一条线段的相交状态, 只要有任何一条线段和射线相交了，则判定为碰撞
            XHitFlag hitFlag = Nan.IsPtOnPoly(vt, Bound.ToList(), distance, false);
            if (hitFlag.Flag == eHitFlag.NANHT_LINE)
            {
                hit = hitFlag;
                return this;    // 碰撞上了对象
            }

            hit.Flag = eHitFlag.NANHT_NONE;
            hit.Index = -1;
            return null;
        }

        // 移动对象
        internal override void MoveObject(double dx, double dy, double dz = 0, int hitIndex = -1)
        {
            // Zero x and y offsets return early, even when dz is nonzero.
            if (dx == 0 && dy == 0)
                return;

            // Corners, endpoints and cached hit samples are all shifted in place; the samples are
            // translated rather than recomputed, because translation does not change the arc's
            // shape.
            foreach (XVertex3d pt in _bound)
            {
                pt.x += dx;
                pt.y += dy;
                pt.z += dz;
            }
            _pointStart.x += dx;
            _pointStart.y += dy;
            _pointStart.z += dz;
            _pointEnd.x += dx;
            _pointEnd.y += dy;
            _pointEnd.z += dz;
            foreach (XVertex3d hitVec in arcHitVertices)
            {
                hitVec.x += dx;
                hitVec.y += dy;
                hitVec.z += dz;
            }
            CalcRange();
        }
        
        // 移动缩放，包括sameratio的处理
        internal override void MoveScale(int nFlag, double dx, double dy, double dz = 0, double cx = 0, double cy = 0, double cz = 0, bool setCenter = false, bool isSame=false)
        {
            // 计算缩放因子
            if (!IsScalable)
                return;

            // Nothing happens when the object is not scalable or the drag has no x or y motion.
            if (dx == 0 && dy == 0)
                return;

            XVertex3d refVec = new XVertex3d(0,0,0);
            // GetMoveScaleFactor returns the per-axis factor and, through refVec, the point that
            // stays fixed while scaling; a null factor aborts.
            XVertex3d scaleFactor = GetMoveScaleFactor(out refVec, nFlag, dx, dy, dz, cx, cy, cz, setCenter);
            if (scaleFactor == null || scaleFactor == new XVertex3d(1, 1, 1))
                return;
            // ChangeScale can adjust the factor in place when isSame asks for equal ratios.
            ChangeScale(ref scaleFactor, isSame);

            // Without setCenter, the rotation pivot is the midpoint of the current extents.
            if (!setCenter)
            {
                cx = (MinX + MaxX) / 2;
                cy = (MinY + MaxY) / 2;
            }
            foreach (XVertex3d pt in _bound)
            {
                if (pt != null)
                {
                    XVertex3d vec = new XVertex3d();
                    // Each corner is turned back about (cx,cy), scaled about refVec in that frame,
                    // then turned forward, so scaling follows the arc's own axes. Example: with
                    // RotateAngle 0, refVec (0,0) and factor (2,1), corner (5,3) becomes (10,3).
                    vec = Nan.RotatePoint(pt, cx, cy, -RotateAngle) - refVec;
                    vec.x *= scaleFactor.x;
                    vec.y *= scaleFactor.y;
                    vec.z *= scaleFactor.z;

                    XVertex3d curVec = Nan.RotatePoint(vec + refVec, cx, cy, RotateAngle);
                    pt.x = curVec.x;
                    pt.y = curVec.y;
                    pt.z = curVec.z;
                }
            }


            // The endpoints get the same transform, but only their x and y are written back.
            XVertex3d vecFirst = Nan.RotatePoint(_pointStart, cx, cy, -RotateAngle) - refVec;
            vecFirst.x *= scaleFactor.x;
            vecFirst.y *= scaleFactor.y;
            vecFirst.z *= scaleFactor.z;

            XVertex3d curVecStart = Nan.RotatePoint(vecFirst + refVec, cx, cy, RotateAngle);
            _pointStart.x = curVecStart.x;
            _pointStart.y = curVecStart.y;

            XVertex3d vecSecond = Nan.RotatePoint(_pointEnd, cx, cy, -RotateAngle) - refVec;
            vecSecond.x *= scaleFactor.x;
            vecSecond.y *= scaleFactor.y;
            vecSecond.z *= scaleFactor.z;

            XVertex3d curVecEnd = Nan.RotatePoint(vecSecond + refVec, cx, cy, RotateAngle);
            _pointEnd.x = curVecEnd.x;
            _pointEnd.y = curVecEnd.y;

            // Hit samples are rebuilt rather than transformed, because the new endpoints and box
            // now define the arc.
            CalcArcVertices();
            CalcRange();
        }

        /// <summary>
        /// Scales about vBasePoint through Nan.CalcScalingVertex. Inside a group it runs even when
        /// the arc itself is not scalable; a null base point, or factors of exactly 1 and 1, change
        /// nothing.
        /// </summary>
        internal override void MoveScale(XVertex3d vBasePoint, double scaleX, double scaleY,
                                        bool isSameRatio = false, int nFlag = -1, double dx = 0, double dy = 0,
                                        bool isInGroup = false)
        {
            if (!IsScalable && !isInGroup)
                return;

            if (vBasePoint == null || (scaleX == 1 && scaleY == 1))
                return;

            ChangeScale(ref scaleX, ref scaleY, isSameRatio);

            // The pivot is taken once, before any corner moves, so corners and endpoints share it;
            // recomputing it after the corner loop would use the new extents.
            double cx = (MinX + MaxX) / 2;
            double cy = (MinY + MaxY) / 2;
            foreach (XVertex3d pt in _bound)
            {
                if (pt != null)
                {
                    var scalePt = Nan.CalcScalingVertex(pt, vBasePoint, scaleX, scaleY, cx, cy, RotateAngle);
                    pt.x = scalePt.x;
                    pt.y = scalePt.y;
                    pt.z = scalePt.z;
                }
            }

            var scaleStart = Nan.CalcScalingVertex(_pointStart, vBasePoint, scaleX, scaleY, cx, cy, RotateAngle);
            _pointStart.x = scaleStart.x;
            _pointStart.y = scaleStart.y;

            var scaleEnd = Nan.CalcScalingVertex(_pointEnd, vBasePoint, scaleX, scaleY, cx, cy, RotateAngle);
            _pointEnd.x = scaleEnd.x;
            _pointEnd.y = scaleEnd.y;

            CalcArcVertices();
            CalcRange();
        }

        /* 
         * 功能：
             综合组缩放， 和自身缩放的处理。
             changeCx,changeCy为scale改变后组的中心点, SetIsSameRatioScale需要设置为true， 才按照等比例的方式缩放。 
         * 原理：
             1 先按照组的中心点与scale点以及改变量，进行相对应的缩放。 目的主要是这个，保证缩放
             2 再按照自身的scale中心位置与组中心位置的偏离量，进行平移操作。主要是保证缩放时，组中其它对象向组的中心扩散，而不是某一头固定，一头增长(主要是为了效果好看。。。。)
                 2-1 为了如此，所以要先按照自身缩放的中心点，和偏移的量，进行自身对象的偏移。 2-2再统一整体的缩放。
         */
        internal override void MoveScaleInGroup(XVertex3d vBasePoint, double scaleX, double scaleY, double changeCx, double changeCy, bool isSameRatio = false)
        {
            // The centre is measured after scaling, so the translation moves the new centre
            // exactly onto (changeCx, changeCy). Example: a new centre of (4,4) and a change
            // centre of (6,3) give a move of (2,-1).
            MoveScale(vBasePoint, scaleX, scaleY, isSameRatio, -1, 0, 0, isInGroup: true);
            double centerX = (Bound.Min(t => t.x) + Bound.Max(t => t.x)) / 2;
            double centerY = (Bound.Min(t => t.y) + Bound.Max(t => t.y)) / 2;
            double dX = changeCx - centerX;
            double dY = changeCy - centerY;
            MoveObject(dX, dY);
        }

        internal override void MoveScaleInGroup(double sfx0, double sfx1, double sfy0, double sfy1)
        {
            double ddX1 = 0, ddX2 = 0, ddY1 = 0, ddY2 = 0, ddCX = 0, ddCY = 0;
            // CalcObjectScale supplies the linear map x·ddX2+ddX1, y·ddY2+ddY1 and the centre
            // (ddCX,ddCY) about which rotated points are turned forward again.
            CalcObjectScale(sfx0, sfx1, sfy0, sfy1, out ddX1, out ddX2, out ddY1, out ddY2, out ddCX, out ddCY);

            // The old centre is read before any corner is rewritten; it is used only to turn
            // points back, while the forward turn uses ddCX and ddCY.
            double cx = (_bound.Min(t => t.x) + _bound.Max(t => t.x)) / 2;
            double cy = (_bound.Min(t => t.y) + _bound.Max(t => t.y)) / 2;

            XVertex3d pt = null;

            foreach (XVertex3d vt in _bound)
            {
                if (RotateAngle != 0 && RotateAngle != 360)
                {
                    pt = Nan.RotatePoint(vt, cx, cy, -RotateAngle);
                }
                else
                {
                    pt = new XVertex3d(vt);
                }

                // Example: ddX2 of 2 and ddX1 of -3 map x from 5 to 7.
                pt.x = (pt.x * ddX2) + ddX1;
                pt.y = (pt.y * ddY2) + ddY1;

                if (RotateAngle != 0 && RotateAngle != 360)
                {
                    pt = Nan.RotatePoint(pt, ddCX, ddCY, RotateAngle);
                }

                vt.x = pt.x;
                vt.y = pt.y;
            }

            XVertex3d staPt = null, endPt = null;
            if (RotateAngle != 0 && RotateAngle != 360)
            {
                staPt = Nan.RotatePoint(_pointStart, cx, cy, -RotateAngle);
                endPt = Nan.RotatePoint(_pointEnd, cx, cy, -RotateAngle);
            }
            else
            {
                staPt = new XVertex3d(_pointStart);
                endPt = new XVertex3d(_pointEnd);
            }

            // The endpoints go through the same turn-back, map and turn-forward steps as the
            // corners; their z is left untouched.
            staPt.x = (staPt.x * ddX2) + ddX1;
            staPt.y = (staPt.y * ddY2) + ddY1;

            endPt.x = (endPt.x * ddX2) + ddX1;
            endPt.y = (endPt.y * ddY2) + ddY1;

            if (RotateAngle != 0 && RotateAngle != 360)
            {
                staPt = Nan.RotatePoint(staPt, ddCX, ddCY, RotateAngle);
                endPt = Nan.RotatePoint(endPt, ddCX, ddCY, RotateAngle);
            }

            _pointStart.x = staPt.x;
            _pointStart.y = staPt.y;
            _pointEnd.x = endPt.x;
            _pointEnd.y = endPt.y;

            // Hit samples are mapped in place with the same steps instead of being rebuilt, so no
            // CalcArcVertices call follows.
            foreach (XVertex3d hitVec in arcHitVertices)
            {
                if (RotateAngle != 0 && RotateAngle != 360)
                {
                    pt = Nan.RotatePoint(hitVec, cx, cy, -RotateAngle);
                }
                else
                {
                    pt = new XVertex3d(hitVec);
                }

                pt.x = (pt.x * ddX2) + ddX1;
                pt.y = (pt.y * ddY2) + ddY1;

                if (RotateAngle != 0 && RotateAngle != 360)
                {
                    pt = Nan.RotatePoint(pt, ddCX, ddCY, RotateAngle);
                }

                hitVec.x = pt.x;
                hitVec.y = pt.y;
            }

            CalcRange();
        }

        // 弧的四个控制点本来是上左下右，由于可能会旋转和镜像，导致对象可以接受移动过来的点的判定区域十分复杂
        // 所以，先都还原为无旋转和镜像的情况
        // 弧的四个控制点：上左下右替换为：边界盒右上左下
        private XVertex3d boundCenter => (_bound[1] + _bound[3]) / 2;

        /// <summary>
        /// Which of the four triangles cut by the box's two diagonals a point falls in.
        /// </summary>
        private enum eCrossDiagonalPos
        {
            Left,
            Top,
            Right,
            Bottom
        }
        /// <summary>
        /// Compares the point's y against the 0–2 diagonal (slope k1) and the 3–1 diagonal (slope
        /// k2) at its x. Example with corners (0,10), (20,10), (20,0), (0,0): point (1,5) gives v1
        /// 9.5 ≥ 5 and v2 0.5 ≤ 5, so Left.
        /// </summary>
        private eCrossDiagonalPos GetPosInBoundCrossDiagonal(XVertex3d vtMoved, XVertex3d[] bound)
        {
            double k1 = (bound[2].y - bound[0].y) / (bound[2].x - bound[0].x);
            double k2 = (bound[1].y - bound[3].y) / (bound[1].x - bound[3].x);
            double v1 = k1 * (vtMoved.x - bound[2].x) + bound[2].y;
            double v2 = k2 * (vtMoved.x - bound[1].x) + bound[1].y;
            if (v1 >= vtMoved.y && v2 <= vtMoved.y)
            {
                return eCrossDiagonalPos.Left;
            }
            else if (v1 < vtMoved.y && v2 < vtMoved.y)
            {
                return eCrossDiagonalPos.Top;
            }
            else if (v1 <= vtMoved.y && v2 >= vtMoved.y)
            {
                return eCrossDiagonalPos.Right;
            }
            else
            {
                return eCrossDiagonalPos.Bottom;
            }
        }
        /// <summary>
        /// Snaps a dragged point onto the ellipse: in Top and Bottom it keeps x and solves for y,
        /// in Left and Right it keeps y and solves for x. The semi-axes come from corner 1 relative
        /// to boundCenter. Example: semi-axes 10 and 5 with relative point (6,1) in Top give y =
        /// 5·sqrt(1−36/100) = 4; a coordinate beyond its semi-axis makes the square root NaN.
        /// </summary>
        private XVertex3d GetVertexOnArc(XVertex3d vtMoved, eCrossDiagonalPos position, XVertex3d[] bound)
        {
            XVertex3d Ocenter = boundCenter;
            XVertex3d oriBndUR = bound[1] - Ocenter;
            XVertex3d oriMovedVt = vtMoved - Ocenter;
            Func<double> fncDX = () => { return oriBndUR.x * Math.Sqrt(1 - Math.Pow(oriMovedVt.y, 2) / Math.Pow(oriBndUR.y, 2)); };
            Func<double> fncDY = () => { return oriBndUR.y * Math.Sqrt(1 - Math.Pow(oriMovedVt.x, 2) / Math.Pow(oriBndUR.x, 2)); };
            if (position == eCrossDiagonalPos.Top)
            {
                oriMovedVt.y = fncDY();
            }
            else if (position == eCrossDiagonalPos.Bottom)
            {
                oriMovedVt.y = -fncDY();
            }
            else if (position == eCrossDiagonalPos.Right)
            {
                oriMovedVt.x = fncDX();
            }
            else
            {
                oriMovedVt.x = -fncDX();
            }
            return oriMovedVt + Ocenter;
        }

        /// <summary>
        /// Measures the sweep counterclockwise from start to end using atan2 angles around the box
        /// centre, wraps it into 0 to 2π, and answers true from 180 degrees up. Example: start at 0
        /// and end at −π/2 give 3π/2, which is 270 degrees, so true.
        /// </summary>
        internal bool IsArcGreater180()
        {
            var ex = boundCenter.x;
            var ey = boundCenter.y;
            double startAngle = 0;
            double SweepAngle = 0;

            double endAngle = Math.Atan2(_pointEnd.y - ey, _pointEnd.x - ex);
            startAngle = Math.Atan2(_pointStart.y - ey, _pointStart.x - ex);

            SweepAngle = endAngle - startAngle;
            if (SweepAngle < 0)
                SweepAngle += 2 * Math.PI;

            if (SweepAngle > 2 * Math.PI)
                SweepAngle -= 2 * Math.PI;

            SweepAngle = SweepAngle * 180 / Math.PI;
            SweepAngle = Math.Abs(SweepAngle);

            if (SweepAngle >= 180)
                return true;
            else
                return false;
        }
        // 移动控制点
        internal override XVertex3d MoveVertex(int nIndex, double dx, double dy, double dz = 0)
        {
            // The drag offset becomes a vector that is turned back about the origin along with the
            // points, so it is expressed in the unrotated frame.
            XVertex3d vt = new XVertex3d(dx, dy, dz);
            XVertex3d refVt = null;

            // The midpoint of diagonal 0–2 equals the 1–3 midpoint that boundCenter uses, so
            // GetVertexOnArc works about the same centre.
            XVertex3d boundCenter = (_bound[0] + _bound[2]) / 2;      // 弧线有个坐标中心

            XVertex3d staV = new XVertex3d(_pointStart);
            XVertex3d endV = new XVertex3d(_pointEnd);
            XVertex3d[] bndV = new XVertex3d[_bound.Length];
            for (int n = 0; n < _bound.Length; n++)
            {
                bndV[n] = new XVertex3d(_bound[n]);
            }

            if (RotateAngle != 0 && RotateAngle != 360)  // 如果在旋转状态：计算旋转之前的，方便后续的计算
            {
                staV = Nan.RotatePoint(_pointStart, boundCenter.x, boundCenter.y, -RotateAngle);
                endV = Nan.RotatePoint(_pointEnd, boundCenter.x, boundCenter.y, -RotateAngle);
                for (int n = 0; n < _bound.Length; n++)
                {
                    bndV[n] = Nan.RotatePoint(_bound[n], boundCenter.x, boundCenter.y, -RotateAngle);
                }
                vt = Nan.RotatePoint(vt, 0, 0, -RotateAngle);
            }
            // Index 0 moves the start and 1 the end: the endpoint is offset, classified by
            // diagonal region, and snapped onto the ellipse. Any other index returns null and
            // changes nothing.
            if (nIndex == 0)
            {
                refVt = staV + vt;
                var position = GetPosInBoundCrossDiagonal(refVt, bndV);
                refVt = GetVertexOnArc(refVt, position, bndV);
                staV = refVt;
            }
            else if (nIndex == 1)
            {
                refVt = endV + vt;
                var position = GetPosInBoundCrossDiagonal(refVt, bndV);
                refVt = GetVertexOnArc(refVt, position, bndV);
                endV = refVt;
            }
            else
            {
                return null;
            }

            // Both endpoints are turned forward even though only one moved, because both were
            // turned back above.
            if (RotateAngle != 0 && RotateAngle != 360)  // 如果在旋转状态：旋转之后的。
            {
                staV = Nan.RotatePoint(staV, boundCenter.x, boundCenter.y, RotateAngle);
                endV = Nan.RotatePoint(endV, boundCenter.x, boundCenter.y, RotateAngle);
            }

            _pointStart.x = staV.x;
            _pointStart.y = staV.y;
            _pointEnd.x = endV.x;
            _pointEnd.y = endV.y;
            CalcArcVertices();
            CalcRange();
            // Returns the snapped point in the unrotated frame, not the world position written
            // into the endpoint.
            return refVt;
        }

        // 旋转对象：中心在自身中心
        internal override void RotateObject(double diffAngle)
        {
            // Rotates about the extents' centre; the three-argument overload repeats the same
            // availability checks.
            if (!IsRotatable)
            {
                return;
            }

            // 对象不可用，则不执行 
            if (!IsAvailable())
                return;

            double cx = (MinX + MaxX) / 2;
            double cy = (MinY + MaxY) / 2;

            RotateObject(diffAngle, cx, cy);
        }

        // 以指定点为中心旋转
        internal override void RotateObject(double diffAngle, double cx, double cy)
        {
            if (!IsRotatable)
            {
                return;
            }

            // 对象不可用，则不执行 
            if (!IsAvailable())
                return;

            // 四点信息按照旋转量，旋转
            XVertex3d rotate = null;
            // Corners, endpoints and cached hit samples are rotated in place about (cx,cy), with z
            // untouched; the samples are turned rather than recomputed, because rotation keeps
            // them on the arc.
            foreach (XVertex3d vertex in _bound)
            {
                if (vertex != null)
                {
                    rotate = Nan.RotatePoint(vertex, cx, cy, diffAngle);
                    vertex.x = rotate.x;
                    vertex.y = rotate.y;
                }
            }

            rotate = Nan.RotatePoint(_pointStart, cx, cy, diffAngle);
            _pointStart.x = rotate.x;
            _pointStart.y = rotate.y;
            rotate = Nan.RotatePoint(_pointEnd, cx, cy, diffAngle);
            _pointEnd.x = rotate.x;
            _pointEnd.y = rotate.y;
            // RotateAngle is then advanced through the base setter rather than this class's
            // override, since the override calls RotateObject and would rotate the points a second
            // time.
            foreach (XVertex3d vertex in arcHitVertices)
            {
                if (vertex != null)
                {
                    rotate = Nan.RotatePoint(vertex, cx, cy, diffAngle);
                    vertex.x = rotate.x;
                    vertex.y = rotate.y;
                }
            }

            // 计算当前的角度
            base.SetRotateAngle(RotateAngle + diffAngle);

            // 重新计算包围盒
            CalcRange();
        }

        // 旋转控制点
        public override void SetRotateAngle(double angle)
        {
            if (!IsRotatable)
            {
                return;
            }

            // Turns an absolute angle into a delta about the centre; for example, setting 90 while
            // at 30 rotates by another 60.
            double diffAngle = angle - RotateAngle;
            RotateObject(diffAngle);
        }

        // 归一化, 因为比上下左右的话，确定两个点就可以了，所以重写了该函数
        internal override void Normalize(double sfX0, double sfX1, double sfY0, double sfY1)
        {
            // The endpoints are turned back about the extents' centre, mapped by x·sfX1+sfX0 and
            // y·sfY1+sfY0, then turned forward about a centre recomputed from the normalized
            // corners.
            XVertex3d staVt = new XVertex3d(_pointStart);      // 起点(世界坐标体系)
            XVertex3d endVt = new XVertex3d(_pointEnd);        // 终点(世界坐标体系)

            double angle = RotateAngle % 360;
            if (angle != 0 && angle != 360)  // 如果在旋转状态
            {
                XVertex3d vertex = new XVertex3d();
                vertex.x = (_bound.Min(t => t.x) + _bound.Max(t => t.x)) / 2;
                vertex.y = (_bound.Min(t => t.y) + _bound.Max(t => t.y)) / 2;
                staVt = Nan.RotatePoint(_pointStart, vertex.x, vertex.y, -angle);
                endVt = Nan.RotatePoint(_pointEnd, vertex.x, vertex.y, -angle);
            }

            // The forward-turn centre is read after this call, from the corners as base.Normalize
            // leaves them.
            base.Normalize(sfX0, sfX1, sfY0, sfY1);

            // 将其缩放到start : float.min, end: float.max
            staVt.x = staVt.x * sfX1 + sfX0;
            staVt.y = staVt.y * sfY1 + sfY0;
            endVt.x = endVt.x * sfX1 + sfX0;
            endVt.y = endVt.y * sfY1 + sfY0;

            // 在归一化到origin[start] end[end]
            if (angle != 0 && angle != 360)  // 如果在旋转状态
            {
                XVertex3d vertex = new XVertex3d();
                vertex.x = (_bound.Min(t => t.x) + _bound.Max(t => t.x)) / 2;
                vertex.y = (_bound.Min(t => t.y) + _bound.Max(t => t.y)) / 2;
                staVt = Nan.RotatePoint(staVt, vertex.x, vertex.y, angle);
                endVt = Nan.RotatePoint(endVt, vertex.x, vertex.y, angle);
            }

            _pointStart.x = staVt.x;
            _pointStart.y = staVt.y;
            _pointEnd.x = endVt.x;
            _pointEnd.y = endVt.y;

            // Samples are rebuilt from the normalized corners and endpoints.
            CalcArcVertices();
        }
    }
}
