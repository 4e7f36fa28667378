/*
 * Volume filter properties for a fade-in, serialized under lower-case keys such as max_gain; every
 * value is a string.
 */
using System.Runtime.Serialization;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// 音频淡入  实体类
    /// </summary>
    [DataContract]
    public class VolumeFadeInProperty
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

        public VolumeFadeInProperty()
        {
            // Gain starts at "0" and End is "1", the reverse of VolumeFadeOutProperty; the other
            // values match it.
            Gain = "0";
            End = "1";
            Window = "75";
            MaxGain = "20dB";
            MltService = "volume";
        }
    }
}
