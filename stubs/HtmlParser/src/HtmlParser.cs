// Stand-in for the HTML parser of the HTML/XAML markup converter (outside code, served by no
// package): reads an HTML page, tolerant of unclosed tags, into an XmlElement tree that the
// caption editor queries with XPath and writes back out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Text;
using System.Xml;

namespace WelteTra.Primitives.MarkupConverter
{
    public static class HtmlParser
    {
        private static readonly HashSet<string> VoidElements = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "param", "source", "track", "wbr"
        };

        private static readonly HashSet<string> RawTextElements = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "script", "style"
        };

        /// <summary>
        /// Parses the page into an &lt;html&gt; element (added when the page has none). With
        /// wholeDocument the element returned is a container whose InnerXml is the whole page,
        /// so that a caller can write the page back from it.
        /// </summary>
        public static XmlElement ParseHtml(string htmlString, bool wholeDocument)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement container = doc.CreateElement("document");
            doc.AppendChild(container);

            Stack<XmlElement> open = new Stack<XmlElement>();
            open.Push(container);
            string html = htmlString ?? string.Empty;
            int i = 0;
            while (i < html.Length)
            {
                if (html[i] == '<')
                {
                    if (string.CompareOrdinal(html, i, "<!--", 0, 4) == 0)
                    {
                        int end = html.IndexOf("-->", i + 4, StringComparison.Ordinal);
                        i = end < 0 ? html.Length : end + 3;
                        continue;
                    }
                    if (i + 1 < html.Length && (html[i + 1] == '!' || html[i + 1] == '?'))
                    {
                        int end = html.IndexOf('>', i);
                        i = end < 0 ? html.Length : end + 1;
                        continue;
                    }
                    if (i + 1 < html.Length && html[i + 1] == '/')
                    {
                        int end = html.IndexOf('>', i);
                        string name = html.Substring(i + 2, (end < 0 ? html.Length : end) - i - 2).Trim().ToLowerInvariant();
                        CloseElement(open, name);
                        i = end < 0 ? html.Length : end + 1;
                        continue;
                    }
                    if (i + 1 < html.Length && char.IsLetter(html[i + 1]))
                    {
                        i = ReadStartTag(doc, html, i, open);
                        continue;
                    }
                }
                int next = html.IndexOf('<', i + 1);
                if (next < 0)
                    next = html.Length;
                AppendText(open.Peek(), html.Substring(i, next - i));
                i = next;
            }

            XmlElement root = container.SelectSingleNode("html") as XmlElement;
            if (root == null)
            {
                // A fragment: everything parsed goes under a new <html> element.
                root = doc.CreateElement("html");
                while (container.FirstChild != null)
                    root.AppendChild(container.FirstChild);
                root.IsEmpty = false;
                container.AppendChild(root);
            }
            if (wholeDocument)
                return container;
            doc.RemoveChild(container);
            container.RemoveChild(root);
            doc.AppendChild(root);
            return root;
        }

        private static int ReadStartTag(XmlDocument doc, string html, int start, Stack<XmlElement> open)
        {
            int i = start + 1;
            int nameStart = i;
            while (i < html.Length && !char.IsWhiteSpace(html[i]) && html[i] != '>' && html[i] != '/')
                i++;
            string name = XmlName(html.Substring(nameStart, i - nameStart).ToLowerInvariant());
            XmlElement element = doc.CreateElement(name);
            bool selfClosing = false;

            while (i < html.Length)
            {
                while (i < html.Length && char.IsWhiteSpace(html[i]))
                    i++;
                if (i >= html.Length)
                    break;
                if (html[i] == '>')
                {
                    i++;
                    break;
                }
                if (html[i] == '/')
                {
                    selfClosing = true;
                    i++;
                    continue;
                }
                int attrStart = i;
                while (i < html.Length && !char.IsWhiteSpace(html[i]) && html[i] != '=' && html[i] != '>' && html[i] != '/')
                    i++;
                string attrName = html.Substring(attrStart, i - attrStart);
                string value = string.Empty;
                while (i < html.Length && char.IsWhiteSpace(html[i]))
                    i++;
                if (i < html.Length && html[i] == '=')
                {
                    i++;
                    while (i < html.Length && char.IsWhiteSpace(html[i]))
                        i++;
                    if (i < html.Length && (html[i] == '"' || html[i] == '\''))
                    {
                        char quote = html[i];
                        int end = html.IndexOf(quote, i + 1);
                        if (end < 0)
                            end = html.Length;
                        value = html.Substring(i + 1, end - i - 1);
                        i = Math.Min(end + 1, html.Length);
                    }
                    else
                    {
                        int valueStart = i;
                        while (i < html.Length && !char.IsWhiteSpace(html[i]) && html[i] != '>')
                            i++;
                        value = html.Substring(valueStart, i - valueStart);
                    }
                }
                if (attrName.Length > 0)
                {
                    attrName = XmlName(attrName);
                    if (!element.HasAttribute(attrName))
                        element.SetAttribute(attrName, WebUtility.HtmlDecode(value));
                }
                else
                {
                    i++;
                }
            }

            open.Peek().AppendChild(element);
            if (selfClosing || VoidElements.Contains(name))
                return i;

            // Written back as <x></x>, never <x />, which HTML reads as an open tag.
            element.IsEmpty = false;
            if (RawTextElements.Contains(name))
            {
                int end = html.IndexOf("</" + name, i, StringComparison.OrdinalIgnoreCase);
                if (end < 0)
                    end = html.Length;
                if (end > i)
                {
                    string raw = html.Substring(i, end - i);
                    if (raw.IndexOfAny(new[] { '<', '&' }) < 0)
                    {
                        element.AppendChild(doc.CreateTextNode(raw));
                    }
                    else
                    {
                        // Kept unescaped when written back: /*<![CDATA[*/ ... /*]]>*/ is read as
                        // comments around the code by both script and CSS.
                        element.AppendChild(doc.CreateTextNode("/*"));
                        element.AppendChild(doc.CreateCDataSection("*/" + raw + "/*"));
                        element.AppendChild(doc.CreateTextNode("*/"));
                    }
                }
                int close = html.IndexOf('>', end);
                return close < 0 ? html.Length : close + 1;
            }
            open.Push(element);
            return i;
        }

        /// <summary>
        /// Closes the innermost open element of that name with everything opened inside it; an
        /// end tag with no open element of its name is ignored.
        /// </summary>
        private static void CloseElement(Stack<XmlElement> open, string name)
        {
            foreach (XmlElement element in open)
            {
                if (open.Count > 1 && element.Name == name)
                {
                    while (open.Pop() != element)
                    {
                    }
                    return;
                }
            }
        }

        private static void AppendText(XmlElement parent, string text)
        {
            if (text.Length == 0)
                return;
            parent.AppendChild(parent.OwnerDocument.CreateTextNode(WebUtility.HtmlDecode(text)));
        }

        private static string XmlName(string name)
        {
            StringBuilder sb = new StringBuilder(name.Length);
            foreach (char c in name)
                sb.Append(char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == '.' ? c : '_');
            if (sb.Length == 0 || !(char.IsLetter(sb[0]) || sb[0] == '_'))
                sb.Insert(0, '_');
            return sb.ToString();
        }
    }
}
