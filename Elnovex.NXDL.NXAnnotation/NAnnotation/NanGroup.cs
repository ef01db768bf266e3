/*
 * Holds an ordered list of child annotations and treats them as one annotation that can be scaled
 * but not rotated. It supports adding, indexing and removing children, hit testing, moving,
 * scaling and XML save and load. Move and scale calls go down to each child. CalcRange then pulls
 * each child's range back up, rebuilds the four-corner bound from each child's size along its own
 * axes, and widens the total range with the text bounds of text children. AddObj, RemoveAt and
 * RemoveAll do not recalculate, so callers that change children directly must call CalcRange
 * before the next hit test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    /// <summary>
    /// 標註組合件型別的物件
    /// </summary>
    public class NanGroup : NanObj
    {
        private bool _disposed = false;
        /// <summary>
        /// When true, HitTest also accepts points inside the bound polygon, and Normalize sends
        /// auto-size FigureText children through NormalizeBase with true; Clone copies the flag and
        /// XML saves and loads it as the IsEMF element.
        /// </summary>
        private bool _isEMF = false;

        /// <summary>
        /// Returns the live list, so additions made through it skip the ParentLayer reset that
        /// AddObj applies.
        /// </summary>
        internal List<NanObj> ArrObj { get { return _arrObj; } }
        /// <summary>
        /// 此標註的圖層是否來自EMF圖層
        /// </summary>
        public bool IsEMF { get { return _isEMF; } internal set { _isEMF = value; } }

        /// <summary>
        /// Children in insertion order; this order sets the indexes used by GetObjAt and RemoveAt,
        /// the order HitTest tests children in, and the order they are written to XML.
        /// </summary>
        private List<NanObj> _arrObj = new List<NanObj>();
        /// <summary>
        /// 宣告組合件物件
        /// </summary>
        public NanGroup()
        {
            _type = eAnnType.Group;
            _name = "Group";

            _arrObj.Clear();
            // Rotation is turned off, so the rotate-handle branch in HitTest is skipped unless
            // rotation is enabled on the object later.
            this.SetScalable(true);
            this.SetRotatable(false);//Group不可旋轉
        }
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 複製物件的實作
        /// </summary>
        protected override NanObj CreateClone()
        {
            // Returns an empty group; children and the EMF flag are copied by Clone, not here.
            return new NanGroup();
        }

        /// <summary>
        /// 複製物件
        /// </summary>
        public override object Clone()
        {
            // Deep copy: the base copy comes first, then the flag, then each child is cloned
            // through its own Clone and added with AddObj, so the copy shares no child instances
            // with this group and its children have ParentLayer null.
            NanGroup p = (NanGroup)base.Clone();
            p._isEMF = this._isEMF;
            // Clearing first means the copy holds only the freshly cloned children, whatever the
            // base copy left in its list.
            p._arrObj.Clear();

            NanObj o;
            foreach (NanObj obj in _arrObj)
            {
                o = (NanObj)obj.Clone();
                p.AddObj(o);
            }
            return p;
        }

        #region Group本身的函式

        /// <summary>
        /// 將標註加入組合件中
        /// </summary>
        public void AddObj(NanObj obj)
        {
            if (obj != null)
            {
                // A child belongs to the group, not to a layer, so its layer link is dropped; null
                // is ignored and duplicates are not checked, so adding the same instance twice
                // lists it twice.
                obj.ParentLayer = null;
                _arrObj.Add(obj);
            }
        }

        /// <summary>
        /// 取得此標註在組合件中的位置
        /// </summary>
        public NanObj GetObjAt(int nIdx)
        {
            // An out-of-range index returns null instead of throwing; with 3 children, index 3 or
            // -1 gives null.
            if (nIdx < 0 || nIdx >= _arrObj.Count)
            {
                return null;
            }
            return _arrObj[nIdx];
        }

        /// <summary>
        /// 移除此標註
        /// </summary>
        public void RemoveAt(int nIdx)
        {
            // An out-of-range index is ignored silently; neither removal method recalculates the
            // range or bound.
            if (nIdx < 0 || nIdx >= _arrObj.Count)
            {
                return;
            }

            _arrObj.RemoveAt(nIdx);
        }

        /// <summary>
        /// 移除組合件中所有的標註
        /// </summary>
        public void RemoveAll()
        {
            _arrObj.Clear();
        }

        /// <summary>
        /// 取得組合件中標註的數量
        /// </summary>
        public int GetNumOfObjs()
        {
            return _arrObj.Count;
        }
        #endregion

        #region NanObj之成員方法的實作
        internal override NanObj HitTest(XVertex3d vt, double wpp, ref XHitFlag hit)
        {
            // A hidden group reports no hit and resets the flag and index before returning.
            if (this.Hide)
            {
                hit.Flag = 0; hit.Index = -1;
                return null;
            } //若圖層隱藏則什麼都不做!

            // The rotate handle wins over all other tests, but only while the cursor is over it
            // and its Tag holds HIT_ROTATE.
            if (this.IsRotatable && this.CtrlRotate != null && this.CtrlRotate.IsMouseOver
                && this.CtrlRotate.Tag != null && (eHitFlag)this.CtrlRotate.Tag == eHitFlag.HIT_ROTATE)
            {
                hit.Flag = (eHitFlag)this.CtrlRotate.Tag;
                hit.Index = -1;
                return this;
            } //有旋轉鈕且游標在旋轉鈕上

            // Tolerance in world units grows with world units per pixel, so the clickable margin
            // stays the same size on screen at any zoom; edge hits also add the line thickness.
            double margin = wpp * Nan.XVCOBJ_HITTEST_WIDTH;
            double linethick = margin + ThickUnit;

            // The quick-reject box is the union of the total range, which can include text
            // extents, and the bound corners, so a point near either one passes on to the detailed
            // tests.
            double x = this.TotalMinX < _bound.Min(t => t.x) ? this.TotalMinX : _bound.Min(t => t.x);
            double y = this.TotalMinY < _bound.Min(t => t.y) ? this.TotalMinY : _bound.Min(t => t.y);
            double x2 = this.TotalMaxX > _bound.Max(t => t.x) ? this.TotalMaxX : _bound.Max(t => t.x);
            double y2 = this.TotalMaxY > _bound.Max(t => t.y) ? this.TotalMaxY : _bound.Max(t => t.y);

            // Points beyond the box plus the margin on any side are rejected before the more
            // costly polygon and child tests run.
            if (vt.x < (x - margin) || vt.x > (x2 + margin) ||
                   vt.y < (y - margin) || vt.y > (y2 + margin))
            {
                hit.Flag = 0; hit.Index = -1;
                return null;
            } //在向量圖層包絡框之外時，什麼都不做!

            // The result of IsPtOnPoly replaces whatever hit held on entry.
            hit = Nan.IsPtOnPoly(vt, this._bound, margin, linethick, true, true);
            if (hit.Flag == eHitFlag.HIT_LINE)
            {
                // Edge indexes follow the corner order set by CalcBound: 0 runs LeftTop to
                // RightTop (top), 1 is the right edge, 2 the bottom and 3 the left. Index is set
                // to the flag's integer value so callers can read the edge from either field, and
                // any other index falls back to top.
                switch (hit.Index)
                {
                    case 0:
                        hit.Flag = eHitFlag.HIT_WLINETOP; hit.Index = (int)eHitFlag.HIT_WLINETOP;
                        break;
                    case 1:
                        hit.Flag = eHitFlag.HIT_WLINERIGHT; hit.Index = (int)eHitFlag.HIT_WLINERIGHT;
                        break;
                    case 2:
                        hit.Flag = eHitFlag.HIT_WLINEBOTTOM; hit.Index = (int)eHitFlag.HIT_WLINEBOTTOM;
                        break;
                    case 3:
                        hit.Flag = eHitFlag.HIT_WLINELEFT; hit.Index = (int)eHitFlag.HIT_WLINELEFT;
                        break;
                    default:
                        hit.Flag = eHitFlag.HIT_WLINETOP; hit.Index = (int)eHitFlag.HIT_WLINETOP;
                        break;
                }
                return this;
            }
            else if (hit.Flag == eHitFlag.HIT_VERTEX)
            {
                // A corner hit is returned with the flag and index that IsPtOnPoly set.
                return this;
            }

            // Children are tested in list order and the first child hit wins. The hit is reported
            // as inside the group, overwriting whatever flag the child wrote into the shared hit.
            foreach (NanObj obj in _arrObj)
            {
                if (obj.HitTest(vt, wpp, ref hit) != null)
                {
                    hit.Flag = eHitFlag.HIT_INSIDE; hit.Index = -1;
                    return this;
                }
            }

            // Only EMF groups count the empty interior of their bound; other groups are hit only
            // through edges, corners or a child.
            if (IsEMF && Nan.IsPtInPolyCN(vt, _bound))
            {
                hit.Flag = eHitFlag.HIT_INSIDE; hit.Index = -1;
                return this;
            }
            hit.Flag = eHitFlag.HIT_NONE; hit.Index = -1;
            return null;
        }

        /// <summary>
        /// 計算組合件的Bound(依子標註的Range來計算)
        /// </summary>
        private void CalcBound()
        {
            // Seeds are set so the first child replaces them. With no children they stay as they
            // are, and the corners end up holding MaxValue and MinValue.
            double cxMin = double.MaxValue, cyMin = double.MaxValue, czMin = double.MaxValue;
            double cxMax = double.MinValue, cyMax = double.MinValue, czMax = double.MinValue;

            double minx, miny, maxx, maxy, zmax;
            zmax = maxx = maxy = miny = minx = 0.0;
            foreach (NanObj o in _arrObj)
            {
                // Each child's range is refreshed first so its Bound is current before its corners
                // are read.
                o.CalcRange();

                // Child center is the midpoint of its bound's extreme coordinates, which stays the
                // same under rotation about that center.
                double cObjX = (o.Bound.Min(t => t.x) + o.Bound.Max(t => t.x)) / 2;
                double cObjY = (o.Bound.Min(t => t.y) + o.Bound.Max(t => t.y)) / 2;

                // dist_w2 is the length of the child's corner 0 to corner 1 edge and dist_w3 the
                // length of its corner 0 to corner 3 edge, that is, its width and height along its
                // own axes whatever its rotation.
                double dist_w2 = Math.Sqrt(Math.Pow((o.Bound[0].x - o.Bound[1].x), 2) + Math.Pow((o.Bound[0].y - o.Bound[1].y), 2));
                double dist_w3 = Math.Sqrt(Math.Pow((o.Bound[0].x - o.Bound[3].x), 2) + Math.Pow((o.Bound[0].y - o.Bound[3].y), 2));


                double angle = o.RotateAngle;

                // Negative angles are shifted into the positive range, so -90 becomes 270.
                if (angle < 0)
                {
                    angle = o.RotateAngle + 360;
                }
                // Near 90 or 270 degrees the box swaps width and height. A child 10 wide and 4
                // tall, centered at (0,0) and rotated 90, gives x -2..2 and y -5..5. Exactly 45,
                // 135, 225 or 315 falls to the unswapped branch.
                if ((angle > 45 && angle < 135) || (angle > 225 && angle < 315))
                {
                    minx = cObjX - dist_w3 / 2;
                    maxx = cObjX + dist_w3 / 2;
                    miny = cObjY - dist_w2 / 2;
                    maxy = cObjY + dist_w2 / 2;

                }
                else
                {
                    minx = cObjX - dist_w2 / 2;
                    maxx = cObjX + dist_w2 / 2;
                    miny = cObjY - dist_w3 / 2;
                    maxy = cObjY + dist_w3 / 2;
                }

                // Running union of each child's box; z is kept at zero here.
                cxMin = (minx < cxMin) ? minx : cxMin;
                cyMin = (miny < cyMin) ? miny : cyMin;
                czMin = (zmax < czMin) ? zmax : czMin;
                cxMax = (maxx > cxMax) ? maxx : cxMax;
                cyMax = (maxy > cyMax) ? maxy : cyMax;
                czMax = (zmax > czMax) ? zmax : czMax;
            }
            // Corners are written in the order LeftTop (min x, max y), RightTop, RightBottom,
            // LeftBottom with z 0. The HitTest edge mapping and the XML element names rely on this
            // order.
            _bound[0].x = cxMin;
            _bound[0].y = cyMax;
            _bound[0].z = 0;
            _bound[1].x = cxMax;
            _bound[1].y = cyMax;
            _bound[1].z = 0;
            _bound[2].x = cxMax;
            _bound[2].y = cyMin;
            _bound[2].z = 0;
            _bound[3].x = cxMin;
            _bound[3].y = cyMin;
            _bound[3].z = 0;
        }
        /// <summary>
        /// 計算組合件的Range
        /// </summary>
        public override void CalcRange()
        {
            // Seeds are set so the first child replaces them, then the plain range is the union of
            // every child's range.
            MinX = double.MaxValue; MinY = double.MaxValue; MinZ = double.MaxValue;
            MaxX = double.MinValue; MaxY = double.MinValue; MaxZ = double.MinValue;//計算常規範圍

            NanFigureText tmpFigtext = null;
            NanExplainLineTextBox tmpExpLTBox = null;

            foreach (NanObj obj in _arrObj)
            {
                obj.CalcRange();

                MinX = (obj.MinX < MinX) ? obj.MinX : MinX;
                MinY = (obj.MinY < MinY) ? obj.MinY : MinY;
                MinZ = (obj.MinZ < MinZ) ? obj.MinZ : MinZ;
                MaxX = (obj.MaxX > MaxX) ? obj.MaxX : MaxX;
                MaxY = (obj.MaxY > MaxY) ? obj.MaxY : MaxY;
                MaxZ = (obj.MaxZ > MaxZ) ? obj.MaxZ : MaxZ;
            }
            // CalcBound runs after the plain range; it refreshes each child's range again and
            // rebuilds the rotation-aware corners.
            CalcBound();//計算Bound

            // The total range starts at the plain range and is widened only by FigureText and
            // ExplainLineTextBox children, after their text bounds are recalculated. Totals of
            // other children are ignored.
            this.TotalMinX = this.MinX;
            this.TotalMinY = this.MinY;
            this.TotalMaxX = this.MaxX;
            this.TotalMaxY = this.MaxY;
            foreach (NanObj obj in _arrObj)//依照子標註的TotalMin與TotalMax來計算
            {
                if (obj.Type == eAnnType.FigureText || obj.Type == eAnnType.ExplainLineTextBox)
                {
                    if (obj.Type == eAnnType.FigureText)
                    {
                        // The as casts rely on Type matching the concrete class; a mismatch would
                        // give null here.
                        tmpFigtext = obj as NanFigureText;
                        tmpFigtext.CalcTextBound();
                    }
                    else
                    {
                        tmpExpLTBox = obj as NanExplainLineTextBox;
                        tmpExpLTBox.NText.CalcTextBound();
                    }
                    this.TotalMinX = this.TotalMinX < obj.TotalMinX ? this.TotalMinX : obj.TotalMinX;
                    this.TotalMinY = this.TotalMinY < obj.TotalMinY ? this.TotalMinY : obj.TotalMinY;

                    this.TotalMaxX = this.TotalMaxX > obj.TotalMaxX ? this.TotalMaxX : obj.TotalMaxX;
                    this.TotalMaxY = this.TotalMaxY > obj.TotalMaxY ? this.TotalMaxY : obj.TotalMaxY;
                }
            }
        }

        /// <summary>
        /// 移動組合件
        /// </summary>
        internal override void MoveObject(double dx, double dy, double dz = 0, int hitIndex = -1)
        {
            // Zero dx and dy returns at once, so a z-only move is ignored. hitIndex is not
            // forwarded, so children get their default.
            if (dx == 0 && dy == 0) return;

            foreach (NanObj o in this._arrObj)
            {
                o.MoveObject(dx, dy, dz);
            }
            // Children moved, so the group's range, bound and totals are rebuilt.
            this.CalcRange();
        }

        /// <summary>
        /// 依據不同的bound針對組合標註中的每個標註來計算新的BOUND
        /// </summary>
        internal override void MoveScale(int nFlag, double dx, double dy, double dz = 0, double cx = 0, double cy = 0, double cz = 0, bool setCenter = false, bool isSame = false)
        {
            double sfx0, sfx1, sfy0, sfy1;
            // 0 and 1 are identity factors, left as they are when nFlag is none of the four corner
            // handles.
            sfx0 = sfy0 = 0f; sfx1 = sfy1 = 1f;
            // _new holds the size after the drag and starts at the current size; it is only used
            // to reject a collapsed result.
            XVertex3d _new = new XVertex3d((this.MaxX - this.MinX), (this.MaxY - this.MinY), 0);
            switch (nFlag)
            {
                // Each corner case chooses which x edge and which y edge move by dx or dy while
                // the others stay fixed. For example, with HIT_NE and x range 0..10, dx 2 gives a
                // target of 0..12 and _new.x of 12.
                case (int)eHitFlag.HIT_SE:
                    Xfn.GetScaleFactor(this.MinX, this.MaxX, this.MinX + dx, this.MaxX, ref sfx0, ref sfx1);
                    Xfn.GetScaleFactor(this.MinY, this.MaxY, this.MinY, this.MaxY + dy, ref sfy0, ref sfy1);
                    _new.x = this.MaxX - (this.MinX + dx);
                    _new.y = this.MaxY + dy - this.MinY;
                    break;
                case (int)eHitFlag.HIT_NW:
                    Xfn.GetScaleFactor(this.MinX, this.MaxX, this.MinX + dx, this.MaxX, ref sfx0, ref sfx1);
                    Xfn.GetScaleFactor(this.MinY, this.MaxY, this.MinY + dy, this.MaxY, ref sfy0, ref sfy1);
                    _new.x = this.MaxX - (this.MinX + dx);
                    _new.y = this.MaxY - (this.MinY + dy);
                    break;
                case (int)eHitFlag.HIT_NE:
                    Xfn.GetScaleFactor(this.MinX, this.MaxX, this.MinX, this.MaxX + dx, ref sfx0, ref sfx1);
                    Xfn.GetScaleFactor(this.MinY, this.MaxY, this.MinY, this.MaxY + dy, ref sfy0, ref sfy1);
                    _new.x = this.MaxX + dx - this.MinX;
                    _new.y = this.MaxY + dy - this.MinY;
                    break;
                case (int)eHitFlag.HIT_SW:
                    Xfn.GetScaleFactor(this.MinX, this.MaxX, this.MinX, this.MaxX + dx, ref sfx0, ref sfx1);
                    Xfn.GetScaleFactor(this.MinY, this.MaxY, this.MinY + dy, this.MaxY, ref sfy0, ref sfy1);
                    _new.x = this.MaxX + dx - this.MinX;
                    _new.y = this.MaxY - (this.MinY + dy);
                    break;
            }
            // A drag that collapses or flips the box is dropped before any child changes. With x
            // range 0..10, HIT_NW and dx 10 give a width of 0, so nothing happens.
            if (_new.x <= 0 || _new.y <= 0)
            {
                return;
            }

            NanObj _obj = null;
            for (int i = 0; i < _arrObj.Count; i++)
            {
                _obj = this.GetObjAt(i);
                // Text children use NormalizeBase with false instead of Normalize; all children
                // receive the same factors.
                if (_obj.Type == eAnnType.FigureText)
                {
                    (_obj as NanFigureText).NormalizeBase(sfx0, sfx1, sfy0, sfy1, false);
                }
                else if (_obj.Type == eAnnType.ExplainLineTextBox)
                {
                    (_obj as NanExplainLineTextBox).NormalizeBase(sfx0, sfx1, sfy0, sfy1, false);
                }
                else
                {
                    _obj.Normalize(sfx0, sfx1, sfy0, sfy1);
                }
            }

            this.CalcRange();
            return;
        }

        /// <summary>
        /// 依據不同的bound針對組合標註中的每個標註來計算新的BOUND
        /// </summary>
        /// <param name="vBasePoint">基準點</param>
        /// <param name="scaleX">Group的寬度 : 變更後Group的寬度</param>
        /// <param name="scaleY">Group的高度 : 變更後Group的高度</param>
        internal override void MoveScale(XVertex3d vBasePoint, double scaleX, double scaleY, bool isSameRatio = false, int nFlag = -1, double dx = 0, double dy = 0, bool isInGroup = false)
        {
            // A group that is not scalable still scales when an enclosing group forwards the call
            // with isInGroup true.
            if (!IsScalable && !isInGroup)
            {
                return;
            }
            // A null base point, or factors of exactly 1 and 1, is a no-op.
            if (vBasePoint == null || (scaleX == 1 && scaleY == 1))
            {
                return;
            }
            // Factors are passed by reference to ChangeScale with isSameRatio before any vertex is
            // scaled.
            ChangeScale(ref scaleX, ref scaleY, isSameRatio);

            // Group center is the pivot passed with the group's rotation to every
            // CalcScalingVertex call below.
            double rcX = (_bound.Min(t => t.x) + _bound.Max(t => t.x)) / 2;
            double rcY = (_bound.Min(t => t.y) + _bound.Max(t => t.y)) / 2;

            // Scaled corners go into a new array and _bound is untouched; they serve only to
            // reject a zero-size result before children change.
            XVertex3d[] groupBd = new XVertex3d[_bound.Length];

            for (int i = 0; i < _bound.Length; i++)
            {
                XVertex3d vt = _bound[i];
                if (vt != null)
                {
                    XVertex3d newVt = Nan.CalcScalingVertex(vt, vBasePoint, scaleX, scaleY, rcX, rcY, this.RotateAngle);
                    groupBd[i] = new XVertex3d(newVt);
                }
            }

            double cxMin = groupBd.Min(t => t.x);
            double cxMax = groupBd.Max(t => t.x);

            double cyMin = groupBd.Min(t => t.y);
            double cyMax = groupBd.Max(t => t.y);

            XVertex3d _new = new XVertex3d((cxMax - cxMin), (cyMax - cyMin), 0);
            if (_new.x <= 0 || _new.y <= 0)
            {
                return;
            }

            double scaleNewX = scaleX;
            double scaleNewY = scaleY;

            NanObj _obj = null;
            for (int i = 0; i < _arrObj.Count; i++)
            {
                _obj = this.GetObjAt(i) as NanObj;
                scaleNewX = scaleX;
                scaleNewY = scaleY;

                XVertex3d vGroupBaseP_New = new XVertex3d(vBasePoint);
                // Child rotation is negated and wrapped into 0..360, so a RotateAngle of 90
                // becomes 270.
                double angle = _obj.RotateAngle % 360;
                angle = angle * (-1);
                if (angle < 0)
                {
                    angle = angle + 360;
                }
                // Children turned near 90 or 270 get swapped factors and a base point rotated 90
                // about the group center, so the scaling acts along the child's own axes. With
                // scaleX 2 and scaleY 1, such a child receives 1 and 2.
                if ((Math.Abs(angle)) >= 45 && (Math.Abs(angle) < 135) || (Math.Abs(angle)) >= 225 && (Math.Abs(angle) < 315))
                {
                    scaleNewX = scaleY;
                    scaleNewY = scaleX;
                    vGroupBaseP_New = Nan.RotatePoint(vBasePoint, rcX, rcY, 90);
                }

                XVertex3d vCenter_Scaling = null;
                // An auto-size FigureText is anchored at its corner 0 and not its center. It also
                // sets isSameRatio to false for every child after it in this loop and for nested
                // calls.
                if (_obj.Type == eAnnType.FigureText)
                {
                    NanFigureText fig = _obj as NanFigureText;
                    if (fig.IsAutoSize)
                    {
                        vCenter_Scaling = Nan.CalcScalingVertex(new XVertex3d(_obj.Bound[0].x, _obj.Bound[0].y, 0), vBasePoint, scaleX, scaleY, rcX, rcY, this.RotateAngle);
                        isSameRatio = false;
                    }
                    else
                    {
                        double rcX_Obj = (_obj.Bound.Min(t => t.x) + _obj.Bound.Max(t => t.x)) / 2;
                        double rcY_Obj = (_obj.Bound.Min(t => t.y) + _obj.Bound.Max(t => t.y)) / 2;
                        vCenter_Scaling = Nan.CalcScalingVertex(new XVertex3d(rcX_Obj, rcY_Obj, 0), vBasePoint, scaleX, scaleY, rcX, rcY, this.RotateAngle);
                    }
                }
                else
                {
                    double rcX_Obj = (_obj.Bound.Min(t => t.x) + _obj.Bound.Max(t => t.x)) / 2;
                    double rcY_Obj = (_obj.Bound.Min(t => t.y) + _obj.Bound.Max(t => t.y)) / 2;
                    vCenter_Scaling = Nan.CalcScalingVertex(new XVertex3d(rcX_Obj, rcY_Obj, 0), vBasePoint, scaleX, scaleY, rcX, rcY, this.RotateAngle);
                }
                // Nested groups recurse with isInGroup true and the possibly swapped factors;
                // other children scale about their scaled center.
                if (_obj.Type == eAnnType.Group)
                {
                    _obj.MoveScale(vGroupBaseP_New, scaleNewX, scaleNewY, isSameRatio, nFlag, dx, dy, true);
                }
                else
                {
                    _obj.MoveScaleInGroup(vGroupBaseP_New, scaleNewX, scaleNewY, vCenter_Scaling.x, vCenter_Scaling.y, isSameRatio);
                }
            }
            this.CalcRange();
            return;
        }

        /// <summary>
        /// 依照sfX0, sfX1, sfY0, sfY1做延展
        /// </summary>
        internal override void MoveScaleInGroup(double sfx0, double sfx1, double sfy0, double sfy1)
        {
            // The same stretch factors go to every child, then the group's range is rebuilt.
            NanObj _obj = null;
            for (int i = 0; i < _arrObj.Count; i++)
            {
                _obj = this.GetObjAt(i) as NanObj;
                _obj.MoveScaleInGroup(sfx0, sfx1, sfy0, sfy1);
            }
            CalcRange();
        }

        /// <summary>
        /// Forwards factors without recalculating the range; ApplyScale calls CalcRange right
        /// after.
        /// </summary>
        internal override void Normalize(double sfX0, double sfX1, double sfY0, double sfY1)
        {
            NanObj _obj = null;
            for (int i = 0; i < _arrObj.Count; i++)
            {
                _obj = this.GetObjAt(i) as NanObj;
                // In an EMF group, auto-size FigureText children take NormalizeBase with true
                // instead of Normalize.
                if (IsEMF && _obj.Type == eAnnType.FigureText && (_obj as NanFigureText).IsAutoSize)
                {
                    (_obj as NanFigureText).NormalizeBase(sfX0, sfX1, sfY0, sfY1, true);
                }
                else
                {
                    _obj.Normalize(sfX0, sfX1, sfY0, sfY1);
                }


            }
        }

        /// <summary>
        /// 重新計算座標位置與線條粗細
        /// </summary>
        /// <param name="cx">重新計算後的中心點X座標(圖檔座標)</param>
        /// <param name="cy">重新計算後的中心點Y座標(圖檔座標)</param>
        /// <param name="dEmfScale">重新計算後的整體寬度</param>
        /// <param name="pixelSize">盤面尺寸</param>
        public void ApplyScale(double cx, double cy, double dEmfScale, double pixelSize)
        {
            // Target width is dEmfScale times pixelSize centered on cx. The target y runs from cy
            // minus half that width to cy plus dEmfScale*(dRatio-0.5)*pixelSize, so the height is
            // width times dRatio and the aspect ratio is kept. For a 20 by 10 group with dEmfScale
            // 40, pixelSize 1 and cx = cy = 0, this gives x -20..20 and y -20..0.
            double dWidth = this.MaxX - this.MinX;
            double dRatio = (this.MaxY - this.MinY) / dWidth;
            double sfx0, sfy0, sfy1, sfx1;
            sfx0 = sfy0 = 0; sfx1 = sfy1 = 1;
            Xfn.GetScaleFactor(this.MinX, this.MaxX, cx - dEmfScale / 2 * pixelSize, cx + dEmfScale / 2 * pixelSize, ref sfx0, ref sfx1);
            Xfn.GetScaleFactor(this.MinY, this.MaxY, cy - dEmfScale / 2 * pixelSize, cy + dEmfScale * (dRatio - 0.5) * pixelSize, ref sfy0, ref sfy1);
            this.Normalize(sfx0, sfx1, sfy0, sfy1);
            this.CalcRange();

            // Thickness scales by the new width over the width captured before normalizing. In the
            // example above that factor is 40/20 = 2, so a thickness of 1.5 becomes 3.
            for (int i = 0; i < this.GetNumOfObjs(); i++)
            {
                NanObj obj = this.GetObjAt(i);
                if (obj != null)
                {
                    double thick = obj.LineThick;
                    thick *= dEmfScale / dWidth;
                    obj.SetLineThick(thick);
                }
            }
        }

        /// <summary>
        /// 設定有座標單位的粗細
        /// </summary>
        public override void SetThickUnit(bool useSizeUnit, double defaultSize, double wpy)
        {
            // Only children get the setting; the group itself is not passed to the base method.
            for (int i = 0; i < this.GetNumOfObjs(); i++)
            {
                NanObj obj = this.GetObjAt(i);
                if (obj != null)
                {
                    obj.SetThickUnit(useSizeUnit, defaultSize, wpy);
                }
            }
        }

        /// <summary>
        /// 取得所有物件的資源反白資訊
        /// </summary>
        internal override void GetResources(ref List<string> resList)
        {
            // Children append to the one shared list in child order.
            NanObj _obj = null;
            for (int i = 0; i < _arrObj.Count; ++i)
            {
                _obj = this.GetObjAt(i) as NanObj;
                if (_obj != null)
                {
                    _obj.GetResources(ref resList);
                }
            }
        }
        #endregion

        #region XML 功能相關
        /// <summary>
        /// Serves as both the written element name and the name checked on load, so both sides stay
        /// in step.
        /// </summary>
        public static string ToObjectString()
        {
            return "NanGroup";
        }
        /// <summary>
        /// 產生XML Element
        /// </summary>
        internal override XmlElement GenerateObjXMLElem(XmlDocument doc)
        {
            // A null document gives null, and the caller then writes nothing for this group.
            if (doc == null)
            {
                return null;
            }

            XmlElement rElem = doc.CreateElement(ToObjectString());
            SetBasicInfoXMLAttribute(rElem);

            XmlElement _drawinfo = GenerateDrawInfoXMLElem(doc);
            if (_drawinfo != null)
            {
                rElem.AppendChild(_drawinfo);
            }
            string strData = string.Empty;
            // bool.ToString writes True or False, which Convert.ToBoolean reads back on load.
            XmlElement _isEmf = doc.CreateElement("IsEMF");
            if (_isEmf != null)
            {
                _isEmf.InnerText = this.IsEMF.ToString();
                rElem.AppendChild(_isEmf);
            }

            XmlElement _bound = doc.CreateElement("Bounds");
            if (_bound != null)
            {
                XmlElement _leftTop = doc.CreateElement("LeftTop");
                if (_leftTop != null)
                {
                    // Corners are written with twelve decimals in the invariant culture in the
                    // same order as _bound, and read back by GetPosFromString.
                    strData = FormattableString.Invariant($"{this._bound[0].x:f12},{this._bound[0].y:f12},{this._bound[0].z:f12}");
                    _leftTop.InnerText = strData;
                    _bound.AppendChild(_leftTop);
                }

                XmlElement _rightTop = doc.CreateElement("RightTop");
                if (_rightTop != null)
                {
                    strData = FormattableString.Invariant($"{this._bound[1].x:f12},{this._bound[1].y:f12},{this._bound[1].z:f12}");
                    _rightTop.InnerText = strData;
                    _bound.AppendChild(_rightTop);
                }

                XmlElement _rightBottom = doc.CreateElement("RightBottom");
                if (_rightBottom != null)
                {
                    strData = FormattableString.Invariant($"{this._bound[2].x:f12},{this._bound[2].y:f12},{this._bound[2].z:f12}");
                    _rightBottom.InnerText = strData;
                    _bound.AppendChild(_rightBottom);
                }

                XmlElement _leftBottom = doc.CreateElement("LeftBottom");
                if (_leftBottom != null)
                {
                    strData = FormattableString.Invariant($"{this._bound[3].x:f12},{this._bound[3].y:f12},{this._bound[3].z:f12}");
                    _leftBottom.InnerText = strData;
                    _bound.AppendChild(_leftBottom);
                }
                rElem.AppendChild(_bound);
            }

            // Children are written in list order; a child whose element comes back null is left
            // out.
            XmlElement _famobj = doc.CreateElement("GroupObjects");
            if (_famobj != null)
            {
                XmlElement _child = null;
                for (int i = 0; i < _arrObj.Count; i++)
                {
                    NanObj obj = this.GetObjAt(i);
                    if (obj != null)
                    {
                        _child = obj.GenerateObjXMLElem(doc);
                        if (_child != null)
                        {
                            _famobj.AppendChild(_child);
                        }
                    }
                }
                rElem.AppendChild(_famobj);
            }
            return rElem;
        }

        /// <summary>
        /// 由XML Element中讀取資訊
        /// </summary>
        internal override bool LoadObjFromXMLElem(XmlElement elem)
        {
            if (elem == null)
            {
                return false;
            }
            // A different element name is rejected before any state changes.
            if (elem.Name != NanGroup.ToObjectString())
            {
                return false;
            }
            this.GetBasicInfoXMLAttribute(elem);
            this.LoadDrawInfoFromXMLElem(elem);
            // Existing children are cleared before loading, so loading into a used group replaces
            // its children instead of appending to them.
            this.RemoveAll();

            // A missing IsEMF element leaves the current flag. Convert.ToBoolean accepts True or
            // False in any case and throws FormatException on other text.
            XmlElement _isEMF = elem.SelectSingleNode("IsEMF") as XmlElement;
            if (_isEMF != null)
            {
                this._isEMF = Convert.ToBoolean(_isEMF.InnerText);
            }

            // Missing corner elements leave those corners unchanged; the range is not recalculated
            // here.
            XmlElement _bound = elem.SelectSingleNode("Bounds") as XmlElement;
            if (_bound != null)
            {
                XmlElement _leftTop = _bound.SelectSingleNode("LeftTop") as XmlElement;
                if (_leftTop != null)
                {
                    Nan.GetPosFromString(_leftTop.InnerText, ref this._bound[0].x, ref this._bound[0].y, ref this._bound[0].z);
                }

                XmlElement _rightTop = _bound.SelectSingleNode("RightTop") as XmlElement;
                if (_rightTop != null)
                {
                    Nan.GetPosFromString(_rightTop.InnerText, ref this._bound[1].x, ref this._bound[1].y, ref this._bound[1].z);
                }

                XmlElement _rightBottom = _bound.SelectSingleNode("RightBottom") as XmlElement;
                if (_rightBottom != null)
                {
                    Nan.GetPosFromString(_rightBottom.InnerText, ref this._bound[2].x, ref this._bound[2].y, ref this._bound[2].z);
                }

                XmlElement _leftBottom = _bound.SelectSingleNode("LeftBottom") as XmlElement;
                if (_leftBottom != null)
                {
                    Nan.GetPosFromString(_leftBottom.InnerText, ref this._bound[3].x, ref this._bound[3].y, ref this._bound[3].z);
                }
            }

            XmlElement _famobj = elem.SelectSingleNode("GroupObjects") as XmlElement;
            if (_famobj != null)
            {
                XmlElement _child = null;
                // Stepping with as XmlElement ends the loop at the first sibling that is not an
                // element.
                for (_child = _famobj.FirstChild as XmlElement; _child != null; _child = _child.NextSibling as XmlElement)
                {
                    // Children are built from their element names; a null from CreateNewObj skips
                    // the child, and a child is added even if its own load returns false.
                    NanObj obj = NanObj.CreateNewObj(_child.Name);
                    if (obj != null)
                    {
                        obj.LoadObjFromXMLElem(_child);
                        this.AddObj(obj);
                    }
                }
            }

            // Returns true whenever the element name matched, whatever the contents contained.
            return true;
        }
        #endregion XML 功能相關
    }
}
