/*
 * Track-creation message. It does not derive from ContentBase, so no ID is generated and the
 * caller must pass one.
 */
using System;
using System.Runtime.Serialization;
using SelneTro.Models.Interfaces;
using SelneTro.Models.Model.EnumType;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// 添加轨道
    /// </summary>
    [Serializable]
    [DataContract]
    public class AddTrackContent
    {
        /// <summary>
        /// 轨道id
        /// </summary>
        [DataMember]
        public String ID { get; private set; }
        /// <summary>
        /// 轨道类型
        /// </summary>
        [DataMember]
        public String Type { get; set; }
        [DataMember]
        public Boolean Main { get; set; }
        /// <summary>
        /// 入点位置
        /// </summary>
        [DataMember]
        public String In { get; set; }
        /// <summary>
        /// 出点位置
        /// </summary>
        [DataMember]
        public String Out { get; set; }
        /// <summary>
        /// This is the only constructor, and ID can be set nowhere else. Type becomes the enum
        /// member's name, and In and Out stay null until assigned.
        /// </summary>
        public AddTrackContent(TrackType trackType, String trackID, bool isMain = false)
        {
            this.ID = trackID;
            this.Type = trackType.ToString();
            this.Main = isMain;
        }
    }
}
