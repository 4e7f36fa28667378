/*
 * Data contract holding a Volume level as a string, unlike the double in PreVolume.
 */
using System.Runtime.Serialization;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// 设置音量 实体类
    /// </summary>
    [DataContract]
    public class VolumeContent
    {
        [DataMember]
        public string Volume { get; set; }
    }
}
