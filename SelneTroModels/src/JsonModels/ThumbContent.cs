/*
 * Data contract for a thumbnail request: a profile, the source FileName, a list of integer
 * positions and the output directory.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// 获取缩率图 实体类
    /// </summary>
    [DataContract]
    public class ThumbContent
    {
        [DataMember]
        public JProfile Profile { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public List<int> Position { get; set; }

        [DataMember]
        public string OutDir { get; set; }
    }
}
