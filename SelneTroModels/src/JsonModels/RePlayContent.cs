/*
 * Data contract with the width, height, position and auto-play flag of a replay preview,
 * serialized under their property names.
 */
using System.Runtime.Serialization;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// 更新回放预览 实体类
    /// </summary>
    [DataContract]
    public class RePlayContent
    {
        [DataMember]
        public int Width { get; set; }

        [DataMember]
        public int Height { get; set; }

        [DataMember]
        public int Position { get; set; }

        [DataMember]
        public bool AutoPlay { get; set; }
    }
}
