/*
 * An image annotation is held as four corner vertices in _bound (left-top, right-top,
 * right-bottom, left-bottom) and a WPF image control that shows the picture. It can also carry an
 * optional marker point, placed on the image from a separate virtual coordinate box. Placement
 * methods write the corners, then CalcRange refreshes the axis-aligned MinX..MaxY range and
 * CalcSize refreshes the side lengths. Move, scale and rotate edit the corners in place and, while
 * the marker is active, either carry IndexMapPos along or recompute it through CalcIndexMapPos.
 * Hit testing classifies a point as corner, edge, interior or miss against those corners, and the
 * XML methods save and restore corners, a relative image path, marker settings and opacity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

using System.Windows.Shapes;

using System.Xml;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    /// <summary>
    /// 비트맵이미지 객체
    /// </summary>
    public class NanBitmap : NanObj
    {
        #region Private Members

        //IndexMap Bound (Virtual Coordinate)
        private double _indexMapMinx;
        /// <summary>
        /// Together with _indexMapMinx, these four values are the virtual coordinate box that
        /// CalcIndexMapPos maps onto the image. IsIndexMap treats any of them being exactly 0 as
        /// having no index map.
        /// </summary>
        private double _indexMapMiny;
        private double _indexMapMaxx;
        private double _indexMapMaxy;

        // Bitmap Name (Keyword)
        private string _bitmapName;

        // 원본 Bitmap의 경로
        private string _imgFilePath;

        /// <summary>
        /// Set to true by SetPosInIndexMap or read from the IsIndexMap XML element; IsIndexMap also
        /// needs a nonzero index map box before it reports true.
        /// </summary>
        private bool _isIndexMap;
        /// <summary>
        /// Width and height are edge lengths measured between corners by CalcSize, so for a rotated
        /// image they remain its own side lengths rather than its axis-aligned extent.
        /// </summary>
        private double _width;
        private double _height;
        #endregion

        #region Internal members

        // Bitmap Object (Image)
        internal NImage ImageCtrl;
        /// <summary>
        /// Created in the constructor and tagged with this object, like the image control.
        /// </summary>
        internal Ellipse EllipseCtrl;

        #endregion

        #region Public members

        /// <summary>
        /// Image 오브젝트 Width 반환
        /// <para>파일 Dataset 기준</para>
        /// </summary>
        public double Width { get { return _width; } }
        /// <summary>
        /// Image 오브젝트 Height 반환
        /// <para>파일 Dataset 기준</para>
        /// </summary>
        public double Height { get { return _height; } }

        #endregion

        #region Private members
        //IndexMap Center Point (Virtual Coordinate)
        private XVertex3d _indexMapCenter = new XVertex3d();
        /// <summary>
        /// 이미지 맵 위의 중앙점 좌표
        /// </summary>
        internal XVertex3d IndexMapPos = new XVertex3d();
        /// <summary>
        /// 이미지 맵 위에서의 색상
        /// </summary>
        public Color IndexMapColor = Colors.Red;
        #endregion

        /// <summary>
        /// Only records that Dispose has run; releasing resources is left to the base class.
        /// </summary>
        private bool _disposed;

        #region Constructors

        /// <summary>
        /// 생성자
        /// </summary>
        public NanBitmap()
        {
            _type = eAnnType.Bitmap;
            _name = "Bitmap";

            // Initialize Image Object
            ImageCtrl = new NImage();
            EllipseCtrl = new Ellipse();

            //IndexMap Bound
            MinY = MinZ = MinX = double.MaxValue;
            // The minimum starts at double.MaxValue and the maximum at double.MinValue (the most
            // negative double), so the first vertex folded in by CalcRange replaces both.
            MaxY = MaxZ = MaxX = double.MinValue;

            // center
            _indexMapCenter.x = 0;
            _indexMapCenter.y = 0;
            _indexMapCenter.z = 0;

            // IndexMapPos starts at the origin and only gets a real location once CalcIndexMapPos
            // runs.
            IndexMapPos.x = 0;
            IndexMapPos.y = 0;
            IndexMapPos.z = 0;

            //bitmap
            _indexMapMinx = _indexMapMiny = _indexMapMaxy = _indexMapMaxx = 0.0;
            // GetImagePath returns an empty string until SetImage finds an existing file.
            _bitmapName = "";
            _imgFilePath = "";

            // Fill drawing is off by default; SetIsDrawFill turns it on for both this object and
            // the image control.
            _isDrawFill = false;

            // Initalize Annotation
            Initialize(ImageCtrl);

            // Set Tag
            NShapeTag stImgCtrl = new NShapeTag();
            // Both controls carry a tag whose parent is this annotation, so code holding a control
            // can get back to the owning object.
            stImgCtrl.parent = this;
            ImageCtrl.Tag = stImgCtrl;

            NShapeTag stElps = new NShapeTag();
            stElps.parent = this;
            EllipseCtrl.Tag = stElps;
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// The flag is set only once, but the base Dispose is called on every call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 현재 개체와 동일한 새 개체 생성
        /// </summary>
        /// <returns></returns>
        protected override NanObj CreateClone()
        {
            // Returns a fresh default NanBitmap for the base cloning to fill; Clone then copies
            // the bitmap-specific state onto it.
            return new NanBitmap();
        }

        /// <summary>
        /// 현재 인스턴스의 복제본으로 구성된 새 개체를 만든다.
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            NanBitmap obj = (NanBitmap)base.Clone();

            // Values
            obj._indexMapMinx = _indexMapMinx;
            obj._indexMapMiny = _indexMapMiny;
            obj._indexMapMaxx = _indexMapMaxx;
            obj._indexMapMaxy = _indexMapMaxy;

            // Components are copied one by one, so the copy keeps its own XVertex3d instances
            // instead of sharing them with this object.
            obj._indexMapCenter.x = _indexMapCenter.x;
            obj._indexMapCenter.y = _indexMapCenter.y;
            obj._indexMapCenter.z = _indexMapCenter.z;

            obj.IndexMapPos.x = IndexMapPos.x;
            obj.IndexMapPos.y = IndexMapPos.y;
            obj.IndexMapPos.z = IndexMapPos.z;
            obj.IndexMapColor = this.IndexMapColor;

            obj._bitmapName = _bitmapName;
            obj._isIndexMap = _isIndexMap;

            string strError = string.Empty;

            // The copy reloads the picture from disk rather than sharing the ImageSource. If the
            // file is missing, SetImage returns before storing the path, so the copy's path stays
            // empty and it shows the blank 128 by 128 placeholder, with the control sized to
            // match.
            if (!(obj.SetImage(_imgFilePath, ref strError)))
            {
                ImageSource imgSrcDummy = GetDummyImage();
               
                obj.SetImage(imgSrcDummy);

                   obj.ImageCtrl.Width = imgSrcDummy.Width;
                obj.ImageCtrl.Height = imgSrcDummy.Height;			
            }
            // Image Opacity
            obj.ImageCtrl.Opacity = this.ImageCtrl.Opacity;

            // Range and size are recomputed from the corners the copy now holds, because the
            // fields behind Width and Height are not copied above.
            obj.CalcRange();
            obj.CalcSize();

            return obj;
        }
        /// <summary>
        /// Builds an in-memory 96 DPI Bgra32 bitmap. The stride is 128 * 32 / 8 = 512 bytes per
        /// row, so the zeroed buffer is 128 * 512 = 65536 bytes and every pixel has zero alpha,
        /// which makes the image fully transparent.
        /// </summary>
        internal static ImageSource GetDummyImage()
        {
        var pf = System.Windows.Media.PixelFormats.Bgra32;
        int width = 128;
        int height = width;
        int stride = width * pf.BitsPerPixel / 8;
        return System.Windows.Media.Imaging.BitmapSource.Create(
            width, height, 96, 96, pf, null,
            new byte[height * stride], stride);
        }
        /// <summary>
        /// Width is the distance from corner 0 to corner 1, and height from corner 0 to corner 3.
        /// Corners (0,10), (20,10), (20,0), (0,0) give 20 by 10, and rotating those corners leaves
        /// both values unchanged.
        /// </summary>
        private void CalcSize()
        {
            // 가로
            _width = Math.Sqrt(Math.Pow(_bound[0].x - _bound[1].x, 2) + Math.Pow(_bound[0].y - _bound[1].y, 2));

            // 세로
            _height = Math.Sqrt(Math.Pow(_bound[0].x - _bound[3].x, 2) + Math.Pow(_bound[0].y - _bound[3].y, 2));
        }

        /// <summary>
        /// Set Image Border
        /// </summary>
        /// <param name="draw">Draw boarder or not</param>
        public override void SetIsDrawBorder(bool draw)
        {
            // The border flag is kept on the base object and copied to the image control, which
            // draws it; fill is handled the same way below.
            base.SetIsDrawBorder(draw);
            if (ImageCtrl != null)
            {
                this.ImageCtrl.IsDrawBorder = draw;
            }
        }
        public override void SetIsDrawFill(bool draw)
        {
            base.SetIsDrawFill(draw);
            if (ImageCtrl != null)
            {
                this.ImageCtrl.IsDrawFill = draw;
            }
        }

        #endregion

        #region Public Methods

        #region Bitmap Image Processing

        /// <summary>
        /// 비트맵 이미지 이름 설정
        /// </summary>
        /// <param name="strBitmapName"></param>
        public void SetBitmapName(string strBitmapName)
        {
            // The name is only stored and written to the BitmapName element; loading the picture
            // does not use it.
            _bitmapName = strBitmapName;
        }

        public string GetBitmapName()
        {
            return _bitmapName;
        }

        /// <summary>
        /// 비트맵 이미지 설정
        /// </summary>
        /// <param name="strImgFilePath"></param>
        public bool SetImage(string strImgFilePath, ref string strError)
        {
            // Check File
            if (!System.IO.File.Exists(strImgFilePath))
                return false;

            // A missing file returns false before this point, without setting strError or the
            // stored path. From here on the path is recorded even if decoding below fails.
            _imgFilePath = strImgFilePath;

            // Initalize Image
            try
            {
                System.Windows.Media.Imaging.BitmapImage bitmap = new System.Windows.Media.Imaging.BitmapImage();

                using (System.IO.FileStream fs = System.IO.File.OpenRead(strImgFilePath))
                {
                    bitmap.BeginInit();
                    // With OnLoad caching, the whole image is decoded during EndInit, so the
                    // stream can be closed straight away without leaving the file open.
                    bitmap.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                    bitmap.StreamSource = fs;
                    bitmap.EndInit();
                    fs.Close();
                }
                // Assigning Source swaps the displayed picture; the control's Width and Height are
                // not changed here.
                this.ImageCtrl.Source = bitmap;

                return true;
            }
            catch (System.Exception ex)
            {
                // Any IO or decoding error is reported through strError and false, and the
                // previous Source stays in place.
                strError = ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Sets a ready-made source without touching the stored path, so GetImagePath and the saved
        /// XML still name the last file given to the path overload.
        /// </summary>
        public void SetImage(System.Windows.Media.ImageSource image)
        {
            ImageCtrl.Source = image;
        }

        /// <summary>
        /// Bitmap 이미지 경로 반환
        /// </summary>
        /// <returns></returns>
        public string GetImagePath()
        {
            return _imgFilePath;
        }

        #endregion

        #region Dimension Related Methods

        /// <summary>
        /// 경계 상자 좌표 설정
        /// </summary>
        /// <param name="left">왼쪽</param>
        /// <param name="top">위쪽</param>
        /// <param name="right">오른쪽</param>
        /// <param name="bottom">아래쪽</param>
        public void SetPosition(double left, double top, double right, double bottom)
        {
            // The base setter is called rather than this class's override, so only the stored
            // angle is reset to 0 and the existing corners are not rotated. It must come first,
            // because CalcBound writes corners only when the angle is 0.
            base.SetRotateAngle(0.0);
            CalcBound(left, top, right, bottom);

            // The marker is not recomputed here; only the calls that invoke CalcIndexMapPos
            // refresh it.
            CalcRange();
            CalcSize();
        }
        /// <summary>
        /// center, width,height로 바운딩 설정
        /// </summary>
        /// <param name="cx"></param>
        /// <param name="cy"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void SetCenterPosition(double cx, double cy, double width = 1.0, double height = 1.0)
        {
            // Sizes of zero or below fall back to 1.0, so the box never collapses or turns inside
            // out.
            if (width <= 0) width = 1.0;
            if (height <= 0) height = 1.0;

            // Y grows upward here, so top is cy + height / 2. For cx 5, cy 5, width 4 and height 2
            // this gives left 3, right 7, top 6 and bottom 4.
            double left = cx - width / 2.0;
            double right = cx + width / 2.0;
            double top = cy + height / 2.0;
            double bottom = cy - height / 2.0;

            SetPosition(left, top, right, bottom);
        }
        /// <summary>
        /// Resize
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void SetSize(double width = 1.0, double height = 1.0)
        {
            if (width <= 0) width = 1.0;
            if (height <= 0) height = 1.0;

            // The current center comes from the axis-aligned range, so the box stays centered
            // where it was. Because SetPosition resets the angle, a rotated image comes back
            // unrotated at the new size.
            double cx = (MinX + MaxX) / 2.0;
            double cy = (MinY + MaxY) / 2.0;
            SetCenterPosition(cx, cy, width, height);
        }
        #endregion

        #region IndexMap Postion Methods

        /// <summary>
        /// create IndexMap Bound
        /// </summary>
        /// <param name="minx">minimum x</param>
        /// <param name="miny">minimum y</param>
        /// <param name="maxx">maximum x</param>
        /// <param name="maxy">maximum y</param>
        public void SetIndexMapBound(double minx, double miny, double maxx, double maxy)
        {
            // Storing the box remaps the marker at once; calling this before SetPosInIndexMap maps
            // a center that is still (0,0,0).
            _indexMapMinx = minx;
            _indexMapMiny = miny;
            _indexMapMaxx = maxx;
            _indexMapMaxy = maxy;

            CalcIndexMapPos();
        }

        /// <summary>
        /// Index Map Bound 얻기
        /// </summary>
        /// <param name="minx"></param>
        /// <param name="miny"></param>
        /// <param name="maxx"></param>
        /// <param name="maxy"></param>
        public void GetIndexMapBound(ref double minx, ref double miny, ref double maxx, ref double maxy)
        {
            minx = _indexMapMinx;
            miny = _indexMapMiny;
            maxx = _indexMapMaxx;
            maxy = _indexMapMaxy;
        }

        /// <summary>
        /// IndexMap내에서의 위치 설정
        /// </summary>
        /// <param name="x">가상좌표계 x</param>
        /// <param name="y">가상좌표계 y</param>
        /// <param name="z">가상좌표계 z</param>
        public void SetPosInIndexMap(double x, double y, double z)
        {
            // Setting a position turns the marker on; nothing in this class turns it off again
            // except loading a false IsIndexMap value.
            _isIndexMap = true;

            _indexMapCenter.x = x;
            _indexMapCenter.y = y;
            _indexMapCenter.z = z;

            CalcIndexMapPos();
        }

        /// <summary>
        /// get Position in IndexMap
        /// </summary>
        /// <returns></returns>
        public XVertex3d GetPosInIndexMap()
        {
            // Returns the stored vertex itself, so edits made through it change the center without
            // recomputing IndexMapPos.
            return _indexMapCenter;
        }

        /// <summary>
        /// check IndexMap 
        /// </summary>
        /// <returns></returns>
        public bool IsIndexMap()
        {
            // A side that is exactly 0 counts as no index map, so a box such as (0, 0, 1000, 1000)
            // makes this return false even after SetPosInIndexMap.
            if (_indexMapMinx == 0 || _indexMapMiny == 0 || _indexMapMaxx == 0 || _indexMapMaxy == 0)
            {
                return false;
            }

            return _isIndexMap;
        }

        /// <summary>
        /// image object의 가상좌표계 좌표 계산
        /// </summary>
        private void CalcIndexMapPos()
        {
            //object center
            double cx = (MinX + MaxX) / 2.0;
            // The center of the axis-aligned range is the pivot used both to undo the rotation and
            // to reapply it.
            double cy = (MinY + MaxY) / 2.0;

            // Anno 크기 계산
            double annoMinx = System.Double.MaxValue;
            double annoMiny = System.Double.MaxValue;
            double annoMaxx = double.MinValue;
            double annoMaxy = double.MinValue;

            // For an unrotated image the range is the image box itself. Otherwise the corners are
            // turned back by -RotateAngle about the center, and the min and max of those four
            // points give the image's box in its own unrotated frame.
            if (RotateAngle == 0 || RotateAngle == 360)
            {
                annoMinx = MinX;
                annoMaxx = MaxX;
                annoMiny = MinY;
                annoMaxy = MaxY;
            }
            else
            {
                XVertex3d[] pts = new XVertex3d[4];
                pts[0] = Nan.RotatePoint(_bound[0], cx, cy, -RotateAngle);
                pts[1] = Nan.RotatePoint(_bound[1], cx, cy, -RotateAngle);
                pts[2] = Nan.RotatePoint(_bound[2], cx, cy, -RotateAngle);
                pts[3] = Nan.RotatePoint(_bound[3], cx, cy, -RotateAngle);

                for (int i = 0; i < 4; ++i)
                {
                    annoMinx = (pts[i].x < annoMinx) ? pts[i].x : annoMinx;
                    annoMiny = (pts[i].y < annoMiny) ? pts[i].y : annoMiny;
                    annoMaxx = (pts[i].x > annoMaxx) ? pts[i].x : annoMaxx;
                    annoMaxy = (pts[i].y > annoMaxy) ? pts[i].y : annoMaxy;
                }
            }

            // For an image box with x from 100 to 300 and an index map with x from 0 to 1000,
            // ratioX is 0.2, so a center x of 250 lands at 100 + 250 * 0.2 = 150. ratioY uses
            // absolute spans, so its scale is positive even when the y values are given in
            // reverse.
            double ratioX = (annoMaxx - annoMinx) / (_indexMapMaxx - _indexMapMinx);
            double ratioY = Math.Abs(annoMaxy - annoMiny) / Math.Abs(_indexMapMaxy - _indexMapMiny);

            // Y is mapped in the same direction as x: a larger index map y lands at a larger
            // annotation y, starting from annoMiny.
            IndexMapPos.x = annoMinx + (_indexMapCenter.x - _indexMapMinx) * ratioX;
            IndexMapPos.y = annoMiny + (_indexMapCenter.y - _indexMapMiny) * ratioY;

            // out of range check
            if (IndexMapPos.x < annoMinx) IndexMapPos.x = annoMinx;
            // Centers outside the index map box are clamped to the image's unrotated edges, so the
            // marker stays on the picture.
            if (IndexMapPos.x > annoMaxx) IndexMapPos.x = annoMaxx;

            if (IndexMapPos.y < annoMiny) IndexMapPos.y = annoMiny;
            if (IndexMapPos.y > annoMaxy) IndexMapPos.y = annoMaxy;

            //for rotation
            if (RotateAngle != 0 && RotateAngle != 360)
            {
                // The point was placed in the unrotated frame, so it is turned forward by
                // RotateAngle about the same pivot to sit on the rotated image.
                IndexMapPos = Nan.RotatePoint(IndexMapPos, cx, cy, RotateAngle);
            }
        }

        #endregion

        /// <summary>
        /// 경계 상자 좌표 계산
        /// </summary>
        /// <param name="startX">왼쪽</param>
        /// <param name="startY">위쪽</param>
        /// <param name="endX">오른쪽</param>
        /// <param name="endY">아래쪽</param>
        private void CalcBound(double startX, double startY, double endX, double endY)
        {
            // The two points are sorted into min and max, so the corners come out the same
            // whichever diagonal pair the caller passes.
            double tempMinX = double.MaxValue;
            double tempMinY = double.MaxValue;
            double tempMaxX = double.MinValue;
            double tempMaxY = double.MinValue;

            tempMinX = (startX < tempMinX) ? startX : tempMinX;
            tempMinY = (startY < tempMinY) ? startY : tempMinY;
            tempMinX = (endX < tempMinX) ? endX : tempMinX;
            tempMinY = (endY < tempMinY) ? endY : tempMinY;
            tempMaxX = (startX > tempMaxX) ? startX : tempMaxX;
            tempMaxY = (startY > tempMaxY) ? startY : tempMaxY;
            tempMaxX = (endX > tempMaxX) ? endX : tempMaxX;
            tempMaxY = (endY > tempMaxY) ? endY : tempMaxY;

            // Corners are written only while the angle is 0; at any other angle this method
            // changes nothing. The order 0 left-top, 1 right-top, 2 right-bottom, 3 left-bottom
            // (top means larger y) is what CalcSize, HitTest and the XML corner names rely on.
            if (RotateAngle == 0.0)
            {
                _bound[0].x = tempMinX;
                _bound[0].y = tempMaxY;
                _bound[0].z = 0;

                _bound[1].x = tempMaxX;
                _bound[1].y = tempMaxY;
                _bound[1].z = 0;

                _bound[2].x = tempMaxX;
                _bound[2].y = tempMinY;
                _bound[2].z = 0;

                _bound[3].x = tempMinX;
                _bound[3].y = tempMinY;
                _bound[3].z = 0;
            }
        }

        /// <summary>
        /// 개체의 최소/최대 들을 계산
        /// </summary>
        public override void CalcRange()
        {
            // The range resets to opposite extremes and then folds in every corner, giving the
            // axis-aligned box around the corners even when they are rotated.
            MinY = MinZ = MinX = double.MaxValue;
            MaxY = MaxZ = MaxX = double.MinValue;

            foreach (var v in _bound)
            {
                // A null corner stops the fold early, leaving the range built only from the
                // corners before it.
                if (v == null) return;

                MinX = (v.x < MinX) ? v.x : MinX;
                MinY = (v.y < MinY) ? v.y : MinY;
                MinZ = (v.z < MinZ) ? v.z : MinZ;
                MaxX = (v.x > MaxX) ? v.x : MaxX;
                MaxY = (v.y > MaxY) ? v.y : MaxY;
                MaxZ = (v.z > MaxZ) ? v.z : MaxZ;
            }
        }

        /// <summary>
        /// 마우스 클릭/마우스 호버 체크
        /// </summary>
        /// <param name="vt">화면 좌표</param>
        /// <param name="wpp">lftPointSize == rghPointSize == botPointSize == topPointSize 인 객체</param>
        /// <param name="hit">히트 함수</param>
        /// <returns>선택 객체</returns>
        internal override NanObj HitTest(XVertex3d vt, double wpp, ref XHitFlag hit)
        {
            // Check Hide
            if (Hide)
            {
                // A hidden annotation never reports a hit.
                hit.Flag = eHitFlag.NON;
                hit.Index = -1;

                return null;
            }
            // Check Rotate Tag Over
            if (IsRotatable && CtrlRotate != null && CtrlRotate.IsMouseOver)
            {
                // The rotate handle is checked before any geometry, so hovering over it wins over
                // corners underneath. Its state comes from the handle's own IsMouseOver, not from
                // vt.
                hit.Flag = eHitFlag.ROTATE;
                hit.Index = -1;

                return this;
            }

            // vertexSize grows linearly with wpp, and buffer adds half the line thickness, in
            // ThickUnit units, on top of it.
            double vertexSize = wpp * Nan.XVCOBJ_HITTEST_WIDTH;
            double buffer = vertexSize + ThickUnit * (LineThick * 0.5);

            // check outofrange
            if (vt.x < MinX - buffer || vt.x > MaxX + buffer || vt.y < MinY - buffer || vt.y > MaxY + buffer)
            {
                // A quick reject: points outside the range grown by buffer on every side skip the
                // polygon tests.
                hit.Flag = eHitFlag.NON;
                hit.Index = -1;

                return null;
            }

            // check line
            hit = Nan.IsPtOnPoly(vt, _bound, vertexSize, buffer, true, false);

            // on VERTEX
            if (hit.Flag == eHitFlag.VERTEX)
            {
                // IsPtOnPoly reports the vertex by its position in _bound, which CalcBound fills
                // left-top, right-top, right-bottom, left-bottom. Each index becomes the matching
                // corner flag, and the flag's numeric value replaces the index.
                switch (hit.Index)
                {
                    case 0:
                        hit.Flag = eHitFlag.LEFT_TOP;
                        hit.Index = (int)eHitFlag.LEFT_TOP;
                        break;

                    case 1:
                        hit.Flag = eHitFlag.RIGHT_TOP;
                        hit.Index = (int)eHitFlag.RIGHT_TOP;
                        break;

                    case 2:
                        hit.Flag = eHitFlag.RIGHT_BOTTOM;
                        hit.Index = (int)eHitFlag.RIGHT_BOTTOM;
                        break;

                    case 3:
                        hit.Flag = eHitFlag.LEFT_BOTTOM;
                        hit.Index = (int)eHitFlag.LEFT_BOTTOM;
                        break;
                    // Any other vertex index is treated as the left-top corner.
                    default:
                        hit.Flag = eHitFlag.LEFT_TOP;
                        hit.Index = (int)eHitFlag.LEFT_TOP;
                        break;
                }
                return this;
            }

            // on LINE
            else if (hit.Flag == eHitFlag.LINE)
            {
                // An edge hit keeps the flag and index from IsPtOnPoly unchanged.
                return this;
            }

            // Not Hit Area Check
            else
            {
                // hit area check (Collision)
                if (Nan.IsPtInPolyCN(vt, _bound))
                {
                    // A point on no corner or edge falls through to a containment test on the
                    // corner polygon, which also works for rotated images.
                    hit.Flag = eHitFlag.AREA;
                    hit.Index = -1;

                    return this;
                }
                else
                {
                    hit.Flag = eHitFlag.NON;
                    hit.Index = -1;

                    return null;
                }
            }
        }

        /// <summary>
        /// 개체 이동
        /// </summary>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        /// <param name="dz"></param>
        /// <param name="hitIndex"></param>
        internal override void MoveObject(double dx, double dy, double dz = 0, int hitIndex = -1)
        {
            // A move with zero x and y returns early, even when dz is not zero.
            if (dx == 0 && dy == 0)
                return;

            for (int i = 0; i < _bound.Length; i++)
            {
                _bound[i].x += dx;
                _bound[i].y += dy;
                _bound[i].z += dz;
            }

            // The marker follows the image by the same x and y offset instead of being remapped.
            // Translation keeps width and height, so only the range is refreshed.
            if (IsIndexMap())
            {
                IndexMapPos.x += dx;
                IndexMapPos.y += dy;
            }

            CalcRange();
        }

        /// <summary>
        /// 개체 이동 스케일
        /// </summary>
        /// <param name="nFlag"></param>
        /// <param name="dx"></param>
        /// <param name="dy"></param>
        /// <param name="dz"></param>
        /// <param name="cx"></param>
        /// <param name="cy"></param>
        /// <param name="cz"></param>
        /// <param name="setCenter"></param>
        /// <param name="isSame"></param>
        internal override void MoveScale(int nFlag, double dx, double dy, double dz = 0, double cx = 0, double cy = 0, double cz = 0, bool setCenter = false, bool isSame = false)
        {

            // Scaling is refused when the object is not scalable or the drag has no x or y
            // movement.
            if (!IsScalable)
                return;
            if ((dx == 0 && dy == 0))
                return;

            XVertex3d center = new XVertex3d(0, 0, 0);
            // calculate scale factor
            XVertex3d sfact = GetMoveScaleFactor(out center,
                                                  nFlag,
                                                  dx, dy, dz,
                                                  cx, cy, cz,
                                                  setCenter);

            // nothing to do
            if (sfact == null || sfact == new XVertex3d(1, 1, 1))
                return;

            // ChangeScale receives the factors by reference, so the values used below are whatever
            // it leaves in sfact.
            ChangeScale(ref sfact, isSame);

            // Without a caller-given pivot, the current range center is used. cx and cy only steer
            // the unrotate and re-rotate steps; the scaling itself is about the center returned by
            // GetMoveScaleFactor.
            if (!setCenter)
            {
                cx = (MinX + MaxX) / 2.0;
                cy = (MinY + MaxY) / 2.0;

            }

            foreach (var v in _bound)
            {
                if (v != null)
                {
                    //degree rollback
                    XVertex3d rotatedVertex = Nan.RotatePoint(v, cx, cy, -RotateAngle);

                    // Each corner is taken back to the unrotated frame, scaled relative to center,
                    // and turned forward again, so a rotated image grows along its own sides. For
                    // example, an unrotated x of 10 with center x 0 and sfact.x 2 becomes 20.
                    rotatedVertex = rotatedVertex - center;
                    rotatedVertex.x *= sfact.x;
                    rotatedVertex.y *= sfact.y;
                    rotatedVertex.z *= sfact.z;
                    XVertex3d scaledVertex = Nan.RotatePoint(rotatedVertex + center, cx, cy, RotateAngle);

                    v.x = scaledVertex.x;
                    v.y = scaledVertex.y;
                    v.z = scaledVertex.z;
                }
            }
            // Scaling changes the size, so CalcSize runs as well as CalcRange. The marker is then
            // remapped onto the new box rather than shifted.
            CalcRange();
            CalcSize();

            if (IsIndexMap())
            {
                CalcIndexMapPos();
            }
        }

        /// <summary>
        /// 개체 이동 스케일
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
            // When isInGroup is true, the IsScalable check is skipped.
            if (!IsScalable && !isInGroup)
                return;
            // A null base point, or factors of exactly 1 on both axes, leaves the object
            // unchanged.
            if (vBasePoint == null || (scaleX == 1 && scaleY == 1))
                return;

            ChangeScale(ref scaleX, ref scaleY, isSameRatio);

            // The pivot is computed once before the loop, so every corner uses the same center
            // rather than one shifted by corners already moved.
            double cx = (MinX + MaxX) / 2.0;
            double cy = (MinY + MaxY) / 2.0;

            foreach (var v in _bound)
            {
                if (v != null)
                {
                    // Each corner is overwritten component by component, so the XVertex3d
                    // instances in _bound stay the same objects.
                    XVertex3d scaledVertex = Nan.CalcScalingVertex(v, vBasePoint, scaleX, scaleY, cx, cy, RotateAngle);

                    v.x = scaledVertex.x;
                    v.y = scaledVertex.y;
                    v.z = scaledVertex.z;
                }
            }
            CalcRange();
            CalcSize();

            if (IsIndexMap())
            {
                CalcIndexMapPos();
            }
        }

        /// <summary>
        /// Multi Selection Scaling
        /// </summary>
        /// <param name="scaleX"></param>
        /// <param name="scaleY"></param>
        /// <param name="changeCx"></param>
        /// <param name="changeCy"></param>
        /// <param name="isSameRatio"></param>
        internal override void MoveScaleInGroup(XVertex3d vBasePoint, double scaleX, double scaleY, double changeCx, double changeCy, bool isSameRatio = false)
        {
            // Keep Ratio
            MoveScale(vBasePoint, scaleX, scaleY, isSameRatio, -1, 0, 0, true);

            // 중앙점 찾기
            double xCenter = (Bound.Min(t => t.x) + Bound.Max(t => t.x)) / 2;
            // After scaling, the corners' center is moved to (changeCx, changeCy). A center at
            // (10, 10) with a target of (15, 5) gives dx 5 and dy -5, and MoveObject shifts the
            // corners and the marker by that amount.
            double yCenter = (Bound.Min(t => t.y) + Bound.Max(t => t.y)) / 2;
            double dx = changeCx - xCenter;
            double dy = changeCy - yCenter;

            // 이동할 좌표 계산
            MoveObject(dx, dy, 0, -1);

            // MoveObject does not recompute size, so CalcSize runs here after the move.
            CalcSize();
        }
        /// <summary>
        /// Multi Selection Scaling
        /// </summary>
        /// <param name="sfx0"></param>
        /// <param name="sfx1"></param>
        /// <param name="sfy0"></param>
        /// <param name="sfy1"></param>
        internal override void MoveScaleInGroup(double sfx0, double sfx1, double sfy0, double sfy1)
        {
            // CalcObjectScale turns the group's coefficients into coefficients for this object
            // plus its new center, and all of them are passed to ApplyScale.
            double obj_sfx0, obj_sfx1, obj_sfy0, obj_sfy1;
            double obj_changed_cx, obj_changed_cy;

            CalcObjectScale(sfx0, sfx1, sfy0, sfy1, out obj_sfx0, out obj_sfx1, out obj_sfy0, out obj_sfy1,
                            out obj_changed_cx, out obj_changed_cy);

            // Image의 중앙을 구한다.

            double cx = (_bound.Min(t => t.x) + _bound.Max(t => t.x)) / 2;
            // The pivot is the midpoint of the corners' x and y extremes, taken before any corner
            // changes.
            double cy = (_bound.Min(t => t.y) + _bound.Max(t => t.y)) / 2;

            ApplyScale(obj_sfx0, obj_sfx1, obj_sfy0, obj_sfy1, cx, cy, obj_changed_cx, obj_changed_cy);
        }

        /// <summary>
        /// Each corner is mapped by x' = x * obj_sfx1 + obj_sfx0 and y' = y * obj_sfy1 + obj_sfy0.
        /// With obj_sfx1 = 2 and obj_sfx0 = -10, x 15 becomes 20; a negative factor mirrors the
        /// axis. z is left unchanged.
        /// </summary>
        internal void ApplyScale(double obj_sfx0, double obj_sfx1, double obj_sfy0, double obj_sfy1
            , double cx, double cy, double obj_changedCx, double obj_changedCy)
        {
            XVertex3d bound = null;
            foreach (var v in _bound)
            {
                // 회전에 따라 보정
                if (RotateAngle != 0 && RotateAngle != 360)
                {
                    // A rotated image is turned back about its old center before the linear map,
                    // so the map acts along the image's own axes.
                    bound = Nan.RotatePoint(v, cx, cy, -RotateAngle);
                }
                else
                {
                    bound = new XVertex3d(v);
                }
                // Y축으로 뒤집을 경우 필요
                bound.x = bound.x * obj_sfx1 + obj_sfx0;
                bound.y = bound.y * obj_sfy1 + obj_sfy0;

                // 다시 원래 회전각으로 복구 후
                // 중앙점 이동
                if (RotateAngle != 0 && RotateAngle != 360)
                {

                    // The corner is turned forward about the new center supplied by the caller,
                    // not about the old pivot.
                    bound = Nan.RotatePoint(bound, obj_changedCx, obj_changedCy, RotateAngle);
                }

                v.x = bound.x;
                v.y = bound.y;
            }

            // CalcRange must run before CalcIndexMapPos, which reads the range's center and
            // extents.
            CalcRange();
            CalcSize();
            if (IsIndexMap())
            {
                CalcIndexMapPos();
            }
        }
        /// <summary>
        /// 개체 회전 (원점 불명, 중앙 회전)
        /// </summary>
        /// <param name="diffAngle"></param>
        internal override void RotateObject(double diffAngle)
        {
            // Rotation needs both IsRotatable and IsAvailable, and it uses the center of the
            // axis-aligned range as the pivot.
            if (!IsRotatable)
                return;

            if (!IsAvailable())
                return;

            // Get Rotation Center Vertex
            double cx = (MinX + MaxX) / 2.0;
            double cy = (MinY + MaxY) / 2.0;

            RotateObject(diffAngle, cx, cy);
        }

        /// <summary>
        /// 개체 회전 (원점 지정)
        /// </summary>
        /// <param name="diffAngle"></param>
        /// <param name="cx"></param>
        /// <param name="cy"></param>
        internal override void RotateObject(double diffAngle, double cx, double cy)
        {
            // This overload repeats the checks because it can also be reached directly, with a
            // pivot from outside.
            if (!IsRotatable)
                return;

            if (!IsAvailable())
                return;

            XVertex3d rotate = null;

            // Rotate Bounds
            foreach (var v in _bound)
            {
                if (v != null)
                {
                    // Only x and y are rotated; z keeps its value.
                    rotate = Nan.RotatePoint(v, cx, cy, diffAngle);
                    v.x = rotate.x;
                    v.y = rotate.y;
                }
            }

            // Rotate IndexMap Image
            if (IsIndexMap())
            {
                // The marker turns with the image about the same pivot instead of being remapped.
                rotate = Nan.RotatePoint(IndexMapPos, cx, cy, diffAngle);
                IndexMapPos.x = rotate.x;
                IndexMapPos.y = rotate.y;
            }

            // Set Angle
            base.SetRotateAngle(RotateAngle + diffAngle);

            // The stored angle is the running sum of every difference, set through the base setter
            // so this override is not entered again. Only the range is refreshed, because rotation
            // keeps Width and Height.
            CalcRange();
        }

        /// <summary>
        /// 개체 각도 설정
        /// </summary>
        /// <param name="angle"></param>
        public override void SetRotateAngle(double angle)
        {
            // The absolute angle is turned into a difference and applied about the range center;
            // with RotateAngle at 30 and angle 90, the image turns by 60.
            if (!IsRotatable)
                return;

            double diffAngle = angle - RotateAngle;
            RotateObject(diffAngle);
        }

        /// <summary>
        /// Normalize
        /// </summary>
        /// <param name="sfX0"></param>
        /// <param name="sfX1"></param>
        /// <param name="sfY0"></param>
        /// <param name="sfY1"></param>
        internal override void Normalize(double sfX0, double sfX1, double sfY0, double sfY1)
        {
            // Only an image with an active index map recomputes range and marker here; size is
            // recomputed for every image after the base normalization.
            base.Normalize(sfX0, sfX1, sfY0, sfY1);
            if (IsIndexMap())
            {
                CalcRange();
                CalcIndexMapPos();
            }
            CalcSize();
        }
        #endregion

        #region Class-Specific Methods

        /// <summary>
        /// 리소스 반환
        /// </summary>
        /// <param name="resList"></param>
        internal override void GetResources(ref List<string> resList)
        {
            // The stored path is added as it is, which is an empty string when no file has been
            // loaded.
            resList.Add(_imgFilePath);
        }

        /// <summary>
        /// 주석 타입 문자열
        /// </summary>
        /// <returns></returns>
        public static string ToObjectString()
        {
            // The type name is also the XML element name that GenerateObjXMLElem writes and
            // LoadObjFromXMLElem checks.
            return typeof(NanBitmap).Name;
        }

        /// <summary>
        /// 경로가 기준 폴더 안에 있는지 확인
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string path)
        {
            // Combining with "." and calling GetFullPath gives an absolute directory. A trailing
            // separator is added so that a base of /docs does not accept /docs2/a.png. The
            // comparison ignores case, and any path error returns false.
            try
            {
                string root = System.IO.Path.GetFullPath(System.IO.Path.Combine(baseDir ?? string.Empty, "."));
                if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                    root += System.IO.Path.DirectorySeparatorChar;
                string full = System.IO.Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        #endregion
        #region XML IO Methods

        /// <summary>
        /// Draw XML Element 생성
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        protected internal override XmlElement GenerateDrawInfoXMLElem(XmlDocument doc)
        {
            // Set BasicDraw Info.
            XmlElement xeDrawProperty = base.GenerateDrawInfoXMLElem(doc);
            // Without the base draw element there is nowhere to attach the color, so null is
            // passed through.
            if (xeDrawProperty == null)
                return xeDrawProperty;

            // IndexMap Color
            byte byRed = 0, byBlue = 0, byGreen = 0, byAlpha = 0;

            string strDrawProperty = string.Empty;

            // IndexMap Color
            XmlElement xeIndexMapColor = doc.CreateElement("IndexMapColor");

            if (xeIndexMapColor != null)
            {
                Nan.GetColorValue(IndexMapColor, ref byRed, ref byGreen, ref byBlue, ref byAlpha);

                // Channels are written in the order red, green, blue, alpha, so Colors.Red becomes
                // "255,0,0,255".
                strDrawProperty = string.Format("{0},{1},{2},{3}", byRed, byGreen, byBlue, byAlpha);

                xeIndexMapColor.InnerText = strDrawProperty;

                xeDrawProperty.AppendChild(xeIndexMapColor);
            }

            return xeDrawProperty;
        }

        /// <summary>
        /// Draw XML Element 읽기
        /// </summary>
        /// <param name="elem"></param>
        /// <returns></returns>
        protected internal override bool LoadDrawInfoFromXMLElem(XmlElement elem)
        {
            if (elem == null)
                return false;

            // Accepts either the DrawProperties element itself or a parent that holds it as a
            // child; with neither, the load fails.
            if (elem.Name != "DrawProperties")
            {
                elem = elem.SelectSingleNode("DrawProperties") as XmlElement;

                if (elem == null)
                    return false;
            }

            // XmlElement Text
            base.LoadDrawInfoFromXMLElem(elem);

            string strDrawProperty = string.Empty;

            // IndexMap Color
            XmlElement xeIndexMapColor = elem.SelectSingleNode("IndexMapColor") as XmlElement;

            if (xeIndexMapColor != null)
            {
                // Red is the fallback color. The local variable hides the field, which is why the
                // explicit this is needed to store it.
                Color IndexMapColor = Nan.ConvStringColorToColor(xeIndexMapColor.InnerText, Colors.Red, true);
                this.IndexMapColor = IndexMapColor;
            }

            return true;
        }

        /// <summary>
        /// 선택된 Object 정보 XML Element 생성
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        internal override XmlElement GenerateObjXMLElem(XmlDocument doc)
        {
            if (doc == null)
                return null;

            XmlElement xeNanBitmap = doc.CreateElement(ToObjectString());

            // Set Basic Info.
            SetBasicInfoXMLAttribute(xeNanBitmap);

            XmlElement xeDrawInfo = GenerateDrawInfoXMLElem(doc);
            if (xeDrawInfo != null)
            {
                xeNanBitmap.AppendChild(xeDrawInfo);
            }

            string strBounds = string.Empty;

            // Set Bounds
            XmlElement xeBounds = doc.CreateElement("Bounds");
            if (xeBounds != null)
            {
                XmlElement xeLT = doc.CreateElement("LeftTop");
                if (xeLT != null)
                {
                    // Corners are written in _bound order as "x,y,z", using invariant culture and
                    // 12 decimals, under names that match CalcBound's corner order.
                    strBounds = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", _bound[0].x, _bound[0].y, _bound[0].z);

                    xeLT.InnerText = strBounds;

                    xeBounds.AppendChild(xeLT);
                }

                XmlElement xeRT = doc.CreateElement("RightTop");
                if (xeRT != null)
                {
                    strBounds = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", _bound[1].x, _bound[1].y, _bound[1].z);

                    xeRT.InnerText = strBounds;

                    xeBounds.AppendChild(xeRT);
                }

                XmlElement xeRB = doc.CreateElement("RightBottom");
                if (xeRB != null)
                {
                    strBounds = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", _bound[2].x, _bound[2].y, _bound[2].z);

                    xeRB.InnerText = strBounds;

                    xeBounds.AppendChild(xeRB);
                }

                XmlElement xeLB = doc.CreateElement("LeftBottom");
                if (xeLB != null)
                {
                    strBounds = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", _bound[3].x, _bound[3].y, _bound[3].z);

                    xeLB.InnerText = strBounds;

                    xeBounds.AppendChild(xeLB);
                }

                xeNanBitmap.AppendChild(xeBounds);
            }

            // Bitmap Image Path
            XmlElement xeImgPath = doc.CreateElement("ResourcePath");
            if (xeImgPath != null)
            {


                // Only the file name is kept, placed under a Datas folder, so the saved path is
                // relative; loading combines it with the XML file's own folder.
                string strFileName = System.IO.Path.GetFileName(_imgFilePath);
                strBounds = System.IO.Path.Combine("Datas", strFileName);
                xeImgPath.InnerText = strBounds;

                xeNanBitmap.AppendChild(xeImgPath);
            }

            // Bitmap Name
            XmlElement xeBitmapName = doc.CreateElement("BitmapName");
            if (xeBitmapName != null)
            {
                xeBitmapName.InnerText = _bitmapName;

                xeNanBitmap.AppendChild(xeBitmapName);
            }

            // IndexMap Check
            XmlElement xeIsIndexMap = doc.CreateElement("IsIndexMap");
            if (xeIsIndexMap != null)
            {
                // bool.ToString writes "True" or "False", which Convert.ToBoolean reads back on
                // load.
                xeIsIndexMap.InnerText = this._isIndexMap.ToString();
                xeNanBitmap.AppendChild(xeIsIndexMap);
            }

            // IndexMap Bound
            XmlElement xeIndexMapBound = doc.CreateElement("IndexMapBound");
            if (xeIndexMapBound != null)
            {
                // The order is minx, maxx, miny, maxy rather than the min pair followed by the max
                // pair, and the loader reads the four values in this same order.
                strBounds = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12},{3:f12}", _indexMapMinx, _indexMapMaxx, _indexMapMiny, _indexMapMaxy);

                xeIndexMapBound.InnerText = strBounds;

                xeNanBitmap.AppendChild(xeIndexMapBound);
            }

            // Bitmap Image Opacity
            XmlElement xeOpacity = doc.CreateElement("ImageOpacity");
            if (xeOpacity != null)
            {
                // Opacity is formatted with the current culture and two decimals, and the loader
                // parses it with the current culture as well.
                xeOpacity.InnerText = string.Format("{0:F2}", this.ImageCtrl.Opacity);
                xeNanBitmap.AppendChild(xeOpacity);
            }

            // center in IndexMap
            XmlElement xeCenterIndexMap = doc.CreateElement("IndexMapCenter");
            if (xeCenterIndexMap != null)
            {
                // Both the virtual center and the computed marker position are saved, so loading
                // restores the marker without recomputing it.
                strBounds = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", _indexMapCenter.x, _indexMapCenter.y, _indexMapCenter.z);

                xeCenterIndexMap.InnerText = strBounds;

                xeNanBitmap.AppendChild(xeCenterIndexMap);
            }

            // point in IndexMap
            XmlElement xePointIndexMap = doc.CreateElement("IndexMapPosition");
            if (xePointIndexMap != null)
            {
                strBounds = string.Format(CultureInfo.InvariantCulture, "{0:f12},{1:f12},{2:f12}", IndexMapPos.x, IndexMapPos.y, IndexMapPos.z);

                xePointIndexMap.InnerText = strBounds;

                xeNanBitmap.AppendChild(xePointIndexMap);
            }

            return xeNanBitmap;
        }

        /// <summary>
        /// Object 정보 XML Element 읽기
        /// </summary>
        /// <param name="elem"></param>
        /// <returns></returns>
        internal override bool LoadObjFromXMLElem(XmlElement elem)
        {
            if (elem == null)
                return false;

            // An element for another annotation type is rejected before any state changes.
            if (elem.Name != ToObjectString())
            {
                return false;
            }

            // Get Basic I/O
            this.GetBasicInfoXMLAttribute(elem);
            // Get Draw I/O
            this.LoadDrawInfoFromXMLElem(elem);

            string strElemInfo = string.Empty;

            XmlElement xeBounds = elem.SelectSingleNode("Bounds") as XmlElement;

            if (xeBounds != null)
            {
                XmlElement xeLT = xeBounds.SelectSingleNode("LeftTop") as XmlElement;
                if (xeLT != null)
                {
                    strElemInfo = xeLT.InnerText;
                    // Values go straight into the existing corner vertices; a missing corner
                    // element leaves that corner as it was.
                    Nan.GetPosFromString(strElemInfo, ref _bound[0].x, ref _bound[0].y, ref _bound[0].z);
                }

                XmlElement xeRT = xeBounds.SelectSingleNode("RightTop") as XmlElement;
                if (xeRT != null)
                {
                    strElemInfo = xeRT.InnerText;
                    Nan.GetPosFromString(strElemInfo, ref _bound[1].x, ref _bound[1].y, ref _bound[1].z);
                }

                XmlElement xeRB = xeBounds.SelectSingleNode("RightBottom") as XmlElement;
                if (xeRB != null)
                {
                    strElemInfo = xeRB.InnerText;
                    Nan.GetPosFromString(strElemInfo, ref _bound[2].x, ref _bound[2].y, ref _bound[2].z);
                }

                XmlElement xeLB = xeBounds.SelectSingleNode("LeftBottom") as XmlElement;
                if (xeLB != null)
                {
                    strElemInfo = xeLB.InnerText;
                    Nan.GetPosFromString(strElemInfo, ref _bound[3].x, ref _bound[3].y, ref _bound[3].z);
                }
            }
            // The range and size are computed from the loaded corners.
            CalcRange();
            CalcSize();

            // Bitmap Image Path
            XmlElement xeImgPath = elem.SelectSingleNode("ResourcePath") as XmlElement;
            if (xeImgPath != null)
            {
                // The image path is resolved against the folder of the document being read; the
                // owner document has to be an NXmlDocument for this cast to succeed.
                var dir = System.IO.Path.GetDirectoryName(((NXmlDocument)elem.OwnerDocument).FilePath);
                strElemInfo = xeImgPath.InnerText;
                strElemInfo = System.IO.Path.Combine(dir, strElemInfo);
                string strError = String.Empty;
                // A path that resolves outside that folder, or that cannot be loaded, falls back
                // to the blank placeholder, with the control sized to its dimensions. When the
                // folder check fails, SetImage is never called, so the stored path is not updated.
                if (!IsInsideFolder(dir, strElemInfo) || !SetImage(strElemInfo, ref strError))
                {
                    ImageSource imgSrcDummy = GetDummyImage();
                  
                    SetImage(imgSrcDummy);

                       ImageCtrl.Width = imgSrcDummy.Width;
                    ImageCtrl.Height = imgSrcDummy.Height;
                }
            }

            // Bitmap Name
            XmlElement xeBitmapName = elem.SelectSingleNode("BitmapName") as XmlElement;
            if (xeBitmapName != null)
            {
                _bitmapName = xeBitmapName.InnerText;
            }

            // IndexMap Check
            XmlElement xeIsIndexMap = elem.SelectSingleNode("IsIndexMap") as XmlElement;
            if (xeIsIndexMap != null)
            {
                // Text that is not a boolean string makes Convert.ToBoolean throw, which ends the
                // load at this point.
                _isIndexMap = Convert.ToBoolean(xeIsIndexMap.InnerText);
            }

            // IndexMap Bound
            XmlElement xeIndexMapBound = elem.SelectSingleNode("IndexMapBound") as XmlElement;
            if (xeIndexMapBound != null)
            {
                strElemInfo = xeIndexMapBound.InnerText;
                // The values are read in the same minx, maxx, miny, maxy order the writer uses.
                Nan.GetPosFromString(strElemInfo, ref _indexMapMinx, ref _indexMapMaxx, ref _indexMapMiny, ref _indexMapMaxy);
            }

            // Bitmap Image Opacity
            XmlElement xeOpacity = elem.SelectSingleNode("ImageOpacity") as XmlElement;
            if (xeOpacity != null)
            {
                double dOpacity;
                // A value that cannot be parsed leaves the opacity unchanged.
                if (double.TryParse(xeOpacity.InnerText, out dOpacity))
                {
                    if (this.ImageCtrl != null)
                    {
                        this.ImageCtrl.Opacity = dOpacity;
                    }
                }
            }

            // IndexMap Center
            XmlElement xeCenterIndexMap = elem.SelectSingleNode("IndexMapCenter") as XmlElement;
            if (xeCenterIndexMap != null)
            {
                strElemInfo = xeCenterIndexMap.InnerText;
                Nan.GetPosFromString(strElemInfo, ref _indexMapCenter.x, ref _indexMapCenter.y, ref _indexMapCenter.z);
            }

            // IndexMap Point (Calc from Center)
            XmlElement xePointIndexMap = elem.SelectSingleNode("IndexMapPosition") as XmlElement;
            if (xePointIndexMap != null)
            {
                strElemInfo = xePointIndexMap.InnerText;
                // IndexMapPos is restored as saved rather than recomputed through CalcIndexMapPos.
                Nan.GetPosFromString(strElemInfo, ref IndexMapPos.x, ref IndexMapPos.y, ref IndexMapPos.z);
            }

            return true;
        }

        #endregion
    }
}
