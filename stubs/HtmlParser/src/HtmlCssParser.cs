// Stand-in for the CSS part of the HTML/XAML markup converter (outside code, served by no
// package): reads the values of inline style declarations into a property table. Sizes are
// stored as plain numbers (their unit dropped), colours as "#AARRGGBB" or a colour name,
// keywords as written (lower case).
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace WelteTra.Primitives.MarkupConverter
{
    /// <summary>
    /// Each public Parse method reads one CSS value from a shared index, passed by ref, moves the
    /// index past what it read, and writes the result into the caller's Hashtable. ParseCssFont
    /// chains the style, variant, weight and size readers on one index, reads an optional
    /// "/line-height", and hands the rest of the value to the family-list reader. The private
    /// helpers (a size regex, a colour regex and a keyword matcher) test only at the current index,
    /// because of the \G anchors and the compare offset. On no match a helper returns null and
    /// leaves the index where it was, except that the keyword matcher skips leading whitespace
    /// first. That lets the shorthand parsers try size, then keyword, then colour at the same spot.
    /// </summary>
    public static class HtmlCssParser
    {
        private static readonly string[] FontStyles = { "normal", "italic", "oblique" };
        private static readonly string[] FontVariants = { "normal", "small-caps" };
        private static readonly string[] FontWeights = { "normal", "bold", "bolder", "lighter", "100", "200", "300", "400", "500", "600", "700", "800", "900" };
        private static readonly string[] TextDecorations = { "none", "underline", "overline", "line-through", "blink" };
        private static readonly string[] TextTransforms = { "none", "capitalize", "uppercase", "lowercase" };
        private static readonly string[] TextAligns = { "left", "right", "center", "justify" };
        private static readonly string[] VerticalAligns = { "baseline", "sub", "super", "top", "text-top", "middle", "bottom", "text-bottom" };
        private static readonly string[] Floats = { "left", "right", "none" };
        private static readonly string[] Clears = { "none", "left", "right", "both" };
        private static readonly string[] BorderStyles = { "none", "dotted", "dashed", "solid", "double", "groove", "ridge", "inset", "outset", "hidden" };
        private static readonly string[] Sides = { "top", "right", "bottom", "left" };
        private static readonly Regex SizeRegex = new Regex(@"\G\s*([-+]?(\d+(\.\d*)?|\.\d+))(px|pt|em|rem|%|in|cm|mm|pc|ex|deg)?", RegexOptions.IgnoreCase);
        private static readonly Regex ColorRegex = new Regex(@"\G\s*(#[0-9a-fA-F]{3,8}\b|rgba?\s*\([^)]*\)|[a-zA-Z]+)");

        /// <summary>
        /// Strips one pair of surrounding quotes.
        /// </summary>
        public static string UnQuote(string value)
        {
            if (value != null && value.Length >= 2 && (value[0] == '"' || value[0] == '\'') && value[value.Length - 1] == value[0])
                return value.Substring(1, value.Length - 2).Trim();
            return value;
        }

        public static void ParseCssFont(string styleValue, Hashtable localProperties)
        {
            int index = 0;
            ParseCssFontStyle(styleValue, ref index, localProperties);
            ParseCssFontVariant(styleValue, ref index, localProperties);
            ParseCssFontWeight(styleValue, ref index, localProperties);
            ParseCssSize(styleValue, ref index, localProperties, "font-size");
            SkipWhiteSpace(styleValue, ref index);
            if (index < styleValue.Length && styleValue[index] == '/')
            {
                index++;
                ParseCssSize(styleValue, ref index, localProperties, "line-height");
            }
            ParseCssFontFamily(styleValue, ref index, localProperties);
        }

        /// <summary>
        /// The rest of the value: a list of family names, quotes removed.
        /// </summary>
        public static void ParseCssFontFamily(string styleValue, ref int nextIndex, Hashtable localProperties)
        {
            if (styleValue == null || nextIndex >= styleValue.Length)
                return;
            string families = string.Join(",", styleValue.Substring(nextIndex).Split(',')
                .Select(f => UnQuote(f.Trim())).Where(f => f.Length > 0));
            nextIndex = styleValue.Length;
            if (families.Length > 0)
                localProperties["font-family"] = families;
        }

        public static void ParseCssFontStyle(string styleValue, ref int nextIndex, Hashtable localProperties)
        {
            ParseWord(styleValue, ref nextIndex, localProperties, "font-style", FontStyles);
        }

        public static void ParseCssFontVariant(string styleValue, ref int nextIndex, Hashtable localProperties)
        {
            ParseWord(styleValue, ref nextIndex, localProperties, "font-variant", FontVariants);
        }

        /// <summary>
        /// bolder / lighter become Bold / Light, weights that XAML knows.
        /// </summary>
        public static void ParseCssFontWeight(string styleValue, ref int nextIndex, Hashtable localProperties)
        {
            string weight = ParseWordEnumeration(styleValue, ref nextIndex, FontWeights);
            if (weight == null)
                return;
            localProperties["font-weight"] = weight == "bolder" ? "bold" : weight == "lighter" ? "light" : weight;
        }

        /// <summary>
        /// A number with an optional unit; the number is stored. A negative value is stored as 0
        /// when mustBeNonNegative.
        /// </summary>
        public static void ParseCssSize(string styleValue, ref int nextIndex, Hashtable localProperties, string propertyName, bool mustBeNonNegative = true)
        {
            string size = ParseSize(styleValue, ref nextIndex, mustBeNonNegative);
            if (size != null)
                localProperties[propertyName] = size;
        }

        public static void ParseCssColor(string styleValue, ref int nextIndex, Hashtable localProperties, string propertyName)
        {
            string color = ParseColor(styleValue, ref nextIndex);
            if (color != null)
                localProperties[propertyName] = color;
        }

        public static void ParseCssTextDecoration(string styleValue, ref int nextIndex, Hashtable localProperties)
        {
            string decoration;
            while ((decoration = ParseWordEnumeration(styleValue, ref nextIndex, TextDecorations)) != null)
                localProperties["text-decoration-" + decoration] = "true";
        }

        public static void ParseCssTextTransform(string styleValue, ref int nextIndex, Hashtable localProperties)
        {
            ParseWord(styleValue, ref nextIndex, localProperties, "text-transform", TextTransforms);
        }

        /// <summary>
        /// Only the colour of a background shorthand is kept, under "background".
        /// </summary>
        public static void ParseCssBackground(string styleValue, ref int nextIndex, Hashtable localProperties)
        {
            while (styleValue != null && nextIndex < styleValue.Length)
            {
                string color = ParseColor(styleValue, ref nextIndex);
                if (color != null)
                {
                    localProperties["background"] = color;
                    return;
                }
                // Not a colour (an image, a position...): skip that part.
                int space = styleValue.IndexOf(' ', nextIndex + 1);
                nextIndex = space < 0 ? styleValue.Length : space;
            }
        }

        public static void ParseCssTextAlign(string styleValue, ref int nextIndex, Hashtable localProperties)
        {
            ParseWord(styleValue, ref nextIndex, localProperties, "text-align", TextAligns);
        }

        public static void ParseCssVerticalAlign(string styleValue, ref int nextIndex, Hashtable localProperties)
        {
            ParseWord(styleValue, ref nextIndex, localProperties, "vertical-align", VerticalAligns);
        }

        public static void ParseCssFloat(string styleValue, ref int nextIndex, Hashtable localProperties)
        {
            ParseWord(styleValue, ref nextIndex, localProperties, "float", Floats);
        }

        public static void ParseCssClear(string styleValue, ref int nextIndex, Hashtable localProperties)
        {
            ParseWord(styleValue, ref nextIndex, localProperties, "clear", Clears);
        }

        /// <summary>
        /// margin / padding (sizes), border-width (sizes), border-style (keywords), border-color
        /// (colours): one to four values, stored as name-top, -right, -bottom, -left as CSS
        /// spreads them.
        /// </summary>
        public static void ParseCssRectangleProperty(string styleValue, ref int nextIndex, Hashtable localProperties, string propertyName)
        {
            string[] values = new string[4];
            int count = 0;
            while (count < 4)
            {
                string value;
                if (propertyName == "border-color")
                    value = ParseColor(styleValue, ref nextIndex);
                else if (propertyName == "border-style")
                    value = ParseWordEnumeration(styleValue, ref nextIndex, BorderStyles);
                else
                    value = ParseSize(styleValue, ref nextIndex, propertyName != "margin");
                if (value == null)
                    break;
                values[count++] = value;
            }
            if (count == 0)
                return;
            string top = values[0];
            string right = count > 1 ? values[1] : top;
            string bottom = count > 2 ? values[2] : top;
            string left = count > 3 ? values[3] : right;
            string baseName = propertyName.StartsWith("border-") ? "border" : propertyName;
            string suffix = propertyName.StartsWith("border-") ? propertyName.Substring("border".Length) : string.Empty;
            localProperties[baseName + "-top" + suffix] = top;
            localProperties[baseName + "-right" + suffix] = right;
            localProperties[baseName + "-bottom" + suffix] = bottom;
            localProperties[baseName + "-left" + suffix] = left;
        }

        /// <summary>
        /// "width style color" in any order, for all four sides.
        /// </summary>
        public static void ParseCssBorder(string styleValue, ref int nextIndex, Hashtable localProperties)
        {
            for (int part = 0; part < 3 && styleValue != null && nextIndex < styleValue.Length; part++)
            {
                int before = nextIndex;
                string width = ParseSize(styleValue, ref nextIndex, true);
                if (width != null)
                {
                    foreach (string side in Sides)
                        localProperties["border-" + side + "-width"] = width;
                    continue;
                }
                string style = ParseWordEnumeration(styleValue, ref nextIndex, BorderStyles);
                if (style != null)
                {
                    foreach (string side in Sides)
                        localProperties["border-" + side + "-style"] = style;
                    continue;
                }
                string color = ParseColor(styleValue, ref nextIndex);
                if (color != null)
                {
                    foreach (string side in Sides)
                        localProperties["border-" + side + "-color"] = color;
                    continue;
                }
                nextIndex = before;
                break;
            }
        }

        /// <summary>
        /// "rotate(Adeg) skew(Xdeg,Ydeg) scale(x, y)": rotate, skewX, skewY in degrees and scale
        /// as "x,y".
        /// </summary>
        public static void ParseWebkittransform(string styleValue, ref int nextIndex, Hashtable localProperties, string propertyName)
        {
            if (string.IsNullOrEmpty(styleValue))
                return;
            foreach (Match function in Regex.Matches(styleValue.Substring(nextIndex), @"([a-zA-Z]+)\s*\(([^)]*)\)"))
            {
                string[] args = function.Groups[2].Value.Split(',').Select(a => Number(a)).ToArray();
                switch (function.Groups[1].Value.ToLowerInvariant())
                {
                    case "rotate":
                        localProperties["rotate"] = args[0];
                        break;
                    case "skew":
                        localProperties["skewX"] = args[0];
                        localProperties["skewY"] = args.Length > 1 ? args[1] : "0";
                        break;
                    case "skewx":
                        localProperties["skewX"] = args[0];
                        break;
                    case "skewy":
                        localProperties["skewY"] = args[0];
                        break;
                    case "scale":
                        localProperties["scale"] = args[0] + "," + (args.Length > 1 ? args[1] : args[0]);
                        break;
                }
            }
            nextIndex = styleValue.Length;
        }

        public static void ParseIndex(string styleValue, Hashtable localProperties, string propertyName)
        {
            if (int.TryParse((styleValue ?? string.Empty).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
                localProperties[propertyName] = value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// "min-x min-y width height" of an svg viewBox into name-left, -top, -right, -bottom.
        /// </summary>
        public static void ParseCssViewBoxProperty(string propertyName, string styleValue, Hashtable localProperties)
        {
            string[] parts = (styleValue ?? string.Empty).Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            string[] keys = { "-left", "-top", "-right", "-bottom" };
            for (int i = 0; i < parts.Length && i < keys.Length; i++)
                localProperties[propertyName + keys[i]] = Number(parts[i]);
        }

        private static string Number(string text)
        {
            int index = 0;
            return ParseSize(text, ref index, false) ?? "0";
        }

        private static string ParseSize(string styleValue, ref int nextIndex, bool mustBeNonNegative)
        {
            if (styleValue == null || nextIndex >= styleValue.Length)
                return null;
            Match match = SizeRegex.Match(styleValue, nextIndex);
            if (!match.Success)
                return null;
            nextIndex = match.Index + match.Length;
            double value = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            if (mustBeNonNegative && value < 0)
                value = 0;
            return value.ToString(CultureInfo.InvariantCulture);
        }

        private static string ParseColor(string styleValue, ref int nextIndex)
        {
            if (styleValue == null || nextIndex >= styleValue.Length)
                return null;
            Match match = ColorRegex.Match(styleValue, nextIndex);
            if (!match.Success)
                return null;
            string text = match.Groups[1].Value;
            string color;
            if (text.StartsWith("#"))
            {
                color = text.Length == 4
                    ? "#" + text[1] + text[1] + text[2] + text[2] + text[3] + text[3]
                    : text;
            }
            else if (text.StartsWith("rgb", StringComparison.OrdinalIgnoreCase))
            {
                string[] parts = text.Substring(text.IndexOf('(') + 1).TrimEnd(')').Split(',');
                if (parts.Length < 3)
                    return null;
                byte[] rgb = parts.Take(3).Select(p => (byte)Math.Max(0, Math.Min(255, double.Parse(p.Trim().TrimEnd('%'), CultureInfo.InvariantCulture)))).ToArray();
                double alpha = parts.Length > 3 ? double.Parse(parts[3].Trim(), CultureInfo.InvariantCulture) : 1;
                byte a = (byte)Math.Round(Math.Max(0, Math.Min(1, alpha)) * 255);
                color = string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", a, rgb[0], rgb[1], rgb[2]);
            }
            else if (text.Equals("none", StringComparison.OrdinalIgnoreCase) || text.Equals("inherit", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            else
            {
                color = text.ToLowerInvariant();
            }
            nextIndex = match.Index + match.Length;
            return color;
        }

        private static void ParseWord(string styleValue, ref int nextIndex, Hashtable localProperties, string propertyName, string[] words)
        {
            string word = ParseWordEnumeration(styleValue, ref nextIndex, words);
            if (word != null)
                localProperties[propertyName] = word;
        }

        private static string ParseWordEnumeration(string styleValue, ref int nextIndex, string[] words)
        {
            if (styleValue == null)
                return null;
            SkipWhiteSpace(styleValue, ref nextIndex);
            foreach (string word in words)
            {
                if (string.Compare(styleValue, nextIndex, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) == 0
                    && (nextIndex + word.Length == styleValue.Length || !char.IsLetterOrDigit(styleValue[nextIndex + word.Length])
                        && styleValue[nextIndex + word.Length] != '-'))
                {
                    nextIndex += word.Length;
                    return word;
                }
            }
            return null;
        }

        private static void SkipWhiteSpace(string styleValue, ref int nextIndex)
        {
            while (nextIndex < styleValue.Length && char.IsWhiteSpace(styleValue[nextIndex]))
                nextIndex++;
        }
    }
}
