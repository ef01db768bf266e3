/*
 * Keeps the default drawing properties for new annotation objects, saves them in an XML settings
 * file, and carries out the editing commands that change objects on layers. The constructor scans
 * the index-map folder, attaches the canvas, and only then loads or writes the settings. The
 * CreateNew methods copy the current defaults into new objects and convert size units with the
 * canvas's world-per-pixel ratio. Copy, paste, delete, group, ungroup, move, scale, rotate and
 * property changes record clones, with their layer and index, in command sets on the inherited
 * undo and redo stacks. Undo and Redo replay those records by index.
 */
using Elnovex.NXDL.NXAnnotation.NAnnotation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Documents;

namespace Elnovex.NXDL.NXAnnotation
{
    /// <summary>
    /// 그려지는 객체들의 속성들과 자료 구조를 가지고 있다.
    /// </summary>
    public class NObjectManager : NCommandManager
    {
        /***************************
         * 설정할 수 있는 설정값들
         * **************************/
        #region DEFAULT VALUE

        private const string _indexmapFolder = @"Canvas\Indexmap";
        /// <summary>
        /// Extension of the text file that sits beside each index-map image and holds its two
        /// corner coordinates. GetIndexmaps finds it by swapping the image's extension for this
        /// one.
        /// </summary>
        private const string _indexmapBoundFileExt = ".bnd";
        /// <summary>
        /// Full path of the settings file. The constructor sets it, and each load or save entry
        /// point rebuilds it from the resource folder whenever it is null or empty.
        /// </summary>
        private string _configFilePath = null;
        private const string _configFileName = "DrawShapeProperties.xml";
        /// <summary>
        /// The settings file lives under the resource path in this folder, with the name above.
        /// SaveDefaultDrawInfo creates the folder when it does not exist yet.
        /// </summary>
        private const string _configFileFolder = @"Canvas\DrawShapeProperties";

        #region 단위 설정 값(스케일조정, 폰트크기, 선두께, 포인트크기)

        /// <summary>
        /// Backing field for UseSizeUnit. In this file it is assigned only through the property, so
        /// the copy held by an attached canvas stays the same as this one.
        /// </summary>
        private bool _useSizeUnit = true;
        /// <summary>
        /// 그려지는 모든 객체의 크기 단위를 사용할 것인지 여부(사용 안함 설정 시 실제 지도 좌표 단위로 처리)
        /// </summary>
        public bool UseSizeUnit
        {
            get { return _useSizeUnit; }
            set
            {
                _useSizeUnit = value;
                // The field is stored first, so the value is kept even when no canvas is attached.
                // The canvas receives it only when CanvasDrawing is already set.
                if (CanvasDrawing != null) CanvasDrawing.UseSizeUnit = value;
            }
        }

        /// <summary>
        /// Starts at 5.0, the same value SetObjectProperties restores when no settings file exists.
        /// The CreateNew methods that build text pass it, with UseSizeUnit and the current wpy, to
        /// SetTextSizeUnit.
        /// </summary>
        private double _textSizeUnit = 5.0;
        /// <summary>
        /// 그려지는 모든 객체의 텍스트 크기 단위(SIZE_TYPE_PERSCREENHEIGHT_CANVAS 인 경우만)
        /// </summary>
        public double TextSizeUnit
        {
            get { return _textSizeUnit; }
            set
            {
                _textSizeUnit = value;
                if (CanvasDrawing != null) CanvasDrawing.TextSizeUnit = value;
            }
        }
        /// <summary>
        /// Passed to SetThickUnit of almost every new object, and to each part of the measuring
        /// tools, together with UseSizeUnit and the current wpy.
        /// </summary>
        private double _thickUnit = 5.0;
        /// <summary>
        /// 그려지는 모든 객체의 선두께 단위(SIZE_TYPE_PERSCREENHEIGHT_CANVAS 인 경우만)
        /// </summary>
        public double ThickUnit
        {
            get { return _thickUnit; }
            set
            {
                _thickUnit = value;
                if (CanvasDrawing != null) CanvasDrawing.ThickUnit = value;
            }
        }
        /// <summary>
        /// In this file only CreateNewPoint reads PointSizeUnit. The measure-point tool is given
        /// ThickUnit instead.
        /// </summary>
        private double _pointSizeUnit = 20.0;
        /// <summary>
        /// 그려지는 모든 객체의 포인트 크기 단위(SIZE_TYPE_PERSCREENHEIGHT_CANVAS 인 경우만)
        /// </summary>
        public double PointSizeUnit
        {
            get { return _pointSizeUnit; }
            set
            {
                _pointSizeUnit = value;
                if (CanvasDrawing != null) CanvasDrawing.PointSizeUnit = value;
            }
        }

        #endregion
        #region 색상 설정 값

        /// <summary>
        /// 그리기 모드가 아닐때 선 색상
        /// </summary>
        public Color LineColor = Colors.Yellow;
        /// <summary>
        /// 그리기 모드가 그리기 일때의 전경색
        /// </summary>
        public Color ForeColor = Colors.Red;
        /// <summary>
        /// 그리기 모드가 그리기 일때의 배경색
        /// </summary>
        public Color BackColor = Colors.White;
        /// <summary>
        /// 텍스트 전경색
        /// </summary>
        public Color TextColor = Colors.Blue;
        /// <summary>
        /// 텍스트 배경색
        /// </summary>
        public Color TextBackColor = Colors.White;

        /// <summary>
        /// 텍스트 Opacity
        /// </summary>
        public double TextOpacity = 1.0;

        /// <summary>
        /// 채우기 스타일
        /// </summary>
        public eFillStyle FillStyle;
        /// <summary>
        /// 텍스트 채우기 스타일
        /// </summary>
        public eFillStyle TextStyle;
        /// <summary>
        /// 채우기를 그릴지 여부
        /// </summary>
        public bool IsDrawFill;

        #endregion
        #region 선 속성 설정 값

        /// <summary>
        /// 선 스타일
        /// </summary>
        public eLineStyle LineStyle;
        /// <summary>
        /// 선 두께(스크린 크기)
        /// </summary>
        public double LineThick = 1;
        /// <summary>
        /// The join and cap defaults are not written to or read from the settings file, so they
        /// start as Round on every run. Lines, polylines, splines, arcs and the measuring tools
        /// copy them into new objects.
        /// </summary>
        internal PenLineJoin LineJoin = PenLineJoin.Round;
        internal PenLineCap StartLineCap = PenLineCap.Round;
        /// <summary>
        /// CreateNewMeasureRadius does not use this value for its radius line.
        /// </summary>
        internal PenLineCap EndLineCap = PenLineCap.Round;

        #endregion
        #region 텍스트 속성 설정 값

        /// <summary>
        /// 그려지는 텍스트 객체의 기본 폰트 크기(스크린 크기)
        /// </summary>
        public double DefaultFontSize = 10;
        /// <summary>
        /// 그려지는 텍스트 객체의 기본 폰트 이름
        /// </summary>
        public FontFamily DefaultFontFamily = new FontFamily("궁서");
        /// <summary>
        /// 수평 정렬 (Enum HAlign)
        /// </summary>
        public TextAlignment HorizontalAlignment = TextAlignment.Center;
            
        /// <summary>
        /// 수직 정렬 (Enum VAlign)
        /// </summary>
        public eTextVerticalAlignment VerticalAlignment = eTextVerticalAlignment.Center;

        /// <summary>
        /// 텍스트 굵게
        /// </summary>
        public bool IsBold;
        /// <summary>
        /// 텍스트 기울임
        /// </summary>
        public bool IsItalic;
        /// <summary>
        /// 텍스트 밑줄
        /// </summary>
        public bool IsUnderline;
        /// <summary>
        /// 텍스트 취소선
        /// </summary>
        public bool IsStrikethrough;

        /// <summary>
        /// 텍스트 입력 상자에 표시될 문자열 리스트
        /// </summary>
        public List<string> Paragraphs { get; } = new List<string>();
        /// <summary>
        /// LineHeight and Padding are not part of the settings file. CreateNewFigureText copies
        /// both into every new figure text.
        /// </summary>
        internal double LineHeight = 2;
        /// <summary>
        /// The four sides are copied one at a time into the NPadding of each new figure text, so
        /// later changes to this field do not affect text already created.
        /// </summary>
        internal Thickness Padding = new Thickness(2, 2, 2, 2);
        /// <summary>
        /// 텍스트 입력 상자에 경계선 그릴지 여부
        /// </summary>
        public bool IsDrawBorder = true;

        #endregion
        #region 기타 설정 값들

        /// <summary>
        /// IndxeMap 선 색상
        /// </summary>
        public Color IndexMapColor = Colors.Red;
        /// <summary>
        /// 포인트 심볼 타입
        /// </summary>
        public ePointType PointType = ePointType.Circle;
        /// <summary>
        /// 포인트 심볼 크기(스크린 크기)
        /// </summary>
        public int PointSize = 1;
        /// <summary>
        /// 군 부대표시 기준이미지 파일 경로
        /// </summary>
        public string ArmyMarkPath = string.Empty;

        /// <summary>
        /// 로드된 Indexmap 목록
        /// </summary>
        public List<IndexmapInfo> LoadedIndexmaps { get; private set; }
        /// <summary>
        /// 로드된 Indexmap 개수
        /// </summary>
        public int LoadedIndexmapCount
        {
            // Gives 0 when GetIndexmaps returned null because the folder was missing, so callers
            // never have to test LoadedIndexmaps for null before checking the count.
            get { return LoadedIndexmaps?.Count ?? 0; }
        }

        #endregion
        #endregion
        /// <summary>
        /// Only these extensions, compared in lower case, are loaded as index-map images; any other
        /// file in the folder is skipped.
        /// </summary>
        private readonly string[] _indexmapFileExts = { ".jpg", ".bmp", ".png", ".tif" };
        /// <summary>
        /// The order matters. Index maps are loaded first, then the drawing is attached, and only
        /// then are saved properties applied. The unit setters forward to CanvasDrawing only when
        /// it is set, so applying properties earlier would not reach the canvas.
        /// </summary>
        internal NObjectManager(NDrawing drawing)
        {
            // The path is built before anything reads it. SetObjectProperties and the public load
            // and save overloads rebuild it only when it is empty.
            _configFilePath = Path.Combine(Xfn.GetResourcePath(), _configFileFolder, _configFileName);

            // The index-map folder is scanned once, here. LoadedIndexmaps has a private setter and
            // is not assigned anywhere else in this file, so files added to the folder later are
            // not seen by this manager.
            LoadedIndexmaps = GetIndexmaps();

            // CanvasDrawing is inherited. The unit setters, GetWorldFontSize and every CreateNew
            // method read it, and the CreateNew methods dereference it without a null check.
            CanvasDrawing = drawing;

            /***********************
             * 속성파일을 읽어서 설정
             * ***********************/
            SetObjectProperties();   //객체의 속성 설정
        }

        /// <summary>
        /// Indexmap 로드
        /// </summary>
        /// <returns></returns>
        private List<IndexmapInfo> GetIndexmaps()
        {
            // Holds only the image and bound pairs that pass every check below. Images that fail
            // are left out, and no error is reported for them.
            List<IndexmapInfo> indexmaps = new List<IndexmapInfo>();
            // The folder is the resource path followed by the index-map subfolder, joined with a
            // backslash.
            string indexmapFolder = Xfn.GetResourcePath() + $@"\{_indexmapFolder}";
            // A missing folder gives null, not an empty list. LoadedIndexmapCount turns that into
            // 0, and CreateNewBitmap then returns null for an INDEXMAP request.
            if (!Directory.Exists(indexmapFolder)) return null;
            // Sorting by path gives a stable order, so an index passed to CreateNewBitmap always
            // points to the same file.
            foreach (string file in Directory.GetFiles(indexmapFolder).OrderBy(path => path))
            {
                // FileInfo supplies the extension, full path and name used for the filter, the
                // bound-file path and the entry's Name.
                FileInfo imgInfo = new FileInfo(file);
                // The extension is lower-cased before the lookup, so MAP.JPG and map.jpg are both
                // accepted, while .jpeg or .tiff are not.
                if (_indexmapFileExts.Contains(imgInfo.Extension.ToLower()))
                {
                    // The try covers the image decode, the bound-file read and the number parsing
                    // for this one file.
                    try
                    {
                        // The image is decoded before the bound file is checked. Any exception
                        // from a bad image or a bad bound file is swallowed below, so one broken
                        // pair does not stop the rest of the folder from loading.
                        BitmapImage img = new BitmapImage(new Uri(imgInfo.FullName));
                        // Builds the bound file path from the image path by swapping the
                        // extension, e.g. map1.jpg becomes map1.bnd.
                        string boundPath = imgInfo.FullName.Replace(imgInfo.Extension, _indexmapBoundFileExt);

                        // An image without a bound file is left out. The continue moves on to the
                        // next file in the folder, because it is inside the foreach and not inside
                        // any inner loop.
                        if (!File.Exists(boundPath)) continue;
                        // The using block closes the bound file even when parsing throws and
                        // control jumps to the empty catch.
                        using (StreamReader sr = new StreamReader(boundPath))
                        {
                            // Collects at most two valid coordinate pairs, each stored as x then
                            // y.
                            List<double[]> bnd = new List<double[]>();
                            string line = null;
                            while ((line = sr.ReadLine()) != null)
                            {
                                // Blank or whitespace-only lines are skipped and do not count
                                // toward the two points.
                                if (string.IsNullOrWhiteSpace(line)) continue;
                                // Each coordinate must contain a decimal point: "127.5, 37.25"
                                // matches, but "127, 37" does not and is skipped. The two numbers
                                // may be separated by commas, whitespace or both.
                                var m = System.Text.RegularExpressions.Regex.Match(line, @"^\s*(-{0,1}\d+\.\d+)[,\s]+(-{0,1}\d+\.\d+)");
                                // A successful match has three groups: the whole match and the two
                                // captured numbers. Anything else is skipped.
                                if (!m.Success || m.Groups.Count != 3) continue;
                                // The invariant culture keeps the dot as the decimal separator
                                // whatever the system locale is, so "127.5" always parses as
                                // 127.5.
                                double x = Convert.ToDouble(m.Groups[1].Captures[0].Value, CultureInfo.InvariantCulture);
                                double y = Convert.ToDouble(m.Groups[2].Captures[0].Value, CultureInfo.InvariantCulture);
                                // Points outside the longitude range -180..180 or the latitude
                                // range -90..90 are ignored rather than treated as an error.
                                if (x < -180.0 || x > 180.0 || y < -90.0 || y > 90.0) continue;
                                // The point is stored only after both range checks pass, so a
                                // rejected line never fills one of the two slots.
                                bnd.Add(new double[] { x, y });
                                // Only the first two valid points are used; any lines after them
                                // are never read.
                                if (bnd.Count == 2) break;
                            }
                            // Rejects a pair that shares an x or a y, because such bounds would
                            // give a zero-width or zero-height image.
                            if (bnd.Count != 2 || bnd[0][0] == bnd[1][0] || bnd[0][1] == bnd[1][1]) continue;
                            // LL and UR are rebuilt with Min and Max, so the two bound lines may
                            // come in either order. For example, (127.5, 37.25) and (126.0, 38.0)
                            // give LL (126.0, 37.25) and UR (127.5, 38.0). Z is set to 0.
                            indexmaps.Add(new IndexmapInfo()
                            {
                                Name = imgInfo.Name.Replace(imgInfo.Extension, "") ?? "",
                                FilePath = file,
                                Thumbnail = img,
                                LL = new XVertex3d(Math.Min(bnd[0][0], bnd[1][0]), Math.Min(bnd[0][1], bnd[1][1]), 0.0),
                                UR = new XVertex3d(Math.Max(bnd[0][0], bnd[1][0]), Math.Max(bnd[0][1], bnd[1][1]), 0.0)
                            });
                        }
                    }
                    catch (Exception) { }
                }
            }
            // The list comes back in path order, possibly empty when no file in the folder
            // qualified.
            return indexmaps;
        }
        /// <summary>
        /// Applies the saved drawing properties. When no settings file exists yet, it resets the
        /// size units to their defaults and writes a new file from the current field values.
        /// </summary>
        private void SetObjectProperties()
        {
            // Guards against an empty path when this runs before the constructor has set it.
            if (string.IsNullOrEmpty(_configFilePath))
            {
                _configFilePath = Path.Combine(Xfn.GetResourcePath(), _configFileFolder, _configFileName);
            }

            // The error text is collected for the load and save calls below, but this method does
            // not read it afterwards.
            var strError = string.Empty;
            // Whether the file exists decides between writing defaults and applying stored values.
            // A file that exists but cannot be read takes the load branch and leaves the defaults
            // in memory.
            if (!File.Exists(_configFilePath))
            {
                //기본값 설정
                UseSizeUnit = true;
                // These assignments go through the property setters. The canvas is already
                // attached at this point, so it receives the defaults before they are written to
                // disk.
                TextSizeUnit = 5.0;
                ThickUnit = 5.0;
                PointSizeUnit = 20.0;

                // Any error from the write is collected in strError and then discarded;
                // construction goes ahead with the in-memory defaults.
                SaveDefaultDrawInfo(_configFilePath, ref strError);
            }
            else
            {
                // A failed read leaves every field at its in-memory default. The returned flag and
                // the error text are discarded.
                LoadDefaultDrawInfo(_configFilePath, ref strError);
            }
        }
        
        #region LoadDefaultDrawInfo

        /// <summary>
        /// 객체정보 불러오기 (설정 파일 경로)
        /// </summary>
        /// <param name="strError">예외 발생 시 예외메시지</param>
        /// <returns>성공 여부</returns>
        public bool LoadDefaultDrawInfo(ref string strError)
        {
            // Rebuilds the default path if it was cleared, then delegates to the overload that
            // takes a path.
            if (string.IsNullOrEmpty(_configFilePath))
            {
                _configFilePath = Path.Combine(Xfn.GetResourcePath(), _configFileFolder, _configFileName);
            }

            return LoadDefaultDrawInfo(_configFilePath, ref strError);
        }

        /// <summary>
        /// 객체정보 불러오기
        /// </summary>
        /// <param name="strFilePath">불러 올 파일 경로</param>
        /// <param name="strError">예외 발생 시 예외메시지</param>
        /// <returns>성공 여부</returns>
        public bool LoadDefaultDrawInfo(string strFilePath, ref string strError)
        {
            // The error is reset first, so a message left over from an earlier call does not
            // survive a successful load.
            strError = string.Empty;

            // 그리기설정을 불러올 파일이 없을때, 기존의 그리기 설정을 변경하지않도록 수정함.
            NAnnoationConfig nAnnotationFile = NAnnoationConfig.ReadXML(strFilePath, ref strError);
            if (nAnnotationFile == null)
            {
                return false;
            }

            // Success depends on every enum name and colour string in the file being valid. One
            // bad value ends the apply with false and the exception message, and fields assigned
            // before it keep their new values.
            return SetObjectProperties(nAnnotationFile, ref strError);
        }
        #endregion

        #region SaveDefaultDrawInfo

        /// <summary>
        /// 객체정보 저장
        /// </summary>
        /// <param name="strError">예외 발생 시 예외메시지</param>
        /// <returns>성공 여부</returns>
        public bool SaveDefaultDrawInfo(ref string strError)
        {
            // Same fallback as the load overload: the default path is rebuilt only when it is
            // empty.
            if (string.IsNullOrEmpty(_configFilePath))
            {
                _configFilePath = Path.Combine(Xfn.GetResourcePath(), _configFileFolder, _configFileName);
            }

            return SaveDefaultDrawInfo(_configFilePath, ref strError);
        }

        /// <summary>
        /// 객체정보 저장
        /// </summary>
        /// <param name="strFilePath">저장할 파일 경로</param>
        /// <param name="strError">예외 발생 시 예외메시지</param>
        /// <returns>성공 여부</returns>
        public bool SaveDefaultDrawInfo(string strFilePath, ref string strError)
        {
            //폴더 생성
            string strDir = new FileInfo(strFilePath).Directory.FullName;
            // Creating the folder first lets the first run write the file into a new resource
            // tree.
            if (!Directory.Exists(strDir))
            {
                Directory.CreateDirectory(strDir);
            }

            //기존파일 삭제..
            if (File.Exists(strFilePath))
            {
                // The existing file is removed before the new content is built. When building or
                // writing then fails, the method returns false with no file left, and the next
                // construction takes the no-file path in SetObjectProperties.
                File.Delete(strFilePath);
            }

            // The snapshot is built from the current fields, including any values the load path
            // has applied.
            NAnnoationConfig nAnnotationFile = GetObjectProperties(ref strError);
            if (nAnnotationFile == null)
            {
                return false;
            }
            // The result of WriteXML is passed straight back to the caller, together with any
            // error text it sets.
            return NAnnoationConfig.WriteXML(nAnnotationFile, strFilePath, ref strError);
        }
        #endregion

