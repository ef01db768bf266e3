/*
 * A WPF RichTextBox that paints its own fill and border and edits formatting through the current
 * selection: bold, italic, underline, strikethrough, alignment, font family, size and colour. Each
 * setter applies its value to Selection and, only when the selection covers the whole document
 * (IsSelectedAll), also stores it in the underscore fields, which act as the defaults SetText
 * reuses and CloneData copies. Font size has two parts: a logical size kept in each inline's Tag
 * and a pixel size applied as FontSize. Colour getters fall back to walking Run elements when the
 * selection mixes brushes, and pattern brushes are built and read through NFillStyleDic.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    /// <summary>
    /// Rich text box whose cached formatting fields mirror the whole document's formatting; they
    /// change only when a setter runs while everything is selected.
    /// </summary>
    class NRichEditCtrl : RichTextBox
    {
        internal bool IsLoading = false; 
        /// <summary>
        /// Outline drawn around the full control in OnRender while IsDrawBorder is true; the
        /// constructor makes its caps square and its dash solid.
        /// </summary>
        public Pen RtbPen = new Pen(Brushes.White, 1);
        /// <summary>
        /// Fill painted behind the text in OnRender while IsDrawFill is true.
        /// </summary>
        public Brush RtbBrush = Brushes.White;
        public bool IsDrawBorder = true;
        public bool IsDrawFill = true;

        //실제 문자수크기, 실제크기가 아닌 모니터 크기에 따라서 달라지는 재계산된 폰트크기
        internal Brush _fontColor = Brushes.White;
        /// <summary>
        /// Cached whole-document formatting: SetText uses these values when the caret is not inside
        /// a Run, and CloneData copies them.
        /// </summary>
        internal FontFamily _fontFamily = new FontFamily("휴먼옛체");
        /// <summary>
        /// Logical font size, the value stored in inline Tags and returned by GetFontSize;
        /// _fontsize_pixel is the size actually applied to FontSize.
        /// </summary>
        internal double _fontCount = 10.0;
        internal double _fontsize_pixel = 10.0;

        internal bool _bold = false;
        internal bool _italic = false;
        internal bool _underline = false;
        internal bool _strikethrough = false;
        /// <summary>
        /// Horizontal alignment cached by SetSelectionHAlignment and reapplied by SetText.
        /// </summary>
        internal TextAlignment _hAlign = TextAlignment.Left;
        /// <summary>
        /// Vertical alignment value that CloneData copies to a clone.
        /// </summary>
        internal eTextVerticalAlignment _vAlign = eTextVerticalAlignment.EdgeTL;
        public NRichEditCtrl()
        {
            // Points the style lookup at this type, so any implicit style keyed to NRichEditCtrl
            // is the one used.
            DefaultStyleKey = typeof(NRichEditCtrl);

            // With no border brush and no background, the fill and outline drawn in OnRender are
            // what appear around the text.
            BorderBrush = null;
            Background = null;
            RtbPen.StartLineCap = PenLineCap.Square;
            RtbPen.EndLineCap = PenLineCap.Square;
            RtbPen.DashStyle = DashStyles.Solid;

            // Removes the page padding so text starts at the control edge; OnRender sets it again
            // on each pass.
            Document.PagePadding = new Thickness(0, 0, 0, 0);

        }

        /// <summary>
        /// Copies only the cached formatting fields to an existing control, not the document
        /// content, pens or brushes.
        /// </summary>
        public void CloneData(ref NRichEditCtrl clone)
        {
            clone._bold = _bold;
            clone._italic = _italic;
            clone._underline = _underline;
            clone._strikethrough = _strikethrough;
            clone._hAlign = _hAlign;
            clone._vAlign = _vAlign;

            clone._fontFamily = _fontFamily;
            clone._fontCount = _fontCount;
            clone._fontsize_pixel = _fontsize_pixel;
            clone._fontColor = _fontColor;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Zero padding is set again before every render, so padding set from outside does not
            // persist.
            Document.PagePadding = new Thickness(0, 0, 0, 0);

            // Fill is drawn first, then the outline, then base.OnRender, so the border sits over
            // the fill and the text sits over both.
            if (IsDrawFill)
            {
                Rect r = new Rect(0, 0, this.ActualWidth, this.ActualHeight);
                drawingContext.DrawRectangle(RtbBrush, null, r);
            }
            if (IsDrawBorder)
            {
                Rect r = new Rect(0, 0, this.ActualWidth, this.ActualHeight);
                drawingContext.DrawRectangle(null, RtbPen, r);
            }

            base.OnRender(drawingContext);

        }

        /// <summary>
        /// True when the selection starts and ends exactly at the document's content bounds; the
        /// setters rely on this check to decide whether the cached fields change.
        /// </summary>
        public bool IsSelectedAll()
        {
            TextRange textRange = new TextRange(Document.ContentStart, Document.ContentEnd);
            if (textRange.Start.CompareTo(this.Selection.Start) == 0 &&
                textRange.End.CompareTo(this.Selection.End) == 0)
                return true;

            return false;
        }
        /// <summary>
        /// A selection with mixed weights makes GetPropertyValue return
        /// DependencyProperty.UnsetValue, which is not a FontWeight, so mixed selections count as
        /// not bold.
        /// </summary>
        public bool SelectionIsBold()
        {
            object someVal = Selection.GetPropertyValue(Run.FontWeightProperty);
            if (!(someVal is FontWeight))
                return false;

            return (FontWeight)someVal == FontWeights.Bold;
        }

        /// <summary>
        /// Same rule as SelectionIsBold: mixed styles return false.
        /// </summary>
        public bool SelectionIsItalic()
        {
            object someVal = Selection.GetPropertyValue(Run.FontStyleProperty);
            if (!(someVal is FontStyle))
                return false;

            return (FontStyle)someVal == FontStyles.Italic;
        }
        /// <summary>
        /// Returns the plain text of the whole document, including the line breaks between
        /// paragraphs.
        /// </summary>
        public string GetText()
        {
            TextRange textRange = new TextRange(Document.ContentStart, Document.ContentEnd);
            return textRange.Text;
        }

        /// <summary>
        /// Replaces all content with strText, keeping the formatting of the run at the caret, or
        /// the cached defaults when no run is found.
        /// </summary>
        public void SetText(string strText)
        {
            //set empty how to set current prop
            if (this.CaretPosition == null)
                return;
            // Returns without changing anything if the caret has no parent element.
            if (this.CaretPosition.Parent == null)
                return;

            //set empty how to set current prop
            FontFamily fontFamily = _fontFamily;
            double fontSizePixel = _fontsize_pixel;
            double fontSize = _fontCount;
            Brush fontColor = _fontColor;

            FontWeight fontWeight = FontWeights.Normal;
            if (_bold)
                fontWeight = FontWeights.Bold;

            FontStyle fontStyle = FontStyles.Normal;
            if (_italic)
                fontStyle = FontStyles.Italic;

            TextDecorationCollection fontDecorations = new TextDecorationCollection();
            if (_strikethrough)
                fontDecorations.Add(TextDecorations.Strikethrough);
            // Underline is merged with any strikethrough already collected, so both flags together
            // give a collection holding both decorations.
            if (_underline)
                fontDecorations = new TextDecorationCollection(fontDecorations.Union(TextDecorations.Underline));

            TextAlignment textAlignment = _hAlign;

            TextRange textRange = new TextRange(Document.ContentStart, Document.ContentEnd);

            // The element type is matched by name, so only an element whose type is named exactly
            // Run or FlowDocument is handled here.
            Run run = null;
            // When the caret sits directly in the FlowDocument, the first inline of the first
            // block is used when that block is a Paragraph whose first inline is a Run.
            if (this.CaretPosition.Parent.GetType().Name == "Run")
                run = (Run)this.CaretPosition.Parent;
            else if (this.CaretPosition.Parent.GetType().Name == "FlowDocument")
            {
                Paragraph firstParagraph = (this.CaretPosition.Parent as FlowDocument).Blocks.FirstBlock as Paragraph;
                if (firstParagraph != null)
                    run = firstParagraph.Inlines.FirstInline as Run;
            }
            if (run != null)
            {
                fontFamily = run.FontFamily;
                // Only the pixel size comes from the run; the logical size stays at the cached
                // _fontCount, because runs keep the logical size in Tag.
                fontSizePixel = run.FontSize;
                fontColor = run.Foreground;

                fontWeight = run.FontWeight;
                fontStyle = run.FontStyle;
                TextRange runRange = new TextRange(run.ContentStart, run.ContentEnd);
                fontDecorations = runRange.GetPropertyValue(Run.TextDecorationsProperty) as TextDecorationCollection;

                // The alignment is read through the run's range, which gives the value of the
                // paragraph that contains it.
                textAlignment = (TextAlignment)runRange.GetPropertyValue(Block.TextAlignmentProperty);
            }

            // Setting Text on the full range replaces every block, so the formatting had to be
            // captured before this line.
            textRange.Text = strText;

            // SelectAll makes the calls below apply to all the new text, and because IsSelectedAll
            // is then true they also refresh the cached fields.
            SelectAll();

            this.SetFontFamily(fontFamily);
            this.SetFontSize(fontSize, fontSizePixel);
            this.SetFontColor(fontColor);
            Selection.ApplyPropertyValue(Run.FontWeightProperty, fontWeight);
            Selection.ApplyPropertyValue(Run.FontStyleProperty, fontStyle);
            Selection.ApplyPropertyValue(Run.TextDecorationsProperty, fontDecorations);
            Selection.ApplyPropertyValue(Block.TextAlignmentProperty, textAlignment);
            
        }
        /// <summary>
        /// Appends a new paragraph with one unformatted run; existing content and the selection are
        /// not touched.
        /// </summary>
        public void AddText(string strText)
        {
            this.Document.Blocks.Add(new Paragraph(new Run(strText)));
        }

        /// <summary>
        /// Builds one paragraph from the lines, appending "\n" to every line except the last, so
        /// ["A","B"] gives runs "A\n" and "B".
        /// </summary>
        public void SetTitleText(string[] textLines)
        {
            this.Document.Blocks.Clear();
            // A null or empty array leaves the document with no blocks.
            if (textLines == null || textLines.Length < 1)
                return;

            Paragraph paragraph = new Paragraph();
            for (int i = 0; i < textLines.Length; i++)
            {
                if (i != textLines.Length - 1)
                {
                    paragraph.Inlines.Add(new Run(textLines[i] + "\n"));
                    paragraph.Inlines.ElementAt(0).FontWeight = FontWeight.FromOpenTypeWeight(700);
                }
                else
                {
                    paragraph.Inlines.Add(new Run(textLines[i]));
                }
            }
            this.Document.Blocks.Add(paragraph);
        }

        /// <summary>
        /// A null result (mixed or absent decorations) is treated as an empty collection, so this
        /// returns true only when one uniform collection contains an underline.
        /// </summary>
        public bool SelectionIsUnderline()
        {
            TextDecorationCollection textDecorations = Selection.GetPropertyValue(Run.TextDecorationsProperty) as TextDecorationCollection;
            if (textDecorations == null)
                textDecorations = new TextDecorationCollection();
            if (textDecorations != null)
            {
                foreach (TextDecoration td in textDecorations)
                {
                    if (td.Location == TextDecorationLocation.Underline)
                        return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Same check as SelectionIsUnderline, looking for the strikethrough location instead.
        /// </summary>
        public bool SelectionIsStrikethrough()
        {
            TextDecorationCollection textDecorations = Selection.GetPropertyValue(Run.TextDecorationsProperty) as TextDecorationCollection;
            if (textDecorations == null)
                textDecorations = new TextDecorationCollection();
            if (textDecorations != null)
            {
                foreach (TextDecoration td in textDecorations)
                {
                    if (td.Location == TextDecorationLocation.Strikethrough)
                        return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Toggles bold on the selection; a mixed selection counts as not bold, so the first call
        /// makes all of it bold.
        /// </summary>
        public void SetSelectionBold()
        {
            if (SelectionIsBold())
            {
                Selection.ApplyPropertyValue(Run.FontWeightProperty, FontWeights.Normal);
                if (IsSelectedAll())
                    _bold = false;
            }
            else
            {
                Selection.ApplyPropertyValue(Run.FontWeightProperty, FontWeights.Bold);
                if (IsSelectedAll())
                    _bold = true;
            }
        }

        /// <summary>
        /// Toggles italic using the same rule as SetSelectionBold.
        /// </summary>
        public void SetSelectionItalic()
        {
            if (SelectionIsItalic())
            {
                Selection.ApplyPropertyValue(Run.FontStyleProperty, FontStyles.Normal);
                if (IsSelectedAll())
                    _italic = false;
            }
            else
            {
                Selection.ApplyPropertyValue(Run.FontStyleProperty, FontStyles.Italic);
                if (IsSelectedAll())
                    _italic = true;
            }
        }

        /// <summary>
        /// Toggles underline, then reads the result back so the cached flag matches what the
        /// document now holds.
        /// </summary>
        public void SetSelectionUnderline()
        {
            SetDecorations(Selection, TextDecorations.Underline);
            if (IsSelectedAll())
                _underline = SelectionIsUnderline();
        }

        public void SetSelectionStrikethrough()
        {
            SetDecorations(Selection, TextDecorations.Strikethrough);
            if (IsSelectedAll())
                _strikethrough = SelectionIsStrikethrough();
        }

        /// <summary>
        /// Toggles one decoration in the range: if a decoration at the same location exists it is
        /// removed, otherwise it is added. Example: existing {Strikethrough} plus Underline gives
        /// {Strikethrough, Underline}; existing {Underline} plus Underline gives {}.
        /// </summary>
        private void SetDecorations(TextRange textRange, TextDecorationCollection decoration)
        {
            if (decoration.First() == null)
                return;

            // Mixed decorations across the range come back as null and are treated as none, so the
            // toggle then adds the decoration to the whole range.
            TextDecorationCollection textDecorations = textRange.GetPropertyValue(Run.TextDecorationsProperty) as TextDecorationCollection;
            if (textDecorations == null)
                textDecorations = new TextDecorationCollection();

            // Collects at most one matching decoration; the break stops after the first match.
            TextDecorationCollection tempTextDec = new TextDecorationCollection();
            foreach (TextDecoration td in textDecorations)
            {
                if (td.Location == decoration.First().Location)
                {
                    tempTextDec.Add(td);
                    break;
                }
            }

            // One match means removal; no match means the requested decoration is added to the
            // current set.
            if (tempTextDec.Count == 1)
                textDecorations = new TextDecorationCollection(textDecorations.Except(tempTextDec));
            else
                textDecorations = new TextDecorationCollection(textDecorations.Union(decoration));

            textRange.ApplyPropertyValue(Run.TextDecorationsProperty, textDecorations);
        }

        /// <summary>
        /// Reads the selection's paragraph alignment; mixed alignments return false here and in the
        /// Center and Right checks below.
        /// </summary>
        public bool ParagraphIsLeft()
        {
            object someVal = Selection.GetPropertyValue(Block.TextAlignmentProperty);
            if (!(someVal is TextAlignment))
                return false;

            return (TextAlignment)someVal == TextAlignment.Left;
        }

        public bool ParagraphIsCenter()
        {
            object someVal = Selection.GetPropertyValue(Block.TextAlignmentProperty);
            if (!(someVal is TextAlignment))
                return false;

            return (TextAlignment)someVal == TextAlignment.Center;
        }

        public bool ParagraphIsRight()
        {
            object someVal = Selection.GetPropertyValue(Block.TextAlignmentProperty);
            if (!(someVal is TextAlignment))
                return false;

            return (TextAlignment)someVal == TextAlignment.Right;
        }

        /// <summary>
        /// Applies the alignment to the paragraphs in the selection and caches it only when
        /// everything is selected.
        /// </summary>
        public void SetSelectionHAlignment(TextAlignment hAlign)
        {
            Selection.ApplyPropertyValue(FlowDocument.TextAlignmentProperty, hAlign);
            if (IsSelectedAll())
                _hAlign = hAlign;
        }

        // FontFamily
        public FontFamily GetFontFamily()
        {
            return Selection.GetPropertyValue(TextElement.FontFamilyProperty) as FontFamily;
        }

        /// <summary>
        /// The cache gets a new FontFamily built from the source name of the one passed in.
        /// </summary>
        public void SetFontFamily(FontFamily fontFamily)
        {
            Selection.ApplyPropertyValue(FlowDocument.FontFamilyProperty, fontFamily);
            if (IsSelectedAll())
                _fontFamily = new FontFamily(fontFamily.Source);
        }

        // FontSize
        public double GetFontSize()
        {
            // 전체 선택부터 확인
            if (IsSelectedAll())
            {
                // An empty selection that still counts as all selected means the document has no
                // content, so the cached logical size is returned.
                if (Selection.IsEmpty)
                    return (double)_fontCount;

                double fontSize = 0;
                int successIndex = 0;
                bool isSuccess = true;

                for (int i = 0; i < this.Document.Blocks.Count; i++)
                {
                    var block = this.Document.Blocks.ElementAt(i);
                    if (!(block is Paragraph))
                        continue;
                    for (int j = 0; j < (block as Paragraph).Inlines.Count; j++)
                    {
                        var inline = (block as Paragraph).Inlines.ElementAt(j);
                        // Inlines without a Tag are skipped; the first tagged one sets the
                        // reference size and any later different value stops the scan, so 12, 12,
                        // 14 fails and falls through.
                        if (inline.Tag != null)
                        {
                            if (successIndex == 0)
                                fontSize = (double)inline.Tag;
                            else
                            {
                                if (fontSize != (double)inline.Tag)
                                {
                                    isSuccess = false;
                                    break;
                                }
                            }
                            successIndex++;
                        }
                    }
                    if (!isSuccess)
                        break;
                }

                // When every tagged inline agrees that size is returned; when none are tagged this
                // returns 0.
                if (isSuccess)
                {
                    return fontSize;
                }
            }

            // Otherwise returns the Tag of the first inline that contains the whole selection, or
            // 0 when none does.
            for (int i = 0; i < this.Document.Blocks.Count; i++)
            {
                var block = this.Document.Blocks.ElementAt(i);
                if (!(block is Paragraph))
                    continue;
                for (int j = 0; j < (block as Paragraph).Inlines.Count; j++)
                {
                    var inline = (block as Paragraph).Inlines.ElementAt(j);
                    if (inline.ContentStart.CompareTo(Selection.Start) <= 0 &&
                        inline.ContentEnd.CompareTo(Selection.End) >= 0 &&
                        inline.Tag != null)
                    {
                        return (double)inline.Tag;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// fontCount is the logical size and realFontSize the pixel size: the pixel size is applied
        /// to the selection and the logical size is written into the Tag of each inline.
        /// </summary>
        public void SetFontSize(double fontCount,double realFontSize)
        {
            Selection.ApplyPropertyValue(FlowDocument.FontSizeProperty, realFontSize);

            for (int i = 0; i < this.Document.Blocks.Count; i++)
            {
                var block = this.Document.Blocks.ElementAt(i);
                if (!(block is Paragraph))
                    continue;
                for (int j = 0; j < (block as Paragraph).Inlines.Count; j++)
                {
                    var inline = (block as Paragraph).Inlines.ElementAt(j);
                    // Only inlines lying wholly inside the selection get the new Tag; inlines
                    // partly outside keep their previous value.
                    if (this.Selection.Contains(inline.ContentStart) &&
                        this.Selection.Contains(inline.ContentEnd))
                    {
                        inline.Tag = fontCount;
                    }
                }

            }

            // Both sizes are cached together only when the whole document is selected, keeping
            // them paired for SetText.
            if (IsSelectedAll())
            {
                _fontsize_pixel = realFontSize;
                _fontCount = fontCount;
            }
        }

        // FontBrush
        public Brush GetFontColor()
        {
            return Selection.GetPropertyValue(TextElement.ForegroundProperty) as Brush;
        }

        public void SetFontColor(Brush br)
        {
            Selection.ApplyPropertyValue(FlowDocument.ForegroundProperty, br);
            if (IsSelectedAll())
                _fontColor = br;
        }

        /// <summary>
        /// Returns true with the colour when the selection has one solid brush, or the fore colour
        /// of one pattern brush as NFillStyleDic reports it; any other brush type returns false. A
        /// mixed selection is resolved by walking runs.
        /// </summary>
        public bool GetSelectionFontColor(out Color clr)
        {
            clr = Colors.Blue;
            Brush brClr = GetFontColor();
            if (brClr != null)
            {
                if (brClr is SolidColorBrush)
                {
                    clr = ((SolidColorBrush)brClr).Color;

                    return true;
                }
                else if (brClr is VisualBrush)
                {
                    return NFillStyleDic.GetPatternBrushForeColor((VisualBrush)brClr, out clr);
                }
                return false;
            }

            // Breakdown TextRange to seperate sentences   
            bool isSame = true;
            Color tempColor = clr;
            int index = 0;
            for (TextPointer pointer = Selection.Start;
            pointer != null && pointer.CompareTo(Selection.End) < 0;
            pointer = pointer.GetNextContextPosition(LogicalDirection.Forward))
            {
                if (pointer.Parent != null)
                {
                    // Try locating Run element and getting its (MBF: 글자색)
                    // If successful, finish loop and return the result.
                    if ((pointer.Parent as Run) != null)
                    {
                        Run run = (pointer.Parent as Run);
                        Brush _fontBrush = run.Foreground;
                        if (_fontBrush is SolidColorBrush)
                        {
                            clr = ((SolidColorBrush)_fontBrush).Color;
                        }
                        else if (_fontBrush is VisualBrush)
                        {
                            NFillStyleDic.GetPatternBrushForeColor((VisualBrush)_fontBrush, out clr);
                        }
                        // The first run only sets the reference colour; from the second run on a
                        // different colour marks the selection as mixed.
                        if (index > 0 && tempColor != clr)
                        {
                            isSame = false;
                            break;
                        }
                        tempColor = clr;
                        index++;
                    }
                }
            }

            // A mixed result reports Blue and false; with no runs found it reports Blue and true.
            if (!isSame)
                clr = Colors.Blue;
            return isSame;
        }

        /// <summary>
        /// Applies a new solid brush while keeping the opacity the selection already has, which
        /// becomes 1 when the runs disagree or none exist.
        /// </summary>
        public void SetSelectionFontSolidColor(Color clr)
        {
            Brush br = new SolidColorBrush(clr);
            double op = 0;
            GetSelectionFontSolidOpacity(out op);
            br.Opacity = op;
            Selection.ApplyPropertyValue(FlowDocument.ForegroundProperty, br);
            if (IsSelectedAll())
                _fontColor = br;
        }

        /// <summary>
        /// Builds a pattern brush with the new fore colour, keeping the back colour and fill style
        /// of an existing single pattern brush; a single solid brush gives White and BDiagonal.
        /// </summary>
        public void SetSelectionFontPatternForeColor(Color clr)
        {
            VisualBrush br = null;
            eFillStyle style = eFillStyle.BDiagonal;
            Brush fontColor = GetFontColor();
            Color bClr = Colors.White;
            if (fontColor != null)
            {
                if (fontColor is VisualBrush)
                {
                    NFillStyleDic.GetPatternBrushBackColor((VisualBrush)fontColor, out bClr);
                    NFillStyleDic.GetPatternBrushFillStyle((VisualBrush)fontColor, out style);
                }
            }
            else
            {
                // With a mixed selection the back colour and style come from the run-by-run
                // getters, and BDiagonal is used if the styles differ or any run is solid.
                GetSelectionFontPatternBackColor(out bClr);
                if (!GetSelectionFontPatternFillStyle(out style))
                    style = eFillStyle.BDiagonal;
            }
            br = NFillStyleDic.GetPatternBrush(style, clr, bClr);
            if (br != null)
                br.Opacity = 1;
            Selection.ApplyPropertyValue(FlowDocument.ForegroundProperty, br);
            if (IsSelectedAll())
                _fontColor = br;
        }

        /// <summary>
        /// Walks every Run in the selection comparing brush opacities, so 0.5 and 0.5 gives 0.5 and
        /// true, while 0.5 and 1 gives false.
        /// </summary>
        public bool GetSelectionFontSolidOpacity(out double op)
        {
            op = -1;
            bool isSame = true;
            double tempOp = op;
            int index = 0;
            for (TextPointer pointer = Selection.Start; pointer != null && pointer.CompareTo(Selection.End) < 0;
                pointer = pointer.GetNextContextPosition(LogicalDirection.Forward))
            {
                if (pointer.Parent != null)
                {
                    if ((pointer.Parent as Run) != null)
                    {
                        Brush brClr = ((Run)pointer.Parent).Foreground;
                        op = brClr.Opacity;
                        if (index > 0 && tempOp != op)
                        {
                            isSame = false;
                            break;
                        }
                        tempOp = op;
                        index++;
                    }
                }
            }
            // Mixed opacities, or a selection with no runs (op still -1), report an opacity of 1.
            if (!isSame || op < 0)
                op = 1;

            return isSame;
        }

        /// <summary>
        /// First applies a solid brush whose colour alpha equals the requested opacity; then, if
        /// the selection reads back as an unfrozen, unsealed solid brush, that brush's alpha is
        /// reset to 1 and the opacity moved to Brush.Opacity.
        /// </summary>
        public void SetSelectionFontSolidOpacity(double opacity)
        {
            Brush br = new SolidColorBrush(Colors.Blue);

            Color clr = Colors.Blue;
            GetSelectionFontColor(out clr);
            clr.ScA = (float)opacity;

            ((SolidColorBrush)br).Color = clr;

            Selection.ApplyPropertyValue(FlowDocument.ForegroundProperty, br);
            if (IsSelectedAll())
                _fontColor = br;

            Brush fontColor = GetFontColor();
            if (fontColor != null && fontColor is SolidColorBrush)
            {
                if (!((SolidColorBrush)fontColor).IsFrozen && !((SolidColorBrush)fontColor).IsSealed)
                {
                    clr.ScA = 1;
                    ((SolidColorBrush)fontColor).Color = clr;
                    fontColor.Opacity = opacity;
                }
            }
        }

        /// <summary>
        /// Returns the back colour of a single pattern brush; a single non-pattern brush gives
        /// false with White.
        /// </summary>
        public bool GetSelectionFontPatternBackColor(out Color clr)
        {
            clr = Colors.White;

            Brush brClr = GetFontColor();
            if (brClr != null)
            {
                if (brClr is VisualBrush)
                {
                    return NFillStyleDic.GetPatternBrushBackColor((VisualBrush)brClr, out clr);
                }
                return false;
            }

            // Breakdown TextRange to seperate sentences   
            bool isSame = true;
            Color tempColor = clr;
            int index = 0;
            for (TextPointer pointer = Selection.Start;
            pointer != null && pointer.CompareTo(Selection.End) < 0;
            pointer = pointer.GetNextContextPosition(LogicalDirection.Forward))
            {
                if (pointer.Parent != null)
                {
                    if ((pointer.Parent as Run) != null)
                    {
                        Brush _fontBrush = ((Run)pointer.Parent).Foreground;
                        if (_fontBrush is SolidColorBrush)
                        {
                            // In the walk any solid run ends it at once with White and false,
                            // since solid brushes have no back colour.
                            clr = Colors.White;
                            return false;
                        }
                        else if (_fontBrush is VisualBrush)
                        {
                            NFillStyleDic.GetPatternBrushBackColor((VisualBrush)_fontBrush, out clr);
                        }
                        if (index > 0 && tempColor != clr)
                        {
                            isSame = false;
                            break;
                        }
                        tempColor = clr;
                        index++;
                    }
                }
            }

            if (!isSame)
                clr = Colors.White;
            return isSame;
        }

        /// <summary>
        /// Builds a pattern brush with the new back colour, keeping the fore colour and style of a
        /// single pattern brush, or taking the colour of a single solid brush with BDiagonal.
        /// </summary>
        public void SetSelectionFontPatternBackColor(Color clr)
        {
            VisualBrush br = null;
            eFillStyle style = eFillStyle.BDiagonal;
            Brush fontColor = GetFontColor();
            Color fClr = Colors.Blue;
            if (fontColor != null)
            {
                if (fontColor is VisualBrush)
                {
                    NFillStyleDic.GetPatternBrushForeColor((VisualBrush)fontColor, out fClr);
                    NFillStyleDic.GetPatternBrushFillStyle((VisualBrush)fontColor, out style);
                }
                else if(fontColor is SolidColorBrush)
                {
                    fClr = ((SolidColorBrush)fontColor).Color;
                }
            }
            else
            {
                GetSelectionFontColor(out fClr);
                if (!GetSelectionFontPatternFillStyle(out style))
                    style = eFillStyle.BDiagonal;
            }
            br = NFillStyleDic.GetPatternBrush(style, fClr, clr);
            if (br != null)
                br.Opacity = 1;
            Selection.ApplyPropertyValue(FlowDocument.ForegroundProperty, br);
            if (IsSelectedAll())
                _fontColor = br;
        }

        /// <summary>
        /// Returns the fill style of a single pattern brush; single non-pattern brushes and any
        /// solid run in a mixed selection give Solid and false.
        /// </summary>
        public bool GetSelectionFontPatternFillStyle(out eFillStyle style)
        {
            style = eFillStyle.Solid;
            Brush brClr = GetFontColor();
            if (brClr != null)
            {
                if (brClr is VisualBrush)
                {
                    return NFillStyleDic.GetPatternBrushFillStyle((VisualBrush)brClr, out style);
                }
                return false;
            }

            // Breakdown TextRange to seperate sentences   
            bool isSame = true;
            eFillStyle tempStyle = style;
            int index = 0;
            for (TextPointer pointer = Selection.Start;
            pointer != null && pointer.CompareTo(Selection.End) < 0;
            pointer = pointer.GetNextContextPosition(LogicalDirection.Forward))
            {
                if (pointer.Parent != null)
                {
                    if ((pointer.Parent as Run) != null)
                    {
                        Brush _fontBrush = ((Run)pointer.Parent).Foreground;
                        if (_fontBrush is SolidColorBrush)
                        {
                            style = eFillStyle.Solid;
                            return false;
                        }
                        else if (_fontBrush is VisualBrush)
                        {
                            NFillStyleDic.GetPatternBrushFillStyle((VisualBrush)_fontBrush, out style);
                        }
                        // The first run sets the reference style and a later different style marks
                        // the result as mixed, reported as Solid and false.
                        if (index > 0 && tempStyle != style)
                        {
                            isSame = false;
                            break;
                        }
                        tempStyle = style;
                        index++;
                    }
                }
            }

            if (!isSame)
                style = eFillStyle.Solid;
            return isSame;
        }

        /// <summary>
        /// Rebuilds the selection's brush with the new fill style, keeping its current fore and
        /// back colours; a solid brush keeps its colour as the fore colour over a White back.
        /// </summary>
        public void SetSelectionFontPatternFillStyle(eFillStyle style)
        {
            VisualBrush br = null;
            Brush fontColor = GetFontColor();
            Color fClr = Colors.Blue;
            Color bClr = Colors.White;
            if (fontColor != null)
            {
                if (fontColor is VisualBrush)
                {
                    NFillStyleDic.GetPatternBrushForeColor((VisualBrush)fontColor, out fClr);
                    NFillStyleDic.GetPatternBrushBackColor((VisualBrush)fontColor, out bClr);
                }
                else if(fontColor is SolidColorBrush)
                {
                    fClr = ((SolidColorBrush)fontColor).Color;
                }
            }
            else
            {
                GetSelectionFontColor(out fClr);
                GetSelectionFontPatternBackColor(out bClr);
            }
            br = NFillStyleDic.GetPatternBrush(style, fClr, bClr);
            if (br != null)
                br.Opacity = 1;
            Selection.ApplyPropertyValue(FlowDocument.ForegroundProperty, br);
            if (IsSelectedAll())
                _fontColor = br;
        }

        /// <summary>
        /// Reads the range's font style; a mixed range returns Normal.
        /// </summary>
        public FontStyle GetFontStyle(TextRange textRange)
        {
            object fs = textRange.GetPropertyValue(Run.FontStyleProperty);
            if (fs is FontStyle)
                return (FontStyle)fs;
            return FontStyles.Normal;
        }
        /// <summary>
        /// Reads the range's font weight; a mixed range returns Normal.
        /// </summary>
        public FontWeight GetFontWeight(TextRange textRange)
        {
            object fs = textRange.GetPropertyValue(Run.FontWeightProperty);
            if (fs is FontWeight)
                return (FontWeight)fs;
            return FontWeights.Normal;
        }
    }
}
