/*
 * Volume filter properties without an End value, serialized under lower-case keys such as
 * max_gain.
 */
using System.Runtime.Serialization;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// Property  “gain” “1” “window” “75” “max_gain” “20dB” mlt_service “volume” 实体类
    /// </summary>
    [DataContract]
    public class VolumeProperty
    {
        [DataMember(Name = "gain")]
        public string Gain { get; set; }
         
        [DataMember(Name = "window")]
        public string Window { get; set; }

        [DataMember(Name = "max_gain")]
        public string MaxGain { get; set; }

        [DataMember(Name = "mlt_service")]
        public string MltService { get; set; }

        public VolumeProperty()
        {
            // Gain "1" and the Window, MaxGain and MltService values match the fade classes;
            // having no End member, this class sends only a single gain.
            Gain = "1";
            Window = "75";
            MaxGain = "20dB";
            MltService = "volume";
        }
    }
}