        #region SetObjectProperties

        /// <summary>
        /// 객체 정보 설정 (객체의 정보를 읽어서 객체를 만드는데 사용 - 저장되어있는 정보)
        /// </summary>
        /// <param name="nAnnoationFile">NAnnoationConfig</param>
        /// <param name="strError">예외 발생 시 예외메시지</param>
        /// <returns>성공 여부</returns>
        public bool SetObjectProperties(NAnnoationConfig nAnnoationFile, ref string strError)
        {
            // The error is cleared first, so a caller sees text only when this call itself fails.
            strError = string.Empty;

            // A null config returns false and changes nothing.
            if (nAnnoationFile == null)
            {
                return false;
            }

            //NAnnoationFile -> NObjectManager 형 변환
            try
            {
                #region 객체 색상 - 전경색, 배경색, 선색상

                // Each colour string is converted with a fallback colour for when it cannot be
                // read. LineColor, ForeColor and BackColor fall back to the same colours as their
                // field defaults.
                LineColor = Nan.ConvStringColorToColor(nAnnoationFile.LineColor, Colors.Yellow, true);
                ForeColor = Nan.ConvStringColorToColor(nAnnoationFile.ForeColor, Colors.Red, true);
                BackColor = Nan.ConvStringColorToColor(nAnnoationFile.BackColor, Colors.White, true);
                TextColor = Nan.ConvStringColorToColor(nAnnoationFile.TextColor, Colors.Blue, false);
                // Text opacity is taken from the alpha part of the saved text colour string, which
                // is why the colour itself is converted with the false flag.
                TextOpacity = Nan.GetAlphaInStringColor(nAnnoationFile.TextColor);
                // The text background colour is converted with the same flag as the text colour.
                TextBackColor = Nan.ConvStringColorToColor(nAnnoationFile.TextBackColor, Colors.Blue, false);

                // Enum.Parse is case-sensitive here and throws for an unknown or null name. The
                // throw lands in the catch below, which returns false, and fields assigned after
                // this line keep their old values.
                LineStyle = (eLineStyle)Enum.Parse(typeof(eLineStyle), nAnnoationFile.LineStyle);
                FillStyle = (eFillStyle)Enum.Parse(typeof(eFillStyle), nAnnoationFile.FillStyle);
                TextStyle = (eFillStyle)Enum.Parse(typeof(eFillStyle), nAnnoationFile.TextStyle);
                IsDrawBorder = nAnnoationFile.IsDrawBorder;
                // The two boolean flags are copied as stored, with no conversion.
                IsDrawFill = nAnnoationFile.IsDrawFill;

                #endregion
                #region 객체 크기 - 선, 포인트, 심볼크기

                // The line thickness is copied as stored. It is a screen size, and the unit
                // settings below decide how it is scaled.
                LineThick = nAnnoationFile.LineThick;

                #endregion
                #region 텍스트 속성

                DefaultFontSize = nAnnoationFile.DefaultFontSize;
                // A FontFamily is built from the stored name. GetObjectProperties writes the name
                // back with FontFamily.ToString, so the value makes a round trip through the file.
                DefaultFontFamily = new FontFamily(nAnnoationFile.DefaultFontFamily);

                //텍스트 굵게
                IsBold = nAnnoationFile.IsBold;
                //텍스트 기울게
                IsItalic = nAnnoationFile.IsItalic;
                //텍스트 밑줄
                IsUnderline = nAnnoationFile.IsUnderline;
                //텍스트 취소선
                IsStrikethrough = nAnnoationFile.IsStrikethrough;

                //텍스트 가로 정렬
                HorizontalAlignment = (TextAlignment)Enum.Parse(typeof(TextAlignment), nAnnoationFile.HorizontalAlignment);
                // Vertical alignment uses this project's own enum, while horizontal alignment
                // above uses the WPF TextAlignment names.
                VerticalAlignment = (eTextVerticalAlignment)Enum.Parse(typeof(eTextVerticalAlignment), nAnnoationFile.VerticalAlignment);

                #endregion

                #region 단위 처리

                // These go through the property setters, so the new values are also pushed to
                // CanvasDrawing when it exists.
                UseSizeUnit = nAnnoationFile.UseSizeUnit;
                // Assigned in the same order as the file defaults above: UseSizeUnit first, then
                // the three unit sizes.
                TextSizeUnit = nAnnoationFile.TextSizeUnit;
                ThickUnit = nAnnoationFile.ThickUnit;
                PointSizeUnit = nAnnoationFile.PointSizeUnit;

                #endregion

                #region 기타

                // The index-map colour falls back to red, matching the field default.
                IndexMapColor = Nan.ConvStringColorToColor(nAnnoationFile.IndexMapColor, Colors.Red, true);
                // The point type name must match an ePointType name exactly, or the catch returns
                // false.
                PointType = (ePointType)Enum.Parse(typeof(ePointType), nAnnoationFile.PointType);
                PointSize = nAnnoationFile.PointSize;
                // The path is taken as stored. CreateNewBitmap checks that it exists each time an
                // army mark is created, so a stale path is not an error here.
                ArmyMarkPath = nAnnoationFile.ArmyMarkPath;

                #endregion
                // True is returned only when every field above was converted without an exception.
                return true;
            }
            catch (Exception e)
            {
                // Only the message is kept. The exception itself is not passed on.
                strError = e.Message;
                return false;
            }
        }
        #endregion
        #region GetObjectProperties

        /// <summary>
        /// 속성 리턴
        /// </summary>
        /// <param name="strError"></param>
        /// <returns></returns>
        public NAnnoationConfig GetObjectProperties(ref string strError)
        {
            // Builds a new config snapshot from the current fields. Nothing on the manager
            // changes, so calling this repeatedly is harmless.
            try
            {
                //객체의 속성을 변환하여 반환
                NAnnoationConfig nAnnotationFile = new NAnnoationConfig
                {
                    #region 객체 색상
                    LineColor = NAnnoationConfig.ToARGB(LineColor),
                    ForeColor = NAnnoationConfig.ToARGB(ForeColor),
                    BackColor = NAnnoationConfig.ToARGB(BackColor),
                    TextColor = NAnnoationConfig.ToARGB(TextColor, TextOpacity),
                    TextBackColor = NAnnoationConfig.ToARGB(TextBackColor, 1.0),

                    LineStyle = LineStyle.ToString(),
                    FillStyle = FillStyle.ToString(),
                    TextStyle = TextStyle.ToString(),
                    IsDrawBorder = IsDrawBorder,
                    IsDrawFill = IsDrawFill,
                    #endregion
                    #region 객체 크기
                    LineThick = LineThick,

                    #endregion
                    #region 텍스트 속성
                    DefaultFontSize = DefaultFontSize,
                    DefaultFontFamily = DefaultFontFamily.ToString(),

                    IsBold = IsBold,
                    IsItalic = IsItalic,
                    IsUnderline = IsUnderline,
                    IsStrikethrough = IsStrikethrough,

                    HorizontalAlignment = HorizontalAlignment.ToString(),
                    VerticalAlignment = VerticalAlignment.ToString(),
                    #endregion

                    UseSizeUnit = UseSizeUnit,
                    TextSizeUnit = TextSizeUnit,
                    ThickUnit = ThickUnit,
                    PointSizeUnit = PointSizeUnit,

                    #region 기타
                    IndexMapColor = NAnnoationConfig.ToARGB(IndexMapColor),

                    PointType = PointType.ToString(),
                    PointSize = PointSize,
                    ArmyMarkPath = ArmyMarkPath
                    #endregion
                };

                // The caller owns the returned object. SaveDefaultDrawInfo writes it and then
                // drops it.
                return nAnnotationFile;

            }
            catch (Exception e)
            {
                // On failure the message is passed back and null is returned, which makes
                // SaveDefaultDrawInfo return false.
                strError = e.Message;
                return null;
            }
        }
        #endregion
        #region GetWorldFontSize
        /// <summary>
        /// Returns the world-unit size of the default font for the given unit. Returns 0 when no
        /// canvas is attached, which makes the font sizes computed by the callers 0 as well.
        /// </summary>
        internal double GetWorldFontSize(double textSizeUnit)
        {
            // The conversion from the default screen font size to a world size is done by the
            // canvas with the given unit. Callers divide the result by wpy to get the second
            // argument of their font-size setters.
            if (CanvasDrawing != null) return CanvasDrawing.GetWorldSize(DefaultFontSize, textSizeUnit);

            return 0.0;
        }
        #endregion

        #region 객체 생성(CreateNew...)

        /// <summary>
        /// Every CreateNew method copies the current defaults into a new, unplaced object. Each one
        /// reads CanvasArgs, so a canvas must be attached before any of them is called.
        /// </summary>
        internal NanPoint CreateNewPoint()
        {
            // Points take only the line colour, point type and point size from the defaults. Fore
            // colour, back colour and line style are not set here.
            NanPoint pPoint = new NanPoint();
            if (pPoint == null) return null;

            pPoint.SetLineColor(LineColor);
            pPoint.SetPointType(PointType);
            pPoint.SetPointSize(PointSize);

            // wpy is world units per screen pixel on Y at the current zoom. Size units are
            // converted with it, so an object created at another zoom level gets a different world
            // thickness.
            double wpy = CanvasDrawing.CanvasArgs.GetWorldPerScreenY();
            // Points are sized with PointSizeUnit rather than ThickUnit, using the same wpy that
            // was just read.
            pPoint.SetThickUnit(UseSizeUnit, PointSizeUnit, wpy);

            return pPoint;
        }

        /// <summary>
        /// Builds a straight line with the current colour, line style, thickness, join and cap
        /// defaults. No fill style or fill flag is set, unlike the closed shapes.
        /// </summary>
        internal NanLine CreateNewLine()
        {
            NanLine pLine = new NanLine();
            if (pLine == null) return null;

            pLine.SetLineColor(LineColor);
            pLine.SetForeColor(ForeColor);
            pLine.SetBackColor(BackColor);
            // The null second argument means no custom dash pattern. In this file only the User
            // style in ChangePropertyDirect passes one.
            pLine.SetLineStyle(LineStyle, null);
            pLine.SetLineThick(LineThick);

            pLine.SetLineJoin(LineJoin);
            pLine.SetStartLineCap(StartLineCap);
            pLine.SetEndLineCap(EndLineCap);
            pLine.SetIsDrawBorder(IsDrawBorder);

            double wpy = CanvasDrawing.CanvasArgs.GetWorldPerScreenY();
            // wpy is read at creation time, so the world thickness matches the zoom at the moment
            // the line is created.
            pLine.SetThickUnit(UseSizeUnit, ThickUnit, wpy);

            return pLine;
        }

        /// <summary>
        /// Built the same way as CreateNewLine, with one difference: EndShapeID is set to Triangle.
        /// </summary>
        internal NanLine CreateNewArrowLine()
        {
            NanLine pLine = new NanLine();
            if (pLine == null) return null;

            pLine.SetLineColor(LineColor);
            pLine.SetForeColor(ForeColor);
            pLine.SetBackColor(BackColor);
            pLine.SetLineStyle(LineStyle, null);
            pLine.SetLineThick(LineThick);

            pLine.SetLineJoin(LineJoin);
            pLine.SetStartLineCap(StartLineCap);
            pLine.SetEndLineCap(EndLineCap);

            // Only the end shape is set. StartShapeID is left at whatever NanLine starts with.
            pLine.EndShapeID = eShapeType.Triangle;
            pLine.SetIsDrawBorder(IsDrawBorder);

            double wpy = CanvasDrawing.CanvasArgs.GetWorldPerScreenY();
            pLine.SetThickUnit(UseSizeUnit, ThickUnit, wpy);

            return pLine;
        }

        /// <summary>
        /// Also used for the leader line of the callout built by CreateNewExplainLineTextBox.
        /// </summary>
        internal NanPolyline CreateNewPolyline()
        {
            NanPolyline pPolyline = new NanPolyline();
            if (pPolyline == null) return null;

            pPolyline.SetLineColor(LineColor);
            pPolyline.SetForeColor(ForeColor);
            pPolyline.SetBackColor(BackColor);
            pPolyline.SetLineStyle(LineStyle, null);
            pPolyline.SetLineThick(LineThick);
            pPolyline.SetLineJoin(LineJoin);
            pPolyline.SetStartLineCap(StartLineCap);
            pPolyline.SetEndLineCap(EndLineCap);
            // The border flag follows the IsDrawBorder default.
            pPolyline.SetIsDrawBorder(IsDrawBorder);

            double wpy = CanvasDrawing.CanvasArgs.GetWorldPerScreenY();
            pPolyline.SetThickUnit(UseSizeUnit, ThickUnit, wpy);

            return pPolyline;
        }

        /// <summary>
        /// Polygons take FillStyle and IsDrawFill as well as the line settings, but no cap settings
        /// because the outline is closed.
        /// </summary>
        internal NanPolygon CreateNewPolygon()
        {
            NanPolygon pPolygon = new NanPolygon();
            if (pPolygon == null) return null;

            pPolygon.SetLineColor(LineColor);
            pPolygon.SetForeColor(ForeColor);
            pPolygon.SetBackColor(BackColor);
            pPolygon.SetFillStyle(FillStyle);
            pPolygon.SetLineStyle(LineStyle, null);
            pPolygon.SetLineThick(LineThick);
            pPolygon.SetLineJoin(LineJoin);
            pPolygon.SetIsDrawBorder(IsDrawBorder);
            pPolygon.SetIsDrawFill(IsDrawFill);

            double wpy = CanvasDrawing.CanvasArgs.GetWorldPerScreenY();
            pPolygon.SetThickUnit(UseSizeUnit, ThickUnit, wpy);

            // The polygon starts with no vertices. The caller adds them as the user draws.
            return pPolygon;
        }

        /// <summary>
        /// The measure-point tool shares the point settings of CreateNewPoint, but sizes itself
        /// with ThickUnit and carries a text label built from the text defaults.
        /// </summary>
        internal NanMeasurePoint CreateNewMeasurePoint()
        {
            NanMeasurePoint pOutObj = new NanMeasurePoint();
            if (pOutObj == null) return null;

            pOutObj.SetLineColor(LineColor);
            pOutObj.SetPointType(PointType);
            pOutObj.SetPointSize(PointSize);

            //텍스트 선속성 설정
            pOutObj.SetIsDrawBorder(IsDrawBorder);

            // The object takes its own clone of the canvas spatial reference, so later changes to
            // the canvas reference do not affect measurements already drawn.
            pOutObj.SR = CanvasDrawing.CanvasArgs.SR.Clone();

            // wpy is read once and reused for the tool, each part and the label, so they are all
            // scaled for the same zoom.
            double wpy = CanvasDrawing.CanvasArgs.GetWorldPerScreenY();
            pOutObj.SetThickUnit(UseSizeUnit, ThickUnit, wpy);

            // Applies the thickness unit to every part of the measuring object as well as to the
            // object itself.
            pOutObj.SetAllObjProperties(obj =>
            {
                obj.SetThickUnit(UseSizeUnit, ThickUnit, wpy);
            });

            // The label's size unit must be set before the next line, which reads
            // NText.TextSizeUnit to work out the font size.
            pOutObj.NText.SetTextSizeUnit(UseSizeUnit, TextSizeUnit, wpy);
            // Passes the font size in screen pixels: world size divided by wpy. For example, a
            // world size of 50 at wpy 10 gives 5.
            pOutObj.NText.SetSelectionFontSize(DefaultFontSize, GetWorldFontSize(pOutObj.NText.TextSizeUnit) / wpy, wpy);
            pOutObj.NText.SetSelectionFontFamily(DefaultFontFamily);
            pOutObj.NText.SetSelectionFontSolidColor(TextColor);
            // Labels are centred whatever the HorizontalAlignment default is.
            pOutObj.NText.SetSelectionHAlignment(TextAlignment.Center);
            pOutObj.NText.SetLineColor(LineColor);
            pOutObj.NText.SetLineStyle(LineStyle, null);
            // The label's border uses the same line colour, style and thickness as the tool
            // itself.
            pOutObj.NText.SetLineThick(LineThick);
            pOutObj.NText.SetForeColor(ForeColor);
            pOutObj.NText.SetFillStyle(FillStyle);
            // Measure labels always draw their border and fill, whatever the IsDrawBorder and
            // IsDrawFill defaults are.
            pOutObj.NText.SetIsDrawBorder(true);
            pOutObj.NText.SetIsDrawFill(true);

            return pOutObj;
        }

        /// <summary>
        /// Same pattern as the measure point: line and cap defaults on the tool, a cloned spatial
        /// reference, thickness units on every part, and a label with its own size unit.
        /// </summary>
        internal NanMeasureDist CreateNewMeasureDist()
        {
            NanMeasureDist pDist = new NanMeasureDist();
            if (pDist == null) return null;

            pDist.SetLineColor(LineColor);
            pDist.SetLineStyle(LineStyle, null);
            pDist.SetLineThick(LineThick);
            pDist.SetLineJoin(LineJoin);
            pDist.SetStartLineCap(StartLineCap);
            pDist.SetEndLineCap(EndLineCap);

            //텍스트 선속성 설정
            pDist.SetIsDrawBorder(IsDrawBorder);

            // A clone is taken, so a later change to the canvas spatial reference does not reach
            // distances already drawn.
            pDist.SR = CanvasDrawing.CanvasArgs.SR.Clone();

            double wpy = CanvasDrawing.CanvasArgs.GetWorldPerScreenY();
            pDist.SetThickUnit(UseSizeUnit, ThickUnit, wpy);

            pDist.SetAllObjProperties(obj =>
            {
                obj.SetThickUnit(UseSizeUnit, ThickUnit, wpy);
            });

            // The unit is set first, because the font size on the next line is derived from
            // NText.TextSizeUnit.
            pDist.NText.SetTextSizeUnit(UseSizeUnit, TextSizeUnit, wpy);
            pDist.NText.SetSelectionFontSize(DefaultFontSize, GetWorldFontSize(pDist.NText.TextSizeUnit) / wpy, wpy);
            pDist.NText.SetSelectionFontFamily(DefaultFontFamily);
            pDist.NText.SetSelectionFontSolidColor(TextColor);
            pDist.NText.SetSelectionHAlignment(TextAlignment.Center);
            pDist.NText.SetLineColor(LineColor);
            pDist.NText.SetLineStyle(LineStyle, null);
            pDist.NText.SetLineThick(LineThick);
            pDist.NText.SetForeColor(ForeColor);
            pDist.NText.SetFillStyle(FillStyle);
            // As with the other measure labels, border and fill are forced on.
            pDist.NText.SetIsDrawBorder(true);
            pDist.NText.SetIsDrawFill(true);

            return pDist;
        }

