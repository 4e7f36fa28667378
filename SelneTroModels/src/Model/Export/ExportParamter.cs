using System.Xml.Serialization;

namespace SelneTro.Models.Model.Export
{
    /// <summary>
    /// 导出参数配置信息
    /// 对应一个category节点
    /// 以文件夹形式存储
    /// </summary>
    [XmlRoot(ElementName = "category")]
    public class ExportParamter
    {
        /// <summary>
        /// 此配置项名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 配置的分辨率
        /// </summary>
        public string Resolution { get; set; }
        /// <summary>
        /// 配置的帧率
        /// </summary>
        public string FPS { get; set; }
        /// <summary>
        /// 配置的码率
        /// </summary>
        public string Bit { get; set; }
        /// <summary>
        /// 配置的导出地址
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// 配置的解码方式
        /// </summary>
        public string Decoder { get; set; }
        /// <summary>
        /// 配置的封装格式
        /// </summary>
        public string Format { get; set; }
        /// <summary>
        /// 视频解码器
        /// </summary>
        public string VideoDecoder { get; set; }
        /// <summary>
        /// 音频解码器
        /// </summary>
        public string AudioDecoder { get; set; }
        /// <summary>
        /// 音频级别
        /// </summary>
        public string Level { get; set; }
        /// <summary>
        /// 配置的默认标记
        /// </summary>
        public bool IsDefault { get; set; }
        /// <summary>
        /// 配置的平台类型
        /// </summary>
        public string PlatformType { get; set; }
    }
}
