/*
 * Flattens a FlowDocument into one WPF FormattedText that keeps each Run's font family, style,
 * weight, size, brush, stretch and decorations. A private iterator walks the document's content
 * pointers and yields each Run or Paragraph as its closing tag is reached. GetText joins the run
 * texts, plus one newline per paragraph, into the string. GetFormattedText builds that string with
 * the document's defaults, then walks the same sequence again to restyle each run's character
 * range. Both passes must yield the same elements in the same order, or the offsets stop matching
 * the text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Elnovex.NXDL.NXAnnotation.NAnnotation
{
    internal static class FlowDocumentExtensions
    {
        /// <summary>
        /// Yields in document order at each closing tag, so a Run comes after its text and a
        /// Paragraph after all its runs. Closing tags of any other element type yield nothing,
        /// while Runs nested inside them still appear.
        /// </summary>
        private static IEnumerable<TextElement> GetRunsAndParagraphs(FlowDocument doc)
        {
            TextPointer position = doc.ContentStart;

            // The loop ends when the pointer passes ContentEnd, or when GetNextContextPosition
            // returns null past the last position.
            while (position != null && position.CompareTo(doc.ContentEnd) <= 0)
            {
                // An ElementEnd context in the forward direction means the pointer sits just
                // before a closing tag, so its Parent is the element being closed.
                if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.ElementEnd)
                {
                    Run run = position.Parent as Run;
                    if (run != null)
                    {
                        yield return run;
                    }
                    else
                    {
                        Paragraph p = position.Parent as Paragraph;
                        if (p != null)
                        {
                            // Yield Paragraph for later processing of newline chars
                            yield return p;
                        }
                    }
                }

                position = position.GetNextContextPosition(LogicalDirection.Forward);
            }
        }

        public static FormattedText GetFormattedText(this FlowDocument doc)
        {
            if (doc == null)
                throw new ArgumentNullException("doc");

            // The full text is built first with the document's defaults; the loop below then
            // overrides each run's own range. The last argument is pixels per DIP, given as 1,
            // which matches 96 DPI.
            FormattedText text = new FormattedText(
                doc.GetText(),
                CultureInfo.CurrentCulture,
                doc.FlowDirection,
                new Typeface(doc.FontFamily, doc.FontStyle, doc.FontWeight, doc.FontStretch),
                doc.FontSize,
                doc.Foreground,
                1d);

            // Character offset into the GetText string. For example, runs "ab" and "c" in one
            // paragraph are styled at 0..2 and 2..3, and then the paragraph adds the newline
            // length.
            int i = 0;
            foreach (var element in GetRunsAndParagraphs(doc))
            {
                Run r = element as Run;
                if (r != null)
                {
                    int length = r.Text.Length;
                    // An empty run applies no formatting and moves the offset by zero.
                    if (length > 0)
                    {
                        text.SetFontFamily(r.FontFamily, i, length);
                        text.SetFontStyle(r.FontStyle, i, length);
                        text.SetFontWeight(r.FontWeight, i, length);
                        text.SetFontSize(r.FontSize, i, length);
                        text.SetForegroundBrush(r.Foreground, i, length);
                        text.SetFontStretch(r.FontStretch, i, length);
                        text.SetTextDecorations(r.TextDecorations, i, length);
                    }

                    i += length;
                }
                else
                {
                    // Paragraph => add length of its Environment.NewLine string
                    i += Environment.NewLine.Length;
                }
            }

            return text;
        }

        /// <summary>
        /// Every paragraph adds Environment.NewLine after its runs, so the text ends with a
        /// newline. These lengths are the ones GetFormattedText adds to its offset.
        /// </summary>
        private static string GetText(this FlowDocument doc)
        {
            StringBuilder sb = new StringBuilder();

            foreach (var element in GetRunsAndParagraphs(doc))
            {
                Run r = element as Run;
                sb.Append(r == null ? Environment.NewLine : r.Text);
            }

            return sb.ToString();
        }
    }


}
