/*
 * XML model of the audio options in the export configuration. A named level holds three wrapped
 * lists, channels, samplerates and bitrates. Each list element is written as <item>, with its
 * value and a default flag as attributes. ExportConfigDecoderItem also serves as the bit-rate item
 * of VideoDecoderQuality.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelneTro.Models.Model.Export
{
    /// <summary>
    /// 音频级别
    /// </summary>
    [Serializable]
    public class AudioDecoderLevel
    {
        /// <summary>
        /// 名称
        /// </summary>
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
        /// <summary>
        /// 声道
        /// </summary>
        [XmlArray("channels"), XmlArrayItem("item", typeof(AudioDecoderChannel))]
        public List<AudioDecoderChannel> Channels { get; set; }
        /// <summary>
        /// 采样率
        /// </summary>
        [XmlArray("samplerates"), XmlArrayItem("item", typeof(AudioDecoderSamplerate))]
        public List<AudioDecoderSamplerate> Samplerates { get; set; }
        /// <summary>
        /// 码率
        /// </summary>
        [XmlArray("bitrates"), XmlArrayItem("item", typeof(ExportConfigDecoderItem))]
        public List<ExportConfigDecoderItem> Bitrates { get; set; }

        /// <summary>
        /// All three lists start empty, so a level built in code can be enumerated at once.
        /// </summary>
        public AudioDecoderLevel()
        {
            Channels = new List<AudioDecoderChannel>();
            Samplerates = new List<AudioDecoderSamplerate>();
            Bitrates = new List<ExportConfigDecoderItem>();
        }
    }

    /// <summary>
    /// 声道
    /// </summary>
    [Serializable]
    public class AudioDecoderChannel
    {
        /// <summary>
        /// 声道
        /// </summary>
        [XmlAttribute(AttributeName = "channel")]
        public string Channel { get; set; }
        /// <summary>
        /// 默认值标记
        /// </summary>
        [XmlAttribute(AttributeName = "default")]
        public bool IsDefault { get; set; }
    }

    /// <summary>
    /// 采样率
    /// </summary>
    [Serializable]
    public class AudioDecoderSamplerate
    {
        /// <summary>
        /// 采样率
        /// </summary>
        [XmlAttribute(AttributeName = "smp_rate")]
        public string SmpRate { get; set; }
        /// <summary>
        /// 默认值标记
        /// </summary>
        [XmlAttribute(AttributeName = "default")]
        public bool IsDefault { get; set; }
    }

    /// <summary>
    /// 码率
    /// </summary>
    [Serializable]
    public class ExportConfigDecoderItem
    {
        /// <summary>
        /// 码率
        /// </summary>
        [XmlAttribute(AttributeName = "bit_rate")]
        public int BitRate { get; set; }
        /// <summary>
        /// 默认值标记
        /// </summary>
        [XmlAttribute(AttributeName = "default")]
        public bool IsDefault { get; set; }
        /// <summary>
        /// Returns the bit rate as text, so 128 shows as "128". BitRate is an int, so reading XML
        /// needs a whole number in bit_rate.
        /// </summary>
        public override string ToString()
        {
            return this.BitRate.ToString();
        }
    }
}
