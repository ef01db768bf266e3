/*
 * Represents a path annotation as figures, each holding a start point and segments of points. The
 * geometry classes provide deep Clone so copies never share vertices. NanPath owns one such
 * geometry and changes its points in place: MoveObject translates, the two MoveScaleInGroup
 * overloads scale, and Normalize applies a linear mapping. The move and scale methods finish with
 * CalcRange, which rebuilds the Min/Max fields and the four-corner _bound box that HitTest and the
 * second scale overload read. GenerateObjXMLElem and LoadObjFromXMLElem write and read the
 * geometry as nested XML. Every geometry operation acts only when the Type string is
 * "PathGeometry"; other types are passed over.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using System.ComponentModel;
using System.Windows.Documents;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    /// <summary>
    /// 几何信息的类
    /// </summary>
    internal abstract class BaseGeometryInfo : ICloneable
    {
        /// <summary>
        /// 类型
        /// </summary>
        public string Type;

        /// <summary>
        /// Each subclass returns a fresh instance of its own type. Clone then copies the shared
        /// Type onto it, and the subclass's Clone override copies its own fields.
        /// </summary>
        protected abstract BaseGeometryInfo CreateClone();

        public BaseGeometryInfo()
        {
        }

        #region ICloneable 实现
        /// <summary>
        /// Derived overrides call this first to get a correctly typed instance that already carries
        /// Type.
        /// </summary>
        public virtual object Clone()
        {
            BaseGeometryInfo info = this.CreateClone();
            info.Type = this.Type;

            return info;
        }

        #endregion
    }

    /// <summary>
    /// 路径几何信息
    /// </summary>
    internal class PathGeometryInfo : BaseGeometryInfo
    {
        /// <summary>
        /// 图形闭合区域
        /// </summary>
        public FillRule fillRule;
        /// <summary>
        /// 图形集合
        /// </summary>
        public List<FigureInfo> figureList = new List<FigureInfo>();

        /// <summary>
        /// Every NanPath method compares this type string against "PathGeometry" before touching
        /// the figures.
        /// </summary>
        public PathGeometryInfo(String type)
        {
            this.Type = type;
        }

        protected override BaseGeometryInfo CreateClone()
        {
            // The "PathGeometry" passed here is replaced by the source's Type when base.Clone
            // copies it.
            return new PathGeometryInfo("PathGeometry");
        }


        #region ICloneable 成员
        public override object Clone()
        {
            // The cast holds because CreateClone above returns a PathGeometryInfo.
            PathGeometryInfo info = (PathGeometryInfo)base.Clone();
            info.fillRule = this.fillRule;

            // This makes a deep copy, so each figure is cloned separately. Entries must be
            // non-null here, because Clone is called on each one directly.
            for (int i = 0; i < this.figureList.Count; i++)
            {
                FigureInfo resource = (FigureInfo)this.figureList[i].Clone();
                info.figureList.Add(resource);
            }

            return info;
        }
        #endregion


    }

    /// <summary>
    /// 存储路径或图形轮廓
    /// </summary>
    internal class FigureInfo : ICloneable
    {
        /// <summary>
        /// 图形开始的点
        /// </summary>
        public XVertex3d StartPoint = new XVertex3d();
        /// <summary>
        /// 是否闭合
        /// </summary>
        public bool IsClosed;
        /// <summary>
        /// 边集集合
        /// </summary>
        public List<SegmentInfo> segmentList = new List<SegmentInfo>();

        #region ICloneable 成员
        public object Clone()
        {
            FigureInfo info = new FigureInfo();
            // The coordinates are copied into the new instance's own vertex, so moving the clone's
            // start point leaves the original in place.
            info.StartPoint.x = this.StartPoint.x;
            info.StartPoint.y = this.StartPoint.y;
            info.StartPoint.z = this.StartPoint.z;
            info.IsClosed = this.IsClosed;
            for (int i = 0; i < this.segmentList.Count; i++)
            {
                SegmentInfo info2 =
                    (SegmentInfo)this.segmentList[i].Clone();
                info.segmentList.Add(info2);
            }

            return info;
        }
        #endregion
    }

    /// <summary>
    /// 几何边
    /// </summary>
    internal class SegmentInfo : ICloneable
    {
        /// <summary>
        /// 类型，如直线、曲线等类型
        /// </summary>
        public string Type;
        /// <summary>
        /// 点集合
        /// </summary>
        public List<XVertex3d> Points = new List<XVertex3d>();

        #region ICloneable 成员
        public object Clone()
        {
            SegmentInfo info = new SegmentInfo();
            info.Type = this.Type;
            for (int i = 0; i < this.Points.Count; i++)
            {
                // Each point gets a new vertex, because MoveObject and Normalize change vertex
                // fields in place; shared vertices would move both copies.
                XVertex3d resource = new XVertex3d(Points[i].x, Points[i].y, Points[i].z);
                info.Points.Add(resource);
            }

            return info;
        }
        #endregion
    }

    /// <summary>
    /// 路径
    /// </summary>
    internal class NanPath : NanObj
    {
        /// <summary>
        /// 几何信息
        /// </summary>
        internal BaseGeometryInfo GeometryInfo;
        private bool _disposed = false;//避免重复释放

        /// <summary>
        /// 构造函数
        /// </summary>
       
        public NanPath()
        {
            _type = eAnnType.Path;
            _name = "Path";

            // The WPF Path shape is created and initialized before its Tag is set.
            ShapeObj = new Path();
            Initialize(ShapeObj);

            // The tag's parent points back to this annotation, linking the on-screen shape to its
            // owning NanPath.
            NShapeTag tag = new NShapeTag();
            tag.parent = this;

            ShapeObj.Tag = tag;

            //默认不填充
            SetIsDrawFill(false);

            //路径不允许缩放
            SetScalable(false);

        }



        /// <summary>
        /// The flag is set on the first call only, while base.Dispose runs on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }
            base.Dispose(disposing);

        }



        protected override NanObj CreateClone()
        {
            return new NanPath();
        }

        #region ICloneable 成员
        public override object Clone()
        {
            // The geometry is deep-copied below because the transform methods change points in
            // place; a shared geometry would make the two paths move together.
            NanPath nanpath = (NanPath)base.Clone();

            // A null GeometryInfo is copied as null.
            nanpath.GeometryInfo = this.GeometryInfo == null ? null : (BaseGeometryInfo)this.GeometryInfo.Clone();

            return nanpath;
        }
        #endregion


        /***********************************************
        * Function Name: MoveObject
        * Description: 移动，一般移动标注
        * Arguments: double dx
        *            double dy
        *            double dz
        * Returns:无
        ***********************************************/
        internal override void MoveObject(double dx, double dy, double dz = 0, int hitIndex = -1)
        {
            // A zero move returns before CalcRange, so the range is left as it was. Only x and y
            // shift; z is unchanged.
            if (dx == 0 && dy == 0) return;

            //首先，移动绘图元素的图元信息
            if (GeometryInfo != null && GeometryInfo.Type == "PathGeometry")
            {
                PathGeometryInfo pathGeometry = GeometryInfo as PathGeometryInfo;
                for (int i = 0; i < pathGeometry.figureList.Count; i++)
                {
                    FigureInfo iFigure = pathGeometry.figureList[i];
                    if (iFigure != null)
                    {
                        // Start and segment vertices are changed in place. Any list built from
                        // them, such as HitTest's polyline, holds the same objects.
                        iFigure.StartPoint.x += dx;
                        iFigure.StartPoint.y += dy;

                        for (int j = 0; j < iFigure.segmentList.Count; j++)
                        {
                            SegmentInfo jSegment = iFigure.segmentList[j];
                            if (jSegment != null)
                            {
                                for (int k = 0; k < jSegment.Points.Count; k++)
                                {
                                    jSegment.Points[k].x += dx;
                                    jSegment.Points[k].y += dy;
                                }
                            }
                        }
                    }
                }
            }
            //然后，重新计算绘图元素的范围
            CalcRange();
        }


        /***********************************************
        * Function Name: MoveScaleInGroup
        * Description: 计算标注图元缩放的图元信息和所占矩形的范围
        * Arguments: XVertex3d vBasePoint
        *            double scaleX    
        *            double scaleY   
        *            double changeCx
        *            double changeCy  
        * Returns:无
        ***********************************************/
        internal override void MoveScaleInGroup(XVertex3d vBasePoint, double scaleX, double scaleY, double changeCx, double changeCy, bool isSameRatio = false)
        {
            // A null base point or a scale of exactly 1 on both axes returns with nothing changed.
            if (vBasePoint == null || (scaleX == 1 && scaleY == 1)) return;

            //操作缩放比例
            ChangeScale(ref scaleX, ref scaleY, isSameRatio);

            //首先，计算绘图元素的图元信息
            double centerX = (MinX + MaxX) / 2;
            double centerY = (MinY + MaxY) / 2;

            if (GeometryInfo != null && GeometryInfo.Type == "PathGeometry")
            {
                PathGeometryInfo pathGeometry = GeometryInfo as PathGeometryInfo;
                for (int i = 0; i < pathGeometry.figureList.Count; i++)
                {
                    FigureInfo iFigure = pathGeometry.figureList[i];
                    if (iFigure != null)
                    {
                        // Here the start point is replaced with the returned vertex rather than
                        // changed in place.
                        iFigure.StartPoint = Nan.CalcScalingVertex(iFigure.StartPoint, vBasePoint, scaleX, scaleY, centerX, centerY, RotateAngle);

                        for (int j = 0; j < iFigure.segmentList.Count; j++)
                        {
                            SegmentInfo jSegment = iFigure.segmentList[j];
                            if (jSegment != null)
                            {
                                for (int k = 0; k < jSegment.Points.Count; k++)
                                {
                                    jSegment.Points[k] = Nan.CalcScalingVertex(jSegment.Points[k], vBasePoint, scaleX, scaleY, centerX, centerY, RotateAngle);
                                }
                            }
                        }
                    }
                }
            }



            //然后，重新计算绘图元素的范围
            CalcRange();

            //再然后，通过新的范围的中心和一开始调整大小的尺寸的中心做差得到偏移量
            //用偏移设计自身的移动
            centerX = (MinX + MaxX) / 2;
            centerY = (MinY + MaxY) / 2;

            double dx = changeCx - centerX;
            double dy = changeCy - centerY;

            //直接调用移动的方法
            MoveObject(dx, dy, 0, -1);
        }


        /***********************************************
        * Function Name: MoveScaleInGroup
        * Description: 
        * Arguments: double sfx0   
        *            double sfx1  
        *            double sfy0   
        *            double sfy1 
        * Returns:无
        ***********************************************/
        internal override void MoveScaleInGroup(double sfx0, double sfx1, double sfy0, double sfy1)
        {
            // CalcObjectScale supplies the per-axis factors (dx1, dy1), the offsets (centerx,
            // centery) and the re-rotation center (dx0, dy0). Each point is un-rotated, scaled and
            // offset, then rotated back.
            double dx0, dx1, dy0, dy1, centerx, centery;
            CalcObjectScale(sfx0, sfx1, sfy0, sfy1,
                out centerx, out dx1, out centery, out dy1, out dx0, out dy0);

            // The old center comes from _bound, so _bound has to reflect the current points, as
            // the last CalcRange leaves it.
            double oldX = (_bound.Min(t => t.x) + _bound.Max(t => t.x)) / 2;
            double oldY = (_bound.Min(t => t.y) + _bound.Max(t => t.y)) / 2;

            XVertex3d pRotated = null;

            if (GeometryInfo != null && GeometryInfo.Type == "PathGeometry")
            {
                PathGeometryInfo pathGeometry = GeometryInfo as PathGeometryInfo;
                for (int i = 0; i < pathGeometry.figureList.Count; i++)
                {
                    FigureInfo iFigure = pathGeometry.figureList[i];
                    if (iFigure != null)
                    {

                        // Angles of exactly 0 and 360 count as no rotation. For any other angle
                        // the point is first rotated by -RotateAngle about the old center, so the
                        // axis scaling works in the shape's unrotated frame.
                        if (RotateAngle != 0 && RotateAngle != 360)
                        {
                            pRotated = Nan.RotatePoint(iFigure.StartPoint, oldX, oldY, -RotateAngle);
                        }
                        else
                            pRotated = new XVertex3d(iFigure.StartPoint);

                        // This is an affine map per axis. With no rotation, dx1 = 2 and centerx =
                        // 5, x = 3 becomes 3 * 2 + 5 = 11.
                        pRotated.x = pRotated.x * dx1 + centerx;
                        pRotated.y = pRotated.y * dy1 + centery;
                        if (RotateAngle != 0 && RotateAngle != 360)
                        {
                            // The point is rotated back by RotateAngle, but about (dx0, dy0)
                            // rather than the old center.
                            pRotated = Nan.RotatePoint(pRotated, dx0, dy0, RotateAngle);
                        }

                        // Only x and y are written back; the start point keeps its z.
                        iFigure.StartPoint.x = pRotated.x;
                        iFigure.StartPoint.y = pRotated.y;

                        for (int j = 0; j < iFigure.segmentList.Count; j++)
                        {
                            SegmentInfo jSegment = iFigure.segmentList[j];
                            if (jSegment != null)
                            {
                                for (int k = 0; k < jSegment.Points.Count; k++)
                                {
                                    if (RotateAngle != 0 && RotateAngle != 360)
                                    {
                                        pRotated = Nan.RotatePoint(jSegment.Points[k], oldX, oldY, -RotateAngle);
                                    }
                                    else
                                        pRotated = new XVertex3d(jSegment.Points[k]);

                                    pRotated.x = pRotated.x * dx1 + centerx;
                                    pRotated.y = pRotated.y * dy1 + centery;
                                    if (RotateAngle != 0 && RotateAngle != 360)
                                    {
                                        pRotated = Nan.RotatePoint(pRotated, dx0, dy0, RotateAngle);
                                    }

                                    jSegment.Points[k].x = pRotated.x;
                                    jSegment.Points[k].y = pRotated.y;
                                }
                            }
                        }
                    }
                }

            }

            //然后，重新计算绘图元素的范围
            CalcRange();


        }



        #region"命中测试"

        /// <summary>
        /// The checks run in order: hidden, then the rotate handle, then a quick rejection against
        /// the widened bounding box, then a polyline test per figure, then the scale handles. The
        /// first match wins.
        /// </summary>
        internal override NanObj HitTest(XVertex3d vt, double wpp, ref XHitFlag hit)
        {
            if (Hide)
            {
                hit.Flag = eHitFlag.eHitNull;
                hit.Index = -1;
                return null;
            }

            // The rotate handle is hit-tested through its IsMouseOver flag, not through the point
            // vt.
            if (IsRotatable && CtrlRotate != null && CtrlRotate.IsMouseOver == true)
            {
                hit.Flag = eHitFlag.eHitRotate;
                hit.Index = -1;
                return this;
            }

            //容差
            double tol = wpp * Nan.XVCOBJ_HITTEST_WIDTH;
            double toltol = tol + ThickUnit * (LineThick* 0.5);

            // A point outside the bounding box widened by toltol on every side is a miss, and no
            // figure is examined.
            if (vt.x < Bound.Min(t => t.x) - toltol || vt.x > Bound.Max(t => t.x) + toltol ||
                  vt.y < Bound.Min(t => t.y) - toltol || vt.y > Bound.Max(t => t.y) + toltol)
            {
                hit.Flag = eHitFlag.eHitNull;
                hit.Index = -1;
                return null;
            }

            //针对几何信息进行命中测试
            if (GeometryInfo != null && GeometryInfo.Type == "PathGeometry")
            {
                PathGeometryInfo pathGeometry = GeometryInfo as PathGeometryInfo;
                for (int i = 0; i < pathGeometry.figureList.Count; i++)
                {
                    FigureInfo iFigure = pathGeometry.figureList[i];
                    if (iFigure != null)
                    {
                        // The start point and all segment points are flattened into one polyline.
                        // The list holds references to the stored vertices, not copies.
                        List<XVertex3d> points = new List<XVertex3d>();
                        points.Add(iFigure.StartPoint);

                        for (int j = 0; j < iFigure.segmentList.Count; j++)
                        {
                            SegmentInfo jSegment = iFigure.segmentList[j];
                            if (jSegment != null)
                            {
                                for (int k = 0; k < jSegment.Points.Count; k++)
                                {
                                    points.Add(jSegment.Points[k]);
                                }
                            }
                        }
                        // hit is overwritten with the polyline result. The figure's IsClosed flag
                        // is passed along, and only body or segment hits count as a match.
                        hit = Nan.IsPtOnPoly(vt, points, tol, toltol, iFigure.IsClosed, false);
                        if (hit.Flag == eHitFlag.eHitBody || hit.Flag == eHitFlag.eHitSegment)
                        {
                            return this;
                        }
                        //添加缩放点的命中测试
                        for (int m = 0; m < CtrlScale.Count; m++)
                        {
                            if (CtrlScale[m] != null && CtrlScale[m].IsMouseOver == true && CtrlScale[m].Tag != null)
                            {
                                hit.Flag = (eHitFlag)CtrlScale[m].Tag;
                                // Index takes the integer value of the handle's flag, taken from
                                // the handle's Tag.
                                hit.Index = (int)hit.Flag; //控制点的Tag
                                return this;
                            }
                        }
                    }
                }
            }

            // On this path, hit keeps the flag that the last IsPtOnPoly call gave, although the
            // method returns null.
            return null;
        }





        #endregion


        /// <summary>
        /// 计算范围
        /// </summary>
        public override void CalcRange()
        {
            // Starting at the extreme values lets the first vertex set both min and max. With no
            // geometry or no points, Min stays at Double.MaxValue and Max at Double.MinValue, and
            // CalcBound copies those values.
            MinY = MinX = MinZ = Double.MaxValue;
            MaxY = MaxX = MaxZ = Double.MinValue;
            if (GeometryInfo != null && GeometryInfo.Type == "PathGeometry")
            {
                PathGeometryInfo pathGeometry = GeometryInfo as PathGeometryInfo;
                for (int i = 0; i < pathGeometry.figureList.Count; i++)
                {
                    FigureInfo iFigure = pathGeometry.figureList[i];
                    if (iFigure != null)
                    {
                        //线元素起始位置最大最小的范围
                        MinX = iFigure.StartPoint.x < MinX ? iFigure.StartPoint.x : MinX;
                        MinY = iFigure.StartPoint.y < MinY ? iFigure.StartPoint.y : MinY;
                        MinZ = iFigure.StartPoint.z < MinZ ? iFigure.StartPoint.z : MinZ;
                        MaxX = iFigure.StartPoint.x > MaxX ? iFigure.StartPoint.x : MaxX;
                        MaxY = iFigure.StartPoint.y > MaxY ? iFigure.StartPoint.y : MaxY;
                        MaxZ = iFigure.StartPoint.z > MaxZ ? iFigure.StartPoint.z : MaxZ;

                        for (int j = 0; j < iFigure.segmentList.Count; j++)
                        {
                            SegmentInfo jSegment = iFigure.segmentList[j];
                            if (jSegment != null)
                            {
                                for (int k = 0; k < jSegment.Points.Count; k++)
                                {
                                    MinX = jSegment.Points[k].x < MinX ? jSegment.Points[k].x : MinX;
                                    MinY = jSegment.Points[k].y < MinY ? jSegment.Points[k].y : MinY;
                                    MinZ = jSegment.Points[k].z < MinZ ? jSegment.Points[k].z : MinZ;
                                    MaxX = jSegment.Points[k].x > MaxX ? jSegment.Points[k].x : MaxX;
                                    MaxY = jSegment.Points[k].y > MaxY ? jSegment.Points[k].y : MaxY;
                                    MaxZ = jSegment.Points[k].z > MaxZ ? jSegment.Points[k].z : MaxZ;
                                }
                            }
                        }
                    }
                }

            }
            // The corner box is always rebuilt, even when no points were found.
            CalcBound();
        }

        /// <summary>
        /// 计算边界范围
        /// </summary>
        private void CalcBound()
        {
            //更新点集矩形集合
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
        /// 转换坐标，计算绘图元素范围
        /// </summary>
        /// <param name="sfX0">变换系数 </param>
        /// <param name="sfX1">变换系数</param>
        /// <param name="sfY0">变换系数</param>
        /// <param name="sfY1">变换系数</param>
        internal override void Normalize(double sfX0, double sfX1, double sfY0, double sfY1)
        {
            // The base class runs first, then the same linear map is applied to every vertex: x' =
            // x * sfX1 + sfX0. For example, x = 10 with sfX1 = 0.5 and sfX0 = 2 gives 7. z is
            // unchanged and CalcRange is not called here.
            base.Normalize(sfX0, sfX1, sfY0, sfY1);

            //操作几何信息的点
            if (GeometryInfo != null && GeometryInfo.Type == "PathGeometry")
            {
                PathGeometryInfo pathGeometry = GeometryInfo as PathGeometryInfo;
                for (int i = 0; i < pathGeometry.figureList.Count; i++)
                {
                    FigureInfo iFigure = pathGeometry.figureList[i];
                    if (iFigure != null)
                    {
                        //操作开始点
                        iFigure.StartPoint.x = iFigure.StartPoint.x * sfX1 + sfX0;
                        iFigure.StartPoint.y = iFigure.StartPoint.y * sfY1 + sfY0;
                        //操作边
                        for (int j = 0; j < iFigure.segmentList.Count; j++)
                        {
                            SegmentInfo jSegment = iFigure.segmentList[j];
                            if (jSegment != null)
                            {
                                for (int k = 0; k < jSegment.Points.Count; k++)
                                {
                                    jSegment.Points[k].x = jSegment.Points[k].x * sfX1 + sfX0;
                                    jSegment.Points[k].y = jSegment.Points[k].y * sfY1 + sfY0;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The same name is used as the XML element name when saving and as the name check when
        /// loading, so the two stay in step.
        /// </summary>
        public static String ToObjectString()
        {
            return "NanPath";
        }
        /// <summary>
        /// The layout is: a NanPath element with basic attributes, then draw info, then a
        /// GeometryInfo element. GeometryInfo holds Type, then FillRule, then one FigureInfo per
        /// figure. Each FigureInfo holds IsClosed, the start Vertex, and SegmentInfo elements, each
        /// with a Type and Vertex children. The loader depends on this order.
        /// </summary>
        internal override XmlElement GenerateObjXMLElem(XmlDocument doc)
        {
            if (doc == null)
            {
                return null;
            }

            //一、创建根节点 
            XmlElement rootElement = doc.CreateElement(NanPath.ToObjectString());
            //1.基本信息
            SetBasicInfoXMLAttribute(rootElement);
            //2.关于绘制属性
            XmlElement drawElement = GenerateDrawInfoXMLElem(doc);
            if (drawElement != null)
            {
                rootElement.AppendChild(drawElement);
            }
            //二、操作绘图元素的几何信息
            XmlElement geometryElements = doc.CreateElement("GeometryInfo");
            // When GeometryInfo is null, no GeometryInfo element is written at all.
            if (geometryElements != null && GeometryInfo != null)
            {
                //0.类型，暂时是“PathGeometry”
                XmlElement type = doc.CreateElement("Type");
                if (type != null)
                {
                    type.InnerText = GeometryInfo.Type;
                    geometryElements.AppendChild(type);
                }

                //1.针对几何路径进行操作
                if (GeometryInfo.Type == "PathGeometry")
                {
                    PathGeometryInfo pathGeometry = GeometryInfo as PathGeometryInfo;

                    //1.1填充规则
                    XmlElement fillRule = doc.CreateElement("FillRule");
                    if (fillRule != null)
                    {

                        // The value is written through GetEnumDescription, but LoadObjFromXMLElem
                        // reads it back with Enum.Parse. It round-trips only while that text
                        // matches a FillRule member name.
                        fillRule.InnerText = NStaticFun.GetEnumDescription(pathGeometry.fillRule);
                        geometryElements.AppendChild(fillRule);
                    }

                    //1.2图形信息的集合
                    for (int i = 0; i < pathGeometry.figureList.Count; i++)
                    {
                        FigureInfo iFigure = pathGeometry.figureList[i];
                        if (iFigure != null)
                        {
                            XmlElement figureElement = doc.CreateElement("FigureInfo");
                            if (figureElement != null)
                            {
                                //1.2.1是否闭合
                                XmlElement isclosed = doc.CreateElement("IsClosed");
                                if (isclosed != null)
                                {
                                    // bool.ToString gives "True" or "False", which
                                    // Convert.ToBoolean accepts when loading.
                                    isclosed.InnerText = iFigure.IsClosed.ToString();
                                    figureElement.AppendChild(isclosed);
                                }

                                //1.2.2开始点
                                XVertex3d StartV = iFigure.StartPoint;
                                // The start point must be the first Vertex child of FigureInfo.
                                // The loader takes the first Vertex it finds there as the start
                                // point.
                                XmlElement startelement = doc.CreateElement("Vertex");
                                if (startelement != null)
                                {
                                    // Twelve decimal places keep coordinates close to full double
                                    // precision. The format uses the invariant culture, so the
                                    // decimal and list separators agree with what
                                    // GetPosFromString parses.
                                    string value = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", StartV.x, StartV.y, StartV.z);
                                    startelement.InnerText = value;
                                    figureElement.AppendChild(startelement);
                                }

                                //1.2.3 边集合
                                for (int j = 0; j < iFigure.segmentList.Count; j++)
                                {
                                    SegmentInfo jSegment = iFigure.segmentList[j];
                                    // A null segment gets an element created for it, but the
                                    // element is never appended, so null segments are dropped on
                                    // save.
                                    XmlElement jsegmentElement = doc.CreateElement("SegmentInfo");
                                    if (jSegment != null && jsegmentElement != null)
                                    {
                                        //1.2.3.0 类型
                                        XmlElement segmenttype = doc.CreateElement("Type");
                                        if (segmenttype != null)
                                        {
                                            segmenttype.InnerText = jSegment.Type;
                                            jsegmentElement.AppendChild(segmenttype);
                                        }
                                        for (int k = 0; k < jSegment.Points.Count; k++)
                                        {
                                            StartV = jSegment.Points[k];
                                            startelement = doc.CreateElement("Vertex");
                                            if (startelement != null)
                                            {
                                                string value = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", StartV.x, StartV.y, StartV.z);
                                                startelement.InnerText = value;
                                                jsegmentElement.AppendChild(startelement);
                                            }
                                        }
                                        figureElement.AppendChild(jsegmentElement);
                                    }
                                }

                                geometryElements.AppendChild(figureElement);
                            }
                        }
                    }
                }
                // For a Type other than "PathGeometry", the element is still appended, carrying
                // only its Type child.
                rootElement.AppendChild(geometryElements);
            }

            return rootElement;
        }

        /// <summary>
        /// Returns false only for a null element or a wrong element name. Otherwise it returns
        /// true, even when no geometry is present.
        /// </summary>
        internal override bool LoadObjFromXMLElem(XmlElement elem)
        {
            if (elem == null)
            {
                return false;
            }
            if (elem.Name != NanPath.ToObjectString())
            {
                return false;
            }

            //一、1.基本信息
            GetBasicInfoXMLAttribute(elem);
            //2.关于绘制属性
            LoadDrawInfoFromXMLElem(elem);

            //二、操作几何信息
            XmlElement geofile = elem.SelectSingleNode("GeometryInfo") as XmlElement;
            if (geofile != null)
            {
                //暂时0
                double z = 0.0, x = 0.0, y = 0.0;
                //路径类型
                string pathtype = string.Empty;
                XmlElement typeInfo = geofile.SelectSingleNode("Type") as XmlElement;
                if (typeInfo != null)
                {
                    BaseGeometryInfo tempgeo = null;

                    // Any Type other than "PathGeometry" leaves tempgeo null, so GeometryInfo is
                    // cleared when it is assigned below.
                    pathtype = typeInfo.InnerText;

                    //操作Path Geometry
                    if (pathtype == "PathGeometry")
                    {
                        tempgeo = new PathGeometryInfo(pathtype);
                        PathGeometryInfo pathGeometry = tempgeo as PathGeometryInfo;

                        //填充方式
                        XmlElement fillElement = geofile.SelectSingleNode("FillRule") as XmlElement;
                        if (fillElement != null)
                        {
                            // Enum.Parse expects a FillRule member name and throws on any other
                            // text. That throw ends the load before GeometryInfo is replaced.
                            pathGeometry.fillRule = (FillRule)Enum.Parse(typeof(FillRule), fillElement.InnerText);
                        }

                        //字点集合
                        XmlElement figureElement = geofile.SelectSingleNode("FigureInfo") as XmlElement;
                        // Every later sibling element is read as another figure, so the FigureInfo
                        // elements must come after Type and FillRule, as the writer places them. A
                        // non-element sibling ends the walk.
                        while (figureElement != null)
                        {
                            FigureInfo iFigure = new FigureInfo();
                            //是否闭合
                            XmlElement closedElem = figureElement.SelectSingleNode("IsClosed") as XmlElement;
                            if (closedElem != null)
                            {
                                iFigure.IsClosed = Convert.ToBoolean(closedElem.InnerText);
                            }

                            //开始点

                            XmlElement jvs = figureElement.SelectSingleNode("Vertex") as XmlElement;
                            if (jvs != null)
                            {
                                //解析数据
                                Nan.GetPosFromString(jvs.InnerText, ref x, ref y, ref z);
                                iFigure.StartPoint.x = x;
                                iFigure.StartPoint.y = y;
                                iFigure.StartPoint.z = z;
                            }


                            // Siblings after the first SegmentInfo are all read as segments, which
                            // works because the writer puts the segments last in each figure.
                            XmlElement jSegmentElement = figureElement.SelectSingleNode("SegmentInfo") as XmlElement;
                            while (jSegmentElement != null)
                            {
                                SegmentInfo jSegment = new SegmentInfo();
                                //类型
                                XmlElement typeitemInfo = jSegmentElement.SelectSingleNode("Type") as XmlElement;
                                if (typeitemInfo != null)
                                {
                                    jSegment.Type = typeitemInfo.InnerText;
                                }


                                // Vertex siblings are read until the first non-element node.
                                // Strings that GetPosFromString rejects are skipped, so a segment
                                // may end up with fewer points than were saved.
                                for (XmlElement iv = jSegmentElement.SelectSingleNode("Vertex") as XmlElement; iv != null; iv = iv.NextSibling as XmlElement)
                                {
                                    if (Nan.GetPosFromString(iv.InnerText, ref x, ref y, ref z))
                                    {
                                        jSegment.Points.Add(new XVertex3d(x, y, z));
                                    }
                                }
                                iFigure.segmentList.Add(jSegment);

                                //移动下一个节点
                                jSegmentElement = jSegmentElement.NextSibling as XmlElement;
                            }
                            pathGeometry.figureList.Add(iFigure);

                            //移动下一个节点
                            figureElement = figureElement.NextSibling as XmlElement;
                        }
                    }

                    // The geometry is swapped in only after parsing succeeds. The range is not
                    // recalculated here.
                    GeometryInfo = tempgeo;
                }
            }
            return true;
        }
    }
}
