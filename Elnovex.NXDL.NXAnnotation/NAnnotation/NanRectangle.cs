/*
 * Models a rectangle annotation as four corner vertices held in the inherited _bound array, in the
 * order LeftTop, RightTop, RightDown, LeftDown, and shown through a WPF Path. Placing, moving,
 * scaling and rotating all edit those corners in place, then call CalcRange to refresh the
 * inherited Min/Max box and, where lengths can change, CalcSize to refresh Width and Height.
 * Corners are stored already rotated while RotateAngle is tracked beside them, so the scaling
 * paths un-rotate about a center, scale, and rotate back. HitTest uses the Min/Max box as a quick
 * reject before testing edges and the filled interior. Saving and loading XML writes and reads the
 * four corners under a Bounds element.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    /// <summary>
    /// Rectangle annotation whose geometry lives entirely in the four _bound corners; Width and
    /// Height are cached values that must be refreshed through CalcSize after any change to corner
    /// spacing.
    /// </summary>
    public class NanRectangle : NanObj
    {
        /// <summary>
        /// 寬。
        /// </summary>
        protected double _width;
        
        /// <summary>
        /// 高。
        /// </summary>
        protected double _height;

        /// <summary>
        /// 寬。
        /// </summary>
        public double Width { get { return _width; } }

        /// <summary>
        /// 高。
        /// </summary>
        public double Height { get { return _height; } }

        /// <summary>
        /// 紀錄 形狀的幾何圖形的類別。
        /// </summary>
        internal RectangleGeometry RectGeo = new RectangleGeometry();

        /// <summary>
        /// 新出矩形標註類別。
        /// </summary>
        public NanRectangle() : base()
        {
            //設定 標註類別。
            _type = eAnnType.Rectangle;

            //設定 標註名稱。
            _name = "Rectangle";

            //複寫細部設定部分。
            ShapeObj = new Path();
            ((Path)ShapeObj).Data = RectGeo;
            // The Path must already hold RectGeo as its Data before it is handed to Initialize.
            Initialize(ShapeObj);
            
            // The tag carries a back-reference from the drawn shape to this annotation object.
            NShapeTag tag = new NShapeTag();
            tag.parent = this;
            ShapeObj.Tag = tag;

            // Rectangles accept resize; both MoveScale overloads do nothing while IsScalable is
            // false, except the group path, which passes isInGroup.
            SetScalable(true);
        }

        /// <summary>
        /// Guards the one-time flag in Dispose; this class owns nothing else to release.
        /// </summary>
        private bool _disposed = false;

        protected override void Dispose(bool disposing)
        {
            // The flag is set only on the first call, yet the base Dispose runs on every call.
            if (!this._disposed)
            {
                this._disposed = true;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// 複製出另一個對象。
        /// </summary>
        /// <returns></returns>
        protected override NanObj CreateClone()
        {
            // Returns an empty rectangle; corners, range and size are filled in afterwards by the
            // cloning path.
            return new NanRectangle();
        }

        public override object Clone()
        {
            // The cast assumes the base clone produces a NanRectangle.
            NanRectangle newObj = (NanRectangle)base.Clone();

            //檢查 XVertex3d 是否有存在，重新計算 Range。
            newObj.CalcRange();

            //重新計算 Width、Height。
            newObj.CalcSize();

            // The copy leaves with its range and Width/Height recomputed from its own corners.
            return newObj;
        }

        /// <summary>
        /// 重新計算 Width、Height。
        /// </summary>
        internal void CalcSize()
        {
            // Width is the distance from LeftTop to RightTop and height from LeftTop to LeftDown,
            // so both stay correct after rotation; for corners (0,10), (4,10), (4,7), (0,7) this
            // gives width 4 and height 3.
            _width = Math.Sqrt(Math.Pow(_bound[0].x - _bound[1].x, 2.0) + Math.Pow(_bound[0].y - _bound[1].y, 2.0));
            _height = Math.Sqrt(Math.Pow(_bound[0].x - _bound[3].x, 2.0) + Math.Pow(_bound[0].y - _bound[3].y, 2.0));
        }

        /// <summary>
        /// 物件標註轉成字串。
        /// </summary>
        public static string ToObjectString()
        {
            // The same string names the XML element when writing and is checked when reading, so
            // changing it breaks loading of saved files.
            return "NanRectangle";
        }

        /// <summary>
        /// 設定物件的位置。
        /// </summary>
        /// <param name="x1"></param>
        /// <param name="y1"></param>
        /// <param name="z1"></param>
        /// <param name="x2"></param>
        /// <param name="y2"></param>
        /// <param name="z2"></param>
        public void Set(double x1, double y1, double z1, double x2, double y2, double z2)
        {
            //設定物件的角度。
            base.SetRotateAngle(0);
            
            //重新計算物件的頂點。
            CalcBound(x1, y1, x2, y2);

            //重新計算物件可操作的範圍。
            CalcRange();

            //計算整個物件的寬度和高度。
            CalcSize();
        }

        /// <summary>
        /// Treats the argument as an absolute angle: with RotateAngle at 30 and angle 90, the
        /// corners are turned by the 60-degree difference.
        /// </summary>
        public override void SetRotateAngle(double angle)
        {
            // When rotation is disabled, a request to set the angle is ignored entirely.
            if (!this.IsRotatable)
                return;

            //計算角度差。
            double diffAngle = angle - this.RotateAngle;

            //旋轉物件。
            this.RotateObject(diffAngle);
        }

        /// <summary>
        /// 計算物件的邊界。
        /// </summary>
        /// <param name="startX"></param>
        /// <param name="startY"></param>
        /// <param name="endX"></param>
        /// <param name="endY"></param>
        private void CalcBound(double startX, double startY, double endX, double endY)
        {
            // Called from Set, which first clears the angle through the base setter, skipping this
            // class's rotating override, and afterwards refreshes the range and size; the z
            // arguments of Set are never used.
            double dbMinx = double.MaxValue;
            double dbMiny = double.MaxValue;
            double dbMaxx = Double.MinValue;
            double dbMaxy = Double.MinValue;

            //找出最小的XY座標。
            dbMinx = startX < dbMinx ? startX : dbMinx;
            // The two input points may be given in any order; for (5,2) and (1,8), min is (1,2)
            // and max is (5,8).
            dbMiny = startY < dbMiny ? startY : dbMiny;
            dbMinx = endX < dbMinx ? endX : dbMinx;
            dbMiny = endY < dbMiny ? endY : dbMiny;

            //找出最大的XY座標。
            dbMaxx = startX > dbMaxx ? startX : dbMaxx;
            // Same pass for the maxima, starting from double.MinValue.
            dbMaxy = startY > dbMaxy ? startY : dbMaxy;
            dbMaxx = endX > dbMaxx ? endX : dbMaxx;
            dbMaxy = endY > dbMaxy ? endY : dbMaxy;

            //設定邊以及角點。
            if (RotateAngle == 0.0)
            {
                //LeftTop。
                _bound[0].x = dbMinx;
                // Corners are written only while RotateAngle is 0; for the example above LeftTop
                // is (1,8), RightTop (5,8), RightDown (5,2) and LeftDown (1,2), each with z set to
                // 0.
                _bound[0].y = dbMaxy;
                _bound[0].z = 0;

                //RightTop。
                _bound[1].x = dbMaxx;
                _bound[1].y = dbMaxy;
                _bound[1].z = 0;

                //RightDown。
                _bound[2].x = dbMaxx;
                _bound[2].y = dbMiny;
                _bound[2].z = 0;

                //LeftDown。
                _bound[3].x = dbMinx;
                _bound[3].y = dbMiny;
                _bound[3].z = 0;
            }
        }

        /// <summary>
        /// 計算物件的警示範圍。
        /// </summary>
        public override void CalcRange()
        {
            // Starts from opposite extremes so that the first corner sets every bound.
            MinY = MinZ = MinX = double.MaxValue;
            MaxY = MaxZ = MaxX = double.MinValue;
            foreach (XVertex3d vt in _bound)
            {
                // A null corner stops the scan, leaving the box built only from the corners before
                // it.
                if (vt == null)
                    return;
                
                MinX = vt.x < MinX ? vt.x : MinX;
                MinY = vt.y < MinY ? vt.y : MinY;
                MinZ = vt.z < MinZ ? vt.z : MinZ;
                MaxX = vt.x > MaxX ? vt.x : MaxX;
                MaxY = vt.y > MaxY ? vt.y : MaxY;
                MaxZ = vt.z > MaxZ ? vt.z : MaxZ;
            }
        }

        /// <summary>
        /// 碰撞動作（利用 Ptin Polygon 判斷式來判斷物件是否在所選取的範圍內）
        /// </summary>
        /// <param name="vt">左鍵點選點</param>
        /// <param name="wpp">wpp</param>
        /// <param name="hit">hit flag 與 hit index</param>
        /// <returns>物件類別，如果未碰撞直接回傳 null 值</returns>
        internal override NanObj HitTest(XVertex3d vt, double wpp, ref XHitFlag hit)
        {
            // Hidden rectangles can never be hit, and hit is reset so the caller sees no stale
            // index.
            if (this.Hide)
            {
                hit.Flag = eHitFlag.NONE;
                hit.Index = -1;
                return null;
            }

            // The rotate handle takes priority over every other part of the shape while the mouse
            // is over it.
            if (this.IsRotatable && this.CtrlRotate != null && this.CtrlRotate.IsMouseOver)
            {
                hit.Flag = eHitFlag.OBJROTATE_CTRL;
                hit.Index = -1;
                return this;
            }

            //計算點選的誤差。
            double extra = wpp * Nan.XVCOBJ_HITTEST_WIDTH;
            
            //計算要放大的extra。
            double extra_ptOnObj = extra + ThickUnit * LineThick;

            //先判斷點選的點是否在物件 Default Range 內。
            if (vt.x < MinX - extra || vt.x > MaxX + extra || vt.y < MinY - extra || vt.y > MaxY + extra)
            {
                // The point lies outside the Min/Max box widened by the tolerance extra, which is
                // wpp times the hit-width constant, so no edge or interior test is needed.
                hit.Flag = eHitFlag.NONE;
                hit.Index = -1;
                return null;
            }

            //判斷是否點到 Path 線上。
            hit = Nan.IsPtOnPoly(vt, _bound, extra, extra_ptOnObj, true, true );
            // An edge hit has hit.Index set to the edge number, which is converted below into a
            // side flag and a handle index.
            if (hit.Flag == eHitFlag.PT_OBJ)
            {
                // Edges 0 to 3 become handle indexes 4, 6, 7 and 5; any other index falls back to
                // LINE_LEFT with index 4.
                switch (hit.Index)
                {
                    case 0:
                        hit.Flag = eHitFlag.LINE_LEFT;
                        hit.Index = 4;
                        break;

                    case 1:
                        hit.Flag = eHitFlag.LINE_DOWN;
                        hit.Index = 6;
                        break;

                    case 2:
                        hit.Flag = eHitFlag.LINE_RIGHT;
                        hit.Index = 7;
                        break;

                    case 3:
                        hit.Flag = eHitFlag.LINE_UP;
                        hit.Index = 5;
                        break;
                    default:
                        hit.Flag = eHitFlag.LINE_LEFT;
                        hit.Index = 4;
                        break;
                }
                // The side flag and handle index built above replace the edge result.
                return this;
            }
            
            // 當物件是選中狀態時候，是不允許拖曳到其他地方。
            // 試物件必須先取消選中。
            if (hit.Flag == eHitFlag.INSIDE_SMALL_RECT)
            {
                // This result from IsPtOnPoly is passed back unchanged, flag and index included.
                return this;
            }

            // The interior counts as a hit only when fill is drawn; an unfilled rectangle is
            // selectable only by its edges or the rotate handle.
            if (this._isDrawFill && Nan.IsPtInPolyCN(vt, _bound))
            {
                hit.Flag = eHitFlag.POLY;
                hit.Index = -1;
                return this;
            }

            // Nothing matched, so the same empty result as the early exits is returned.
            hit.Flag = eHitFlag.NONE;
            hit.Index = -1;
            return null;
        }

        /// <summary>
        /// 移動物件。
        /// </summary>
        /// <param name="dx">物件X軸移動距離</param>
        /// <param name="dy">物件Y軸移動距離</param>
        /// <param name="dz">物件Z軸移動距離</param>
        internal override void MoveObject(double dx, double dy, double dz = 0, int hitIndex = -1)
        {
            // A pure z move is ignored because only dx and dy are checked.
            if (dx == 0 && dy == 0)
                return;
            
            // Every non-null corner shifts by the same offset, so Width and Height stay unchanged
            // and only the range needs recomputing.
            for (int i = 0; i < _bound.Length; i++)
            {
                if (_bound[i] != null)
                {
                    _bound[i].x += dx;
                    _bound[i].y += dy;
                    _bound[i].z += dz;
                }
            }
            
            //計算距離範圍。
            CalcRange();
        }

        /// <summary>
        /// Resizes from a handle drag: nFlag and the drag offsets go to GetMoveScaleFactor, which
        /// returns the scale factor and the point that stays fixed.
        /// </summary>
        internal override void MoveScale(int nFlag, double dx, double dy, double dz = 0, double cx = 0, double cy = 0, double cz = 0, bool setCenter = false, bool isSame = false)
        {
            if (!this.IsScalable || (dx == 0 && dy == 0))
                return;

            XVertex3d vFixedPt = new XVertex3d(0, 0, 0);    //當要改變物體的中心點，需要先計算出，要固定的點的Row number, Col number才能套用公式計算。
            XVertex3d vScaleFactor = GetMoveScaleFactor(out vFixedPt, nFlag, dx, dy, dz, cx, cy, cz, setCenter);
            // A missing factor aborts the resize with the corners untouched.
            if (vScaleFactor == null || vScaleFactor == new XVertex3d(1,1,1))
                return;

            // ChangeScale may adjust the factor in place, with isSame passed through, before it is
            // applied.
            ChangeScale(ref vScaleFactor, isSame);

            // Without setCenter, rotation is done about the center of the current Min/Max box;
            // with it, the caller's cx, cy are used.
            if (!setCenter)     //SetCenter 就不會改變中心點了。
            {
                cx = (MinX + MaxX) / 2.0;
                cy = (MinY + MaxY) / 2.0;
            }

            foreach (XVertex3d vt in _bound)
            {
                if (vt != null)
                {
                    // Working in unrotated space lets the scale act along the rectangle's own
                    // sides.
                    XVertex3d newBoundPt = Nan.RotatePoint(vt, cx, cy, -RotateAngle);  //因為要改變中心點，需要先讓物體旋轉 -ROTATE_ANGLE，再做對齊 fix point 與 center point，再做scale，最後再轉 +ROTATE_ANGLE。

                    // Measures the corner from the fixed point, so the fixed point itself does not
                    // move.
                    XVertex3d new_center = newBoundPt - vFixedPt;

                    // With fixed point (0,0) and factor (2,1,1), a corner at (3,4) goes to (6,4).
                    double tmpX = new_center.x * vScaleFactor.x;
                    double tmpY = new_center.y * vScaleFactor.y;
                    double tmpZ = new_center.z * vScaleFactor.z;

                    XVertex3d newVT = new XVertex3d(tmpX, tmpY, tmpZ) + vFixedPt;

                    // Rotating back about the same center restores the original orientation.
                    XVertex3d Fix_newBoundPt = Nan.RotatePoint(newVT, cx, cy, RotateAngle);
                    vt.x = Fix_newBoundPt.x;
                    vt.y = Fix_newBoundPt.y;
                    vt.z = Fix_newBoundPt.z;
                }
            }
            
            //計算物件的範圍。
            CalcRange();

            //重新計算 Width、Height。
            CalcSize();
        }

        /// <summary>
        /// 變更物件的大小。
        /// </summary>
        /// <param name="vBasePoint"></param>
        /// <param name="scaleX"></param>
        /// <param name="scaleY"></param>
        /// <param name="isSameRatio"></param>
        /// <param name="nFlag"></param>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        /// <param name="isInGroup"></param>
        internal override void MoveScale(XVertex3d vBasePoint, double scaleX, double scaleY, bool isSameRatio = false, int nFlag = -1, double dx = 0, double dy = 0, bool isInGroup = false)
        {
            // Inside a group the parent has already decided to scale, so IsScalable is skipped.
            if (!this.IsScalable && !isInGroup)     //如果不是在群組以下才做，IsScalable判斷；如果已經在群組下做，直接忽略。
                return;

            // A factor of 1 on both axes changes nothing, so the corners are left as they are.
            if (vBasePoint == null || (scaleX == 1 && scaleY == 1))       //如果縮放比是 1，不用做下去了。
                return;
            
            //取得縮放比。
            ChangeScale(ref scaleX, ref scaleY, isSameRatio);

            //取得物件的中心點。
            double cx = (MinX + MaxX) / 2.0;
            // The center is taken from the range before scaling, and every corner uses that same
            // center.
            double cy = (MinY + MaxY) / 2.0;
            foreach (XVertex3d vt in _bound)
            {
                if (vt != null)
                {
                    // CalcScalingVertex receives the base point, both factors, the center and the
                    // current angle for each corner.
                    XVertex3d movedPt = Nan.CalcScalingVertex(vt, vBasePoint, scaleX, scaleY, cx, cy, RotateAngle);
                    vt.x = movedPt.x;
                    vt.y = movedPt.y;
                    vt.z = movedPt.z;
                }
            }

            //計算物件的範圍。
            CalcRange();

            //重新計算 Width、Height。
            CalcSize();
        }

        /// <summary>
        /// Group resize in two steps: scale about the base point with isInGroup set, then move so
        /// the center lands on the point the group worked out.
        /// </summary>
        internal override void MoveScaleInGroup(XVertex3d vBasePoint, double scaleX, double scaleY, double changeCx, double changeCy, bool isSameRatio = false)
        {
            MoveScale(vBasePoint, scaleX, scaleY, isSameRatio, -1, 0, 0, true);
            // Must follow the scale, since ChangeCenter measures the center from the corners after
            // scaling.
            ChangeCenter(changeCx, changeCy);
        }

        /// <summary>
        /// Moves the rectangle without resizing it so that the center of its corners' x and y
        /// extents lands on (changeCx, changeCy).
        /// </summary>
        internal override void ChangeCenter(double changeCx, double changeCy)
        {
            //取得物件的中心點。
            double cx = ((from t in this.Bound
                          select t.x).Min() +
                            (from t in this.Bound
                             select t.x).Max()) / 2;

            // Computed from the corners directly rather than the cached range, so it is correct
            // even if the range has not been refreshed.
            double cy = ((from t in this.Bound
                          select t.y).Min() +
                            (from t in this.Bound
                             select t.y).Max()) / 2;

            //計算中心點移動距離。
            double diffX = changeCx - cx;
            // Bounds spanning x 0..4 and y 0..2 have center (2,1); a target of (5,5) gives a move
            // of (3,4).
            double diffY = changeCy - cy;

            //移動物件。
            MoveObject(diffX, diffY, 0, -1);

            //重新計算 Width、Height。
            CalcSize();
        }

        /// <summary>
        /// Group resize driven by linear factors: each axis maps as value times sf1 plus sf0.
        /// </summary>
        internal override void MoveScaleInGroup( double sfx0, double sfx1, double sfy0, double sfy1 )
        {
            double objs_sfx0;
            double objs_sfx1;
            double objs_sfy0;
            double objs_sfy1;
            double obj_changedCx;
            double obj_changedCy;
            // CalcObjectScale turns the group factors into this rectangle's own factors and the
            // center it should have after scaling.
            CalcObjectScale(sfx0, sfx1, sfy0, sfy1, out objs_sfx0, out objs_sfx1, out objs_sfy0, out objs_sfy1, out obj_changedCx, out obj_changedCy);

            // The pre-scale center of the corners is the pivot for undoing rotation in ApplyScale.
            double cx = ((from t in this._bound
                          select t.x).Min() +
                         (from t in this._bound
                          select t.x).Max()) / 2;

            double cy = ((from t in this._bound
                          select t.y).Min() +
                         (from t in this._bound
                          select t.y).Max()) / 2;

            // Passes both centers because un-rotation and re-rotation use different pivots.
            ApplyScale(objs_sfx0, objs_sfx1, objs_sfy0, objs_sfy1, cx, cy, obj_changedCx, obj_changedCy);
        }

        /// <summary>
        /// Each corner is un-rotated about (cx, cy), mapped linearly, then rotated back about the
        /// post-scale center; z is never changed.
        /// </summary>
        internal void ApplyScale(double obj_sfx0, double obj_sfx1, double obj_sfy0, double obj_sfy1, double cx, double cy, double obj_changedCx, double obj_changedCy)
        {
            // The working point is rebuilt for each corner, so vt is written only after every step
            // is done.
            XVertex3d newPt = null;
            foreach (XVertex3d vt in _bound)
            {
                // Angles of 0 and 360 are both treated as unrotated, which skips both rotations.
                if (this.RotateAngle != 0 && this.RotateAngle != 360)
                {
                    newPt = Nan.RotatePoint(vt, cx, cy, -RotateAngle);      //因為要改變中心點，需要先讓物體旋轉 -ROTATE_ANGLE，再做對齊 fix point 與 center point，再做scale，最後再轉 +ROTATE_ANGLE。
                }
                else
                {
                    newPt = new XVertex3d(vt);
                }
                // For x = 2 with obj_sfx1 = 3 and obj_sfx0 = 1, the new x is 7.
                newPt.x = newPt.x * obj_sfx1 + obj_sfx0;
                newPt.y = newPt.y * obj_sfy1 + obj_sfy0;

                if (this.RotateAngle != 0 && this.RotateAngle != 360)
                {
                    // Re-rotation uses the changed center, because after the linear map the old
                    // center no longer lies in the middle.
                    newPt = Nan.RotatePoint(newPt, obj_changedCx, obj_changedCy, RotateAngle);
                }
                // Only x and y are copied back to the stored corner.
                vt.x = newPt.x;
                vt.y = newPt.y;
            }

            //計算物件的範圍。
            CalcRange();

            //重新計算 Width、Height。
            CalcSize();
        }

        /// <summary>
        /// 旋轉物件。
        /// </summary>
        /// <param name="diffAngle"></param>
        internal override void RotateObject(double diffAngle)
        {
            // Relative rotation about the center of the current Min/Max box.
            if (!this.IsRotatable)
                return;

            // IsAvailable decides whether the object is in a state that can be rotated.
            if (!IsAvailable())      //如果物件無效的話，結束函式。
                return;

            //取得物件的中心點 (基於 Default Range 計算出來的)。
            double cx = (MinX + MaxX) / 2.0;
            double cy = (MinY + MaxY) / 2.0;

            // Delegates to the overload below, which repeats both guards.
            RotateObject(diffAngle, cx, cy);
        }

        /// <summary>
        /// Turns each corner by diffAngle about (cx, cy), then adds diffAngle to the stored angle
        /// so corners and angle stay in step.
        /// </summary>
        internal override void RotateObject(double diffAngle, double cx, double cy)
        {
            if (!this.IsRotatable)
                return;

            if (!IsAvailable())      //如果物件無效的話，結束函式。
                return;

            //計算物件旋轉的四個點。
            XVertex3d newPt = null;
            foreach (XVertex3d vt in _bound)
            {
                if (vt != null)
                {
                    // Only x and y are rotated; z is kept.
                    newPt = Nan.RotatePoint(vt, cx, cy, diffAngle);
                    vt.x = newPt.x;
                    vt.y = newPt.y;
                }
            }

            //設定物件旋轉的度數。
            base.SetRotateAngle(this.RotateAngle + diffAngle);

            //重新計算 Default Range。
            CalcRange();
        }

        /// <summary>
        /// 將相對座標依照SlideWin的比例進行轉換。
        /// </summary>
        /// <param name="sfX0"></param>
        /// <param name="sfX1"></param>
        /// <param name="sfY0"></param>
        /// <param name="sfY1"></param>
        internal override void Normalize(double sfX0, double sfX1, double sfY0, double sfY1)
        {
            // The base class rescales the coordinates; the cached Width and Height are then
            // derived again from the new corners.
            base.Normalize(sfX0, sfX1, sfY0, sfY1);
            
            //重新計算 Width、Height。
            CalcSize();
        }

        #region Store Annotation to XML file

        /// <summary>
        /// 產生物件的XML段落。
        /// </summary>
        /// <returns></returns>
        internal override XmlElement GenerateObjXMLElem(XmlDocument doc)
        {
            // With no document to build elements from, no XML is produced.
            if (doc == null)
                return null;

            // The element is named by ToObjectString, which is what LoadObjFromXMLElem checks when
            // reading.
            XmlElement objectElem = doc.CreateElement(ToObjectString());
            // The basic-info attributes go onto the element itself; draw info is added as a child
            // element.
            SetBasicInfoXMLAttribute(objectElem);

            XmlElement basicInfoElem = GenerateDrawInfoXMLElem(doc);
            if (basicInfoElem != null)
                objectElem.AppendChild(basicInfoElem);

            // Reused for each corner's text.
            string strTmp = string.Empty;
            XmlElement boundsElem = doc.CreateElement("Bounds");
            if (boundsElem != null)
            {
                // Children are written in _bound index order 0 to 3, matching the names
                // LoadObjFromXMLElem looks up.
                XmlElement leftTopElem = doc.CreateElement("LeftTop");
                if (leftTopElem != null)
                {
                    // Twelve fixed decimals, comma-separated; the reader must expect this layout,
                    // and the number format is culture-invariant.
                    strTmp = String.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", _bound[0].x, _bound[0].y, _bound[0].z);
                    leftTopElem.InnerText = strTmp;
                    boundsElem.AppendChild(leftTopElem);
                }

                XmlElement rightTopElem = doc.CreateElement("RightTop");
                if (rightTopElem != null)
                {
                    // Each corner uses the same twelve-decimal, culture-invariant x,y,z layout.
                    strTmp = String.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", _bound[1].x, _bound[1].y, _bound[1].z);
                    rightTopElem.InnerText = strTmp;
                    boundsElem.AppendChild(rightTopElem);
                }

                XmlElement rightBottomElem = doc.CreateElement("RightBottom");
                if (rightBottomElem != null)
                {
                    strTmp = String.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", _bound[2].x, _bound[2].y, _bound[2].z);
                    rightBottomElem.InnerText = strTmp;
                    boundsElem.AppendChild(rightBottomElem);
                }

                XmlElement leftBottomElem = doc.CreateElement("LeftBottom");
                if (leftBottomElem != null)
                {
                    strTmp = String.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", _bound[3].x, _bound[3].y, _bound[3].z);
                    leftBottomElem.InnerText = strTmp;
                    boundsElem.AppendChild(leftBottomElem);
                }

                // Bounds is appended after the draw-info child.
                objectElem.AppendChild(boundsElem);
            }

            // The caller decides where the returned element goes in the document.
            return objectElem;
        }

        /// <summary>
        /// 讀取物件的XML段落。
        /// </summary>
        /// <param name="elem"></param>
        /// <returns></returns>
        internal override bool LoadObjFromXMLElem(XmlElement elem)
        {
            // Returns false without touching state for a null element or one with a different
            // name.
            if (elem == null)
                return false;

            if (elem.Name != ToObjectString())
                return false;

            // Attributes first, then draw info, then corners, the same order used by the writer.
            GetBasicInfoXMLAttribute(elem);

            LoadDrawInfoFromXMLElem(elem);
            
            // A missing Bounds element or corner child leaves those corners with their current
            // values.
            XmlElement boundsElem = elem.SelectSingleNode("Bounds") as XmlElement;
            if (boundsElem != null)
            {
                XmlElement leftTopElem = boundsElem.SelectSingleNode("LeftTop") as XmlElement;
                if (leftTopElem != null)
                {
                    // Values are parsed straight into the existing corner objects, so _bound[0] to
                    // _bound[3] must already exist.
                    Nan.GetPosFromString(leftTopElem.InnerText, ref _bound[0].x, ref _bound[0].y, ref _bound[0].z);
                }

                XmlElement rightTopElem = boundsElem.SelectSingleNode("RightTop") as XmlElement;
                if (rightTopElem != null)
                {
                    Nan.GetPosFromString(rightTopElem.InnerText, ref _bound[1].x, ref _bound[1].y, ref _bound[1].z);
                }

                XmlElement rightBottomElem = boundsElem.SelectSingleNode("RightBottom") as XmlElement;
                if (rightBottomElem != null)
                {
                    Nan.GetPosFromString(rightBottomElem.InnerText, ref _bound[2].x, ref _bound[2].y, ref _bound[2].z);
                }

                XmlElement leftBottomElem = boundsElem.SelectSingleNode("LeftBottom") as XmlElement;
                if (leftBottomElem != null)
                {
                    Nan.GetPosFromString(leftBottomElem.InnerText, ref _bound[3].x, ref _bound[3].y, ref _bound[3].z);
                }
            }
            
            //重新計算 Width、Height。
            CalcSize();

            // Only the null and name checks can return false; the corner data itself is not
            // validated.
            return true;
        }
        
        #endregion Store Annotation to XML file

    }
}
