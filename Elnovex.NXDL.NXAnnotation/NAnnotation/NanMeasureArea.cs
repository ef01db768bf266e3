/*
 * Measures the area and perimeter of a polygon outline and shows both values as two text labels
 * that move with it. The annotation owns three child objects: a boundary polygon (NPolygon), an
 * area label (NText) and a perimeter label (NTextDist). Style, move, scale and normalize calls are
 * passed on to those children. Vertex edits end in ChangeTextPosition, which picks a method from
 * the spatial reference SR: geodetic distances and triangulated Earth-centred areas for EPSG:4326,
 * a projected UTM zone for other geographic references, and planar formulas otherwise. ResultArea
 * and ResultCircumference are not written to XML, so loading rebuilds them from the saved vertices
 * and reads SR first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Xml;
using System.Windows.Media;
using System.Windows;
using Elnovex.NXDL.NCC;
using Elnovex.NXDL.NGR;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    //============================================================
    /// <exclude/>
    /// <summary>
    /// Neat Annotation MeasureArea
    /// </summary>
    public class NanMeasureArea : NanObj
    {
        //============================================================
        #region Constructors and Destructor

        /// <summary>
        /// Constructor
        /// </summary>
        public NanMeasureArea()
        {
            _type = eAnnType.MeasureArea;
            _name = "MeasureArea";

            // Starting in local coordinates sends ChangeTextPosition down the planar branch until
            // a WKT is imported into SR, for example by LoadObjFromXMLElem.
            SR.CoordType = eCoordType.COORDINATE_LOCAL;

            // The boundary gets a fixed yellow solid one-unit outline and can't be rotated; later
            // SetLine* calls on this object overwrite the colour, style and thickness.
            NPolygon.Name = "MeasureArea Boundary";
            NPolygon.SetRotatable(false);
            NPolygon.SetLineColor(Colors.Yellow);
            NPolygon.SetLineStyle(eLineStyle.Solid);
            NPolygon.SetLineThick(1);
            // Both labels go through the same setup so they differ only in name and in the text
            // ChangeTextPosition writes into them.
            InitTextBox(NText, "MeasureText");
            InitTextBox(NTextDist, "MeasureTextDist");

            // The annotation as a whole can't be rotated or scaled directly; scaling reaches it
            // only through the MoveScaleInGroup overloads below.
            this.SetRotatable(false);
            this.SetScalable(false);
        }

        #endregion
        //============================================================
        #region Overrides

        /// <summary>
        /// This object name
        /// </summary>
        /// <returns>class string</returns>
        public static string ToObjectString()
        {
            // Used as the XML element name in GenerateObjXMLElem and checked against it in
            // LoadObjFromXMLElem, so changing it stops saved measurements from loading.
            return "NanMeasureArea";
        }

        /// <summary>
        /// Applies the action to the area label, the boundary and the perimeter label, in that
        /// order; a null action does nothing.
        /// </summary>
        internal void SetAllObjProperties(Action<NanObj> action)
        {
            if (action == null) return;

            action(NText);
            action(NPolygon);
            action(NTextDist); 
        }

        /// <summary>
        /// Same as SetAllObjProperties but only for the two labels, since the polygon has no text
        /// size.
        /// </summary>
        internal void SetAllTextSizeUnit(Action<NanFigureText> action)
        {
            if (action == null) return;

            action(NText);
            action(NTextDist);
        }

        #endregion
        //============================================================
        #region Overrides - IDispose
        /// <summary>
        /// Releases the unmanaged resources used by an Draw Object and
        /// optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// true to release both managed and unmanaged resources;
        /// false to release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!_disposed)
            {
                // The flag only guards against a second pass here; all real release work is left
                // to the base class.
                _disposed = true;
            }
            // Call the appropriate methods to clean and
            // dispose instance data.
            base.Dispose(disposing);
        }

        #endregion
        //============================================================
        #region Clone Support

        /// <summary>
        /// Create NeatObject instance
        /// </summary>
        /// <returns>NanObj</returns>
        protected override NanObj CreateClone()
        {
            // A fresh instance whose constructor-built children and SR are then replaced or filled
            // by Clone.
            return (NanMeasureArea)new NanMeasureArea();
        }

        /// <summary>
        /// NeatAnnotation Clone 객체 생성 virtual함수
        /// </summary>
        /// <returns>Clone 객체</returns>
        public override object Clone()
        {
            // Each child is cloned on its own, and each label's ParentObj is pointed at the clone
            // so its parent lookups reach the copy rather than this object.
            var pClone = (NanMeasureArea)base.Clone();

            pClone.NPolygon = (NanPolygon)NPolygon.Clone();
            pClone.NText = (NanFigureText)NText.Clone();
            pClone.NText.ParentObj = pClone;
            pClone.NTextDist = (NanFigureText)NTextDist.Clone();
            pClone.NTextDist.ParentObj = pClone;

            // The stored results and unit are copied as they are rather than recomputed, so the
            // clone's labels and numbers match this object straight away.
            pClone.ResultArea = ResultArea;
            pClone.ResultCircumference = ResultCircumference;
            pClone.UnitType = UnitType;

            // The spatial reference is copied by exporting it as pretty WKT and importing that
            // text into the clone's SR.
            string cVal = "";
            SR.exportToPrettyWkt(ref cVal);
            pClone.SR.importFromWkt(cVal);

            return pClone;
        }

        #endregion
        //============================================================
        #region Member Variables
        private bool _disposed;

        /// <summary>
        /// The outline being measured; its vertex list is what every area and perimeter calculation
        /// reads.
        /// </summary>
        internal NanPolygon NPolygon = new NanPolygon();

        /// <summary>
        /// NText shows the area and NTextDist the perimeter; HitTest returns them as separate hit
        /// objects.
        /// </summary>
        internal NanFigureText NText = new NanFigureText(eFigureTextType.Rect);
        internal NanFigureText NTextDist = new NanFigureText(eFigureTextType.Rect);

        /// <summary>
        /// 객체의 SpatialReference
        /// </summary>
        public XSpatialReference SR = new XSpatialReference();

        /// <summary>
        /// 객체 면적 결과
        /// </summary>
        public double ResultArea { get; internal set; }

        /// <summary>
        /// 객체 둘레길이 결과
        /// </summary>
        public double ResultCircumference { get; internal set; }

        /// <summary>
        /// 측정 단위 유형
        /// </summary>
        public eMeasureDistUnit UnitType { get; set; }
        #endregion
        //============================================================
        #region Object Methods
        private void InitTextBox(NanFigureText objText, string name)
        {
            // Labels are marked as measure text, are parented to this annotation and can't be
            // edited, rotated or scaled, so their content comes only from ChangeTextPosition.
            objText.IsMeasureText = true;
            objText.Name = name;
            objText.ParentObj = this;
            objText.SetRotatable(false);
            objText.SetScalable(false);
            objText.SetIsDrawBorder(false);
            objText.SetIsDrawFill(false);
            objText.IsEditable = false;
            objText.SetSelectionHAlignment(TextAlignment.Center);
            objText.SetLineColor(Colors.Yellow);
            objText.SetLineThick(1);
            objText.SetLineStyle(eLineStyle.Solid);
            objText.SetForeColor(Colors.White);
            objText.SetFillStyle(eFillStyle.Solid);
            objText.SetSelectionFontSize(10, 10, 1);
            objText.SetSelectionFontFamily(new FontFamily("돋움"));
            objText.SetSelectionFontSolidColor(Colors.Blue);
        }

        /// <summary>
        /// Passes the thickness unit to this object and to all three children so lines and label
        /// borders scale together.
        /// </summary>
        public override void SetThickUnit(bool useSizeUnit, double defaultSize, double wpy)
        {
            base.SetThickUnit(useSizeUnit, defaultSize, wpy);
            NText.SetThickUnit(useSizeUnit, defaultSize, wpy);
            NTextDist.SetThickUnit(useSizeUnit, defaultSize, wpy);
            NPolygon.SetThickUnit(useSizeUnit, defaultSize, wpy);
        }

        /// <summary>
        /// Only the two labels carry text size, and the base is not called here.
        /// </summary>
        public virtual void SetTextSizeUnit(bool useSizeUnit, double defaultTextSizeUnit, double wpy)
        {
            NText.SetTextSizeUnit(useSizeUnit, defaultTextSizeUnit, wpy);
            NTextDist.SetTextSizeUnit(useSizeUnit, defaultTextSizeUnit, wpy);
        }

        /// <summary>
        /// Text colour goes to both labels' font colour; the boundary polygon is left alone.
        /// </summary>
        public override void SetTextColor(Color br)
        {
            base.SetTextColor(br);
            NText.SetSelectionFontSolidColor(br);
            NTextDist.SetSelectionFontSolidColor(br);
        }

        /// <summary>
        /// Fore colour goes to the polygon only; the labels keep the white fore colour set in
        /// InitTextBox.
        /// </summary>
        public override void SetForeColor(Color br)
        {
            base.SetForeColor(br);
            NPolygon.SetForeColor(br);
        }

        public override void SetBackColor(Color br)
        {
            base.SetBackColor(br);
            NPolygon.SetBackColor(br);

        }

        public override void SetFillStyle(eFillStyle fs)
        {
            base.SetFillStyle(fs);
            NPolygon.SetFillStyle(fs);
        }

        public override void SetLineColor(Color br)
        {
            base.SetLineColor(br);
            NPolygon.SetLineColor(br);
        }

        public override void SetLineStyle(eLineStyle ls, DoubleCollection userDashStyle = null)
        {
            base.SetLineStyle(ls, userDashStyle);
            NPolygon.SetLineStyle(ls, userDashStyle);
        }

        public override void SetLineThick(double thick)
        {
            base.SetLineThick(thick);
            NPolygon.SetLineThick(thick);
        }

        /// <summary>
        /// Vertex 추가
        /// </summary>
        /// <param name="vt">XVertex3d</param>
        public void AddVertex(XVertex3d vt)
        {
            // Each added vertex triggers a full remeasure and moves both labels, so building a
            // polygon vertex by vertex keeps the labels current.
            NPolygon.AddVertex(vt);
            ChangeTextPosition();
        }

        /// <summary>
        /// Vertex 지정
        /// </summary>
        /// <param name="nIndex">속성 Index</param>
        /// <param name="vt">XVertex3d</param>
        public void SetVertex(int nIndex, XVertex3d vt)
        {
            // A null vertex is ignored and the labels are left unchanged.
            if (vt == null) return;

            NPolygon.SetVertex(nIndex, vt);
            ChangeTextPosition();
        }

        /// <summary>
        /// Vertex 삭제
        /// </summary>
        /// <param name="nIndex">Index</param>
        public void RemoveVertexAt(int nIndex)
        {
            // After removal, fewer than three vertices puts both labels on the first vertex
            // without recomputing.
            NPolygon.RemoveVertexAt(nIndex);
            ChangeTextPosition();
        }

        /// <summary>
        /// 객체의 이동
        /// </summary>
        /// <param name="dx">x 값의 간격</param>
        /// <param name="dy">y 간격</param>
        /// <param name="dz">z 값의 간격</param>
        /// <param name="hitIndex">HItTest Index</param>
        internal override void MoveObject(double dx, double dy, double dz = 0, int hitIndex = -1)
        {
            //아무일도 일어나지 않았을 경우 반환
            if (dx == 0 && dy == 0) return;

            //Polygon
            NPolygon.MoveObject(dx, dy, dz);

            //NText
            NText.MoveObject(dx, dy, dz);
            // The labels move by the same offset as the outline, so the measured values are not
            // recomputed here; only the range is rebuilt.
            NTextDist.MoveObject(dx, dy, dz);


            //바운드 계산
            CalcRange();
        }

        /// <summary>
        /// 속성의 이동
        /// </summary>
        /// <param name="nIndex">속성 Index</param>
        /// <param name="dx">x 간격</param>
        /// <param name="dy">y 간격</param>
        /// <param name="dz">z 간격</param>
        internal override XVertex3d MoveVertex(int nIndex, double dx, double dy, double dz = 0)
        {
            // Only the polygon vertex moves; the labels stay where they are.
            NPolygon.MoveVertex(nIndex, dx, dy, dz);

            // The range is rebuilt before the label text is refreshed, so it uses the label bounds
            // as they were before the new values were written.
            CalcRange(); // 바운드 계산

            // Passing false recomputes area and perimeter but keeps the labels where the user put
            // them while a vertex is being dragged.
            ChangeTextPosition(false);

            // Returns the vertex as the polygon holds it after the move.
            return NPolygon.Vertices[nIndex];
        }

        /// <summary>
        /// 기준점을 이용한 객체의 크기 조정
        /// </summary>
        /// <param name="vBasePoint">기준점</param>
        /// <param name="scaleX">x 기준 비율</param>
        /// <param name="scaleY">Y 기준 비율</param>
        /// <param name="changeCx">변화된 x 축 크기</param>
        /// <param name="changeCy">변화된 y 축 크기</param>
        /// <param name="isSameRatio">동일한 줌 비율</param>
        internal override void MoveScaleInGroup(XVertex3d vBasePoint, double scaleX, double scaleY, double changeCx, double changeCy, bool isSameRatio = false)
        {
            // A null base point, or a scale of exactly 1 on both axes, is treated as no change.
            if (vBasePoint == null) return;
            if (scaleX == scaleY && scaleX == 1.0) return;

            // Only the polygon is scaled; the labels are placed again from the scaled vertices by
            // ChangeTextPosition.
            NPolygon.MoveScaleInGroup(vBasePoint, scaleX, scaleY, changeCx, changeCy, isSameRatio);

            CalcRange(); // 바운드 계산            
            ChangeTextPosition();
        }

        /// <summary>
        /// Resize를 이용한 객체의 이동
        /// </summary>
        /// <param name="sfx0">정규화전 X길이</param>
        /// <param name="sfx1">정규화된 X길이</param>
        /// <param name="sfy0">정규화전 Y길이</param>
        /// <param name="sfy1">정규화된 Y길이</param>
        internal override void MoveScaleInGroup(double sfx0, double sfx1, double sfy0, double sfy1)
        {
            double obj_sfx0, obj_sfx1;
            double obj_sfy0, obj_sfy1;
            double obj_changedCx, obj_changedCy;

            // 객체 상대적 위치는 각 point의 기준점에 대한 상대비율을 곱해서 구함.                
            CalcObjectScale(sfx0, sfx1, sfy0, sfy1, out obj_sfx0, out obj_sfx1, out obj_sfy0, out obj_sfy1, out obj_changedCx, out obj_changedCy);

            // _bound holds the four polygon corners from CalcBound, so the centre is the middle of
            // the polygon range; for x from 2 to 6 it is 4. A stale range from a missing CalcRange
            // call would give a wrong centre.
            double boundCenterX = (_bound.Min(t => t.x) + _bound.Max(t => t.x)) / 2.0;
            double boundCenterY = (_bound.Min(t => t.y) + _bound.Max(t => t.y)) / 2.0;

            // The polygon is scaled about that bound centre, then the range and labels are rebuilt
            // from the new vertices.
            NPolygon.ApplyScale(obj_sfx0, obj_sfx1, obj_sfy0, obj_sfy1, boundCenterX, boundCenterY, obj_changedCx, obj_changedCy);
            CalcRange(); // 바운드 계산            
            ChangeTextPosition();
        }

        #region HitTest
        internal override NanObj HitTest(XVertex3d vt, double wpp, ref XHitFlag hit)
        {
            // A hidden annotation reports no hit, resets the hit index to -1 and returns null.
            if (Hide != false) { 
                hit.Flag = eHitFlag.None; 
                hit.Index = -1; 
                return null; 
            }

            //NeatFigureText Hit Test
            NText.HitTest(vt, wpp, ref hit);
            if (hit.Flag != eHitFlag.None) return NText;

            NTextDist.HitTest(vt, wpp, ref hit);
            if (hit.Flag != eHitFlag.None) return NTextDist;

            //NanPolygon Hit Test
            NPolygon.HitTest(vt, wpp, ref hit);
            // A hit on the polygon returns this annotation, not the polygon child, so callers act
            // on the whole measurement.
            if (hit.Flag != eHitFlag.None) return this;

            return null;
        }

        #endregion

        private void CalcBound()
        {
            // _bound is filled from the polygon alone, without the labels, clockwise from the
            // top-left corner (MinX, MaxY) to the bottom-left, with z set to 0.
            NPolygon.CalcRange();
            _bound[0].x = NPolygon.MinX; _bound[0].y = NPolygon.MaxY; _bound[0].z = 0;
            _bound[1].x = NPolygon.MaxX; _bound[1].y = NPolygon.MaxY; _bound[1].z = 0;
            _bound[2].x = NPolygon.MaxX; _bound[2].y = NPolygon.MinY; _bound[2].z = 0;
            _bound[3].x = NPolygon.MinX; _bound[3].y = NPolygon.MinY; _bound[3].z = 0;
        }

        /// <summary>
        /// 객체의 범위 다시 계산
        /// </summary>
        public override void CalcRange()
        {
            // The chained assignments reset all six extents before the children are measured; they
            // are overwritten by the comparisons below.
            double initValue = MinY = MinZ = double.MaxValue;
            MinX = initValue;
            initValue = MaxY = MaxZ = double.MinValue;
            MaxX = initValue;

            // Each child's range is refreshed first so the union below uses current values.
            NPolygon.CalcRange();
            NText.CalcRange();
            NTextDist.CalcRange();

            //최소/최대값 구하기
            MinX = NPolygon.MinX < NText.MinX ? NPolygon.MinX : NText.MinX;
            MinY = NPolygon.MinY < NText.MinY ? NPolygon.MinY : NText.MinY;
            MinZ = NPolygon.MinZ < NText.MinZ ? NPolygon.MinZ : NText.MinZ;
            MaxX = NPolygon.MaxX > NText.MaxX ? NPolygon.MaxX : NText.MaxX;
            MaxY = NPolygon.MaxY > NText.MaxY ? NPolygon.MaxY : NText.MaxY;
            MaxZ = NPolygon.MaxZ > NText.MaxZ ? NPolygon.MaxZ : NText.MaxZ;

            MinX = MinX < NTextDist.MinX ? MinX : NTextDist.MinX;
            MinY = MinY < NTextDist.MinY ? MinY : NTextDist.MinY;
            MinZ = MinZ < NTextDist.MinZ ? MinZ : NTextDist.MinZ;
            MaxX = MaxX > NTextDist.MaxX ? MaxX : NTextDist.MaxX;
            MaxY = MaxY > NTextDist.MaxY ? MaxY : NTextDist.MaxY;
            MaxZ = MaxZ > NTextDist.MaxZ ? MaxZ : NTextDist.MaxZ;

            // After the union, _bound is rebuilt from the polygon only, so scaling centres ignore
            // the labels.
            CalcBound();
        }

        /// <summary>
        /// Polygon의 마지막 Vertex의 텍스트 정보 갱신
        /// </summary>
        /// <param name="bResetTextPos">텍스트 위치 변경 유무</param>
        public void ChangeTextPosition(bool bResetTextPos = true)
        {
            // With one or two vertices no area exists; both labels sit on the first vertex and the
            // previous results are left unchanged. With no vertices nothing happens.
            if (NPolygon.Vertices.Count < 3)
            {
                if (NPolygon.Vertices.Count > 0)
                {
                    SetTextPosition(NText, NPolygon.Vertices[0].x, NPolygon.Vertices[0].y);
                    SetTextPosition(NTextDist, NPolygon.Vertices[0].x, NPolygon.Vertices[0].y);
                }
                return;
            }
            // Three identical vertices are skipped entirely, leaving labels and results as they
            // were.
            if (NPolygon.Vertices.Count == 3 && NPolygon.Vertices[0].IsEqual(NPolygon.Vertices[1]) && NPolygon.Vertices[1].IsEqual(NPolygon.Vertices[2])) return;

            // The first two vertices are kept for the perimeter closing edge and for placing the
            // perimeter label at the midpoint of the first edge.
            XVertex3d vt_s1 = NPolygon.Vertices[0];
            XVertex3d vt_s2 = NPolygon.Vertices[1];

            // The results are cleared because the branches below add to them.
            ResultArea = 0;
            ResultCircumference = 0;
            string txtArea, txtCircumference;

            // Geographic references are split into EPSG:4326, measured on the ellipsoid directly,
            // and any other geographic reference, projected into a UTM zone first.
            if (SR.CoordType == eCoordType.COORDINATE_GEOGRAPHIC)
            {
                XSpatialReference reproj = new XSpatialReference();
                reproj.importFromEPSG(4326);
                if (SR.IsSame(reproj))
                {
                    // The walk starts with the previous point on vertex 0, so the first step has
                    // zero length and each later step adds one edge. A null vertex is skipped and
                    // the next edge bridges over it.
                    XVertex3d ptPrevPoint = NPolygon.Vertices[0];

                    // 수치 계산
                    double dX1 = ptPrevPoint.x;
                    double dY1 = ptPrevPoint.y;
                    double distT = 0;

                    for (int i = 0; i < NPolygon.Vertices.Count; i++)
                    {
                        ptPrevPoint = NPolygon.Vertices[i];
                        if (ptPrevPoint == null) continue;

                        XAngle LongiPrev = XAngle.FromDegree(dX1);
                        XAngle LatiPrev = XAngle.FromDegree(dY1);
                        XAngle Longi = XAngle.FromDegree(ptPrevPoint.x);
                        XAngle Lati = XAngle.FromDegree(ptPrevPoint.y);


                        distT = Xcc.CalcGeodeticDistance(LongiPrev, LatiPrev, Longi, Lati);
                        ResultCircumference += distT;

                        dX1 = ptPrevPoint.x;
                        dY1 = ptPrevPoint.y;
                    }

                    //마지막 Vertex에서 첫 Vertex까지의 둘레 포함
                    ResultCircumference += Xcc.CalcGeodeticDistance(XAngle.FromDegree(dX1), XAngle.FromDegree(dY1), XAngle.FromDegree(vt_s1.x), XAngle.FromDegree(vt_s1.y));

                    // The outline is cut into triangles whose x, y and z are indices into
                    // vs3dVertices; each triangle's area is added up, so a concave outline is not
                    // counted as its convex hull.
                    XVertex3d[] vs3dVertices = NPolygon.Vertices.ToArray();
                    XVertex3d[] vsTriangles = TriangulateOutline(vs3dVertices);
                    var point1 = new XVertex3d();
                    var point2 = new XVertex3d();
                    var point3 = new XVertex3d();
                    for (int i = 0; i < vsTriangles.Length; i++)
                    {
                        XVertex3d vs_pt = vsTriangles[i];

                        XGeoPoint doc1 = new XGeoPoint();
                        doc1.lond = vs3dVertices[(int)vs_pt.x].x;
                        doc1.latd = vs3dVertices[(int)vs_pt.x].y;
                        doc1.hgt = vs3dVertices[(int)vs_pt.x].z;

                        XGeoPoint doc2 = new XGeoPoint();
                        doc2.lond = vs3dVertices[(int)vs_pt.y].x; doc2.latd = vs3dVertices[(int)vs_pt.y].y; doc2.hgt = vs3dVertices[(int)vs_pt.y].z;

                        XGeoPoint doc3 = new XGeoPoint();
                        doc3.lond = vs3dVertices[(int)vs_pt.z].x;
                        doc3.latd = vs3dVertices[(int)vs_pt.z].y;
                        doc3.hgt = vs3dVertices[(int)vs_pt.z].z;

                        // Each corner is converted to Earth-centred Cartesian metres before
                        // Heron's formula, so the area is the sum of flat triangles in 3-D.
                        Xfn.GeoToEcr(doc1, ref point1);
                        Xfn.GeoToEcr(doc2, ref point2);
                        Xfn.GeoToEcr(doc3, ref point3);


                        ResultArea += CalcTriangleArea(point1, point2, point3);
                    }

                    // In feet mode the area switches to square miles once it reaches 27,878,400
                    // ft² (one square mile), with eight decimals; the perimeter switches to miles
                    // at one mile, with four decimals.
                    if (UnitType == eMeasureDistUnit.FEET_MILE)
                    {
                        double area_f = ResultArea * 10.7639111056;
                        if (area_f < (2.78784 * 10000000)) { txtArea = string.Format("{0:f2}" + " ft²", area_f); }
                        else { txtArea = string.Format("{0:f8}" + " mi²", area_f / (2.78784 * 10000000)); }

                        double circum_f = ResultCircumference * Nan.FEET_PER_METER;
                        if (circum_f < Nan.FEET_PER_MILE) { txtCircumference = string.Format("{0:f2}" + " ft", circum_f); }
                        else { txtCircumference = string.Format("{0:f4}" + " mi", circum_f / Nan.FEET_PER_MILE); }

                    }
                    else
                    {
                        // Metric output uses ㎡ below 1,000,000 and ㎢ above with six decimals; for
                        // example 2,500,000 becomes 2.500000 ㎢. The perimeter uses m below 1000
                        // and km above, so 1500 becomes 1.5000 km.
                        if (ResultArea < 1000000) { txtArea = string.Format("{0:f2}" + " ㎡", ResultArea); }
                        else { txtArea = string.Format("{0:f6}" + " ㎢", ResultArea / 1000000); }

                        if (ResultCircumference < 1000) { txtCircumference = string.Format("{0:f2}" + " m", ResultCircumference); }
                        else { txtCircumference = string.Format("{0:f4}" + " km", ResultCircumference / 1000); }
                    }

                    // Text 변경
                    NText.SetText(txtArea);
                    NTextDist.SetText(txtCircumference);
                }
                else
                {
                    // The first vertex is moved into EPSG:4326 only to find which UTM zone and
                    // hemisphere the polygon lies in.
                    XCoordinateTransformation cd = new XCoordinateTransformation();
                    cd.CreateCoordinateTransform(ref SR, ref reproj);

                    double tmcX, tmcY;
                    tmcX = tmcY = 0;
                    cd.TransformPt(vt_s1.x, vt_s1.y, ref tmcX, ref tmcY);

                    cd.Dispose();
                    cd = null;

                    // For longitude 127 and latitude 37: (127 + 186) / 6 = 52.16, which truncates
                    // to zone 52; the latitude is positive, so the code is 32600 + 52 = 32652, the
                    // northern UTM zone.
                    int zone = (int)((tmcX + 6 + 180) / 6);
                    int height = (tmcY > 0) ? 0 : 100;

                    XSpatialReference tmProj = new XSpatialReference();
                    tmProj.importFromEPSG(32600 + zone + height);

                    // A second transform projects every vertex into that UTM zone so the planar
                    // area and perimeter come out in metres.
                    cd = new XCoordinateTransformation();
                    cd.CreateCoordinateTransform(ref SR, ref tmProj);

                    int cnt = NPolygon.Vertices.Count;

                    double prevX = 0;
                    double prevY = 0;
                    double[] dpXPoint = new double[cnt];
                    double[] dpYPoint = new double[cnt];

                    XVertex3d pt = null;
                    for (int i = 0; i < NPolygon.Vertices.Count; i++)
                    {
                        // A null vertex leaves (0, 0) in both arrays.
                        dpXPoint[i] = 0;
                        dpYPoint[i] = 0;

                        pt = NPolygon.Vertices[i];
                        if (pt == null) continue;

                        prevX = pt.x;
                        prevY = pt.y;

                        // If the transform is null the vertex keeps its source coordinates.
                        if (cd != null)
                        {
                            cd.TransformPt(pt.x, pt.y, ref prevX, ref prevY);
                        }

                        dpXPoint[i] = prevX;
                        dpYPoint[i] = prevY;
                    }

                    var area = CalculateArea(cnt, dpXPoint, dpYPoint);
                    var distance = CalculateDistance(cnt, dpXPoint, dpYPoint);
                    ResultArea = area;
                    ResultCircumference = distance;

                    if (UnitType == eMeasureDistUnit.FEET_MILE)
                    {
                        //평방 feet로 변경
                        double area_f = ResultArea * 10.7639111056;
                        //1 mi² = 27,878,400 평방 feet
                        if (area_f < (2.78784 * 10000000)) { txtArea = string.Format("{0:f2}" + " ft²", area_f); }
                        else { txtArea = string.Format("{0:f8}" + " mi²", area_f / (2.78784 * 10000000)); }

                        double circum_f = ResultCircumference * Nan.FEET_PER_METER;
                        //5280 feet = 1 mi
                        if (circum_f < Nan.FEET_PER_MILE) { txtCircumference = string.Format("{0:f2}" + " ft", circum_f); }
                        else { txtCircumference = string.Format("{0:f4}" + " mi", circum_f / Nan.FEET_PER_MILE); }
                    }
                    else
                    {
                        if (ResultArea < 1000000) { txtArea = string.Format("{0:f2}" + " ㎡", ResultArea); }
                        else { txtArea = string.Format("{0:f6}" + " ㎢", ResultArea / 1000000); }

                        if (ResultCircumference < 1000) { txtCircumference = string.Format("{0:f2}" + " m", ResultCircumference); }
                        else { txtCircumference = string.Format("{0:f4}" + " km", ResultCircumference / 1000); }
                    }

                    // Text 변경
                    NText.SetText(txtArea);
                    NTextDist.SetText(txtCircumference);

                    // The transform is disposed only after every vertex has been projected.
                    if (cd != null)
                    {
                        cd.Dispose();
                    }
                    cd = null;
                }
            }

            else
            {
                // In local coordinates the vertices are used as they are, and the results carry no
                // unit suffix, only two decimals in the coordinate units.
                int cnt = NPolygon.Vertices.Count;
                double[] dpXPoint = new double[cnt];
                double[] dpYPoint = new double[cnt];

                XVertex3d pt = null;
                for (int i = 0; i < NPolygon.Vertices.Count; i++)
                {
                    pt = NPolygon.Vertices[i];
                    dpXPoint[i] = pt.x;
                    dpYPoint[i] = pt.y;
                }

                var area = CalculateArea(cnt, dpXPoint, dpYPoint);
                var distance = CalculateDistance(cnt, dpXPoint, dpYPoint);
                ResultArea = area;
                ResultCircumference = distance;

                txtArea = string.Format("{0:f2}", ResultArea);
                txtCircumference = string.Format("{0:f2}", ResultCircumference);

                // Text 변경
                NText.SetText(txtArea);
                NTextDist.SetText(txtCircumference);
            }

            // The area label goes to the vertex average and the perimeter label to the middle of
            // the first edge. For (0,0), (4,0), (4,2), (0,2) that gives (2,1) and (2,0).
            if (bResetTextPos == true)
            {
                XVertex3d avtVertexSum = new XVertex3d(0, 0, 0);
                for (int i = 0; i < NPolygon.Vertices.Count; i++) avtVertexSum += NPolygon.Vertices[i];
                avtVertexSum /= NPolygon.Vertices.Count;
                SetTextPosition(NText, avtVertexSum.x, avtVertexSum.y);

                XVertex3d avtNewVertexSum = (vt_s1 + vt_s2) / 2.0;
                SetTextPosition(NTextDist, avtNewVertexSum.x, avtNewVertexSum.y);
            }
        }

        /// <summary>
        /// 텍스트 위치를 지정한다.
        /// </summary>
        /// <param name="textBox">지정할 텍스트</param>
        /// <param name="startX"></param>
        /// <param name="startY"></param>
        private void SetTextPosition(NanFigureText textBox, double startX, double startY)
        {
            // The label's auto-size is measured, the width is converted from the text-box width to
            // figure width, and both are scaled by the label's WPP into drawing units.
            double x = 0, y = 0;

            textBox.GetTextCtrlAutoSize(ref x, ref y, -1);
            x = textBox.GetFigureWidthByRichTextBoxWidth(x);
            x *= textBox.WPP;
            y *= textBox.WPP;

            double endX = startX + x;
            double endY = startY + y;

            // The box starts at the given point and extends by its size in positive x and y, so
            // the point is a corner of the label, not its centre.
            textBox.Set(startX, startY, 0, endX, endY, 0);
        }

        private double CalcTriangleArea(XVertex3d pV1, XVertex3d pV2, XVertex3d pV3)
        {
            // Heron's formula works from the three side lengths; collinear corners give an area of
            // 0.
            double a = (pV1 - pV2).Length;
            double b = (pV1 - pV3).Length;
            double c = (pV2 - pV3).Length;

            double s = (a + b + c) / 2.0;

            return System.Math.Sqrt(s * (s - a) * (s - b) * (s - c));
        }

        /// <summary>
        /// Cuts the outline into triangles inside it by ear clipping on x and y, so a concave
        /// outline counts no gap. Each triangle comes back as a vertex whose x, y and z are indices
        /// into vertices. Null vertices are left out, and a corner on a straight line or on its
        /// neighbour is dropped without a triangle.
        /// </summary>
        private static XVertex3d[] TriangulateOutline(XVertex3d[] vertices)
        {
            // turn is the z part of the cross product of ab and ac: positive for a left turn,
            // negative for a right turn, zero when collinear.
            Func<XVertex3d, XVertex3d, XVertex3d, double> turn = (a, b, c) => (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
            // The ring holds only the indices of non-null vertices, so the triangle indices still
            // point into the caller's array.
            List<int> ring = Enumerable.Range(0, vertices.Length).Where(i => vertices[i] != null).ToList();
            List<XVertex3d> triangles = new List<XVertex3d>();
            // Twice the signed area: an ear turns the same way as the whole outline.
            double orientation = 0;
            // For the unit square (0,0), (1,0), (1,1), (0,1) the sum is 2, twice its area and
            // positive because the outline runs counterclockwise.
            for (int i = 0; i < ring.Count; i++)
            {
                XVertex3d p = vertices[ring[i]], q = vertices[ring[(i + 1) % ring.Count]];
                orientation += p.x * q.y - q.x * p.y;
            }
            while (ring.Count >= 3)
            {
                int n = ring.Count, ear = -1;
                for (int i = 0; i < n && ear < 0; i++)
                {
                    int ia = ring[(i + n - 1) % n], ib = ring[i], ic = ring[(i + 1) % n];
                    XVertex3d a = vertices[ia], b = vertices[ib], c = vertices[ic];
                    double t = turn(a, b, c);
                    // A corner on a straight line or on its neighbour is removed without a
                    // triangle, since it encloses no area.
                    if (t == 0)
                    {
                        ear = i;
                    }
                    else if (t * orientation > 0 && !ring.Any(k => k != ia && k != ib && k != ic
                        && turn(a, b, vertices[k]) * orientation >= 0 && turn(b, c, vertices[k]) * orientation >= 0 && turn(c, a, vertices[k]) * orientation >= 0))
                    {
                        triangles.Add(new XVertex3d(ia, ib, ic));
                        ear = i;
                    }
                }
                // If no ear is found, for example on a self-crossing outline, the loop stops and
                // the part that is left adds no triangles.
                if (ear < 0)
                {
                    break;
                }
                ring.RemoveAt(ear);
            }
            return triangles.ToArray();
        }

        private double CalculateDistance(int nNumPoint, double[] dpXPoint, double[] dpYPoint)
        {
            // Reads index 0 before looping, so at least one point is needed; ChangeTextPosition
            // passes only three or more.
            double prevX = dpXPoint[0];
            double prevY = dpYPoint[0];
            double newX, newY;
            double distance = 0;
            double tmpDistance;
            for (int i = 1; i < nNumPoint; i++)
            {
                newX = dpXPoint[i];
                newY = dpYPoint[i];
                tmpDistance = Math.Sqrt(Math.Pow(prevX - newX, 2) + Math.Pow(prevY - newY, 2));
                distance += tmpDistance;
                prevX = newX;
                prevY = newY;
            }
            // The closing edge back to the first point is added only for more than two points; the
            // unit square gives 4.
            if (nNumPoint > 2)
            {
                newX = dpXPoint[0];
                newY = dpYPoint[0];
                tmpDistance = Math.Sqrt(Math.Pow(prevX - newX, 2) + Math.Pow(prevY - newY, 2));
                distance += tmpDistance;
            }
            return distance;
        }

        private double CalculateArea(int nNumPoint, double[] dpXPoint, double[] dpYPoint)
        {
            // Shoelace formula in the form sum of (x[i+1] - x[i-1]) * y[i], wrapping at both ends;
            // for the unit square the sum is -2, halved to -1.
            double dArea = 0;
            double dPrevX = 0;
            double dNextX = 0;
            double dY = 0;
            for (int i = 0; i < nNumPoint; i++)
            {
                if (i == 0) dPrevX = dpXPoint[nNumPoint - 1];
                else dPrevX = dpXPoint[i - 1];
                if (i == nNumPoint - 1) dNextX = dpXPoint[0];
                else dNextX = dpXPoint[i + 1];
                dY = dpYPoint[i];
                dArea += (dNextX - dPrevX) * dY;
            }

            dArea *= 0.5;

            // The sign shows winding direction only, so it is dropped and either direction gives a
            // positive area.
            if (dArea < 0) dArea *= -1;

            return dArea;
        }

        #endregion
        //============================================================
        #region Normalize
        internal override void Normalize(double sfX0, double sfX1, double sfY0, double sfY1)
        {
            // The labels' WPP is scaled by the new x factor only, then ChangeTextPosition re-sizes
            // and re-places them with that scale and recomputes the values.
            base.Normalize(sfX0, sfX1, sfY0, sfY1);
            NPolygon.Normalize(sfX0, sfX1, sfY0, sfY1);
            NText.WPP = NText.WPP * sfX1;
            NTextDist.WPP = NTextDist.WPP * sfX1;

            ChangeTextPosition();
        }

        internal void ReCalcMeasureTextBoundAfterNormalize(double wpy, double sfX0, double sfX1, double sfY0, double sfY1)
        {
            // Lets each label recompute its auto-sized bounds after a normalize; the polygon is
            // not touched.
            NText.ReCalcAutoSizeTextBoundAfterNormalize(wpy, sfX0, sfX1, sfY0, sfY1);
            NTextDist.ReCalcAutoSizeTextBoundAfterNormalize(wpy, sfX0, sfX1, sfY0, sfY1);
        }

        #endregion
        //============================================================
        #region Resource management
        internal override void GetResources(ref List<string> resList)
        {
            // Only the two labels add resources; the polygon adds none.
            NText.GetResources(ref resList);
            NTextDist.GetResources(ref resList);
        }

        #endregion
        //============================================================
        #region XML Serialze & Deserialize
        /// <summary>
        /// DrawInfo 속성을 xml로 부터 읽어들인다.
        /// </summary>
        /// <param name="elem"></param>
        /// <returns></returns>
        protected internal override bool LoadDrawInfoFromXMLElem(XmlElement elem)
        {
            // Accepts either the DrawProperties element itself or a parent holding one, and
            // returns false when neither is found.
            if (elem == null) return false;
            if (elem.Name != "DrawProperties")
            {
                elem = elem.SelectSingleNode("DrawProperties") as XmlElement;
                if (elem == null) return false;
            }

            base.LoadDrawInfoFromXMLElem(elem);

            // The loaded style values are passed back through this class's setters so they also
            // reach the polygon, which the base load alone would not do.
            SetLineColor(LineColor);
            SetLineStyle(LineStyle);
            SetLineThick(LineThick);
            SetBackColor(BackColor);
            SetForeColor(ForeColor);
            // The polygon's thickness unit is set from the loaded ThickUnit with a factor of 1.
            NPolygon.SetThickUnit(true, ThickUnit, 1);

            return true;
        }

        /// <summary>
        /// 객체 정보 xml element 생성
        /// </summary>
        /// <param name="doc">xml 문서 객체</param>
        /// <returns>생성된 xml element</returns>
        internal override XmlElement GenerateObjXMLElem(XmlDocument doc)
        {
            if (doc == null) return null;

            // Child order is drawing info, projection WKT, Vertices, MeasureText, MeasureUnitType;
            // LoadObjFromXMLElem finds these by name except the labels, which it reads by
            // position.
            XmlElement elem = doc.CreateElement(ToObjectString());
            SetBasicInfoXMLAttribute(elem);

            XmlElement draw_info_elem = GenerateDrawInfoXMLElem(doc);
            if (draw_info_elem != null) elem.AppendChild(draw_info_elem);

            string val = string.Empty;

            //Spatial Reference WKT
            XmlElement elemWkt = doc.CreateElement("ObjectProjectionWKT");
            if (elemWkt != null)
            {
                string wkt = "";
                SR.exportToWkt(ref wkt);
                elemWkt.InnerText = wkt;
                elem.AppendChild(elemWkt);
            }

            //Polygon: Vertices
            XmlElement vertices_elem = doc.CreateElement("Vertices");
            if (vertices_elem != null)
            {
                for (int i = 0; i < NPolygon.Vertices.Count; i++)
                {
                    XVertex3d v = NPolygon.Vertices[i];
                    XmlElement vertex_elem = doc.CreateElement("Vertex");
                    if (vertex_elem != null)
                    {
                        // Vertices are written as "x,y,z" with twelve decimals in invariant
                        // culture, so commas never act as decimal separators.
                        val = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", v.x, v.y, v.z);
                        vertex_elem.InnerText = val;
                        vertices_elem.AppendChild(vertex_elem);
                    }
                }
                elem.AppendChild(vertices_elem);
            }

            //NeatText
            XmlElement measureText_elem = doc.CreateElement("MeasureText");
            if (measureText_elem != null)
            {
                // The area label must come before the perimeter label, because loading takes the
                // first child as NText and the next sibling as NTextDist.
                XmlElement text_elem = NText.GenerateObjXMLElem(doc);
                if (text_elem != null) measureText_elem.AppendChild(text_elem);

                XmlElement textDist_elem = NTextDist.GenerateObjXMLElem(doc);
                if (textDist_elem != null) measureText_elem.AppendChild(textDist_elem);

                elem.AppendChild(measureText_elem);
            }

            //Unit
            XmlElement measureUnitType_elem = doc.CreateElement("MeasureUnitType");
            if (measureUnitType_elem != null)
            {
                // The unit is stored as its enum name and read back with Enum.Parse.
                val = UnitType.ToString();
                measureUnitType_elem.InnerText = val;
                elem.AppendChild(measureUnitType_elem);
            }

            return elem;
        }

        /// <summary>
        /// xml fromat 데이터로 객체정보 파싱
        /// </summary>
        /// <param name="elem">Xml element</param>
        internal override bool LoadObjFromXMLElem(XmlElement elem)
        {
            if (elem == null) return false;
            // Only an element named after this class is accepted; anything else returns false
            // without changing state.
            if (elem.Name != NanMeasureArea.ToObjectString()) return false;

            GetBasicInfoXMLAttribute(elem);
            LoadDrawInfoFromXMLElem(elem);

            //Polygon: Vertices
            double x = 0, y = 0, z = 0;
            string val = string.Empty;

            // SR is read before the vertices because each AddVertex below runs ChangeTextPosition,
            // which chooses its branch from SR.
            XmlElement vertices_elem = elem.SelectSingleNode("ObjectProjectionWKT") as XmlElement;
            if (vertices_elem != null)
            {
                val = vertices_elem.InnerText;
                SR.importFromWkt(val);
            }

            // Without a Vertices element the load stops and returns false, after the basic info,
            // drawing info and SR have already been applied.
            vertices_elem = elem.SelectSingleNode("Vertices") as XmlElement;
            if (vertices_elem == null) return false;
            XmlElement vertex_elem = vertices_elem.SelectSingleNode("Vertex") as XmlElement;
            // Walks Vertex siblings until one is not an XmlElement; a vertex whose text doesn't
            // parse is skipped.
            while (vertex_elem != null)
            {
                val = vertex_elem.InnerText;
                if (Nan.GetPosFromString(val, ref x, ref y, ref z) == true) AddVertex(new XVertex3d(x, y, z));
                vertex_elem = vertex_elem.NextSibling as XmlElement;
            }

            //NanText
            XmlElement measureText_elem = elem.SelectSingleNode("MeasureText") as XmlElement;
            if (measureText_elem != null)
            {
                XmlElement text_elem = null;
                XmlElement textDist_elem = null;

                // The labels are taken by position, first the area label and then its next
                // sibling; their stored positions replace the ones AddVertex set.
                text_elem = measureText_elem.FirstChild as XmlElement;
                if (text_elem != null) textDist_elem = text_elem.NextSibling as XmlElement;
                if (text_elem != null) NText.LoadObjFromXMLElem(text_elem);
                if (textDist_elem != null) NTextDist.LoadObjFromXMLElem(textDist_elem);
            }

            //Unit
            XmlElement measureUnitType_elem = elem.SelectSingleNode("MeasureUnitType") as XmlElement;
            if (measureUnitType_elem != null)
            {
                val = measureUnitType_elem.InnerText;
                // An unknown unit name makes Enum.Parse throw instead of returning false.
                UnitType = (eMeasureDistUnit)Enum.Parse(typeof(eMeasureDistUnit), val);
            }


            // Recomputes the results, which are not saved, while keeping the label positions just
            // loaded.
            ChangeTextPosition(false);

            return true;
        }

        #endregion
    }
}
