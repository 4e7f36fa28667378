/*
 * Export request holding the preset, output file, XML file and quality level as strings, plus
 * nested VideoContent and AudioContent settings. The constructor fills both nested objects, so
 * their defaults are sent unless a caller changes them.
 */
using System;
using System.Runtime.Serialization;
using SelneTro.Models.Interfaces;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// 导出影片的内容描述
    /// </summary>
    [Serializable]
    [DataContract]
    public class ExportMovieContent
    {
        /// <summary>
        /// 导出模板
        /// </summary>
        [DataMember]
        public String Preset { get; set; }
        /// <summary>
        /// 导出名称
        /// </summary>
        [DataMember(Name="FileName")]
        public String FileName { get; set; }
        /// <summary>
        /// 导出成xml的Profile
        /// </summary>
        [DataMember(Name="XmlFile")]
        public String XmlFile { get; set; }
        /// <summary>
        /// 导出质量
        /// </summary>
        [DataMember(Name="QulityLevel")]
        public string QulityLevel { get; set; }
        [DataMember]
        public VideoContent Video { get; set; }

        [DataMember]
        public AudioContent Audio { get; set; }

        public ExportMovieContent()
        {
            this.Video = new VideoContent();
            this.Audio = new AudioContent();
        }

    }
    /// <summary>
    /// 导出的视频质量信息
    /// </summary>
    [DataContract]
    [Serializable]
    public class VideoContent
    {
        /// <summary>
        /// 编码器类型
        /// </summary>
        [DataMember]
        public String Encoder { get; set; }
        /// <summary>
        /// Has no [DataMember], so Resolution is not sent; the frame size travels in Width and
        /// Height instead.
        /// </summary>
        public String Resolution { get; set; }
        /// <summary>
        /// 视频帧率
        /// </summary>
        [DataMember]
        public String FrameRate { get; set; }
        /// <summary>
        /// 比特率，默认800K
        /// </summary>
        [DataMember]
        public String BitRate { get; set; }
        /// <summary>
        /// 宽
        /// </summary>
        [DataMember]
        public String Width { get; set; }
        /// <summary>
        /// 高
        /// </summary>
        [DataMember]
        public String Height { get; set; }

        /// <summary>
        /// Defaults to libx264 at 1024 by 768 and "30" frames per second. All values are strings
        /// and are sent as given.
        /// </summary>
        public VideoContent()
        {
            this.Encoder = "libx264";
            this.Width = "1024";
            this.Height = "768";
            this.FrameRate = "30";
            this.BitRate = "800K";
        }
    }
    /// <summary>
    /// Audio settings. Only Encoder has a default, "mp2"; Channel, SampleRate and BitRate stay null
    /// until set.
    /// </summary>
    [DataContract]
    public class AudioContent
    {
        [DataMember]
        public string Encoder { get; set; }
        [DataMember]
        public string Channel { get; set; }
        [DataMember]
        public string SampleRate { get; set; }
        [DataMember]
        public string BitRate { get; set; }
        public AudioContent()
        {
            this.Encoder = "mp2";
        }
    }
}
