/*
 * Envelope of one message: a GUID ID and the list of actions to run. ToString returns the JSON
 * text produced by ToJSON.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelneTro.Models.Interfaces;
using SelneTro.Models.JsonModels;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// 绑定JSON数据的基础架构，用于构建JSON数据的结构
    /// </summary>
    [Serializable]
    [DataContract]
    public class JsonModelBase : IJsonObject
    {
        public JsonModelBase()
        {
            // Uses the default GUID format with hyphens, unlike the hyphen-free IDs of
            // ContentBase.
            this.ID = Guid.NewGuid().ToString();
            // Both setters are private, so callers add to this list rather than replace it.
            this.Action = new List<IAction>();
        }


        /// <summary>
        /// JSON数据整体的ID
        /// </summary>
        [DataMember]
        public String ID { get; private set; }

        /// <summary>
        /// 消息参数列表
        /// </summary>
        [DataMember]
        public List<IAction> Action { get; private set; }

        /// <summary>
        /// Convert content to JSON string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.ToJSON();
        }
    }
}
