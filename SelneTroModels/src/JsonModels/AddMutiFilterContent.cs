/*
 * Message content that adds filters at one Index using a raw Xml string and a list of untyped
 * Properties. It lacks the XML property mapping that AddFilterContent has.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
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
    public class AddMutiFilterContent : ContentBase
    {

        /// <summary>
        /// 插入Filter位置
        /// </summary>
        [DataMember]
        public Int32 Index { get; set; }

        [DataMember]
        public String Xml { get; set; }

        [DataMember]
        public List<Object> Properties { get; set; }



        public AddMutiFilterContent()
        { 
            // Starts empty so items can be added without a null check.
            Properties = new List<Object>();
        }
    }
}
