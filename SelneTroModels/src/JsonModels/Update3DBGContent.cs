/*
 * Holds a texture update for one track. The constructor fixes ID to "producer0", TrackID to
 * "Track0" and Type to "Texture", so callers supply only Name and Para.
 */
using System.Runtime.Serialization;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// 更新视频背景 实体类
    /// </summary>
    public class Update3DBGContent
    {
        [DataMember(Name = "ID")]
        public string ID { get; set; }

        [DataMember(Name = "TrackID")]
        public string TrackID { get; set; }

        [DataMember(Name = "Type")]
        public string Type { get; set; }

        [DataMember(Name = "Name")]
        public string Name { get; set; }

        [DataMember(Name = "Para")]
        public string Para { get; set; }

        /// <summary>
        /// There is no parameterless constructor, so every instance is built with a name and a
        /// parameter.
        /// </summary>
        public Update3DBGContent(string name, string para)
        {
            ID = "producer0";
            TrackID = "Track0";
            Type = "Texture";
            Name = name;
            Para = para;
        }
    }
}