        /// <summary>
        /// The angle tool is set up like the distance tool, with the same label defaults.
        /// </summary>
        internal NanMeasureAngle CreateNewMeasureAngle()
        {
            NanMeasureAngle pAngle = new NanMeasureAngle();
            if (pAngle == null) return null;

            pAngle.SetLineColor(LineColor);
            pAngle.SetLineStyle(LineStyle, null);
            pAngle.SetLineThick(LineThick);
            pAngle.SetLineJoin(LineJoin);
            pAngle.SetStartLineCap(StartLineCap);
            pAngle.SetEndLineCap(EndLineCap);

            //텍스트 선속성 설정
            pAngle.SetIsDrawBorder(IsDrawBorder);

            // Cloned for the same reason as in the other measuring tools.
            pAngle.SR = CanvasDrawing.CanvasArgs.SR.Clone();

            double wpy = CanvasDrawing.CanvasArgs.GetWorldPerScreenY();
            pAngle.SetThickUnit(UseSizeUnit, ThickUnit, wpy);

            pAngle.SetAllObjProperties(obj =>
            {
                obj.SetThickUnit(UseSizeUnit, ThickUnit, wpy);
            });

            // The label unit comes before the font-size call that reads it.
            pAngle.NText.SetTextSizeUnit(UseSizeUnit, TextSizeUnit, wpy);
            pAngle.NText.SetSelectionFontSize(DefaultFontSize, GetWorldFontSize(pAngle.NText.TextSizeUnit) / wpy, wpy);
            pAngle.NText.SetSelectionFontFamily(DefaultFontFamily);
            pAngle.NText.SetSelectionFontSolidColor(TextColor);
            pAngle.NText.SetSelectionHAlignment(TextAlignment.Center);
            pAngle.NText.SetLineColor(LineColor);
            pAngle.NText.SetLineStyle(LineStyle, null);
            pAngle.NText.SetLineThick(LineThick);
            pAngle.NText.SetForeColor(ForeColor);
            pAngle.NText.SetFillStyle(FillStyle);
            pAngle.NText.SetIsDrawBorder(true);
            pAngle.NText.SetIsDrawFill(true);

            return pAngle;
        }

        /// <summary>
        /// sunAngle is stored as given. Unlike the other measuring objects, no fill, border or font
        /// defaults are applied here.
        /// </summary>
        internal NanMeasureHeight CreateNewMeasureHeight(double sunAngle = 0f)
        {
            // The height tool keeps its own label styling, apart from the text colour and size
            // unit set below.
            NanMeasureHeight pHeight = new NanMeasureHeight();
            if (pHeight == null) return null;

            // wpy is read first because both the label size unit and the lambda below use it.
            double wpy = CanvasDrawing.CanvasArgs.GetWorldPerScreenY();

            pHeight.SetLineColor(LineColor);
            pHeight.SetLineStyle(LineStyle, null);
            pHeight.SetLineThick(LineThick);

            // Height lines are created with no end shape.
            pHeight.SetEndShapeType(eShapeType.Null);
            // The text colour goes through the tool rather than through the label's font.
            pHeight.SetTextColor(TextColor);
            pHeight.NText.SetTextSizeUnit(UseSizeUnit, TextSizeUnit, wpy);
            // The sun angle defaults to 0 when the caller gives none.
            pHeight.SunAngle = sunAngle;

            // Only the parts receive the thickness unit. Unlike the other tools, SetThickUnit is
            // not called on the height tool itself.
            pHeight.SetAllObjProperties(obj =>
            {
                obj.SetThickUnit(UseSizeUnit, ThickUnit, wpy);
            });

            return pHeight;
        }

        /// <summary>
        /// The radius tool has several parts and two labels, one for area and one for radius. Each
        /// default is pushed into every part rather than set once on the tool.
        /// </summary>
        internal NanMeasureRadius CreateNewMeasureRadius()
        {
            NanMeasureRadius pRadius = new NanMeasureRadius();
            if (pRadius == null) return null;

            double wpy = CanvasDrawing.CanvasArgs.GetWorldPerScreenY();
            // Cloned so the tool keeps the spatial reference in force when it was created.
            pRadius.SR = CanvasDrawing.CanvasArgs.SR.Clone();

            // Each default is applied to all sub-objects of the radius tool, one property at a
            // time.
            pRadius.SetAllObjProperties(obj =>
            {
                obj.SetLineColor(LineColor);
            });
            pRadius.SetAllObjProperties(obj =>
            {
                obj.SetForeColor(ForeColor);
            });
            pRadius.SetAllObjProperties(obj =>
            {
                obj.SetBackColor(BackColor);
            });
            pRadius.SetAllObjProperties(obj =>
            {
                obj.SetFillStyle(FillStyle);
            });
            pRadius.SetAllObjProperties(obj =>
            {
                obj.SetLineStyle(LineStyle, null);
            });
            pRadius.SetAllObjProperties(obj =>
            {
                obj.SetLineThick(LineThick);
            });
            pRadius.SetAllObjProperties(obj =>
            {
                obj.SetThickUnit(UseSizeUnit, ThickUnit, wpy);
            });
            // The size units of both labels must be set before the two font-size calls below,
            // which read each label's TextSizeUnit.
            pRadius.SetAllTextSizeUnit(obj =>
            {
                obj.SetTextSizeUnit(UseSizeUnit, TextSizeUnit, wpy);
            });

            // Both labels get the text colour. Their font sizes are set separately below.
            pRadius.NTextArea.SetTextColor(TextColor);
            pRadius.NTextRadius.SetTextColor(TextColor);
            // The radius line is given a flat end cap, whatever EndLineCap is set to.
            pRadius.NLine.SetEndLineCap(PenLineCap.Flat);

            // Both labels use DefaultFontSize, each converted with its own size unit and the same
            // wpy.
            pRadius.NTextArea.SetSelectionFontSize(DefaultFontSize, GetWorldFontSize(pRadius.NTextArea.TextSizeUnit) / wpy, wpy);
            pRadius.NTextRadius.SetSelectionFontSize(DefaultFontSize, GetWorldFontSize(pRadius.NTextRadius.TextSizeUnit) / wpy, wpy);

            return pRadius;
        }
        /// <summary>
        /// The text part is built with the figure-text defaults and pointed back to its owner. The
        /// leader line is built with the polyline defaults.
        /// </summary>
        internal NanExplainLineTextBox CreateNewExplainLineTextBox()
        {
            // The callout is a text box joined to a leader polyline.
            NanExplainLineTextBox pExplainLineText = new NanExplainLineTextBox();
            if (pExplainLineText == null) return null;

            // The text part uses the Rect figure type and all figure-text defaults, including the
            // bold and alignment flags.
            pExplainLineText.NText = CreateNewFigureText(eFigureTextType.Rect);
            // ParentObj links the text back to its callout, so code that starts from the text can
            // reach the owner.
            pExplainLineText.NText.ParentObj = pExplainLineText;
            // The leader line takes the same defaults as a standalone polyline.
            pExplainLineText.NPolyline = CreateNewPolyline();

            return pExplainLineText;
        }

        /// <summary>
        /// Rectangles, diamonds, trapezoids and ellipses also take TextColor, which polygons do
        /// not.
        /// </summary>
        internal NanRectangle CreateNewRectangle()
        {
            NanRectangle pRect = new NanRectangle();
            if (pRect == null) return null;

            pRect.SetLineColor(LineColor);
            pRect.SetForeColor(ForeColor);
            pRect.SetBackColor(BackColor);
            pRect.SetTextColor(TextColor);
            pRect.SetFillStyle(FillStyle);
            pRect.SetLineStyle(LineStyle, null);
            pRect.SetLineThick(LineThick);
            pRect.SetLineJoin(LineJoin);
            pRect.SetIsDrawBorder(IsDrawBorder);
            // Fill and border both follow the defaults, so a rectangle may start unfilled.
            pRect.SetIsDrawFill(IsDrawFill);

            double wpy = CanvasDrawing.CanvasArgs.GetWorldPerScreenY();
            pRect.SetThickUnit(UseSizeUnit, ThickUnit, wpy);

            return pRect;
        }

        /// <summary>
        /// Same defaults as the rectangle: colours, text colour, fill style, line style, thickness,
        /// join and both flags.
        /// </summary>
        internal NanDiamond CreateNewDiamond()
        {
            NanDiamond pDiamond = new NanDiamond();
            if (pDiamond == null) return null;

            pDiamond.SetLineColor(LineColor);
            pDiamond.SetForeColor(ForeColor);
            pDiamond.SetBackColor(BackColor);
            pDiamond.SetTextColor(TextColor);
            pDiamond.SetFillStyle(FillStyle);
            pDiamond.SetLineStyle(LineStyle, null);
            pDiamond.SetLineThick(LineThick);
            pDiamond.SetLineJoin(LineJoin);
            pDiamond.SetIsDrawBorder(IsDrawBorder);
            pDiamond.SetIsDrawFill(IsDrawFill);

            double wpy = CanvasDrawing.CanvasArgs.GetWorldPerScreenY();
            pDiamond.SetThickUnit(UseSizeUnit, ThickUnit, wpy);

            return pDiamond;
        }

        /// <summary>
        /// Same defaults as the rectangle and diamond.
        /// </summary>
        internal NanTrapezoid CreateNewTrapezoid()
        {
            NanTrapezoid pTrap = new NanTrapezoid();
            if (pTrap == null) return null;

            pTrap.SetLineColor(LineColor);
            pTrap.SetForeColor(ForeColor);
            pTrap.SetBackColor(BackColor);
            pTrap.SetTextColor(TextColor);
            pTrap.SetFillStyle(FillStyle);
            pTrap.SetLineStyle(LineStyle, null);
            pTrap.SetLineThick(LineThick);
            pTrap.SetLineJoin(LineJoin);
            pTrap.SetIsDrawBorder(IsDrawBorder);
            pTrap.SetIsDrawFill(IsDrawFill);

            double wpy = CanvasDrawing.CanvasArgs.GetWorldPerScreenY();
            pTrap.SetThickUnit(UseSizeUnit, ThickUnit, wpy);

            return pTrap;
        }

        /// <summary>
        /// The ellipse takes the rectangle's defaults except the line join, which is not set.
        /// </summary>
        internal NanEllipse CreateNewEllipse()
        {
            NanEllipse pOval = new NanEllipse();
            if (pOval == null) return null;

            pOval.SetLineColor(LineColor);
            pOval.SetForeColor(ForeColor);
            pOval.SetBackColor(BackColor);
            pOval.SetTextColor(TextColor);
            pOval.SetFillStyle(FillStyle);
            pOval.SetLineStyle(LineStyle, null);
            pOval.SetLineThick(LineThick);

            pOval.SetIsDrawBorder(IsDrawBorder);
            pOval.SetIsDrawFill(IsDrawFill);

            double wpy = CanvasDrawing.CanvasArgs.GetWorldPerScreenY();
            pOval.SetThickUnit(UseSizeUnit, ThickUnit, wpy);

            return pOval;
        }

        /// <summary>
        /// strType is matched without regard to case. "INDEXMAP" uses a loaded index map and its
        /// bounds. "ARMYMARK" uses ArmyMarkPath, or the bundled image when that path is empty or
        /// missing. Anything else uses the background bitmap. Returns null when no index maps are
        /// loaded or the image cannot be set.
        /// </summary>
        internal NanBitmap CreateNewBitmap(string strType = "", string filePath = "", int idxIndexmap = 0)
        {
            // Bitmaps start without border or fill. The solid line style and line colour are still
            // stored on the object.
            NanBitmap pBmp = new NanBitmap();
            if (pBmp == null) return null;

            pBmp.SetLineStyle(eLineStyle.Solid, null);
            pBmp.SetLineColor(LineColor);
            pBmp.SetIsDrawBorder(false);
            pBmp.SetIsDrawFill(false);
            // The index-map outline colour is copied into the object, so a later change to
            // IndexMapColor does not affect bitmaps already created.
            pBmp.IndexMapColor = IndexMapColor;

            string strFilePath = string.Empty;

            // strType must not be null, since ToUpper is called on it directly. Its default, the
            // empty string, takes the background branch.
            strType = strType.ToUpper();

            if (strType == "INDEXMAP")
            {
                // This is checked before the index, so a request with no loaded maps returns null
                // instead of falling back.
                if (LoadedIndexmapCount < 1) return null;
                // An index out of range silently falls back to the first index map instead of
                // failing.
                if (idxIndexmap < 0 || idxIndexmap >= LoadedIndexmapCount) idxIndexmap = 0;

                pBmp.SetLineColor(LineColor);
                IndexmapInfo indexmap = LoadedIndexmaps[idxIndexmap];
                strFilePath = indexmap.FilePath;
                // The bounds come from the bound file and are already ordered as lower-left and
                // upper-right.
                pBmp.SetIndexMapBound(indexmap.LL.x, indexmap.LL.y, indexmap.UR.x, indexmap.UR.y);
            }
            else if (strType == "ARMYMARK")
            {
                pBmp.SetLineColor(LineColor);
                // ArmyMarkPath is checked on every call, so a file removed after startup falls
                // back to the bundled image.
                if (string.IsNullOrWhiteSpace(ArmyMarkPath) || !File.Exists(ArmyMarkPath))
                {
                    strFilePath = Xfn.GetResourcePath();
                    strFilePath = Path.Combine(strFilePath, @"Canvas\ArmyMark.png");
                }
                else
                {
                    strFilePath = ArmyMarkPath;
                }

            }
            else
            {
                // The default branch always uses the bundled background image from the resource
                // folder.
                strFilePath = Xfn.GetResourcePath();
                strFilePath = Path.Combine(strFilePath, @"Canvas\background.bmp");
            }

            // The upper-cased type is stored as the bitmap name. For example, "indexmap" becomes
            // "INDEXMAP", and an empty type stays empty.
            pBmp.SetBitmapName(strType);

            double wpy = CanvasDrawing.CanvasArgs.GetWorldPerScreenY();
            // The thickness unit is applied before the image is loaded, so a failed load discards
            // a fully configured object.
            pBmp.SetThickUnit(UseSizeUnit, ThickUnit, wpy);

            string strError = string.Empty;
            // A failed image load drops the object and its error text. The caller only sees null.
            if (!pBmp.SetImage(strFilePath, ref strError))
            {
                return null;
            }

            return pBmp;
        }

        internal NanMeasureArea CreateNewMeasureArea()
        {
            // The area tool takes line, cap, colour and fill defaults on itself, plus two labels:
            // NText for the area and NTextDist for the distance.
            NanMeasureArea pArea = new NanMeasureArea();
            if (pArea == null) return null;

            //내부 속성 설정
            pArea.SetLineColor(LineColor);
            pArea.SetLineStyle(LineStyle, null);
            pArea.SetLineThick(LineThick);
            pArea.SetLineJoin(LineJoin);
            pArea.SetStartLineCap(StartLineCap);
            pArea.SetEndLineCap(EndLineCap);
            pArea.SetForeColor(ForeColor);
            pArea.SetBackColor(BackColor);
            pArea.SetFillStyle(FillStyle);
            // The tool itself is always drawn with border and fill, whatever the defaults are.
            pArea.SetIsDrawBorder(true);
            pArea.SetIsDrawFill(true);

            // Receives the canvas spatial reference as WKT text on the next line.
            string wkt = string.Empty;
            // The spatial reference is copied through WKT export and import, where the other
            // measuring objects use Clone.
            CanvasDrawing.CanvasArgs.SR.exportToWkt(ref wkt);
            pArea.SR.importFromWkt(wkt);     //좌표계 참조 설정

            double wpy = CanvasDrawing.CanvasArgs.GetWorldPerScreenY();

            // Both label size units are set before either font size is computed below.
            pArea.SetAllTextSizeUnit(obj =>
            {
                obj.SetTextSizeUnit(UseSizeUnit, TextSizeUnit, wpy);
            });
            // The thickness unit goes to the tool first and then to every part, matching the other
            // measuring tools.
            pArea.SetThickUnit(UseSizeUnit, ThickUnit, wpy);
            pArea.SetAllObjProperties(obj =>
            {
                obj.SetThickUnit(UseSizeUnit, ThickUnit, wpy);
            });

            // The area label's font size comes from its own size unit and the wpy read above.
            pArea.NText.SetSelectionFontSize(DefaultFontSize, GetWorldFontSize(pArea.NText.TextSizeUnit) / wpy, wpy);
            pArea.NText.SetSelectionFontFamily(DefaultFontFamily);
            pArea.NText.SetSelectionFontSolidColor(TextColor);
            pArea.NText.SetSelectionHAlignment(TextAlignment.Center);
            pArea.NText.SetLineColor(LineColor);
            pArea.NText.SetLineStyle(LineStyle, null);
            pArea.NText.SetLineThick(LineThick);
            pArea.NText.SetForeColor(ForeColor);
            pArea.NText.SetFillStyle(FillStyle);
            pArea.NText.SetIsDrawBorder(true);
            pArea.NText.SetIsDrawFill(true);

            // The distance label's font size is derived from NText's size unit, not from
            // NTextDist's.
            pArea.NTextDist.SetSelectionFontSize(DefaultFontSize, GetWorldFontSize(pArea.NText.TextSizeUnit) / wpy, wpy);
            // From here on the distance label receives the same font, colour, alignment and border
            // settings as the area label.
            pArea.NTextDist.SetSelectionFontFamily(DefaultFontFamily);
            pArea.NTextDist.SetSelectionFontSolidColor(TextColor);
            pArea.NTextDist.SetSelectionHAlignment(TextAlignment.Center);
            pArea.NTextDist.SetLineColor(LineColor);
            pArea.NTextDist.SetLineStyle(LineStyle, null);
            pArea.NTextDist.SetLineThick(LineThick);
            pArea.NTextDist.SetForeColor(ForeColor);
            pArea.NTextDist.SetFillStyle(FillStyle);
            pArea.NTextDist.SetIsDrawBorder(true);
            pArea.NTextDist.SetIsDrawFill(true);

            return pArea;
        }
        /// <summary>
        /// The scale bar takes text units, line defaults and a cloned spatial reference. Its font
        /// size is worked out once and given to the whole bar.
        /// </summary>
        internal NanScaleBar CreateNewScaleBar()
        {
            NanScaleBar pScaleBar = new NanScaleBar();
            if (pScaleBar == null) return null;

            double wpy = CanvasDrawing.CanvasArgs.GetWorldPerScreenY();
            // The text size unit is set first, because NText1.TextSizeUnit is read a few lines
            // below.
            pScaleBar.SetTextSizeUnit(UseSizeUnit, TextSizeUnit, wpy);
            pScaleBar.SetLineColor(LineColor);
            pScaleBar.SetLineStyle(LineStyle, null);
            pScaleBar.SetLineThick(LineThick);
            pScaleBar.SetIsDrawBorder(IsDrawBorder);

            pScaleBar.SR = CanvasDrawing.CanvasArgs.SR.Clone();
            // The world font size is taken from NText1's unit alone and used for the whole bar.
            double fSize = GetWorldFontSize(pScaleBar.NText1.TextSizeUnit);
            pScaleBar.SetFontSize(DefaultFontSize, fSize / wpy, wpy);

            // Source gives the family name string that SetFontName expects.
            pScaleBar.SetFontName(DefaultFontFamily.Source);
            pScaleBar.SetTextColor(TextColor);
            // Thickness is set last, using the same wpy as the font.
            pScaleBar.SetThickUnit(UseSizeUnit, ThickUnit, wpy);

            return pScaleBar;
        }

        /// <summary>
        /// The compass ignores the colour, line and fill defaults and always starts red, solid, 1
        /// thick, with a border.
        /// </summary>
        internal NanCompass CreateNewCompass()
        {
            NanCompass pCompass = new NanCompass();
            if (pCompass == null) return null;

            // Type0 is the starting style. PROPERTY_COMPASSTYPE in ChangePropertyDirect can change
            // it later.
            pCompass.SetCompassType(eCompassType.Type0);
            pCompass.SetLineColor(Colors.Red);
            pCompass.SetLineStyle(eLineStyle.Solid, null);
            pCompass.SetLineThick(1);
            pCompass.SetForeColor(Colors.Red);
            pCompass.SetFillStyle(eFillStyle.Solid);
            pCompass.SetIsDrawBorder(true);

            double wpy = CanvasDrawing.CanvasArgs.GetWorldPerScreenY();
            // Only the thickness unit follows the defaults.
            pCompass.SetThickUnit(UseSizeUnit, ThickUnit, wpy);

            return pCompass;
        }

