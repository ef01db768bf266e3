using Microsoft.Win32;
using Elnovex.NXDL;
using Elnovex.NXDL.NXAnnotation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Threading;
using System.Windows.Baml2006;
using System.Windows.Media.Effects;


namespace Elnovex.NXDL.NXAnnotation
{
    /// <summary>
    /// 주석 에디터
    /// </summary>
    public partial class NEditor : UserControl
    {
        #region enum eEditableProperty
        /// <summary>
        /// PropertyItem 이름
        /// </summary>
        private enum eEditableProperty : int
        {
            /// <summary>
            /// Values are fixed explicit ints in contiguous order from 0 to 43, so renumbering or
            /// inserting a member shifts every later slot; append new properties at the end
            /// instead.
            /// </summary>
            Separator = 0,          // 구분(분리) 형
            First = 1,              // First
            Last = 2,               // Last
            Front = 3,              // Front
            Back = 4,               // Back
            Group = 5,              // Group
            UnGroup = 6,            // Ungroup
            LineColor = 7,          // LineColor
            LineOpacity = 8,        // LineOpacity
            LineThick = 9,          // LineThick
            /// <summary>
            /// NoLine is a menu state rather than a line property, yet it sits between LineThick
            /// and LineStyle, so code that treats 7 to 11 as one line group includes it.
            /// </summary>
            NoLine = 10,            // NoLine(아님, MenuItem인 상태) 
            LineStyle = 11,         // LineStyle(MenuItem)a
            StartShape = 12,        // StartShape(MenuItem)
            /// <summary>
            /// The Ratio slots follow their Shape slots directly (12/13, 14/15), pairing each
            /// combobox with its menu item by position.
            /// </summary>
            StartShapeRatio = 13,   // StartShapeRatio(combobox)
            EndShape = 14,          // EndShape(MenuItem)
            EndShapeRatio = 15,     // EndShapeRatio(combobox)
            ForeColor = 16,         // ForeColor
            BackColor = 17,         // BackColor
            ForeColorOpacity = 18,  // ForeColorOpacity
            BackColorOpacity = 19,  // BackColorOpacity
            NoFill = 20,            // NoFill(아님, MenuItem인 상태)
            FillStyle = 21,         // FillStyle(MenuItem)a
            // Text 전용
            BoldA = 22,             // TextBold
            ItalicA = 23,           // TextItalic
            UnderlineA = 24,        // TextUnderline
            StrikethroughA = 25,    // TextStrikethrough
            TextHAlignment = 26,    // TextHAlignment
            TextVAlignment = 27,    // TextVAlignment
            // for Text 전용(for RichTextBox 지원)
            FontA = 28,             // Text FontA(combobox)
            FontSizeA = 29,         // Text FontSize(combobox)
            FontColorA = 30,        // Text FontColor
            FontColorOpacityA = 31, // Text FontColorOpacity
            FontPatternA = 32,      // Text FontPattern 
            PatternForeColorA = 33, // Text PatternForeColor
            PatternBackColorA = 34, // Text PatternBackColor
            PatternFillStyleA = 35, // Text PatternFillStyle
            // for 측정포인트 전용
            PointType = 36,         // PointType(MenuItem)
            PointSize = 37,         // PointSize
            // for 측정포인트 전용2
            MeasurePointCoordType = 38,     // MeasurePointCoordType(MenuItem)
            // for 배경영상 전용
            BitmapOpacity = 39,             // BitmapOpacity(combobox)
            // for 축척바 전용
            ScaleBarType = 40,              // ScaleBarType(MenuItem)
            // for 나침반 전용
            CompassType = 41,               // CompassType(MenuItem)
            // for IndexMap 전용
            IndexmapType = 42,              // IndexmapType(MenuItem)
            // for 가이드라인 전용
            GuideLineStyle = 43,            // GuideLineStyle(MenuItem)
        }
        #endregion enum eEditableProperty

        #region Template 관련 컨트롤 정의
        /// <summary>
        /// Static and shared by every editor instance; template lookups by this name fail if the
        /// XAML element name differs.
        /// </summary>
        public static readonly string TemplateBoundaryName = "TEMPLATE_BOUNDARY";
        #endregion Template 관련 컨트롤 정의
    }
}
