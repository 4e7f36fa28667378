/*
 * Names a transition to delete by TransitionID and TrackID, along with its category and a Type
 * field.
 */
using System;
using System.Runtime.Serialization;
using SelneTro.Models.Interfaces;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// 删除转场特效
    /// </summary>
    [Serializable]
    [DataContract]
    public class DeleteTransitionContent
    {
        public DeleteTransitionContent()
        {
            // The category starts as Common, as in AddTransitionContent, and the Type field
            // defaults to "0".
            this.TrackType = TransitionCategory.Common;
        }
        [DataMember]
        public string Type = "0";

        [DataMember]
        public String TransitionID { get; set; }
        [DataMember]
        public String TrackID { get; set; }
        /// <summary>
        /// 过渡类型的标记，用于Backend判断此过渡事件的类型是： 1：音频特效 2：视频特效
        /// </summary>
        [DataMember]
        public TransitionCategory TrackType { get; set; }
    }
}
