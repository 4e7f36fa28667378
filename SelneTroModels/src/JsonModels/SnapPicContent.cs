/*
 * Data contract for a snapshot request: source file, integer position, output file, profile and
 * size, each under an explicit key equal to its property name.
 */
using System.Runtime.Serialization;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// 截图 实体类
    /// </summary>
    [DataContract, System.SerializableAttribute()]
    public class SnapPicContent
    {
        [DataMember(Name = "FileName")]
        public string FileName { get; set; }

        [DataMember(Name = "Position")]
        public int Position { get; set; }

        [DataMember(Name = "OutFile")]
        public string OutFile { get; set; }

        [DataMember(Name = "Profile")]
        public string Profile { get; set; }

        /// <summary>
        /// Width and Height are strings here, unlike the integers in ResizeWin.
        /// </summary>
        [DataMember(Name = "Width")]
        public string Width { get; set; }

        [DataMember(Name = "Height")]
        public string Height { get; set; }
    }
}