        /// <summary>
        /// The magnifier takes colours, line style, thickness and join, but no border or fill flag.
        /// </summary>
        internal NanMagnifier CreateNewMagnifier()
        {
            NanMagnifier pOutObj = new NanMagnifier();
            if (pOutObj == null) return null;

            pOutObj.SetLineColor(LineColor);
            pOutObj.SetForeColor(ForeColor);
            pOutObj.SetBackColor(BackColor);
            pOutObj.SetLineStyle(LineStyle, null);
            pOutObj.SetLineThick(LineThick);
            pOutObj.SetLineJoin(LineJoin);

            double wpy = CanvasDrawing.CanvasArgs.GetWorldPerScreenY();
            pOutObj.SetThickUnit(UseSizeUnit, ThickUnit, wpy);

            return pOutObj;
        }
        /// <summary>
        /// A B-spline takes the same defaults as CreateNewLine.
        /// </summary>
        internal NanBspline CreateNewBspline()
        {
            NanBspline pBspline = new NanBspline();
            if (pBspline == null) return null;

            pBspline.SetLineColor(LineColor);
            pBspline.SetForeColor(ForeColor);
            pBspline.SetBackColor(BackColor);
            pBspline.SetLineStyle(LineStyle, null);
            pBspline.SetLineThick(LineThick);

            pBspline.SetLineJoin(LineJoin);
            pBspline.SetStartLineCap(StartLineCap);
            pBspline.SetEndLineCap(EndLineCap);
            pBspline.SetIsDrawBorder(IsDrawBorder);

            double wpy = CanvasDrawing.CanvasArgs.GetWorldPerScreenY();
            pBspline.SetThickUnit(UseSizeUnit, ThickUnit, wpy);

            return pBspline;
        }
        /// <summary>
        /// Declared to return NanObj rather than NanArc. The arc takes line colour, style,
        /// thickness, both caps and the border flag, but no join or fill colours.
        /// </summary>
        internal NanObj CreateNewArc()
        {
            NanArc pArc = new NanArc();
            if (pArc == null) return null;

            pArc.SetLineColor(LineColor);

            pArc.SetLineStyle(LineStyle, null);
            pArc.SetLineThick(LineThick);
            pArc.SetStartLineCap(StartLineCap);
            pArc.SetEndLineCap(EndLineCap);
            pArc.SetIsDrawBorder(IsDrawBorder);

            double wpy = CanvasDrawing.CanvasArgs.GetWorldPerScreenY();
            pArc.SetThickUnit(UseSizeUnit, ThickUnit, wpy);

            return pArc;
        }

        /// <summary>
        /// Text fill is always drawn. Font colour is applied as a solid colour with opacity when
        /// TextStyle is Solid; otherwise it is applied as a pattern with fore colour, back colour
        /// and style.
        /// </summary>
        internal NanFigureText CreateNewFigureText(eFigureTextType figType)
        {
            // The figure type is passed to the constructor and decides the shape behind the text.
            NanFigureText pText = new NanFigureText(figType);

            if (pText == null)
            {
                return null;
            }

            pText.SetLineColor(LineColor);
            pText.SetForeColor(ForeColor);
            pText.SetBackColor(BackColor);
            pText.SetFillStyle(FillStyle);
            pText.SetLineStyle(LineStyle, null);
            pText.SetLineThick(LineThick);
            pText.SetLineJoin(LineJoin);
            pText.SetIsDrawBorder(IsDrawBorder);
            // Fill is always on here, whatever IsDrawFill says.
            pText.SetIsDrawFill(true);

            double wpy = CanvasDrawing.CanvasArgs.GetWorldPerScreenY();
            // Thickness units come before text units, and both use the same wpy.
            pText.SetThickUnit(UseSizeUnit, ThickUnit, wpy);

            pText.SetTextSizeUnit(UseSizeUnit, TextSizeUnit, wpy);
            // Reads the TextSizeUnit set on the line above, so these two calls must stay in this
            // order.
            pText.SetSelectionFontSize(DefaultFontSize, GetWorldFontSize(pText.TextSizeUnit) / wpy, wpy);
            pText.SetSelectionFontFamily(DefaultFontFamily);
            // Any TextStyle other than Solid goes through the pattern setters, where TextBackColor
            // matters and TextOpacity is not applied.
            if (TextStyle == eFillStyle.Solid)
            {
                pText.SetSelectionFontSolidColor(TextColor);
                pText.SetSelectionFontSolidOpacity(TextOpacity);
            }
            else
            {
                pText.SetSelectionFontPatternForeColor(TextColor);
                pText.SetSelectionFontPatternBackColor(TextBackColor);
                pText.SetSelectionFontPatternFillStyle(TextStyle);
            }
            // All four style flags apply to the whole text, not only to a selection.
            pText.SetBoldAll(IsBold);
            pText.SetItalicAll(IsItalic);
            pText.SetUnderlineAll(IsUnderline);
            pText.SetStrikethroughAll(IsStrikethrough);

            // Horizontal alignment is set through the selection setter, while vertical alignment
            // is a plain property.
            pText.SetSelectionHAlignment(HorizontalAlignment);
            pText.VAlign = VerticalAlignment;

            // Line height and padding come from the internal fields, which the settings file does
            // not cover.
            pText.NLineHeight = LineHeight;
            pText.NPadding.Left = Padding.Left;
            pText.NPadding.Right = Padding.Right;
            pText.NPadding.Top = Padding.Top;
            pText.NPadding.Bottom = Padding.Bottom;

            return pText;
        }
        /// <summary>
        /// An auto-sized, bold, vertically centred text. Its default width is fixed at 100, and its
        /// default height is the measured height of the text control.
        /// </summary>
        internal NanFigureText CreateNewFigureTextA(eFigureTextType figType)
        {
            // Starts from the full figure-text defaults and then overrides size mode, weight and
            // vertical alignment.
            var pText = CreateNewFigureText(figType);
            // IsAutoSize is set before measuring. MoveObj and the PROPERTY_FONTSIZE case read it
            // later to keep the box fitted to its text.
            pText.IsAutoSize = true;
            pText.SetBoldAll(true);
            pText.VAlign = eTextVerticalAlignment.Center;

            double actualW = 0.0, actualH = 0.0;
            // The control reports its fitted size in both directions, but only the height is kept.
            pText.GetTextCtrlAutoSize(ref actualW, ref actualH);
            pText.DefaultWidth = 100.0;
            // Any width measured above is discarded, and the width stays at 100.
            pText.DefaultHeight = actualH;

            return pText;
        }

        /// <summary>
        /// 비밀등급취급 문구를 표시할 텍스트 객체 반환
        /// </summary>
        /// <returns></returns>
        internal NanFigureText CreateNewFigureTextSecret()
        {
            // Builds a Rect figure text and then overrides its styling for the protective-marking
            // phrase.
            var pText = CreateNewFigureText(eFigureTextType.Rect);
            if (pText == null) return null;

            // Only the first pending paragraph is used. All pending paragraphs are cleared either
            // way, so the list is consumed by a single call.
            var t = Paragraphs?.Count > 0 ? Paragraphs.ToArray() : null;
            // t is null when the list was empty, and then paragraph is null as well.
            string paragraph = t?[0];
            // Paragraphs is a get-only property initialised with a list, so Clear can be called
            // here directly.
            Paragraphs.Clear();
            // When nothing was provided, a placeholder phrase is shown so the box is never empty.
            if (string.IsNullOrWhiteSpace(paragraph)) paragraph = "비밀 문구 설정 필요";

            // wpy is read after the paragraph is taken, and both the text and thickness units use
            // it.
            double wpy = CanvasDrawing.CanvasArgs.GetWorldPerScreenY();
            pText.SetTextSizeUnit(UseSizeUnit, TextSizeUnit, wpy);
            // The phrase is drawn in red on a white background with a red border, whatever the
            // colour defaults are.
            pText.SetSelectionFontSolidColor(Colors.Red);
            pText.SetSelectionFontSize(DefaultFontSize, GetWorldFontSize(pText.TextSizeUnit) / wpy, wpy);
            pText.SetSelectionHAlignment(TextAlignment.Center);
            // The font family is fixed by name, so DefaultFontFamily does not apply to this text.
            pText.SetSelectionFontFamilyName("돋움");
            // Underlining is forced on over the IsUnderline default applied by
            // CreateNewFigureText.
            pText.SetUnderlineAll(true);
            // The text is set after the font settings.
            pText.SetText(paragraph);
            pText.SetLineColor(Colors.Red);
            pText.SetBackColor(Colors.White);
            pText.SetThickUnit(UseSizeUnit, ThickUnit, wpy);

            return pText;
        }
        /// <summary>
        /// Builds a title text from all pending paragraphs, with every style flag cleared and a
        /// fixed font family.
        /// </summary>
        internal NanFigureText CreateNewFigureTextTitle()
        {
            var pText = CreateNewFigureText(eFigureTextType.Rect);

            if (pText == null)
            {
                return null;
            }

            // Takes all pending paragraphs, then clears the list. When the list was empty, t is
            // null and is passed on as null.
            var t = Paragraphs?.Count > 0 ? Paragraphs.ToArray() : null;
            // Clearing after the copy means the next title starts empty unless more paragraphs are
            // added first.
            Paragraphs.Clear();

            double wpy = CanvasDrawing.CanvasArgs.GetWorldPerScreenY();
            pText.SetTextSizeUnit(UseSizeUnit, TextSizeUnit, wpy);
            // All four style flags are cleared here, overriding the IsBold, IsItalic, IsUnderline
            // and IsStrikethrough defaults applied inside CreateNewFigureText.
            pText.SetBoldAll(false);
            pText.SetItalicAll(false);
            pText.SetUnderlineAll(false);
            pText.SetStrikethroughAll(false);
            pText.SetSelectionFontSize(DefaultFontSize, GetWorldFontSize(pText.TextSizeUnit) / wpy, wpy);
            pText.SetSelectionFontFamilyName("돋움");
            // SetTitleText receives the whole array, or null when there were no paragraphs.
            pText.SetTitleText(t);
            // The thickness unit is set last, with the same wpy as the font size.
            pText.SetThickUnit(UseSizeUnit, ThickUnit, wpy);

            return pText;
        }

        #endregion

        #region Process Command(Copy, Cut, Paste, Delete, Undo, Redo, MoveObjectOnCanvas, MoveObjectsOnCanvas)

        /// <summary>
        /// The clipboard is cleared first, so copying an empty selection or a null selection leaves
        /// the clipboard empty. Measure labels are skipped because they belong to their parent
        /// measuring object.
        /// </summary>
        internal void Copy(NList<NanObj> selectedObj)
        {
            // ClearClipboard and ClipboardObj are inherited.
            ClearClipboard();
            if (selectedObj != null)
            {
                // The selection is walked in order, so the clipboard keeps the selection order,
                // and Paste later adds the items in that order.
                for (int i = 0; i < selectedObj.Count; i++)
                {
                    var obj = selectedObj[i];

                    if (Nan.IsMeasureText(obj))
                    {
                        continue;
                    }

                    // The clipboard holds clones, so later edits to the selected objects do not
                    // change what gets pasted.
                    var cloneObj = CloneObject(obj);
                    ClipboardObj.Add(cloneObj);
                }
            }
        }

        #region Cut, Paste, Delete

        /// <summary>
        /// Cut is a copy followed by a delete, and it leaves one DELETE command on the undo stack.
        /// </summary>
        internal void Cut(NList<NanObj> selectedObj)
        {
            // Copy runs first, while the selection still holds the objects. Delete then empties
            // the selection.
            Copy(selectedObj);
            Delete(ref selectedObj);
        }

        /// <summary>
        /// A selection made up of only a single measure label deletes nothing, because the label
        /// cannot exist without its parent.
        /// </summary>
        internal void Delete(ref NList<NanObj> selectedObj)
        {
            // A null selection does nothing and pushes no command.
            if (selectedObj == null)
            {
                return;
            }

            if (selectedObj.Count == 1 && Nan.IsMeasureText(selectedObj[0]))
            {
                return;
            }

            // These locals are reused on each pass of the loop below.
            NanLayer pLayer = null;
            NanObj obj;
            int index = 0;
            NCommandSet commandSet = null;

            //선택된 모든 객체 삭제
            if (selectedObj.Count > 0)
            {
                // One command covers the whole deletion, so a single undo restores every object.
                commandSet = new NCommandSet();
                commandSet.Command = (int)eCommandType.DELETE;
                commandSet.NumOfObject = 0;

                for (int i = 0; i < selectedObj.Count; i++)
                {
                    obj = selectedObj[i];

                    if (Nan.IsMeasureText(obj))
                    {
                        continue;
                    }

                    // Every selected object must have a ParentLayer. FindIndex locates the object
                    // by reference, not by value.
                    pLayer = obj.ParentLayer;
                    index = pLayer.FindIndex((NanObj t) => t == obj);

                    // Entries are inserted at the front, so the object deleted last comes first.
                    // Each index was recorded after the earlier removals. Undo re-inserts from the
                    // front, which puts every object back at its original position.
                    commandSet.ArIndex.Insert(0, index);
                    // The command stores a clone, so undo later inserts a copy and the removed
                    // instance is never put back.
                    commandSet.ArObj.Insert(0, CloneObject(obj));
                    commandSet.ArLayer.Insert(0, pLayer);
                    // NumOfObject counts the recorded objects, not the selection size, so skipped
                    // labels are not counted.
                    commandSet.NumOfObject++;

                    // The canvas child is removed before the layer entry, while index still refers
                    // to this object.
                    CanvasDrawing.DeleteChild(obj);
                    // Removing by index shifts every later object in the layer down by one, which
                    // the indices recorded for later deletions already include.
                    pLayer.RemoveObj(index);
                }

                ((NSelectedObj)selectedObj).RemoveObjAll();

                // The command is pushed even when every selected item was a measure label.
                PushUndoStack(commandSet);
                // Only the local reference is cleared. The undo stack now owns the command.
                commandSet = null;
            }
        }
        /// <summary>
        /// Each pasted object is added at the end of insertLayer and becomes the new selection.
        /// selectedObj is required but is added to, not cleared. insertLayer must not be null when
        /// the clipboard has items.
        /// </summary>
        internal void Paste(double delX, double delY, NList<NanObj> selectedObj, NanLayer insertLayer)
        {
            // A null selection returns before any command is built.
            if (selectedObj == null)
            {
                return;
            }

            NanObj pOriginObj = null;
            NanObj pNewObj = null;
            // One ADD command covers every pasted object.
            NCommandSet commandSet = new NCommandSet();

            commandSet.Command = (int)eCommandType.ADD;
            commandSet.NumOfObject = 0;

            // An empty clipboard adds nothing, but the command is still pushed.
            for (int i = 0; i < ClipboardObj.Count; i++)
            {
                pOriginObj = ClipboardObj[i];

                // The clipboard object itself is moved before it is cloned, so repeated pastes
                // step further by the same offset each time. Y is negated, which flips the
                // direction of delY.
                pOriginObj.MoveObject(delX, -delY);
                // Two clones are made per item: one goes on the layer and canvas, and another goes
                // into the command, so undo and redo never share an instance with the canvas.
                pNewObj = CloneObject(pOriginObj);
                // New objects go at the end of the layer, which puts them on top in layer order.
                insertLayer.AddTail(pNewObj);

                // Inserting at the front puts the highest layer index first, so undo can remove
                // from the end of the layer without shifting the indices it still needs.
                commandSet.ArIndex.Insert(0, insertLayer.Count - 1);
                commandSet.ArObj.Insert(0, CloneObject(pNewObj));
                commandSet.ArLayer.Insert(0, insertLayer);
                commandSet.NumOfObject++;

                // The new object is added to the canvas and the selection before its range is
                // calculated.
                CanvasDrawing.AddChild(pNewObj);
                ((NSelectedObj)selectedObj).AddTail(pNewObj);
                // CalcRange runs after the object is on the layer and canvas, so its bounds
                // reflect the moved geometry.
                pNewObj.CalcRange();
            }
            PushUndoStack(commandSet);
            commandSet = null;
        }
        #endregion

        #region Undo, Redo

        /// <summary>
        /// UndoStack and RedoStack use index 0 as their top. The popped command moves to the redo
        /// stack before it is applied, and the selection is replaced by the restored objects.
        /// </summary>
        internal void Undo(ref NList<NanObj> selectedObj)
        {
            // A null selection returns before the stacks are touched, so the top command stays
            // where it is.
            if (selectedObj == null)
            {
                return;
            }

            NanObj obj, ChildObj;
            NanLayer pLayer;
            int index;
            NCommandSet commandSet = null;

            // With an empty undo stack the method returns before RemoveObjAll, so the selection is
            // left as it was.
            if (UndoStack.Count > 0)
            {
                commandSet = UndoStack[0];
                UndoStack.RemoveAt(0);
                // The command moves to the redo stack before it is applied, so Redo sees it even
                // when applying it changes nothing.
                RedoStack.Insert(0, commandSet);
            }
            else
            {
                return;
            }
            ((NSelectedObj)selectedObj).RemoveObjAll();
            // The branches below expect the entry order each command type was recorded with.
            if (commandSet.Command == (int)eCommandType.ADD)
            {
                // ADD entries are ordered from the highest index down, so removing in this order
                // keeps the remaining recorded indices valid.
                for (int i = 0; i < commandSet.NumOfObject; i++)
                {
                    // For example, pasting two objects into a layer of three records indices [4,
                    // 3]. Undo removes slot 4 and then slot 3, leaving the original three
                    // untouched.
                    pLayer = commandSet.ArLayer[i];
                    obj = pLayer[commandSet.ArIndex[i]];
                    // The canvas child is removed using the object now in the layer slot, not the
                    // stored clone.
                    CanvasDrawing.DeleteChild(obj);
                    pLayer.RemoveObj(commandSet.ArIndex[i]);
                }

            }
            else if (commandSet.Command == (int)eCommandType.DELETE)
            {
                for (int i = 0; i < commandSet.NumOfObject; i++)
                {
                    // A new clone is inserted, so the stored snapshot stays unchanged for a later
                    // redo.
                    obj = CloneObject(commandSet.ArObj[i]);
                    pLayer = commandSet.ArLayer[i];
                    index = commandSet.ArIndex[i];
                    // For example, deleting A at index 2 and then B, which sat at 5 and had
                    // shifted to 4, records [B at 4, A at 2]. Inserting B at 4 and then A at 2
                    // pushes B back to 5.
                    pLayer.InsertObj(index, obj);

                    ((NSelectedObj)selectedObj).InsertObj(0, obj);
                }
                // The canvas is refreshed once, after all objects are back on their layers.
                CanvasDrawing.Update();
            }
            else if (commandSet.Command == (int)eCommandType.MOVE)
            {
                // MOVE commands hold two entries per object; this restores the odd-index entry of
                // each pair and replaces the layer slot in place.
                for (int i = 0; i < commandSet.NumOfObject; i++)
                {
                    // For object i the pair sits at entries 2i and 2i + 1. With two objects,
                    // entries 1 and 3 are applied.
                    obj = CloneObject(commandSet.ArObj[2 * i + 1]);
                    pLayer = commandSet.ArLayer[2 * i + 1];
                    index = commandSet.ArIndex[2 * i + 1];

                    ChildObj = pLayer[index];

                    CanvasDrawing.DeleteChild(ChildObj);
                    // SetAt replaces the slot in place, so no other index in the layer shifts.
                    pLayer.SetAt(index, obj);

                    ((NSelectedObj)selectedObj).InsertObj(0, obj);
                }
                // One refresh covers every replaced object.
                CanvasDrawing.Update();
            }
            else if (commandSet.Command == (int)eCommandType.MODIFY)
            {
                // MODIFY entries come in pairs: the even entry gives the slot to clear, and the
                // odd entry gives the snapshot to insert there.
                for (int i = 0; i < commandSet.NumOfObject; i += 2)
                {
                    pLayer = commandSet.ArLayer[i];
                    index = commandSet.ArIndex[i];
                    // The object removed is whatever is in the recorded slot now, not the stored
                    // snapshot.
                    obj = pLayer[index];
                    CanvasDrawing.DeleteChild(obj);
                    pLayer.RemoveObj(index);

                    pLayer = commandSet.ArLayer[i + 1];
                    index = commandSet.ArIndex[i + 1];
                    obj = CloneObject(commandSet.ArObj[i + 1]);
                    // Inserting at the slot just cleared keeps later indices stable when both
                    // entries of the pair name the same index.
                    pLayer.InsertObj(index, obj);

                    ((NSelectedObj)selectedObj).InsertObj(0, obj);
                }
                CanvasDrawing.Update();
            }
            else if (commandSet.Command == (int)eCommandType.GROUP)
            {
                // For GROUP, entry 0 is the group that was created and entries 1 onward are its
                // members in their original selection order.
                pLayer = commandSet.ArLayer[0];//마지막에 생성된 그룹
                index = commandSet.ArIndex[0];//마지막에 생성된 그룹
                // The group is found by the slot recorded for it, which was the end of its layer
                // when it was created.
                obj = pLayer[index];
                CanvasDrawing.DeleteChild(obj);

                if (obj.Type == eAnnType.Group)
                {
                    // The live group is torn down after its canvas child has been removed.
                    DeleteGroup((NanGroup)obj);
                }

                // The group's slot is cleared before any member is put back.
                pLayer.RemoveObj(index);

                // Members are re-inserted from the last one back, which reverses the order in
                // which they were removed, so each recorded index points to the right slot again.
                for (int i = commandSet.NumOfObject - 1; i >= 1; i--)// 레이어... Z-선..
                {
                    obj = CloneObject(commandSet.ArObj[i]);
                    pLayer = commandSet.ArLayer[i];
                    index = commandSet.ArIndex[i];

                    // For example, grouping A at 1 and B at 3 in [x, A, y, B, z] records A at 1
                    // and B at 2. Undo inserts B at 2, giving [x, y, B, z], and then A at 1,
                    // giving [x, A, y, B, z].
                    pLayer.InsertObj(index, obj);

                    ((NSelectedObj)selectedObj).InsertObj(0, obj);
                }

                // The canvas is refreshed after the whole group has been replaced by its members.
                CanvasDrawing.Update();
            }
            else if (commandSet.Command == (int)eCommandType.UNGROUP)
            {
                // For UNGROUP, the last entry is the original group and the entries before it are
                // the released children, with the most recently added first.
                for (int i = 0; i < (commandSet.NumOfObject - 1); i++)
                {
                    // For example, ungrouping G at 1 in [x, G, y] adds children c1 at 2 and c2 at
                    // 3, recorded as [c2 at 3, c1 at 2, G at 1]. Undo removes slot 3 and then slot
                    // 2, then puts G back at 1.
                    pLayer = commandSet.ArLayer[i];
                    index = commandSet.ArIndex[i];
                    obj = pLayer[index];

                    //레이어에서 제거.
                    pLayer.RemoveObj(index);

                    CanvasDrawing.DeleteChild(obj);
                    // A released child that is itself a group is torn down with DeleteGroup as
                    // well.
                    if (obj.Type == eAnnType.Group)
                    {
                        DeleteGroup((NanGroup)obj);
                    }
                }
                // The last entry is the group snapshot. It is cloned so the stored copy stays
                // available for a later redo.
                obj = CloneObject(commandSet.ArObj[commandSet.NumOfObject - 1]);
                pLayer = commandSet.ArLayer[commandSet.NumOfObject - 1];
                index = commandSet.ArIndex[commandSet.NumOfObject - 1];

                //레이어에 삽입
                pLayer.InsertObj(index, obj);
                ((NSelectedObj)selectedObj).InsertObj(0, obj);

                // The canvas is refreshed once, after the group is back on its layer.
                CanvasDrawing.Update();
            }
        }

