/*
 * Volume filter properties for a fade-out, each serialized under the lower-case key given in its
 * DataMember name, such as mlt_service.
 */
using System.Runtime.Serialization;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// Property  “gain” “1” “end” “0” “window” “75” “max_gain” “20dB” mlt_service “volume” 实体类
    /// </summary>
    [DataContract]
    public class VolumeFadeOutProperty
    {
        [DataMember(Name = "gain")]
        public string Gain { get; set; }

        [DataMember(Name = "end")]
        public string End { get; set; }

        [DataMember(Name = "window")]
        public string Window { get; set; }

        [DataMember(Name = "max_gain")]
        public string MaxGain { get; set; }

        [DataMember(Name = "mlt_service")]
        public string MltService { get; set; }

        public VolumeFadeOutProperty()
        {
            // Gain "1" with End "0" mirrors VolumeFadeInProperty; Window "75", MaxGain "20dB" and
            // MltService "volume" are the same in both.
            Gain = "1";
            End = "0";
            Window = "75";
            MaxGain = "20dB";
            MltService = "volume";
        }
    }
}
