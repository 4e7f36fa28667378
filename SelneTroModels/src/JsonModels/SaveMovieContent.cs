/*
 * Data contract naming the Folder that an exported movie is written to.
 */
using System.Runtime.Serialization;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// 导出文件 实体类
    /// </summary>
    [DataContract]
    public class SaveMovieContent
    {
        [DataMember]
        public string Folder { get; set; }
    }
}
