/*
 * Move message for a clip. The inherited Index is overridden only to rename it "IndexNew" on the
 * contract, next to IndexOld; AddClipContent.ToAlterClip fills both.
 */
using System;
using System.Runtime.Serialization;
using SelneTro.Models.Interfaces;
using SelneTro.Models.Model;
using SelneTro.Models.PropertyEffects;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// 调整片段位置的消息对应的JSON数据模型
    /// </summary>
    [Serializable]
    [DataContract]
    public class AlertClip : AddClipContent
    {
        [DataMember(Name = "IndexNew")]
        public override int Index
        {
            get { return base.Index; }
            set { base.Index = value; }
        }

        [DataMember]
        public int IndexOld { get; set; }
    }
}
