/*
 * Turns HTML markup that describes a canvas into a flat list of CanvasItem objects. ConverterTo
 * parses the HTML once and then walks it in a fixed order. Each textBox div becomes a
 * FontCanvasItem whose inner text div is rebuilt as a XAML Section string. Each svgPanel div
 * becomes a group item holding its own child graphics. Top-level svgelement divs and svg elements
 * become SvgCanvasItem objects. Every path reads inline CSS through GetElementProperties into a
 * Hashtable, and the converters pull position, rotation, skew, z-index, background and opacity
 * from that table.
 */
namespace WelteTra.Components.FontPropertyEdit
{
    using WelteTra.Primitives.Controls;
    using WelteTra.Primitives.MarkupConverter;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Xml;


    /// <summary>
    /// Converts HTML markup into XAML markup
    /// </summary>
    public class HtmlToXamlConverter : IHtmlToXamlConverter
    {
        /// <summary>
        /// XML namespace given to every XAML element that GeneratXaml and AddBlock create, so the
        /// serialized Section is in the WPF presentation namespace.
        /// </summary>
        private readonly string _xamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        /// <summary>
        /// Convert a html string into xaml canvasitems
        /// </summary>
        /// <param name="htmlStr"></param>
        /// <returns>A List of CanvasItem</returns>
        public IEnumerable<CanvasItem> ConverterTo(string htmlStr)
        {
            List<CanvasItem> items = new List<CanvasItem>();
            XmlElement rootDiv = HtmlParser.ParseHtml(htmlStr,false);

            // The leading // searches the whole parsed tree. The class must equal textBox exactly,
            // so a div with extra classes is not matched.
            XmlNodeList itemDivs = rootDiv.SelectNodes("//div[@class='textBox']");

            foreach (XmlElement item in itemDivs)
            {
                FontCanvasItem canvasItem = new FontCanvasItem();
                // The item is added before its XAML is built, so text boxes keep their document
                // order in the list. GeneratXaml also sets the item's id, location, z-index and
                // font settings as side effects.
                items.Add(canvasItem);

                string _xaml = GeneratXaml(item, canvasItem);
                //setvalue
                canvasItem.LoadXaml(_xaml);
            }

            // Groups follow all text boxes in the returned list, then standalone div graphics,
            // then svg elements. Within each kind, XPath document order is kept.
            ConverterDivToGroup(rootDiv, ref items);

            // With the default class svgelement and exact class matching, divs marked
            // svgchildelement inside panels are not picked up a second time here.
            ConverterDivToGraphic(rootDiv, ref items);

            ConverterSvgToGraphic(rootDiv, ref items);
            return items;
        }

        /// <summary>
        /// Builds one SvgGroupCanvasItem per svgPanel div. It uses the same position, z-index,
        /// skew, background and opacity rules as ConverterDivToGraphic, then fills the group with
        /// that panel's own child graphics.
        /// </summary>
        private void ConverterDivToGroup(XmlElement HtmlDocument, ref List<CanvasItem> items)
        {
            // The // prefix makes the search absolute, so the element passed in does not narrow
            // it.
            XmlNodeList itemDivs = HtmlDocument.SelectNodes("//div[@class='svgPanel']");

            foreach (XmlElement item in itemDivs)
            {
                SvgGroupCanvasItem canvasItem = new SvgGroupCanvasItem();
                Hashtable itemProperties;
                GetElementProperties(item, out itemProperties);
                double rotate = 0;
                if (itemProperties.ContainsKey("rotate"))
                {
                    rotate = Double.Parse(itemProperties["rotate"].ToString());
                }
                canvasItem.SetSvgID(item.GetAttribute("id"));
                // Precondition: width, height, top and left must all be in the style. A missing
                // key gives null from the Hashtable, and the ToString call then throws. Top and
                // left lose a trailing percent sign first, so 25% parses as 25.
                canvasItem.Setlocation(Double.Parse(itemProperties["width"].ToString()), Double.Parse(itemProperties["height"].ToString()),
                    Double.Parse(itemProperties["top"].ToString().TrimEnd('%')), Double.Parse(itemProperties["left"].ToString().TrimEnd('%')), rotate);
                // z-index defaults to 0 when the style has none.
                int Index = 0;
                if (itemProperties.ContainsKey("z-index"))
                    Index = int.Parse(itemProperties["z-index"].ToString());
                canvasItem.SetIndex(Index);

                // Skew on either axis defaults to 0 when absent.
                double skewX = 0;
                double skewY = 0;
                if (itemProperties.ContainsKey("skewX"))
                    skewX = double.Parse(itemProperties["skewX"].ToString());
                if (itemProperties.ContainsKey("skewY"))
                    skewY = double.Parse(itemProperties["skewY"].ToString());
                canvasItem.SetSkew(skewX, skewY);


                //background brush
                if (itemProperties.ContainsKey("background"))
                {
                    string background = itemProperties["background"].ToString();
                    // The background text goes straight to BrushConverter. A result that is not a
                    // Brush becomes null through the as cast.
                    canvasItem.SetBackground(new BrushConverter().ConvertFromString(background) as Brush);
                }

                if (itemProperties.ContainsKey("opacity"))
                {
                    double opacity = Double.Parse(itemProperties["opacity"].ToString());
                    canvasItem.SetOpacity(opacity);
                }

                // Children are collected in a separate list so they belong to the group rather
                // than to the top-level items list.
                List<CanvasItem> groupItems = new List<CanvasItem>();
                // The XPath starts with ".//", so when called on one panel it matches
                // "svgchildelement" nodes inside this panel only.
                ConverterDivToGraphic(item, ref groupItems, "svgchildelement");
                ConverterSvgToGraphic(item, ref groupItems, "svgchildelement");

                //禁止选择对象
                groupItems.ForEach(t => t.SelectEnable = false);

                canvasItem.AddSvgElement(groupItems);

                items.Add(canvasItem);
            }
        }

