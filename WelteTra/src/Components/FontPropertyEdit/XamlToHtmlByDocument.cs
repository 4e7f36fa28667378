/*
 * Writes the current layout of the editor's items back into an HTML page read from disk. The
 * constructor parses the file into an XML tree. ConverterTo then walks the items, finds each one's
 * element by id, and rewrites its inline style so position, size, rotation and skew match the
 * item. The new values are merged into the style the element already has. Text items also have
 * their rich-text XAML written out as nested div and span elements, with one span per character.
 * Two dictionaries, one for the element's current style and one for the values to write, are
 * reused and cleared at each step.
 */
using WelteTra.Primitives.Controls;
using WelteTra.Primitives.MarkupConverter;
using System;
using System.Text;
using System.Xml;
using System.Windows.Media;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace WelteTra.Components.FontPropertyEdit
{
    public class XamlToHtmlByDocument : IXamlToHtmlConverter
    {
        /// <summary>
        /// This is the parsed page. Every write in ConverterTo changes the tree in place, so a
        /// second ConverterTo call starts from the page as already changed.
        /// </summary>
        XmlElement HtmlDocument;
        IEnumerable<CanvasItem> fontItems;

        #region Ctor
        /// <summary>
        /// The path must be non-blank and must exist, and the file must not be empty. The item
        /// sequence is stored and enumerated again on each ConverterTo call.
        /// </summary>
        public XamlToHtmlByDocument(string editableFilePath, IEnumerable<CanvasItem> fontItems)
        {
            if (string.IsNullOrWhiteSpace(editableFilePath)) throw new ArgumentNullException("editableFilePath");
            if (!File.Exists(editableFilePath)) throw new FileNotFoundException("editableFilePath");
            this.fontItems = fontItems;
            LoadEditDocument(editableFilePath);
        }

        #endregion


        #region 公共方法
        /// <summary>
        /// screenScale multiplies the text box sizes in px and the text scale. SVG and group sizes
        /// are written as percentages of the base frame and do not use it. Items of other types,
        /// and items whose id has no matching element, are skipped.
        /// </summary>
        public string ConverterTo(double screenScale)
        {
            Dictionary<string, string> writtenStyles = new Dictionary<string, string>();
            Dictionary<string, string> inlineStyles = new Dictionary<string, string>();
            foreach (CanvasItem item in this.fontItems)
            {
                //文本类型的
                if (item is FontCanvasItem)
                {
                    var fontItem = (FontCanvasItem)item;

                    // Text items match only div elements with their id. SVG and group items match
                    // an element of any kind.
                    XmlElement svgContainerElement = HtmlDocument.SelectSingleNode("//div[@id='" + fontItem.HtmlID + "']") as XmlElement;
                    if (svgContainerElement != null)
                    {
                        GetHtmlElementStyleProperty(svgContainerElement, inlineStyles);
                        // Add throws on a duplicate key, so the styles the previous text box's
                        // section write left behind are dropped first.
                        writtenStyles.Clear();
                        // A box 300 units wide at screenScale 1.5 becomes '450px'.
                        writtenStyles.Add("width", string.Format("{0}px", fontItem.HtmlWidht * screenScale));
                        writtenStyles.Add("height", string.Format("{0}px", fontItem.HtmlHeight * screenScale)); ;

                        writtenStyles.Add("-webkit-transform", string.Format("rotate({0}deg)", fontItem.Rotate));
                        writtenStyles.Add("top", string.Format("{0}%", fontItem.HtmlTopPercent));
                        writtenStyles.Add("left", string.Format("{0}%", fontItem.HtmlLeftPercent));

                        svgContainerElement.SetAttribute("style", GenerateStyleProperty(inlineStyles, writtenStyles));

                        //写入转换中心的横纵坐标
                        Point point = fontItem.GetDataPoint();//文本没有摆正前的数据
                        // These coordinates are formatted with the current culture, while
                        // line-height further down uses the invariant culture.
                        svgContainerElement.SetAttribute("data-center-x", point.X.ToString());
                        svgContainerElement.SetAttribute("data-center-y", point.Y.ToString());
                        WriteSectionElementContent(fontItem, svgContainerElement, screenScale, inlineStyles, writtenStyles);
                    }
                }
                else if (item is SvgCanvasItem)
                {
                    var svgItem = (SvgCanvasItem)item;

                    XmlElement svgElement = HtmlDocument.SelectSingleNode("//*[@id='" + svgItem.SvgID + "']") as XmlElement;
                    if (svgElement != null)
                    {
                        Dictionary<string, string> svgWrittenStyles = new Dictionary<string, string>();
                        GetHtmlElementStyleProperty(svgElement, inlineStyles);
                        // A shape 200 units wide on the 800 unit base frame gives '25%'.
                        svgWrittenStyles.Add("width", string.Format("{0}%", svgItem.SvgWidth / svgItem.BasicWidth * 100));
                        svgWrittenStyles.Add("height", string.Format("{0}%", svgItem.SvgHeight / svgItem.BasicHeight * 100));
                        svgWrittenStyles.Add("-webkit-transform", string.Format("rotate({0}deg) skew({1}deg,{2}deg)", svgItem.Rotate, svgItem.SkewAngleX, svgItem.SkewAngleY));
                        svgWrittenStyles.Add("top", string.Format("{0}%", svgItem.SvgTopPercent));
                        svgWrittenStyles.Add("left", string.Format("{0}%", svgItem.SvgLeftPercent));
                        WriteSvgElementContent(svgElement, inlineStyles, svgWrittenStyles);
                    }
                }
                else if (item is SvgGroupCanvasItem)
                {
                    var groupItem = (SvgGroupCanvasItem)item;

                    XmlElement groupElement = HtmlDocument.SelectSingleNode("//*[@id='" + groupItem.SvgID + "']") as XmlElement;
                    if (groupElement != null)
                    {
                        Dictionary<string, string> groupWrittenStyles = new Dictionary<string, string>();
                        GetHtmlElementStyleProperty(groupElement, inlineStyles);
                        groupWrittenStyles.Add("width", string.Format("{0}%", groupItem.SvgWidth / groupItem.BasicWidth * 100));
                        groupWrittenStyles.Add("height", string.Format("{0}%", groupItem.SvgHeight / groupItem.BasicHeight * 100));
                        groupWrittenStyles.Add("-webkit-transform", string.Format("rotate({0}deg) skew({1}deg,{2}deg)", groupItem.Rotate, groupItem.SkewAngleX, groupItem.SkewAngleY));
                        groupWrittenStyles.Add("top", string.Format("{0}%", groupItem.SvgTopPercent));
                        groupWrittenStyles.Add("left", string.Format("{0}%", groupItem.SvgLeftPercent));
                        WriteSvgElementContent(groupElement, inlineStyles, groupWrittenStyles);
                    }
                }
            }
            // When the moban script has no line breaks, one is added after every closing brace, so
            // each rule ends up on its own line.
            XmlNode scriptMoban = HtmlDocument.SelectSingleNode("//script[@id='moban']");
            if (scriptMoban != null && !scriptMoban.InnerText.Contains(Environment.NewLine ?? ""))
            {
                scriptMoban.InnerText = scriptMoban.InnerText.Replace("}", ("}" + Environment.NewLine));
            }
            // The doctype line is put in front of the serialized tree.
            return HtmlDocument.InnerXml.Insert(0, "<!DOCTYPE html>" + Environment.NewLine);
        }
        /// <summary>
        /// The element's style is read again here, and the written values replace the matching
        /// properties in it.
        /// </summary>
        private void WriteSvgElementContent(XmlElement contranerElement, Dictionary<string, string> inlineStyles, Dictionary<string, string> writtenStyles)
        {
            GetHtmlElementStyleProperty(contranerElement, inlineStyles);

            contranerElement.SetAttribute("style", GenerateStyleProperty(inlineStyles, writtenStyles));
        }
        #endregion
        #region private methord

        /// <summary>
        /// Writes the text item's XAML into its text div, which is the first child div of the
        /// container whose class contains 'text'. The section's formatting and line spacing go on
        /// that div, its old children are removed, and the paragraphs are written under it.
        /// </summary>
        private void WriteSectionElementContent(FontCanvasItem fontCanvasItem, XmlElement contranerElement, double screenScale, Dictionary<string, string> inlineStyles, Dictionary<string, string> writtenStyles)
        {
            //从XAML创建TestDocument,
            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(fontCanvasItem.GetXaml());
            XmlElement sectionNode = xDoc.FirstChild as XmlElement;
            Point textScale = fontCanvasItem.GetTextScale();
            XmlElement textDivElement = (contranerElement.SelectSingleNode("div[contains(@class,'text')]") as XmlElement);

            GetHtmlElementStyleProperty(textDivElement, inlineStyles);
            // This clears writtenStyles, so the box values ConverterTo just used are gone before
            // the section values are added.
            GetFormattingProperties(sectionNode.Attributes, writtenStyles);

            double fontLineSpacing = fontCanvasItem.FontLineSpacing;
            // A spacing of 1 maps to 'normal'. A spacing of 1.5 is written as '1.5', with a dot in
            // any culture.
            writtenStyles.Add("line-height", fontLineSpacing == 1 ? "normal" : fontLineSpacing.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // A scale of 1.5 with a text scale of 0.8 by 1 gives 'scale(1.2, 1.5)'.
            writtenStyles.Add("-webkit-transform", string.Format("scale({0}, {1})", screenScale * textScale.X, screenScale * textScale.Y));
            // When the inline style has entries, GenerateStyleProperty writes only keys it already
            // has. line-height is added here so the written spacing shows up. The transform shows
            // up only if the div already had one.
            if (!inlineStyles.ContainsKey("line-height")) inlineStyles.Add("line-height", "normal");
            textDivElement.SetAttribute("style", GenerateStyleProperty(inlineStyles, writtenStyles));

            if (sectionNode.HasChildNodes)
            {
                // Setting IsEmpty removes the div's current children, so the old text is replaced
                // instead of added to.
                textDivElement.IsEmpty = true;
                WriteParagraphElementContent(sectionNode, textDivElement, inlineStyles, writtenStyles);
            }

        }

        /// <summary>
        /// Each Paragraph child becomes a div. Because the inline style was just emptied, only the
        /// paragraph's own formatting is written. Child elements with other names are ignored.
        /// </summary>
        private void WriteParagraphElementContent(XmlElement sectionNode, XmlElement textDivElement, Dictionary<string, string> inlineStyles, Dictionary<string, string> writtenStyles)
        {
            //不需要保留paragraph内联样式
            inlineStyles.Clear();
            foreach (var childNode in sectionNode.ChildNodes)
            {
                if ((childNode as XmlElement).Name == "Paragraph")
                {
                    XmlElement divElement = textDivElement.OwnerDocument.CreateElement("div");
                    textDivElement.AppendChild(divElement);
                    GetFormattingProperties((childNode as XmlElement).Attributes, writtenStyles);
                    // A paragraph with no mapped attributes gets no style attribute at all.
                    if (writtenStyles.Count > 0)
                    {
                        divElement.SetAttribute("style", GenerateStyleProperty(inlineStyles, writtenStyles));
                    }
                    if ((childNode as XmlElement).HasChildNodes)
                    {
                        WriteSpanElementContent((childNode as XmlElement), divElement, inlineStyles, writtenStyles);
                    }
                }
            }

        }

        private void WriteSpanElementContent(XmlElement paragraphNode, XmlElement textElement, Dictionary<string, string> inlineStyles, Dictionary<string, string> writtenStyles)
        {
            //不需要保留run内联样式
            inlineStyles.Clear();


            XmlNodeList runNodes = paragraphNode.SelectNodes("Run");

            // A paragraph that holds a single empty Run becomes a span with a br, which keeps the
            // empty line's height in the HTML.
            if (runNodes.Count == 1 && runNodes.Item(0).InnerText.Length == 0)
            {
                XmlElement span = textElement.OwnerDocument.CreateElement("span");
                XmlElement br = textElement.OwnerDocument.CreateElement("br");
                span.AppendChild(br);
                textElement.AppendChild(span);
            }
            else
            {
                foreach (XmlElement item in runNodes)
                {
                    XmlElement span = textElement.OwnerDocument.CreateElement("span");
                    GetFormattingProperties(item.Attributes, writtenStyles);
                    var cssBackgroundColorName = "background-color";
                    // Each run's mapping starts from an empty set with no margin. So a run with a
                    // background other than transparent always gets margin '0 0 0 -1px', and a
                    // transparent one gets none.
                    if (writtenStyles.ContainsKey(cssBackgroundColorName))
                    {
                        var cssMarginName = "margin";
                        var cssMarginAttr = writtenStyles[cssBackgroundColorName];

                        if (cssMarginAttr == "transparent")
                        {
                            if (writtenStyles.ContainsKey(cssMarginName))
                                writtenStyles.Remove(cssMarginName);
                        }
                        else
                        {
                            if (!writtenStyles.ContainsKey(cssMarginName))
                                writtenStyles.Add(cssMarginName, "0 0 0 -1px");
                        }
                    }

                    if (writtenStyles.Count > 0)
                        span.SetAttribute("style", GenerateStyleProperty(inlineStyles, writtenStyles));
                    // Every character span of the run carries this same style.
                    WriteString(item.InnerText, textElement, span);

                }
            }
        }

        /// <summary>
        /// Writes one span per character, so 'ab' gives two spans with the same style: the first
        /// reuses spanElement and the second is a clone. Empty content appends nothing, and
        /// spanElement is then dropped. A character outside the Basic Multilingual Plane is split
        /// across two spans.
        /// </summary>
        private void WriteString(string content, XmlElement textElement, XmlElement spanElement)
        {

            XmlNode span;
            for (int i = 0; i < content.Length; i++)
            {
                if (i == 0)
                    span = spanElement;
                else
                    span = spanElement.Clone();
                // InnerText stores the character as text, so a character such as '<' is escaped
                // and not parsed as markup.
                span.InnerText = content[i].ToString();
                textElement.AppendChild(span);
            }
        }

        private void LoadEditDocument(string editableFilePath)
        {
            using (StreamReader sr = new StreamReader(editableFilePath))
            {
                string htmlContent = sr.ReadToEnd();

                // Content that is only whitespace throws before any parsing.
                if (string.IsNullOrWhiteSpace(htmlContent)) throw new ArgumentNullException("htmlContent is not null or Empty");
                this.HtmlDocument = HtmlParser.ParseHtml(htmlContent, true);
            }
        }


        /// <summary>
        /// Clears the target first, then splits the style on ';' and each part on ':'. 'top: 10%;
        /// left: 5%' gives top=10% and left=5%. A part with no colon, or with more than one such as
        /// a url with a scheme, is dropped. A repeated property name makes Add throw. A null
        /// element leaves the dictionary empty.
        /// </summary>
        private void GetHtmlElementStyleProperty(XmlElement htmlElement, Dictionary<string, string> inlineStyle)
        {
            inlineStyle.Clear();//清空现有的inlinstyle
            if (htmlElement != null && htmlElement.HasAttribute("style"))
            {
                string[] propertys = htmlElement.GetAttribute("style").Split(';');
                if (propertys.Length > 0)
                {
                    foreach (string property in propertys)
                    {
                        string[] strs = property.Split(':');
                        if (strs.Length == 2)
                        {
                            inlineStyle.Add(strs[0].Trim(), strs[1].Trim());
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Clears the target, then maps known XAML attributes to CSS and ignores the rest. FontSize
        /// 16 becomes font-size 16px, and FontWeight Bold becomes bold. Any TextDecorations value
        /// is written as underline.
        /// </summary>
        private void GetFormattingProperties(XmlAttributeCollection attributeCollection, Dictionary<string, string> writtenStyle)
        {
            writtenStyle.Clear();//清空现有的writtenStyle

            foreach (XmlAttribute attribute in attributeCollection)
            {
                switch (attribute.Name)
                {
                    case "Background":
                        writtenStyle.Add("background-color", ParseXamlColor(attribute.Value)); break;
                    case "FontFamily":
                        writtenStyle.Add("font-family", attribute.Value); break;
                    case "FontStyle":
                        writtenStyle.Add("font-style", attribute.Value.ToLower()); break;
                    case "FontWeight":
                        writtenStyle.Add("font-weight", attribute.Value.ToLower()); break;
                    case "FontSize":
                        writtenStyle.Add("font-size", attribute.Value + "px"); break;
                    case "Foreground":
                        writtenStyle.Add("color", ParseXamlARGB(attribute.Value)); break;
                    case "TextDecorations":
                        writtenStyle.Add("text-decoration", "underline"); break; //下划线
                    case "TextIndent":
                        writtenStyle.Add("text-indent", attribute.Value); break; //替代文本缩进距离
                    case "TextAlignment":
                        writtenStyle.Add("text-align", attribute.Value); break;
                }
            }
        }


        //如果inlinstyle 里面存在需要writtenStyle 中key  则将writtenStyle 中key所对应的value覆盖inlinstyle中key所对应的value
        private string GenerateStyleProperty(Dictionary<string, string> inlineStyle, Dictionary<string, string> writtenStyle)
        {
            // When the inline style has entries, written keys it lacks are dropped. Inline {top:0;
            // color:red} with written {top:10%; width:50%} gives 'top : 10%; color : red; '. With
            // no inline style, every written value appears; when both are empty, the result is a
            // single space.
            StringBuilder styleBuilder = new StringBuilder();

            if (inlineStyle.Count > 0)
            {
                //强制替换内联样式
                foreach (var key in inlineStyle.Keys)
                {
                    if (writtenStyle != null && writtenStyle.ContainsKey(key))
                    {
                        styleBuilder.Append(key + " : " + writtenStyle[key] + "; ");
                        ;
                    }
                    else
                        styleBuilder.Append(key + " : " + inlineStyle[key] + "; ");
                }
            } //没有内联样式输出排版样式
            else if (inlineStyle.Count == 0 && writtenStyle.Count > 0)
            {
                foreach (var key in writtenStyle.Keys)
                {
                    styleBuilder.Append(key + " : " + writtenStyle[key] + "; ");
                }
            }
            else return " ";

            return styleBuilder.ToString();
        }
        #endregion

        #region Color卷积
        /// <summary>
        /// 转换xaml color 到css color
        /// </summary>
        private string ParseXamlColor(string color)
        {
            // '#FF336699' becomes '#336699', because the first two hex digits are dropped. A value
            // whose first two hex digits are '00' becomes 'transparent'. Values without a leading
            // '#', such as named colors, pass through unchanged.
            if (color.StartsWith("#"))
            {
                if (color.TrimStart('#').StartsWith("00"))
                {
                    color = "transparent";
                }
                else
                    color = "#" + color.Substring(3);
            }
            return color;
        }

        private string ParseXamlARGB(string color)
        {
            if (color.StartsWith("#"))
            {
                // '#80FF0000' gives A 128, and 128 / 255 rounded to one decimal is 0.5, so the
                // result is 'rgba(255,0,0,0.5)'. The decimal is formatted with the current
                // culture.
                Color tempcolor = (Color)ColorConverter.ConvertFromString(color);
                color = string.Format("rgba({0},{1},{2},{3})", tempcolor.R, tempcolor.G, tempcolor.B, Math.Round(tempcolor.A / 255.0, 1));
            }
            return color;
        }
        #endregion
    }
}
