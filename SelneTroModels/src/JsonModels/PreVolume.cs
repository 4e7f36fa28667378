/*
 * Data contract holding a single Volume value as a double.
 */
using System.Runtime.Serialization;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// 设置音量实体类
    /// </summary>
    [DataContract]
    public class PreVolume
    {
        [DataMember]
        public double Volume { get; set; }
    }
}
