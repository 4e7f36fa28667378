/*
 * Describes a filter to attach to a clip. On the data contract it sends the insertion Index and
 * the Property dictionary; for XML the dictionary is hidden and written through the PropertyItems
 * array instead.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SelneTro.Models.Interfaces;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// 向Clip中添加滤镜消息命令对应的内容
    /// </summary>
    [Serializable]
    [DataContract]
    [XmlInclude(typeof(AnimationModel))]
    public class AddFilterContent : ContentBase
    {
        /// <summary>
        /// 插入Filter位置
        /// </summary>
        [DataMember]
        public Int32 Index { get; set; }
        /// <summary>
        /// 特效参数
        /// </summary>
        [DataMember]
        [XmlIgnore]
        public Dictionary<object, object> Property { get; set; }
        /// <summary>
        /// Property in the project file.
        /// </summary>
        [XmlArray("Property")]
        public PropertyItem[] PropertyItems
        {
            // XmlSerializer cannot write a Dictionary, so XML goes through this pair. Reading
            // converts Property with PropertyItem.From, and assigning replaces the whole Property
            // dictionary with the result of PropertyItem.ToProperty.
            get { return PropertyItem.From(this.Property); }
            set { this.Property = PropertyItem.ToProperty(value); }
        }
        public String ParentID { get; set; }
        /// <summary>
        /// 转场特效位于轨道的出点/入点
        /// </summary>
        public int InsertSeconds { get; set; }
        /// <summary>
        /// 转场特效位于的轨道索引
        /// </summary>
        public int TrackIndex { get; set; }
        /// <summary>
        /// 转场特效位于轨道的出点/入点
        /// </summary>
        public int ClipIn { get; set; }
        public AddFilterContent()
        {
            // Property starts empty, so effect parameters can be added straight away.
            this.Property = new Dictionary<object, object>();
            this.InsertSeconds = 0;
        }

    }
}