        /// <summary>
        /// Creates an SvgCanvasItem for each descendant div of the given element whose class equals
        /// className exactly; the .// prefix keeps the search inside that element. It reads the
        /// same inline-style keys as the group path and has the same required width, height, top
        /// and left.
        /// </summary>
        private void ConverterDivToGraphic(XmlElement HtmlDocument, ref List<CanvasItem> items,string className="svgelement")
        {
            XmlNodeList itemDivs = HtmlDocument.SelectNodes(".//div[@class='" + className + "']");

            foreach (XmlElement item in itemDivs)
            {
                SvgCanvasItem canvasItem = new SvgCanvasItem();

                Hashtable itemProperties;
                GetElementProperties(item, out itemProperties);

                double rotate = 0;
                if (itemProperties.ContainsKey("rotate"))
                {
                    rotate = Double.Parse(itemProperties["rotate"].ToString());
                }
                canvasItem.SetSvgID(item.GetAttribute("id"));
                canvasItem.Setlocation(Double.Parse(itemProperties["width"].ToString()), Double.Parse(itemProperties["height"].ToString()),
                    Double.Parse(itemProperties["top"].ToString().TrimEnd('%')), Double.Parse(itemProperties["left"].ToString().TrimEnd('%')), rotate);


                int Index = 0;
                if (itemProperties.ContainsKey("z-index"))
                    Index = int.Parse(itemProperties["z-index"].ToString());
                canvasItem.SetIndex(Index);

                double skewX = 0;
                double skewY = 0;
                if (itemProperties.ContainsKey("skewX"))
                    skewX = double.Parse(itemProperties["skewX"].ToString());
                if (itemProperties.ContainsKey("skewY"))
                    skewY = double.Parse(itemProperties["skewY"].ToString());
                canvasItem.SetSkew(skewX, skewY);

                //background brush
                if (itemProperties.ContainsKey("background"))
                {
                    string background = itemProperties["background"].ToString();
                    canvasItem.SetBackground(new BrushConverter().ConvertFromString(background) as Brush);
                }
                // Opacity is applied only when present; otherwise no SetOpacity call is made.
                if (itemProperties.ContainsKey("opacity"))
                {
                    double opacity = Double.Parse(itemProperties["opacity"].ToString());
                    canvasItem.SetOpacity(opacity);
                }
                items.Add(canvasItem);
            }
        }

