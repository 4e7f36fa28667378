/*
 * Maps one caption to the XML of the template config. Every property is read and written as an
 * attribute of the Text element, not as a child element, so the config must keep them as
 * attributes. A missing attribute leaves the default of 0, false or null. Colour, alignment and
 * MarginToEdit are kept as raw strings and are not parsed here.
 */
using System;
using System.Xml.Serialization;

namespace SelneTro.Models.Model.Templates
{
    /// <summary>
    /// A caption of a template clip (Clips/Clip/Texts/Text of the template config): its font and place.
    /// </summary>
    [Serializable]
    public class Text
    {
        [XmlAttribute]
        public double Angle { get; set; }
        /// <summary>
        /// Taken verbatim; no format check is made on load.
        /// </summary>
        [XmlAttribute]
        public string FontColor { get; set; }
        [XmlAttribute]
        public string FontContent { get; set; }
        [XmlAttribute]
        public string FontFamily { get; set; }
        [XmlAttribute]
        public double FontSize { get; set; }
        /// <summary>
        /// Nothing here keeps FontSize within MinFontSize and MaxFontSize.
        /// </summary>
        [XmlAttribute]
        public double MaxFontSize { get; set; }
        [XmlAttribute]
        public double MinFontSize { get; set; }
        /// <summary>
        /// Boolean attributes must be "true", "false", "1" or "0", or loading fails.
        /// </summary>
        [XmlAttribute]
        public bool IsBold { get; set; }
        [XmlAttribute]
        public bool IsShadow { get; set; }
        [XmlAttribute]
        public bool IsWrap { get; set; }
        [XmlAttribute]
        public string TextAlignment { get; set; }
        /// <summary>
        /// Double attributes use the invariant XML number format, so "12.5" parses but "12,5" does
        /// not.
        /// </summary>
        [XmlAttribute]
        public double Width { get; set; }
        [XmlAttribute]
        public double Height { get; set; }
        [XmlAttribute]
        public double MarginLeftForImage { get; set; }
        [XmlAttribute]
        public double MarginTopForImage { get; set; }
        [XmlAttribute]
        public string MarginToEdit { get; set; }
        [XmlAttribute]
        public double WholeScaleForEdit { get; set; }
    }
}
