/*
 * XML model of an export platform: its name attribute and the <type> elements listed directly
 * under it, with no wrapper element.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelneTro.Models.Model.Export
{
    /// <summary>
    /// 导出配置文件定义的导出平台信息
    /// </summary>
    [Serializable]
    public class ExportConfigPlatform
    {
        /// <summary>
        /// 平台名称
        /// </summary>
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
        /// <summary>
        /// 导出类型列表
        /// </summary>
        [XmlElement(ElementName = "type")]
        public List<ExportConfigPlatformType> Types { get; set; }
        /// <summary>
        /// Returns Name, so the platform shows as its name wherever it is turned into text. Types
        /// gets no list here, so it is null on an instance made in code.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
    }
}
