/*
 * Holds the shared state and geometry of an image annotation: drawing attributes, a four-corner
 * boundary, a bounding range and the WPF control handles. CreateNewObj turns a stored type string
 * into a concrete instance. GetBasicInfoXMLAttribute, LoadDrawInfoFromXMLElem and
 * LoadBoundFromXMLElem then fill it, and their Set…/Generate… counterparts write the same
 * attribute and element names back. Scaling helpers pass the corners to Nan.RotatePoint with the
 * negated angle around their center, apply factors of the form v*sf1+sf0, and where needed rotate
 * back. Corner reads in Clone, CalcObjectScale, GetMoveScaleFactor, Normalize and
 * GetRotationCtrlPoint are serialized on _objBoundLock. Initialize must run on a WPF element
 * before the Get…Transform accessors can find its scale, translate and rotate transforms.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    /// <summary>
    /// Subclasses supply CreateClone so Clone can copy base state into an instance of the right
    /// runtime type. The many virtual members with empty bodies or null returns do nothing unless
    /// overridden. Disposal here only records a flag.
    /// </summary>
    public abstract class NanObj : System.IDisposable, System.ICloneable
    {
        #region protected fields
        protected string _name;                                             // 이름
        protected eAnnType _type;                                           // 형태
        protected long _id;                                                 // ID, 동일한 Annotation 구분
        protected bool _hide;                                               // 히든 여부
        protected Color _lineColor = Colors.Yellow;                          // 외곽선 색
        protected Color _foreColor = Colors.Red;                             // Foreground 색
        protected Color _backColor = Colors.White;                           // Background 색
        protected Color _textColor = Colors.Blue;                            // Text 색
        protected Color _textBackColor = Colors.White;                       // Text background 색
        protected double _textOpacity = 1.0;                                // Text 투명값
        protected eLineStyle _lineStyle;                                    // 외곽선 Style
        protected eFillStyle _fillStyle;                                    // Foreground Style
        protected eFillStyle _textStyle;                                    // Text Style
        /// <summary>
        /// Set by SetThickUnit to either the default size or the wpy argument, and saved as the
        /// thickUnit element.
        /// </summary>
        protected double _thickUnit;                                        // 선의 굵기 단위 값(Image 해상도 1~30 m이면 0.3, 0.6m이면 0.15)
        protected double _lineThick = 1.0;                                  // 외곽선 굵기 (mm)
        protected System.Windows.Media.PenLineJoin _lineJoin = PenLineJoin.Round;   // Line Join
        protected System.Windows.Media.PenLineCap _startLineCap = PenLineCap.Round; // Start Line Cap
        protected System.Windows.Media.PenLineCap _endLineCap = PenLineCap.Round;   // End Line Cap
        /// <summary>
        /// Kept exactly as set or loaded; the RotateAngle property applies % 360, which keeps the
        /// sign in C#, so -30 reads as -30 and code needing 0 to 360 must add 360 itself.
        /// </summary>
        protected double _rotateAngle;                                      // 회전각도, 0~360
        protected bool _isRotatable = true;                                 // 회전 가능여부
        protected bool _isScalable = true;                                  // 크기조절 가능여부
        /// <summary>
        /// Four corner objects, each created in the constructor so loaders can write into them
        /// through ref; the XML names them in index order LeftTop, RightTop, RightBottom,
        /// LeftBottom, with top corners having the larger y.
        /// </summary>
        protected XVertex3d[] _bound = new XVertex3d[4];                    // 경계점
        /// <summary>
        /// Replaced by SetLineStyle only when the style is eLineStyle.User, but
        /// LoadDrawInfoFromXMLElem sets it from saved text whatever the line style is.
        /// </summary>
        protected DoubleCollection _userDashStyle;                          // 사용자 dashstyle 정보
        protected bool _isDrawBorder = true;                                // Border 표시 여부
        protected bool _isDrawFill = true;                                  // Fill 표시 여부

        /// <summary>
        /// Taken by the constructor, Clone and the geometry helpers around their reads and writes
        /// of _bound; the XML bound methods do not take it.
        /// </summary>
        protected object _objBoundLock = new object();
        #endregion

        #region public properties
        /// <summary>
        /// 경계점
        /// </summary>
        public XVertex3d[] Bound { get { return _bound; } }

        /// <summary>
        /// 이름
        /// </summary>
        public String Name { get { return _name; } set { _name = value; } }
        /// <summary>
        /// 유형
        /// </summary>
        public eAnnType Type { get { return _type; } }
        /// <summary>
        /// Id
        /// </summary>
        public long Id { get { return _id; } set { _id = value; } }
        /// <summary>
        /// 히든 여부
        /// </summary>
        public bool Hide { get { return _hide; } }
        /// <summary>
        /// 소속 Layer
        /// </summary>
        public NanLayer ParentLayer { get; set; }

        /// <summary>
        /// Image Annotation 의 WPF Shape Object(Line, Point, ...등) 인스턴스
        /// </summary>
        internal Shape ShapeObj { get; set; }

        /// <summary>
        /// 외곽선 색
        /// </summary>    
        public Color LineColor { get { return _lineColor; } }
        /// <summary>
        /// Foreground 색
        /// </summary>
        public Color ForeColor { get { return _foreColor; } }
        /// <summary>
        /// Background 색
        /// </summary>
        public Color BackColor { get { return _backColor; } }
        /// <summary>
        /// Text 색
        /// </summary>
        public Color TextColor { get { return _textColor; } }
        /// <summary>
        /// Text Background 색
        /// </summary>
        public Color TextBackColor { get { return _textBackColor; } }
        /// <summary>
        /// Text 투명값
        /// </summary>
        public double TextOpacity { get { return _textOpacity; } }

        /// <summary>
        /// 외곽선 Style
        /// </summary>
        public eLineStyle LineStyle { get { return _lineStyle; } }
        /// </summary>
        /// Foreground Style
        /// </summary>
        public eFillStyle FillStyle { get { return _fillStyle; } }
        /// </summary>
        /// Text Style
        /// </summary>
        public eFillStyle TextStyle { get { return _textStyle; } }

        /// <summary>
        ///  size unit(source image resolution에 따라서는 size가 달라진다.)
        /// </summary>
        public double ThickUnit { get { return _thickUnit; } }

        /// <summary>
        /// Line Thickness (mm)
        /// </summary>
        public double LineThick { get { return _lineThick; } }
        /// <summary>
        /// Line Join
        /// </summary>
        internal System.Windows.Media.PenLineJoin LineJoin { get { return _lineJoin; } }
        /// <summary>
        /// Start Line Cap
        /// </summary>
        internal System.Windows.Media.PenLineCap StartLineCap { get { return _startLineCap; } }
        /// <summary>
        /// End Line Cap
        /// </summary>
        internal System.Windows.Media.PenLineCap EndLineCap { get { return _endLineCap; } }
        /// </summary>
        /// Rotation Angle. 0~360 degree
        /// </summary>
        public double RotateAngle { get { return _rotateAngle % 360; } }
        /// </summary>
        /// 회전 가능여부
        /// </summary>
        public bool IsRotatable { get { return _isRotatable; } }
        /// </summary>
        /// 크기변경 가능여부
        /// </summary>
        public bool IsScalable { get { return _isScalable; } }
        /// <summary>
        /// 사용자 지정 Dash 형태
        /// </summary>
        internal System.Windows.Media.DoubleCollection UserDashStyle { get { return _userDashStyle; } }
        /// </summary>
        /// Border 표시 여부
        /// </summary>
        public bool IsDrawBorder { get { return _isDrawBorder; } }
        /// </summary>
        /// Fill 표시 여부
        /// </summary>
        public bool IsDrawFill { get { return _isDrawFill; } }
        #endregion

        #region public functions
        /// <summary>
        /// 선의 굵기를 설정
        /// </summary>
        /// <param name="useSizeUnit"></param>
        /// <param name="defaultSize"></param>
        /// <param name="wpy"></param>
        public virtual void SetThickUnit(bool useSizeUnit, double defaultSize, double wpy)
        {
            // useSizeUnit true stores defaultSize, otherwise wpy; e.g. (false, 0.3, 0.15) stores
            // 0.15.
            _thickUnit = (useSizeUnit == true) ? defaultSize : wpy;
        }

        /// <summary>
        /// 히든여부를 설정
        /// </summary>
        /// <param name="hide"></param>        
        public virtual void SetHideFlag(bool hide)
        {
            _hide = hide;
        }

        /// <summary>
        /// 외곽선 색 설정
        /// </summary>
        /// <param name="br"></param>        
        public virtual void SetLineColor(Color br)
        {
            _lineColor = br;
        }

        /// <summary>
        /// 전경색(Brush)을 설정
        /// </summary>
        /// <param name="br"></param>        
        public virtual void SetForeColor(Color br)
        {
            _foreColor = br;
        }

        /// <summary>
        /// 배경색(Brush)을 설정
        /// </summary>
        /// <param name="br"></param>        
        public virtual void SetBackColor(Color br)
        {
            _backColor = br;
        }

        /// <summary>
        /// Text 색(Brush)을 설정
        /// </summary>
        /// <param name="br"></param>        
        public virtual void SetTextColor(Color br)
        {
            _textColor = br;
        }

        /// <summary>
        /// Text 영역 배경색(Brush)을 설정
        /// </summary>
        /// <param name="br"></param>        
        public virtual void SetTextBackColor(Color br)
        {
            _textBackColor = br;
        }


        /// <summary>
        /// Text 투명값을 설정
        /// </summary>
        /// <param name="op"></param>        
        public virtual void SetTextOpacity(double op)
        {
            _textOpacity = op;
        }

        /// <summary>
        /// 외곽선 스타일을 설정
        /// </summary>
        /// <param name="ls"></param>
        public virtual void SetLineStyle(eLineStyle ls, System.Windows.Media.DoubleCollection userDashStyle = null)
        {
            _lineStyle = ls;
            // Any style other than User leaves the previously stored dash collection in place
            // rather than clearing it.
            if (_lineStyle == eLineStyle.User)
            {
                _userDashStyle = userDashStyle;
            }
        }

        /// <summary>
        /// 전경 스타일을 설정
        /// </summary>
        /// <param name="fs"></param>        
        public virtual void SetFillStyle(eFillStyle fs)
        {
            _fillStyle = fs;
        }

        /// <summary>
        /// Text 스타일을 설정
        /// </summary>
        /// <param name="fs"></param>        
        public virtual void SetTextFillStyle(eFillStyle fs)
        {
            _textStyle = fs;
        }

        /// <summary>
        /// 선 굵기 설정(in mm)
        /// </summary>
        /// <param name="thick"></param>        
        public virtual void SetLineThick(double thick)
        {
            _lineThick = thick;
        }
        /// <summary>
        /// Line Join 설정
        /// </summary>
        /// <param name="type"></param>
        internal virtual void SetLineJoin(System.Windows.Media.PenLineJoin type) { _lineJoin = type; }
        /// <summary>
        /// Start Line Cap 설정
        /// </summary>
        /// <param name="type"></param>
        internal virtual void SetStartLineCap(System.Windows.Media.PenLineCap type) { _startLineCap = type; }
        /// <summary>
        /// End Line Cap 설정
        /// </summary>
        /// <param name="type"></param>
        internal virtual void SetEndLineCap(System.Windows.Media.PenLineCap type) {  _endLineCap = type; }

        /// <summary>
        /// 회전각도 설정
        /// </summary>
        /// <param name="angle"></param>        
        public virtual void SetRotateAngle(double angle)
        {
            // Stored with no range check and no change to the corners, and without consulting
            // IsRotatable; code that later reads RotateAngle sees the new value.
            _rotateAngle = angle;
        }

        /// <summary>
        /// 회전 가능여부 설정.
        /// </summary>
        /// <param name="flag"></param>
        public virtual void SetRotatable(bool flag)
        {
            _isRotatable = flag;
        }

        /// <summary>
        /// 크기 조절 가능여부 설정.
        /// </summary>
        /// <param name="flag"></param>
        public virtual void SetScalable(bool flag)
        {
            _isScalable = flag;
        }

        /// <summary>
        /// Border 표시 여부 설정
        /// </summary>
        /// <param name="draw"></param>
        public virtual void SetIsDrawBorder(bool draw)
        {
            _isDrawBorder = draw;
        }
        /// <summary>
        /// Fill 표시 여부 설정
        /// </summary>
        /// <param name="draw"></param>
        public virtual void SetIsDrawFill(bool draw)
        {
            _isDrawFill = draw;
        }
        #endregion

        #region Others
        /// <summary>
        /// 개체의 복사 객체.
        /// </summary>
        /// <returns></returns>
        public virtual Object Clone()
        {
            // CreateClone gives an instance of the concrete type; the copying below covers only
            // fields and properties declared in this class.
            NanObj newObj = this.CreateClone();

            newObj._name = _name;
            newObj._type = _type;
            newObj._id = _id;
            newObj._hide = _hide;
            newObj.MinX = MinX;
            newObj.MinY = MinY;
            newObj.MinZ = MinZ;
            newObj.MaxX = MaxX;
            newObj.MaxY = MaxY;
            newObj.MaxZ = MaxZ;
            // The layer reference is shared, so the clone reports the same ParentLayer object.
            newObj.ParentLayer = ParentLayer;
            newObj._thickUnit = ThickUnit;
            newObj._lineColor = LineColor;
            newObj._foreColor = ForeColor;
            newObj._backColor = BackColor;
            newObj._textColor = TextColor;
            newObj._textBackColor = TextBackColor;
            newObj._textOpacity = TextOpacity;
            newObj._lineStyle = LineStyle;
            newObj._fillStyle = FillStyle;
            newObj._textStyle = TextStyle;
            newObj._lineThick = LineThick;
            newObj._lineJoin = LineJoin;
            newObj._startLineCap = StartLineCap;
            newObj._endLineCap = EndLineCap;
            // Copied through RotateAngle, so a stored 370 arrives in the clone as 10.
            newObj._rotateAngle = RotateAngle;
            // These four go through the virtual setters, so any override of them also runs for the
            // clone.
            newObj.SetRotatable(IsRotatable);
            newObj.SetScalable(IsScalable);
            newObj.SetIsDrawBorder(IsDrawBorder);
            newObj.SetIsDrawFill(IsDrawFill);
            // Each corner is copied into a new XVertex3d under the lock, so editing the clone's
            // boundary leaves this object's corners alone.
            lock (_objBoundLock)
            {
                for (int i = 0; i < _bound.Length; i++)
                {
                    newObj._bound[i] = new XVertex3d(_bound[i]);
                }
            }

            // Assigned by reference, so both objects hold the same DoubleCollection instance.
            newObj._userDashStyle = _userDashStyle;
            // ShapeObj, the Total range values and the control Thumb and Line lists are not
            // copied; the clone keeps the values from its own initializers.
            return newObj;
        }

        #endregion
        #region IDisposable overrides / protected vars

        /// <summary>
        /// Becomes true on the first Dispose(bool) call; later calls find it set and skip the body.
        /// </summary>
        private bool _disposed = false;

        /// <summary>
        /// Runs only when Dispose() was not called, because Dispose() suppresses finalization;
        /// passing false lets overrides tell the two paths apart.
        /// </summary>
        ~NanObj()
        {
            Dispose(false);
        }

        /// <summary>
        /// 리소스 정리.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The base version frees nothing and only records that disposal happened.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }
        }

        #endregion

        public NanObj()
        {
            // Fills every slot with a fresh vertex so that LoadBoundFromXMLElem, which writes into
            // _bound[i].x through ref, and the geometry helpers have objects to work on.
            lock (_objBoundLock)
            {
                for (int i = 0; i < _bound.Length; i++)
                {
                    _bound[i] = new XVertex3d();
                }
            }
        }

        /// <summary>
        /// Must return a new instance of the concrete type; Clone copies base fields into whatever
        /// this returns.
        /// </summary>
        protected abstract NanObj CreateClone();

        /// <summary>
        /// MBR 정보가 유효한지 여부
        /// </summary>
        /// <returns></returns>
        public bool IsAvailable()
        {
            // The MBR properties start at double.MaxValue for minimums and double.MinValue for
            // maximums, so any one still at its start value means no range was set. Example: MinX
            // 0 and MaxX 10 with MaxZ still double.MinValue returns false. TotalMin/Max values are
            // not checked.
            if (MinX == double.MaxValue || MinY == double.MaxValue || MinZ == double.MaxValue ||
                MaxX == double.MinValue || MaxY == double.MinValue || MaxZ == double.MinValue)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 유형 문자열로 새 객체를 생성
        /// </summary>
        /// <param name="strType">객체 유형 문자열</param>
        /// <returns>생성된 객체, 알 수 없는 유형이면 null</returns>
        internal static NanObj CreateNewObj(string strType)
        {
            // Compares the text with each type's ToObjectString in turn, using exact
            // case-sensitive string equality, and returns a new instance for the first match; text
            // that matches none returns null.
            if (strType == NanPoint.ToObjectString()) { return new NanPoint(); }
            if (strType == NanLine.ToObjectString()) { return new NanLine(); }
            if (strType == NanPolyline.ToObjectString()) { return new NanPolyline(); }
            if (strType == NanPolygon.ToObjectString()) { return new NanPolygon(); }
            if (strType == NanDiamond.ToObjectString()) { return new NanDiamond(); }
            if (strType == NanTrapezoid.ToObjectString()) { return new NanTrapezoid(); }
            if (strType == NanRectangle.ToObjectString()) { return new NanRectangle(); }
            if (strType == NanEllipse.ToObjectString()) { return new NanEllipse(); }
            if (strType == NanBitmap.ToObjectString()) { return new NanBitmap(); }
            if (strType == NanExplainLineTextBox.ToObjectString()) { return new NanExplainLineTextBox(); }
            if (strType == NanMeasurePoint.ToObjectString()) { return new NanMeasurePoint(); }
            if (strType == NanMeasureDist.ToObjectString()) { return new NanMeasureDist(); }
            if (strType == NanMeasureArea.ToObjectString()) { return new NanMeasureArea(); }
            if (strType == NanMeasureAngle.ToObjectString()) { return new NanMeasureAngle(); }
            if (strType == NanMeasureHeight.ToObjectString()) { return new NanMeasureHeight(); }
            if (strType == NanMeasureRadius.ToObjectString()) { return new NanMeasureRadius(); }
            if (strType == NanScaleBar.ToObjectString()) { return new NanScaleBar(); }
            if (strType == NanCompass.ToObjectString()) { return new NanCompass(); }
            if (strType == NanBspline.ToObjectString()) { return new NanBspline(); }
            if (strType == NanArc.ToObjectString()) { return new NanArc(); }
            if (strType == NanMagnifier.ToObjectString()) { return new NanMagnifier(); }
            if (strType == NanPath.ToObjectString()) { return new NanPath(); }
            // The figure text kind always starts as eFigureTextType.Rect here, whatever kind was
            // stored.
            if (strType == NanFigureText.ToObjectString()) { return new NanFigureText(eFigureTextType.Rect); }
            if (strType == NanGroup.ToObjectString()) { return new NanGroup(); }
            return null;
        }

        ///< 개체의 MBR값
        #region mbr properties
        public double MinX { get; set; } = System.Double.MaxValue;
        public double MinY { get; set; } = System.Double.MaxValue;
        public double MinZ { get; set; } = System.Double.MaxValue;
        public double MaxX { get; set; } = System.Double.MinValue;
        public double MaxY { get; set; } = System.Double.MinValue;
        public double MaxZ { get; set; } = System.Double.MinValue;
        /// <summary>
        /// Same start values as the MBR properties, but left out of both Clone and IsAvailable.
        /// </summary>
        internal double TotalMinX { get; set; } = System.Double.MaxValue;
        internal double TotalMinY { get; set; } = System.Double.MaxValue;
        internal double TotalMaxX { get; set; } = System.Double.MinValue;
        internal double TotalMaxY { get; set; } = System.Double.MinValue;
        #endregion

        #region internal control
        /// <summary>
        /// 조정 속성:꼭지점 컨트롤 리스트
        /// </summary>
        internal List<Thumb> CtrlVertex { get; set; } = new List<Thumb>();           // 조정가능 Control POint(객체 경계)
        /// <summary>
        /// 조정 속성:크기 조정 컨트롤 리스트
        /// </summary>
        internal List<Thumb> CtrlScale { get; set; } = new List<Thumb>();           // 크기조정 Control Point
        /// <summary>
        /// 조정 속성:회전 컨트롤 선분
        /// </summary>
        internal List<Line> CtrlRotateLine { get; set; } = new List<Line>();         // 회전 Line
        /// <summary>
        /// 조정 속성:크기 조정 경계 선분
        /// </summary>
        internal List<Line> CtrlScaleBoundary { get; set; } = new List<Line>();     // 크기조절 Boundary line
        /// <summary>
        /// 조정 속성:회전 컨트롤 점.
        /// </summary>
        internal Thumb CtrlRotate { get; set; }                                      // 회전 Control Point
        #endregion

        #region public functions

        /// <summary>
        /// 리소스 확인.
        /// </summary>
        /// <returns></returns>
        internal virtual void GetResources(ref List<string> resList) { }

        /// <summary>
        /// 객체 이동
        /// </summary>        
        /// <param name="dx">이동량</param>
        /// <param name="dy">이동량</param>
        /// <param name="dz">이동량</param>
        /// <param name="hitIndex">꼭지점 좌표 </param>
        internal virtual void MoveObject(double dx, double dy, double dz = 0, int hitIndex = -1) { }
        /// <summary>
        /// 꼭지점 좌표 이동.
        /// </summary>
        /// <param name="nIndex">꼭지점 인덱스(0~3)</param>
        /// <param name="dx">이동량</param>
        /// <param name="dy">이동량</param>
        /// <param name="dz">이동량</param>
        internal virtual XVertex3d MoveVertex(int nIndex, double dx, double dy, double dz = 0)
        {
            // The base version moves nothing and returns null.
            return null;
        }
        /// <summary>
        /// Base versions of the scale and center operations do nothing, so a type that does not
        /// override them ignores these calls.
        /// </summary>
        internal virtual void MoveScale(int nFlag, double dx, double dy, double dz = 0, double cx = 0, double cy = 0, double cz = 0, bool setCenter = false, bool isSame = false) { }
        internal virtual void MoveScale(XVertex3d vBasePoint, double scaleX, double scaleY, bool isSameRatio = false, int nFlag = -1, double dx = 0, double dy = 0, bool isInGroup = false) { }
        internal virtual void MoveScaleInGroup(XVertex3d vBasePoint, double scaleX, double scaleY, double changeCx, double changeCy, bool isSameRatio = false) { }
        internal virtual void ChangeCenter(double changeCx, double changeCy) { }

        /// <summary>
        /// 객체 회전
        /// </summary>        
        /// <param name="diffAngle">회전각다.</param>
        internal virtual void RotateObject(double diffAngle)
        {
        }
        /// <summary>
        /// Both rotate overloads are empty here; unless overridden, _rotateAngle changes only
        /// through SetRotateAngle or loading.
        /// </summary>
        internal virtual void RotateObject(double diffAngle, double cx, double cy)
        {
        }

        /// <summary>
        /// 조정속성으로 Group 내 객체들의 크기(Width, Height)를 변경
        /// </summary>        
        /// <param name="sfx0"></param>
        /// <param name="sfx1"></param>
        /// <param name="sfy0"></param>
        /// <param name="sfy1"></param>
        internal virtual void MoveScaleInGroup(double sfx0, double sfx1, double sfy0, double sfy1) { }
        /// <summary>
        /// 개체 히트트스트
        /// </summary>
        /// <param name="vt">마우스 좌표</param>
        /// <param name="wpp">조정 속성 경계점 사이 인식 간격(조정 속성이 아닐 경우에는 0)</param>
        /// <param name="hit">히트 정보</param>
        /// <returns>개체 중심부의 개체un 반화.</returns>
        internal virtual NanObj HitTest(XVertex3d vt, double wpp, ref XHitFlag hit)
        {
            // Null means no hit; the base leaves hit untouched.
            return null;
        }
        /// <summary>
        /// 개체의 MBR 정보 갱신
        /// </summary>
        public virtual void CalcRange()
        {
        }

        /// <summary>
        /// 객체 크기 조정에 대한 정보 반환(ScaleTransform에서 수행하는 것과 같음.)
        /// </summary>
        /// <param name="sfx0"></param>
        /// <param name="sfx1"></param>
        /// <param name="sfy0"></param>
        /// <param name="sfy1"></param>
        /// <param name="obj_sfx0"></param>
        /// <param name="obj_sfx1"></param>
        /// <param name="obj_sfy0"></param>
        /// <param name="obj_sfy1"></param>
        /// <returns></returns>
        protected internal void CalcObjectScale(double sfx0, double sfx1, double sfy0, double sfy1, out double obj_sfx0, out double obj_sfx1, out double obj_sfy0, out double obj_sfy1, out double obj_changedCx, out double obj_changedCy)
        {
            // Translates factors applied in screen axes into factors for the object's unrotated
            // frame, and also returns where the object's center ends up; all corner reads happen
            // under the lock.
            lock (_objBoundLock)
            {
                // Center of the corners' axis-aligned extents; it is both the pivot for
                // un-rotating below and the point whose moved position becomes the new center.
                double cx = (_bound.Min(t => t.x) + _bound.Max(t => t.x)) / 2;
                double cy = (_bound.Min(t => t.y) + _bound.Max(t => t.y)) / 2;

                double newCx = cx * sfx1 + sfx0;
                double newCy = cy * sfy1 + sfy0;
                // Width is the 0 to 1 edge and height the 0 to 3 edge, measured along the rotated
                // edges, so they are the object's own sizes.
                double newWidth = Math.Sqrt(Math.Pow(_bound[0].x - _bound[1].x, 2) + Math.Pow(_bound[0].y - _bound[1].y, 2));
                double newHeight = Math.Sqrt(Math.Pow(_bound[0].x - _bound[3].x, 2) + Math.Pow(_bound[0].y - _bound[3].y, 2));
                double angleAbs = RotateAngle;
                // RotateAngle keeps a negative sign, so -30 is turned into 330 here before the
                // range tests.
                if (angleAbs < 0)
                {
                    angleAbs += 360;
                }
                // Between 45 and 135 or 225 and 315 degrees the object's width lies along screen
                // y, so it takes the y factor and height the x factor. Example: angle 90, sfx1 2,
                // sfy1 1, width 20, height 10 gives width 20, height 20. Exactly 45, 135, 225 or
                // 315 uses the else branch.
                if ((angleAbs > 45 && angleAbs < 135) || (angleAbs > 225 && angleAbs < 315))
                {
                    newWidth *= sfy1;
                    newHeight *= sfx1;
                }
                else
                {
                    newWidth *= sfx1;
                    newHeight *= sfy1;
                }
                // Example at angle 0: corners (0,10), (20,10), (20,0), (0,0) with sfx0 5, sfx1 2,
                // sfy0 0, sfy1 1 give center (10,5) moving to (25,5), width 40 and height 10, so x
                // spans 5 to 45 and y 0 to 10.
                double newMinX = newCx - newWidth / 2;
                double newMaxX = newCx + newWidth / 2;
                double newMinY = newCy - newHeight / 2;
                double newMaxY = newCy + newHeight / 2;

                // Target box in the same LeftTop, RightTop, RightBottom, LeftBottom order as
                // _bound.
                XVertex3d[] newBound = new XVertex3d[]
                {
                new XVertex3d(newMinX,newMaxY,0),
                new XVertex3d(newMaxX,newMaxY,0),
                new XVertex3d(newMaxX,newMinY,0),
                new XVertex3d(newMinX,newMinY,0)
                };
                XVertex3d[] tmpPt = new XVertex3d[_bound.Length];
                for (int i = 0; i < _bound.Length; i++)
                {
                    // Current corners are passed to Nan.RotatePoint around (cx, cy) with the
                    // negated angle so they can be paired with the axis-aligned targets.
                    tmpPt[i] = Nan.RotatePoint(_bound[i], cx, cy, -RotateAngle);
                }

                double new_sfx0 = 0, new_sfx1 = 1, new_sfy0 = 0, new_sfy1 = 1;
                // Xfn.GetScaleFactor gets the old span and its new span per axis: x from corners 0
                // and 1, y from corners 0 and 3. The start values 0 and 1 make v*1+0, which leaves
                // a coordinate unchanged.
                Xfn.GetScaleFactor(tmpPt[0].x, tmpPt[1].x, newBound[0].x, newBound[1].x, ref new_sfx0, ref new_sfx1);
                Xfn.GetScaleFactor(tmpPt[0].y, tmpPt[3].y, newBound[0].y, newBound[3].y, ref new_sfy0, ref new_sfy1);

                obj_sfx0 = new_sfx0;
                obj_sfx1 = new_sfx1;
                obj_sfy0 = new_sfy0;
                obj_sfy1 = new_sfy1;
                // The new center is computed from the input factors, not from the factors returned
                // above.
                obj_changedCx = newCx;
                obj_changedCy = newCy;
            }
        }

        /// <summary>
        /// 크기 조정 및 이동에 대한 Scale Factor 정보 반환(use RenderTransform(ScaleTransform, TranslateTransform)
        /// </summary>
        /// <param name="nFlag"></param>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        /// <param name="dz"></param>
        /// <param name="cx"></param>
        /// <param name="cy"></param>
        /// <param name="cz"></param>
        /// <param name="setCenter"></param>
        /// <returns></returns>
        protected internal XVertex3d GetMoveScaleFactor(out XVertex3d vBasePoint, int nFlag, double dx, double dy, double dz = 0, double cx = 0, double cy = 0, double cz = 0, bool setCenter = false)
        {
            // Assigned first so callers get (0,0,0) on the early returns; null means no scaling,
            // either because the object is not scalable or because the drag is zero on both axes.
            vBasePoint = new XVertex3d(0, 0, 0);
            if (IsScalable == false || ((dx == 0) && (dy == 0)))
            {
                return null;
            }

            // 이동크기
            XVertex3d vScale = Nan.RotatePoint(new XVertex3d(dx, dy, dz), 0, 0, -RotateAngle);
            // The drag vector above is already in the unrotated frame; the corners are brought
            // into the same frame next.
            XVertex3d[] tmpPt = new XVertex3d[4];
            lock (_objBoundLock)
            {
                // With setCenter true the caller's cx and cy are kept as the pivot; otherwise the
                // center of the corner extents is used.
                if (setCenter == false)
                {
                    cx = (_bound.Min(t => t.x) + _bound.Max(t => t.x)) / 2;
                    cy = (_bound.Min(t => t.y) + _bound.Max(t => t.y)) / 2;
                }

                for (int i = 0; i < 4; i++)
                {
                    tmpPt[i] = Nan.RotatePoint(_bound[i], cx, cy, -RotateAngle);
                }
            }

            XVertex3d movingVertex = null;
            // The flag picks the dragged corner and the opposite corner that becomes vBasePoint: 4
            // drags tmpPt[0] against tmpPt[2], 6 drags 1 against 3, 7 drags 2 against 0, and 5
            // drags 3 against 1. Only these four values are handled.
            switch (nFlag)
            {
                case 4:
                    vBasePoint.x = tmpPt[2].x;
                    vBasePoint.y = tmpPt[2].y;
                    movingVertex = tmpPt[0];
                    break;
                case 6:
                    vBasePoint.x = tmpPt[3].x;
                    vBasePoint.y = tmpPt[3].y;
                    movingVertex = tmpPt[1];
                    break;
                case 7:
                    vBasePoint.x = tmpPt[0].x;
                    vBasePoint.y = tmpPt[0].y;
                    movingVertex = tmpPt[2];
                    break;
                case 5:
                    vBasePoint.x = tmpPt[1].x;
                    vBasePoint.y = tmpPt[1].y;
                    movingVertex = tmpPt[3];
                    break;
            }
            // Signs are flipped so that dragging away from the center grows the box whichever
            // corner is held: upper-right keeps the drag, upper-left flips x, lower-right flips y,
            // lower-left flips both. Example: dragging the lower-left corner by (-3,-2) grows it
            // by (3,2). A corner exactly on a center line keeps the drag as given.
            if (movingVertex.x < cx && movingVertex.y > cy)
            {
                vScale.x *= -1;
            }
            else if (movingVertex.x > cx && movingVertex.y < cy)
            {
                vScale.y *= -1;
            }
            else if (movingVertex.x < cx && movingVertex.y < cy)
            {
                vScale.x *= -1;
                vScale.y *= -1;
            }
           
            // tmpPt 인덱스 순서(0,0), (1,0), 2(0,1), 3(1,1)
            double szx = Math.Sqrt(Math.Pow(tmpPt[1].x - tmpPt[0].x, 2) + Math.Pow(tmpPt[1].y - tmpPt[0].y, 2));
            // szx is the 0 to 1 edge and szy the 1 to 2 edge of the unrotated corners, so together
            // they give the current size.
            double szy = Math.Sqrt(Math.Pow(tmpPt[1].x - tmpPt[2].x, 2) + Math.Pow(tmpPt[1].y - tmpPt[2].y, 2));

            XVertex3d vSz = new XVertex3d(szx, szy, 0);
            // Example: size (20,10) with adjusted drag (3,2) becomes (23,12). A drag that brings
            // either side to zero or below returns null instead of flipping the shape.
            XVertex3d vNewSz = vSz + vScale;
            
            if (vNewSz.x <= 0 || vNewSz.y <= 0)
            {
                return null;
            }

            // Scale Factor 계산
            return Nan.CalcScale(vSz, vNewSz);
        }
        /// <summary>
        /// Updates the vertex in place, x becoming x*sfx1+sfx0. The parameter order is sfx0, sfy0,
        /// sfx1, sfy1, unlike Normalize. Example: (2,3) with sfx0 1, sfy0 0, sfx1 2, sfy1 3 becomes
        /// (5,9).
        /// </summary>
        protected internal void MoveVertexByScaleFactor(XVertex3d vertex, double sfx0, double sfy0, double sfx1, double sfy1)
        {
            vertex.x = vertex.x * sfx1 + sfx0;
            vertex.y = vertex.y * sfy1 + sfy0;
        }

        /// <summary>
        /// Scale factore에 의해 이동, 크기조절된 객체(부모클래스의 RenderTransform에 의해 조정된 정보)를 갱신.
        /// </summary>
        /// <param name="sfX0"></param>
        /// <param name="sfX1"></param>
        /// <param name="sfY0"></param>
        /// <param name="sfY1"></param>
        internal virtual void Normalize(double sfX0, double sfX1, double sfY0, double sfY1)
        {
            // Folds a pending scale and shift, each axis v*sf1+sf0, into the stored corners; the
            // whole update runs under the lock so other locked readers see either the old or the
            // new corners.
            lock (_objBoundLock)
            {
                // Only a stored angle of exactly 0 or 360 takes this direct path, where each
                // corner is transformed in place and z is cleared.
                if (_rotateAngle == 0 || _rotateAngle == 360)
                {
                    for (int i = 0; i < _bound.Length; i++)
                    {
                        if (_bound[i] != null)
                        {
                            _bound[i].x = _bound[i].x * sfX1 + sfX0;
                            _bound[i].y = _bound[i].y * sfY1 + sfY0;
                            _bound[i].z = 0;
                        }
                    }
                }
                else
                {
                    // A rotated object has its corners un-rotated around the old center,
                    // transformed there, then rotated back around the center of the transformed
                    // extents, so scaling acts along the object's own axes and the angle is kept.
                    XVertex3d tmpPt = null;
                    XVertex3d newPt = null;
                    XVertex3d[] rotatedPt = new XVertex3d[_bound.Length];
                    double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
                    double cx = (_bound.Min(t => t.x) + _bound.Max(t => t.x)) / 2;
                    double cy = (_bound.Min(t => t.y) + _bound.Max(t => t.y)) / 2;
                    for (int i = 0; i < _bound.Length; i++)
                    {
                        if (_bound[i] != null)
                        {
                            tmpPt = Nan.RotatePoint(_bound[i], cx, cy, -RotateAngle);
                            rotatedPt[i] = new XVertex3d();
                            rotatedPt[i].x = tmpPt.x * sfX1 + sfX0;
                            rotatedPt[i].y = tmpPt.y * sfY1 + sfY0;
                            rotatedPt[i].z = 0;
                            minX = rotatedPt[i].x < minX ? rotatedPt[i].x : minX;
                            minY = rotatedPt[i].y < minY ? rotatedPt[i].y : minY;
                            maxX = rotatedPt[i].x > maxX ? rotatedPt[i].x : maxX;
                            maxY = rotatedPt[i].y > maxY ? rotatedPt[i].y : maxY;
                        }
                    }
                    // Example: unrotated corners spanning x 0 to 20 and y 0 to 10 with sfX1 2 and
                    // the other factors at no change span x 0 to 40, so the pivot for rotating
                    // back moves from (10,5) to (20,5).
                    cx = (minX + maxX) / 2; cy = (minY + maxY) / 2;
                    for (int i = 0; i < rotatedPt.Length; i++)
                    {
                        // A null corner never gets a rotatedPt entry above, so it is skipped here
                        // too.
                        if (rotatedPt[i] != null)
                        {
                            newPt = Nan.RotatePoint(rotatedPt[i], cx, cy, RotateAngle);
                            // Values are written into the existing corner objects, so references
                            // already obtained through Bound see the new positions.
                            _bound[i].x = newPt.x;
                            _bound[i].y = newPt.y;
                            _bound[i].z = newPt.z;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 요소 이름 반환.
        /// </summary>
        /// <returns></returns>
        internal virtual XmlElement GenerateObjXMLElem(XmlDocument doc) { return null; }
        /// <summary>
        /// 요소 정보로 객체 정보를 채움
        /// </summary>
        /// <param name="elem"></param>
        /// <returns></returns>
        internal virtual bool LoadObjFromXMLElem(XmlElement elem) { return true; }

        /// <summary>
        /// 경계점 정보를 담는 Xml Element 생성
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        protected internal XmlElement GenerateBoundXMLElem(XmlDocument doc)
        {
            string str = string.Empty;

            // Each corner becomes x,y,z with twelve decimals in the invariant culture, e.g.
            // (1.5,2,0) is written 1.500000000000,2.000000000000,0.000000000000; the element names
            // must match those read by LoadBoundFromXMLElem.
            XmlElement elemBounds = doc.CreateElement("Bounds");
            if (elemBounds != null)
            {
                XmlElement elemLeftTop = doc.CreateElement("LeftTop");
                if (elemLeftTop != null)
                {
                    str = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", _bound[0].x, _bound[0].y, _bound[0].z);
                    elemLeftTop.InnerText = str;
                    elemBounds.AppendChild(elemLeftTop);
                }

                XmlElement elemRightTop = doc.CreateElement("RightTop");
                if (elemRightTop != null)
                {
                    str = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", _bound[1].x, _bound[1].y, _bound[1].z);
                    elemRightTop.InnerText = str;
                    elemBounds.AppendChild(elemRightTop);
                }

                XmlElement elemRightBottom = doc.CreateElement("RightBottom");
                if (elemRightBottom != null)
                {
                    str = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", _bound[2].x, _bound[2].y, _bound[2].z);
                    elemRightBottom.InnerText = str;
                    elemBounds.AppendChild(elemRightBottom);
                }

                XmlElement elemLeftBottom = doc.CreateElement("LeftBottom");
                if (elemLeftBottom != null)
                {
                    str = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", _bound[3].x, _bound[3].y, _bound[3].z);
                    elemLeftBottom.InnerText = str;
                    elemBounds.AppendChild(elemLeftBottom);
                }
            }
            return (elemBounds);
        }

        /// <summary>
        /// 경계점 정보를 Xml Element 을 로딩하여 정보 업데이트.
        /// </summary>
        /// <param name="elem"></param>
        /// <returns></returns>
        protected internal bool LoadBoundFromXMLElem(XmlElement elem)
        {
            // A null element is the only case that returns false.
            if (elem == null)
            {
                return (false);
            }

            // A missing Bounds element or corner child leaves those corners as they were and still
            // returns true; each found value goes to Nan.GetPosFromString by ref into the existing
            // corner fields.
            XmlElement elemBounds = elem.SelectSingleNode("Bounds") as XmlElement;
            if (elemBounds != null)
            {

                XmlElement elemLeftTop = elemBounds.SelectSingleNode("LeftTop") as XmlElement;
                if (elemLeftTop != null)
                {
                    Nan.GetPosFromString(elemLeftTop.InnerText, ref _bound[0].x, ref _bound[0].y, ref _bound[0].z);
                }

                XmlElement elemRightTop = elemBounds.SelectSingleNode("RightTop") as XmlElement;
                if (elemRightTop != null)
                {
                    Nan.GetPosFromString(elemRightTop.InnerText, ref _bound[1].x, ref _bound[1].y, ref _bound[1].z);
                }

                XmlElement elemRightBottom = elemBounds.SelectSingleNode("RightBottom") as XmlElement;
                if (elemRightBottom != null)
                {
                    Nan.GetPosFromString(elemRightBottom.InnerText, ref _bound[2].x, ref _bound[2].y, ref _bound[2].z);
                }

                XmlElement elemLeftBottom = elemBounds.SelectSingleNode("LeftBottom") as XmlElement;
                if (elemLeftBottom != null)
                {
                    Nan.GetPosFromString(elemLeftBottom.InnerText, ref _bound[3].x, ref _bound[3].y, ref _bound[3].z);
                }
            }
            return (true);
        }

        /// <summary>
        /// 객체의 그리기 정보를 담는 Xml Element 생성
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        protected internal virtual XmlElement GenerateDrawInfoXMLElem(XmlDocument doc)
        {
            // For a non-null document one child per property is appended under DrawProperties, and
            // LoadDrawInfoFromXMLElem looks each one up by the same name.
            if (doc == null) { return (null); }

            string str = "";
            // Scratch values refilled by each Nan.GetColorValue call; every color is written in
            // the order red,green,blue,alpha.
            byte alpha = 0, red = 0, green = 0, blue = 0;
            XmlElement elemDrawProp = doc.CreateElement("DrawProperties");

            // 굵기 단위
            XmlElement elemThickUnit = doc.CreateElement("thickUnit");
            str = ThickUnit.ToString();
            elemThickUnit.InnerText = str;
            elemDrawProp.AppendChild(elemThickUnit);

            // 외곽선 색
            XmlElement elemLineColor = doc.CreateElement("colorLine");
            Nan.GetColorValue(LineColor, ref red, ref green, ref blue, ref alpha);
            str = string.Format("{0},{1},{2},{3}", red, green, blue, alpha);
            elemLineColor.InnerText = str;
            elemDrawProp.AppendChild(elemLineColor);

            // PenColor
            XmlElement elemForeColor = doc.CreateElement("colorFore");
            Nan.GetColorValue(ForeColor, ref red, ref green, ref blue, ref alpha);
            str = string.Format("{0},{1},{2},{3}", red, green, blue, alpha);
            elemForeColor.InnerText = str;
            elemDrawProp.AppendChild(elemForeColor);

            // BrushColor
            XmlElement elemBackColor = doc.CreateElement("colorBack");
            Nan.GetColorValue(BackColor, ref red, ref green, ref blue, ref alpha);
            str = string.Format("{0},{1},{2},{3}", red, green, blue, alpha);
            elemBackColor.InnerText = str;
            elemDrawProp.AppendChild(elemBackColor);

            // TextColor
            XmlElement elemTextColor = doc.CreateElement("colorText");
            Nan.GetColorValue(TextColor, ref red, ref green, ref blue, ref alpha);
            str = string.Format("{0},{1},{2},{3}", red, green, blue, alpha);
            elemTextColor.InnerText = str;
            elemDrawProp.AppendChild(elemTextColor);

            // TextBackColor
            XmlElement elemTextBackColor = doc.CreateElement("colorBackText");
            Nan.GetColorValue(TextBackColor, ref red, ref green, ref blue, ref alpha);
            str = string.Format("{0},{1},{2},{3}", red, green, blue, alpha);
            elemTextBackColor.InnerText = str;
            elemDrawProp.AppendChild(elemTextBackColor);

            // Text Opacity 
            XmlElement elemOpacityTextColor = doc.CreateElement("opacityTextColor");
            // Two decimals, so 0.456 is saved as 0.46.
            str = string.Format("{0:F2}", TextOpacity);
            elemOpacityTextColor.InnerText = str;
            elemDrawProp.AppendChild(elemOpacityTextColor);

            // LineStyle
            XmlElement elemLineStyle = doc.CreateElement("styleLine");
            str = LineStyle.ToString();
            elemLineStyle.InnerText = str;
            elemDrawProp.AppendChild(elemLineStyle);

            // FillStyle
            elemLineStyle = doc.CreateElement("styleFill");
            str = FillStyle.ToString();
            elemLineStyle.InnerText = str;
            elemDrawProp.AppendChild(elemLineStyle);

            // TextStyle
            elemLineStyle = doc.CreateElement("styleText");
            str = TextStyle.ToString();
            elemLineStyle.InnerText = str;
            elemDrawProp.AppendChild(elemLineStyle);

            // Thick
            XmlElement elemStyleThick = doc.CreateElement("thick");
            // Eight decimals, e.g. 1.5 becomes 1.50000000.
            str = string.Format("{0:f8}", LineThick);
            elemStyleThick.InnerText = str;
            elemDrawProp.AppendChild(elemStyleThick);

            // LineJoin
            XmlElement elemLineJoin = doc.CreateElement("lineJoin");
            str = LineJoin.ToString();
            elemLineJoin.InnerText = str;
            elemDrawProp.AppendChild(elemLineJoin);

            // StartLineCap
            XmlElement elemStartLineCap = doc.CreateElement("startLineCap");
            str = StartLineCap.ToString();
            elemStartLineCap.InnerText = str;
            elemDrawProp.AppendChild(elemStartLineCap);

            // EndLineCap
            XmlElement elemEndLineCap = doc.CreateElement("endLineCap");
            str = EndLineCap.ToString();
            elemEndLineCap.InnerText = str;
            elemDrawProp.AppendChild(elemEndLineCap);

            // Angle
            XmlElement elemAngle = doc.CreateElement("rotateAngle");
            // Four decimals of the already reduced angle, e.g. 12.34567 is saved as 12.3457.
            str = string.Format("{0:f4}", RotateAngle);
            elemAngle.InnerText = str;
            elemDrawProp.AppendChild(elemAngle);

            // Is rotatable
            XmlElement elemRotatable = doc.CreateElement("rotatable");
            // bool.ToString gives True or False, which Convert.ToBoolean accepts when loading.
            elemRotatable.InnerText = IsRotatable.ToString();
            elemDrawProp.AppendChild(elemRotatable);

            // Is scalable
            XmlElement elemScalable = doc.CreateElement("scalable");
            elemScalable.InnerText = IsScalable.ToString();
            elemDrawProp.AppendChild(elemScalable);

            // userDashStyle
            XmlElement elemUserDashStyle = doc.CreateElement("userDdashStyle");
            // The name userDdashStyle is matched exactly by the loader, so both must change
            // together. Values are joined with commas, two decimals each, in the invariant
            // culture: {4, 2.5} becomes 4.00,2.50. A null or empty collection leaves empty text,
            // which loads back as null.
            str = string.Empty;
            if (UserDashStyle != null)
            {
                for (int i = 0; i < UserDashStyle.Count; i++)
                {
                    if (i == 0)
                    {
                        str = string.Format(CultureInfo.InvariantCulture, "{0:f2}", UserDashStyle[i]);
                    }
                    else
                    {
                        str += string.Format(CultureInfo.InvariantCulture, ",{0:f2}", UserDashStyle[i]);
                    }
                }
            }
            elemUserDashStyle.InnerText = str;
            elemDrawProp.AppendChild(elemUserDashStyle);

            // IsDrawBorder
            XmlElement elemIsDrawBorder = doc.CreateElement("IsDrawBorder");
            elemIsDrawBorder.InnerText = IsDrawBorder.ToString();
            elemDrawProp.AppendChild(elemIsDrawBorder);
            // IsDrawFill
            XmlElement elemIsDrawFill = doc.CreateElement("IsDrawFill");
            elemIsDrawFill.InnerText = IsDrawFill.ToString();
            elemDrawProp.AppendChild(elemIsDrawFill);

            return (elemDrawProp);
        }

        /// <summary>
        /// 요소의 정보로 객체의 그리기 정보를 갱신 시킨다.
        /// </summary>
        /// <param name="elem">Xml 요소 정보. </param>
        /// <returns></returns>
        protected internal virtual bool LoadDrawInfoFromXMLElem(XmlElement elem)
        {
            if (elem == null) { return (false); }
            // Accepts either the DrawProperties element itself or an element containing one;
            // returns false if neither is found.
            if (elem.Name != "DrawProperties")
            {
                elem = elem.SelectSingleNode("DrawProperties") as XmlElement;
                if (elem == null) { return (false); }
            }

            string txt = string.Empty;

            // Each property is read only when its element exists, so a missing element keeps the
            // current value, such as the field's initializer.
            XmlElement elemThickUnit = elem.SelectSingleNode("thickUnit") as XmlElement;
            if (elemThickUnit != null)
            {
                txt = elemThickUnit.InnerText;
                _thickUnit = System.Convert.ToDouble(txt);
            }

            XmlElement elemLineColor = elem.SelectSingleNode("colorLine") as XmlElement;
            if (elemLineColor != null)
            {
                txt = elemLineColor.InnerText;
                // Each color call receives the field's initial color as its second argument:
                // yellow, red, white, blue and white in turn.
                _lineColor = Nan.ConvStringColorToColor(txt, Colors.Yellow, true);
            }
            elemLineColor = elem.SelectSingleNode("colorFore") as XmlElement;
            if (elemLineColor != null)
            {
                txt = elemLineColor.InnerText;
                _foreColor = Nan.ConvStringColorToColor(txt, Colors.Red, true);
            }
            elemLineColor = elem.SelectSingleNode("colorBack") as XmlElement;
            if (elemLineColor != null)
            {
                txt = elemLineColor.InnerText;
                _backColor = Nan.ConvStringColorToColor(txt, Colors.White, true);
            }
            elemLineColor = elem.SelectSingleNode("colorText") as XmlElement;
            if (elemLineColor != null)
            {
                txt = elemLineColor.InnerText;
                _textColor = Nan.ConvStringColorToColor(txt, Colors.Blue, true);
            }
            elemLineColor = elem.SelectSingleNode("colorBackText") as XmlElement;
            if (elemLineColor != null)
            {
                txt = elemLineColor.InnerText;
                _textBackColor = Nan.ConvStringColorToColor(txt, Colors.White, true);
            }

            XmlElement elemOpacityTextColor = elem.SelectSingleNode("opacityTextColor") as XmlElement;
            if (elemOpacityTextColor != null)
            {
                double opacity = 1.0;
                try
                {
                    opacity = System.Convert.ToDouble(elemOpacityTextColor.InnerText);
                }
                catch
                {
                }
                _textOpacity = opacity;
            }

            XmlElement elemStyle = elem.SelectSingleNode("styleLine") as XmlElement;
            if (elemStyle != null)
            {
                txt = elemStyle.InnerText;
                // Enum.Parse is case-sensitive and matches the member name that ToString wrote in
                // the generator.
                _lineStyle = (eLineStyle)System.Enum.Parse(typeof(eLineStyle), txt);
            }
            elemStyle = elem.SelectSingleNode("styleFill") as XmlElement;
            if (elemStyle != null)
            {
                txt = elemStyle.InnerText;
                _fillStyle = (eFillStyle)System.Enum.Parse(typeof(eFillStyle), txt);
            }
            elemStyle = elem.SelectSingleNode("styleText") as XmlElement;
            if (elemStyle != null)
            {
                txt = elemStyle.InnerText;
                _textStyle = (eFillStyle)System.Enum.Parse(typeof(eFillStyle), txt);
            }

            XmlElement elemThick = elem.SelectSingleNode("thick") as XmlElement;
            if (elemThick != null)
            {
                txt = elemThick.InnerText;
                _lineThick = System.Convert.ToDouble(txt);
            }
            XmlElement elemLineJoin = elem.SelectSingleNode("lineJoin") as XmlElement;
            if (elemLineJoin != null)
            {
                txt = elemLineJoin.InnerText;
                _lineJoin = (System.Windows.Media.PenLineJoin)System.Enum.Parse(typeof(System.Windows.Media.PenLineJoin), txt);
            }
            XmlElement elemStartLineCap = elem.SelectSingleNode("startLineCap") as XmlElement;
            if (elemStartLineCap != null)
            {
                txt = elemStartLineCap.InnerText;
                _startLineCap = (System.Windows.Media.PenLineCap)System.Enum.Parse(typeof(System.Windows.Media.PenLineCap), txt);
            }
            XmlElement elemEndLineCap = elem.SelectSingleNode("endLineCap") as XmlElement;
            if (elemEndLineCap != null)
            {
                txt = elemEndLineCap.InnerText;
                _endLineCap = (System.Windows.Media.PenLineCap)System.Enum.Parse(typeof(System.Windows.Media.PenLineCap), txt);
            }

            XmlElement elemAngle = elem.SelectSingleNode("rotateAngle") as XmlElement;
            if (elemAngle != null)
            {
                txt = elemAngle.InnerText;
                // Stored as loaded; a value written by the generator was taken from RotateAngle
                // and is already reduced.
                _rotateAngle = System.Convert.ToDouble(txt);
            }

            XmlElement elemRotatable = elem.SelectSingleNode("rotatable") as XmlElement;
            if (elemRotatable != null)
            {
                txt = elemRotatable.InnerText;
                // Goes through the virtual setter, so an override sees loaded flags the same way
                // as flags set by callers.
                SetRotatable(System.Convert.ToBoolean(txt));
            }
            XmlElement elemScalable = elem.SelectSingleNode("scalable") as XmlElement;
            if (elemScalable != null)
            {
                txt = elemScalable.InnerText;
                SetScalable(System.Convert.ToBoolean(txt));
            }
            XmlElement elemUserDashStyle = elem.SelectSingleNode("userDdashStyle") as XmlElement;
            if (elemUserDashStyle != null)
            {
                txt = elemUserDashStyle.InnerText;
                if (!string.IsNullOrEmpty(txt))
                {
                    // Each part is parsed in the invariant culture to match the writer; one
                    // unparsable part throws before assignment, leaving the previous collection.
                    string[] dashes = txt.Split(',');

                    if (dashes.Length > 0)
                    {
                        System.Windows.Media.DoubleCollection doubleCollection = new System.Windows.Media.DoubleCollection();
                        for (int i = 0; i < dashes.Length; i++)
                        {
                            doubleCollection.Add(System.Convert.ToDouble(dashes[i], CultureInfo.InvariantCulture));
                        }
                        _userDashStyle = doubleCollection;
                    }
                    else
                    {
                        _userDashStyle = null;
                    }
                }
                else
                {
                    _userDashStyle = null;
                }
            }

            XmlElement elemIsDrawBorder = elem.SelectSingleNode("IsDrawBorder") as XmlElement;
            if (elemIsDrawBorder != null)
            {
                txt = elemIsDrawBorder.InnerText;
                SetIsDrawBorder(System.Convert.ToBoolean(txt));
            }
            XmlElement elemIsDrawFill = elem.SelectSingleNode("IsDrawFill") as XmlElement;
            if (elemIsDrawFill != null)
            {
                txt = elemIsDrawFill.InnerText;
                SetIsDrawFill(System.Convert.ToBoolean(txt));
            }

            return (true);
        }

        protected internal void SetBasicInfoXMLAttribute(XmlElement elem)
        {
            if (elem == null)
            {
                return;
            }

            // Writes the name, Hide and ID attributes that GetBasicInfoXMLAttribute reads back by
            // the same names.
            elem.SetAttribute("name", _name);
            elem.SetAttribute("Hide", _hide.ToString());
            string str = string.Format("{0}", _id);
            elem.SetAttribute("ID", str);
        }

        protected internal void GetBasicInfoXMLAttribute(XmlElement elem)
        {
            if (elem == null)
            {
                return;
            }

            // The name is taken as is, while Hide and ID go through Convert.ToBoolean and
            // Convert.ToInt64, which throw on text they cannot parse.
            _name = elem.GetAttribute("name");
            string szType = elem.GetAttribute("Hide");
            _hide = System.Convert.ToBoolean(szType);
            szType = elem.GetAttribute("ID");
            _id = System.Convert.ToInt64(szType);
        }
        #endregion

        #region protected functions
        /// <summary>
        /// 회전 조정을 위한 위치 정보.
        /// </summary>
        /// <param name="wpp">Image의 world per pixel</param>
        /// <returns>회전 조정을 위한 좌표 정보</returns>
        internal XVertex3d GetRotationCtrlPoint(double wpp)
        {
            lock (_objBoundLock)
            {
                // Takes the midpoint of the 0 to 1 edge, un-rotates it around the extents' center,
                // shifts it along y by wpp times Nan.XVCOBJ_HITTEST_ROTATE, then rotates it back,
                // so the offset scales with wpp and follows the object's angle.
                double cx = (_bound.Min(t => t.x) + _bound.Max(t => t.x)) / 2;
                double cy = (_bound.Min(t => t.y) + _bound.Max(t => t.y)) / 2;
                XVertex3d vt0 = Nan.RotatePoint(new XVertex3d((_bound[0].x + _bound[1].x) / 2, (_bound[0].y + _bound[1].y) / 2, 0), cx, cy, -RotateAngle);
                double height = wpp * Nan.XVCOBJ_HITTEST_ROTATE;
                vt0.y += height;    // 상단에 표시
                XVertex3d vt0_r = Nan.RotatePoint(vt0, cx, cy, RotateAngle);
                // If the handle would fall inside the boundary it moves down 2.5 offsets, ending
                // 1.5 offsets below the edge midpoint. Example: offset 10 from midpoint y 50 tries
                // 60 first, then 35.
                if (Nan.IsPtInPolyCN(vt0_r, _bound) == true)
                {
                    vt0.y -= height * 2.5;  // 하단
                    vt0_r = Nan.RotatePoint(vt0, cx, cy, RotateAngle);
                }

                return vt0_r;
            }
        }

        /// <summary>
        /// Start the initialize
        /// </summary>
        /// <param name="element"></param>
        protected internal void Initialize(UIElement element)
        {
            if (element != null)
            {
                // Children go in the order Scale, Translate, Rotate, which is the order a WPF
                // TransformGroup applies them; origin (0,0) pivots the group at the element's
                // top-left.
                TransformGroup trfG = new TransformGroup();
                ScaleTransform st = new ScaleTransform();
                trfG.Children.Add(st);
                TranslateTransform tt = new TranslateTransform();
                trfG.Children.Add(tt);
                RotateTransform rt = new RotateTransform();
                trfG.Children.Add(rt);
                element.RenderTransform = trfG;
                element.RenderTransformOrigin = new System.Windows.Point(0, 0);
            }
        }
        internal System.Windows.Media.TranslateTransform GetTranslateTransform(UIElement element)
        {
            // Casts RenderTransform to a TransformGroup and returns its first child of the wanted
            // type; used before Initialize, the cast or First throws. The scale and rotate
            // accessors below work the same way.
            return (System.Windows.Media.TranslateTransform)((System.Windows.Media.TransformGroup)element.RenderTransform).Children.First(tr => tr is System.Windows.Media.TranslateTransform);
        }
        internal System.Windows.Media.ScaleTransform GetScaleTransform(UIElement element)
        {
            return (System.Windows.Media.ScaleTransform)((System.Windows.Media.TransformGroup)element.RenderTransform).Children.First(tr => tr is System.Windows.Media.ScaleTransform);
        }
        internal System.Windows.Media.RotateTransform GetRotateTransform(UIElement element)
        {
            return (System.Windows.Media.RotateTransform)((System.Windows.Media.TransformGroup)element.RenderTransform).Children.First(tr => tr is System.Windows.Media.RotateTransform);
        }
        /// <summary>
        /// Check the option of proportional changed.
        /// if the isSame parameter is true, we change the width-height proportional
        /// </summary>
        /// <param name="vScale"></param>
        /// <param name="isSame"></param>
        protected void ChangeScale(ref XVertex3d vScale, bool isSame)
        {
            // Passes the vertex's x and y by ref, so the vertex itself is updated.
            ChangeScaleXY(ref vScale.x, ref vScale.y, isSame);
        }
        /// <summary>
        /// Check the option of proportional changed.
        /// if the isSame parameter is true, we change the width-height proportional
        /// </summary>
        /// <param name="scaleX"></param>
        /// <param name="scaleY"></param>
        /// <param name="isSame"></param>
        protected void ChangeScale(ref double scaleX, ref double scaleY, bool isSame)
        {
            ChangeScaleXY(ref scaleX, ref scaleY, isSame);
        }
        internal static void ChangeScaleXY(ref double scaleX, ref double scaleY, bool isSame)
        {
            // With isSame both factors become equal: if scaleX is below 1 they take the smaller,
            // otherwise the larger. Only scaleX picks the branch, so (0.8, 0.5) gives (0.5, 0.5),
            // (1.2, 0.5) gives (1.2, 1.2) and (0.5, 1.5) gives (0.5, 0.5). With isSame false
            // nothing changes.
            if (isSame)
            {
                if (scaleX < 1.0)
                {
                    if (scaleX < scaleY)
                    {
                        scaleY = scaleX;
                    }
                    else
                    {
                        scaleX = scaleY;
                    }
                }
                else
                {
                    if (scaleX > scaleY)
                    {
                        scaleY = scaleX;
                    }
                    else
                    {
                        scaleX = scaleY;
                    }
                }
            }
        }
        #endregion
    }
}
