using System;
using System.Runtime.Serialization;
using SelneTro.Models.Interfaces;
using SelneTro.Models.JsonModels;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// 对应消息数据结构中Action的数据结构
    /// </summary>
    [Serializable]
    [DataContract]
    public class JsonActionBase : IAction
    {
        /// <summary>
        /// Command is the enum name as text, or a raw string from the last constructor.
        /// </summary>
        [DataMember]
        public string Command { get; set; }

        [DataMember]
        public object Content { get; set; }

        /// <summary>
        /// Content is never null after this constructor; it holds an empty object until replaced.
        /// </summary>
        public JsonActionBase() { Content = new Object(); }

        /// <summary>
        /// Constructor of JsonActionBase.
        /// </summary>
        /// <param name="cmdType">Type of this command.</param>
        /// <param name="content">Message infor.</param>
        public JsonActionBase(MovieCommand cmdType, object content)
            : this(cmdType)
        {
            this.Content = content;
        }

        /// <summary>
        /// Constructor of JsonActionBase.
        /// </summary>
        /// <param name="cmdType">Type of this command.</param>
        public JsonActionBase(MovieCommand cmdType)
            : this()
        {
            this.Command = cmdType.ToString();
        }

        /// <summary>
        /// Takes a free command string and skips the enum conversion.
        /// </summary>
        public JsonActionBase(string cmdStr, object content)
        {
            this.Command = cmdStr;
            this.Content = content;
        }
    }
}
