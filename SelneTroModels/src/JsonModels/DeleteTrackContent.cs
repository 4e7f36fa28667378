/*
 * Carries only the TrackID of the track to remove, sent under that name.
 */
using System;
using System.Runtime.Serialization;
using SelneTro.Models.Interfaces;
using SelneTro.Models.Model;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// 删除轨道消息的内容描述
    /// </summary>
    [Serializable]
    [DataContract]
    public class DeleteTrackContent
    {
        [DataMember]
        public String TrackID { get; set; }
    }
}
