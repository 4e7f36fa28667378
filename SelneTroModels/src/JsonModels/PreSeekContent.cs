/*
 * Data contract holding a single integer Position, serialized under its property name.
 */
using System.Runtime.Serialization;
namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// 变速播放PreView 实体类
    /// </summary>
    [DataContract]
    public class PreSeekContent
    {
        [DataMember]
        public int Position { get; set; }
    }
}