        /// <summary>
        /// Mirrors Undo: pops from the top of RedoStack, pushes the command back onto UndoStack,
        /// and re-applies it.
        /// </summary>
        internal void Redo(ref NList<NanObj> selectedObj)
        {
            // As in Undo, a null selection leaves both stacks as they are.
            if (selectedObj == null)
            {
                return;
            }

            NanObj obj;
            int index;
            NCommandSet commandSet = null;

            // An empty redo stack returns before RemoveObjAll, so the selection is kept.
            if (RedoStack.Count > 0)
            {
                commandSet = RedoStack[0];
                RedoStack.RemoveAt(0);
                // The command goes back onto the undo stack before it is applied, so it can be
                // undone again.
                UndoStack.Insert(0, commandSet);
            }
            else
            {
                return;
            }
            ((NSelectedObj)selectedObj).RemoveObjAll();
            if (commandSet.Command == (int)eCommandType.ADD)
            {
                // Re-inserts from the lowest index up, so every index is valid at the moment it is
                // used.
                for (int i = commandSet.NumOfObject - 1; i >= 0; i--)
                {
                    // With ArIndex [4, 3], index 3 goes in first and then index 4, so each insert
                    // lands where the paste put it.
                    obj = CloneObject(commandSet.ArObj[i]);
                    var pLayer = commandSet.ArLayer[i];
                    index = commandSet.ArIndex[i];
                    pLayer.InsertObj(index, obj);

                    // ADD is the only Redo branch that calls AddChild on each object. The other
                    // branches refresh the canvas with Update or not at all.
                    CanvasDrawing.AddChild(obj);
                    ((NSelectedObj)selectedObj).InsertObj(0, obj);
                }
            }
            else if (commandSet.Command == (int)eCommandType.DELETE)
            {
                // With [B at 4, A at 2], A is removed at 2 first, which moves B down to 4, exactly
                // where its entry expects it.
                for (int i = commandSet.NumOfObject - 1; i >= 0; i--)
                {
                    var pLayer = commandSet.ArLayer[i];
                    index = commandSet.ArIndex[i];
                    obj = pLayer[index];
                    CanvasDrawing.DeleteChild(obj);
                    pLayer.RemoveObj(index);
                }
            }
            else if (commandSet.Command == (int)eCommandType.MOVE)
            {
                // Redo of MOVE applies the even-index entry of each pair.
                for (int i = 0; i < commandSet.NumOfObject; i++)
                {
                    // Redo applies the other half of each pair, entry 2i, and replaces the slot
                    // the same way Undo does.
                    obj = CloneObject(commandSet.ArObj[2 * i]);
                    var pLayer = commandSet.ArLayer[2 * i];
                    index = commandSet.ArIndex[2 * i];

                    NanObj prevObj = pLayer[index];

                    CanvasDrawing.DeleteChild(prevObj);

                    // Replacing in place keeps every other index in the layer unchanged.
                    pLayer.SetAt(index, obj);

                    ((NSelectedObj)selectedObj).InsertObj(0, obj);
                }
                CanvasDrawing.Update();
            }
            else if (commandSet.Command == (int)eCommandType.MODIFY)
            {
                // Walks the MODIFY pairs from the end: it removes the slot given by the odd entry
                // and inserts the even entry's snapshot.
                for (int i = commandSet.NumOfObject; i > 0; i -= 2)
                {
                    // With four entries the loop runs for i = 4 and then i = 2, handling the pairs
                    // (3, 2) and (1, 0).
                    var pLayer = commandSet.ArLayer[i - 1];
                    index = commandSet.ArIndex[i - 1];
                    obj = pLayer[index];
                    CanvasDrawing.DeleteChild(obj);
                    pLayer.RemoveObj(index);

                    pLayer = commandSet.ArLayer[i - 2];
                    index = commandSet.ArIndex[i - 2];
                    obj = CloneObject(commandSet.ArObj[i - 2]);
                    pLayer.InsertObj(index, obj);

                    ((NSelectedObj)selectedObj).InsertObj(0, obj);
                }
                CanvasDrawing.Update();
            }
            else if (commandSet.Command == (int)eCommandType.GROUP)
            {
                for (int i = 1; i < commandSet.NumOfObject; i++)
                {
                    // Members are removed in recorded order. With A at 1 and B at 2 in [x, A, y,
                    // B, z], removing slot 1 moves B to slot 2, where its entry points.
                    var pLayer = commandSet.ArLayer[i];
                    index = commandSet.ArIndex[i];
                    obj = pLayer[index];
                    CanvasDrawing.DeleteChild(obj);

                    if (obj.Type == eAnnType.Group)
                    {
                        DeleteGroup((NanGroup)obj);
                    }

                    pLayer.RemoveObj(index);
                }

                // The group snapshot is cloned and inserted at its recorded slot, at the end of
                // the layer that remains.
                obj = CloneObject(commandSet.ArObj[0]);
                var layer = commandSet.ArLayer[0];
                index = commandSet.ArIndex[0];

                // 레이어 목록
                layer.InsertObj(index, obj);

                ((NSelectedObj)selectedObj).InsertObj(0, obj);

                // The canvas is refreshed once, after the group is in place.
                CanvasDrawing.Update();
            }
            else if (commandSet.Command == (int)eCommandType.UNGROUP)
            {
                // The group recorded last is removed first. Its children are then re-inserted from
                // the first one added.
                var pLayer = commandSet.ArLayer[commandSet.NumOfObject - 1];
                index = commandSet.ArIndex[commandSet.NumOfObject - 1];
                obj = pLayer[index];
                CanvasDrawing.DeleteChild(obj);
                // This entry is cast to NanGroup directly, with no type check.
                DeleteGroup((NanGroup)obj);
                pLayer.RemoveObj(index);

                for (int i = commandSet.NumOfObject - 2; i >= 0; i--)// 레이어...
                {
                    obj = CloneObject(commandSet.ArObj[i]);

                    var pLayer2 = commandSet.ArLayer[i];
                    index = commandSet.ArIndex[i];
                    // With [c2 at 3, c1 at 2, G at 1] and G already removed, c1 goes back at 2 and
                    // then c2 at 3.
                    pLayer2.InsertObj(index, obj);
                    ((NSelectedObj)selectedObj).InsertObj(0, obj);
                }

                CanvasDrawing.Update();
            }
        }
        #endregion

        #region 객체 회전

        /// <summary>
        /// Adds a rotated clone and a clone of the original to the command as a pair, with the
        /// original at the front. The object on the layer is not changed here.
        /// </summary>
        private void RotateObj(NCommandSet commandSet, NanObj pObj, double angle)
        {
            // A missing command or object records nothing.
            if (commandSet == null || pObj == null)
            {
                return;
            }

            // An object outside any layer cannot be located by index, so it is not rotated.
            if (pObj.ParentLayer == null)
            {
                return;
            }

            int index;
            NanObj newObj;

            // The index is found by reference in the object's current layer.
            index = pObj.ParentLayer.FindIndex((NanObj t) => t == pObj);

            newObj = CloneObject(pObj);
            if (newObj == null)
            {
                return;
            }

            // Only the clone is rotated. Its range is recalculated right after, so the stored
            // snapshot has bounds that match its new geometry.
            newObj.RotateObject(angle);
            newObj.CalcRange();

            commandSet.ArIndex.Insert(0, index);
            commandSet.ArObj.Insert(0, newObj);
            commandSet.ArLayer.Insert(0, pObj.ParentLayer);

            //원본
            commandSet.ArIndex.Insert(0, index);
            commandSet.ArObj.Insert(0, CloneObject(pObj));
            commandSet.ArLayer.Insert(0, pObj.ParentLayer);

            // NumOfObject counts pairs, not entries: one rotation adds two entries and raises it
            // by one.
            commandSet.NumOfObject++;
        }

        #endregion

        #region 객체 모양변경, 이동 관련

        /// <summary>
        /// Starts a modify command, then moves, scales or rotates the selection according to the
        /// handle that was hit. With more than one object, every object follows the handle hit on
        /// hitObj. The selection must not be empty, because element 0 is read directly.
        /// </summary>
        internal void MoveObjsEx(NList<NanObj> selectedObj, XVertex3d vtStart, XVertex3d vtEnd, XHitFlag hitFlag, System.Windows.Input.ModifierKeys keyState, NanObj hitObj)
        {
            // A null selection returns before a command is opened.
            if (selectedObj == null)
            {
                return;
            }

            // StartModify opens the command that every move below adds to, and EndModify closes
            // it. Both are inherited, and GetCurCommandSet hands back the open command.
            StartModify();
            var commandSet = GetCurCommandSet();

            //선택된 객체가 2개이상인 경우
            if (selectedObj.Count > 1)
            {
                // With several objects, hitObj decides how the grabbed handle is mapped onto each
                // of the others.
                MoveObjAll(hitObj, commandSet, selectedObj, vtStart, vtEnd, hitFlag, keyState);
            }
            //선택된 객체가 1개인 경우
            else
            {
                // With one object, its own hit flag is used as is.
                NanObj obj = selectedObj[0];
                MoveObj(obj, commandSet, vtStart, vtEnd, hitFlag, keyState);
            }

            // The command is closed even when no branch recorded anything.
            EndModify();
        }

        internal void MoveObj(NanObj obj, NCommandSet commandSet, XVertex3d vtStart, XVertex3d vtEnd, XHitFlag hitFlag, System.Windows.Input.ModifierKeys keyState)
        {
            // The difference is in world units: the end point minus the start point.
            double fDiffX = vtEnd.x - vtStart.x;
            // Both differences are worked out once. The auto-size text path below may replace them
            // with constrained values.
            double fDiffY = vtEnd.y - vtStart.y;

            //점의 버텍스 인 경우
            if (hitFlag.Flag == eHitFlag.INSIDE)
            {
                //점과 원 이동은 선버텍스가 없음.
                if (obj.Type == eAnnType.Ellipse || obj.Type == eAnnType.Point || obj.Type == eAnnType.MeasurePoint)
                {
                    // Ellipses, points and measure points are moved as a whole on an inside hit.
                    // Any other type has the vertex named by hitFlag.Index dragged by
                    // MoveVertexEx.
                    MoveObjEx(commandSet, obj, fDiffX, fDiffY, hitFlag);
                }
                else
                {
                    //버텍스 이동 Move_Vertex
                    MoveVertexEx(commandSet, obj, fDiffX, fDiffY, hitFlag.Index);
                }
            }
            //볼륨쉐입인 경우
            else if (hitFlag.Flag == eHitFlag.LEFTTOP || hitFlag.Flag == eHitFlag.RIGHTTOP ||
                     hitFlag.Flag == eHitFlag.LEFTBOTTOM || hitFlag.Flag == eHitFlag.RIGHTBOTTOM)
            {
                // isSame starts false, so corner scaling is unconstrained unless Shift alone is
                // held.
                bool isSame = false;
                // Only Shift with no other modifier sets isSame; Shift together with Ctrl does
                // not.
                if (keyState == System.Windows.Input.ModifierKeys.Shift)
                {
                    isSame = true;
                }

                // Only these types can be scaled from a corner handle. Other types go to the
                // magnifier check or to a plain move.
                if (obj.Type == eAnnType.ExplainLineTextBox || obj.Type == eAnnType.Rectangle || obj.Type == eAnnType.FigureText ||
                        obj.Type == eAnnType.Diamond || obj.Type == eAnnType.Trapezoid || obj.Type == eAnnType.Polygon ||
                        obj.Type == eAnnType.Polyline || obj.Type == eAnnType.Bspline || obj.Type == eAnnType.Bitmap ||
                        obj.Type == eAnnType.Ellipse || obj.Type == eAnnType.ScaleBar || obj.Type == eAnnType.Compass ||
                        obj.Type == eAnnType.Arc || obj.Type == eAnnType.Group)
                {
                    // IsScalable decides between scaling and moving for these types.
                    if (obj.IsScalable)
                    {
                        if (obj.Type == eAnnType.FigureText)
                        {
                            // The type check above guarantees the cast gives a figure text.
                            var shapetext = obj as NanFigureText;
                            // An auto-sized text keeps its aspect ratio, so the Y change is
                            // derived from the X change. For example, with a width of 200, a
                            // height of 50 and a dx of 20, the Y change is -5 for these two
                            // corners.
                            if (shapetext.IsAutoSize)
                            {
                                // Width and height are turned into pixels, replaced by the
                                // formatted text size, and turned back into world units, so objH /
                                // objW is the text's own aspect ratio.
                                double objH = shapetext.Height, objW = shapetext.Width;
                                CanvasDrawing.CanvasArgs.ConvWorldToPixelLength(ref objW, ref objH);
                                shapetext.GetFormattedTextSize(ref objW, ref objH);
                                CanvasDrawing.CanvasArgs.ConvPixelToWorldLength(ref objW, ref objH);

                                if (hitFlag.Flag == eHitFlag.RIGHTBOTTOM || hitFlag.Flag == eHitFlag.LEFTTOP)
                                {
                                    // A rotation of 360 is treated as no rotation. Otherwise the
                                    // drag is turned into the object's own axes, constrained
                                    // there, and turned back.
                                    if (shapetext.RotateAngle != 0.0 && shapetext.RotateAngle != 360.0)
                                    {
                                        XVertex3d rotVex;
                                        // RotatePoint is called with centre (0, 0), so only the
                                        // direction of the drag vector is turned, not its
                                        // position.
                                        rotVex = Nan.RotatePoint(new XVertex3d(fDiffX, fDiffY, 0.0), 0f, 0f, -shapetext.RotateAngle);
                                        rotVex.y = -rotVex.x * objH / objW;
                                        rotVex = Nan.RotatePoint(new XVertex3d(rotVex.x, rotVex.y, 0.0), 0f, 0f, shapetext.RotateAngle);
                                        fDiffX = rotVex.x;
                                        fDiffY = rotVex.y;
                                    }
                                    else
                                    {
                                        // Unrotated case: dy is the negative of dx scaled by the
                                        // height-to-width ratio.
                                        fDiffY = -fDiffX * objH / objW;
                                    }

                                }
                                else
                                {
                                    // For the other two corners the sign is positive: width 200,
                                    // height 50 and dx 20 give dy 5.
                                    if (shapetext.RotateAngle != 0.0 && shapetext.RotateAngle != 360.0)
                                    {
                                        XVertex3d rotVex;
                                        rotVex = Nan.RotatePoint(new XVertex3d(fDiffX, fDiffY, 0.0), 0f, 0f, -shapetext.RotateAngle);
                                        // Same constraint in the object's own axes, with a
                                        // positive sign for these corners.
                                        rotVex.y = rotVex.x * objH / objW;
                                        rotVex = Nan.RotatePoint(new XVertex3d(rotVex.x, rotVex.y, 0.0), 0f, 0f, shapetext.RotateAngle);
                                        fDiffX = rotVex.x;
                                        fDiffY = rotVex.y;
                                    }
                                    else
                                    {
                                        fDiffY = fDiffX * objH / objW;
                                    }
                                }

                                // The auto-size path returns here, so the general scaling call
                                // below is skipped and isSame is not passed.
                                MoveScaleEx(commandSet, obj, fDiffX, fDiffY, (int)hitFlag.Flag);
                                return;
                            }
                        } // END: if (pObj.Type == eAnnType.FigureText)

                        // General case: scale from the corner flag, with isSame set when only
                        // Shift is held.
                        MoveScaleEx(commandSet, obj, fDiffX, fDiffY, (int)hitFlag.Flag, isSame);
                    }
                    else
                    {
                        // A shape of a listed type that is not scalable is moved as a whole
                        // instead.
                        MoveObjEx(commandSet, obj, fDiffX, fDiffY, hitFlag);
                    }
                }
                else if (obj.Type == eAnnType.Magnifier)
                {
                    if (obj.IsScalable)
                    {
                        // The magnifier is scaled by handle index rather than by corner flag.
                        MoveScaleEx(commandSet, obj, fDiffX, fDiffY, hitFlag.Index, isSame);
                    }
                    else
                    {
                        // A magnifier that is not scalable is moved as a whole.
                        MoveObjEx(commandSet, obj, fDiffX, fDiffY, hitFlag);
                    }
                }
                else
                {
                    // Any other type is moved as a whole when a corner handle is hit.
                    MoveObjEx(commandSet, obj, fDiffX, fDiffY, hitFlag);
                }
            }
            //회전인 경우
            else if (hitFlag.Flag == eHitFlag.ROTATE)
            {
                // Points, lines, measuring objects, magnifiers, scale bars and groups are never
                // rotated, even when a rotate handle is hit.
                if (obj.Type != eAnnType.Point && obj.Type != eAnnType.Line && obj.Type != eAnnType.MeasurePoint &&
                        obj.Type != eAnnType.MeasureDist && obj.Type != eAnnType.MeasureArea && obj.Type != eAnnType.MeasureAngle &&
                        obj.Type != eAnnType.MeasureHeight && obj.Type != eAnnType.MeasureRadius && obj.Type != eAnnType.Magnifier &&
                        obj.Type != eAnnType.ScaleBar && obj.Type != eAnnType.Group)
                {
                    // A type that may be rotated still needs IsRotatable before anything is
                    // recorded.
                    if (obj.IsRotatable)
                    {
                        //회전의 중앙점 구하기
                        XVertex3d vex = new XVertex3d((obj.Bound.Min(t => t.x) + obj.Bound.Max(t => t.x)) / 2.0f,
                                                   (obj.Bound.Min(t => t.y) + obj.Bound.Max(t => t.y)) / 2.0f, 0.0f);
                        Point hitStart, hitEnd, objVex;
                        // The centre is the middle of the bound's extremes. For example, x from 10
                        // to 30 and y from 5 to 15 gives (20, 10).
                        hitStart = CanvasDrawing.CanvasArgs.WorldToScreen(vtStart);
                        hitEnd = CanvasDrawing.CanvasArgs.WorldToScreen(vtEnd);
                        objVex = CanvasDrawing.CanvasArgs.WorldToScreen(vex);

                        // Screen Y is flipped so that the angle is computed with Y pointing up,
                        // matching world coordinates.
                        hitStart.Y = CanvasDrawing.CanvasArgs.CanvasHeight - hitStart.Y;
                        hitEnd.Y = CanvasDrawing.CanvasArgs.CanvasHeight - hitEnd.Y;
                        // All three points are flipped the same way, so the angle around the
                        // centre keeps its screen meaning.
                        objVex.Y = CanvasDrawing.CanvasArgs.CanvasHeight - objVex.Y;

                        //회전 각도 구하기
                        double angle = NStaticFun.CalculateRotateAngle
                        (
                            new XVertex3d(hitStart.X, hitStart.Y, 0),
                            new XVertex3d(hitEnd.X, hitEnd.Y, 0),
                            new XVertex3d(objVex.X, objVex.Y, 0)
                        );

                        //회전 처리
                        RotateObj(commandSet, obj, angle);
                    }
                }
            }
            //이동인 경우
            else
            {
                // Any other hit flag, including handle types not listed above, moves the whole
                // object.
                MoveObjEx(commandSet, obj, fDiffX, fDiffY, hitFlag);
            }
        }
        /// <summary>
        /// Applies one drag to every selected object. A corner hit is translated to the matching
        /// corner of each object using hitObj. If any object maps to NOHIT, processing stops there,
        /// and the objects after it are not changed.
        /// </summary>
        internal void MoveObjAll(NanObj hitObj, NCommandSet commandSet, NList<NanObj> selectedObj, XVertex3d vtStart, XVertex3d vtEnd, XHitFlag hitFlag, System.Windows.Input.ModifierKeys keyState)
        {
            // A null hit flag does nothing, but the command opened by the caller is still closed.
            if (hitFlag == null)
            {
                return;
            }

            // Every object in the group drag uses the same world difference.
            double fDiffX = vtEnd.x - vtStart.x;
            double fDiffY = vtEnd.y - vtStart.y;

            //버텍스 인 경우
            if (hitFlag.Flag == eHitFlag.INSIDE)
            {
                // An inside hit moves every object as a whole. Unlike the single-object path, no
                // vertex is dragged.
                for (int i = 0; i < selectedObj.Count; i++)
                {
                    var pNowObj = selectedObj[i];
                    if (pNowObj != null)
                    {
                        // Each object gets its own pair in the shared command.
                        MoveObjEx(commandSet, pNowObj, fDiffX, fDiffY, hitFlag);
                    }
                }
            }
            //볼륨쉐입인 경우
            else if (hitFlag.Flag == eHitFlag.LEFTTOP || hitFlag.Flag == eHitFlag.RIGHTTOP ||
                     hitFlag.Flag == eHitFlag.LEFTBOTTOM || hitFlag.Flag == eHitFlag.RIGHTBOTTOM)
            {
                // Corner scaling needs the grabbed object to map the handle onto the others.
                if (hitObj == null)
                {
                    return;
                }

                //볼륨쉐입의 index
                int index = NStaticFun.ConvHitFlagToIndex(hitFlag.Flag);
                // A value of -1 means the flag is not one of the four corners, so nothing is
                // scaled.
                if (index == -1)
                {
                    return;
                }

                int i_objstate = index;

                for (int i = 0; i < selectedObj.Count; i++)
                {
                    var pNowObj = selectedObj[i];
                    if (pNowObj != null)
                    {
                        // Each object's matching corner is found relative to hitObj and then
                        // turned back into a hit flag.
                        i_objstate = NStaticFun.GetObjScaleControlIndex(index, hitObj, pNowObj);
                        XHitFlag pHit1 = new XHitFlag();
                        // The original handle index is kept, so a magnifier still sees the index
                        // that was hit.
                        pHit1.Index = hitFlag.Index;
                        pHit1.Flag = NStaticFun.ConvIndexToHitFlag(i_objstate);

                        if (pHit1.Flag == eHitFlag.NOHIT)
                        {
                            return;
                        }

                        // MoveObj is called for each object, so the auto-size text rule and the
                        // Shift rule apply to each one.
                        MoveObj(pNowObj, commandSet, vtStart, vtEnd, pHit1, keyState);
                    }
                }
            }
            //회전인 경우
            else if (hitFlag.Flag == eHitFlag.ROTATE)
            {
                //회전의 중앙점 구하기
                XVertex3d vex = new XVertex3d((hitObj.Bound.Min(t => t.x) + hitObj.Bound.Max(t => t.x)) / 2.0f,
                                           (hitObj.Bound.Min(t => t.y) + hitObj.Bound.Max(t => t.y)) / 2.0f, 0.0f);
                Point hitStart, hitEnd, objVex;
                // The angle is measured around hitObj's centre, and the same angle is then passed
                // to every object that may be rotated.
                hitStart = CanvasDrawing.CanvasArgs.WorldToScreen(vtStart);
                hitEnd = CanvasDrawing.CanvasArgs.WorldToScreen(vtEnd);
                objVex = CanvasDrawing.CanvasArgs.WorldToScreen(vex);

                hitStart.Y = CanvasDrawing.CanvasArgs.CanvasHeight - hitStart.Y;
                hitEnd.Y = CanvasDrawing.CanvasArgs.CanvasHeight - hitEnd.Y;
                // The Y flip matches the single-object path, so one drag gives the same angle in
                // both.
                objVex.Y = CanvasDrawing.CanvasArgs.CanvasHeight - objVex.Y;

                //회전 각도 구하기
                double angle = NStaticFun.CalculateRotateAngle
                (
                    new XVertex3d(hitStart.X, hitStart.Y, 0),
                    new XVertex3d(hitEnd.X, hitEnd.Y, 0),
                    new XVertex3d(objVex.X, objVex.Y, 0)
                );

                // Objects of excluded types, or that are not rotatable, are skipped without
                // stopping the loop.
                for (int i = 0; i < selectedObj.Count; i++)
                {
                    var pNowObj = selectedObj[i];

                    if (pNowObj != null)
                    {
                        if (pNowObj.Type != eAnnType.Point && pNowObj.Type != eAnnType.Line && pNowObj.Type != eAnnType.MeasurePoint &&
                            pNowObj.Type != eAnnType.MeasureDist && pNowObj.Type != eAnnType.MeasureArea && pNowObj.Type != eAnnType.MeasureAngle &&
                            pNowObj.Type != eAnnType.MeasureHeight && pNowObj.Type != eAnnType.MeasureRadius && pNowObj.Type != eAnnType.Magnifier &&
                            pNowObj.Type != eAnnType.ScaleBar && pNowObj.Type != eAnnType.Group)
                        {
                            // Every rotation is added to the same command, so one undo reverts
                            // them all.
                            if (pNowObj.IsRotatable)
                            {
                                //회전 처리
                                RotateObj(commandSet, pNowObj, angle);
                            }
                        }
                    }
                }
            }
            //나머지 일때.
            else
            {
                // Any other flag moves every object by the same world difference.
                for (int i = 0; i < selectedObj.Count; i++)
                {
                    var pNowObj = selectedObj[i];
                    if (pNowObj != null)
                    {
                        MoveObjEx(commandSet, pNowObj, fDiffX, fDiffY, hitFlag);
                    }
                }
            }
        }

