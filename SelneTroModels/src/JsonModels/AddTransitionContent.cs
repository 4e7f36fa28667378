/*
 * Describes a transition between clip A and clip B, each given by a track ID and an index in that
 * track. The data contract carries both track and index pairs, the category and the Property
 * dictionary. TransitionType, Duration, ClipAID and ClipBID have no [DataMember] and are left out
 * of that message, though XML writes them. As in AddFilterContent, XML stores Property through the
 * PropertyItems array.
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
    /// 添加过渡效果的json格式消息命令
    /// </summary>
    [Serializable]
    [DataContract]
    public class AddTransitionContent : ContentBase
    {
        #region Properties
        /// <summary>
        /// 过渡特效边上的轨道A
        /// </summary>
        [DataMember]
        public String TrackID_A { get; set; }
        /// <summary>
        /// 过渡特效边上的clipA在轨道中的索引
        /// </summary>
        [DataMember]
        public Int32 Index_A { get; set; }
        /// <summary>
        /// 过渡特效边上的轨道B
        /// </summary>
        [DataMember]
        public String TrackID_B { get; set; }
        /// <summary>
        /// 过渡类型的标记，用于Backend判断此过渡事件的类型是： 1：音频特效 2：视频特效
        /// </summary>
        [DataMember]
        public TransitionCategory TrackType { get; set; }
        /// <summary>
        /// 过渡特效边上的clipB在轨道中的索引
        /// </summary>
        [DataMember]
        public Int32 Index_B { get; set; }
        /// <summary>
        /// 过渡特效的参数
        /// </summary>
        [DataMember]
        [XmlIgnore]
        public Dictionary<Object, Object> Property { get; set; }
        /// <summary>
        /// Property in the project file.
        /// </summary>
        [XmlArray("Property")]
        public PropertyItem[] PropertyItems
        {
            // Reading converts Property with PropertyItem.From; assigning replaces the whole
            // dictionary with the result of PropertyItem.ToProperty.
            get { return PropertyItem.From(this.Property); }
            set { this.Property = PropertyItem.ToProperty(value); }
        }
        /// <summary>
        /// 过渡类型
        /// </summary>
        public TransitionType TransitionType { get; set; }
        /// <summary>
        /// 过渡时间，默认1秒
        /// </summary>
        public double Duration { get; set; }

        /// <summary>
        /// 左侧ClipID
        /// </summary>
        public String ClipAID { get; set; }

        /// <summary>
        /// 右侧ClipID
        /// </summary>
        public String ClipBID { get; set; }

        #endregion

        #region Functions
        /// <summary>
        /// Sets an empty parameter dictionary and the Common category. Duration is a double here,
        /// unlike the int frame count on AddClipContent.
        /// </summary>
        public AddTransitionContent()
        {
            this.Property = new Dictionary<Object, Object>();
            this.TrackType = TransitionCategory.Common;
            this.Duration = 1.0;
        }
        #endregion
    }
}
