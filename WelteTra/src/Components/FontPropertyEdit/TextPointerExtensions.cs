/*
 * Finds the TextPointer a given number of text characters into a chosen Paragraph of a
 * FlowDocument. Element boundaries such as Run tags are not counted as characters.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media.TextFormatting;
using System.Linq;

namespace WelteTra.Components.FontPropertyEdit
{
    /// <summary>
    /// 指針擴張
    /// </summary>
    public static class TextPointerExtensions
    {
        /// <summary>
        /// 取的字符指針位置
        /// </summary>
        /// <param name="flowDocument">FlowDocument</param>
        /// <param name="lineIndex">Line Index</param>
        /// <param name="chartOffset">chart offset</param>
        public static TextPointer GetTextPointerAtChartOffset(
            this FlowDocument flowDocument, int lineIndex, int chartOffset)
        {
            // A null document or a negative argument returns null instead of throwing.
            if (flowDocument == null || chartOffset < 0 || lineIndex < 0)
                return null;
            int remainingOffset = chartOffset;

            // lineIndex counts only Paragraph blocks; other block types are skipped.
            var paragraphs = flowDocument.Blocks.OfType<Paragraph>().ToList();

            if (paragraphs != null && paragraphs.Count > 0)
            {
                if (lineIndex > paragraphs.Count - 1)
                    throw new ArgumentOutOfRangeException("lineIndex");

                TextPointer textPointer = paragraphs[lineIndex].ContentStart;

                while (remainingOffset > 0 && textPointer != null)
                {
                    // The pointer moves one symbol at a time, but only text symbols use up the
                    // offset. For "<Run>ab</Run>" with offset 1, it steps over the Run start and
                    // then past "a", ending between "a" and "b".
                    if (textPointer.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                    {
                        remainingOffset--;
                    }
                    // The walk does not stop at the end of the paragraph, so a large offset
                    // continues into later blocks. Past the end of the document the pointer
                    // becomes null.
                    textPointer = textPointer.GetPositionAtOffset(1, LogicalDirection.Forward);
                }

                return textPointer;
            }

            // A document with no paragraphs returns its content start, whatever the arguments are.
            return flowDocument.ContentStart;
        }
    }
}