        /// <summary>
        /// Moves a clone and records the moved clone together with a clone of the untouched
        /// original. For a measure label, the label's parent is moved instead, and only the named
        /// label inside it is shifted.
        /// </summary>
        private void MoveObjEx(NCommandSet commandSet, NanObj obj, double diffX, double diffY, XHitFlag hit = null)
        {
            //객체가 null인 경우
            if (commandSet == null || obj == null)
            {
                // Missing inputs record nothing, so NumOfObject is not raised.
                return;
            }

            // These two values decide below whether the whole object or one of its labels is
            // moved.
            bool bMeasureText = false;
            string strSubName = string.Empty;

            // Measure labels are not layer entries, so the move is recorded against the measuring
            // object that owns them.
            if (Nan.IsMeasureText(obj))
            {
                // The label's name is saved before obj is replaced by the parent; it is used below
                // to choose which label of the parent to move.
                strSubName = obj.Name;

                // Only a FigureText label is swapped for its parent. bMeasureText is set in either
                // case.
                if (obj.Type == eAnnType.FigureText)
                {
                    NanFigureText pText = (NanFigureText)obj;

                    obj = pText.ParentObj;
                }

                bMeasureText = true;
            }

            NanObj newObj;
            int index;
            // When a label was swapped, the index is the parent's slot in its own layer.
            index = obj.ParentLayer.FindIndex((NanObj t) => t == (NanObj)obj);

            // Only the clone is moved. The object on the layer is left as it is.
            newObj = CloneObject(obj);

            if (newObj == null)
            {
                return;
            }


            if (bMeasureText == false)
            {
                // The magnifier's move also takes the hit index, or -1 when no hit was passed, as
                // from MoveObjs.
                if (newObj.Type == eAnnType.Magnifier)
                {
                    ((NanMagnifier)newObj).MoveObject(diffX, diffY, 0.0, hit?.Index ?? -1);
                }
                else
                {
                    // Z is moved by 0, so moves stay in the plane.
                    newObj.MoveObject(diffX, diffY, 0.0);
                }
            }
            else
            {
                // For measuring tools only the label is shifted. The measured geometry stays where
                // it is.
                if (newObj.Type == eAnnType.MeasurePoint)
                {
                    var pPoint = (NanMeasurePoint)newObj;
                    if (pPoint != null)
                    {
                        // The measure-point label's move is given an explicit Z of 0.
                        pPoint.NText.MoveObject(diffX, diffY, 0.0);
                    }
                }
                else if (newObj.Type == eAnnType.MeasureDist)
                {
                    var pDist = (NanMeasureDist)newObj;
                    if (pDist != null)
                    {
                        pDist.NText.MoveObject(diffX, diffY);
                    }
                }
                else if (newObj.Type == eAnnType.MeasureArea)
                {
                    var pArea = (NanMeasureArea)newObj;
                    if (pArea != null)
                    {
                        // A name that does not match the area label means the distance label.
                        if (strSubName == pArea.NText.Name)    //넓이
                        {
                            // The area label is chosen when the saved name matches NText's name.
                            pArea.NText.MoveObject(diffX, diffY);
                        }
                        else
                        {
                            pArea.NTextDist.MoveObject(diffX, diffY);
                        }
                    }
                }
                else if (newObj.Type == eAnnType.MeasureAngle)
                {
                    var pAngle = (NanMeasureAngle)newObj;
                    if (pAngle != null)
                    {
                        pAngle.NText.MoveObject(diffX, diffY);
                    }
                }
                else if (newObj.Type == eAnnType.MeasureHeight)
                {
                    var pHeight = (NanMeasureHeight)newObj;
                    if (pHeight != null)
                    {
                        pHeight.NText.MoveObject(diffX, diffY);
                    }
                }
                if (newObj.Type == eAnnType.MeasureRadius)
                {
                    var pRadius = (NanMeasureRadius)newObj;

                    if (pRadius != null)
                    {
                        // The radius tool uses the same rule: the area label when the name
                        // matches, the radius label otherwise.
                        if (strSubName == pRadius.NTextArea.Name)//넓이
                        {
                            pRadius.NTextArea.MoveObject(diffX, diffY);
                        }
                        else
                        {
                            pRadius.NTextRadius.MoveObject(diffX, diffY);
                        }
                    }
                }
            }

            // The range is recalculated on the moved clone before it is stored.
            newObj.CalcRange();

            commandSet.ArIndex.Insert(0, index);
            commandSet.ArObj.Insert(0, newObj);
            // The moved clone is inserted at the front first, then the original clone below, so
            // the pair ends up as original then moved.
            commandSet.ArLayer.Insert(0, obj.ParentLayer);

            //원본
            commandSet.ArIndex.Insert(0, index);
            commandSet.ArObj.Insert(0, CloneObject(obj));
            commandSet.ArLayer.Insert(0, obj.ParentLayer);
            // One pair is recorded per call, so NumOfObject counts objects, not entries.
            commandSet.NumOfObject++;
        }

        /// <summary>
        /// 객체의 버텍스 이동
        /// </summary>
        /// <param name="commandSet"></param>
        /// <param name="obj"></param>
        /// <param name="diffX"></param>
        /// <param name="diffY"></param>
        /// <param name="nHitIndex">볼륨쉐입의 인덱스</param>
        private void MoveVertexEx(NCommandSet commandSet, NanObj obj, double diffX, double diffY, int nHitIndex)
        {
            // Missing inputs record nothing.
            if (commandSet == null || obj == null)
            {
                return;
            }

            // An object outside any layer cannot be located by index.
            if (obj.ParentLayer == null)
            {
                return;
            }

            int index;
            NanObj newObj;
            // Located by reference before cloning, so the recorded index is the object's current
            // slot.
            index = obj.ParentLayer.FindIndex((NanObj t) => t == (NanObj)obj);

            newObj = CloneObject(obj);
            if (newObj == null)
            {
                return;
            }

            // nHitIndex names the vertex to drag. The Z change is 0.
            newObj.MoveVertex(nHitIndex, diffX, diffY, 0);
            // Bounds are recalculated because moving one vertex can change the object's extent.
            newObj.CalcRange();

            commandSet.ArIndex.Insert(0, index);
            commandSet.ArObj.Insert(0, newObj);
            commandSet.ArLayer.Insert(0, obj.ParentLayer);

            //원본
            commandSet.ArIndex.Insert(0, index);
            commandSet.ArObj.Insert(0, CloneObject(obj));
            commandSet.ArLayer.Insert(0, obj.ParentLayer);

            // One pair per call, recorded like MoveObjEx.
            commandSet.NumOfObject++;
        }
        /// <summary>
        /// Same recording pattern as MoveScaleEx, but the scale is given as separate X and Y factor
        /// ranges for use inside a group.
        /// </summary>
        private void MoveScaleInGroupEx(NCommandSet commandSet, NanObj obj, double sfx0, double sfx1, double sfy0, double sfy1)
        {
            if (commandSet == null || obj == null)
            {
                return;
            }

            if (obj.ParentLayer == null)
            {
                return;
            }

            int index;
            NanObj newObj;
            index = obj.ParentLayer.FindIndex((NanObj t) => t == (NanObj)obj);

            newObj = CloneObject(obj);
            if (newObj == null)
            {
                return;
            }

            // The clone is scaled within its group by the four factor values passed in.
            newObj.MoveScaleInGroup(sfx0, sfx1, sfy0, sfy1);
            newObj.CalcRange();

            commandSet.ArIndex.Insert(0, index);
            commandSet.ArObj.Insert(0, newObj);
            commandSet.ArLayer.Insert(0, obj.ParentLayer);

            //원본
            commandSet.ArIndex.Insert(0, index);
            commandSet.ArObj.Insert(0, CloneObject(obj));
            commandSet.ArLayer.Insert(0, obj.ParentLayer);

            // NumOfObject rises by one for the pair.
            commandSet.NumOfObject++;
        }
        /// <summary>
        /// Scales a clone from the hit corner and records it with the original. isSame is forwarded
        /// to MoveScale unchanged.
        /// </summary>
        private void MoveScaleEx(NCommandSet commandSet, NanObj obj, double diffX, double diffY, int nHitFlag, bool isSame = false)
        {
            if (commandSet == null || obj == null)
            {
                return;
            }

            if (obj.ParentLayer == null)
            {
                return;
            }

            int index;
            NanObj newObj;
            index = obj.ParentLayer.FindIndex((NanObj t) => t == (NanObj)obj);

            newObj = CloneObject(obj);
            if (newObj == null)
            {
                return;
            }
            // Only the corner, the two differences and isSame come from the caller. The other
            // arguments are zeros and false.
            newObj.MoveScale(nHitFlag, diffX, diffY, 0f, 0f, 0, 0, false, isSame);

            // 텍스트의 경우 MoveScale 에 의해 WActualH 가 변화되면서 잘못된 형태로 보일수 있으므로
            // 이전 값으로 되돌려 놓는다.
            if (newObj.Type == eAnnType.FigureText)
            {
                ((NanFigureText)newObj).WActualH = ((NanFigureText)newObj).PrevWActualH;
            }

            //Range를 다시 계산한다
            newObj.CalcRange();

            // The scaled clone is recorded first and the original clone is placed in front of it.
            commandSet.ArIndex.Insert(0, index);
            commandSet.ArObj.Insert(0, newObj);
            commandSet.ArLayer.Insert(0, obj.ParentLayer);

            //원본
            commandSet.ArIndex.Insert(0, index);
            commandSet.ArObj.Insert(0, CloneObject(obj));
            commandSet.ArLayer.Insert(0, obj.ParentLayer);

            commandSet.NumOfObject++;
        }
        /// <summary>
        /// Records a move that has already been applied live to the selection, using the origin
        /// clones stored in the selection. It does nothing unless there is exactly one origin clone
        /// for each selected object.
        /// </summary>
        internal void MoveObjsEx(NList<NanObj> selectedObj)
        {
            // A null selection returns before any command is opened.
            if (selectedObj == null)
            {
                return;
            }

            //선택된 객체수와 복제본의 갯수가 맞는지 확인.
            if (selectedObj.Count != ((NSelectedObj)selectedObj).GetSizeClonedOriginObjs())
            {
                // A count mismatch returns before StartModify, so no command is opened or pushed.
                return;
            }

            StartModify();
            var commandSet = GetCurCommandSet();

            for (int i = 0; i < selectedObj.Count; i++)
            {
                var pNewObj = selectedObj[i];
                // The stored origin at position i belongs to the selected object at position i.
                var pOriginObj = ((NSelectedObj)selectedObj).GetClonedOriginObjsAt(i);

                // A missing object or origin skips only this position.
                if (pNewObj == null || pOriginObj == null)
                {
                    continue;
                }

                // A measure label is recorded through its parent, because the label is not an
                // entry in the layer.
                if (Nan.IsMeasureText(pNewObj) && pNewObj.Type == eAnnType.FigureText)
                {
                    NanFigureText pText = (NanFigureText)pNewObj;
                    // The label's parent is recorded in place of the label.
                    pNewObj = pText.ParentObj;
                }

                if (pNewObj == null)
                {
                    continue;
                }

                // An object outside any layer cannot be given an index, so it is skipped.
                if (pNewObj.ParentLayer == null)
                {
                    continue;
                }

                // The index is the object's current slot, where it already sits after the live
                // move.
                int index = pNewObj.ParentLayer.FindIndex((NanObj t) => t == (NanObj)pNewObj);

                commandSet.ArIndex.Insert(0, index);
                // Here the stored origin is placed second in the pair and the current state first,
                // the reverse of the order used by MoveObjEx.
                commandSet.ArObj.Insert(0, pOriginObj);
                // Both entries of the pair use the same layer and index.
                commandSet.ArLayer.Insert(0, pNewObj.ParentLayer);

                //원본
                commandSet.ArIndex.Insert(0, index);
                // The current, already moved state is cloned, so later edits to the live object do
                // not change the record.
                commandSet.ArObj.Insert(0, CloneObject(pNewObj));
                commandSet.ArLayer.Insert(0, pNewObj.ParentLayer);

                // One pair per object, as in the other recording methods.
                commandSet.NumOfObject++;
            }

            // Closes the command opened above.
            EndModify();
        }

        /// <summary>
        /// A plain translation of every selected object by the same offset, recorded as one
        /// command.
        /// </summary>
        internal void MoveObjs(NList<NanObj> selectedObj, double diffX, double diffY)
        {
            // A null selection returns before any command is opened.
            if (selectedObj == null)
            {
                return;
            }

            StartModify();
            var commandSet = GetCurCommandSet();

            NanObj obj;
            for (int i = 0; i < selectedObj.Count; i++)
            {
                obj = selectedObj[i];
                // No hit flag is passed, so a magnifier receives handle index -1.
                MoveObjEx(commandSet, obj, diffX, diffY);
            }
            // Closes the command, so one undo reverts the whole translation.
            EndModify();
        }
        #endregion

        #region 객체 그룹/그룹해제