        /// <summary>
        /// Handles svg elements rather than divs. The geometry inside each one is rebuilt by
        /// CreateSvgViewbox, whose out parameter also supplies the style table used for position,
        /// rotation, skew, z-index and background. Unlike the div paths, opacity is not read here.
        /// </summary>
        private void ConverterSvgToGraphic(XmlElement HtmlDocument, ref List<CanvasItem> items,string className= "svgelement")
        {
            XmlNodeList itemDivs = HtmlDocument.SelectNodes(".//svg[@class='"+ className + "']");

            foreach (XmlElement item in itemDivs)
            {
                SvgCanvasItem canvasItem = new SvgCanvasItem();
                Hashtable svgProperties;
                // svgProperties is filled even when the returned viewbox is null, so the position
                // code below still has its table for an svg with no child elements.
                SvgViewbox svgViewbox = CreateSvgViewbox(item, out svgProperties);
                // A null viewbox means the svg had no descendant elements. The item is then added
                // without an SVG element set.
                if (svgViewbox != null)
                {
                    double viewBoxleft = 0;
                    double viewBoxtop = 0;
                    double viewBoxright = 0;
                    double viewBoxbottom = 0;
                    // Any viewBox component missing from the table defaults to 0 before SetSize.
                    if (svgProperties.ContainsKey("viewBox-left"))
                        viewBoxleft = Double.Parse(svgProperties["viewBox-left"].ToString());
                    if (svgProperties.ContainsKey("viewBox-top"))
                        viewBoxtop = Double.Parse(svgProperties["viewBox-top"].ToString());
                    if (svgProperties.ContainsKey("viewBox-right"))
                        viewBoxright = Double.Parse(svgProperties["viewBox-right"].ToString());
                    if (svgProperties.ContainsKey("viewBox-bottom"))
                        viewBoxbottom = Double.Parse(svgProperties["viewBox-bottom"].ToString());
                    svgViewbox.SetSize(viewBoxleft, viewBoxtop, viewBoxright, viewBoxbottom);

                    canvasItem.SetSvgElement(svgViewbox);
                }

                double rotate = 0;
                if (svgProperties.ContainsKey("rotate"))
                {
                    rotate = Double.Parse(svgProperties["rotate"].ToString());
                }

                canvasItem.SetSvgID(item.GetAttribute("id"));
                canvasItem.Setlocation(Double.Parse(svgProperties["width"].ToString()), Double.Parse(svgProperties["height"].ToString()),
                    Double.Parse(svgProperties["top"].ToString().TrimEnd('%')), Double.Parse(svgProperties["left"].ToString().TrimEnd('%')), rotate);


                int Index = 0;
                if (svgProperties.ContainsKey("z-index"))
                    Index = int.Parse(svgProperties["z-index"].ToString());
                canvasItem.SetIndex(Index);

                double skewX = 0;
                double skewY = 0;
                if (svgProperties.ContainsKey("skewX"))
                    skewX = double.Parse(svgProperties["skewX"].ToString());
                if (svgProperties.ContainsKey("skewY"))
                    skewY = double.Parse(svgProperties["skewY"].ToString());
                canvasItem.SetSkew(skewX, skewY);

                //background brush
                if (svgProperties.ContainsKey("background"))
                {
                    string background = svgProperties["background"].ToString();
                    canvasItem.SetBackground(new BrushConverter().ConvertFromString(background) as Brush);
                }
                items.Add(canvasItem);
            }
        }

