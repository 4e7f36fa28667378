/*
 * Data contract carrying the new Width and Height of a window resize, under explicit names equal
 * to the property names.
 */
using System.Runtime.Serialization;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// 窗口Resize 实体类
    /// </summary>
    [DataContract, System.SerializableAttribute()]
    public class ResizeWin
    {
        [DataMember(Name = "Width")]
        public int Width { get; set; }

        [DataMember(Name = "Height")]
        public int Height { get; set; }
    }
}
