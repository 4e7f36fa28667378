/*
 * Data contract carrying the FileName of a project to save, also marked serializable.
 */
using System.Runtime.Serialization;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// 保存文件 实体类
    /// </summary>
    [DataContract, System.SerializableAttribute()]
    public class ProjectContent
    {
        [DataMember]
        public string FileName { get; set; }
    }
}