        /// <summary>
        /// Needs at least two objects that are not measure labels. The group is added at the end of
        /// the layer of the last member processed and replaces the selection.
        /// </summary>
        internal void Group(NList<NanObj> selectedObj)
        {
            // A null selection does nothing.
            if (selectedObj == null)
            {
                return;
            }

            NanLayer pLayer = null;
            NanObj obj;
            int index = 0;
            NCommandSet commandSet = null;

            if (selectedObj.Count > 0)
            {
                // For example, a selection of one shape and two measure labels counts 1 and
                // returns without grouping.
                int nCnt = 0;
                for (int i = 0; i < selectedObj.Count; i++)
                {
                    if (!Nan.IsMeasureText(selectedObj[i]))
                    {
                        nCnt++;
                    }
                }

                if (nCnt <= 1)
                {
                    return;
                }

                // Built only once at least two members are known.
                commandSet = new NCommandSet();
                commandSet.Command = (int)eCommandType.GROUP;
                // NumOfObject starts at the member count, then is raised by one for the
                // group entry.
                commandSet.NumOfObject = nCnt;

                // The group starts empty and takes the live members below.
                NanGroup pGroupObj = new NanGroup();
                // The counter is reset and reused as the insert position for member entries.
                nCnt = 0;

                for (int i = 0; i < selectedObj.Count; i++)
                {
                    obj = selectedObj[i];

                    if (Nan.IsMeasureText(obj))
                    {
                        continue;
                    }

                    pLayer = obj.ParentLayer;
                    // The index is read before this member is removed.
                    index = pLayer.FindIndex((NanObj t) => t == obj);

                    // Members are recorded in selection order from entry 0. The group is inserted
                    // at the front afterwards, which shifts them to entries 1..n.
                    commandSet.ArIndex.Insert(nCnt, index);
                    commandSet.ArObj.Insert(nCnt, CloneObject(obj));
                    commandSet.ArLayer.Insert(nCnt, pLayer);

                    // The index was read before this removal, so the indices recorded for later
                    // members already take earlier removals into account.
                    pLayer.RemoveObj(index);
                    // The member leaves both the layer and the canvas before it joins the group.
                    CanvasDrawing.DeleteChild(obj);
                    // The live instance moves into the group. Only the command holds clones.
                    pGroupObj.AddObj(obj);

                    nCnt++;
                }
                // The group's range is calculated after all members have been added.
                pGroupObj.CalcRange();
                // pLayer is the layer of the last member processed, so members taken from several
                // layers all end up in the group on that one layer.
                pLayer.AddTail((NanObj)pGroupObj);
                CanvasDrawing.AddChild((NanObj)pGroupObj);

                // The group's index is the end of that layer, right after it was appended.
                commandSet.ArIndex.Insert(0, pLayer.Count - 1);
                commandSet.ArObj.Insert(0, CloneObject(pGroupObj));
                commandSet.ArLayer.Insert(0, pLayer);

                // For example, three members give NumOfObject 4, with the group at entry 0 and the
                // members at entries 1 to 3.
                commandSet.NumOfObject++;

                ((NSelectedObj)selectedObj).RemoveObjAll();
                ((NSelectedObj)selectedObj).AddTail(pGroupObj);

                // The whole grouping is one undoable step.
                PushUndoStack(commandSet);
                commandSet = null;
            }
        }

        /// <summary>
        /// Only a single, non-EMF group can be ungrouped. The group is replaced by clones of its
        /// children, added at the end of the same layer; those clones become the selection.
        /// </summary>
        internal bool UnGroup(NList<NanObj> selectedObj)
        {
            // A null selection reports false.
            if (selectedObj == null) return false;

            if (selectedObj.Count != 1)
            {
                return false;
            }

            // Only a group can be ungrouped, and only when it is the single selected object.
            if (selectedObj[0].Type != eAnnType.Group)
            {
                return false;
            }

            NanLayer pLayer = null;
            NanObj obj = null;
            NanObj newObj;

            int index = 0;
            int nCnt = 0;

            NanGroup pGroupObj = (NanGroup)selectedObj[0];
            // EMF groups stay intact, and false is returned before anything is recorded.
            if(pGroupObj.IsEMF)
            {
                return false;
            }
            NCommandSet commandSet = null;
            commandSet = new NCommandSet();
            commandSet.Command = (int)eCommandType.UNGROUP;
            commandSet.NumOfObject = 0;

            pLayer = pGroupObj.ParentLayer;
            // The group's slot is found by reference before it is removed.
            index = pLayer.FindIndex((NanObj t) => t == (NanObj)pGroupObj);

            // The group is recorded first. Each child is then inserted at the front, so the group
            // ends up as the last entry.
            commandSet.ArIndex.Insert(nCnt, index);
            // The group is cloned before it is removed, so undo can put back a complete copy.
            commandSet.ArObj.Insert(nCnt, CloneObject((NanObj)pGroupObj)); //그룹
            commandSet.ArLayer.Insert(nCnt, pLayer);

            // The group counts as one of the command's objects.
            commandSet.NumOfObject++;

            //그룹객체를 레이어에서 삭제.
            pLayer.RemoveObj(index);
            // The group leaves the layer before its children are added, so their indices are
            // counted without it.
            CanvasDrawing.DeleteChild(pGroupObj);

            ((NSelectedObj)selectedObj).RemoveObjAll();

            // Children are read from the live group, which is torn down only after this loop.
            for (int i = 0; i < pGroupObj.GetNumOfObjs(); i++)
            {
                obj = pGroupObj.GetObjAt(i);
                // The layer receives a clone of each child rather than the child itself.
                newObj = CloneObject(obj);

                pLayer.AddTail(newObj);
                CanvasDrawing.AddChild(newObj);
                ((NSelectedObj)selectedObj).AddTail(newObj);

                // Each child's index is the end of the layer at the moment it is added.
                commandSet.ArIndex.Insert(0, pLayer.Count - 1);
                commandSet.ArObj.Insert(0, CloneObject((NanObj)obj));
                commandSet.ArLayer.Insert(0, pLayer);
                commandSet.NumOfObject++;
            }
            // The group's members were cloned above before the group itself is torn down.
            DeleteGroup(pGroupObj);
            // The whole ungrouping is one undoable step.
            PushUndoStack(commandSet);
            commandSet = null;
            // True means the group was replaced by its children.
            return true;
        }


        #endregion

        /// <summary>
        /// Applies one property to each selected object inside a single modify command. Objects
        /// whose value already matches are unregistered and skipped, so they are neither redrawn
        /// nor recorded. The type of chData must match the property: percentages are a boxed float
        /// from 0 to 100, sizes and ratios a boxed double, and colours a Color.
        /// </summary>
        public bool ChangePropertyDirect(NList<NanObj> pSelectedObj, ePropertyType iType, object chData)
        {
            // A null selection returns false before a command is opened.
            if (pSelectedObj == null) return false;

            // All property changes below go into one command, closed by EndModify after the loop.
            StartModify();

            NanObj obj = null;

            for (int i = 0; i < pSelectedObj.Count; i++)
            {
                obj = pSelectedObj[i];

                if (obj != null)
                {
                    // Each object is registered before its case runs. A case that finds nothing to
                    // change unregisters it and continues, which also skips RegisterObjAfterModify
                    // and DrawChild at the end of the loop.
                    RegisterObjBeforeModify(obj);

                    switch (iType)
                    {
                        case ePropertyType.PROPERTY_POINTTYPE:
                            if (obj.Type == eAnnType.Point)
                            {
                                // chData must be an ePointType for this case.
                                if (((NanPoint)obj).GetPointType() == (ePointType)chData)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanPoint)obj).SetPointType((ePointType)chData);
                            }

                            // Objects of any other type reach the break without a change and still
                            // go through RegisterObjAfterModify and DrawChild.
                            if (obj.Type == eAnnType.MeasurePoint)
                            {
                                if (((NanMeasurePoint)obj).GetPointType() == (ePointType)chData)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }
                                ((NanMeasurePoint)obj).SetPointType((ePointType)chData);
                            }
                            break;
                        case ePropertyType.PROPERTY_POINTSIZE:
                            // Point size is only handled for points and measure points.
                            if (obj.Type == eAnnType.Point)
                            {
                                // The requested size is truncated to an int before comparing and
                                // setting; 3.9 becomes 3.
                                if ((int)((NanPoint)obj).GetPointSize() == (int)(double)chData)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanPoint)obj).SetPointSize((int)(double)chData);
                            }

