/*
 * XML model of one export type under a platform. It has name, format and default attributes, its
 * <item> encoding choices listed directly inside, and the element's text as Address. TypeItem
 * holds one choice as string attributes: video decoder, resolution, frame rate, audio decoder and
 * level.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelneTro.Models.Model.Export
{
    public class ExportConfigPlatformType
    {
        /// <summary>
        /// 平台名称
        /// </summary>
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
        /// <summary>
        /// 支持封装格式
        /// </summary>
        [XmlAttribute(AttributeName = "format")]
        public string Format { get; set; }
        /// <summary>
        /// 编码方式列表
        /// </summary>
        [XmlElement(ElementName = "item")]
        public List<TypeItem> Items { get; set; }
        /// <summary>
        /// 输出目录
        /// </summary>
        [XmlText]
        public string Address { get; set; }
        /// <summary>
        /// 默认值标记
        /// </summary>
        [XmlAttribute(AttributeName = "default")]
        public bool IsDefault { get; set; }
        /// <summary>
        /// Items starts empty so the list can be read before anything is added.
        /// </summary>
        public ExportConfigPlatformType()
        {
            this.Items = new List<TypeItem>();
        }
        /// <summary>
        /// Returns Name, as ExportConfigPlatform does.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }

    /// <summary>
    /// Every attribute is a string, copied as written; an attribute missing from the XML leaves its
    /// property null.
    /// </summary>
    [Serializable]
    public class TypeItem
    {
        /// <summary>
        /// 视频解码器
        /// </summary>
        [XmlAttribute(AttributeName = "vcodec")]
        public string VideoDecoder { get; set; }
        /// <summary>
        /// 视频分辨率
        /// </summary>
        [XmlAttribute(AttributeName = "resolution")]
        public string Resolution { get; set; }
        /// <summary>
        /// 视频帧率
        /// </summary>
        [XmlAttribute(AttributeName = "fame_rate")]
        public string FameRate { get; set; }
        /// <summary>
        /// 音频解码器
        /// </summary>
        [XmlAttribute(AttributeName = "acodec")]
        public string AudioDecoder { get; set; }
        /// <summary>
        /// 音频级别
        /// </summary>
        [XmlAttribute(AttributeName = "level")]
        public string Level { get; set; }
    }
}
