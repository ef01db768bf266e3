/*
 * Models a diamond annotation as a four-corner bounding rectangle (_bound) whose edge midpoints
 * give the four diamond vertices. Creating, moving and scaling edit _bound first and then rebuild
 * the vertices with CalcVertices, the axis-aligned range with CalcRange and the edge lengths with
 * CalcSize, in that order. Rotation works the other way round: it turns the vertices, then
 * rebuilds the range and then the rotated bound from them. Saving and loading XML write and read
 * the vertices, the draw info and the bound.
 */
using System;
using static System.Math;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Linq;
using System.Globalization;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    /// <summary>
    /// 菱形
    /// </summary>
    public class NanDiamond : NanPolygon
    {
        /// <summary>
        /// Length of the bound's top edge, from corner 0 to corner 1, set by CalcSize; it stays the
        /// true side length when the shape is rotated.
        /// </summary>
        private double _width;//宽度
        /// <summary>
        /// Length of the bound's left edge, from corner 0 to corner 3, set by CalcSize.
        /// </summary>
        private double _height;//高度


        /// <summary>
        /// 宽度
        /// </summary> 
        public double Width
        {
            get { return _width; }
        }


       
        /// <summary>
        /// 高度
        /// </summary>
        public double Height
        {
            get { return _height; }
        }

        #region construct
        /// <summary>
        /// 构造函数
        /// </summary>
        public NanDiamond()
            : base()
        {
            _type = eAnnType.Diamond;
            _name = "Diamond";
            // Four placeholder vertices are created up front because CalcVertices overwrites
            // Vertices[0..3] in place by index and never adds entries.
            for (int i = 0; i < 4; i++)
            {
                Vertices.Add(new XVertex3d(0, 0, 0));
            }

            SetScalable(true);
        }

        /// <summary>
        /// 拷贝函数
        /// </summary>
        protected override NanObj CreateClone()
        {
            // Gives base.Clone a fresh diamond, which already holds four zero vertices, to copy
            // state into.
            return new NanDiamond();
        }


        /// <summary>
        /// 克隆当前对象
        /// </summary>
        /// <returns></returns>
        public override Object Clone()
        {
            NanDiamond tObj = (NanDiamond)base.Clone();
            // The copy's range and edge lengths are recomputed from its own copied vertices and
            // bound, so Width, Height and MinX..MaxZ are consistent on the clone.
            tObj.CalcRange();
            tObj.CalcSize();
            return tObj;
        }
        #endregion construct

        #region XML

        /// <summary> 
        ///  转换为XML字符串
        /// </summary>
        /// <returns> XML字符串</returns>
        public static string ToObjectString()
        {
            // The same name is the element tag written by GenerateObjXMLElem and the tag
            // LoadObjFromXMLElem checks before reading.
            return "NanDiamond";
        }



        /// <summary>
        /// 创建对象XMLElement
        /// </summary>
        /// <param name="doc">XmlDocument</param>
        /// <returns> XML结点</returns>
        internal override XmlElement GenerateObjXMLElem(XmlDocument doc)
        { 
            // A null document yields no element instead of throwing.
            if (doc == null)
            {
                return null;
            }
            // 1.根节点
            XmlElement rootElem = doc.CreateElement(ToObjectString()); 
            // 2.基本属性
            SetBasicInfoXMLAttribute(rootElem); 
            
            // 4.绘图属性
            XmlElement drawElem = GenerateDrawInfoXMLElem(doc);
            // The draw-info child is optional and is only appended when it was produced.
            if (drawElem != null) {
                 rootElem.AppendChild(drawElem);                
            }
            
            // .顶点列表
            XmlElement verticesElem = doc.CreateElement("Vertices");
            if (verticesElem != null)
            {
                for (int i = 0; i < Vertices.Count; ++i)
                {
                    XVertex3d point = Vertices[i];
                    XmlElement vertexElem = doc.CreateElement("Vertex");
                    if (vertexElem != null)
                    {
                        // Invariant culture keeps '.' as the decimal mark whatever the locale, so
                        // the comma can separate the three coordinates; each is written with
                        // twelve decimals, e.g. "1.500000000000,2.000000000000,0.000000000000".
                        string szText = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", point.x, point.y, point.z);
                        vertexElem.InnerText = szText;
                        verticesElem.AppendChild(vertexElem);
                    }
                }
                rootElem.AppendChild(verticesElem);
            }
             
            // 6.矩形区域
            rootElem.AppendChild(GenerateBoundXMLElem(doc));
            
            return rootElem;
        }

        /// <summary>
        /// 根据XML节点生成对象, 未使用异常处理,非法格式抛出异常
        /// </summary>
        /// <param name="elem">节点</param>
        /// <returns>成功返回true,失败返回false</returns>
        internal override bool LoadObjFromXMLElem(XmlElement elem)
        {
            if (elem == null)
            {
                return false;
            }
            // An element whose tag is not "NanDiamond" is rejected before any state is changed.
            if (elem.Name != ToObjectString())
            {
                return false;
            } 
            // .加载基本属性
            GetBasicInfoXMLAttribute(elem); 
            
            // .加载绘图属性
            LoadDrawInfoFromXMLElem(elem); 
            
            // .顶点列表初始化
            XmlElement verticesElem = elem.SelectSingleNode("Vertices") as XmlElement;
            // Basic and draw attributes have already been applied at this point, so a missing
            // Vertices child returns false with those attributes loaded.
            if (verticesElem == null)
            {
                return false;
            }
            double x0 = 0, y0 = 0, z0 = 0;
            // Existing vertices are cleared so that the list holds only what the XML supplies.
            Vertices.Clear();
            XmlElement vertexElem = verticesElem.SelectSingleNode("Vertex") as XmlElement;
            while (vertexElem != null)
            { 
                // A Vertex whose text does not parse as a position is skipped, and the loop goes
                // on to the next sibling.
                if (Nan.GetPosFromString(vertexElem.InnerText, ref x0, ref y0, ref z0))
                {
                    Vertices.Add(new XVertex3d(x0, y0, z0));
                }
                // The cast with 'as' yields null for a non-element sibling, which ends the loop
                // there.
                vertexElem = vertexElem.NextSibling as XmlElement;
            } 
            
            // .矩形区域
            LoadBoundFromXMLElem(elem); 
            // Width and Height come from the bound just loaded, not from the vertices.
            CalcSize();
            return true;
        }
        #endregion XML

        /// <summary>
        /// 由两点创建菱形,(x1,y1)与(x2,y2)为对角顶点
        /// </summary>
        /// <param name="x1"></param>
        /// <param name="y1"></param>
        /// <param name="z1"></param>
        /// <param name="x2"></param>
        /// <param name="y2"></param>
        /// <param name="z2"></param>
        public void Set(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            // The new shape is axis-aligned, so any previous rotation is dropped; the z inputs are
            // not used and every bound corner gets z = 0.
            _rotateAngle = 0;
            double minx, miny;
            minx = miny = double.MaxValue;
            double maxx, maxy;
            maxx = maxy = double.MinValue;
            // Taking min and max of both points lets the two diagonal corners be given in either
            // order.
            minx = x1 < minx ? x1 : minx;
            miny = y1 < miny ? y1 : miny;
            minx = x2 < minx ? x2 : minx;
            miny = y2 < miny ? y2 : miny;
            maxx = x1 > maxx ? x1 : maxx;
            maxy = y1 > maxy ? y1 : maxy;
            maxx = x2 > maxx ? x2 : maxx;
            maxy = y2 > maxy ? y2 : maxy;
       
            // Corner order is top-left, top-right, bottom-right, bottom-left; CalcVertices and
            // CalcSize both depend on this order.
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
            // Vertices must be derived before CalcRange, which reads them; CalcSize reads only the
            // bound. Example: Set(0,0,0,4,2,0) gives bound (0,2),(4,2),(4,0),(0,0), vertices
            // (0,1),(2,2),(4,1),(2,0), Width 4 and Height 2.
            CalcVertices();
            CalcRange();
            CalcSize();
  
        }

        /// <summary>
        /// 计算边界盒, 根据尺寸及旋转角度
        /// </summary>
        private void CalcBound()
        {
            double minx, miny;
            minx = miny = double.MaxValue;
            double maxx, maxy;
            maxx = maxy = double.MinValue;
            // With no rotation the bound is simply the vertex range as a rectangle, so this needs
            // CalcRange to have run first.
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
                return;
            }
            // A diamond is point-symmetric, so the centre of its axis-aligned range is its true
            // centre even when rotated, and turning about it by -RotateAngle recovers the
            // unrotated shape.
            double cx = (MinX + MaxX) / 2;
            double cy = (MinY + MaxY) / 2;
            XVertex3d t = null;
            for (int i = 0; i < Vertices.Count; i++)
            {
                t = Nan.RotatePoint(Vertices[i], cx, cy, -RotateAngle);
                minx = t.x < minx ? t.x : minx;
                miny = t.y < miny ? t.y : miny;
                maxx = t.x > maxx ? t.x : maxx;
                maxy = t.y > maxy ? t.y : maxy;
            }
  
            // The min/max of the unrotated vertices form the unrotated box, again in top-left,
            // top-right, bottom-right, bottom-left order.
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
  
            XVertex3d rotatePt = null;
            for (int i = 0; i < _bound.Length; i++)
            {
                // Each box corner is turned back by +RotateAngle about the same centre, so _bound
                // lines up with the rotated diamond; the corner z stays 0.
                rotatePt = Nan.RotatePoint(_bound[i], cx, cy, RotateAngle);
                _bound[i].x = rotatePt.x;
                _bound[i].y = rotatePt.y;
            }
        }

 
        /// <summary>
        /// 计算范围
        /// </summary>
        public override void CalcRange()
        {
            // The chained assignments set MinY, MinZ and MinX to double.MaxValue and the maxima to
            // double.MinValue, so the first vertex replaces all six values.
            double initVal;
            MinY =
            MinZ =
            initVal = double.MaxValue;
            MinX = initVal;
            MaxY =
        MaxZ =
            initVal = double.MinValue;
            MaxX = initVal;
            // With no vertices the range is left at those extremes, with minimum greater than
            // maximum.
            for (int i = 0; i < Vertices.Count; ++i)
            {
                MinX = Vertices[i].x < MinX ? Vertices[i].x : MinX;
                MinY = Vertices[i].y < MinY ? Vertices[i].y : MinY;
                MinZ = Vertices[i].z < MinZ ? Vertices[i].z : MinZ;
                MaxX = Vertices[i].x > MaxX ? Vertices[i].x : MaxX;
                MaxY = Vertices[i].y > MaxY ? Vertices[i].y : MaxY;
                MaxZ = Vertices[i].z > MaxZ ? Vertices[i].z : MaxZ;
            }
        }

        /// <summary>
        /// 计算顶点
        /// </summary>
        internal void CalcVertices()
        {
            // Assumes Vertices already holds at least four entries, which the constructor sets up.
            XVertex3d[] newVertice = CalcVertices(_bound);
            for (int i = 0; i < newVertice.Length; i++)
            {
                Vertices[i].x = newVertice[i].x;
                Vertices[i].y = newVertice[i].y;
                Vertices[i].z = newVertice[i].z;
            }
        }

        internal XVertex3d[] CalcVertices(XVertex3d[] bound)
        {
            XVertex3d[] vertices = new XVertex3d[4];
            for (int i = 0; i < vertices.Length; i++)
            {

                // Vertex i is the midpoint of corners i-1 and i, with i = 0 wrapping to the last
                // index; with bound (0,2),(4,2),(4,0),(0,0) this gives (0,1), (2,2), (4,1), (2,0),
                // i.e. left, top, right, bottom.
                int t = i > 0 ? i - 1 : Vertices.Count - 1;
                vertices[i] = new XVertex3d((bound[t] + bound[i]) / 2);
            }
            return vertices;
        }

        /// <summary>
        /// 计算尺寸
        /// </summary>
        internal void CalcSize()
        {
            // Distances are measured along the bound edges rather than along the axes, so a
            // rotated 4-by-2 bound still gives Width 4 and Height 2.
            _width = Sqrt(Pow(_bound[0].x - _bound[1].x, 2) + Pow(_bound[0].y - _bound[1].y, 2));
            _height = Sqrt(Pow(_bound[0].x - _bound[3].x, 2) + Pow(_bound[0].y - _bound[3].y, 2));
        }

        #region mouse

        internal override NanObj HitTest(XVertex3d vt, Double wpp,ref XHitFlag hit)
        {            
            //  判断隐藏属性
            if (Hide)
            {
                // A hidden shape is never hit, even on its rotation handle.
                hit.Flag = eHitFlag.eHitFlag_None;
                hit.Index = -1;
                return null;
            } 
            //  判断旋转
            if (IsRotatable && (CtrlRotate != null))
            {
                // The rotation handle is checked before any geometry, so hovering over it takes
                // priority.
                if (CtrlRotate.IsMouseOver)
                {
                    hit.Flag = eHitFlag.eHitFlag_Rotator;
                    hit.Index = -1;
                    return this;
                }
            }

            // sz turns the fixed hit tolerance into world units through wpp, and sz2 widens it by
            // half the line thickness so a thick outline is hit at its outer edge.
            double sz = wpp * Nan.XVCOBJ_HITTEST_WIDTH;
            double sz2 = sz + ThickUnit * LineThick / 2.0;

            // Quick reject: a point outside the bound's x/y extents enlarged by sz2 cannot hit the
            // vertices, the edges or the fill.
            if (vt.x <Bound.Min(t=>t.x)- sz2 || vt.x > Bound.Max(t => t.x)+ sz2 ||
                vt.y < Bound.Min(t => t.y) - sz2 || vt.y > Bound.Max(t => t.y) + sz2  )
            {
                hit.Flag = eHitFlag.eHitFlag_None;
                hit.Index = -1;
                return null;
            }

            //  判断顶点
            hit = Nan.IsPtOnPoly(vt, Vertices, sz, sz2, true);
            // A vertex hit from IsPtOnPoly outranks the scale handles, but an edge hit from the
            // same call is only returned after them.
            if (hit.Flag == eHitFlag.eHitFlag_Vertex)
            { 
                return this;
            } 

            //  判断缩放控制点
            for (int i = 0; i < CtrlScale.Count; ++i)
            {
                // A hovered scale handle reports the flag stored in its Tag, and that flag's
                // numeric value is used as the hit index.
                if (CtrlScale[i] != null && CtrlScale[i].IsMouseOver && CtrlScale[i].Tag != null)
                {
                    hit.Flag = (eHitFlag)CtrlScale[i].Tag;
                    hit.Index = (int)hit.Flag;
                    return this;
                }
            }

            //  判断边
            if (hit.Flag != eHitFlag.eHitFlag_None)
            {
                // Any remaining non-None flag from IsPtOnPoly is an edge hit.
                return this;
            }

            //  判断区域  在多边形内部
            if (_isDrawFill)
            {
                // The inside of the diamond only counts as a hit when the shape is drawn filled.
                if (Nan.IsPtInPolyCN(vt, Vertices))
                {
                    hit.Flag = eHitFlag.eHitFlag_Region;
                    hit.Index = -1;
                    return this;
                }
            }

            //  如果都没有
            hit.Flag = eHitFlag.eHitFlag_None;
            hit.Index = -1;
            return null;
        }

        
        
        // 顶点位置(x,y,z),
        // 矩形的起始点是顶点BOUND[0], 
        // 矩形的终止点是顶点BOUND[2].

        // 注意BOUND和顶点Vertex[]的区别

        internal override void MoveScale(int nFlag, double dx, double dy, double dz = 0, double cx = 0, double cy = 0, double cz = 0,
            bool setCenter = false,bool isSame=false)
        {  
            // Shapes marked non-scalable ignore handle drags, and a zero drag does nothing.
            if (!IsScalable)
            {
                return;
            }
            if (dx == 0 && dy == 0) {
                return;
            }
            XVertex3d baseV = new XVertex3d();
            // GetMoveScaleFactor fills in the base point that the scaling is taken relative to
            // along with the x/y/z factors.
            XVertex3d scaleXYZ = GetMoveScaleFactor(out baseV, nFlag, dx, dy, dz, cx, cy, cz, setCenter);
            if (scaleXYZ == null || scaleXYZ == new XVertex3d(1, 1, 1))
            {
                return;
            }
            ChangeScale(ref scaleXYZ, isSame);

           
            // 原始外接矩形的中心坐标
            if (!setCenter)
            {
                // Without setCenter the rotation centre is the centre of the vertex range, which
                // is the diamond's true centre.
                cx = (MinX + MaxX) / 2;
                cy = (MinY + MaxY) / 2;
            }
      
            //==以(cx,cy)为旋转中心， 将Bound的4个顶点旋转到未旋转状态的坐标T
            XVertex3d[] t = new XVertex3d[4];
            // The corners are turned into the unrotated frame so the x and y factors act along the
            // diamond's own axes instead of the screen axes.
            for (int i = 0; i < 4; i++)
            {
                // 还原到旋转之前的位置 
                t[i] = Nan.RotatePoint(_bound[i], cx, cy, -RotateAngle);
            }
 
            for (int i = 0; i < 4; ++i) {
                // K1
                XVertex3d pt = t[i] - baseV;
                // Scaling happens relative to baseV: e.g. corner (4,2), base (0,0) and factors
                // (2,1) give (8,2) before it is rotated back.
                pt.x = pt.x * scaleXYZ.x;
                pt.y = pt.y * scaleXYZ.y;
                pt.z = pt.z * scaleXYZ.z;

                // K2: 以(cx,cy)为基点, 将图形顶点旋转到旋转之后的位置
                XVertex3d r = Nan.RotatePoint((pt + baseV), cx, cy, RotateAngle);

                // 把改变后的数据赋给相关顶点
                _bound[i].x = r.x;
                _bound[i].y = r.y;
                _bound[i].z = r.z;
            }
          
            // Vertices, range and size are all derived from the new bound, in that order.
            CalcVertices();
            CalcRange();
            CalcSize();
        }

        #region Group
        internal override void MoveScale(XVertex3d vBasePoint,double scaleX,double scaleY,bool isSameRatio=false,int nFlag = -1, double dx = 0, double dy = 0,bool isInGroup=false)
        {
            // isInGroup lets a group scale shapes that are not scalable on their own; no base
            // point or factors of 1 and 1 mean no change.
            if (!IsScalable&&!isInGroup)
            {
                return;
            }
            if (vBasePoint == null||(scaleX == 1 && scaleY == 1))
            {
                return;
            }
            ChangeScale(ref scaleX, ref scaleY, isSameRatio);
              
            // The range centre and RotateAngle go into CalcScalingVertex together with the base
            // point, and each non-null bound corner is replaced by the point it returns.
            double cx= (MinX + MaxX) / 2;
            double cy= (MinY + MaxY) / 2;

            foreach (var ele in _bound)
            {
                if (ele != null)
                {
                    XVertex3d nPoint = Nan.CalcScalingVertex(ele, vBasePoint, scaleX, scaleY, cx, cy, RotateAngle);
                    ele.x = nPoint.x;
                    ele.y = nPoint.y;
                    ele.z = nPoint.z;
                }
            }
          
            CalcVertices();
            CalcRange();
            CalcSize();
        }

        internal override void MoveScaleInGroup(XVertex3d vBasePoint, double scaleX, double scaleY,
            double changeCx, double changeCy, bool isSameRatio = false)
        {       
            // Scales as part of a group, passing isInGroup so the IsScalable check is bypassed,
            // and then moves the result so its centre lands on (changeCx, changeCy).
            MoveScale(vBasePoint, scaleX, scaleY, isSameRatio,-1, 0, 0, true);
            ChangeCenter(changeCx, changeCy);
        }

        internal override void ChangeCenter(double changeCx, double changeCy) 
        {
            // The centre is taken from the bound's x/y extents; e.g. bound x from 0 to 4 has
            // centre 2, so changeCx = 5 shifts the shape by dx = 3.
            double cx = (Bound.Min(t => t.x) + Bound.Max(t => t.x)) / 2;
            double cy = (Bound.Min(t => t.y) + Bound.Max(t => t.y)) / 2;
            double dx = changeCx - cx;
            double dy = changeCy - cy;
            MoveObject(dx, dy, 0,-1);
            // MoveObject does not refresh the edge lengths, so CalcSize runs here.
            CalcSize();
        }
        #endregion Group

        /// <summary>
        ///  移动顶点,相当于移动边
        /// </summary>
        /// <param name="nIndex"></param>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        /// <param name="dz"></param>
        /// <returns></returns>
        internal override XVertex3d MoveVertex(int nIndex, double dx, double dy, double dz = 0)
        {
            int n = Vertices.Count;
            if(nIndex < 0 || nIndex >= n)
            {
                return null;
            }
            // Returns the vertex at nIndex without changing it; an index outside 0..Count-1
            // returns null.
            return Vertices[nIndex];
        }

        /// <summary>
        /// 移动对象
        /// </summary>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        /// <param name="dz"></param>
        internal override void MoveObject(double dx, double dy, double dz = 0,int hitIndex=-1)
        {
            // A zero x/y move returns early even when dz is non-zero.
            if (dx == 0 && dy == 0)
            {
                return;
            }

            // The bound is the state that is moved, and the vertices are rebuilt from it; Width
            // and Height are not recomputed because a translation keeps the edge lengths.
            for (int i = 0; i < _bound.Length; ++i)
            {
                if (_bound[i] != null)
                {
                    _bound[i].x += dx;
                    _bound[i].y += dy;
                    _bound[i].z += dz;
                }
            }
            CalcVertices();
            CalcRange();
        }
        #endregion mouse

        #region reshape
        /// <summary>
        /// 多维分组缩放
        /// </summary>
        /// <param name="sfx0"></param>
        /// <param name="sfx1"></param>
        /// <param name="sfy0"></param>
        /// <param name="sfy1"></param>
        internal override void MoveScaleInGroup(double sfx0, double sfx1, double sfy0, double sfy1)
        {
            double resetOffX, resetScaleX, resetOffY, resetScaleY, resetCx, resetCy;

            // CalcObjectScale produces the linear map (scale and offset per axis) and the centre
            // to rotate back around after mapping.
            CalcObjectScale(sfx0, sfx1, sfy0, sfy1, out resetOffX, out resetScaleX, out resetOffY, out resetScaleY, out resetCx, out resetCy);


            // The current bound centre is the pivot for undoing the rotation before the map is
            // applied.
            double cx = (_bound.Min(t => t.x) + _bound.Max(t => t.x)) / 2;
            double cy = (_bound.Min(t => t.y) + _bound.Max(t => t.y)) / 2;

            XVertex3d p = null;

            foreach (var ele in _bound)
            {
                // Angles of exactly 0 or 360 count as unrotated, so the corner is copied instead
                // of rotated.
                if (this.RotateAngle != 0 && this.RotateAngle != 360)
                {
                    p = Nan.RotatePoint(ele, cx, cy, -RotateAngle);
                }
                else
                {
                    p = new XVertex3d(ele);
                }
                // Each unrotated corner is mapped as p * scale + offset, separately for x and y; z
                // is left unchanged.
                p.x = p.x * resetScaleX + resetOffX;
                p.y = p.y * resetScaleY + resetOffY;

                if (this.RotateAngle != 0 && this.RotateAngle != 360)
                {
                    // The rotation is put back around the centre from CalcObjectScale, not the old
                    // centre, so the shape keeps its angle at its new position.
                    p = Nan.RotatePoint(p, resetCx, resetCy, RotateAngle);
                }
                ele.x = p.x;
                ele.y = p.y;
            }

            CalcVertices();
            CalcRange();
            CalcSize();
        }
        #endregion reshape

        #region rotate


        /// <summary>
        /// 旋转对象, 旋转距离
        /// </summary>
        /// <param name="diffAngle"></param>
        internal override void RotateObject(double diffAngle)
        {
            if (!IsRotatable)
            {
                return;
            }
            // The default pivot is the centre of the vertex range, i.e. the diamond's own centre.
            double cx = (MinX + MaxX) / 2;
            double cy = (MinY + MaxY) / 2;
            RotateObject(diffAngle, cx, cy);
        }
        /// <summary>
        /// 旋转对象, 旋转距离,以中心点(cx,cy)为基点
        /// </summary>
        /// <param name="diffAngle">距离</param>
        /// <param name="cx">中心点</param>
        /// <param name="cy">中心点</param>
        internal override void RotateObject(double diffAngle, double cx, double cy)
        {
            if (!IsRotatable)
            {
                return;
            }

            XVertex3d v = null;
            // Rotation moves the vertices directly and then rebuilds the bound from them, which is
            // the reverse of the bound-first flow used for moving and scaling.
            foreach (XVertex3d o in Vertices)
            {
                if (o != null)
                {
                    v = Nan.RotatePoint(o, cx, cy, diffAngle);
                    o.x = v.x;
                    o.y = v.y;
                }
            }
            // The angle is accumulated and not wrapped, e.g. 350 + 20 gives 370; CalcBound then
            // treats only exactly 0 and 360 as unrotated.
            _rotateAngle = RotateAngle + diffAngle;
            // CalcRange must run first because CalcBound reads MinX..MaxY for its centre and for
            // the unrotated case.
            CalcRange();
            CalcBound();
        }

        /// <summary>
        /// 设置旋转角度, 以中心点(cx,cy)为基点
        /// </summary>
        /// <param name="angle">角度</param>
        public override void SetRotateAngle(double angle)
        {
            if (!IsRotatable)
            {
                return;
            }
            // The angle is applied as a difference from the current one: e.g. current 30 and
            // target 90 rotate by 60 about the range centre.
            double diffAngle = angle - RotateAngle;
            RotateObject(diffAngle);
        }


        /// <summary>
        /// 规一化
        /// </summary>
        /// <param name="sfX0"></param>
        /// <param name="sfX1"></param>
        /// <param name="sfY0"></param>
        /// <param name="sfY1"></param>
        internal override void Normalize(double sfX0, double sfX1, double sfY0, double sfY1)
        {
            base.Normalize(sfX0, sfX1, sfY0, sfY1);
            // Width and Height are recomputed from the bound once the base normalization is done.
            CalcSize();
        }
        #endregion rotate

        #region vertex

        /// <summary>
        /// Each of these vertex-editing members returns at once, so calls through them leave the
        /// diamond's four vertices as they are.
        /// </summary>
        public void AddVertex(XVertex3d vt)
        {
            return;
        }
        public void AddVertex(double x, double y, double z)
        {
            return;
        }
        public void InsertVertex(int nIndex, XVertex3d vt)
        {
            return;
        }
        public void InsertVertex(int nIndex, double x, double y, double z)
        {
            return;
        }
        public void SetVertex(int nIndex, XVertex3d vt)
        {
            return;
        }
        public void SetVertex(int nIndex, double x, double y, double z)
        {
            return;
        }
        public void RemoveVertexAt(int nIndex)
        {
            return;
        }
        public void RemoveVertexAll()
        {
            return;
        }
        #endregion vertex
    }
}
