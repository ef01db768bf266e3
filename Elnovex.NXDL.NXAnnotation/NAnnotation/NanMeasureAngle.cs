using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using Elnovex.NXDL.NCC;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    /// <summary>
    /// 각도 측정 주석
    /// </summary>
    public class NanMeasureAngle : NanObj
    {
        /// <summary>
        /// 각도 <br/>
        /// The angle
        /// </summary>
        public double Angle { get; internal set; } = 0;

        /// <summary>
        /// 끝 화살표 도형 타입 <br/>
        /// The end shape type
        /// </summary>
        public eShapeType EndShapeID { get; internal set; } = eShapeType.Triangle;

        /// <summary>
        /// 끝 화살표 도형 비율 <br/>
        /// The end shape ratio
        /// </summary>
        public double EndShapeRatio { get; internal set; } = 3;

        /// <summary>
        /// 공간 좌표계 정보 <br/>
        /// Spatial Reference
        /// </summary>
        public XSpatialReference SR = new XSpatialReference();

        internal NanLine NStartLine = new NanLine();

        internal NanLine NEndLine = new NanLine();

        internal NanPolyline NPolyline = new NanPolyline();

        internal NanFigureText NText = new NanFigureText(eFigureTextType.Rect);

        private bool _disposed = false;

        /// <summary>
        /// 생성자
        /// </summary>
        public NanMeasureAngle()
        {
            _type = eAnnType.MeasureAngle;
            _name = "MeasureAngle";
            SR.CoordType = eCoordType.Planar;
            NStartLine.StartShapeID = eShapeType.Null;
            NEndLine.StartShapeID = eShapeType.Null;

            // 기본 초기화
            SetLineColor(Colors.Yellow);
            SetLineStyle(eLineStyle.Solid);
            SetLineThick(1);
            SetEndShapeType(eShapeType.Triangle);
            SetEndShapeRatio(3);
            NPolyline.SetRotatable(false);

            NText.IsMeasureText = true;
            NText.Name = "MeasureText";
            NText.SetRotatable(false);
            NText.ParentObj = this;
            NText.SetScalable(false);
            NText.IsEditable = false;
            NText.SetLineColor(Colors.Yellow);
            NText.SetLineThick(1);
            NText.SetLineStyle(eLineStyle.Solid);
            NText.SetForeColor(Colors.White);
            NText.SetFillStyle(eFillStyle.Solid);
            NText.SetSelectionFontSize(10, 10, 1);
            NText.SetSelectionFontFamily(new FontFamily("궁서"));
            NText.SetSelectionFontSolidColor(Colors.Blue);
            NText.SetSelectionHAlignment(TextAlignment.Center);

            SetRotatable(false);
            SetScalable(false);
        }

        /// <summary>
        /// Dispose
        /// </summary>
        /// <param name="disposing">관리형 자원 해제</param>
        protected override void Dispose(bool disposing)
        {
            // Only a flag is kept here; the child objects are not disposed.
            if (!_disposed)
            {
                _disposed = true;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// 객체 복사<br/>
        /// create clone instance
        /// </summary>
        /// <returns>복사된 객체</returns>
        protected override NanObj CreateClone()
        {
            return new NanMeasureAngle();
        }

        /// <summary>
        /// Applies the action to the label, the two lines and the arc, in that order; a null action
        /// does nothing.
        /// </summary>
        internal void SetAllObjProperties(Action<NanObj> action)
        {
            if (action == null)
            {
                return;
            }

            action(NText);
            action(NStartLine);
            action(NEndLine);
            action(NPolyline);
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns>객체 복제 개체</returns>
        public override object Clone()
        {
            NanMeasureAngle anno = (NanMeasureAngle)base.Clone();
            anno.NStartLine = (NanLine)this.NStartLine.Clone();
            anno.NEndLine = (NanLine)this.NEndLine.Clone();
            anno.NPolyline = (NanPolyline)this.NPolyline.Clone();
            anno.NText = (NanFigureText)this.NText.Clone();
            // The cloned text still points to the source object as its parent after Clone, so the
            // parent is pointed at the new copy here.
            anno.NText.ParentObj = anno;

            anno.Angle = this.Angle;
            anno.EndShapeID = this.EndShapeID;
            anno.EndShapeRatio = this.EndShapeRatio;
            // Angle is copied above but is recomputed by SetVertices whenever both arms have
            // nonzero length.
            anno.SR = this.SR.Clone();

            // The clone's label, arc and range are rebuilt from its own copied lines.
            // ChangeTextPosition(true) also moves the cloned label back to its default spot.
            anno.SetVertices(anno.NStartLine.GetEndVertex(), anno.NStartLine.GetStartVertex(), anno.NEndLine.GetEndVertex());

            return anno;
        }

        /// <summary>
        /// 주석 객체 변 굵기를 설정, default(defaultSize): 10p<br/>
        /// In Global Unit, Set line thickness in objects.<br/>
        /// The default(defaultSize) is 10p.
        /// </summary>
        /// <param name="useSizeUnit">객체 크기 단위 사용 여부</param>
        /// <param name="defaultSize">객체 기본 크기 (단위: 픽셀)</param>
        /// <param name="wpy">영상 픽셀 해상도</param>
        public override void SetThickUnit(bool useSizeUnit, double defaultSize, double wpy)
        {
            base.SetThickUnit(useSizeUnit, defaultSize, wpy);
            NText.SetThickUnit(useSizeUnit, defaultSize, wpy);
            NStartLine.SetThickUnit(useSizeUnit, defaultSize, wpy);
            NEndLine.SetThickUnit(useSizeUnit, defaultSize, wpy);
            NPolyline.SetThickUnit(useSizeUnit, defaultSize, wpy);
        }

        /// <summary>
        /// 주석 객체 텍스트 간격을 설정, default(defaultTextSizeUnit): 5p<br/>
        /// In Global Unit, Set text interval in objects.<br/>
        /// The default(defaultTextSizeUnit) is 5p.
        /// </summary>
        /// <param name="useSizeUnit">객체 크기 단위 사용 여부</param>
        /// <param name="defaultTextSizeUnit">객체 텍스트 기본 간격 (단위: 픽셀)</param>
        /// <param name="wpy">영상 픽셀 해상도</param>
        public virtual void SetTextSizeUnit(bool useSizeUnit, double defaultTextSizeUnit, double wpy)
        {
            NText.SetTextSizeUnit(useSizeUnit, defaultTextSizeUnit, wpy);
        }

        /// <summary>
        /// 텍스트 색 설정 및 연동 처리
        /// </summary>
        /// <param name="br">색</param>
        public override void SetTextColor(Color br)
        {
            base.SetTextColor(br);
            NText.SetTextColor(br);
        }

        /// <summary>
        /// 라인 색 설정 및 연동 처리
        /// </summary>
        /// <param name="br">색</param>
        public override void SetLineColor(Color br)
        {
            base.SetLineColor(br);
            NStartLine.SetLineColor(br);
            NEndLine.SetLineColor(br);
            NPolyline.SetLineColor(br);
        }

        /// <summary>
        /// 라인 스타일 설정
        /// </summary>
        /// <param name="ls">라인 스타일</param>
        /// <param name="userDashStyle">사용자 지정 라인 스타일 (ls == eLineStyle.UserDash일 때만 유효)</param>
        public override void SetLineStyle(eLineStyle ls, DoubleCollection userDashStyle = null)
        {
            base.SetLineStyle(ls, userDashStyle);
            NStartLine.SetLineStyle(ls, userDashStyle);
            NEndLine.SetLineStyle(ls, userDashStyle);
            NPolyline.SetLineStyle(ls, userDashStyle);
        }

        /// <summary>
        /// 라인 굵기 설정
        /// </summary>
        /// <param name="thick">굵기 (단위: 픽셀)</param>
        public override void SetLineThick(double thick)
        {
            base.SetLineThick(thick);
            NStartLine.SetLineThick(thick);
            NEndLine.SetLineThick(thick);
            NPolyline.SetLineThick(thick);
        }

        /// <summary>
        /// 끝 화살표 타입 설정
        /// </summary>
        /// <param name="type">화살표 타입</param>
        public void SetEndShapeType(eShapeType type)
        {
            EndShapeID = type;
            NStartLine.EndShapeID = type;
            NEndLine.EndShapeID = type;
        }

        /// <summary>
        /// 끝 화살표 비율 설정
        /// </summary>
        /// <param name="ratio">비율</param>
        public void SetEndShapeRatio(double ratio)
        {
            EndShapeRatio = ratio;
            NStartLine.EndShapeRatio = ratio;
            NEndLine.EndShapeRatio = ratio;
        }

        /// <summary>
        /// 각도 주석의 기준 점 설정
        /// </summary>
        /// <param name="vtStart">시작 점</param>
        /// <param name="vtCenter">중심 점</param>
        /// <param name="vtEnd">종료 점</param>
        public void SetVertices(XVertex3d vtStart, XVertex3d vtCenter, XVertex3d vtEnd)
        {
            // If any point is null, nothing changes, including the angle, label and range.
            if (vtStart == null || vtCenter == null || vtEnd == null)
            {
                return;
            }
            // Both lines start at the shared vertex and end at their own outer point. Only the end
            // shape carries an arrow, because the constructor sets both start shapes to Null.
            // GetVertices relies on this order when it reads the points back.
            NStartLine.SetStartVertex(vtCenter);
            NStartLine.SetEndVertex(vtStart);
            NEndLine.SetStartVertex(vtCenter);
            NEndLine.SetEndVertex(vtEnd);

            // The label and arc are recomputed before CalcRange, because CalcRange includes the
            // label's bounds in the overall range.
            ChangeTextPosition(true);

            CalcRange();
        }

        /// <summary>
        /// 각도 주석의 기준 점 읽기
        /// </summary>
        /// <param name="vtStart">시작 점</param>
        /// <param name="vtCenter">중심 점</param>
        /// <param name="vtEnd">종료 점</param>
        public void GetVertices(ref XVertex3d vtStart, ref XVertex3d vtCenter, ref XVertex3d vtEnd)
        {
            vtStart = NStartLine.GetEndVertex();
            vtCenter = NStartLine.GetStartVertex();
            vtEnd = NEndLine.GetEndVertex();
        }

        /// <summary>
        /// 뷰(캔버스) 구성 하위 주석 객체 이동 처리, 사용자 명령 처리
        /// </summary>
        /// <param name="dx">X 방향 이동량</param>
        /// <param name="dy">Y 방향 이동량</param>
        /// <param name="dz">Z 방향 이동량</param>
        /// <param name="hitIndex">객체 인덱스</param>
        internal override void MoveObject(double dx, double dy, double dz = 0, int hitIndex = -1)
        {
            // A move along z alone is ignored because dx and dy are both zero.
            if (dx == 0 && dy == 0)
            {
                return;
            }

            NStartLine.MoveObject(dx, dy, dz, -1);
            NEndLine.MoveObject(dx, dy, dz, -1);
            NPolyline.MoveObject(dx, dy, dz, -1);
            NText.MoveObject(dx, dy, dz, -1);

            CalcRange();
        }

        /// <summary>
        ///  뷰(캔버스) 구성 하위 주석 객체 정점 이동 처리, 사용자 명령 처리
        /// </summary>
        /// <param name="nIndex">객체 정점 번호</param>
        /// <param name="dx">X 방향 이동량</param>
        /// <param name="dy">Y 방향 이동량</param>
        /// <param name="dz">Z 방향 이동량</param>
        /// <returns>이동한 정점</returns>
        internal override XVertex3d MoveVertex(int nIndex, double dx, double dy, double dz = 0)
        {
            XVertex3d moveVertex = null;
            if (nIndex == 0)
            {
                // Index 0 is the start point, which is the end vertex (1) of NStartLine. Index 1
                // is the shared vertex, so it is moved on both lines to keep them joined. Index 2
                // is the end point. Any other index moves nothing and returns null.
                NStartLine.MoveVertex(1, dx, dy, dz);
                moveVertex = NStartLine.GetEndVertex();
            }
            else if (nIndex == 1)
            {
                NStartLine.MoveVertex(0, dx, dy, dz);
                NEndLine.MoveVertex(0, dx, dy, dz);
                moveVertex = NStartLine.GetStartVertex();
            }
            else if (nIndex == 2)
            {
                NEndLine.MoveVertex(1, dx, dy, dz);
                moveVertex = NEndLine.GetEndVertex();
            }

            CalcRange();
            // False keeps any label position the user has set while the angle text and arc follow
            // the new vertex.
            ChangeTextPosition(false);
            return moveVertex;
        }

        /// <summary>
        /// 뷰(캔버스) 내 객체 그룹의 하위 주석 객체 화면 좌표계 스케일 변경
        /// </summary>
        /// <param name="vBasePoint">그룹 객체의 크기 조정 기준 점</param>
        /// <param name="scaleX">가로 확대/축소 비율</param>
        /// <param name="scaleY">세로 확대/축소 비율</param>
        /// <param name="changeCx">가로 이동량</param>
        /// <param name="changeCy">세로 이동량</param>
        /// <param name="isSameRatio">등비 처리 여부</param>
        internal override void MoveScaleInGroup(XVertex3d vBasePoint,
            double scaleX, double scaleY, double changeCx, double changeCy, bool isSameRatio = false)
        {
            if (vBasePoint == null || (scaleX == 1 && scaleY == 1))
            {
                return;
            }

            // ChangeScale can adjust scaleX and scaleY before they are used, for example when
            // isSameRatio asks for equal scaling.
            this.ChangeScale(ref scaleX, ref scaleY, isSameRatio);

            // 인접 객체 이동에 기준이 되는 객체의 Lines 영역 중심 점
            double centerX = (Bound.Min(t => t.x) + Bound.Max(t => t.x)) / 2d;
            double centerY = (Bound.Min(t => t.y) + Bound.Max(t => t.y)) / 2d;

            XVertex3d vStart = null;
            XVertex3d vCenter = null;
            XVertex3d vEnd = null;
            this.GetVertices(ref vStart, ref vCenter, ref vEnd);
            vStart = Nan.CalcScalingVertex(vStart, vBasePoint, scaleX, scaleY, centerX, centerY, this.RotateAngle);
            vCenter = Nan.CalcScalingVertex(vCenter, vBasePoint, scaleX, scaleY, centerX, centerY, this.RotateAngle);
            vEnd = Nan.CalcScalingVertex(vEnd, vBasePoint, scaleX, scaleY, centerX, centerY, this.RotateAngle);

            // 객체 회전 적용 x, y 최소/최대 범위 구하기
            double minx, miny, maxx, maxy;
            minx = vStart.x < vCenter.x ? vStart.x : vCenter.x;
            miny = vStart.y < vCenter.y ? vStart.y : vCenter.y;
            maxx = vStart.x > vCenter.x ? vStart.x : vCenter.x;
            maxy = vStart.y > vCenter.y ? vStart.y : vCenter.y;
            minx = minx < vEnd.x ? minx : vEnd.x;
            miny = miny < vEnd.y ? miny : vEnd.y;
            maxx = maxx > vEnd.x ? maxx : vEnd.x;
            maxy = maxy > vEnd.y ? maxy : vEnd.y;

            // 객체 회전 적용 x, y 가운데 좌표
            centerX = (minx + maxx) / 2d;
            centerY = (miny + maxy) / 2d;

            // 이동 범위 구하기
            double moveX = changeCx - centerX;
            double moveY = changeCy - centerY;

            vStart.x = vStart.x + moveX;
            vStart.y = vStart.y + moveY;

            vCenter.x = vCenter.x + moveX;
            vCenter.y = vCenter.y + moveY;

            vEnd.x = vEnd.x + moveX;
            vEnd.y = vEnd.y + moveY;

            this.SetVertices(vStart, vCenter, vEnd);
        }

        /// <summary>
        /// 사용자 스크립트 기반 이동처리, 문서 내 객체 변경 처리
        /// </summary>
        /// <param name="sfx0">전체 문서 객체 좌표 이동 비율 x[0]</param>
        /// <param name="sfx1">전체 문서 객체 좌표 확대/축소 비율 x[1]</param>
        /// <param name="sfy0">전체 문서 객체 좌표 이동 비율 y[0]</param>
        /// <param name="sfy1">전체 문서 객체 좌표 확대/축소 비율 y[1]</param>
        internal override void MoveScaleInGroup(double sfx0, double sfx1, double sfy0, double sfy1)
        {
            // 인접 객체 이동
            this.CalcObjectScale(sfx0, sfx1, sfy0, sfy1,
                out double scaleX0, out double scaleX1, out double scaleY0, out double scaleY1,
                out double scaleX, out double scaleY);

            // Only the two lines are rescaled here; ChangeTextPosition then rebuilds the arc and,
            // with true, resets the label from the new vertices.
            this.NStartLine.ApplyScale(scaleX0, scaleX1, scaleY0, scaleY1);
            this.NEndLine.ApplyScale(scaleX0, scaleX1, scaleY0, scaleY1);
            this.CalcRange();
            this.ChangeTextPosition(true);
        }

        /// <summary>
        /// 히트 테스트
        /// </summary>
        /// <param name="vt">뷰(캔버스) 기준 대상 좌표</param>
        /// <param name="wpp">뷰(캔버스) 픽셀 당 문서 픽셀</param>
        /// <param name="hit">검출 객체 및 핸들 정보</param>
        /// <returns>검출된 주석 객체 자신 또는 하위 주석 객체(Text)</returns>
        internal override NanObj HitTest(XVertex3d vt, double wpp, ref XHitFlag hit)
        {
            if (this.Hide)
            {
                hit.Flag = eHitFlag.None;
                hit.Index = -1;
                return null;
            }

            // The tolerance is 4 view pixels converted to document units. aperture2 widens it by
            // half the drawn line width, so thick lines can be hit along their full width.
            double aperture = wpp * Nan.XVCOBJ_HITTEST_WIDTH; // 히트 테스트 거리 지정
            double aperture2 = aperture + (this.ThickUnit * (this.LineThick * 0.5));

            // 자신 및 각각의 하위 구성 대상 객체를 대상으로 히트 테스트를 수행
            if (vt.x < MinX - aperture2
                || vt.x > MaxX + aperture2
                || vt.y < MinY - aperture2
                || vt.y > MaxY + aperture2)
            {
                hit.Flag = eHitFlag.None;
                hit.Index = -1;
                return null;
            }

            // The label is tested first, so a click on the label returns NText rather than this
            // object.
            NText.HitTest(vt, wpp, ref hit);
            if (hit.Flag != eHitFlag.None)
            {
                return NText;
            }

            XVertex3d[] vertices = new XVertex3d[3];
            for (int i = 0; i < vertices.Length; ++i)
            {
                vertices[i] = null;
            }

            this.GetVertices(ref vertices[0], ref vertices[1], ref vertices[2]);

            // The three points are tested as an open path, start → vertex → end. Only a hit on the
            // body or boundary counts.
            hit = Nan.IsPtOnPoly(vt, vertices, aperture, aperture2, false, false);
            if (hit.Flag == eHitFlag.Body || hit.Flag == eHitFlag.Boundary)
            {
                return this;
            }

            hit = Nan.IsPtOnPoly(vt, NPolyline.Vertices, aperture, aperture2, true, false);
            if (hit.Flag == eHitFlag.Body || hit.Flag == eHitFlag.Boundary)
            {
                // A hit inside the arc fan is reported as Polygon with no vertex index, so it is
                // not mistaken for a handle.
                hit.Flag = eHitFlag.Polygon;
                hit.Index = -1;
                return this;
            }

            return null;
        }

        private void CalcBound()
        {
            double minx, miny;
            minx = miny = double.MaxValue;

            double maxx, maxy;
            maxx = maxy = double.MaxValue;

            NText.CalcRange();

            NStartLine.CalcRange();
            NEndLine.CalcRange();
            NPolyline.CalcRange();

            XVertex3d vtStart = null;
            XVertex3d vtCenter = null;
            XVertex3d vtEnd = null;
            this.GetVertices(ref vtStart, ref vtCenter, ref vtEnd);
            if (vtStart == null || vtCenter == null || vtEnd == null)
            {
                return;
            }

            minx = vtStart.x < vtEnd.x ? vtStart.x : vtEnd.x;
            miny = vtStart.y < vtEnd.y ? vtStart.y : vtEnd.y;
            maxx = vtStart.x > vtEnd.x ? vtStart.x : vtEnd.x;
            maxy = vtStart.y > vtEnd.y ? vtStart.y : vtEnd.y;

            minx = minx < vtCenter.x ? minx : vtCenter.x;
            miny = miny < vtCenter.y ? miny : vtCenter.y;
            maxx = maxx > vtCenter.x ? maxx : vtCenter.x;
            maxy = maxy > vtCenter.y ? maxy : vtCenter.y;

            // Bound corners run clockwise from the top-left: (minx,maxy), (maxx,maxy),
            // (maxx,miny), (minx,miny). Unlike CalcRange, the bound covers only the three points
            // and not the label.
            this._bound[0].x = minx;
            this._bound[0].y = maxy;
            this._bound[0].z = 0;
            this._bound[1].x = maxx;
            this._bound[1].y = maxy;
            this._bound[1].z = 0;
            this._bound[2].x = maxx;
            this._bound[2].y = miny;
            this._bound[2].z = 0;
            this._bound[3].x = minx;
            this._bound[3].y = miny;
            this._bound[3].z = 0;
        }

        /// <summary>
        /// 최소X, 최대X, 최소Z, 최대Z, 객체 영역 계산<br/>
        /// Calculate minimum X, maximum X, minimum Z, maximum Z, object region.
        /// </summary>
        public override void CalcRange()
        {
            XVertex3d vtStart, vtCenter, vtEnd;
            double maxNum;
            // If any vertex is missing, the range is left at MaxValue/MinValue, meaning empty, and
            // CalcBound is skipped.
            MinY = MinZ = MinX = maxNum = double.MaxValue;
            MaxY = MaxZ = MaxX = double.MinValue;

            NText.CalcRange();

            NStartLine.CalcRange();
            NEndLine.CalcRange();
            NPolyline.CalcRange();

            vtStart = vtCenter = vtEnd = null;
            GetVertices(ref vtStart, ref vtCenter, ref vtEnd);
            if (vtStart == null || vtCenter == null || vtEnd == null)
            {
                return;
            }

            MinX = vtStart.x < vtEnd.x ? vtStart.x : vtEnd.x;
            MinY = vtStart.y < vtEnd.y ? vtStart.y : vtEnd.y;
            MinZ = vtStart.z < vtEnd.z ? vtStart.z : vtEnd.z;

            MaxX = vtStart.x > vtEnd.x ? vtStart.x : vtEnd.x;
            MaxY = vtStart.y > vtEnd.y ? vtStart.y : vtEnd.y;
            MaxZ = vtStart.z > vtEnd.z ? vtStart.z : vtEnd.z;

            MinX = MinX < vtCenter.x ? MinX : vtCenter.x;
            MinY = MinY < vtCenter.y ? MinY : vtCenter.y;
            MinZ = MinZ < vtCenter.z ? MinZ : vtCenter.z;
            MaxX = MaxX > vtCenter.x ? MaxX : vtCenter.x;
            MaxY = MaxY > vtCenter.y ? MaxY : vtCenter.y;
            MaxZ = MaxZ > vtCenter.z ? MaxZ : vtCenter.z;

            // The range covers the label box as well as the three points, so the label can be hit
            // and can extend outside the lines.
            MinX = MinX < NText.MinX ? MinX : NText.MinX;
            MinY = MinY < NText.MinY ? MinY : NText.MinY;
            MinZ = MinZ < NText.MinZ ? MinZ : NText.MinZ;
            MaxX = MaxX > NText.MaxX ? MaxX : NText.MaxX;
            MaxY = MaxY > NText.MaxY ? MaxY : NText.MaxY;
            MaxZ = MaxZ > NText.MaxZ ? MaxZ : NText.MaxZ;

            CalcBound();
        }

        /// <summary>
        /// 텍스트의 위치 변경 정의
        /// </summary>
        /// <param name="bResetTextPos">텍스트 위치 사이즈 재설정 필요 시 true</param>
        public void ChangeTextPosition(bool bResetTextPos = true)
        {
            XVertex3d vtStart, vtCenter, vtEnd;
            vtStart = vtCenter = vtEnd = null;
            GetVertices(ref vtStart, ref vtCenter, ref vtEnd);
            if (vtStart == null || vtCenter == null || vtEnd == null)
            {
                return;
            }
            // A zero-length arm has no direction, so the angle, label and arc keep their previous
            // values instead of being computed from Atan2(0, 0).
            if ((vtStart.x == vtCenter.x && vtStart.y == vtCenter.y && vtStart.z == vtCenter.z)
                || (vtEnd.x == vtCenter.x && vtEnd.y == vtCenter.y && vtEnd.z == vtCenter.z))
            {
                return;
            }

            this.Angle = 0;
            string angle = string.Empty;
            double a0 = 0, a1 = 0, da = 0;
            // a0 is the direction from the vertex to the start point and a1 the direction to the
            // end point, both in radians within -π..π as returned by Atan2.
            a0 = Math.Atan2(vtStart.y - vtCenter.y, vtStart.x - vtCenter.x);
            a1 = Math.Atan2(vtEnd.y - vtCenter.y, vtEnd.x - vtCenter.x);
            // The angle is measured from the end arm to the start arm counter-clockwise, so
            // swapping the start and end points gives 360 minus the value rather than the same
            // value.
            da = a0 - a1;

            // The raw difference lies in -2π..2π; adding 2π to a negative value brings it into
            // 0..2π. For example, a0 = 0 and a1 = π/2 give da = -π/2, which becomes 3π/2, so the
            // label reads "270.0°".
            if (da < 0)
            {
                da += 2 * Math.PI;
            }
            // Since a0 - a1 never exceeds 2π, this branch only guards against the upper end of the
            // range; a difference of exactly 2π is left as it is.
            if (da > 2 * Math.PI)
            {
                da -= 2 * Math.PI;
            }
            this.Angle = da * 180.0 / Math.PI;
            angle = string.Format("{0:f1}°", da * 180.0 / Math.PI);
            NText.SetText(angle);
            XVertex3d vv = vtStart - vtCenter;
            // The label is anchored along the bisector of a0 and a1 at one fifth of the start
            // arm's length. The plain average of a0 and a1 can land on the opposite bisector when
            // the two directions straddle ±π, and only the start arm's length is used, so the end
            // arm's length has no effect.
            var mx = vtCenter.x + vv.Length / 5 * Math.Cos((a0 + a1) / 2);
            var my = vtCenter.y + vv.Length / 5 * Math.Sin((a0 + a1) / 2);

            // 텍스트 x, y의 크기 조정 처리 후 처리, 사용자에 의한 텍스트 조작이 발생한 상황인지 파악
            if (bResetTextPos)
            {
                double cx, cy;
                cx = cy = 0.0;
                NText.GetTextCtrlAutoSize(ref cx, ref cy, -1);
                // The auto-size width from the text control is converted into figure width, and
                // both sizes are then multiplied by WPP, so the label box is sized in the same
                // units as the vertices.
                cx = NText.GetFigureWidthByRichTextBoxWidth(cx);
                cx *= NText.WPP;
                cy *= NText.WPP;
                var px = mx + cx;
                var py = my + cy;

                NText.Set(mx, my, 0, px, py, 0);
            }
            // The arc radius is one seventh of the start arm's length, which is smaller than the
            // label distance of one fifth, so the arc lies between the vertex and the label.
            double length = vv.Length / 7;

            // The arc is built from one-degree steps starting at a1. Taking the whole-degree angle
            // minus 2 for the segment count and looping up to segment - 1 leaves room for the two
            // exact end points added before and after the loop. For angles below about 4°, the
            // loop adds no points, so the arc is only the two end points.
            int segment = (int)this.Angle - 2;
            // A separate copy of the vertex is added to the polyline, so the arc never shares a
            // vertex object with NStartLine or NEndLine.
            var vtCenter1 = new XVertex3d(vtCenter.x, vtCenter.y, vtCenter.z);
            // The polyline is rebuilt from scratch on every call, as a closed fan running vertex →
            // point on the end arm → arc points → point on the start arm → vertex. HitTest treats
            // it as a polygon for this reason.
            NPolyline.RemoveVertexAll();
            NPolyline.AddVertex(vtCenter1);
            NPolyline.AddVertex(vtCenter1.x + Math.Cos(a1) * length, vtCenter1.y + Math.Sin(a1) * length, vtCenter1.z);
            double aa0 = a1;

            for (int i = 1; i < segment - 1; i++)
            {
                aa0 += (2 * Math.PI / 360);
                NPolyline.AddVertex(vtCenter1.x + Math.Cos(aa0) * length, vtCenter1.y + Math.Sin(aa0) * length, vtCenter1.z);
            }

            NPolyline.AddVertex(vtCenter1.x + Math.Cos(a0) * length, vtCenter1.y + Math.Sin(a0) * length, vtCenter1.z);
            NPolyline.AddVertex(vtCenter1);
        }

        /// <summary>
        /// 영상 정규화를 처리. 정의된 배율과 위치로 영역과 정점의 위치를 변형 처리<br/>
        /// Performs typical image normalization. Transform the position of the area and vertex in the defined scale and position.
        /// </summary>
        /// <param name="sfX0">변경 사항이 적용된 X 정보 좌표, 상수</param>
        /// <param name="sfX1">변경 사항이 적용된 X 정보 좌표, 배율</param>
        /// <param name="sfY0">변경 사항이 적용된 Y 정보 좌표, 상수</param>
        /// <param name="sfY1">변경 사항이 적용된 Y 정보 좌표, 배율</param>
        internal override void Normalize(double sfX0, double sfX1, double sfY0, double sfY1)
        {
            base.Normalize(sfX0, sfX1, sfY0, sfY1);

            XVertex3d vtStart = null;
            XVertex3d vtCenter = null;
            XVertex3d vtEnd = null;
            this.GetVertices(ref vtStart, ref vtCenter, ref vtEnd);
            if (vtStart == null || vtCenter == null || vtEnd == null)
            {
                return;
            }

            // This applies the linear mapping x' = x·sfX1 + sfX0 (and the same for y), while z is
            // left unchanged. For example, with sfX1 = 2 and sfX0 = 10, x = 5 becomes 20.
            vtStart.x = vtStart.x * sfX1 + sfX0;
            vtStart.y = vtStart.y * sfY1 + sfY0;

            vtCenter.x = vtCenter.x * sfX1 + sfX0;
            vtCenter.y = vtCenter.y * sfY1 + sfY0;

            vtEnd.x = vtEnd.x * sfX1 + sfX0;
            vtEnd.y = vtEnd.y * sfY1 + sfY0;

            this.SetVertices(vtStart, vtCenter, vtEnd);

            // The label's WPP is scaled by the x factor, so the label size computed in
            // ChangeTextPosition(true) stays consistent with the new coordinates.
            this.NText.WPP *= sfX1;
            this.ChangeTextPosition(true);
        }

        internal void ReCalcMeasureTextBoundAfterNormalize(double wpy, double sfX0, double sfX1, double sfY0, double sfY1)
        {
            this.NText.ReCalcAutoSizeTextBoundAfterNormalize(wpy, sfX0, sfX1, sfY0, sfY1);
        }

        /// <summary>
        /// 사용된 리소스 주소 리턴
        /// </summary>
        /// <param name="resList">리스트</param>
        internal override void GetResources(ref List<string> resList)
        {
            this.NText.GetResources(ref resList);
        }

        /// <summary>
        /// 자신의 객체 타입 리턴
        /// </summary>
        /// <returns>객체 타입</returns>
        public static string ToObjectString()
        {
            return "NanMeasureAngle";
        }

        /// <summary>
        /// 자신의 그리기 정보 속성 집중된 XML 요소 생성<br/>
        /// Create XML element concentrated in draw information property of itself.
        /// </summary>
        /// <param name="doc">대상 XML Document</param>
        /// <returns>XML 요소</returns>
        protected internal override XmlElement GenerateDrawInfoXMLElem(XmlDocument doc)
        {
            XmlElement elem = base.GenerateDrawInfoXMLElem(doc);
            if (elem is null)
            {
                return elem;
            }

            String str = String.Empty;

            XmlElement item = doc.CreateElement("EndShape");
            if (item != null)
            {
                str = EndShapeID.ToString();
                item.InnerText = str;
                elem.AppendChild(item);
            }

            item = doc.CreateElement("EndShapeRatio");
            if (item != null)
            {
                item.InnerText = EndShapeRatio.ToString();
                elem.AppendChild(item);
            }

            return elem;
        }

        /// <summary>
        /// 자신의 그리기 정보 속성 집중된 XML 요소에서 정보 습득<br/>
        /// Take information from XML elements concentrated in draw information attribute of itself.
        /// </summary>
        /// <param name="elem">XML 요소</param>
        /// <returns>성공여부</returns>
        protected internal override bool LoadDrawInfoFromXMLElem(XmlElement elem)
        {
            if (elem is null)
            {
                return false;
            }

            if (elem.Name != "DrawProperties")
            {
                elem = elem.SelectSingleNode("DrawProperties") as XmlElement;
                if (elem is null)
                {
                    return false;
                }
            }

            base.LoadDrawInfoFromXMLElem(elem);

            string str = String.Empty;

            XmlElement item = elem.SelectSingleNode("EndShape") as XmlElement;
            if (item != null)
            {
                str = item.InnerText;
                // Enum.Parse throws on text that is not a member name of eShapeType. A ratio that
                // cannot be read falls back to 3.
                EndShapeID = (eShapeType)System.Enum.Parse(typeof(eShapeType), str);
            }

            item = elem.SelectSingleNode("EndShapeRatio") as XmlElement;
            if (item != null)
            {
                str = item.InnerText;
                if (double.TryParse(str, out double temp))
                {
                    EndShapeRatio = temp;
                }
                else
                {
                    EndShapeRatio = 3;
                }
            }

            // The loaded line style is pushed down to both lines and the arc, because the base
            // class only stores these values on this object.
            SetLineColor(LineColor);
            SetLineStyle(LineStyle);
            SetLineThick(LineThick);
            SetEndShapeType(EndShapeID);
            SetEndShapeRatio(EndShapeRatio);

            // The stored ThickUnit is applied to the child lines as a pixel size with a resolution
            // of 1.
            NStartLine.SetThickUnit(true, ThickUnit, 1);
            NEndLine.SetThickUnit(true, ThickUnit, 1);
            NPolyline.SetThickUnit(true, ThickUnit, 1);

            return true;
        }

        /// <summary>
        /// 자신의 정보를 포함한 XML 요소 생성<br/>
        /// Creates an XML element that contains information about itself.
        /// </summary>
        /// <param name="doc">대상 XML Document</param>
        /// <returns>XML 요소</returns>
        internal override XmlElement GenerateObjXMLElem(XmlDocument doc)
        {
            if (doc is null) return null;

            XmlElement root = doc.CreateElement(ToObjectString());
            SetBasicInfoXMLAttribute(root);

            // Draw Property
            XmlElement item = GenerateDrawInfoXMLElem(doc);
            if (item != null)
            {
                root.AppendChild(item);
            }

            string str = string.Empty;

            item = doc.CreateElement("ObjectProjectionWKT");
            if (item != null)
            {
                string tmpWKT = "";
                SR.exportToWkt(ref tmpWKT);
                item.InnerText = tmpWKT;
                root.AppendChild(item);
            }

            XmlElement itemArray = doc.CreateElement("Vertices");
            if (itemArray != null)
            {
                // 맵 좌표계
                XVertex3d[] vertices = new XVertex3d[3];
                for (int i = 0; i < vertices.Length; ++i)
                {
                    vertices[i] = null;
                }
                this.GetVertices(ref vertices[0], ref vertices[1], ref vertices[2]);

                for (int i = 0; i < vertices.Length; ++i)
                {
                    item = doc.CreateElement("Vertex");
                    if (item != null)
                    {
                        // Each vertex is written as "x,y,z" with 12 decimals, in start, vertex,
                        // end order; the load routine reads them back in that order.
                        str = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", vertices[i].x, vertices[i].y, vertices[i].z);
                        item.InnerText = str;
                        itemArray.AppendChild(item);
                    }
                }
                root.AppendChild(itemArray);
            }

            itemArray = doc.CreateElement("MeasureText");
            if (itemArray != null)
            {
                // The label is saved as a whole object, so its text settings and user-placed box
                // survive a round trip.
                item = NText.GenerateObjXMLElem(doc);
                if (item != null)
                {
                    itemArray.AppendChild(item);
                }

                root.AppendChild(itemArray);
            }

            return root;
        }

        /// <summary>
        /// 자신의 정보를 포함한 XML 요소에서 정보 습득<br/>
        /// Take information from an XML element containing its information.
        /// </summary>
        /// <param name="elem">XML 요소</param>
        /// <returns>성공여부</returns>
        internal override bool LoadObjFromXMLElem(XmlElement elem)
        {
            if (elem is null)
            {
                return false;
            }

            if (elem.Name != ToObjectString())
            {
                return false;
            }

            GetBasicInfoXMLAttribute(elem);

            // Object Draw Property
            LoadDrawInfoFromXMLElem(elem);

            string str = String.Empty;
            double x = 0, y = 0, z = 0;

            XmlElement item = elem.SelectSingleNode("ObjectProjectionWKT") as XmlElement;
            if (item != null)
            {
                str = item.InnerText;
                SR.importFromWkt(str);
            }

            // 데이터 영역의 정점 정보 습득
            XmlElement itemArray = elem.SelectSingleNode("Vertices") as XmlElement;
            if (itemArray is null)
            {
                return false;
            }

            XmlElement itemArray1 = itemArray.SelectSingleNode("Vertex") as XmlElement;
            int index = 0;
            XVertex3d[] vertices = new XVertex3d[3];
            // Each Vertex sibling goes into the next slot. More than three siblings overflow the
            // three-slot array. Fewer than three leave null slots, so SetVertices makes no change.
            for (; itemArray1 != null; itemArray1 = itemArray1.NextSibling as XmlElement)
            {
                vertices[index] = new XVertex3d();
                str = itemArray1.InnerText;
                if (Nan.GetPosFromString(str, ref x, ref y, ref z))
                {
                    vertices[index].x = x;
                    vertices[index].y = y;
                    vertices[index].z = z;
                }
                else
                {
                    // A vertex whose text cannot be read is loaded as the origin rather than
                    // skipped, so the slot order is kept.
                    vertices[index].x = vertices[index].y = vertices[index].z = 0;
                }
                index++;
            }

            SetVertices(vertices[0], vertices[1], vertices[2]);

            // text
            itemArray = elem.SelectSingleNode("MeasureText") as XmlElement;
            if (itemArray != null)
            {
                XmlElement itmElem = itemArray.FirstChild as XmlElement;
                if (itmElem != null)
                {
                    // The label is loaded after the vertices, so the saved label box replaces the
                    // default position that SetVertices set.
                    this.NText.LoadObjFromXMLElem(itmElem);
                }
            }

            // False keeps the label box just loaded while still updating the angle text and arc
            // for the loaded vertices.
            ChangeTextPosition(false);
            return true;
        }
    }
}