        /// <summary>
        /// Reads the svg element's inline style and its viewBox attribute into svgProperties, then
        /// draws every descendant element into a new SvgViewbox. Returns null when there are no
        /// descendants.
        /// </summary>
        private SvgViewbox CreateSvgViewbox(XmlElement xmlElement, out Hashtable svgProperties)
        {
            SvgViewbox svgViewbox = null;
            GetElementProperties(xmlElement, out svgProperties);
            //viewBox
            string viewBox = GetAttribute(xmlElement, "viewBox");
            if (!string.IsNullOrEmpty(viewBox))
            {
                HtmlCssParser.ParseCssViewBoxProperty("viewBox", viewBox, svgProperties);
            }

            // GetElementsByTagName with * returns all descendants in document order, not just
            // direct children. Shapes nested in g elements are therefore included, and the g
            // elements themselves are visited too.
            XmlNodeList elementslist = xmlElement.GetElementsByTagName("*");

            if (elementslist != null && elementslist.Count > 0)
            {
                svgViewbox = new SvgViewbox();
                foreach (XmlElement childElement in elementslist)
                {
                    Hashtable localProperties = GetSvgProperties(childElement);

                    //stroke-width,stroke,fill
                    double strokeThickness = 0;
                    // Defaults apply when the element gives none: stroke width 0, with black
                    // stroke and black fill.
                    Brush strokeBrush = Brushes.Black;
                    Brush fillBrush = Brushes.Black;
                    if (localProperties.ContainsKey("stroke-width"))
                        strokeThickness = double.Parse(localProperties["stroke-width"].ToString());
                    if (localProperties.ContainsKey("stroke"))
                        strokeBrush = new BrushConverter().ConvertFromString(localProperties["stroke"].ToString()) as Brush;
                    if (localProperties.ContainsKey("fill"))
                        fillBrush = new BrushConverter().ConvertFromString(localProperties["fill"].ToString()) as Brush;

                    double x, y, width, height;
                    switch (childElement.Name)
                    {
                        // A circle becomes its bounding box. For example, cx 50, cy 40 and r 10
                        // give left 40, top 30 and a diameter of 20, passed as one size.
                        case "circle"://ellipse
                            double centerX = GetSize(localProperties, "cx");
                            double centerY = GetSize(localProperties, "cy");
                            double r = GetSize(localProperties, "r");
                            svgViewbox.CreateEllipse(centerX - r, centerY - r, r * 2, strokeThickness, strokeBrush, fillBrush);
                            break;
                        // A path without a d value is skipped. The d string goes to CreatePath
                        // unparsed.
                        case "path":
                            if (localProperties.ContainsKey("d"))
                            {
                                string path = localProperties["d"].ToString();
                                svgViewbox.CreatePath(path, strokeThickness, strokeBrush, fillBrush);
                            }
                            break;
                        case "rect":
                        // Any other element name, such as g, line or text, falls through to the
                        // rectangle branch. It uses x, y, width and height, each 0 when missing.
                        default:
                            x = GetSize(localProperties, "x");
                            y = GetSize(localProperties, "y");
                            width = GetSize(localProperties, "width");
                            height = GetSize(localProperties, "height");
                            svgViewbox.CreateRectangle(x, y, width, height, strokeThickness, strokeBrush, fillBrush);
                            break;
                    }
                }
            }

            return svgViewbox;
        }

        /// <summary>
        /// Returns 0 when the key is absent; otherwise it parses the stored value with the current
        /// culture.
        /// </summary>
        private double GetSize(Hashtable localProperties, string key)
        {
            double result = 0;
            if (localProperties.ContainsKey(key))
                result = Double.Parse(localProperties[key].ToString());
            return result;
        }

        /// <summary>
        /// Merges inline style with the SVG geometry attributes cx, cy, r, d, x, y, width and
        /// height into one table. The attributes are added after the style has been parsed.
        /// </summary>
        private Hashtable GetSvgProperties(XmlElement htmlElement)
        {
            Hashtable localProperties;
            GetElementProperties(htmlElement, out localProperties);
            if (localProperties == null)
                localProperties = new Hashtable();

            //cx
            string cx = GetAttribute(htmlElement, "cx");
            SvgProperties("cx", cx, ref localProperties);
            //cy
            string cy = GetAttribute(htmlElement, "cy");
            SvgProperties("cy", cy, ref localProperties);
            //r
            string r = GetAttribute(htmlElement, "r");
            SvgProperties("r", r, ref localProperties);
            //d
            string d = GetAttribute(htmlElement, "d");
            SvgProperties("d", d, ref localProperties);
            //x
            string x = GetAttribute(htmlElement, "x");
            SvgProperties("x", x, ref localProperties);
            //y
            string y = GetAttribute(htmlElement, "y");
            SvgProperties("y", y, ref localProperties);
            //width
            string width = GetAttribute(htmlElement, "width");
            SvgProperties("width", width, ref localProperties);
            //height
            string height = GetAttribute(htmlElement, "height");
            SvgProperties("height", height, ref localProperties);

            return localProperties;
        }

