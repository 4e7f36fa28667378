/*
 * Data contract with FileName, FileType and OutFile strings, each serialized under an explicit
 * name equal to its property name.
 */
using System.Runtime.Serialization;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// 添加 Property 实体类
    /// </summary>
    [DataContract]
    public class Property
    {
        [DataMember(Name = "FileName")]
        public string FileName { get; set; }

        [DataMember(Name = "FileType")]
        public string FileType { get; set; }

        [DataMember(Name = "OutFile")]
        public string OutFile { get; set; }
    }
}
