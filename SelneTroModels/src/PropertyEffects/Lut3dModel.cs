using System.Runtime.Serialization;

namespace SelneTro.Models.PropertyEffects
{
    /// <summary>
    /// Properties of the engine's 3D-LUT filter.
    /// </summary>
    [DataContract]
    public class Lut3dModel
    {
        [DataMember(Name = "av.file")]
        public string AvFile { get; set; }

        /// <summary>
        /// The filter's service name.
        /// </summary>
        public string Title
        {
            get { return "avfilter.lut3d"; }
        }
    }
}