        /// <summary>
        /// Empty or missing attribute values are ignored. Numeric geometry goes through
        /// ParseCssSize with its own name as the key, starting at position 0. The d value is stored
        /// as raw text, and any other name is dropped.
        /// </summary>
        private void SvgProperties(string attribute, string attributeValue, ref Hashtable localProperties)
        {
            if (string.IsNullOrEmpty(attributeValue))
                return;
            int index = 0;
            switch (attribute)
            {
                case "cx":
                case "cy":
                case "x":
                case "y":
                case "width":
                case "height":
                case "r":
                    HtmlCssParser.ParseCssSize(attributeValue, ref index, localProperties, attribute);
                    break;
                case "d":
                    localProperties.Add(attribute, attributeValue);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds the XAML Section for one textBox div and configures the FontCanvasItem along the
        /// way. Id, location and z-index come from the outer div. Scale, line spacing, font size,
        /// font family and the initial left/top style come from its inner text div. Returns the
        /// serialized Section document.
        /// </summary>
        private string GeneratXaml(XmlElement xmlElement, FontCanvasItem fontCanvasItem)
        {
            XmlDocument xamlDocument = new XmlDocument();
            XmlElement xamlElement = xamlDocument.CreateElement(null, "Section", _xamlNamespace);
            // The Section keeps whitespace as written, turns kerning off and uses tabular numerals
            // for the whole text.
            xamlElement.SetAttribute("xml:space", "preserve");
            xamlElement.SetAttribute("Typography.Kerning", "False");
            xamlElement.SetAttribute("Typography.NumeralAlignment", "Tabular");
            Hashtable itemProperties;
            GetElementProperties(xmlElement, out itemProperties);

            if (itemProperties.ContainsKey("z-index"))
            {
                int Index = int.Parse(itemProperties["z-index"].ToString());
                // The outer div's z-index is set as Panel.ZIndex on the item itself, rather than
                // through SetIndex as the graphic items do.
                Panel.SetZIndex(fontCanvasItem, Index);
            }
            double rotate = 0;
            if (itemProperties.ContainsKey("rotate"))
            {
                rotate = Double.Parse(itemProperties["rotate"].ToString());
            }
            fontCanvasItem.SetHtmlID(xmlElement.GetAttribute("id"));
            fontCanvasItem.Setlocation(Double.Parse(itemProperties["width"].ToString()), Double.Parse(itemProperties["height"].ToString()),
                        Double.Parse(itemProperties["top"].ToString().TrimEnd('%')), Double.Parse(itemProperties["left"].ToString().TrimEnd('%')), rotate);

            // Only direct child divs whose class contains text are considered, and the first one
            // is used. If none exists, textElement is null and the next GetElementProperties call
            // fails inside GetAttribute.
            XmlElement textElement = (xmlElement.SelectSingleNode("div[contains(@class,'text')]") as XmlElement);

            // itemProperties is replaced here, so everything below reads the inner text div's
            // style, not the outer textBox's.
            GetElementProperties(textElement, out itemProperties);

            // scale stays empty when absent and is still passed to SetTextScale.
            string scale = string.Empty;
            if (itemProperties.ContainsKey("scale"))
            {
                scale = itemProperties["scale"].ToString();
            }
            
            if (itemProperties.ContainsKey("line-height"))
            {
                // line-height is parsed with the invariant culture, unlike the other numbers in
                // this class, which use the current culture.
                fontCanvasItem.FontLineSpacing=Double.Parse(itemProperties["line-height"].ToString(), System.Globalization.CultureInfo.InvariantCulture);
            }

            if (itemProperties.ContainsKey("font-size"))
            {
                // Strips px before parsing, so a stored value of 14px becomes 14.
                fontCanvasItem.SetRichtextBoxFontSize(Double.Parse(itemProperties["font-size"].ToString().Replace("px", "")));
            }

            if (itemProperties.ContainsKey("font-family"))
            {
                fontCanvasItem.SetRichtextBoxfontFamily(itemProperties["font-family"].ToString());
            }

            fontCanvasItem.SetTextScale(scale);
            // Font attributes from the text div go onto the Section. With isInitialStyle true, the
            // div's left and top come back as a style string for SetInitialStyle.
            string initialStyle = ApplyLocalProperties(xamlElement, itemProperties, true);
            fontCanvasItem.SetInitialStyle(initialStyle);

            // Content is added before the Section becomes the document element, and OuterXml then
            // yields the whole Section markup.
            AddBlock(xamlElement, textElement);

            xamlDocument.AppendChild(xamlElement);

            return xamlDocument.OuterXml;
        }

        /// <summary>
        /// Recursively mirrors HTML children into XAML: text nodes become text, div becomes
        /// Paragraph and span becomes Run. Any other element is skipped together with everything
        /// inside it. Each new element gets its own inline style and is appended to the parent only
        /// after its children are filled.
        /// </summary>
        private void AddBlock(XmlElement parentxmlElement, XmlNode xmlElement)
        {
            Hashtable localProperties = new Hashtable();

            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                if (childNode is XmlText)
                {
                    AddTextRun(parentxmlElement, childNode.Value);
                }
                else if (childNode is XmlElement)
                {
                    XmlElement xamlChildElement = null;
                    switch (childNode.Name)
                    {
                        case "div":
                            xamlChildElement = parentxmlElement.OwnerDocument.CreateElement(null, "Paragraph", _xamlNamespace);
                            break;
                        case "span":
                            xamlChildElement = parentxmlElement.OwnerDocument.CreateElement(null, "Run", _xamlNamespace);
                            break;
                        default:
                            break;
                    }

                    if (xamlChildElement != null)
                    {
                        if (xamlChildElement.LocalName == "Paragraph")
                        {
                            // Every Paragraph produced here is marked KeepWithNext.
                            xamlChildElement.SetAttribute("KeepWithNext", "True");
                        }

                        GetElementProperties((XmlElement)childNode, out localProperties);
                        ApplyLocalProperties(xamlChildElement, localProperties);

                        if (childNode.Name == "span")
                        {
                            // A span with no children or only whitespace text gets a single space
                            // instead of its content, so its Run is not left without text.
                            if (childNode.HasChildNodes == false || string.IsNullOrWhiteSpace(childNode.InnerText))
                            {
                                AddTextRun(xamlChildElement, " ");
                            }
                            else
                            {
                                AddBlock(xamlChildElement, childNode);
                            }
                        }
                        else
                            AddBlock(xamlChildElement, childNode);


                        parentxmlElement.AppendChild(xamlChildElement);
                    }
                }
            }
        }

        /// <summary>
        /// Cleans text before adding it: control characters are removed and non-breaking spaces
        /// become ordinary spaces. Text left empty adds no node. For example, a tab between a and b
        /// gives ab.
        /// </summary>
        private void AddTextRun(XmlElement xamlElement, string textData)
        {
            // Remove control characters, replace non-breakable space with regular space
            for (int i = 0; i < textData.Length; i++)
            {
                if (Char.IsControl(textData[i]))
                {
                    // i-- steps back after the removal so the character that moved into position i
                    // is checked too. Without it, the second of two adjacent control characters
                    // would remain.
                    textData = textData.Remove(i--, 1);
                }
            }

            textData = textData.Replace('\xA0', ' ');


            //Текст не должен быть нулевой длины
            if (textData.Length > 0)
            {
                xamlElement.AppendChild(xamlElement.OwnerDocument.CreateTextNode(textData));
            }
        }

        /// <summary>
        /// Decomposes the element's style attribute into a fresh Hashtable, which is both assigned
        /// to the out parameter and returned. Declarations are split on semicolons and then on
        /// colons. A declaration that does not split into exactly two parts, such as one whose
        /// value contains a colon, is dropped. Names are trimmed and lowercased, and values are
        /// trimmed and unquoted. Names with an empty case, or no case at all, add nothing.
        /// </summary>
        private Hashtable GetElementProperties(XmlElement htmlElement, out Hashtable localProperties)
        {
            localProperties = new Hashtable();

            // Decompose inline css styles into set of css properties
            string styleAttribute = GetAttribute(htmlElement, "style");
            // An element without a style attribute yields an empty table.
            if (styleAttribute != null)
            {
                string[] styleValues = styleAttribute.Split(';');
                for (int i = 0; i < styleValues.Length; i++)
                {
                    string[] styleNameValue = styleValues[i].Split(':');
                    if (styleNameValue.Length == 2)
                    {
                        string styleName = styleNameValue[0].Trim().ToLower();
                        string styleValue = HtmlCssParser.UnQuote(styleNameValue[1].Trim());
                        // Each declaration starts parsing at position 0 of its own value.
                        int index = 0;
                        switch (styleName)
                        {
                            case "font":
                                HtmlCssParser.ParseCssFont(styleValue, localProperties);
                                break;

                            case "font-family":
                                HtmlCssParser.ParseCssFontFamily(styleValue, ref index, localProperties);
                                break;

                            case "font-size":
                                HtmlCssParser.ParseCssSize(styleValue, ref index, localProperties, "font-size");
                                break;

                            case "font-style":
                                HtmlCssParser.ParseCssFontStyle(styleValue, ref index, localProperties);
                                break;

                            case "font-weight":
                                HtmlCssParser.ParseCssFontWeight(styleValue, ref index, localProperties);
                                break;

                            case "font-variant":
                                HtmlCssParser.ParseCssFontVariant(styleValue, ref index, localProperties);
                                break;

                            case "line-height":
                                HtmlCssParser.ParseCssSize(styleValue, ref index, localProperties, "line-height");
                                break;

                            case "word-spacing":
                                break;

                            case "letter-spacing":
                                break;

                            case "color":
                                HtmlCssParser.ParseCssColor(styleValue, ref index, localProperties, "color");
                                break;

                            case "text-decoration":
                                HtmlCssParser.ParseCssTextDecoration(styleValue, ref index, localProperties);
                                break;

                            case "text-transform":
                                HtmlCssParser.ParseCssTextTransform(styleValue, ref index, localProperties);
                                break;

                            case "background-color":
                                HtmlCssParser.ParseCssColor(styleValue, ref index, localProperties, "background-color");
                                break;
                            case "background":
                                HtmlCssParser.ParseCssBackground(styleValue, ref index, localProperties);
                                break;

                            case "text-align":
                                HtmlCssParser.ParseCssTextAlign(styleValue, ref index, localProperties);
                                break;

                            case "vertical-align":
                                HtmlCssParser.ParseCssVerticalAlign(styleValue, ref index, localProperties);
                                break;

                            case "text-indent":
                                HtmlCssParser.ParseCssSize(styleValue, ref index, localProperties, "text-indent", false);
                                break;
                            case "width":
                            case "height":
                                HtmlCssParser.ParseCssSize(styleValue, ref index, localProperties, styleName);
                                break;
                            case "margin":
                                HtmlCssParser.ParseCssRectangleProperty(styleValue, ref index, localProperties, styleName);
                                break;
                            case "margin-top":
                            case "margin-right":
                            case "margin-bottom":
                            case "margin-left":
                                HtmlCssParser.ParseCssSize(styleValue, ref index, localProperties, styleName);
                                break;
                            case "padding":
                                HtmlCssParser.ParseCssRectangleProperty(styleValue, ref index, localProperties, styleName);
                                break;
                            case "padding-top":
                            case "padding-right":
                            case "padding-bottom":
                            case "padding-left":
                                HtmlCssParser.ParseCssSize(styleValue, ref index, localProperties, styleName);
                                break;
                            case "border":
                                HtmlCssParser.ParseCssBorder(styleValue, ref index, localProperties);
                                break;
                            case "border-style":
                            case "border-width":
                            case "border-color":
                                HtmlCssParser.ParseCssRectangleProperty(styleValue, ref index, localProperties, styleName);
                                break;
                            case "border-top":
                            case "border-right":
                            case "border-left":
                            case "border-bottom":
                                break;
                            case "border-top-style":
                            case "border-right-style":
                            case "border-left-style":
                            case "border-bottom-style":
                            case "border-top-color":
                            case "border-right-color":
                            case "border-left-color":
                            case "border-bottom-color":
                            case "border-top-width":
                            case "border-right-width":
                            case "border-left-width":
                            case "border-bottom-width":
                                break;
                            case "display":
                                break;
                            case "float":
                                HtmlCssParser.ParseCssFloat(styleValue, ref index, localProperties);
                                break;
                            case "clear":
                                HtmlCssParser.ParseCssClear(styleValue, ref index, localProperties);
                                break;
                            case "-webkit-transform":
                            case "transform":
                                // Both transform spellings go to the same parser, with the
                                // property name passed through.
                                HtmlCssParser.ParseWebkittransform(styleValue, ref index, localProperties,styleName);
                                break;
                            case "top":
                            case "left":
                                HtmlCssParser.ParseCssSize(styleValue, ref index, localProperties, styleName);
                                break;
                            case "z-index":
                                HtmlCssParser.ParseIndex(styleValue, localProperties, styleName);
                                break;

                            //SVG STYLE
                            case "stroke":
                                HtmlCssParser.ParseCssColor(styleValue, ref index, localProperties, styleName);
                                break;
                            case "fill":
                                // The value none is not passed to ParseCssColor; a fixed color
                                // string is stored under fill instead.
                                if(styleValue=="none")
                                    localProperties[styleName] = "#00FFFFFF";
                                else
                                    HtmlCssParser.ParseCssColor(styleValue, ref index, localProperties, styleName);
                                break;
                            case "stroke-width":
                                HtmlCssParser.ParseCssSize(styleValue, ref index, localProperties, styleName);
                                break;
                            //文字透明
                            case "opacity":
                                // Opacity is read with the size parser under the key opacity.
                                HtmlCssParser.ParseCssSize(styleValue, ref index, localProperties, styleName);
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            return localProperties;
        }

        /// <summary>
        /// Copies recognized properties onto a XAML element as attributes. Font family, style,
        /// weight, size and text-align are written as given, while color and background-color are
        /// written only if they convert to the property's type. Width, height, rotate, margins and
        /// font-variant produce nothing. Returns the collected left/top text when isInitialStyle is
        /// true, and an empty string otherwise.
        /// </summary>
        private string ApplyLocalProperties(XmlElement xamlElement, Hashtable localProperties,bool isInitialStyle=false)
        {
            IDictionaryEnumerator propertyEnumerator = localProperties.GetEnumerator();
            //left/top
            string initialStyle = string.Empty;
            while (propertyEnumerator.MoveNext())
            {
                // Hashtable enumeration order is not defined, so left and top may appear in either
                // order. For example, left 10% and top 5% give left:10%; top:5%; or the two parts
                // swapped.
                switch ((string)propertyEnumerator.Key)
                {
                    case "font-family":
                        xamlElement.SetAttribute("FontFamily", (string)propertyEnumerator.Value);
                        break;
                    case "font-style":
                        xamlElement.SetAttribute("FontStyle", (string)propertyEnumerator.Value);
                        break;
                    case "font-variant":
                        break;
                    case "font-weight":
                        xamlElement.SetAttribute("FontWeight", (string)propertyEnumerator.Value);
                        break;
                    case "font-size":
                        xamlElement.SetAttribute("FontSize", (string)propertyEnumerator.Value);
                        break;
                    case "color":
                        SetPropertyValue(xamlElement, TextElement.ForegroundProperty, (string)propertyEnumerator.Value);
                        break;
                    case "background-color":
                        SetPropertyValue(xamlElement, TextElement.BackgroundProperty, (string)propertyEnumerator.Value);
                        break;
                    case "text-align":
                        xamlElement.SetAttribute("TextAlignment", (string)propertyEnumerator.Value);
                        break;
                    case "width":
                        break;
                    case "height":
                        break;
                    case "rotate":
                        break;
                        //position
                    case "left":
                        if (isInitialStyle)
                        {
                            initialStyle += string.Format("left:{0}; ", propertyEnumerator.Value);
                        }
                        break;
                    case "top":
                        if (isInitialStyle)
                        {
                            initialStyle += string.Format("top:{0}; ", propertyEnumerator.Value);
                        }
                        break;
                    case "margin-top":
                        break;

                    case "margin-right":
                        break;

                    case "margin-bottom":
                        break;

                    case "margin-left":
                        break;
                }
                
            }
            //save initiali style
            return initialStyle;
        }

        /// <summary>
        /// Case-insensitive attribute lookup that returns the value of the first matching
        /// attribute, or null when there is none. A null element throws when its Attributes are
        /// read.
        /// </summary>
        public static string GetAttribute(XmlElement element, string attributeName)
        {
            attributeName = attributeName.ToLower();
            for (int i = 0; i < element.Attributes.Count; i++)
            {
                if (element.Attributes[i].Name.ToLower() == attributeName)
                {
                    return element.Attributes[i].Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the attribute only when the string converts to the dependency property's type,
        /// using the property's own name, so color maps to Foreground and background-color to
        /// Background. The original string is saved, not the converted value. A conversion that
        /// throws or returns null writes nothing.
        /// </summary>
        private void SetPropertyValue(XmlElement xamlElement, DependencyProperty property, string stringValue)
        {
            TypeConverter propertyConverter = TypeDescriptor.GetConverter(property.PropertyType);
            try
            {
                // Check whether the string is convertible to the target type
                object value = propertyConverter.ConvertFromInvariantString(stringValue);
                if (value != null)
                {
                    // Nice enough formatted string to save in xaml
                    xamlElement.SetAttribute(property.Name, stringValue);
                }
            }
            catch (Exception)
            {
                // Not a valid value; drop it silently
            }
        }
    }
}
