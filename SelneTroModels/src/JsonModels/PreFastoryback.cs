/*
 * Data contract holding a single serialized playback Speed as a double.
 */
using System.Runtime.Serialization;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// 默认视频变速 实体类
    /// </summary>
    [DataContract]
    public class PreFastoryback
    {
        [DataMember]
        public double Speed { get; set; }
    }
}
