/*
 * XML model of a video decoder in the export configuration, nested three deep. The decoder lists
 * resolutions, each resolution lists qualities, and each quality lists bit-rate items. Every list
 * is written as repeated elements with no wrapper. Each level's constructor creates its list
 * empty, and ToString returns its name or value. GetMaxBitRate and GetMinBitRate scan a quality's
 * items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace SelneTro.Models.Model.Export
{
    /// <summary>
    /// 导出配置文件定义的视频解码器信息
    /// </summary>
    [Serializable]
    public class ExportConfigVideoDecoder
    {
        /// <summary>
        /// 名称
        /// </summary>
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
        /// <summary>
        /// 解码分辨率列表
        /// </summary>
        [XmlElement(ElementName = "resolution")]
        public List<VideoDecoderResolution> Resolutions { get; set; }
        /// <summary>
        /// DecodeAccelName, IsHWDecode and IsDefault carry no XML attribute marks. XmlSerializer
        /// therefore writes them as child elements, not as attributes like those on the other
        /// classes.
        /// </summary>
        public string DecodeAccelName { get; set; }
        /// <summary>
        /// 是否硬件加速
        /// </summary>
        public bool IsHWDecode { get; set; }
        /// <summary>
        /// 默认值标记
        /// </summary>
        public bool IsDefault { get; set; }

        public ExportConfigVideoDecoder()
        {
            this.Resolutions = new List<VideoDecoderResolution>();
        }
        public override string ToString()
        {
            return this.Name;
        }
    }

    /// <summary>
    /// 视频解码器分辨率
    /// </summary>
    [Serializable]
    public class VideoDecoderResolution
    {
        /// <summary>
        /// 分辨率
        /// </summary>
        [XmlAttribute(AttributeName = "value")]
        public string value { get; set; }
        /// <summary>
        /// 解码质量列表
        /// </summary>
        [XmlElement(ElementName = "quality")]
        public List<VideoDecoderQuality> Qualities { get; set; }
        /// <summary>
        /// 默认值标记
        /// </summary>
        [XmlAttribute(AttributeName = "default")]
        public bool IsDefault { get; set; }
        public VideoDecoderResolution()
        {
            this.Qualities = new List<VideoDecoderQuality>();
        }
        /// <summary>
        /// Returns the resolution string read from the value attribute.
        /// </summary>
        public override string ToString()
        {
            return this.value;
        }
    }

    /// <summary>
    /// 视频解码器质量
    /// </summary>
    [Serializable]
    public class VideoDecoderQuality
    {
        /// <summary>
        /// 名称
        /// </summary>
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
        /// <summary>
        /// 码率列表
        /// </summary>
        [XmlElement(ElementName = "item")]
        public List<ExportConfigDecoderItem> Items { get; set; }
        /// <summary>
        /// 默认值标记
        /// </summary>
        [XmlAttribute(AttributeName = "default")]
        public bool IsDefault { get; set; }

        /// <summary>
        /// 获取当前解码质量下最高码率
        /// </summary>
        /// <returns>最高码率</returns>
        public int GetMaxBitRate()
        {
            // Enumerable.Max throws on an empty sequence, so an empty list returns 0 instead;
            // items 800, 1500 and 3000 give 3000.
            if (this.Items.Count>0)
            {
                return Items.Max(t => t.BitRate);
            }
            else
            {
                return 0;
            }

        }
        /// <summary>
        /// 获取当前解码质量下最低码率
        /// </summary>
        /// <returns>最小码率</returns>
        public int GetMinBitRate()
        {
            // Uses the same guard as GetMaxBitRate: 0 for no items, otherwise the smallest, so
            // 800, 1500 and 3000 give 800. A 0 result can also come from an item whose bit rate is
            // 0.
            if (this.Items.Count > 0)
            {
                return Items.Min(t => t.BitRate);
            }
            else
            {
                return 0;
            }

        }

        public VideoDecoderQuality()
        {
            // Starts empty, so both bit-rate methods reach their Count check instead of a null
            // list.
            this.Items = new List<ExportConfigDecoderItem>();
        }
        public override string ToString()
        {
            return this.Name;
        }
    }
}
