/*
 * Builds a complete HTML page from a canvas's text items. Each FontCanvasItem becomes an outer
 * "textBox" div and an inner "text" div holding its encoded text; other item kinds are skipped.
 * Size is in pixels scaled by screenScale, position in percentages and rotation in degrees.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using WelteTra.Components.FontPropertyEdit;
using WelteTra.Primitives.Controls;

namespace WelteTra.Primitives.MarkupConverter
{
    /// <summary>
    /// The older converter: writes a caption page from the text items alone, without the page
    /// they were read from (XamlToHtmlByDocument keeps that page).
    /// </summary>
    [Obsolete("XamlToHtmlByDocument writes the edits into the page they came from")]
    public class XamlToHtmlConverter
    {
        public string ConverterTo(IEnumerable<CanvasItem> items, double screenScale)
        {
            StringBuilder html = new StringBuilder();
            html.AppendLine("<!DOCTYPE html>");
            html.Append("<html><body>");
            foreach (FontCanvasItem item in items.OfType<FontCanvasItem>())
            {
                // InvariantCulture keeps a dot as the decimal sign, so width 80 at scale 1.5
                // writes "120" and a top of 12.5 writes "12.5", never "12,5". Only width and
                // height are scaled; top, left and rotation go in unchanged.
                html.AppendFormat(CultureInfo.InvariantCulture,
                    "<div class=\"textBox\" id=\"{0}\" style=\"width:{1}px;height:{2}px;top:{3}%;left:{4}%;-webkit-transform:rotate({5}deg)\">",
                    WebUtility.HtmlEncode(item.HtmlID), item.HtmlWidht * screenScale, item.HtmlHeight * screenScale,
                    item.HtmlTopPercent, item.HtmlLeftPercent, item.Rotate);
                html.Append("<div class=\"text\">");
                // Encoding runs before the newline swap, so markup typed into the text is escaped
                // while the inserted <br/> tags stay live. Only Environment.NewLine is replaced; a
                // different line ending stays in the text as is.
                html.Append(WebUtility.HtmlEncode(item.TextContent).Replace(Environment.NewLine, "<br/>"));
                html.Append("</div></div>");
            }
            html.Append("</body></html>");
            return html.ToString();
        }
    }
}
