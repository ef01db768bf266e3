/*
 * Reads an Enhanced Metafile from disk and rebuilds its drawing as annotation objects in a
 * NanGroup, and can also write a text trace of every record next to the input file. ImportEMF
 * first loads every record into memory and then walks them in file order. While it walks, it keeps
 * a mirror of the GDI device state in local variables: map mode, window and viewport extents and
 * origins, world transform, pen, brush, font, text alignment and colors. A handle table in
 * _curMetadata holds the objects the file creates. State records only update that mirror. Drawing
 * records turn it into object properties through SetLineStyleEMF, SetFillStyleEMF, SetTextStyleEMF
 * and SetVcCommonEMF, and map coordinates through LP2DP and LP2DPWidth. Path records append to
 * whatever object the group holds last, so record order decides where segments land, and the
 * finished group is shifted so its minimum corner sits at the origin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Drawing;
using System.Windows.Media.Media3D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Ink;
using System.Diagnostics;
using Elnovex.NXDL.NXAnnotation.NAnnotation;
using Brush = System.Windows.Media.Brush;
using FontFamily = System.Windows.Media.FontFamily;
using PixelFormat = System.Drawing.Imaging.PixelFormat;


namespace Elnovex.NXDL.NXAnnotation.EMF
{
    /// <summary>
    /// Converts one metafile per ImportEMF call. The only per-import instance state is
    /// _curMetadata, which each call replaces at its start, so two overlapping imports on one
    /// instance would share and overwrite the same handle table.
    /// </summary>
    internal class NEMF2AN
    {
        private const int RECORD_HEADER_BYTES = 8;          // Size of a standard GDI record header

        /// <summary>
        /// Replaced at the start of every ImportEMF. Holds the header's frame and bounds and the
        /// NativeHandles table, which maps each object handle number to a tag and the logical pen,
        /// brush or font behind it. Create and delete records edit the table, and EmfSelectObject
        /// reads it to change the current drawing state.
        /// </summary>
        private MetaData _curMetadata;

        public NEMF2AN()
        {

        }

        /// <summary>
        /// Ignores the Reserved byte and always uses alpha 255, so red 0x10, green 0x20 and blue
        /// 0x30 give an opaque #FF102030 no matter what the fourth byte held.
        /// </summary>
        internal Brush ConvtagCOLOR2Brush(tagCOLOR clr)
        {
            return new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, clr.Red, clr.Green, clr.Blue));
        }

        /// <summary>
        /// Used only to feed stock-object colors into the same helpers that handle pens and brushes
        /// defined in the file.
        /// </summary>
        internal tagCOLOR ConvBrush2tagColor(SolidColorBrush brush)
        {
            tagCOLOR ret;
            ret.Red = brush.Color.R;
            ret.Green = brush.Color.G;
            ret.Blue = brush.Color.B;
            // The brush alpha goes into Reserved, which ConvtagCOLOR2Brush drops again, so a round
            // trip through both methods always ends in an opaque brush.
            ret.Reserved = brush.Color.A;

            return ret;
        }

        // draw parameter 설정
        // Fill Brush //////////////////////////////////////////////////////////////////
        internal void SetFillStyleEMF(ref NAnnotation.eFillStyle pFillStyle, ref Brush pFore, ref Brush pBack, ref bool isDrawFill, bool bTransparent, tagLOGBRUSH logBrush,
            EmfPlusRecordType nType)
        {
            // Only EmfCreateBrushIndirect is acted on; any other nType leaves every ref argument
            // untouched. ImportEMF passes its pBackBrush as pFore and its pForeBrush as pBack. The
            // brush color therefore lands in the caller's pForeBrush, which SetVcCommonEMF later
            // applies with SetBackColor. isDrawFill starts as true on each accepted call, and only
            // transparency or a null style turns it off again.
            if (nType == EmfPlusRecordType.EmfCreateBrushIndirect)
            {
                isDrawFill = true;
                // The color is stored before the transparency and style tests, so even a null or
                // transparent brush replaces the remembered color.
                pBack = ConvtagCOLOR2Brush(logBrush.ColorRef);
                // Both raw fields are cast without range checks; a value that matches no enum
                // member simply matches no case below and changes nothing.
                BrushStyle style = (BrushStyle)logBrush.Style;
                HatchStyle2 hatch = (HatchStyle2)logBrush.Hatch;

                // Transparency wins over the brush style: fill is switched off and pFillStyle
                // keeps whatever the previous brush left there.
                if (bTransparent)
                    isDrawFill = false;
                else
                {
                    // Only solid and hatched brushes change pFillStyle. Pattern, indexed and DIB
                    // brushes leave it at its previous value while keeping isDrawFill true, so
                    // they draw with the last fill style in the new color.
                    switch (style)
                    {
                        case BrushStyle.BS_SOLID:
                            pFillStyle = Elnovex.NXDL.NXAnnotation.NAnnotation.eFillStyle.Solid;
                            break;
                        // A null brush only turns fill off; the fill style and the color just
                        // stored are kept for the next brush.
                        case BrushStyle.BS_NULL:
                            isDrawFill = false;
                            break;
                        case BrushStyle.BS_PATTERN:
                        case BrushStyle.BS_INDEXED:
                        case BrushStyle.BS_DIBPATTERN:
                        case BrushStyle.BS_DIBPATTERNPT:
                            break;

                        case BrushStyle.BS_HATCHED:
                            // Each of the six hatch values maps to the eFillStyle member of the
                            // same meaning; an unknown hatch value keeps the previous style.
                            switch (hatch)
                            {
                                case HatchStyle2.HS_BDIAGONAL:
                                    pFillStyle = Elnovex.NXDL.NXAnnotation.NAnnotation.eFillStyle.BDiagonal;
                                    break;
                                case HatchStyle2.HS_CROSS:
                                    pFillStyle = Elnovex.NXDL.NXAnnotation.NAnnotation.eFillStyle.Cross;
                                    break;
                                case HatchStyle2.HS_DIAGCROSS:
                                    pFillStyle = Elnovex.NXDL.NXAnnotation.NAnnotation.eFillStyle.DiagCross;
                                    break;
                                case HatchStyle2.HS_FDIAGONAL:
                                    pFillStyle = Elnovex.NXDL.NXAnnotation.NAnnotation.eFillStyle.FDiagonal;
                                    break;
                                case HatchStyle2.HS_HORIZONTAL:
                                    pFillStyle = Elnovex.NXDL.NXAnnotation.NAnnotation.eFillStyle.Horizontal;
                                    break;
                                case HatchStyle2.HS_VERTICAL:
                                    pFillStyle = Elnovex.NXDL.NXAnnotation.NAnnotation.eFillStyle.Vertical;
                                    break;
                                default:
                                    break;
                            }
                            break;
                    }
                }
            }
        }

        // Line Pen ////////////////////////////////////////////////////////////////////
        internal void SetLineStyleEMF(ref NAnnotation.eLineStyle pLineStyle, ref PenLineCap startCap, ref PenLineCap endCap, ref PenLineJoin join, ref Brush pFore, ref bool isDrawLine,
            tagLOGPENEX logPen, EmfPlusRecordType nType)
        {
            // Every call turns the outline back on, whatever nType is, so selecting any pen
            // re-enables outlines until a null dash value or a null stock pen clears the flag.
            // Color, caps, join and dash are decoded only when nType is EmfExtCreatePen; for other
            // types those outputs keep their previous values.
            isDrawLine = true;

            // EmfSelectObject passes the tag stored when the pen was created. Both pen create
            // records store the same tag, so both kinds of pen reach this test the same way.
            if (nType == EmfPlusRecordType.EmfExtCreatePen)
            {
                // Color
                pFore = ConvtagCOLOR2Brush(logPen.ColorRef);

                // The style packs four fields into separate nibbles. The masks below isolate them
                // without shifting, so each comparison uses the unshifted value. For example,
                // 0x00012201 gives dash 0x1, end cap 0x200, join 0x2000 and type 0x10000.
                uint lp_style = logPen.Style;

                // dash style
                uint v_dash = lp_style & 0x0000000F;

                // end cap
                uint v_endcap = lp_style & 0x00000F00;

                // line join
                uint v_linejoin = lp_style & 0x0000F000;

                // line = cosmetic or geometric
                uint v_line = lp_style & 0x000F0000;

                // end cap
                if (v_endcap == 0x00000000)
                {
                    // PS_ENDCAP_ROUND
                    startCap = PenLineCap.Round;
                    // One field drives both ends, so start and end caps always end up equal.
                    endCap = PenLineCap.Round;
                }
                else if (v_endcap == 0x00000100)
                {
                    // PS_ENDCAP_SQUARE   
                    startCap = PenLineCap.Square;
                    endCap = PenLineCap.Square;
                }
                else if (v_endcap == 0x00000200)
                {
                    startCap = PenLineCap.Flat;
                    endCap = PenLineCap.Flat;
                    // PS_ENDCAP_FLAT
                }
                else
                {
                    // PS_ENDCAP_ROUND
                    startCap = PenLineCap.Round;
                    // Any end-cap value other than the three known ones falls back to round, the
                    // same result as zero.
                    endCap = PenLineCap.Round;
                }

                // line join            
                if (v_linejoin == 0x00000000)
                {
                    // PS_JOIN_ROUND
                    join = PenLineJoin.Round;
                }
                else if (v_linejoin == 0x00001000)
                {
                    // PS_JOIN_BEVEL                
                    join = PenLineJoin.Bevel;
                }
                else if (v_linejoin == 0x00002000)
                {
                    // PS_JOIN_MITER                
                    join = PenLineJoin.Miter;
                }
                else
                {
                    // PS_JOIN_ROUND
                    join = PenLineJoin.Round;
                }


                // v_dash is the low nibble, 0 to 15. Values 0 to 4 map straight to annotation line
                // styles. Value 5 disables the outline and leaves pLineStyle unchanged.
                switch (v_dash)
                {
                    case 0x00000000: // PS_SOLID
                        pLineStyle = Elnovex.NXDL.NXAnnotation.NAnnotation.eLineStyle.Solid;
                        break;
                    case 0x00000001: // PS_DASH
                        pLineStyle = Elnovex.NXDL.NXAnnotation.NAnnotation.eLineStyle.Dash;
                        break;
                    case 0x00000002: // PS_DOT
                        pLineStyle = Elnovex.NXDL.NXAnnotation.NAnnotation.eLineStyle.Dot;
                        break;
                    case 0x00000003: // PS_DASHDOT
                        pLineStyle = Elnovex.NXDL.NXAnnotation.NAnnotation.eLineStyle.DashDot;
                        break;
                    case 0x00000004: // PS_DASHDOTDOT
                        pLineStyle = Elnovex.NXDL.NXAnnotation.NAnnotation.eLineStyle.DashDotDot;
                        break;
                    case 0x00000005: // PS_NULL
                        // Only isDrawLine changes, so a later pen that draws again inherits the
                        // dash style from before the null pen.
                        isDrawLine = false;
                        break;
                    default: // PS_INSIDEFRAME, PS_USERSTYLE, PS_ALTERNATE
                        // Values 6 to 15 land here. Only a geometric pen with dash value 7 and
                        // flat caps is decoded from its style array; every other combination
                        // becomes Solid. Counts decide the style: two equal entries give Dot, two
                        // unequal entries Dash, four DashDot, six DashDotDot and sixteen User.
                        // Counts 3, 5 and any other count keep pLineStyle at its previous value.
                        if (v_line == 0x00010000 && v_dash == 0x00000007 && v_endcap == 0x00000200)
                        {
                            // StyleEntriesN is the count declared in the record, not the length of
                            // StyleEntries, which ImportEMF cuts to the bytes actually present.
                            // The switch can therefore see 16 while the array holds fewer values.
                            switch (logPen.StyleEntriesN)
                            {
                                case 2:
                                    // The null and length checks cover a record that declared two
                                    // entries but carried fewer; such a pen falls to Dash.
                                    if (logPen.StyleEntries != null && logPen.StyleEntries.Length >= 2 &&
                                        logPen.StyleEntries[0] == logPen.StyleEntries[1])
                                        pLineStyle = Elnovex.NXDL.NXAnnotation.NAnnotation.eLineStyle.Dot;
                                    else
                                        pLineStyle = Elnovex.NXDL.NXAnnotation.NAnnotation.eLineStyle.Dash;
                                    break;
                                case 3:
                                    break;
                                case 4:
                                    pLineStyle = Elnovex.NXDL.NXAnnotation.NAnnotation.eLineStyle.DashDot;
                                    break;
                                case 5:
                                    break;
                                case 6:
                                    pLineStyle = Elnovex.NXDL.NXAnnotation.NAnnotation.eLineStyle.DashDotDot;

                                    break;
                                case 16:
                                    pLineStyle = Elnovex.NXDL.NXAnnotation.NAnnotation.eLineStyle.User;

                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            pLineStyle = Elnovex.NXDL.NXAnnotation.NAnnotation.eLineStyle.Solid;
                        }
                        break;
                }
            }
        }

        // Text ////////////////////////////////////////////////////////////////////////
        internal void SetTextAlign(uint align, ref TextAlignment hAlign, ref TextAlignment vAlign)
        {
            // Decodes two bit pairs of an EMF text-align value into markers that the ExtTextOut
            // handling reads. Horizontal: both 0x2 and 0x4 give TA_CENTER; neither gives
            // TA_NOUPDATECP, which the text code treats as left-aligned; 0x2 alone gives TA_RIGHT.
            // With 0x4 alone no branch matches and hAlign keeps its previous value. For example,
            // 0x06 gives TA_CENTER and 0x02 gives TA_RIGHT.
            if ((align & (0x00000002 | 0x00000004)) == (0x00000002 | 0x00000004))
                hAlign = TextAlignment.TA_CENTER;
            else if ((align & (0x00000002 | 0x00000004)) == (0x00000000))
                hAlign = TextAlignment.TA_NOUPDATECP;
            else if ((align & (0x00000002)) == (0x00000002))
                hAlign = TextAlignment.TA_RIGHT;

            // Vertical: both 0x8 and 0x10 give TA_BASELINE, and 0x8 alone gives TA_BOTTOM. The
            // last test masks with zero, so it always passes: every other value, 0x10 alone
            // included, sets TA_NOUPDATECP, which the text code treats as top-aligned. For
            // example, 0x18 yields TA_NOUPDATECP horizontally and TA_BASELINE vertically.
            if ((align & (0x00000008 | 0x00000010)) == (0x00000008 | 0x00000010))
                vAlign = TextAlignment.TA_BASELINE;
            else if ((align & (0x00000008)) == (0x00000008))
                vAlign = TextAlignment.TA_BOTTOM;
            else if ((align & (0x00000000)) == (0x00000000))
                vAlign = TextAlignment.TA_NOUPDATECP;
        }

        /// <summary>
        /// Turns a LOGFONT into WPF font settings. Family, bold, italic, underline, strikethrough
        /// and size are written on every path, including the early returns. A positive Height is
        /// treated as a cell height and converted to an em size from the font's design metrics. A
        /// negative Height is taken as an em size and only loses its sign. Zero falls back to 10.
        /// </summary>
        internal void SetTextStyleEMF(tagLOGFONT pSrcFont, ref System.Windows.Media.FontFamily fontFamily, ref double fontSize, ref bool isBold, ref bool isItalic,
    ref bool isUnderline, ref bool isStrikethrough)
        {
            // NULDOC: Font Name
            string upperFaceName = new string(pSrcFont.Facename);
            // The face name is a fixed-size array padded with NULs. Everything from the first NUL
            // on is cut; if there is none, the whole array is used.
            int nullCharPosition = upperFaceName.IndexOf('\0');
            if (nullCharPosition >= 0)
                upperFaceName = upperFaceName.Substring(0, nullCharPosition);

            // The WPF family is set before any size work, so it is in place even when a later step
            // returns early.
            fontFamily = new System.Windows.Media.FontFamily(upperFaceName);

            // NULDOC: Weight
            if (pSrcFont.Weight == 400)
                isBold = false;
            else if (pSrcFont.Weight == 700)
                isBold = true;
            else
                isBold = false;

            // NULDOC: Italic, Underline, Strikethrough
            isItalic = Convert.ToBoolean(pSrcFont.Italic);
            // Convert.ToBoolean treats any nonzero byte as set, so values other than 1 also switch
            // the flag on.
            isUnderline = Convert.ToBoolean(pSrcFont.Underline);
            isStrikethrough = Convert.ToBoolean(pSrcFont.StrikeOut);

            // Height is taken in logical units and is not passed through LP2DPWidth, so the
            // current map mode and world transform don't scale the font size.
            fontSize = pSrcFont.Height;

            // Returns at once with 10; no metric lookup is made for a zero height.
            if (fontSize == 0)
            {
                fontSize = 10;
                return;
            }
            else if (fontSize < 0)
            {
                // For example, −24 becomes 24 and is returned without the cell-to-em conversion
                // below.
                fontSize = fontSize * -1;
                return;
            }

            /////////////////////////////////////////////////
            // NULDOC: 셀 높이를 em 크기로 환산한다.
            System.Drawing.FontFamily sysFontFam;
            // The System.Drawing lookup throws ArgumentException for a family that isn't
            // installed. fontSize is then left as the raw positive cell height.
            try
            {
                sysFontFam = new System.Drawing.FontFamily(upperFaceName);
            }
            catch (ArgumentException)
            {
                return;
            }

            // Design metrics can differ per style, so the style flags found above are passed to
            // each metric query.
            System.Drawing.FontStyle fontStyle = System.Drawing.FontStyle.Regular;
            if (isBold == true) fontStyle |= System.Drawing.FontStyle.Bold;
            if (isItalic == true) fontStyle |= System.Drawing.FontStyle.Italic;
            if (isUnderline == true) fontStyle |= System.Drawing.FontStyle.Underline;
            if (isStrikethrough == true) fontStyle |= System.Drawing.FontStyle.Strikeout;

            // All three values are in font design units; only their ratio matters below.
            int emHeight = sysFontFam.GetEmHeight(fontStyle); // em size, nominal size
            int cellAscent = sysFontFam.GetCellAscent(fontStyle); // ascent
            int cellDescent = sysFontFam.GetCellDescent(fontStyle); // descent
            int cellHeight = cellAscent + cellDescent; // cell height

            // Scales the cell height by em height over cell height. With em 2048, ascent 1800 and
            // descent 448, the cell is 2248, so a Height of 20 becomes 2048 × 20 / 2248 ≈ 18.2.
            // fontSize is a double, so the product is computed in floating point and not
            // truncated.
            fontSize = (emHeight * fontSize) / cellHeight; // internal leading 제외
        }
        ////////////////////////////////////////////////////////////////////////////////
        internal void FindPrevPointEMF(List<EmfRecord> ppEmfRecords, int iCurr, ref double dX, ref double dY)
        {
            // Walks backwards from the record before iCurr and returns the end point of the
            // nearest record that leaves a current position: move-to, line-to, arc-to, or the 32-
            // and 16-bit poly-bezier-to and polyline-to. The loop stops at i > 0, so index 0 is
            // never examined. If no such record is found, dX and dY keep their input values.
            // Points are returned as raw logical coordinates, not passed through LP2DP.
            for (int i = iCurr - 1; i > 0; --i)
            {
                // Records of any other type are passed over and the search continues further back.
                switch (ppEmfRecords[i].recordType)
                {
                    case EmfPlusRecordType.EmfMoveToEx:
                        {
                            // data holds the record body without its 8-byte header, so offset 0 is
                            // the first field after the header.
                            tagPOINTL pt = BitConverterWithLimitCheck.MsbByteArrayToPOINTL(ppEmfRecords[i].data, 0);
                            dX = pt.X;
                            dY = pt.Y;
                        }
                        return;
                    case EmfPlusRecordType.EmfLineTo:
                        {
                            tagPOINTL pt = BitConverterWithLimitCheck.MsbByteArrayToPOINTL(ppEmfRecords[i].data, 0);
                            dX = pt.X;
                            dY = pt.Y;
                        }
                        return;
                    case EmfPlusRecordType.EmfArcTo:
                        {
                            // The arc-to body starts with a 16-byte rectangle and a first 8-byte
                            // point, so offset 0x18 reads the second point, the same layout
                            // ImportEMF reads for EmfRoundArc.
                            tagPOINTL pt = BitConverterWithLimitCheck.MsbByteArrayToPOINTL(ppEmfRecords[i].data, 0x18);
                            dX = pt.X;
                            dY = pt.Y;
                        }
                        return;
                    case EmfPlusRecordType.EmfPolyBezierTo:
                        {
                            // The count sits after the 16-byte bounds rectangle, and the points
                            // start at offset 20. Subtracting one gives the index of the last
                            // point: a count of 4 reads index 3 at 20 + 3 × 8 = 44.
                            uint cCount = BitConverterWithLimitCheck.ToUInt32(ppEmfRecords[i].data, 16) - 1;
                            tagPOINTL pt = BitConverterWithLimitCheck.MsbByteArrayToPOINTL(ppEmfRecords[i].data, 20 + (int)cCount * 8);
                            dX = pt.X;
                            dY = pt.Y;
                        }
                        return;
                    case EmfPlusRecordType.EmfPolyBezierTo16:
                        {
                            uint cCount = BitConverterWithLimitCheck.ToUInt32(ppEmfRecords[i].data, 16) - 1;
                            // 16-bit points take 4 bytes each, so a count of 4 reads the last
                            // point at 20 + 3 × 4 = 32.
                            tagPOINTS pt = BitConverterWithLimitCheck.MsbByteArrayToPOINTS(ppEmfRecords[i].data, 20 + (int)cCount * 4);
                            dX = pt.X;
                            dY = pt.Y;
                        }
                        return;
                    case EmfPlusRecordType.EmfPolyLineTo:
                        {
                            uint cCount = BitConverterWithLimitCheck.ToUInt32(ppEmfRecords[i].data, 16) - 1;
                            // Same layout as the 32-bit poly-bezier-to: bounds, count, then 8-byte
                            // points.
                            tagPOINTL pt = BitConverterWithLimitCheck.MsbByteArrayToPOINTL(ppEmfRecords[i].data, 20 + (int)cCount * 8);
                            dX = pt.X;
                            dY = pt.Y;
                        }
                        return;
                    case EmfPlusRecordType.EmfPolylineTo16:
                        {
                            uint cCount = BitConverterWithLimitCheck.ToUInt32(ppEmfRecords[i].data, 16) - 1;
                            tagPOINTS pt = BitConverterWithLimitCheck.MsbByteArrayToPOINTS(ppEmfRecords[i].data, 20 + (int)cCount * 4);
                            dX = pt.X;
                            dY = pt.Y;
                        }
                        return;
                }
            }
        }

        // Transform Value to Device Unit
        internal XVertex2d LP2DP(double x, double y, MapMode mode, int[] windowExt, int[] windowOrg, int[] viewportExt, int[] viewportOrg,
            float fM11, float fM21, float fM12, float fM22, float fDx, float fDy)
        {
            // Maps a logical point into annotation coordinates in three steps: world transform,
            // map-mode scaling, then negating y. The DPI values come from non-public static
            // SystemParameters properties read by reflection on every call, so each converted
            // point pays that lookup. DpiX scales x and Dpi scales y.
            PropertyInfo propInfo = typeof(SystemParameters).GetProperty("DpiX",
                BindingFlags.NonPublic | BindingFlags.Static);

            PropertyInfo propInfo2 = typeof(SystemParameters).GetProperty("Dpi",
                BindingFlags.NonPublic | BindingFlags.Static);

            int DpiX = (int)propInfo.GetValue(null, null);
            int DpiY = (int)propInfo2.GetValue(null, null);

            // The viewport scale and viewport origin enter the result only in the isotropic and
            // anisotropic branch below.
            double[] scale = ViewportScale(mode, windowExt, viewportExt);
            double ScaleX = scale[0];
            double ScaleY = scale[1];
            double offsetX = viewportOrg[0];
            double offsetY = viewportOrg[1];

            // The world matrix is applied in row-vector order: x' = x·M11 + y·M21 + Dx and y' =
            // x·M12 + y·M22 + Dy. Callers pass xx, yx, xy, yy in this parameter order, so fM21
            // receives the stored M21. With M12 = 1 and M21 = −1, the point (10, 0) becomes (0,
            // 10).
            double x1 = (x * fM11 + y * fM21 + fDx);
            double y1 = (x * fM12 + y * fM22 + fDy);

            XVertex2d ret = new XVertex2d();

            // No scaling in this mode; after the final negation, a transformed (10, 20) comes out
            // as (10, −20).
            if (mode == MapMode.MM_TEXT)
            {
                ret.x = x1;
                ret.y = y1;
            }
            else if (mode == MapMode.MM_LOMETRIC)
            {
                // Computes x1 · 0.01 / 2.54 × DPI. At 96 DPI, 254 units give 96. y is negated here
                // and again at the end, so in this mode the sign of y is kept.
                double sttX = (x1 * 0.1 * 0.1);
                double sttY = (y1 * 0.1 * 0.1 * -1);

                sttX /= 2.54;
                sttY /= 2.54;

                ret.x = (sttX * DpiX);
                ret.y = (sttY * DpiY);
            }
            else if (mode == MapMode.MM_HIMETRIC)
            {
                // Computes x1 · 0.001 / 2.54 × DPI, ten times finer than the branch above: at 96
                // DPI, 2540 units give 96.
                double sttX = (x1 * 0.01 * 0.1);
                double sttY = (y1 * 0.01 * 0.1 * -1);
                sttX /= 2.54;
                sttY /= 2.54;

                ret.x = (sttX * DpiX);
                ret.y = (sttY * DpiY);
            }
            else if (mode == MapMode.MM_LOENGLISH)
            {
                // Computes x1 · 0.01 × DPI: at 96 DPI, 100 units give 96.
                double sttX = (x1 * 0.01);
                double sttY = (y1 * 0.01 * -1);
                ret.x = (sttX * DpiX);
                ret.y = (sttY * DpiY);
            }
            else if (mode == MapMode.MM_HIENGLISH)
            {
                // Computes x1 · 0.001 × DPI: at 96 DPI, 1000 units give 96.
                double sttX = (x1 * 0.001);
                double sttY = (y1 * 0.001 * -1);
                ret.x = (sttX * DpiX);
                ret.y = (sttY * DpiY);
            }
            else if (mode == MapMode.MM_TWIPS)
            {
                // The factor is 1/1440, so at 96 DPI, 1440 units give 96.
                double sttX = (x1 * 0.0006944444444444445);
                double sttY = (y1 * 0.0006944444444444445 * -1);
                ret.x = (sttX * DpiX);
                ret.y = (sttY * DpiY);
            }
            else if (mode == MapMode.MM_ISOTROPIC || mode == MapMode.MM_ANISOTROPIC)
            {
                // Subtracts the window origin, scales by ViewportScale and adds the viewport
                // origin. With window origin (100, 100), window extent (1000, 1000), viewport
                // extent (500, 500) and viewport origin (10, 10), the point (600, 300) gives (260,
                // 110) before the final flip.
                ret.x = ((x1 - windowOrg[0]) * ScaleX + offsetX);
                ret.y = ((y1 - windowOrg[1]) * ScaleY + offsetY);           
            }

            // Applies to every mode. MM_TEXT, isotropic and anisotropic results flip y once. The
            // metric, English and twips branches have already negated y, so they flip twice and
            // keep the sign. A mode matching no branch leaves ret as constructed before this step.
            ret.y = -1.0 * ret.y;
            return ret;
        }

        // Viewport units per window unit on each axis. Isotropic mapping keeps a unit the same
        // size on both axes: the smaller scale.
        private static double[] ViewportScale(MapMode mode, int[] windowExt, int[] viewportExt)
        {
            // The division is done in double, so a zero window extent yields an infinite or NaN
            // scale rather than an exception. With window extent (1000, 1000) and viewport extent
            // (500, −250), the result is (0.5, −0.25).
            double scaleX = (double)viewportExt[0] / (double)windowExt[0];
            double scaleY = (double)viewportExt[1] / (double)windowExt[1];
            if (mode == MapMode.MM_ISOTROPIC)
            {
                // Isotropic mapping keeps each sign and uses the smaller magnitude on both axes,
                // so (0.5, −0.25) becomes (0.25, −0.25).
                double scale = Math.Min(Math.Abs(scaleX), Math.Abs(scaleY));
                scaleX = Math.Sign(scaleX) * scale;
                scaleY = Math.Sign(scaleY) * scale;
            }
            return new[] { scaleX, scaleY };
        }

        /// <summary>
        /// Converts a pen width using the x axis only: first multiply by M11 of the world
        /// transform, then by the same per-mode factor LP2DP uses for x. No origins are applied and
        /// the sign is not changed, so a negative M11 or viewport extent yields a negative
        /// thickness.
        /// </summary>
        internal double LP2DPWidth(double x, MapMode mode, int[] windowExt, int[] viewportExt, float fM11)
        {
            PropertyInfo propInfo = typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static);
            int DpiX = (int)propInfo.GetValue(null, null);
            double ScaleX = ViewportScale(mode, windowExt, viewportExt)[0];

            // Both MM_TEXT and any mode that matches no branch below return this product
            // unchanged.
            x *= fM11;
            double x1 = x;

            // Reads DPI the same way LP2DP does, so widths and points stay consistent for the same
            // mode.
            if (mode != MapMode.MM_TEXT)
            {
                if (mode == MapMode.MM_LOMETRIC)
                {
                    // At 96 DPI, a width of 254 gives 96 here.
                    x1 = x * 0.1 * 0.1 / 2.54 * DpiX;
                }
                else if (mode == MapMode.MM_HIMETRIC)
                {
                    // At 96 DPI, a width of 2540 gives 96 here; EmfSelectObject relies on this for
                    // geometric pens.
                    x1 = x * 0.01 * 0.1 / 2.54 * DpiX;
                }
                else if (mode == MapMode.MM_LOENGLISH)
                {
                    x1 = x * 0.01 * DpiX;
                }
                else if (mode == MapMode.MM_HIENGLISH)
                {
                    x1 = x * 0.001 * DpiX;
                }
                else if (mode == MapMode.MM_TWIPS)
                {
                    x1 = x * 0.0006944444444444445 * DpiX;
                }
                else if (mode == MapMode.MM_ISOTROPIC || mode == MapMode.MM_ANISOTROPIC)
                {
                    // Uses only the x scale of ViewportScale: a width of 10 with scale 0.25 gives
                    // 2.5.
                    x1 = (x * ScaleX);
                }
            }
            return x1;
        }
        /// <summary>
        /// Copies the current pen, brush and fill state onto an annotation object. Each brush
        /// argument is cast to SolidColorBrush, which holds for every brush ImportEMF passes: those
        /// from ConvtagCOLOR2Brush and the named Brushes members. ImportEMF passes pBackBrush as
        /// crFore and pForeBrush as crBack. The EmfSetBkColor color therefore becomes the object's
        /// fore color, and the selected brush color becomes its back color.
        /// </summary>
        internal void SetVcCommonEMF(NAnnotation.NanObj anObj, bool isDrawFill, bool isDrawLine, NAnnotation.eLineStyle lineStyle, Brush crLine, double dThick,
            PenLineCap startCap, PenLineCap endCap, PenLineJoin join, NAnnotation.eFillStyle fillStyle, Brush crFore, Brush crBack)
        {
            anObj.SetLineColor(((SolidColorBrush)crLine).Color);
            anObj.SetLineThick(dThick);
            // Only the enum style is passed; the pen's style-entry values are not handed to the
            // object here.
            anObj.SetLineStyle(lineStyle, null);
            anObj.SetIsDrawBorder(isDrawLine);
            anObj.SetStartLineCap(startCap);
            anObj.SetEndLineCap(endCap);
            anObj.SetLineJoin(join);
            anObj.SetForeColor(((SolidColorBrush)crFore).Color);
            anObj.SetBackColor(((SolidColorBrush)crBack).Color);
            anObj.SetFillStyle(fillStyle);
            anObj.SetIsDrawFill(isDrawFill);
        }

        /// <summary>
        /// Maps a DIB bit count to a GDI+ pixel format. 16 bits are taken as 5-5-5 RGB, and any
        /// other count not listed, 1 and 4 included, becomes 32-bit ARGB.
        /// </summary>
        internal PixelFormat GetPixelFormat(int bitCount)
        {
            switch (bitCount)
            {
                case 8:
                    return PixelFormat.Format8bppIndexed;
                case 16:
                    return PixelFormat.Format16bppRgb555;
                case 24:
                    return PixelFormat.Format24bppRgb;
                case 32:
                    return PixelFormat.Format32bppArgb;
                default:
                    return PixelFormat.Format32bppArgb;
            }
        }

        /// <summary>
        /// Returns the bytes in one DIB scan line, rounded up to a multiple of four. Depths of 1
        /// and 4 bits round partial bytes up; other depths use whole bytes per pixel. Width 10 at
        /// 24 bpp is 30 bytes, padded to 32. Width 10 at 1 bpp is 2 bytes, padded to 4. Width 5 at
        /// 4 bpp is 3 bytes, padded to 4.
        /// </summary>
        internal int CalcDIBWidthBytes(int nWidth, int nBitsPixel)
        {
            // The initial 0xff is overwritten on every path through the switch.
            int nRetWidth = 0xff, nRtn = 0;

            switch (nBitsPixel)
            {
                case 1:
                    if (nWidth % 8 > 0)
                        nRtn = 1;
                    else
                        nRtn = 0;
                    nRetWidth = (nWidth / 8) + nRtn;
                    break;
                case 4:
                    if (nWidth % 2 > 0)
                        nRtn = 1;
                    else
                        nRtn = 0;
                    nRetWidth = (nWidth / 2) + nRtn;
                    break;
                default:
                    nRetWidth = nWidth * (nBitsPixel / 8);
                    break;
            }

            // adjust to 4-byte boundary
            if (nRetWidth % 4 > 0)
                nRtn = 1;
            else
                nRtn = 0;
            // Integer ceiling to four bytes: 30 gives (7 + 1) × 4 = 32, and 32 stays 8 × 4 = 32.
            nRetWidth = ((nRetWidth / 4) + nRtn) * 4;

            return nRetWidth;
        }


        private List<int> _recordsToSuppress = new List<int>();
        /// <summary>
        /// Returns true after every record of the file at path has been turned into objects in
        /// anGroup. Returns false with strError set when a record header is out of range or an
        /// ExtTextOut string lies outside its record. Objects added before the failing record stay
        /// in anGroup, and the final move to the origin is then skipped. Exceptions from file
        /// access and from the record parsers are not caught here; only the bitmap save is guarded.
        /// </summary>
        public bool ImportEMF(string path, ref NAnnotation.NanGroup anGroup, ref string strError, bool isSaveCmdToText = false)
        {
            // A fresh handle table per import, so handle numbers left from a previous file can't
            // resolve here.
            _curMetadata = new MetaData();
            // Filled only when isSaveCmdToText is true, and written out after the record loop.
            StringBuilder sb = new StringBuilder();

            // Pen defaults until a pen is selected: flat caps, miter join, solid dash, thickness 0
            // and outlines on. Fill defaults are a solid style with fill on.
            PenLineCap startCap = PenLineCap.Flat;
            PenLineCap endCap = PenLineCap.Flat;
            PenLineJoin join = PenLineJoin.Miter;
            NAnnotation.eFillStyle fillStyle = NAnnotation.eFillStyle.Solid;
            NAnnotation.eLineStyle lineStyle = NAnnotation.eLineStyle.Solid;
            double dLineThick = 0.0;
            bool isDrawFill = true;
            bool isDrawLine = true;

            //기본
            Brush pForeBrush = System.Windows.Media.Brushes.White;
            // Placeholder colors until the file sets its own. Given SetVcCommonEMF's argument
            // order, an object drawn before any color or selection record gets blue as fore color,
            // white as back color, a yellow outline and red text.
            Brush pBackBrush = System.Windows.Media.Brushes.Blue;
            Brush pLineBrush = System.Windows.Media.Brushes.Yellow;
            Brush pTextBrush = System.Windows.Media.Brushes.Red;


            // The world transform kept as six floats, starting as identity: xx is M11, xy is M12,
            // yx is M21 and yy is M22. EmfModifyWorldTransform rewrites them, and every coordinate
            // conversion reads them.
            float xx = 1.0f;
            float xy = 0.0f;
            float yx = 0.0f;
            float yy = 1.0f;
            float dx = 0.0f;
            float dy = 0.0f;

            // These arrays are passed by reference to every LP2DP call and updated in place by the
            // window and viewport records, so each change applies to all later coordinates. The
            // extents start at 1, so ViewportScale has a nonzero divisor until the file sets one.
            int[] euiWindowExt = new int[2] { 1, 1 };
            int[] euiWindowOrg = new int[2] { 0, 0 };
            int[] euiViewportExt = new int[2] { 1, 1 };
            int[] euiViewportOrg = new int[2] { 0, 0 };
            // euiCurrentMapModeEx is the mode used for conversion; euiMapModeEx holds the mode
            // that was current before the last EmfSetMapMode.
            MapMode euiMapModeEx = MapMode.MM_TEXT;
            MapMode euiCurrentMapModeEx = MapMode.MM_TEXT;

            // pCurGraph is the object the current record creates, and pPrevGraph the one from the
            // record just before. Both are rotated at the top of each loop pass.
            XVertex2d pPrevTransformedPoint = new XVertex2d();
            NAnnotation.NanObj pPrevGraph = null;
            NAnnotation.NanObj pCurGraph = null;
            // Cleared at the start of every record, so it carries information only within the
            // handling of a single record.
            bool isBgTransparentTextOut = false;

            // Alignment and font state persist across records and are read by each ExtTextOut
            // record. TA_NOUPDATECP means left and top placement there.
            TextAlignment hAlign = TextAlignment.TA_NOUPDATECP;
            TextAlignment vAlign = TextAlignment.TA_NOUPDATECP;
            FontFamily fontFamily = null;
            double fontSize = 10.0;
            bool isBold = false;
            bool isItalic = false;
            bool isUnderline = false;
            bool isStrikethrough = false;

            // All records are read into memory before any is interpreted, so handlers can look at
            // a neighbouring record by index, as EmfPolyBezier and EmfCloseFigure do.
            List<EmfRecord> rawRecords = new List<EmfRecord>();
            // The file is closed again before interpretation starts; the EmfBitBlt handling
            // reopens it to reread pixel data.
            using (FileStream strFile = System.IO.File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                using (BinaryReader binary = new BinaryReader(strFile))
                {
                    long curPos = 0;
                    // Each pass consumes one record: the 8-byte header, then total − 8 body bytes.
                    while (strFile.Position < strFile.Length)
                    {
                        curPos = strFile.Position;

                        // Read the first 8 bytes of the record (Common to all EMF records)
                        byte[] headerbytes = binary.ReadBytes(RECORD_HEADER_BYTES);
                        // The first four header bytes give the record type, the next four the
                        // record's total size.
                        EmfPlusRecordType nrecType = (EmfPlusRecordType)BitConverterWithLimitCheck.ToInt32(headerbytes, 0);
                        // A type outside 1 to 0x00010F43 stops the import with false before any
                        // object is created.
                        if ((int)nrecType < 0x00000001 || (int)nrecType > 0x00010F43)
                        {
                            strError = "not supported."; return false; // Not an EMF file
                        }

                        // Record total size in bytes, including this header (8)
                        int total = BitConverterWithLimitCheck.ToInt32(headerbytes, 4);

                        // End the process if the record size is smaller than its header
                        if (total < RECORD_HEADER_BYTES)
                        {
                            // A size below the header length would give a negative body length, so
                            // the import stops instead.
                            strError = "not supported."; return false; // Not an EMF file
                        }

                        // Read the remainder of the record from the stream
                        byte[] data = binary.ReadBytes(total - RECORD_HEADER_BYTES);
                        // filePos is the file offset of the record's header; EmfBitBlt adds fixed
                        // offsets to it to reread bitmap bytes from disk.
                        EmfRecord tmpRecord = new EmfRecord()
                        {
                            recordType = nrecType,
                            length = total,
                            data = data,
                            filePos = curPos
                        };

                        rawRecords.Add(tmpRecord);
                    }
                }
            }

            // Set only once reading has succeeded, so a file rejected during reading leaves the
            // flag untouched.
            anGroup.IsEMF = true;

            // Starts as ALTERNATE. EmfSetPolyFillMode changes it, and only paths created
            // afterwards take it as their fill rule.
            PolygonFillMode fillMode = PolygonFillMode.ALTERNATE;

            // The same index feeds the handlers' neighbour lookups and the three-digit number on
            // each trace line.
            int rec_idx = 0;

            // -------------------------------------------
            // process all EMF record

            for (; rec_idx < rawRecords.Count; ++rec_idx)
            {
                // data is the body without the 8-byte header, so every offset in the handlers
                // below counts from the first byte after the header.
                EmfRecord curRecord = rawRecords[rec_idx];
                EmfPlusRecordType fnrecType = curRecord.recordType;
                int total = curRecord.length;
                byte[] data = curRecord.data;
                long curPos = curRecord.filePos;

                // The stock-object branch of EmfSelectObject sets this flag before using it in the
                // same pass; every other record sees it cleared here.
                isBgTransparentTextOut = false;
                // After this rotation, pPrevGraph is the object created by the immediately
                // preceding record, or null if that record created none. EmfFillPath depends on
                // this.
                pPrevGraph = pCurGraph;
                pCurGraph = null;

                // DXF Object가 아닌, EMF Class
                if (fnrecType == EmfPlusRecordType.EmfHeader)
                {
                    #region EmfHeader;
                    // The header fields are read at fixed offsets in the body; the version fields
                    // only feed the trace.
                    emrEMFHEADER emfHeader = new emrEMFHEADER();
                    emfHeader.Bounds = BitConverterWithLimitCheck.MsbByteArrayToRECTL(data, 0x0000);
                    emfHeader.Frame = BitConverterWithLimitCheck.MsbByteArrayToRECTL(data, 0x0010);
                    emfHeader.Signature = BitConverterWithLimitCheck.ToUInt32(data, 0x0020);
                    emfHeader.Version = BitConverterWithLimitCheck.ToUInt32(data, 0x0024);
                    emfHeader.Bytes = BitConverterWithLimitCheck.ToUInt32(data, 0x0028);
                    emfHeader.Records = BitConverterWithLimitCheck.ToUInt32(data, emrEMFHEADER.Index_Records);
                    emfHeader.Handles = BitConverterWithLimitCheck.ToUInt16(data, 0x0030);
                    emfHeader.Reserved = BitConverterWithLimitCheck.ToUInt16(data, 0x0032);
                    emfHeader.DescriptionN = BitConverterWithLimitCheck.ToUInt32(data, emrEMFHEADER.Index_DescriptionN);
                    emfHeader.DescriptionOff = BitConverterWithLimitCheck.ToUInt32(data, emrEMFHEADER.Index_DescriptionOff);
                    emfHeader.PalEntriesN = BitConverterWithLimitCheck.ToUInt32(data, 0x003C);
                    emfHeader.Device = BitConverterWithLimitCheck.MsbByteArrayToSIZEL(data, 0x0040);
                    emfHeader.Millimeters = BitConverterWithLimitCheck.MsbByteArrayToSIZEL(data, 0x0048);

                    // total includes the 8-byte header. The later fields are read only when the
                    // record is at least 100 or 108 bytes long; shorter headers leave them at
                    // their defaults.
                    if (total >= 100)
                    {
                        emfHeader.PixelFormatCB = BitConverterWithLimitCheck.ToUInt32(data, 0x0050);
                        emfHeader.PixelFormatOff = BitConverterWithLimitCheck.ToUInt32(data, 0x0054);
                        emfHeader.OpenGL = BitConverterWithLimitCheck.ToUInt32(data, 0x0058);
                    }
                    if (total >= 108)
                    {
                        emfHeader.Micrometers = BitConverterWithLimitCheck.MsbByteArrayToSIZEL(data, 0x005C);
                    }

                    // Stored as left, top, width and height: a frame from (0, 0) to (2100, 2970)
                    // becomes width 2100, height 2970. Neither rectangle takes part in coordinate
                    // conversion in this method.
                    _curMetadata.Frame = new System.Drawing.Rectangle(emfHeader.Frame.Left, emfHeader.Frame.Top, emfHeader.Frame.Right - emfHeader.Frame.Left, emfHeader.Frame.Bottom - emfHeader.Frame.Top);
                    _curMetadata.Bounds = new System.Drawing.Rectangle(emfHeader.Bounds.Left, emfHeader.Bounds.Top, emfHeader.Bounds.Right - emfHeader.Bounds.Left, emfHeader.Bounds.Bottom - emfHeader.Bounds.Top);
                    _curMetadata.Resolution = new System.Drawing.PointF(1.0f, 1.0f);


                    if (isSaveCmdToText)
                    {
                        // Every trace entry starts the same way: a marker, the three-digit record
                        // index, the record name, its file offset and its total and body sizes.
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfHeader:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "Bounds: " + RectLtoString(emfHeader.Bounds) + "\r\n");
                        sb.Append("  " +
                            "Frame:  " + RectLtoString(emfHeader.Frame) + "\r\n");
                        sb.Append("  " +
                            "Device:      " + SizelToString(emfHeader.Device) + "\r\n");
                        sb.Append("  " +
                            "Millimeters: " + SizelToString(emfHeader.Millimeters) + "\r\n");
                        sb.Append("  " +
                            "Version: " +
                            "Major=" + emfHeader.VersionMajor.ToString() +
                            ", Minor=" + emfHeader.VersionMinor.ToString() + "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfSetMapMode)
                {
                    #region EmfSetMapMode;
                    // The old mode is saved before the new one is read. Only euiCurrentMapModeEx
                    // feeds LP2DP and LP2DPWidth.
                    euiMapModeEx = euiCurrentMapModeEx;
                    // The new mode applies to records after this one. A pen already selected keeps
                    // the thickness LP2DPWidth computed at selection time.
                    euiCurrentMapModeEx = (MapMode)(int)BitConverterWithLimitCheck.ToUInt32(data, 0x0000);

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-[EmfSetMapMode]:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "MapMode: " + euiCurrentMapModeEx.ToString() + "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfSetViewportExtEx)
                {
                    #region EmfSetViewportExtEx;
                    tagSIZEL size = BitConverterWithLimitCheck.MsbByteArrayToSIZEL(data, 0x0000);
                    // Stored as read, negative values included; in ViewportScale a negative
                    // viewport extent flips that axis.
                    euiViewportExt[0] = size.Width;
                    euiViewportExt[1] = size.Height;

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-[EmfSetViewportExtEx]:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "Size: " + SizelToString(size) + "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfSetWindowExtEx)
                {
                    #region EmfSetWindowExtEx;
                    tagSIZEL size = BitConverterWithLimitCheck.MsbByteArrayToSIZEL(data, 0x0000);
                    // The window extent is the divisor in ViewportScale, so a zero here gives an
                    // infinite scale for isotropic and anisotropic modes.
                    euiWindowExt[0] = size.Width;
                    euiWindowExt[1] = size.Height;

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-[EmfSetWindowExtEx]:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "Size: " + SizelToString(size) + "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfSetViewportOrgEx)
                {
                    #region EmfSetViewportOrgEx;
                    tagPOINTL point = BitConverterWithLimitCheck.MsbByteArrayToPOINTL(data, 0x0000);
                    // Added after scaling, and only in LP2DP's isotropic and anisotropic branch;
                    // the fixed-scale modes ignore the viewport origin.
                    euiViewportOrg[0] = point.X;
                    euiViewportOrg[1] = point.Y;

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-[EmfSetViewportOrgEx]:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "Point: " + PointLtoString(point) + "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfSetWindowOrgEx)
                {
                    #region EmfSetWindowOrgEx;
                    tagPOINTL point = BitConverterWithLimitCheck.MsbByteArrayToPOINTL(data, 0x0000);
                    // Subtracted before scaling in the same branch; the other modes ignore it as
                    // well.
                    euiWindowOrg[0] = point.X;
                    euiWindowOrg[1] = point.Y;

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-[EmfSetWindowOrgEx]:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "Point: " + PointLtoString(point) + "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfModifyWorldTransform)
                {
                    #region EmfModifyWorldTransform;
                    // The matrix is six floats in the first 24 bytes, so the mode follows at 0x18.
                    tagXFORM matrix = BitConverterWithLimitCheck.MsbByteArrayToXFORM(data, 0x0000);
                    // The mode follows the matrix: MWT_IDENTITY (1) resets the transform,
                    // MWT_LEFTMULTIPLY (2) and MWT_RIGHTMULTIPLY (3) combine the matrix with the
                    // current one, and MWT_SET sets it.
                    uint modifyMode = BitConverterWithLimitCheck.ToUInt32(data, 0x0018);
                    // Members not named stay zero, which gives M11 = M22 = 1 with no offset.
                    if (modifyMode == 1)
                    {
                        matrix = new tagXFORM { M11 = 1, M22 = 1 };
                    }
                    else if (modifyMode == 2 || modifyMode == 3)
                    {
                        // Mode 2 computes new × current and mode 3 computes current × new, both in
                        // LP2DP's row-vector order. With a current scale of 2 (M11 = M22 = 2) and
                        // a new translation Dx = 10, mode 2 gives Dx = 20, a translation that is
                        // then scaled. Mode 3 gives Dx = 10, a translation applied after the
                        // scale.
                        tagXFORM current = new tagXFORM { M11 = xx, M12 = xy, M21 = yx, M22 = yy, Dx = dx, Dy = dy };
                        tagXFORM a = modifyMode == 2 ? matrix : current, b = modifyMode == 2 ? current : matrix;
                        matrix = new tagXFORM
                        {
                            M11 = a.M11 * b.M11 + a.M12 * b.M21, M12 = a.M11 * b.M12 + a.M12 * b.M22,
                            M21 = a.M21 * b.M11 + a.M22 * b.M21, M22 = a.M21 * b.M12 + a.M22 * b.M22,
                            Dx = a.Dx * b.M11 + a.Dy * b.M21 + b.Dx, Dy = a.Dx * b.M12 + a.Dy * b.M22 + b.Dy
                        };
                    }
                    // Any mode other than 1, 2 or 3 stores the record's matrix unchanged, so
                    // unknown mode values behave like set.
                    xx = matrix.M11;
                    xy = matrix.M12;
                    yx = matrix.M21;
                    yy = matrix.M22;
                    dx = matrix.Dx;
                    dy = matrix.Dy;

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfModifyWorldTransform:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "Matrix: " + XForMtoString(matrix) + "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfCreatePen)
                {
                    #region EmfCreatePen;
                    // Reads style, width and color, skipping the four bytes at 0x0C. The result is
                    // stored in the extended pen struct with BrushStyle, Hatch and StyleEntries
                    // left at their defaults.
                    emrEXTCREATEPEN extPen = new emrEXTCREATEPEN();
                    extPen.IhPen = BitConverterWithLimitCheck.ToUInt32(data, 0x0000);
                    extPen.LogPen = new tagLOGPENEX();
                    extPen.LogPen.Style = BitConverterWithLimitCheck.ToUInt32(data, 0x0004);
                    extPen.LogPen.Width = BitConverterWithLimitCheck.ToUInt32(data, 0x0008);
                    extPen.LogPen.ColorRef = BitConverterWithLimitCheck.MsbByteArrayToCOLOR(data, 0x0010);

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfCreatePen:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                    }

                    // Add to the table of known GDI objects
                    if (!_curMetadata.NativeHandles.ContainsKey(extPen.IhPen))
                    {
                        // Uses the same tag as EmfExtCreatePen. EmfSelectObject therefore reaches
                        // the pen case for both record kinds and passes that same tag on to
                        // SetLineStyleEMF.
                        _curMetadata.NativeHandles.Add(extPen.IhPen, new Tuple<UInt64, object>(95, extPen.LogPen));
                    }
                    else
                    {
                        if (isSaveCmdToText)
                            sb.Append("  WARNING: Handle already used/overridden!\r\n");
                        // A handle already in the table is overwritten, so the newest create
                        // record for a number wins; only the trace mentions it.
                        _curMetadata.NativeHandles[extPen.IhPen] = new Tuple<UInt64, object>(95, extPen.LogPen);
                    }

                    if (isSaveCmdToText)
                    {
                        // The cast only names the style for the trace text.
                        PenStyle ps = (PenStyle)extPen.LogPen.Style;
                        sb.Append("  " +
                            "Handle: " + extPen.IhPen.ToString() +
                            " LogPen: " +
                            "Style = " + ps.ToString() +
                            ", Color =" + ColorItoString(extPen.LogPen.ColorRef) +
                            "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfExtCreatePen)
                {
                    #region EmfExtCreatePen;
                    // The four DIB fields go into extPen, but only LogPen is stored in the handle
                    // table.
                    emrEXTCREATEPEN extPen = new emrEXTCREATEPEN();
                    extPen.IhPen = BitConverterWithLimitCheck.ToUInt32(data, 0x0000);
                    extPen.DibHeaderOff = BitConverterWithLimitCheck.ToUInt32(data, 0x0004);
                    extPen.DibHeaderSize = BitConverterWithLimitCheck.ToUInt32(data, 0x0008);
                    extPen.DibBitsOff = BitConverterWithLimitCheck.ToUInt32(data, 0x000C);
                    extPen.DibBitsSize = BitConverterWithLimitCheck.ToUInt32(data, 0x0010);

                    extPen.LogPen = new tagLOGPENEX();
                    extPen.LogPen.Style = BitConverterWithLimitCheck.ToUInt32(data, 0x0014);
                    extPen.LogPen.Width = BitConverterWithLimitCheck.ToUInt32(data, 0x0018);
                    extPen.LogPen.BrushStyle = BitConverterWithLimitCheck.ToUInt32(data, 0x001C);
                    extPen.LogPen.ColorRef = BitConverterWithLimitCheck.MsbByteArrayToCOLOR(data, 0x0020);
                    extPen.LogPen.Hatch = BitConverterWithLimitCheck.ToUInt32(data, 0x0024);
                    extPen.LogPen.StyleEntriesN = BitConverterWithLimitCheck.ToUInt32(data, 0x0028);
                    // The array length is the smaller of the declared count and the number of
                    // whole 4-byte values after offset 0x2C; Math.Max keeps a short body from
                    // giving a negative length. For example, StyleEntriesN 16 with 8 bytes left
                    // gives 2 entries, while StyleEntriesN itself stays 16.
                    extPen.LogPen.StyleEntries = new uint[Math.Min(extPen.LogPen.StyleEntriesN, (uint)Math.Max(0, (data.Length - 0x002C) / 4))];
                    for (int i = 0; i < extPen.LogPen.StyleEntries.Length; i++)
                    {
                        extPen.LogPen.StyleEntries[i] = BitConverterWithLimitCheck.ToUInt32(data, 0x002C + i * 4);
                    }

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfExtCreatePen:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                    }

                    // Add to the table of known GDI objects
                    if (!_curMetadata.NativeHandles.ContainsKey(extPen.IhPen))
                    {
                        _curMetadata.NativeHandles.Add(extPen.IhPen, new Tuple<UInt64, object>(95, extPen.LogPen));
                    }
                    else
                    {
                        if (isSaveCmdToText)
                            sb.Append("  WARNING: Handle already used/overridden!\r\n");
                        _curMetadata.NativeHandles[extPen.IhPen] = new Tuple<UInt64, object>(95, extPen.LogPen);
                    }

                    if (isSaveCmdToText)
                    {
                        PenStyle ps = (PenStyle)extPen.LogPen.Style;
                        sb.Append("  " +
                            "Handle: " + extPen.IhPen.ToString() +
                            " LogPen: " +
                            "Style = " + ps.ToString() +
                            ", Color =" + ColorItoString(extPen.LogPen.ColorRef) +
                            "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfCreateBrushIndirect)
                {
                    #region EmfCreateBrushIndirect;
                    // The handle is at offset 0 and the LOGBRUSH at offset 4.
                    emrCREATEBRUSHINDIRECT brush = new emrCREATEBRUSHINDIRECT();
                    brush.IhBrush = BitConverterWithLimitCheck.ToUInt32(data, 0x0000);
                    brush.LogBrush = BitConverterWithLimitCheck.MsbByteArrayToLOGBRUSH(data, 0x0004);

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfCreateBrushIndirect:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "IhBrush:  " + brush.IhBrush.ToString() + "\r\n");
                        sb.Append("  " +
                            "LogBrush: " + LogBrushItoString(brush.LogBrush) + "\r\n");

                        BrushStyle bs = (BrushStyle)brush.LogBrush.Style;
                        HatchStyle ht = (HatchStyle)brush.LogBrush.Hatch;
                        sb.Append("  " +
                            "Handle: " + brush.IhBrush.ToString() +
                            " LogBrush: " +
                            "Style = " + bs.ToString() +
                            ", Hatch = " + ht.ToString() +
                            ", Color = " + ColorItoString(brush.LogBrush.ColorRef) +
                            "\r\n");
                    }

                    // Add to the table of known GDI objects

                    if (!_curMetadata.NativeHandles.ContainsKey(brush.IhBrush))
                    {
                        // The stored tag is cast back to EmfPlusRecordType in EmfSelectObject to
                        // pick the handler, and the value is the tagLOGBRUSH itself.
                        _curMetadata.NativeHandles.Add(brush.IhBrush, new Tuple<UInt64, object>(39/*EMR_CREATEBRUSHINDIRECT*/, brush.LogBrush));
                    }
                    else
                    {
                        if (isSaveCmdToText)
                            sb.Append("  WARNING: Handle already used/overridden!\r\n");
                        _curMetadata.NativeHandles[brush.IhBrush] = new Tuple<UInt64, object>(39/*EMR_CREATEBRUSHINDIRECT*/, brush.LogBrush);
                    }

                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfExtCreateFontIndirect)
                {
                    #region EmfExtCreateFontIndirect;
                    // The body holds the handle followed by the font description.
                    emrEXTCREATEFONTINDIRECTW font = new emrEXTCREATEFONTINDIRECTW();
                    font.IhFont = BitConverterWithLimitCheck.ToUInt32(data, 0x0000);
                    // The size of the font description: the body length minus the 4-byte handle.
                    font.ElwSize = (uint)data.Length - 4U;

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfExtCreateFontIndirect:" +
                            " At=" + curPos.ToString() +
                            "/TotalLength=" + total.ToString() + "Bytes" +
                            "/DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                    }

                    // Up to 320 bytes is read as a plain LOGFONT. Longer descriptions are read in
                    // the extended form, whose full name is decoded as UTF-16 from 64 bytes at
                    // offset 96. Both branches store the LOGFONT read at offset 4, so selecting
                    // either kind behaves the same. A longer description means a body of at least
                    // 325 bytes, so bytes 96 to 159 lie inside data.
                    if (font.ElwSize <= 320)
                    {
                        tagLOGFONT lf = BitConverterWithLimitCheck.MsbByteArrayToLogFont(data, 4);
                        font.LogFontRef = lf;

                        if (isSaveCmdToText)
                        {
                            sb.Append("  " +
                                "Log font: " + LogFontItoString(lf, true) + "'\r\n");
                        }
                    }
                    else
                    {
                        tagLOGFONTW lfw = new tagLOGFONTW();
                        lfw.LogFont = BitConverterWithLimitCheck.MsbByteArrayToLogFont(data, 4);
                        lfw.Fullname = Encoding.Unicode.GetString(data, 96, 64).ToCharArray();
                        font.LogFontRef = lfw.LogFont;

                        if (isSaveCmdToText)
                        {
                            sb.Append("  " +
                                "Log font: " + LogFontItoString(lfw.LogFont, true) + "\r\n");
                        }
                    }

                    if (isSaveCmdToText)
                    {
                        // For the trace the name is trimmed of spaces and NULs at both ends, while
                        // SetTextStyleEMF cuts at the first NUL instead.
                        string facename = new string(font.LogFontRef.Facename).Trim(new char[] { ' ', '\0' });
                        sb.Append("  " +
                            "Handle: " + font.IhFont.ToString() +
                            " LogFont: " +
                            "Name = " + facename +
                            " / Height = " + font.LogFontRef.Height.ToString() +
                            "\r\n");
                    }

                    // Add to the table of known GDI objects
                    if (!_curMetadata.NativeHandles.ContainsKey(font.IhFont))
                    {
                        // The value stored is the tagLOGFONT struct, which the font case of
                        // EmfSelectObject casts back.
                        _curMetadata.NativeHandles.Add(font.IhFont, new Tuple<UInt64, object>(82, font.LogFontRef));
                    }
                    else
                    {
                        if (isSaveCmdToText)
                            sb.Append("  WARNING: Handle already used/overridden!\r\n");
                        _curMetadata.NativeHandles[font.IhFont] = new Tuple<UInt64, object>(82, font.LogFontRef);
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfDeleteObject)
                {
                    #region EmfDeleteObject;
                    // Removing the entry means a later EmfSelectObject of the same number no
                    // longer finds it, unless a create record reuses the number. The current pen,
                    // brush and font state lives in locals and is not reset by a delete.
                    uint ihObject = BitConverterWithLimitCheck.ToUInt32(data, 0x0000);

                    if (_curMetadata.NativeHandles.ContainsKey(ihObject))
                    {
                        _curMetadata.NativeHandles.Remove(ihObject);
                    }

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfDeleteObject:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");

                        if (ihObject == 0)
                            sb.Append("  " +
                                ihObject.ToString() + " - THIS EMF FILE\r\n");
                        else if (_curMetadata.NativeHandles.ContainsKey(ihObject))
                        {
                            sb.Append("  " +
                                "Object: " + "Handle=" + ihObject.ToString() + ", Type=" + _curMetadata.NativeHandles[ihObject].Item1.ToString() + "\r\n");
                        }
                        else if (ihObject >= 0x80000000 && ihObject <= 0x80000013)
                            sb.Append("  " +
                                "Stock object: " + ((StockObjects)ihObject).ToString() + "\r\n");
                        else
                            sb.Append("  " +
                                "Handle: " + ihObject.ToString() + " UNDEFINED\r\n");

                        // List remaining elements in the table
                        for (int k = 0; k < _curMetadata.NativeHandles.Count; k++)
                        {
                            // The key list is copied to an array on each pass only so it can be
                            // indexed for the listing.
                            uint key = _curMetadata.NativeHandles.Keys.ToArray()[k];
                            sb.Append("  " +
                                "Remaining object: " + "Handle=" + key.ToString() + ", Type=" + _curMetadata.NativeHandles[key].Item1.ToString() + "\r\n");
                        }
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfSetBkColor)
                {
                    #region EmfSetBkColor;
                    // Stored in pBackBrush, which SetVcCommonEMF applies as the fore color of
                    // objects drawn later.
                    tagCOLOR color = BitConverterWithLimitCheck.MsbByteArrayToCOLOR(data, 0x0000);
                    pBackBrush = ConvtagCOLOR2Brush(color);

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfSetBkColor:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "Color: " + ColorItoString(color) + "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfSetBkMode)
                {
                    #region EmfSetBkMode;
                    // A value of 1 sets the flag and any other value clears it; the flag is
                    // cleared again when the next record starts.
                    uint iLay = BitConverterWithLimitCheck.ToUInt32(data, 0x0000);
                    if (iLay == 1)
                    {
                        isBgTransparentTextOut = true;
                    }
                    else
                    {
                        isBgTransparentTextOut = false;
                    }
                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfSetBkMode:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "BkMode: " + ((BackgroundMode)(int)iLay).ToString() + "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfSetTextAlign)
                {
                    #region EmfSetTextAlign;
                    uint align = BitConverterWithLimitCheck.ToUInt32(data, 0x0000);
                    // Updates hAlign and vAlign, which persist for later ExtTextOut records; bits
                    // SetTextAlign doesn't test are ignored.
                    SetTextAlign(align, ref hAlign, ref vAlign);

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfSetTextAlign:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "TextAlign:  " + hAlign.ToString() + ", " + vAlign.ToString() + "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfSetTextColor)
                {
                    #region EmfSetTextColor;
                    tagCOLOR color = BitConverterWithLimitCheck.MsbByteArrayToCOLOR(data, 0x0000);
                    // pTextBrush supplies the run color and text color of every later ExtTextOut.
                    pTextBrush = ConvtagCOLOR2Brush(color);

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfSetTextColor:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "Color: " + ColorItoString(color) + "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfSelectObject)
                {
                    #region EmfSelectObject;
                    // Handles fall into three kinds: 0, numbers found in NativeHandles, and stock
                    // objects from 0x80000000 to 0x80000013. Anything else writes only a debug
                    // line.
                    uint ihObject = BitConverterWithLimitCheck.ToUInt32(data, 0x0000);

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfSelectObject:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                    }

                    // Selecting handle 0 changes no drawing state.
                    if (ihObject == 0)
                    {
                        if (isSaveCmdToText)
                            sb.Append("  " +
                                ihObject.ToString() + " - THIS EMF FILE\r\n");
                    }
                    else if (_curMetadata.NativeHandles.ContainsKey(ihObject))   // Previously defined in metafile
                    {
                        // The tag stored at creation picks the handler. Each create record in this
                        // method pairs its tag with a matching struct, so the casts below read
                        // back what was stored.
                        EmfPlusRecordType t = (EmfPlusRecordType)_curMetadata.NativeHandles[ihObject].Item1;
                        switch (t)
                        {
                            case EmfPlusRecordType.EmfCreatePen:
                            case EmfPlusRecordType.EmfExtCreatePen:
                                var pen = (tagLOGPENEX)_curMetadata.NativeHandles[ihObject].Item2;
                                // Keeps only the pen type nibble of the style.
                                uint lineType = pen.Style & 0x000F0000;

                                //weight=PS_GEOMETRIC, and a CreatePen pen with a width, which is in logical units too
                                if (lineType == 0x00010000 || (t == EmfPlusRecordType.EmfCreatePen && pen.Width > 0))
                                {
                                    // Geometric widths are logical units, converted with the
                                    // current map mode, extents and M11: a width of 2540 under
                                    // MM_HIMETRIC at 96 DPI gives 96. The result is fixed now;
                                    // later map-mode or transform records don't recompute it.
                                    dLineThick = LP2DPWidth(pen.Width, euiCurrentMapModeEx, euiWindowExt, euiViewportExt, xx);
                                }
                                //weight=PS_COSMETIC
                                else if (lineType == 0x00000000)
                                {
                                    // Cosmetic pens get a thickness of 1.0, whatever width the
                                    // record states.
                                    dLineThick = 1.0;
                                }
                                else
                                {
                                    // Any other type nibble uses the stored width without
                                    // conversion.
                                    dLineThick = pen.Width;
                                }



                                // Passes the stored tag, so SetLineStyleEMF decodes color, caps,
                                // join and dash only when that tag equals EmfExtCreatePen; it
                                // turns outlines on in either case.
                                SetLineStyleEMF(ref lineStyle, ref startCap, ref endCap, ref join, ref pLineBrush, ref isDrawLine, pen, t);
                                break;
                            case EmfPlusRecordType.EmfCreateBrushIndirect:
                                var brush = (tagLOGBRUSH)_curMetadata.NativeHandles[ihObject].Item2;
                                // The brushes are passed crosswise, pBackBrush as pFore and
                                // pForeBrush as pBack, so the brush color lands in pForeBrush. The
                                // transparency argument is the value cleared at the top of this
                                // loop pass, since this branch doesn't set it.
                                SetFillStyleEMF(ref fillStyle, ref pBackBrush, ref pForeBrush, ref isDrawFill,
                                                       isBgTransparentTextOut, brush, t);
                                break;
                            case EmfPlusRecordType.EmfExtCreateFontIndirect:
                                var font = (tagLOGFONT)_curMetadata.NativeHandles[ihObject].Item2;
                                // SetTextStyleEMF writes all six font variables, so a selected
                                // font fully replaces the previous one.
                                SetTextStyleEMF(font, ref fontFamily, ref fontSize, ref isBold,
                                    ref isItalic, ref isUnderline, ref isStrikethrough);
                                break;
                            default:
                                // A tag matching none of the cases only writes a debug line and
                                // changes no state.
                                Debug.WriteLine("?? EmfSelectObject invalid object handle: " + ihObject.ToString());
                                break;
                        }

                        if (isSaveCmdToText)
                            sb.Append("  " +
                                "Handle: " + ihObject.ToString() + "\r\n");
                    }
                    else if (ihObject >= 0x80000000 && ihObject <= 0x80000013)     // Stock Objects
                    {
                        // The handle value itself is the stock object's identity, so it is cast
                        // straight to the enum.
                        StockObjects gtype = (StockObjects)ihObject;
                        // White stays the color unless one of the black, gray or white stock
                        // objects listed below matches.
                        Brush pBrush = System.Windows.Media.Brushes.White;

                        if (gtype == StockObjects.BLACK_BRUSH || gtype == StockObjects.BLACK_PEN) { pBrush = System.Windows.Media.Brushes.Black; }
                        else if (gtype == StockObjects.DKGRAY_BRUSH) { pBrush = System.Windows.Media.Brushes.DarkGray; }
                        else if (gtype == StockObjects.GRAY_BRUSH) { pBrush = System.Windows.Media.Brushes.Gray; }
                        else if (gtype == StockObjects.LTGRAY_BRUSH) { pBrush = System.Windows.Media.Brushes.LightGray; }
                        else if (gtype == StockObjects.WHITE_BRUSH || gtype == StockObjects.WHITE_PEN) { pBrush = System.Windows.Media.Brushes.White; }

                        // The null brush, hollow brush and null pen set the flag, which turns off
                        // fill or outline further down; every other stock object clears it.
                        if (gtype == StockObjects.NULL_BRUSH || gtype == StockObjects.HOLLOW_BRUSH || gtype == StockObjects.NULL_PEN) { isBgTransparentTextOut = true; }
                        else { isBgTransparentTextOut = false; }

                        // Stock brushes and pens are replayed as a synthetic solid brush or pen in
                        // the chosen color, so they go through the same helpers as objects from
                        // the file. Stock objects not listed in this switch change only the local
                        // color and flag.
                        switch (gtype)
                        {
                            case StockObjects.BLACK_BRUSH:
                            case StockObjects.WHITE_BRUSH:
                            case StockObjects.NULL_BRUSH:
                            case StockObjects.LTGRAY_BRUSH:
                            case StockObjects.GRAY_BRUSH:
                            case StockObjects.DKGRAY_BRUSH:
                                tagLOGBRUSH pLogBrush = new tagLOGBRUSH();
                                // Style 0 is solid. When the flag is set, SetFillStyleEMF turns
                                // fill off and keeps the previous fill style.
                                pLogBrush.Style = 0/*BS_SOLID*/;
                                pLogBrush.ColorRef = ConvBrush2tagColor(((SolidColorBrush)pBrush));
                                SetFillStyleEMF(ref fillStyle, ref pBackBrush, ref pForeBrush, ref isDrawFill,
                                       isBgTransparentTextOut, pLogBrush, EmfPlusRecordType.EmfCreateBrushIndirect);
                                break;
                            case StockObjects.BLACK_PEN:
                            case StockObjects.WHITE_PEN:
                            case StockObjects.NULL_PEN:
                                // The zero style gives solid dash, round caps and round join in
                                // SetLineStyleEMF. Width 1 is set on the struct, but dLineThick is
                                // not recomputed, so the thickness of the previously selected pen
                                // stays in effect.
                                tagLOGPENEX pLogPen = new tagLOGPENEX();
                                pLogPen.Style = 0/*PS_SOLID*/;
                                pLogPen.ColorRef = ConvBrush2tagColor(((SolidColorBrush)pBrush));
                                pLogPen.Width = 1;

                                // Passed as an extended pen so the synthetic style is decoded.
                                // This also turns the outline on, which the null-pen test below
                                // undoes.
                                SetLineStyleEMF(ref lineStyle, ref startCap, ref endCap, ref join, ref pLineBrush, ref isDrawLine, pLogPen, EmfPlusRecordType.EmfExtCreatePen);
                                if (isBgTransparentTextOut)
                                    isDrawLine = false;
                                break;
                            case StockObjects.OEM_FIXED_FONT:
                            case StockObjects.ANSI_FIXED_FONT:
                            case StockObjects.ANSI_VAR_FONT:
                            case StockObjects.SYSTEM_FONT:
                            case StockObjects.DEVICE_DEFAULT_FONT:
                            case StockObjects.DEFAULT_GUI_FONT:
                            case StockObjects.SYSTEM_FIXED_FONT:

                                // Every stock font maps to SystemFonts.DefaultFont, and its Size
                                // is copied to fontSize as it is.
                                Font sf = System.Drawing.SystemFonts.DefaultFont;
                                fontFamily = new FontFamily(sf.FontFamily.Name);
                                fontSize = sf.Size;
                                isBold = sf.Bold;
                                isItalic = sf.Italic;
                                isUnderline = sf.Underline;
                                isStrikethrough = sf.Strikeout;

                                break;
                        }

                        if (isSaveCmdToText)
                            sb.Append("  " +
                                "Stock object: " + ((StockObjects)ihObject).ToString() + "\r\n");
                    }
                    else
                    {
                        if (isSaveCmdToText)
                            sb.Append("  " +
                                "Handle: " + ihObject.ToString() + " UNDEFINED\r\n");
                        // Unknown handles change no drawing state.
                        Debug.WriteLine("?? EmfSelectObject invalid object handle: " + ihObject.ToString());
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfRoundArc)
                {
                    #region EmfRoundArc;
                    // Only the bounding rectangle is handed to the arc annotation below.
                    tagRECTL rect = BitConverterWithLimitCheck.MsbByteArrayToRECTL(data, 0x0000);
                    tagPOINTL point1 = BitConverterWithLimitCheck.MsbByteArrayToPOINTL(data, 0x0010);
                    tagPOINTL point2 = BitConverterWithLimitCheck.MsbByteArrayToPOINTL(data, 0x0018);

                    NanArc anArc = new NanArc();
                    pCurGraph = anArc;

                    // Takes the pen, brush and fill state current at this record; later selections
                    // don't change the object.
                    SetVcCommonEMF(pCurGraph, isDrawFill, isDrawLine, lineStyle, pLineBrush, dLineThick, startCap, endCap, join, fillStyle, pBackBrush, pForeBrush);

                    // The corners (left, bottom) and (right, top) are converted separately, so a
                    // rotating world transform moves each corner but the shape stays axis-aligned
                    // between them.
                    XVertex2d p1 = LP2DP(rect.Left, rect.Bottom, euiCurrentMapModeEx, euiWindowExt, euiWindowOrg, euiViewportExt, euiViewportOrg, xx, yx, xy, yy, dx, dy);
                    XVertex2d p2 = LP2DP(rect.Right, rect.Top, euiCurrentMapModeEx, euiWindowExt, euiWindowOrg, euiViewportExt, euiViewportOrg, xx, yx, xy, yy, dx, dy);

                    ((NanArc)pCurGraph).Set(p1.x, p1.y, 0.0, p2.x, p2.y, 0.0);
                    anGroup.AddObj(pCurGraph);

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-[EmfRoundArc]:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfMoveToEx)
                {
                    #region EmfMoveToEx;
                    tagPOINTL point = BitConverterWithLimitCheck.MsbByteArrayToPOINTL(data, 0x0000);

                    // The converted point is kept for the trace lines below.
                    pPrevTransformedPoint = LP2DP(point.X, point.Y, euiCurrentMapModeEx, euiWindowExt, euiWindowOrg, euiViewportExt, euiViewportOrg,
                        xx, yx, xy, yy, dx, dy);

                    // Path type
                    int cNumObj = anGroup.GetNumOfObjs();
                    // Only when the group's last object is a path with PathGeometry does a move
                    // start a new figure at this point. Outside a path, a move has no effect on
                    // the output. This is how a path gets one figure per move after EmfBeginPath.
                    if (cNumObj > 0)
                    {
                        NAnnotation.NanObj p = anGroup.GetObjAt(cNumObj - 1);
                        if (p != null && p.Type == NAnnotation.eAnnType.Path)
                        {
                            NAnnotation.BaseGeometryInfo geo = ((NAnnotation.NanPath)p).GeometryInfo;

                            if (geo != null)
                            {
                                if (geo.Type == "PathGeometry")
                                {
                                    NAnnotation.FigureInfo f = new NAnnotation.FigureInfo();
                                    f.StartPoint = new XVertex3d(pPrevTransformedPoint.x, pPrevTransformedPoint.y, 0.0);
                                    ((NAnnotation.PathGeometryInfo)geo).figureList.Add(f);
                                }
                            }
                        }
                    }

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfMoveToEx:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "Point: " + PointLtoString(point) + "\r\n");
                        sb.Append("  " +
                            "Vertex: " + pPrevTransformedPoint.x.ToString() + ", " + pPrevTransformedPoint.y.ToString() + "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfLineTo)
                {
                    #region EmfLineTo;
                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfLineTo:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                    }


                    // Add to path
                    int cNumObj = anGroup.GetNumOfObjs();
                    // A line-to outside a path draws nothing: the point is converted and added
                    // only when the group's last object is a path.
                    if (cNumObj > 0)
                    {
                        NAnnotation.NanObj p = anGroup.GetObjAt(cNumObj - 1);
                        if (p != null && p.Type == NAnnotation.eAnnType.Path)
                        {
                            tagPOINTL point = BitConverterWithLimitCheck.MsbByteArrayToPOINTL(data, 0x0000);
                            XVertex2d tmpPt = LP2DP(point.X, point.Y, euiCurrentMapModeEx, euiWindowExt, euiWindowOrg, euiViewportExt, euiViewportOrg,
                                xx, yx, xy, yy, dx, dy);

                            NAnnotation.SegmentInfo sInfo = new NAnnotation.SegmentInfo();
                            sInfo.Type = "LineSegment";
                            sInfo.Points.Add(new XVertex3d(tmpPt.x, tmpPt.y, 0.0));


                            NAnnotation.BaseGeometryInfo geo = ((NAnnotation.NanPath)p).GeometryInfo;
                            // Each line-to becomes its own one-point segment in the path's last
                            // figure. If the path has no figure yet, because no move-to came after
                            // the path began, the point is dropped.
                            if (geo != null && geo.Type == "PathGeometry")
                            {
                                if (((NAnnotation.PathGeometryInfo)geo).figureList.Count > 0)
                                {
                                    NAnnotation.FigureInfo fInfo = ((NAnnotation.PathGeometryInfo)geo).figureList[((NAnnotation.PathGeometryInfo)geo).figureList.Count - 1];
                                    if (fInfo != null)
                                        fInfo.segmentList.Add(sInfo);
                                }
                            }

                            if (isSaveCmdToText)
                            {
                                sb.Append("  " +
                                    "Point: " + PointLtoString(point) + "\r\n");
                                sb.Append("  " +
                                    "Vertex: " + tmpPt.x.ToString() + ", " + tmpPt.y.ToString() + "\r\n");
                            }
                        }
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfPolyline)
                {
                    #region EmfPolyline;
                    // Bounds, count and 32-bit points come from the helper in one read.
                    emrPOLYLINE poly = BitConverterWithLimitCheck.MsbByteArrayToPOLYLINE(data, 0x0000);

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfPolyline:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "Bounds: " + RectLtoString(poly.Bounds) + "\r\n");
                        sb.Append("  " +
                            "Count:  " + poly.Count.ToString() + "\r\n");
                        for (int z = 0; z < poly.Count; ++z)
                        {
                            sb.Append("  " +
                                "Point" + z.ToString() + ": " + PointLtoString(poly.Points[z]) + "\r\n");
                        }
                    }

                    // A standalone polyline in the current style. EmfFillPath right after it
                    // replaces it with a polygon.
                    NanPolyline anPolyline = new NanPolyline();
                    pCurGraph = anPolyline;

                    SetVcCommonEMF(pCurGraph, isDrawFill, isDrawLine, lineStyle, pLineBrush, dLineThick, startCap, endCap, join, fillStyle, pBackBrush, pForeBrush);

                    // Each point is converted with the transform and mapping state current at this
                    // record.
                    for (int i = 0; i < poly.Count; i++)
                    {
                        XVertex2d tmpPt = LP2DP(poly.Points[i].X, poly.Points[i].Y, euiCurrentMapModeEx, euiWindowExt, euiWindowOrg, euiViewportExt, euiViewportOrg,
                            xx, yx, xy, yy, dx, dy);

                        ((NanPolyline)pCurGraph).AddVertex(tmpPt.x, tmpPt.y, 0);

                        if (isSaveCmdToText)
                        {
                            sb.Append("  " +
                                "Vertex" + i.ToString() + ": " + tmpPt.x.ToString() + ", " + tmpPt.y.ToString() + "\r\n");
                        }
                    }

                    anGroup.AddObj(pCurGraph);
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfPolyline16)
                {
                    #region EmfPolyline16;
                    // Same handling as EmfPolyline, with 16-bit points.
                    emrPOLYLINE16 poly = BitConverterWithLimitCheck.MsbByteArrayToPOLYLINE16(data, 0x0000);

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfPolyline16:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " + "Bounds: " + RectLtoString(poly.Bounds) + "\r\n");
                        sb.Append("  " + "Count:  " + poly.Count.ToString() + "\r\n");
                        for (int z = 0; z < poly.Count; ++z)
                        {
                            sb.Append("  " +
                                "Point" + z.ToString() + ": " + PointStoString(poly.Points[z]) +
                                "\r\n");
                        }
                    }

                    NanPolyline anPolyline = new NanPolyline();
                    pCurGraph = anPolyline;

                    SetVcCommonEMF(pCurGraph, isDrawFill, isDrawLine, lineStyle, pLineBrush, dLineThick, startCap, endCap, join, fillStyle, pBackBrush, pForeBrush);
                    for (int i = 0; i < poly.Count; i++)
                    {
                        XVertex2d tmpPt = LP2DP(poly.Points[i].X, poly.Points[i].Y, euiCurrentMapModeEx, euiWindowExt, euiWindowOrg, euiViewportExt, euiViewportOrg,
                            xx, yx, xy, yy, dx, dy);

                        ((NanPolyline)pCurGraph).AddVertex(tmpPt.x, tmpPt.y, 0.0);

                        if (isSaveCmdToText)
                        {
                            sb.Append("  " +
                                "Vertex" + i.ToString() + ": " + tmpPt.x.ToString() + ", " + tmpPt.y.ToString() + "\r\n");
                        }
                    }

                    anGroup.AddObj(pCurGraph);
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfPolygon)
                {
                    #region EmfPolygon;
                    // The polygon body has the same layout as a polyline, so the polyline reader
                    // is reused.
                    emrPOLYLINE poly = BitConverterWithLimitCheck.MsbByteArrayToPOLYLINE(data, 0x0000);

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfPolygon:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "Bounds: " + RectLtoString(poly.Bounds) + "\r\n");
                        sb.Append("  " +
                            "Count:  " + poly.Count.ToString() + "\r\n");
                        for (int z = 0; z < poly.Count; ++z)
                        {
                            sb.Append("  " +
                                "Point" + z.ToString() + ": " + PointLtoString(poly.Points[z]) + "\r\n");
                        }
                    }

                    NanPolygon anPolygon = new NanPolygon();
                    pCurGraph = anPolygon;

                    SetVcCommonEMF(pCurGraph, isDrawFill, isDrawLine, lineStyle, pLineBrush, dLineThick, startCap, endCap, join, fillStyle, pBackBrush, pForeBrush);

                    for (int i = 0; i < poly.Count; i++)
                    {
                        XVertex2d tmpPt = LP2DP(poly.Points[i].X, poly.Points[i].Y, euiCurrentMapModeEx, euiWindowExt, euiWindowOrg, euiViewportExt, euiViewportOrg,
                            xx, yx, xy, yy, dx, dy);

                        ((NanPolygon)pCurGraph).AddVertex(tmpPt.x, tmpPt.y, 0);

                        if (isSaveCmdToText)
                        {
                            sb.Append("  " +
                                "Vertex" + i.ToString() + ": " + tmpPt.x.ToString() + ", " + tmpPt.y.ToString() + "\r\n");
                        }
                    }

                    anGroup.AddObj(pCurGraph);
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfPolygon16)
                {
                    #region EmfPolygon16;
                    emrPOLYLINE16 poly = BitConverterWithLimitCheck.MsbByteArrayToPOLYLINE16(data, 0x0000);

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfPolygon16:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "Bounds: " + RectLtoString(poly.Bounds) + "\r\n");
                        sb.Append("  " +
                            "Count:  " + poly.Count.ToString() + "\r\n");
                        for (int z = 0; z < poly.Count; ++z)
                        {
                            sb.Append("  " +
                                "Point" + z.ToString() + ": " + PointStoString(poly.Points[z]) + "\r\n");
                        }
                    }

                    NanPolygon anPolygon = new NanPolygon();
                    pCurGraph = anPolygon;

                    SetVcCommonEMF(pCurGraph, isDrawFill, isDrawLine, lineStyle, pLineBrush, dLineThick, startCap, endCap, join, fillStyle, pBackBrush, pForeBrush);
                    for (int i = 0; i < poly.Count; i++)
                    {
                        XVertex2d tmpPt = LP2DP(poly.Points[i].X, poly.Points[i].Y, euiCurrentMapModeEx, euiWindowExt, euiWindowOrg, euiViewportExt, euiViewportOrg,
                            xx, yx, xy, yy, dx, dy);

                        ((NanPolygon)pCurGraph).AddVertex(tmpPt.x, tmpPt.y, 0.0);

                        if (isSaveCmdToText)
                        {
                            sb.Append("  " +
                                "Vertex" + i.ToString() + ": " + tmpPt.x.ToString() + ", " + tmpPt.y.ToString() + "\r\n");
                        }
                    }

                    anGroup.AddObj(pCurGraph);
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfFillPath)
                {
                    #region EmfFillPath;
                    // Acts only when the record right before created a polyline. The group's last
                    // object, which that record added, is replaced by a polygon with the same
                    // vertices and the current style, and the polyline is disposed. After any
                    // other record, the fill only writes the trace.
                    if (pPrevGraph != null && pPrevGraph.Type == NAnnotation.eAnnType.Polyline)
                    {
                        int cNumObj = anGroup.GetNumOfObjs();

                        if (cNumObj > 0)
                        {
                            // Remove previous Polyline
                            anGroup.RemoveAt(cNumObj - 1);

                            // Add new polygon
                            NanPolygon anPolygon = new NanPolygon();
                            pCurGraph = anPolygon;
                            SetVcCommonEMF(pCurGraph, isDrawFill, isDrawLine, lineStyle, pLineBrush, dLineThick, startCap, endCap, join, fillStyle, pBackBrush, pForeBrush);

                            // The vertices are already converted, so they are copied without
                            // another LP2DP pass.
                            int iVertexSize = ((NanPolyline)pPrevGraph).Vertices.Count;
                            for (int i = 0; i < iVertexSize; i++)
                            {
                                XVertex3d line = ((NanPolyline)pPrevGraph).Vertices[i];
                                ((NanPolygon)pCurGraph).AddVertex(line);
                            }

                            // Disposed only after its vertices have been copied into the polygon.
                            pPrevGraph.Dispose();
                            anGroup.AddObj(pCurGraph);
                        }
                    }
                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfFillPath:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        // The bounds are read only for the trace.
                        tagRECTL rect = BitConverterWithLimitCheck.MsbByteArrayToRECTL(data, 0x0000);
                        sb.Append("  " +
                            "Bounds: " + RectLtoString(rect) + "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfEllipse)
                {
                    #region EmfEllipse;
                    // The rectangle bounds the ellipse; it is converted by opposite corners the
                    // same way as EmfRectangle.
                    tagRECTL rect = BitConverterWithLimitCheck.MsbByteArrayToRECTL(data, 0x0000);

                    NanEllipse anEllipse = new NanEllipse();
                    pCurGraph = anEllipse;

                    SetVcCommonEMF(pCurGraph, isDrawFill, isDrawLine, lineStyle, pLineBrush, dLineThick, startCap, endCap, join, fillStyle, pBackBrush, pForeBrush);

                    // (left, bottom) and (right, top) are converted and passed as the two corners
                    // of the annotation.
                    XVertex2d p1 = LP2DP(rect.Left, rect.Bottom, euiCurrentMapModeEx, euiWindowExt, euiWindowOrg, euiViewportExt, euiViewportOrg, xx, yx, xy, yy, dx, dy);
                    XVertex2d p2 = LP2DP(rect.Right, rect.Top, euiCurrentMapModeEx, euiWindowExt, euiWindowOrg, euiViewportExt, euiViewportOrg, xx, yx, xy, yy, dx, dy);
                    ((NanEllipse)pCurGraph).Set(p1.x, p1.y, 0.0, p2.x, p2.y, 0.0);

                    anGroup.AddObj(pCurGraph);

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfEllipse:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "Bounds: " + RectLtoString(rect) + "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfPolyBezier)
                {
                    #region EmfPolyBezier;
                    // Bounds, count and 32-bit points come from the polyline reader.
                    emrPOLYLINE poly = BitConverterWithLimitCheck.MsbByteArrayToPOLYLINE(data, 0x0000);

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfPolyBezier:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "Bounds: " + RectLtoString(poly.Bounds) + "\r\n");
                        sb.Append("  " +
                            "Count:  " + poly.Count.ToString() + "\r\n");
                        for (int z = 0; z < poly.Count; ++z)
                        {
                            sb.Append("  " +
                                "Point" + z.ToString() + ": " + PointLtoString(poly.Points[z]) + "\r\n");
                        }
                    }

                    //PreEmr가 EmfBeginPath가 아닌 경우에만 PathGeometryInfo을 생성한다.
                    if (rec_idx > 1)
                    {
                        // Unless the record just before is EmfBeginPath, the curve gets its own
                        // new path, with the fill rule taken from the current fill mode. Right
                        // after EmfBeginPath, the curve joins the path that record created. At
                        // index 0 or 1 no path is created, and the curve joins whatever path is
                        // last in the group, if any.
                        if (rawRecords[rec_idx - 1].recordType != EmfPlusRecordType.EmfBeginPath)
                        {
                            //Path type 생성
                            NanPath anPath = new NanPath();
                            pCurGraph = anPath;
                            SetVcCommonEMF(pCurGraph, isDrawFill, isDrawLine, lineStyle, pLineBrush, dLineThick, startCap, endCap, join, fillStyle, pBackBrush, pForeBrush);

                            //Path type 생성시 geo 정보도 같이 생성한다.
                            NAnnotation.PathGeometryInfo geo = new PathGeometryInfo("PathGeometry");

                            // ALTERNATE maps to EvenOdd; every other fill-mode value maps to
                            // Nonzero.
                            if (fillMode == PolygonFillMode.ALTERNATE)
                            {
                                geo.fillRule = FillRule.EvenOdd;
                            }
                            else
                            {
                                geo.fillRule = FillRule.Nonzero;
                            }

                            ((NanPath)pCurGraph).GeometryInfo = geo;
                            anGroup.AddObj(pCurGraph);
                        }
                    }
                    // The curve becomes a new figure: the first point is its start and the rest
                    // form one PolyBezierSegment. Four points give a start plus one cubic of three
                    // points; seven points give a start plus two cubics.
                    int cNumObj = anGroup.GetNumOfObjs();
                    if (cNumObj > 0)
                    {
                        //Path 일 경우만 한다.Path type으로 형변환
                        NAnnotation.NanObj p = anGroup.GetObjAt(cNumObj - 1);
                        if (p != null && p.Type == NAnnotation.eAnnType.Path)
                        {
                            NAnnotation.BaseGeometryInfo geo = ((NAnnotation.NanPath)p).GeometryInfo;

                            if (geo != null)
                            {
                                if (geo.Type == "PathGeometry")
                                {
                                    NAnnotation.PathGeometryInfo geoPath = geo as PathGeometryInfo;
                                    FigureInfo fInfo = new FigureInfo();
                                    SegmentInfo sInfo = new SegmentInfo();
                                    sInfo.Type = "PolyBezierSegment";

                                    for (int i = 0; i < poly.Count; i++)
                                    {
                                        XVertex2d tmpPt = LP2DP(poly.Points[i].X, poly.Points[i].Y, euiCurrentMapModeEx, euiWindowExt, euiWindowOrg, euiViewportExt, euiViewportOrg,
                                            xx, yx, xy, yy, dx, dy);
                                        if (i == 0)
                                        {
                                            fInfo.StartPoint = new XVertex3d(tmpPt.x, tmpPt.y, 0.0);
                                        }
                                        else
                                        {
                                            //addvertex to sgementinfo list
                                            sInfo.Points.Add(new XVertex3d(tmpPt.x, tmpPt.y, 0.0));
                                        }
                                        if (isSaveCmdToText)
                                        {
                                            sb.Append("  " +
                                                "Vertex: " + tmpPt.x.ToString() + ", " + tmpPt.y.ToString() + "\r\n");
                                        }
                                    }
                                    fInfo.segmentList.Add(sInfo);
                                    geoPath.figureList.Add(fInfo);
                                }
                            }
                        }
                    }


                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfPolyBezier16)
                {
                    #region EmfPolyBezier16;
                    // Same path rules as EmfPolyBezier, with 16-bit points.
                    emrPOLYLINE16 poly = BitConverterWithLimitCheck.MsbByteArrayToPOLYLINE16(data, 0x0000);

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfPolyBezier16:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "Bounds: " + RectLtoString(poly.Bounds) + "\r\n");
                        sb.Append("  " +
                            "Count:  " + poly.Count.ToString() + "\r\n");
                        for (int z = 0; z < poly.Count; ++z)
                        {
                            sb.Append("  " +
                                "Point" + z.ToString() + ": " + PointStoString(poly.Points[z]) + "\r\n");
                        }
                    }

                    //PreEmr가 EmfBeginPath가 아닌 경우에만 PathGeometryInfo을 생성한다.
                    if (rec_idx > 1)
                    {
                        if (rawRecords[rec_idx - 1].recordType != EmfPlusRecordType.EmfBeginPath)
                        {
                            //Path type 생성
                            NanPath anPath = new NanPath();
                            pCurGraph = anPath;
                            SetVcCommonEMF(pCurGraph, isDrawFill, isDrawLine, lineStyle, pLineBrush, dLineThick, startCap, endCap, join, fillStyle, pBackBrush, pForeBrush);

                            //Path type 생성시 geo 정보도 같이 생성한다.
                            NAnnotation.PathGeometryInfo geo = new PathGeometryInfo("PathGeometry");

                            if (fillMode == PolygonFillMode.ALTERNATE)
                            {
                                geo.fillRule = FillRule.EvenOdd;
                            }
                            else
                            {
                                geo.fillRule = FillRule.Nonzero;
                            }

                            ((NanPath)pCurGraph).GeometryInfo = geo;
                            anGroup.AddObj(pCurGraph);
                        }
                    }

                    int cNumObj = anGroup.GetNumOfObjs();
                    if (cNumObj > 0)
                    {
                        //Path 일 경우만 한다.Path type으로 형변환
                        NAnnotation.NanObj p = anGroup.GetObjAt(cNumObj - 1);
                        if (p != null && p.Type == NAnnotation.eAnnType.Path)
                        {
                            NAnnotation.BaseGeometryInfo geo = ((NAnnotation.NanPath)p).GeometryInfo;

                            if (geo != null)
                            {
                                if (geo.Type == "PathGeometry")
                                {
                                    NAnnotation.PathGeometryInfo geoPath = geo as PathGeometryInfo;
                                    FigureInfo fInfo = new FigureInfo();
                                    SegmentInfo sInfo = new SegmentInfo();
                                    sInfo.Type = "PolyBezierSegment";

                                    for (int i = 0; i < poly.Count; i++)
                                    {
                                        XVertex2d tmpPt = LP2DP(poly.Points[i].X, poly.Points[i].Y, euiCurrentMapModeEx, euiWindowExt, euiWindowOrg, euiViewportExt, euiViewportOrg,
                                            xx, yx, xy, yy, dx, dy);
                                        if (i == 0)
                                        {
                                            fInfo.StartPoint = new XVertex3d(tmpPt.x, tmpPt.y, 0.0);
                                        }
                                        else
                                        {
                                            //addvertex to sgementinfo list
                                            sInfo.Points.Add(new XVertex3d(tmpPt.x, tmpPt.y, 0.0));
                                        }
                                        if (isSaveCmdToText)
                                        {
                                            sb.Append("  " +
                                                "Vertex: " + tmpPt.x.ToString() + ", " + tmpPt.y.ToString() + "\r\n");
                                        }
                                    }
                                    fInfo.segmentList.Add(sInfo);
                                    geoPath.figureList.Add(fInfo);
                                }
                            }
                        }
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfRectangle)
                {
                    #region EmfRectangle;
                    // Converted by opposite corners, (left, bottom) and (right, top), like the
                    // ellipse and arc records.
                    tagRECTL rect = BitConverterWithLimitCheck.MsbByteArrayToRECTL(data, 0x0000);

                    NanRectangle anRectangle = new NanRectangle();
                    pCurGraph = anRectangle;

                    SetVcCommonEMF(pCurGraph, isDrawFill, isDrawLine, lineStyle, pLineBrush, dLineThick, startCap, endCap, join, fillStyle, pBackBrush, pForeBrush);

                    XVertex2d p1 = LP2DP(rect.Left, rect.Bottom, euiCurrentMapModeEx, euiWindowExt, euiWindowOrg, euiViewportExt, euiViewportOrg, xx, yx, xy, yy, dx, dy);
                    XVertex2d p2 = LP2DP(rect.Right, rect.Top, euiCurrentMapModeEx, euiWindowExt, euiWindowOrg, euiViewportExt, euiViewportOrg, xx, yx, xy, yy, dx, dy);
                    ((NanRectangle)pCurGraph).Set(p1.x, p1.y, 0.0, p2.x, p2.y, 0.0);

                    anGroup.AddObj(pCurGraph);


                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfRectangle:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "Bounds: " + RectLtoString(rect) + "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfPolyPolygon)
                {
                    #region EmfPolyPolygon;
                    // Every sub-polygon becomes its own NanPolygon in the current style. They are
                    // not combined, so inner rings are not cut out as holes.
                    emrPOLYPOLYLINE poly = BitConverterWithLimitCheck.MsbByteArrayToPOLYPOLYLINE(data, 0x0000);

                    long cCount2 = poly.nPolys;
                    long cCount3 = poly.cptl;

                    int i, j, k;

                    // j is the index in the shared point array where polygon i starts, and it
                    // advances by k, the number of points actually taken. Counts [4, 3] with 7
                    // points give points 0 to 3, then 4 to 6. The j + k < cCount3 test stops a
                    // polygon that claims more points than remain.
                    for (i = 0, j = 0, k = 0; i < cCount2; i++, j += k)
                    {
                        NanPolygon anPolygon = new NanPolygon();
                        pCurGraph = anPolygon;

                        SetVcCommonEMF(pCurGraph, isDrawFill, isDrawLine, lineStyle, pLineBrush, dLineThick, startCap, endCap, join, fillStyle, pBackBrush, pForeBrush);

                        long cCount1 = poly.aPolyCounts[i];

                        for (k = 0; k < cCount1 && (j + k < cCount3); k++)
                        {
                            XVertex2d p1 = LP2DP(poly.aptl[j + k].X, poly.aptl[j + k].Y, euiCurrentMapModeEx, euiWindowExt, euiWindowOrg, euiViewportExt, euiViewportOrg,
                                xx, yx, xy, yy, dx, dy);
                            ((NanPolygon)pCurGraph).AddVertex(p1.x, p1.y, 0);
                        }

                        anGroup.AddObj(pCurGraph);
                    }


                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfPolyPolygon:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "Bounds: " + RectLtoString(poly.Bounds) + "\r\n");
                        sb.Append("  " +
                            "Poly Count:  " + cCount2.ToString() + "\r\n");
                        sb.Append("  " +
                            "Point Count:  " + cCount3.ToString() + "\r\n");

                        // The trace walks the same partition again to list raw and converted
                        // points.
                        for (i = 0, j = 0, k = 0; i < cCount2; i++, j += k)
                        {
                            sb.Append("  " +
                                "Polygon" + i.ToString() + "\r\n");

                            long cCount1 = poly.aPolyCounts[i];

                            for (k = 0; k < cCount1 && (j + k < cCount3); k++)
                            {
                                XVertex2d p1 = LP2DP(poly.aptl[j + k].X, poly.aptl[j + k].Y, euiCurrentMapModeEx, euiWindowExt, euiWindowOrg, euiViewportExt, euiViewportOrg,
                                    xx, yx, xy, yy, dx, dy);
                                sb.Append("    " +
                                    "Point" + k.ToString() + ": " + PointLtoString(poly.aptl[j + k]) + "\r\n");
                                sb.Append("    " +
                                    "Vertex" + k.ToString() + ": " + p1.x.ToString() + ", " + p1.y.ToString() + "\r\n");
                            }
                        }
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfPolyPolygon16)
                {
                    #region EmfPolyPolygon16;
                    // Same as EmfPolyPolygon, with 16-bit points.
                    emrPOLYPOLYLINE16 poly = BitConverterWithLimitCheck.MsbByteArrayToPOLYPOLYLINE16(data, 0x0000);

                    long cCount2 = poly.nPolys;
                    long cCount3 = poly.cpts;

                    int i, j, k;

                    for (i = 0, j = 0, k = 0; i < cCount2; i++, j += k)
                    {
                        NanPolygon anPolygon = new NanPolygon();
                        pCurGraph = anPolygon;

                        SetVcCommonEMF(pCurGraph, isDrawFill, isDrawLine, lineStyle, pLineBrush, dLineThick, startCap, endCap, join, fillStyle, pBackBrush, pForeBrush);

                        long cCount1 = poly.aPolyCounts[i];

                        for (k = 0; k < cCount1 && (j + k < cCount3); k++)
                        {
                            XVertex2d p1 = LP2DP(poly.apts[j + k].X, poly.apts[j + k].Y, euiCurrentMapModeEx, euiWindowExt, euiWindowOrg, euiViewportExt, euiViewportOrg,
                                xx, yx, xy, yy, dx, dy);
                            ((NanPolygon)pCurGraph).AddVertex(p1.x, p1.y, 0);
                        }

                        anGroup.AddObj(pCurGraph);
                    }
                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfPolyPolygon16:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                        ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "Bounds: " + RectLtoString(poly.Bounds) + "\r\n");
                        sb.Append("  " +
                            "Poly Count:  " + cCount2.ToString() + "\r\n");
                        sb.Append("  " +
                            "Point Count:  " + cCount3.ToString() + "\r\n");

                        for (i = 0, j = 0, k = 0; i < cCount2; i++, j += k)
                        {
                            sb.Append("  " +
                                "Polygon" + i.ToString() + "\r\n");

                            long cCount1 = poly.aPolyCounts[i];

                            for (k = 0; k < cCount1 && (j + k < cCount3); k++)
                            {
                                XVertex2d p1 = LP2DP(poly.apts[j + k].X, poly.apts[j + k].Y, euiCurrentMapModeEx, euiWindowExt, euiWindowOrg, euiViewportExt, euiViewportOrg,
                                    xx, yx, xy, yy, dx, dy);
                                sb.Append("    " +
                                    "Point" + k.ToString() + ": " + PointStoString(poly.apts[j + k]) + "\r\n");
                                sb.Append("    " +
                                    "Vertex" + k.ToString() + ": " + p1.x.ToString() + ", " + p1.y.ToString() + "\r\n");
                            }
                        }
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfExtTextOutA || fnrecType == EmfPlusRecordType.EmfExtTextOutW)
                {
                    #region EmfExtTextOutW;
                    // The fixed fields are read at offsets counted from the start of the body.
                    emrEXTTEXTOUTW textOut = new emrEXTTEXTOUTW();
                    textOut.Bounds = BitConverterWithLimitCheck.MsbByteArrayToRECTL(data, 0x0000);
                    textOut.GraphicsMode = BitConverterWithLimitCheck.ToUInt32(data, 0x0010);
                    textOut.ExScale = BitConverterWithLimitCheck.ToSingle(data, 0x0014);
                    textOut.EyScale = BitConverterWithLimitCheck.ToSingle(data, 0x0018);
                    textOut.Text.Reference = BitConverterWithLimitCheck.MsbByteArrayToPOINTL(data, 0x001C);
                    textOut.Text.CharsN = BitConverterWithLimitCheck.ToUInt32(data, 0x0024);
                    textOut.Text.StringOff = BitConverterWithLimitCheck.ToUInt32(data, 0x0028);
                    textOut.Text.Options = BitConverterWithLimitCheck.ToUInt32(data, 0x002C);
                    textOut.Text.ClipBounds = BitConverterWithLimitCheck.MsbByteArrayToRECTL(data, 0x0030);
                    textOut.Text.DxOff = BitConverterWithLimitCheck.ToUInt32(data, 0x0040);

                    // ANSI records store one byte per character, wide records two.
                    int charBytes = (fnrecType == EmfPlusRecordType.EmfExtTextOutA) ? 1 : 2;
                    // StringOff counts from the record start, header included, so the text begins
                    // at data[StringOff − 8]. The offset must be at least 0x4C, and the text must
                    // end inside data; otherwise the whole import returns false. For example,
                    // StringOff 0x4C with 5 wide characters uses data bytes 0x44 to 0x4D, so data
                    // must be at least 0x4E long.
                    if (textOut.Text.StringOff < 0x0044 + 0x0008 ||
                        (long)textOut.Text.StringOff - 8 + (long)textOut.Text.CharsN * charBytes > data.Length)
                    {
                        strError = "not supported."; return false;
                    }

                    uint dataCNT = 0;
                    // The check above keeps StringOff at 0x4C or more, so this unsigned difference
                    // can't wrap. StringOff 0x4C gives 0 and 0x50 gives 2 UTF-16 units between the
                    // fixed fields and the text.
                    dataCNT = (textOut.Text.StringOff - 0x0044 - 0x0008) / 2;

                    textOut.Text.UnusedChars = new char[dataCNT];

                    for (int i = 0; i < dataCNT; i++)
                    {
                        textOut.Text.UnusedChars[i] = BitConverter.ToChar(data, 0x0044 + (i * 2));
                    }

                    textOut.Text.Chars = new char[textOut.Text.CharsN];

                    // Wide text is read one UTF-16 code unit at a time; for ANSI records the loop
                    // body never runs.
                    for (int i = 0; charBytes == 2 && i < textOut.Text.CharsN; i++)
                    {
                        textOut.Text.Chars[i] = BitConverter.ToChar(data, (int)textOut.Text.StringOff - 8 + (i * 2));
                    }
                    // ANSI text is decoded with Encoding.Default, which replaces the array, and
                    // the character count can differ from CharsN.
                    if (charBytes == 1)
                        textOut.Text.Chars = Encoding.Default.GetString(data, (int)textOut.Text.StringOff - 8, (int)textOut.Text.CharsN).ToCharArray();

                    NAnnotation.NanFigureText pText = null;

                    GraphicsMode gm = (GraphicsMode)textOut.GraphicsMode;

                    // A rectangle-type text figure. Its outline is forced off in the
                    // SetVcCommonEMF call below, while fill follows the current brush.
                    pText = new NAnnotation.NanFigureText(NAnnotation.eFigureTextType.Rect);

                    pCurGraph = pText;
                    SetVcCommonEMF(pCurGraph, isDrawFill, false, lineStyle, pLineBrush, dLineThick, startCap, endCap, join, fillStyle, pBackBrush, pForeBrush);

                    String toptr = new String(textOut.Text.Chars);
                    // Zero padding and a line height of 1 keep the box close to the measured text;
                    // the correction further down still adds the document's page padding.
                    pText.NPadding = new Thickness(0, 0, 0, 0);
                    pText.NLineHeight = 1.0;
                    pText.RtbTextBox.Padding = new Thickness(0, 0, 0, 0);
                    pText.RtbTextBox.Document.LineHeight = 1.0;
                    pText.IsAutoSize = true;
                    pText.SetText(toptr);



                    double tx = textOut.Text.Reference.X;
                    double ty = textOut.Text.Reference.Y;
                    // The size set by SetTextStyleEMF, in logical units, not scaled by the map
                    // mode.
                    double sh = fontSize;

                    // GraphicsMode == 1 : Same logical size regardless of resolution
                    if (gm == GraphicsMode.GM_COMPATIBLE)
                    {
                        PropertyInfo propInfo = typeof(SystemParameters).GetProperty("DpiX",
                         BindingFlags.NonPublic | BindingFlags.Static);

                        PropertyInfo propInfo2 = typeof(SystemParameters).GetProperty("Dpi",
                            BindingFlags.NonPublic | BindingFlags.Static);

                        int DpiX = (int)propInfo.GetValue(null, null);
                        int DpiY = (int)propInfo2.GetValue(null, null);

                        // In compatible mode, the position is the raw reference point, with no
                        // world transform.
                        tx = textOut.Text.Reference.X;
                        ty = textOut.Text.Reference.Y;

                        double bw = textOut.Bounds.Left * textOut.ExScale * 0.001 / 2.54;
                        double ow = textOut.Bounds.Right * textOut.ExScale * 0.001 / 2.54;
                        double bh = textOut.Bounds.Top * textOut.EyScale * 0.001 / 2.54;
                        double oh = textOut.Bounds.Bottom * textOut.EyScale * 0.001 / 2.54;
                    }
                    else
                    {
                        // In advanced mode, the world matrix is applied to the reference point in
                        // LP2DP's row-vector order. No map-mode scaling or origins are applied,
                        // and y is flipped only later, in pText.Set.
                        tx = (textOut.Text.Reference.X * xx) + (textOut.Text.Reference.Y * yx) + dx;
                        ty = (textOut.Text.Reference.X * xy) + (textOut.Text.Reference.Y * yy) + dy;
                    }

                    //Reference point(Top-Left) 기준으로 그린다.
                    pText.SetSelectionFontFamily(fontFamily);

                    pText.SetSelectionFontSize(sh, sh, 1);
                    pText.SetSelectionFontSolidColor(((SolidColorBrush)pTextBrush).Color);

                    pText.SetBoldAll(isBold);
                    pText.SetItalicAll(isItalic);
                    pText.SetUnderlineAll(isUnderline);
                    pText.SetStrikethroughAll(isStrikethrough);
                    pText.SetTextColor(((SolidColorBrush)pTextBrush).Color);

                    // f_text supplies the width, height and baseline used for placement.
                    // f_offset_text measures "a" at size sh, and half its width pads right and
                    // center alignment.
                    FormattedText f_text = pText.GetFormattedText("", -1);
                    FormattedText f_offset_text = pText.GetFormattedText("a", sh);

                    // Default placement puts the reference point at the box's top-left corner.
                    double left = tx;
                    double right = tx + f_text.Width;
                    double top = ty;
                    double bottom = ty + f_text.Height;

                    //DxfText처럼 TextAlignment도 추가한다..
                    if (hAlign == TextAlignment.TA_RIGHT)
                    {
                        // With tx 100, text width 40 and "a" width 6, right alignment spans 57 to
                        // 103 and center alignment 77 to 123.
                        left = tx - f_text.Width - (f_offset_text.Width / 2);
                        right = tx + (f_offset_text.Width / 2);
                    }
                    else if (hAlign == TextAlignment.TA_CENTER)
                    {
                        left = tx - (f_text.Width / 2) - (f_offset_text.Width / 2);
                        right = tx + (f_text.Width / 2) + (f_offset_text.Width / 2);
                    }

                    if (vAlign == TextAlignment.TA_BOTTOM)
                    {
                        // Bottom alignment puts the reference point on the box's lower edge.
                        top = ty - f_text.Height;
                        bottom = ty;
                    }
                    else if (vAlign == TextAlignment.TA_BASELINE)
                    {
                        // Baseline alignment puts the reference point on the baseline: the box
                        // starts one baseline height above it and extends a full text height below
                        // it.
                        top = ty - f_text.Baseline;
                        bottom = ty + f_text.Height;
                    }

                    //그리기 offset 보정
                    left = left - pText.RtbTextBox.Padding.Left - pText.RtbTextBox.Document.PagePadding.Left - 1;
                    // Each side is pushed out by the RichTextBox padding, zero here, plus the
                    // document's page padding and one more unit.
                    right = right + pText.RtbTextBox.Padding.Right + pText.RtbTextBox.Document.PagePadding.Right + 1;
                    top = top - pText.RtbTextBox.Padding.Top - pText.RtbTextBox.Document.PagePadding.Top - 1;
                    bottom = bottom + pText.RtbTextBox.Padding.Bottom + pText.RtbTextBox.Document.PagePadding.Bottom + 1;

                    // Both y values are negated to match the flipped axis of the converted
                    // geometry: top 10 and bottom 30 become −10 and −30.
                    pText.Set(left, top * -1, 0.0, right, bottom * -1, 0.0);

                    // The text is centered inside the widened box whatever the EMF alignment was,
                    // since the alignment has already moved the box itself.
                    pText.SetSelectionHAlignment(System.Windows.TextAlignment.Center);

                    anGroup.AddObj(pCurGraph);

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfExtTextOutW:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "Bounds: " + RectLtoString(textOut.Bounds) + "\r\n");
                        sb.Append("  " +
                            "GraphicsMode: " + gm.ToString() + "\r\n");
                        sb.Append("  " +
                            "Scale: " + "Ex=" + textOut.ExScale.ToString() + ", Ey=" + textOut.EyScale.ToString() + "\r\n");
                        sb.Append("  " +
                            "Reference: " + PointLtoString(textOut.Text.Reference) + "\r\n");
                        sb.Append("  " +
                            "ClipBounds: " + RectLtoString(textOut.Text.ClipBounds) + "\r\n");
                        sb.Append("  " +
                            "Text: " + "'" + new String(textOut.Text.Chars) + "'" + "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfBitBlt)
                {
                    #region EmfBitBlt;

                    // Pixel data are reread from the file, starting a fixed 0xBC bytes past the
                    // record's header position, rather than taken from data.
                    using (FileStream strFile = System.IO.File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (BinaryReader binary = new BinaryReader(strFile))
                        {
                            // Each rejection uses continue. This skips the rest of the record, its
                            // trace line included, and goes to the next record; the using blocks
                            // still close the file.
                            if (strFile.Length <= curRecord.filePos + 0xBC)
                            {
                                continue;
                            }

                            strFile.Position = curRecord.filePos + 0xBC;
                            // A header is accepted only when its size field equals the marshalled
                            // struct size.
                            int tagBitmapSize = Marshal.SizeOf(typeof(tagBITMAPINFOHEADER));
                            byte[] tagBitmapByte = binary.ReadBytes(tagBitmapSize);
                            tagBITMAPINFOHEADER tagBitmap = BitConverterWithLimitCheck.MsbByteArrayToBITMAPINFOHEADER(tagBitmapByte, 0x0000);

                            if (tagBitmap.Size != tagBitmapSize)
                            {
                                continue;
                            }

                            // The record is skipped for a non-positive size, more than 32 bits per
                            // pixel, or a width whose 3-byte rows would exceed 0x0160 bytes, that
                            // is more than 117 pixels. It is also skipped when the file holds
                            // fewer bytes than all padded rows need.
                            if (tagBitmap.Width <= 0 || tagBitmap.Height <= 0 || tagBitmap.BitCount > 32 ||
                                (long)tagBitmap.Width * 3 > 0x0160 ||
                                strFile.Length - strFile.Position < (long)CalcDIBWidthBytes(tagBitmap.Width, tagBitmap.BitCount) * tagBitmap.Height)
                            {
                                continue;
                            }

                            // Destination x and y sit at 0x10 and 0x14, width and height at 0x18
                            // and 0x1C; each end corner is origin plus extent.
                            double startX = BitConverterWithLimitCheck.ToInt32(data, 0x0010);
                            double endX = startX + BitConverterWithLimitCheck.ToInt32(data, 0x0018);
                            double startY = BitConverterWithLimitCheck.ToInt32(data, 0x0014);
                            double endY = startY + BitConverterWithLimitCheck.ToInt32(data, 0x001C);

                            // The padded row length. Depths below 24 bits give fewer bytes than
                            // width × 3, so such records are skipped: 16 bpp at width 10 gives 20
                            // bytes against 30 needed.
                            int biWadthBytes = CalcDIBWidthBytes(tagBitmap.Width, tagBitmap.BitCount);
                            if (tagBitmap.Width * 3 > biWadthBytes)
                            {
                                continue;
                            }
                            byte[] byteBmp = new byte[biWadthBytes * tagBitmap.Height];

                            for (int i = 0; i < tagBitmap.Height; i++)
                            {
                                // DIB rows are stored bottom-up, so file row i goes to buffer row
                                // height − 1 − i and the buffer runs top-down; with height 3, file
                                // row 0 lands in buffer row 2. Only width × 3 bytes of each row
                                // are copied, and the padding bytes stay zero.
                                Buffer.BlockCopy(binary.ReadBytes(biWadthBytes), 0, byteBmp, ((tagBitmap.Height - 1 - i) * biWadthBytes), (tagBitmap.Width * 3));
                            }

                            // The image passes through a file in an EMF subfolder of the temp
                            // path, created on first use, and NanBitmap loads it from there by
                            // name.
                            string strTempFolder = Path.Combine(Xfn.GetTempPathA(), "EMF");
                            DirectoryInfo dirCheck = new DirectoryInfo(strTempFolder);

                            if (!dirCheck.Exists)
                                dirCheck.Create();

                            // The file name is the current time formatted to the second.
                            string fileBitmap = Path.Combine(strTempFolder, System.DateTime.Now.ToString("yyyyMMddhhmmss") + ".bmp");
                            PixelFormat format = this.GetPixelFormat(tagBitmap.BitCount);

                            try
                            {
                                Bitmap bmpFile = new Bitmap(tagBitmap.Width, tagBitmap.Height, format);

                                // The copy below moves the smaller of the buffer length and stride
                                // × height.
                                System.Drawing.Imaging.BitmapData bmpData = bmpFile.LockBits(new System.Drawing.Rectangle(0, 0, bmpFile.Width, bmpFile.Height),
                                     System.Drawing.Imaging.ImageLockMode.WriteOnly, bmpFile.PixelFormat);

                                // Copy the RGB values back to the bitmap
                                System.Runtime.InteropServices.Marshal.Copy(byteBmp, 0, bmpData.Scan0, Math.Min(byteBmp.Length, Math.Abs(bmpData.Stride) * bmpData.Height));

                                // Unlock the bits.
                                bmpFile.UnlockBits(bmpData);

                                bmpFile.Save(fileBitmap);
                            }
                            catch (Exception)
                            {
                                // Any failure while building or saving the bitmap skips the
                                // record.
                                continue;
                            }

                            // The image object gets the common style like any shape, then its
                            // position from the two converted destination corners.
                            pCurGraph = new NAnnotation.NanBitmap();
                            SetVcCommonEMF(pCurGraph, isDrawFill, isDrawLine, lineStyle, pLineBrush, dLineThick, startCap, endCap, join, fillStyle, pBackBrush, pForeBrush);

                            XVertex2d p1 = LP2DP(startX, startY, euiCurrentMapModeEx, euiWindowExt, euiWindowOrg, euiViewportExt, euiViewportOrg, xx, yx, xy, yy, dx, dy);
                            XVertex2d p2 = LP2DP(endX, endY, euiCurrentMapModeEx, euiWindowExt, euiWindowOrg, euiViewportExt, euiViewportOrg, xx, yx, xy, yy, dx, dy);

                            ((NanBitmap)pCurGraph).SetPosition(p1.x, p1.y, p2.x, p2.y);

                            // The load error text is not checked afterwards; the object is added
                            // either way.
                            string str_error = "";
                            ((NanBitmap)pCurGraph).SetImage(fileBitmap, ref str_error);

                            anGroup.AddObj(pCurGraph);
                        }
                    }


                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-[EmfBitBlt]:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfPolyBezierTo16)
                {
                    #region EmfPolyBezierTo16;
                    // Bounds, count and 16-bit points come from the 16-bit polyline reader.
                    emrPOLYLINE16 poly = BitConverterWithLimitCheck.MsbByteArrayToPOLYLINE16(data, 0x0000);

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfPolyBezierTo16:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "Bounds: " + RectLtoString(poly.Bounds) + "\r\n");
                        sb.Append("  " +
                            "Count:  " + poly.Count.ToString() + "\r\n");
                        for (int z = 0; z < poly.Count; ++z)
                        {
                            sb.Append("  " +
                                "Point" + z.ToString() + ": " + PointStoString(poly.Points[z]) + "\r\n");
                        }
                    }

                    // All points, with no start point of their own, go as one PolyBezierSegment
                    // into the last figure of the group's last path. The figure's start or
                    // previous segment supplies the curve's first point. Outside a path, or in a
                    // path without figures, nothing is added.
                    int cNumObj = anGroup.GetNumOfObjs();
                    if (cNumObj > 0)
                    {
                        //Path 일 경우만 한다.Path type으로 형변환
                        NAnnotation.NanObj p = anGroup.GetObjAt(cNumObj - 1);
                        if (p != null && p.Type == NAnnotation.eAnnType.Path)
                        {
                            NAnnotation.SegmentInfo sInfo = new SegmentInfo();
                            sInfo.Type = "PolyBezierSegment";

                            for (int i = 0; i < poly.Count; i++)
                            {
                                XVertex2d tmpPt = LP2DP(poly.Points[i].X, poly.Points[i].Y, euiCurrentMapModeEx, euiWindowExt, euiWindowOrg, euiViewportExt, euiViewportOrg,
                                    xx, yx, xy, yy, dx, dy);
                                {
                                    //addvertex to sgementinfo list
                                    sInfo.Points.Add(new XVertex3d(tmpPt.x, tmpPt.y, 0.0));
                                }
                                if (isSaveCmdToText)
                                {
                                    sb.Append("  " +
                                        "Vertex: " + tmpPt.x.ToString() + ", " + tmpPt.y.ToString() + "\r\n");
                                }
                            }

                            //Path type으로 형변환
                            NAnnotation.BaseGeometryInfo geo = ((NAnnotation.NanPath)p).GeometryInfo;
                            if (geo != null)
                            {
                                if (geo.Type == "PathGeometry")
                                {
                                    if (((NAnnotation.PathGeometryInfo)geo).figureList.Count > 0)
                                    {
                                        NAnnotation.FigureInfo fInfo = ((NAnnotation.PathGeometryInfo)geo).figureList[((NAnnotation.PathGeometryInfo)geo).figureList.Count - 1];
                                        if (fInfo != null)
                                            fInfo.segmentList.Add(sInfo);
                                    }
                                }
                            }

                        }
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfPolylineTo16)
                {
                    #region EmfPolylineTo16;
                    emrPOLYLINE16 poly = BitConverterWithLimitCheck.MsbByteArrayToPOLYLINE16(data, 0x0000);

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfPolylineTo16:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "Bounds: " + RectLtoString(poly.Bounds) + "\r\n");
                        sb.Append("  " +
                            "Count:  " + poly.Count.ToString() + "\r\n");
                        for (int z = 0; z < poly.Count; ++z)
                        {
                            sb.Append("  " +
                                "Point" + z.ToString() + ": " + PointStoString(poly.Points[z]) + "\r\n");
                        }
                    }

                    // Same rules as the bezier-to record above, but the points form one
                    // PolyLineSegment.
                    int cNumObj = anGroup.GetNumOfObjs();
                    if (cNumObj > 0)
                    {
                        //Path 일 경우만 한다.Path type으로 형변환
                        NAnnotation.NanObj p = anGroup.GetObjAt(cNumObj - 1);
                        if (p != null && p.Type == NAnnotation.eAnnType.Path)
                        {
                            NAnnotation.SegmentInfo sInfo = new SegmentInfo();
                            sInfo.Type = "PolyLineSegment";

                            for (int i = 0; i < poly.Count; i++)
                            {
                                XVertex2d tmpPt = LP2DP(poly.Points[i].X, poly.Points[i].Y, euiCurrentMapModeEx, euiWindowExt, euiWindowOrg, euiViewportExt, euiViewportOrg,
                                    xx, yx, xy, yy, dx, dy);
                                //path일때
                                {
                                    //addvertex to sgementinfo list
                                    sInfo.Points.Add(new XVertex3d(tmpPt.x, tmpPt.y, 0.0));
                                }
                                if (isSaveCmdToText)
                                {
                                    sb.Append("  " +
                                        "Vertex: " + tmpPt.x.ToString() + ", " + tmpPt.y.ToString() + "\r\n");
                                }
                            }

                            //Path type으로 형변환
                            NAnnotation.BaseGeometryInfo geo = ((NAnnotation.NanPath)p).GeometryInfo;
                            if (geo != null)
                            {
                                if (geo.Type == "PathGeometry")
                                {
                                    if (((NAnnotation.PathGeometryInfo)geo).figureList.Count > 0)
                                    {
                                        NAnnotation.FigureInfo fInfo = ((NAnnotation.PathGeometryInfo)geo).figureList[((NAnnotation.PathGeometryInfo)geo).figureList.Count - 1];
                                        if (fInfo != null)
                                            fInfo.segmentList.Add(sInfo);
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfBeginPath)
                {
                    #region EmfBeginPath;
                    // Add new Path
                    NanPath anPath = new NanPath();
                    // Every begin-path adds a fresh path with no figures. Moves and segment
                    // records fill it while it stays the group's last object. The style is the
                    // state at this record, and stroke or stroke-and-fill records may restyle it
                    // later. The fill rule is fixed here from the current fill mode.
                    pCurGraph = anPath;
                    SetVcCommonEMF(pCurGraph, isDrawFill, isDrawLine, lineStyle, pLineBrush, dLineThick, startCap, endCap, join, fillStyle, pBackBrush, pForeBrush);

                    PathGeometryInfo geo = new NAnnotation.PathGeometryInfo("PathGeometry");

                    if (fillMode == PolygonFillMode.ALTERNATE)
                    {
                        geo.fillRule = FillRule.EvenOdd;
                    }
                    else
                    {
                        geo.fillRule = FillRule.Nonzero;
                    }

                    ((NanPath)pCurGraph).GeometryInfo = geo;
                    anGroup.AddObj(pCurGraph);

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfBeginPath:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                    }


                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfEndPath)
                {
                    #region EmfEndPath;
                    // Ending a path changes nothing: later segment records still go into the same
                    // path while it is the group's last object.
                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfEndPath:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfCloseFigure)
                {
                    #region EmfCloseFigure;

                    // A figure is closed only when the record just before added a line-to, 16-bit
                    // polyline-to or 16-bit bezier-to segment. Then the last figure of the last
                    // path gets IsClosed; after any other record the close is ignored.
                    if (rawRecords[rec_idx - 1].recordType == EmfPlusRecordType.EmfLineTo ||
                        rawRecords[rec_idx - 1].recordType == EmfPlusRecordType.EmfPolylineTo16 ||
                        rawRecords[rec_idx - 1].recordType == EmfPlusRecordType.EmfPolyBezierTo16)
                    {
                        int cNumObj = anGroup.GetNumOfObjs();
                        if (cNumObj > 0)
                        {
                            //Path 일 경우만 한다.Path type으로 형변환,  PathGeometryInfo에서 FigureInfo를 접근한다. path type Figure에 IsClosed = true로 설정한다.
                            NAnnotation.NanObj p = anGroup.GetObjAt(cNumObj - 1);
                            if (p != null && p.Type == NAnnotation.eAnnType.Path && ((NAnnotation.NanPath)p).GeometryInfo != null && ((NAnnotation.NanPath)p).GeometryInfo.Type == "PathGeometry")
                            {
                                NAnnotation.PathGeometryInfo geo = ((NAnnotation.NanPath)p).GeometryInfo as PathGeometryInfo;

                                if (geo.figureList.Count > 0)
                                {
                                    NAnnotation.FigureInfo fInfo = geo.figureList[geo.figureList.Count - 1];
                                    if (fInfo != null)
                                        fInfo.IsClosed = true;
                                }
                            }
                        }
                    }

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfCloseFigure:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfSetPolyFillMode)
                {
                    #region EmfSetPolyFillMode;
                    uint iLay = BitConverterWithLimitCheck.ToUInt32(data, 0x0000);

                    // Stored for paths created later; paths that already exist keep the fill rule
                    // they were built with.
                    fillMode = (PolygonFillMode)(int)iLay;

                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfSetPolyFillMode:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "FillMode:  " + ((PolygonFillMode)(int)iLay).ToString() + "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfStrokeAndFillPath)
                {
                    #region EmfStrokeAndFillPath;


                    // Restyles the group's last object with the current pen and brush, fill and
                    // outline as they stand now. Nothing checks that this object is a path.
                    NanObj pAnn = null;
                    int cNumObj = anGroup.GetNumOfObjs();

                    if (cNumObj > 0)
                    {
                        pAnn = anGroup.GetObjAt(cNumObj - 1);
                    }

                    SetVcCommonEMF(pAnn, isDrawFill, isDrawLine, lineStyle, pLineBrush, dLineThick, startCap, endCap, join, fillStyle, pBackBrush, pForeBrush);

                    if (isSaveCmdToText)
                    {
                        tagRECTL rect = BitConverterWithLimitCheck.MsbByteArrayToRECTL(data, 0x0000);
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfStrokeAndFillPath:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "Bounds: " + RectLtoString(rect) + "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfStrokePath)
                {
                    #region EmfStrokePath;
                    NanObj pAnn = null;
                    int cNumObj = anGroup.GetNumOfObjs();
                    if (cNumObj > 0)
                    {
                        pAnn = anGroup.GetObjAt(cNumObj - 1);
                    }

                    // Same as stroke-and-fill, but with fill forced off.
                    SetVcCommonEMF(pAnn, false, isDrawLine, lineStyle, pLineBrush, dLineThick, startCap, endCap, join, fillStyle, pBackBrush, pForeBrush);

                    if (isSaveCmdToText)
                    {
                        tagRECTL rect = BitConverterWithLimitCheck.MsbByteArrayToRECTL(data, 0x0000);
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfStrokePath:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "Bounds: " + RectLtoString(rect) + "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfGdiComment)
                {
                    #region EmfGdiComment;
                    // Comments are only traced, under a different marker, and change no state.
                    if (isSaveCmdToText)
                    {
                        sb.Append("◙ " + rec_idx.ToString("D3") +
                            "-EmfGdiComment:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfHeader)
                {
                    #region EmfMin;
                    // Ignore
                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-[EmfMin]:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfCreateColorSpaceW)
                {
                    #region EmfMax;
                    // Ignore
                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-[EmfMax]:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfEof)
                {
                    #region EmfEof;
                    if (isSaveCmdToText)
                    {
                        // The palette is parsed only when a trace is written.
                        emrEOF eof = new emrEOF();
                        eof.PalEntriesN = BitConverterWithLimitCheck.ToUInt32(data, 0x0000);
                        // Stored offsets count from the record start, so 8 is subtracted to make
                        // the offset relative to data.
                        eof.PalEntriesOff = BitConverterWithLimitCheck.ToUInt32(data, 0x0004) - 0x0008;
                        // The entry count is clamped to the whole 4-byte values after offset 0x0C:
                        // a 20-byte body allows 2 entries.
                        uint palEntriesMax = (uint)Math.Max(0, (data.Length - 0x000C) / 4);
                        if (eof.PalEntriesN > palEntriesMax)
                            eof.PalEntriesN = palEntriesMax;
                        eof.PaletteBuffer = new tagLOGPALENTRY[eof.PalEntriesN];
                        for (int i = 0; i < eof.PalEntriesN; i++)
                        {
                            eof.PaletteBuffer[i] = BitConverterWithLimitCheck.MsbByteArrayToLOGPALENTRY(data, 0x0008 + i * 4);
                        }
                        // The trailing size is read right after the clamped entries.
                        eof.SizeLast = BitConverterWithLimitCheck.ToUInt32(data, 0x0008 + (int)eof.PalEntriesN * 4);

                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfEof:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "PalEntries: " + eof.PalEntriesN.ToString() + "\r\n");
                        for (int i = 0; i < eof.PalEntriesN; i++)
                            sb.Append("  " +
                                "LogColor" + i.ToString() + ": " + LogPalEntryItoString(eof.PaletteBuffer[i]) + "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfSetIcmMode)
                {
                    #region EmfSetICMMode;
                    // Ignore
                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-[EmfSetIcmMode]:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfSaveDC)
                {
                    #region EmfSaveDC;
                    // Ignore
                    if (isSaveCmdToText)
                    {
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfSaveDC:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfRestoreDC)
                {
                    #region EmfRestoreDC;
                    // Ignore
                    if (isSaveCmdToText)
                    {
                        uint savedDC = BitConverterWithLimitCheck.ToUInt32(data, 0x0000);
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfRestoreDC:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "DC: " + ((savedDC == 0xFFFFFFFF) ? "most recently saved" : savedDC.ToString()) + "\r\n");
                    }
                    #endregion
                }
                else if (fnrecType == EmfPlusRecordType.EmfSetMiterLimit)
                {
                    #region EmfSetMiterLimit;
                    // Ignore
                    if (isSaveCmdToText)
                    {
                        uint miterLimit = BitConverterWithLimitCheck.ToUInt32(data, 0x0000);
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-EmfSetMiterLimit:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                        sb.Append("  " +
                            "MiterLimit=" + miterLimit.ToString() + "\r\n");
                    }
                    #endregion
                }
                else
                {
                    // Ignore
                    if (isSaveCmdToText)
                    {
                        // Records without a handler only get a trace line showing the enum value
                        // in hex and the raw number in hex.
                        sb.Append("■ " + rec_idx.ToString("D3") +
                            "-[" + fnrecType.ToString("X") + "/" + ((uint)fnrecType).ToString("X") + "]:" +
                            " At=" + curPos.ToString() +
                            ", TotalLength=" + total.ToString() + "Bytes" +
                            ", DataLength=" + data.Length.ToString() + "Bytes" +
                            "\r\n");
                    }
                }
            }

            // Written next to the input with the extension changed to txt, replacing any existing
            // file, before the group is moved.
            if (isSaveCmdToText)
            {
                // Write the string to a file.
                System.IO.StreamWriter file = new System.IO.StreamWriter(Path.ChangeExtension(path, "txt"));
                file.Write(sb);
                file.Close();
            }

            // CalcRange finds MinX and MinY, and the group is then moved so that corner sits at
            // the origin. A minimum at (−120, 40) moves everything by (120, −40), and the range is
            // computed again.
            anGroup.CalcRange();
            anGroup.MoveObject(-anGroup.MinX, -anGroup.MinY, 0, -1);
            anGroup.CalcRange();

            rawRecords.Clear();
            return true;
        }
        /// <summary>
        /// The trace helpers below format structs as short key=value text for the log.
        /// </summary>
        private static string PointStoString(tagPOINTS p) { return "X=" + p.X.ToString() + ", Y=" + p.Y.ToString(); }
        private static string PointLtoString(tagPOINTL p) { return "X=" + p.X.ToString() + ", Y=" + p.Y.ToString(); }
        private static string PointFtoString(emfPOINTF p) { return "X=" + p.X.ToString() + ", Y=" + p.Y.ToString(); }
        private static string SizelToString(tagSIZEL s) { return "Wdt=" + s.Width.ToString() + ", Hgh=" + s.Height.ToString(); }
        private static string RectStoString(emfRECTS r) { return "X=" + r.X.ToString() + ", Y=" + r.Y.ToString() + ", Wdt=" + r.Width.ToString() + ", Hgt=" + r.Height.ToString(); }
        private static string RectLtoString(tagRECTL r) { return "Lft=" + r.Left.ToString() + ", Top=" + r.Top.ToString() + ", Rgt=" + r.Right.ToString() + ", Btm=" + r.Bottom.ToString(); }
        private static string RectFtoString(emfRECTF r) { return "X=" + r.X.ToString() + ", Y=" + r.Y.ToString() + ", Wdt=" + r.Width.ToString() + ", Hgt=" + r.Height.ToString(); }
        /// <summary>
        /// Integer division by 96 truncates, so a left edge of 200 prints as 2.
        /// </summary>
        private static string ScaledRectLtoString(tagRECTL r, System.Drawing.PointF resolution) { return "Lft=" + (r.Left / 96).ToString() + ", Top=" + (r.Top / 96).ToString() + ", Rgt=" + (r.Right / 96).ToString() + ", Btm=" + (r.Bottom / 96).ToString(); }
        private static string XForMtoString(tagXFORM m) { return "M11=" + m.M11.ToString() + ", M12=" + m.M12.ToString() + ", M21=" + m.M21.ToString() + ", M22=" + m.M22.ToString() + ", Dx=" + m.Dx.ToString() + ", Dy=" + m.Dy.ToString(); }
        /// <summary>
        /// Prints the Reserved byte in brackets, then red, green and blue as two hex digits each,
        /// e.g. #[00]FF8000.
        /// </summary>
        private static string ColorItoString(tagCOLOR c) { return string.Format("#[{0:X2}]{1:X2}{2:X2}{3:X2}", c.Reserved, c.Red, c.Green, c.Blue); }
        private static string LogPalEntryItoString(tagLOGPALENTRY c) { return string.Format("#[{0:X2}]{1:X2}{2:X2}{3:X2}", c.Reserved, c.Red, c.Green, c.Blue); }
        /// <summary>
        /// Splits the value into bytes from high to low: 0x00FF8000 prints as #[00]FF8000.
        /// </summary>
        private static string RgbValItoString(uint rgb) { return string.Format("#[{0:X2}]{1:X2}{2:X2}{3:X2}", (rgb & 0xFF000000) / 0x01000000, (rgb & 0x00FF0000) / 0x00010000, (rgb & 0x0000FF00) / 0x00000100, (rgb & 0x000000FF)); }
        private static string LogPenItoString(tagLOGPENEX lp)
        {
            PenStyle ps = (PenStyle)lp.Style;
            return "Style=" + PenStyleItoString(ps) + ", Width=" + lp.Width.ToString() + ", BrushStyle=" + lp.BrushStyle.ToString() + ", Color=" + ColorItoString(lp.ColorRef) + ", Hatch=" + lp.Hatch.ToString() + ", StyleEntriesN=" + lp.StyleEntriesN.ToString();
        }
        private static string LogBrushItoString(tagLOGBRUSH lb)
        {
            BrushStyle bs = (BrushStyle)lb.Style;
            HatchStyle ht = (HatchStyle)lb.Hatch;
            return "Style=" + bs.ToString() + ", Color=" + ColorItoString(lb.ColorRef) + ", Hatch=" + ht.ToString();
        }
        /// <summary>
        /// With withLinebreaks, every second field pair starts a new line indented by two spaces,
        /// matching the trace layout.
        /// </summary>
        private static string LogFontItoString(tagLOGFONT lf, bool withLinebreaks)
        {
            string facename = new string(lf.Facename).Trim(new char[] { ' ', '\0' });
            return "Height=" + lf.Height.ToString() + ", Width=" + lf.Width.ToString() + ", Escapement=" + lf.Escapement.ToString() + "," + (withLinebreaks ? "\r\n  " : " ") +
                      "Orientation=" + lf.Orientation.ToString() + ", Weight=" + lf.Weight.ToString() + ", Italic=" + lf.Italic.ToString() + "," + (withLinebreaks ? "\r\n  " : " ") +
                      "Underline=" + lf.Underline.ToString() + ", StrikeOut=" + lf.StrikeOut.ToString() + "," + (withLinebreaks ? "\r\n  " : " ") +
                      "CharSet=" + lf.CharSet.ToString() + ", OutPrecision=" + lf.OutPrecision.ToString() + "," + (withLinebreaks ? "\r\n  " : " ") +
                      "ClipPrecision=" + lf.ClipPrecision.ToString() + ", Quality=" + lf.Quality.ToString() + "," + (withLinebreaks ? "\r\n  " : " ") +
                      "PitchAndFamily=" + lf.PitchAndFamily.ToString() + ", Face-Name=" + facename;
        }

        /// <summary>
        /// Joins the set flags with underscores, e.g. Bold plus Underline gives "Bold_Underline";
        /// no flags gives "Regular".
        /// </summary>
        private static string FontStyleItoString(System.Drawing.FontStyle fs)
        {
            string sty = "";
            if ((fs & System.Drawing.FontStyle.Bold) != 0) sty = "Bold";
            if ((fs & System.Drawing.FontStyle.Italic) != 0) sty += (string.IsNullOrWhiteSpace(sty) == true ? "" : "_") + "Italic";
            if ((fs & System.Drawing.FontStyle.Strikeout) != 0) sty += (string.IsNullOrWhiteSpace(sty) == true ? "" : "_") + "Strikeout";
            if ((fs & System.Drawing.FontStyle.Underline) != 0) sty += (string.IsNullOrWhiteSpace(sty) == true ? "" : "_") + "Underline";
            sty += (string.IsNullOrWhiteSpace(sty) == true ? "Regular" : "");
            return sty;
        }

        /// <summary>
        /// Tests the style bitwise, group by group: type, end cap, join, then dash, where the first
        /// matching flag in each group wins and SOLID is the fallback. pst is never empty after the
        /// first test, so every later part is joined with a double underscore.
        /// </summary>
        private static string PenStyleItoString(PenStyle ps)
        {
            string pst = "";
            if ((ps & PenStyle.PS_GEOMETRIC) != 0) pst = "GEOMETRIC"; else pst = "COSMETIC";
            if ((ps & PenStyle.PS_ENDCAP_SQUARE) != 0) pst += (string.IsNullOrWhiteSpace(pst) == true ? "" : "__") + "ENDCAP_SQUARE";
            else if ((ps & PenStyle.PS_ENDCAP_FLAT) != 0) pst += (string.IsNullOrWhiteSpace(pst) == true ? "" : "__") + "ENDCAP_FLAT";
            else pst += (string.IsNullOrWhiteSpace(pst) == true ? "" : "__") + "ENDCAP_ROUND";
            if ((ps & PenStyle.PS_JOIN_BEVEL) != 0) pst += (string.IsNullOrWhiteSpace(pst) == true ? "" : "__") + "JOIN_BEVEL";
            else if ((ps & PenStyle.PS_JOIN_MITER) != 0) pst += (string.IsNullOrWhiteSpace(pst) == true ? "" : "__") + "JOIN_MITER";
            else pst += (string.IsNullOrWhiteSpace(pst) == true ? "" : "__") + "JOIN_ROUND";
            if ((ps & PenStyle.PS_DASH) != 0) pst += (string.IsNullOrWhiteSpace(pst) == true ? "" : "__") + "DASH";
            else if ((ps & PenStyle.PS_DOT) != 0) pst += (string.IsNullOrWhiteSpace(pst) == true ? "" : "__") + "DOT";
            else if ((ps & PenStyle.PS_DASHDOT) != 0) pst += (string.IsNullOrWhiteSpace(pst) == true ? "" : "__") + "DASHDOT";
            else if ((ps & PenStyle.PS_DASHDOTDOT) != 0) pst += (string.IsNullOrWhiteSpace(pst) == true ? "" : "__") + "DASHDOTDOT";
            else if ((ps & PenStyle.PS_NULL) != 0) pst += (string.IsNullOrWhiteSpace(pst) == true ? "" : "__") + "NULL";
            else if ((ps & PenStyle.PS_INSIDEFRAME) != 0) pst += (string.IsNullOrWhiteSpace(pst) == true ? "" : "__") + "INSIDEFRAME";
            else if ((ps & PenStyle.PS_USERSTYLE) != 0) pst += (string.IsNullOrWhiteSpace(pst) == true ? "" : "__") + "USERSTYLE";
            else if ((ps & PenStyle.PS_ALTERNATE) != 0) pst += (string.IsNullOrWhiteSpace(pst) == true ? "" : "__") + "ALTERNATE";
            else pst += (string.IsNullOrWhiteSpace(pst) == true ? "" : "__") + "SOLID";
            return pst;
        }

    }
}
