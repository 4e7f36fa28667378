/*
 * Message content with a single integer member, Enable, sent under that name.
 */
using System;
using System.Runtime.Serialization;
using SelneTro.Models.Interfaces;
using SelneTro.Models.Model;
using SelneTro.Models.Model.EnumType;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// 设置硬解的参数
    /// </summary>
    [Serializable]
    [DataContract]
    public class DecodeAccelContent
    {
        [DataMember]
        public int Enable { get; set; }
    }
}