                            if (obj.Type == eAnnType.MeasurePoint)
                            {
                                if ((int)((NanMeasurePoint)obj).GetPointSize() == (int)(double)chData)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }
                                ((NanMeasurePoint)obj).SetPointSize((int)(double)chData);
                            }
                            break;

                        case ePropertyType.PROPERTY_FORECOLOR:
                            // Sameness is decided by IsSameMediaColor on the object's colour and
                            // the requested colour.
                            if (Nan.IsSameMediaColor(obj.ForeColor, (Color)chData))
                            {
                                UnRegisterObjBeforeModify();
                                continue;
                            }
                            // The requested colour is copied into a local so its alpha can be
                            // replaced.
                            Color mPColor = (Color)chData;
                            // Only the RGB part is changed; the object's own alpha is kept, so
                            // opacity is set separately.
                            mPColor.A = obj.ForeColor.A;
                            obj.SetForeColor(mPColor);
                            break;

                        case ePropertyType.PROPERTY_FORECOLOROPACITY:
                            // For example, 50 becomes ScA 0.5. The comparison uses exact float
                            // equality.
                            if (obj.ForeColor.ScA == (float)chData / 100.0f)
                            {
                                UnRegisterObjBeforeModify();
                                continue;
                            }

                            // Only the alpha channel changes here. The RGB part stays as it was.
                            Color mPCOpacity = obj.ForeColor;
                            mPCOpacity.ScA = (float)chData / 100.0f;
                            obj.SetForeColor(mPCOpacity);
                            break;

                        case ePropertyType.PROPERTY_BACKCOLOR:
                            if (Nan.IsSameMediaColor(obj.BackColor, (Color)chData))
                            {
                                UnRegisterObjBeforeModify();
                                continue;
                            }

                            // As with the fore colour, the object's existing alpha is kept.
                            Color mBColor = (Color)chData;
                            mBColor.A = obj.BackColor.A;
                            obj.SetBackColor(mBColor);
                            break;

                        case ePropertyType.PROPERTY_BACKCOLOROPACITY:
                            // The same percent-to-fraction rule as the fore-colour opacity: 50
                            // becomes 0.5.
                            if (obj.BackColor.ScA == (float)chData / 100.0f)
                            {
                                UnRegisterObjBeforeModify();
                                continue;
                            }

                            Color mBCOpacity = obj.BackColor;
                            mBCOpacity.ScA = (float)chData / 100.0f;
                            obj.SetBackColor(mBCOpacity);
                            break;

                        case ePropertyType.PROPERTY_FILLSTYLE:
                            {
                                // chData must be an eFillStyle for this case.
                                eFillStyle type = (eFillStyle)chData;

                                // The User style never counts as unchanged. It only turns the fill
                                // on and leaves the existing fill style as it is.
                                if (obj.IsDrawFill && type != eFillStyle.User &&
                                        obj.FillStyle == (eFillStyle)type)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                //채우기 스타일이 변경되면 채우기가 보이도록 설정
                                obj.SetIsDrawFill(true);

                                // For the User style the existing fill style is kept, and only the
                                // fill flag above changes.
                                if (type != eFillStyle.User)
                                {
                                    obj.SetFillStyle((eFillStyle)chData);
                                }
                            }
                            break;

                        case ePropertyType.PROPERTY_NOFILL:
                            // The boolean is assigned straight to IsDrawFill, so true turns the
                            // fill on.
                            if (obj.IsDrawFill == (bool)chData)
                            {
                                UnRegisterObjBeforeModify();
                                continue;
                            }

                            obj.SetIsDrawFill((bool)chData);
                            break;

                        case ePropertyType.PROPERTY_LINECOLOR:
                            {
                                Color lc = (Color)chData;
                                // A matching colour still counts as a change when the border is
                                // hidden, because setting a line colour also makes the border
                                // visible.
                                if (obj.IsDrawBorder && Nan.IsSameMediaColor(obj.LineColor, lc))
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                //라인 색상이 변경되면 라인이 보이도록 설정
                                obj.SetIsDrawBorder(true);

                                // The object's existing alpha is kept, so line opacity is set only
                                // by the opacity case.
                                lc.A = obj.LineColor.A;
                                obj.SetLineColor(lc);
                            }
                            break;

                        case ePropertyType.PROPERTY_LINECOLOROPACITY:
                            {
                                Color lc = obj.LineColor;
                                // Percent to fraction, for example 75 becomes 0.75, compared with
                                // exact float equality.
                                float opacity = (float)chData / 100.0f;
                                if (lc.ScA == opacity)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                // Only the alpha of the line colour changes.
                                lc.ScA = opacity;
                                obj.SetLineColor(lc);
                            }
                            break;

                        case ePropertyType.PROPERTY_LINESTYLE:
                            {
                                eLineStyle type = (eLineStyle)chData;
                                // The User style never counts as unchanged, and a hidden border
                                // also counts as a change.
                                if (obj.IsDrawBorder && type != eLineStyle.User &&
                                        type == obj.LineStyle)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                //라인 스타일이 변경되면 라인이 보이도록 설정
                                obj.SetIsDrawBorder(true);

                                if (type != eLineStyle.User)
                                {
                                    obj.SetLineStyle(type, null);
                                }
                                else
                                {
                                    // The User line style is given a fixed dash pattern of 5, 1,
                                    // 1, 1.
                                    obj.SetLineStyle(type, new System.Windows.Media.DoubleCollection() { 5, 1, 1, 1 });
                                }
                            }
                            break;

                        case ePropertyType.PROPERTY_LINESTARTSHAPE:
                            // Start shapes are handled for straight lines only. Other types reach
                            // the break unchanged.
                            if (obj.Type == eAnnType.Line)
                            {
                                eShapeType type = (eShapeType)chData;
                                if (((NanLine)obj).StartShapeID == type)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanLine)obj).StartShapeID = type;
                            }
                            break;

                        case ePropertyType.PROPERTY_LINEENDSHAPE:
                            // End shapes are handled for lines and angle tools. The angle tool is
                            // updated through its setter.
                            if (obj.Type == eAnnType.Line)
                            {
                                eShapeType type = (eShapeType)chData;
                                if (((NanLine)obj).EndShapeID == type)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanLine)obj).EndShapeID = type;
                            }
                            else if (obj.Type == eAnnType.MeasureAngle)
                            {
                                eShapeType type = (eShapeType)chData;
                                if (((NanMeasureAngle)obj).EndShapeID == type)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanMeasureAngle)obj).SetEndShapeType(type);
                            }
                            break;

                        case ePropertyType.PROPERTY_LINESTARTSHAPERATIO:
                            if (obj.Type == eAnnType.Line)
                            {
                                // The ratio is compared with exact double equality, so chData must
                                // be a boxed double.
                                if (((NanLine)obj).StartShapeRatio == (double)chData)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanLine)obj).StartShapeRatio = (double)chData;
                            }
                            break;

                        case ePropertyType.PROPERTY_LINEENDSHAPERATIO:
                            if (obj.Type == eAnnType.Line)
                            {
                                // End-shape ratios follow the same line and angle split as the end
                                // shapes.
                                if (((NanLine)obj).EndShapeRatio == (double)chData)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanLine)obj).EndShapeRatio = (double)chData;
                            }
                            else if (obj.Type == eAnnType.MeasureAngle)
                            {
                                if (((NanMeasureAngle)obj).EndShapeRatio == (double)chData)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanMeasureAngle)obj).SetEndShapeRatio((double)chData);
                            }
                            break;

                        case ePropertyType.PROPERTY_NOLINE:
                            // The boolean is assigned straight to IsDrawBorder, so true makes the
                            // border drawn.
                            if (obj.IsDrawBorder == (bool)chData)
                            {
                                UnRegisterObjBeforeModify(); continue;
                            }

                            obj.SetIsDrawBorder((bool)chData);
                            break;

                        case ePropertyType.PROPERTY_LINETHICK:
                            // A matching thickness still counts as a change when the border is
                            // hidden. The border is then shown.
                            if (obj.IsDrawBorder && obj.LineThick == (double)chData)
                            {
                                UnRegisterObjBeforeModify();
                                continue;
                            }
                            obj.SetIsDrawBorder(true);      //라인 두께가 변경되면 라인이 보이도록 설정

                            // Thickness is set after the border flag, in the same order as the
                            // line colour and style cases.
                            obj.SetLineThick((double)chData);
                            break;

                        case ePropertyType.PROPERTY_BOLD:
                            // Bold, italic, underline and strikethrough toggle the current
                            // selection, so there is no unchanged check for them.
                            if (obj.Type == eAnnType.FigureText)
                            {
                                ((NanFigureText)obj).SetSelectionBold();
                            }
                            else if (obj.Type == eAnnType.ExplainLineTextBox)
                            {
                                ((NanExplainLineTextBox)obj).SetSelectionBold();
                            }
                            else if (obj.Type == eAnnType.ScaleBar)
                            {
                                ((NanScaleBar)obj).SetSelectionBold();
                            }
                            break;

                        case ePropertyType.PROPERTY_ITALIC:
                            if (obj.Type == eAnnType.FigureText)
                            {
                                ((NanFigureText)obj).SetSelectionItalic();
                            }
                            else if (obj.Type == eAnnType.ExplainLineTextBox)
                            {
                                ((NanExplainLineTextBox)obj).SetSelectionItalic();
                            }
                            else if (obj.Type == eAnnType.ScaleBar)
                            {
                                ((NanScaleBar)obj).SetSelectionItalic();
                            }
                            break;

                        case ePropertyType.PROPERTY_UNDERLINE:
                            // Scale bars have no underline or strikethrough handling here and
                            // reach the break unchanged.
                            if (obj.Type == eAnnType.FigureText)
                            {
                                ((NanFigureText)obj).SetSelectionUnderline();
                            }
                            else if (obj.Type == eAnnType.ExplainLineTextBox)
                            {
                                ((NanExplainLineTextBox)obj).SetSelectionUnderline();
                            }
                            break;

                        case ePropertyType.PROPERTY_STRIKETHROUGH:
                            if (obj.Type == eAnnType.FigureText)
                            {
                                ((NanFigureText)obj).SetSelectionStrikethrough();
                            }
                            else if (obj.Type == eAnnType.ExplainLineTextBox)
                            {
                                ((NanExplainLineTextBox)obj).SetSelectionStrikethrough();
                            }

                            break;

                        case ePropertyType.PROPERTY_HLEFT:
                            if (obj.Type == eAnnType.FigureText)
                            {
                                // Each alignment case skips objects whose paragraph already has
                                // the requested alignment.
                                if (((NanFigureText)obj).ParagraphIsLeft())
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanFigureText)obj).SetSelectionHAlignment(TextAlignment.Left);
                            }
                            else if (obj.Type == eAnnType.ExplainLineTextBox)
                            {
                                if (((NanExplainLineTextBox)obj).ParagraphIsLeft())
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanExplainLineTextBox)obj).SetSelectionHAlignment(TextAlignment.Left);
                            }
                            break;
                        // Centre alignment follows the same pattern as left alignment.
                        case ePropertyType.PROPERTY_HCENTER:
                            if (obj.Type == eAnnType.FigureText)
                            {
                                if (((NanFigureText)obj).ParagraphIsCenter())
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanFigureText)obj).SetSelectionHAlignment(TextAlignment.Center);
                            }
                            else if (obj.Type == eAnnType.ExplainLineTextBox)
                            {
                                if (((NanExplainLineTextBox)obj).ParagraphIsCenter())
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanExplainLineTextBox)obj).SetSelectionHAlignment(TextAlignment.Center);
                            }
                            break;
                        // Right alignment follows the same pattern.
                        case ePropertyType.PROPERTY_HRIGHT:
                            if (obj.Type == eAnnType.FigureText)
                            {
                                if (((NanFigureText)obj).ParagraphIsRight())
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanFigureText)obj).SetSelectionHAlignment(TextAlignment.Right);
                            }
                            else if (obj.Type == eAnnType.ExplainLineTextBox)
                            {
                                if (((NanExplainLineTextBox)obj).ParagraphIsRight())
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanExplainLineTextBox)obj).SetSelectionHAlignment(TextAlignment.Right);
                            }
                            break;
                        case ePropertyType.PROPERTY_VTOP:
                            // Vertical alignment is a plain property on the object, not a
                            // selection setting.
                            if (obj.Type == eAnnType.FigureText)
                            {
                                if (((NanFigureText)obj).VAlign == eTextVerticalAlignment.Top)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanFigureText)obj).VAlign = eTextVerticalAlignment.Top;
                            }
                            else if (obj.Type == eAnnType.ExplainLineTextBox)
                            {
                                if (((NanExplainLineTextBox)obj).VAlign == eTextVerticalAlignment.Top)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanExplainLineTextBox)obj).VAlign = eTextVerticalAlignment.Top;
                            }
                            break;
                        case ePropertyType.PROPERTY_VCENTER:
                            if (obj.Type == eAnnType.FigureText)
                            {
                                if (((NanFigureText)obj).VAlign == eTextVerticalAlignment.Center)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanFigureText)obj).VAlign = eTextVerticalAlignment.Center;
                            }
                            else if (obj.Type == eAnnType.ExplainLineTextBox)
                            {
                                if (((NanExplainLineTextBox)obj).VAlign == eTextVerticalAlignment.Center)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanExplainLineTextBox)obj).VAlign = eTextVerticalAlignment.Center;
                            }
                            break;
                        case ePropertyType.PROPERTY_VBOTTOM:
                            if (obj.Type == eAnnType.FigureText)
                            {
                                if (((NanFigureText)obj).VAlign == eTextVerticalAlignment.Bottom)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanFigureText)obj).VAlign = eTextVerticalAlignment.Bottom;
                            }
                            else if (obj.Type == eAnnType.ExplainLineTextBox)
                            {
                                if (((NanExplainLineTextBox)obj).VAlign == eTextVerticalAlignment.Bottom)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanExplainLineTextBox)obj).VAlign = eTextVerticalAlignment.Bottom;
                            }
                            break;

                        case ePropertyType.PROPERTY_FONTFACE:
                            {
                                // chData must be a string holding a family name.
                                string strMessage = (string)chData;
                                if (obj.Type == eAnnType.FigureText)
                                {
                                    if (((NanFigureText)obj).GetSelectionFontFamilyName() == strMessage)
                                    {
                                        UnRegisterObjBeforeModify();
                                        continue;
                                    }

                                    ((NanFigureText)obj).SetSelectionFontFamilyName(strMessage);
                                }
                                else if (obj.Type == eAnnType.ExplainLineTextBox)
                                {
                                    if (((NanExplainLineTextBox)obj).GetSelectionFontFamilyName() == strMessage)
                                    {
                                        UnRegisterObjBeforeModify();
                                        continue;
                                    }

                                    ((NanExplainLineTextBox)obj).SetSelectionFontFamilyName(strMessage);
                                }
                                else if (obj.Type == eAnnType.ScaleBar)
                                {
                                    // Scale bars compare and set the whole font name rather than a
                                    // selection.
                                    if (((NanScaleBar)obj).GetFontName() == strMessage)
                                    {
                                        UnRegisterObjBeforeModify();
                                        continue;
                                    }

                                    ((NanScaleBar)obj).SetFontName(strMessage);
                                }
                            }
                            break;

                        case ePropertyType.PROPERTY_FONTSIZE:
                            // For figure text, wpy is read before the comparison because both
                            // branches below need it.
                            if (obj.Type == eAnnType.FigureText)
                            {
                                double wpy = CanvasDrawing.CanvasArgs.GetWorldPerScreenY();

                                NanFigureText pText = obj as NanFigureText;

                                // Sameness is judged by the selection's current font size.
                                if (pText.GetSelectionFontSize() == (double)chData)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                // For a measure label, the label is resized and then the parent
                                // measuring object repositions its labels.
                                if (pText.IsMeasureText)
                                {
                                    // The world length comes from the label's own size unit and is
                                    // then divided by wpy, as in the CreateNew methods.
                                    var len = CanvasDrawing.GetWorldSize((double)chData, pText.TextSizeUnit);
                                    pText.SetPositionByFontSize((double)chData, len / wpy, wpy);
                                    // The parent must be one of the measuring types below for the
                                    // labels to be repositioned.
                                    NanObj parentObj = pText.ParentObj;

                                    if (parentObj.Type == eAnnType.MeasurePoint)
                                    {
                                        ((NanMeasurePoint)parentObj).ChangeTextPosition(false);
                                    }
                                    else if (parentObj.Type == eAnnType.MeasureDist)
                                    {
                                        ((NanMeasureDist)parentObj).ChangeTextPosition(false);
                                    }
                                    else if (parentObj.Type == eAnnType.MeasureAngle)
                                    {
                                        ((NanMeasureAngle)parentObj).ChangeTextPosition(false);
                                    }
                                    else if (parentObj.Type == eAnnType.MeasureArea)
                                    {
                                        ((NanMeasureArea)parentObj).ChangeTextPosition(false);
                                    }
                                    else if (parentObj.Type == eAnnType.MeasureHeight)
                                    {
                                        ((NanMeasureHeight)parentObj).ChangeTextPosition(false);
                                    }
                                    else if (parentObj.Type == eAnnType.MeasureRadius)
                                    {
                                        ((NanMeasureRadius)parentObj).ChangeTextPosition(false);
                                    }
                                }
                                else
                                {
                                    // Non-label text uses the same conversion through its own size
                                    // unit.
                                    double fontlen = CanvasDrawing.GetWorldSize((double)chData, pText.TextSizeUnit);
                                    pText.SetSelectionFontSize((double)chData, fontlen / wpy, wpy);

                                    // An auto-sized text box is resized to fit the new font by
                                    // scaling from its bottom-right corner. For right-to-left text
                                    // the bottom-left corner is used and the X change is mirrored.
                                    // Y is negated because world Y grows upward.
                                    if (pText.IsAutoSize == true)
                                    {
                                        double diffX = 0.0, diffY = 0.0;
                                        double objH = 0.0, objW = 0.0;

                                        // The control reports its fitted size for the new font.
                                        pText.GetTextCtrlAutoSize(ref objW, ref objH);
                                        objW = pText.GetFigureWidthByRichTextBoxWidth(objW);

                                        // The fitted size is turned into world units so it can be
                                        // compared with the current Width and Height.
                                        CanvasDrawing.CanvasArgs.ConvPixelToWorldLength(ref objW, ref objH);

                                        // For example, a fitted width of 120 against a current 100
                                        // gives dx 20, and a fitted height of 40 against 30 gives
                                        // dy -10.
                                        diffX = objW - pText.Width;
                                        diffY = -(objH - pText.Height);

                                        eHitFlag flag = eHitFlag.RIGHTBOTTOM;
                                        if (pText.RtbTextBox.FlowDirection == System.Windows.FlowDirection.RightToLeft)
                                        {
                                            flag = eHitFlag.LEFTBOTTOM;
                                            diffX = -diffX;
                                        }

                                        XVertex3d vMoveScaleXY = new XVertex3d(diffX, diffY, 0.0);
                                        if (pText.RotateAngle != 0.0 && pText.RotateAngle != 360.0)
                                        {
                                            // For rotated text the resize vector is turned by the
                                            // text's angle, so it follows the box's own axes.
                                            vMoveScaleXY = Nan.RotatePoint(new XVertex3d(diffX, diffY, 0.0), 0f, 0f, pText.RotateAngle);
                                        }

                                        // Applying the scale factor is switched off only while
                                        // this resize runs, then restored.
                                        pText.ApplyScaleFactor = false;
                                        XVertex3d center;
                                        // The call returns the scale factors and, through center,
                                        // the point to scale about. A null result means no
                                        // scaling.
                                        var sfVex = pText.GetMoveScaleFactor(out center, (int)flag, vMoveScaleXY.x, vMoveScaleXY.y, 0, 0, 0, 0, false);
                                        if (sfVex != null)
                                        {
                                            // The box is scaled about the returned centre by the X
                                            // and Y factors.
                                            pText.MoveScale(center, sfVex.x, sfVex.y, false);
                                        }
                                        // Applying the scale factor is switched back on even when
                                        // no scaling happened.
                                        pText.ApplyScaleFactor = true;
                                    }
                                }
                            }
                            else if (obj.Type == eAnnType.ExplainLineTextBox)
                            {
                                // The callout compares against its current selection font size
                                // before converting.
                                if (((NanExplainLineTextBox)obj).GetSelectionFontSize() == (double)chData)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                // The world length uses the size unit of the callout's text part.
                                double wpy = CanvasDrawing.CanvasArgs.GetWorldPerScreenY();
                                var len = CanvasDrawing.GetWorldSize((double)chData, ((NanExplainLineTextBox)obj).NText.TextSizeUnit);
                                ((NanExplainLineTextBox)obj).SetSelectionFontSize((double)chData, len / wpy, wpy);
                            }
                            else if (obj.Type == eAnnType.ScaleBar)
                            {
                                // For a scale bar the whole bar's font size is compared, and a
                                // change also repositions its text.
                                if (((NanScaleBar)obj).GetFontSize() == (double)chData)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                double wpy = CanvasDrawing.CanvasArgs.GetWorldPerScreenY();
                                var len = CanvasDrawing.GetWorldSize((double)chData, ((NanScaleBar)obj).NText1.TextSizeUnit);
                                ((NanScaleBar)obj).SetFontSize((double)chData, len / wpy, wpy);
                                ((NanScaleBar)obj).ChangeTextPosition(true);
                            }
                            break;

                        case ePropertyType.PROPERTY_FONTCOLOR:
                            if (obj.Type == eAnnType.FigureText)
                            {
                                Color imcol;
                                // When no single colour can be read from the selection, the new
                                // colour is applied without a comparison.
                                if (((NanFigureText)obj).GetSelectionFontColor(out imcol) &&
                                        Nan.IsSameMediaColor(imcol, (Color)chData))
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanFigureText)obj).SetSelectionFontSolidColor((Color)chData);
                            }
                            else if (obj.Type == eAnnType.ExplainLineTextBox)
                            {
                                Color imcol;
                                if (((NanExplainLineTextBox)obj).GetSelectionFontColor(out imcol) &&
                                        Nan.IsSameMediaColor(imcol, (Color)chData))
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanExplainLineTextBox)obj).SetSelectionFontSolidColor((Color)chData);
                            }
                            else if (obj.Type == eAnnType.ScaleBar)
                            {
                                Color imcol;
                                if (((NanScaleBar)obj).GetSelectionFontColor(out imcol) &&
                                        Nan.IsSameMediaColor(imcol, (Color)chData))
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanScaleBar)obj).SetSelectionFontSolidColor((Color)chData);
                            }
                            break;

                        // Pattern fore colour is compared with the colour the selection getter
                        // reports.
                        case ePropertyType.PROPERTY_FONTPATTERN_FORECOLOR:
                            if (obj.Type == eAnnType.FigureText)
                            {
                                Color mColor;
                                if (((NanFigureText)obj).GetSelectionFontColor(out mColor) &&
                                        Nan.IsSameMediaColor(mColor, (Color)chData))
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanFigureText)obj).SetSelectionFontPatternForeColor((Color)chData);
                            }
                            else if (obj.Type == eAnnType.ExplainLineTextBox)
                            {
                                Color mColor;
                                if (((NanExplainLineTextBox)obj).GetSelectionFontColor(out mColor) &&
                                        Nan.IsSameMediaColor(mColor, (Color)chData))
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanExplainLineTextBox)obj).SetSelectionFontPatternForeColor((Color)chData);
                            }
                            else if (obj.Type == eAnnType.ScaleBar)
                            {
                                Color mColor;
                                if (((NanScaleBar)obj).GetSelectionFontColor(out mColor) &&
                                        Nan.IsSameMediaColor(mColor, (Color)chData))
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanScaleBar)obj).SetSelectionFontPatternForeColor((Color)chData);
                            }
                            break;

                        // Pattern back colour is checked the same way through its own getter.
                        case ePropertyType.PROPERTY_FONTPATTERN_BACKCOLOR:
                            if (obj.Type == eAnnType.FigureText)
                            {
                                Color mColor;
                                if (((NanFigureText)obj).GetSelectionFontPatternBackColor(out mColor) &&
                                        Nan.IsSameMediaColor(mColor, (Color)chData))
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanFigureText)obj).SetSelectionFontPatternBackColor((Color)chData);
                            }
                            else if (obj.Type == eAnnType.ExplainLineTextBox)
                            {
                                Color mColor;
                                if (((NanExplainLineTextBox)obj).GetSelectionFontPatternBackColor(out mColor) &&
                                        Nan.IsSameMediaColor(mColor, (Color)chData))
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanExplainLineTextBox)obj).SetSelectionFontPatternBackColor((Color)chData);
                            }
                            else if (obj.Type == eAnnType.ScaleBar)
                            {
                                Color mColor;
                                if (((NanScaleBar)obj).GetSelectionFontPatternBackColor(out mColor) &&
                                        Nan.IsSameMediaColor(mColor, (Color)chData))
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanScaleBar)obj).SetSelectionFontPatternBackColor((Color)chData);
                            }
                            break;

                        // The pattern fill style is skipped only when it can be read and equals
                        // the request.
                        case ePropertyType.PROPERTY_FONTPATTERN_FILLSTYLE:
                            if (obj.Type == eAnnType.FigureText)
                            {
                                eFillStyle type;
                                if (((NanFigureText)obj).GetSelectionFontPatternFillStyle(out type) &&
                                        type == (eFillStyle)chData)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanFigureText)obj).SetSelectionFontPatternFillStyle((eFillStyle)chData);
                            }
                            else if (obj.Type == eAnnType.ExplainLineTextBox)
                            {
                                eFillStyle type;
                                if (((NanExplainLineTextBox)obj).GetSelectionFontPatternFillStyle(out type) &&
                                        type == (eFillStyle)chData)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanExplainLineTextBox)obj).SetSelectionFontPatternFillStyle((eFillStyle)chData);
                            }
                            else if (obj.Type == eAnnType.ScaleBar)
                            {
                                eFillStyle type;
                                if (((NanScaleBar)obj).GetSelectionFontPatternFillStyle(out type) &&
                                        type == (eFillStyle)chData)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanScaleBar)obj).SetSelectionFontPatternFillStyle((eFillStyle)chData);
                            }
                            break;

                        case ePropertyType.PROPERTY_FONTCOLOROPACITY:
                            {
                                // o1 is the fraction, for example 30 becomes 0.3. The stored
                                // opacity is narrowed to float before the comparison, so both
                                // sides have float precision.
                                float o1 = (float)chData / 100.0f;
                                double o2 = 0.0;
                                if (obj.Type == eAnnType.FigureText)
                                {
                                    if (((NanFigureText)obj).GetSelectionFontSolidOpacity(out o2) && o1 == (float)o2)
                                    {
                                        UnRegisterObjBeforeModify();
                                        continue;
                                    }
                                    ((NanFigureText)obj).SetSelectionFontSolidOpacity(o1);
                                }
                                else if (obj.Type == eAnnType.ExplainLineTextBox)
                                {
                                    if (((NanExplainLineTextBox)obj).GetSelectionFontSolidOpacity(out o2) && o1 == (float)o2)
                                    {
                                        UnRegisterObjBeforeModify();
                                        continue;
                                    }

                                    ((NanExplainLineTextBox)obj).SetSelectionFontSolidOpacity(o1);
                                }
                                else if (obj.Type == eAnnType.ScaleBar)
                                {
                                    if (((NanScaleBar)obj).GetSelectionFontSolidOpacity(out o2) && o1 == (float)o2)
                                    {
                                        UnRegisterObjBeforeModify();
                                        continue;
                                    }

                                    ((NanScaleBar)obj).SetSelectionFontSolidOpacity(o1);
                                }
                            }
                            break;

                        case ePropertyType.PROPERTY_BITMAPOPACITY:
                            // Bitmap opacity is set directly on the image control.
                            if (obj.Type == eAnnType.Bitmap)
                            {
                                // The percentage is converted through float first; for example, 40
                                // gives about 0.4.
                                double o = (float)chData / 100.0f;
                                // The comparison is exact, so a value already set through this
                                // path compares equal on the next request.
                                if (((NanBitmap)obj).ImageCtrl.Opacity == o)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanBitmap)obj).ImageCtrl.Opacity = o;
                            }
                            break;

                        case ePropertyType.PROPERTY_SCALEBARTYPE:
                            if (obj.Type == eAnnType.ScaleBar)
                            {
                                // A new scale-bar type also repositions the text and recalculates
                                // the range, since the layout changes.
                                if (((NanScaleBar)obj).ScaleBarType == (eScaleBarType)chData)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanScaleBar)obj).ScaleBarType = (eScaleBarType)chData;
                                ((NanScaleBar)obj).ChangeTextPosition(true);
                                ((NanScaleBar)obj).CalcRange();

                            }
                            break;
                        case ePropertyType.PROPERTY_COMPASSTYPE:
                            if (obj.Type == eAnnType.Compass)
                            {
                                // The compass type is changed through its setter.
                                if (((NanCompass)obj).CompassType == (eCompassType)chData)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanCompass)obj).SetCompassType((eCompassType)chData);
                            }
                            break;
                        case ePropertyType.PROPERTY_INDEXMAPTYPE:
                            if (obj.Type == eAnnType.Bitmap)
                            {
                                IndexmapInfo newIdxInfo = chData as IndexmapInfo;

                                // The current bounds are read into these locals for the comparison
                                // below.
                                double sLLX = 0.0, sLLY = 0.0, sURX = 0.0, sURY = 0.0;

                                ((NanBitmap)obj).GetIndexMapBound(ref sLLX, ref sLLY, ref sURX, ref sURY);
                                // The map is skipped when the file and all four bound values are
                                // the same as those already set. chData must be an IndexmapInfo.
                                if (newIdxInfo.FilePath == ((NanBitmap)obj).GetImagePath() &&
                                        newIdxInfo.LL.x == sLLX && newIdxInfo.LL.y == sLLY && newIdxInfo.UR.x == sURX && newIdxInfo.UR.y == sURY)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                // The error text from SetImage is not read. The new bounds are
                                // applied whatever it returned.
                                string strError = null;
                                ((NanBitmap)obj).SetImage(newIdxInfo.FilePath, ref strError);
                                ((NanBitmap)obj).SetIndexMapBound(newIdxInfo.LL.x, newIdxInfo.LL.y, newIdxInfo.UR.x, newIdxInfo.UR.y);
                            }
                            break;
                        case ePropertyType.PROPERTY_GUIDELINETYPE:
                            // The guide-line type is changed only on magnifiers.
                            if (obj.Type == eAnnType.Magnifier)
                            {
                                if (((NanMagnifier)obj).GetGuideLineType() == (eGuideLineStyle)chData)
                                {
                                    UnRegisterObjBeforeModify();
                                    continue;
                                }

                                ((NanMagnifier)obj).SetGuideLineType((eGuideLineStyle)chData);
                            }
                            break;
                    }

                    // Reached only for objects that were not skipped: the new state is recorded
                    // and the object is redrawn.
                    RegisterObjAfterModify(obj);
                    CanvasDrawing.DrawChild(obj);
                }
            }

            // The command is closed whether or not any object actually changed.
            EndModify();

            // After the command is closed, a single editable text, or the text inside a callout,
            // starts a new modify with its current text saved as PrevText, so the next text edit
            // can be undone.
            if (pSelectedObj.Count == 1)
            {
                // Only a single selected object can leave a text-edit modify open.
                NanObj pObj = pSelectedObj[0];

                if (pObj != null && pObj.Type == eAnnType.ExplainLineTextBox)
                {
                    // For a callout, its inner text is checked instead.
                    pObj = ((NanExplainLineTextBox)pObj).NText;
                }

                if (pObj != null && pObj.Type == eAnnType.FigureText && ((NanFigureText)pObj).IsEditable)
                {
                    // A new modify is opened only when no command set is current.
                    if (CommandSet == null)
                    {
                        StartModify();
                        RegisterObjBeforeModify(obj);
                        ((NanFigureText)pObj).PrevText = ((NanFigureText)pObj).GetText();
                    }
                }
            }
            // Returns true whenever the selection is not null, even if every object was skipped.
            return true;
        }
        #endregion
    }
}
