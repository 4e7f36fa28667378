/*
 * Describes one clip entry of a template configuration file for XmlSerializer. Most settings map
 * to XML attributes on the clip element, and the editable text regions map to a nested Texts
 * element holding Text items. The constructor supplies the defaults that a clip keeps when the XML
 * leaves a value out.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelneTro.Models.Model.Templates {
    /// <summary>
    /// Serializable only matters to runtime formatters; the XML shape comes from the Xml attributes
    /// on the properties, and XmlSerializer also needs the public parameterless constructor below.
    /// </summary>
    [Serializable]
    /// <summary>
    /// 配置文件Clips/Clip节点模型
    /// </summary>
    public class ClipNode {

        /// <summary>
        /// Clip元素Id
        /// </summary>
        [XmlAttribute]
        public string ID { get; set; }

        /// <summary>
        /// Clip元素索引
        /// </summary>
        [XmlAttribute]
        public int Index { get; set; }

        /// <summary>
        /// 空文件名（替换后的文件名）
        /// </summary>
        [XmlAttribute]
        public string NullFile { get; set; }

        /// <summary>
        /// 文件内容HTML
        /// </summary>
        [XmlAttribute]
        public string Html { get; set; }

        /// <summary>
        /// 模式类型（Text||Text2|Add）
        /// </summary>
        [XmlAttribute]
        public string FontEditType { get; set; }

        /// <summary>
        /// 背景图
        /// </summary>
        [XmlAttribute]
        public string FontBgImg { get; set; }

        /// <summary>
        /// 文本内容
        /// </summary>
        [XmlAttribute]
        public string FontContent { get; set; }

        /// <summary>
        /// 修改文字后的回复文字
        /// </summary>
        [XmlAttribute]
        public string UpdateFontReplayId { get; set; }

        /// <summary>
        /// 文字背景图
        /// </summary>
        [XmlAttribute]
        public string FontContentBgImg { get; set; }

        /// <summary>
        /// 选择背景图时的图片
        /// </summary>
        [XmlAttribute]
        public string FontInitBgImg { get; set; }

        /// <summary>
        /// 使用的特效类型
        /// </summary>
        [XmlAttribute]
        public string EffectIDs { get; set; }

        /// <summary>
        /// 是否允许替换（替代空文件）
        /// </summary>
        [XmlAttribute]
        public bool CanReplace { get; set; }

        /// <summary>
        /// Clip时长
        /// </summary>
        [XmlAttribute]
        public string Time { set; get; }

        /// <summary>
        /// 是否允许更改文本
        /// </summary>
        [XmlAttribute]
        public bool CanEditText { get; set; }

        /// <summary>
        /// 可转换文字的空间
        /// </summary>
        [XmlArray("Texts")]
        [XmlArrayItem("Text", typeof(Text))]
        public List<Text> Texts { get; set; }

        /// <summary>
        /// 允许删除
        /// </summary>
        [XmlAttribute]
        public bool CanDelete { get; set; }

        /// <summary>
        /// XmlSerializer builds the object through this constructor before it applies the
        /// attributes found in the XML, so any attribute missing from a clip element keeps the
        /// value set here; a clip without a Time attribute, for example, ends up with "00:05".
        /// </summary>
        public ClipNode() {
            this.EffectIDs = string.Empty;
            this.Html = string.Empty;
            this.FontBgImg = string.Empty;
            this.FontEditType = string.Empty;
            this.FontContentBgImg = string.Empty;
            this.FontInitBgImg = string.Empty;
            this.ID = string.Empty;
            this.Index = 0;
            this.NullFile = string.Empty;
            // CanReplace and CanEditText start as true, so a clip allows replacement and text
            // edits unless the XML sets them to false; CanDelete is not set here and stays false.
            this.CanReplace = true;
            this.Time = "00:05";
            this.CanEditText = true;
            // Texts starts as an empty list rather than null, so callers can enumerate it or add
            // to it even when the XML has no Texts element.
            this.Texts = new List<Text>();
        }
    }
}
