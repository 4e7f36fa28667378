/*
 * Data contract for updating the subtitles of a file: a FileName and a list of indexed text
 * blocks. The constructor creates the list empty, so callers can add to it directly.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// 更新视频字幕 实体类
    /// </summary>
    [DataContract, System.SerializableAttribute()]
    public class UpdateTextFilterContent
    {
        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public List<TextBlock> Texts { get; set; }

        [DataContract, System.Serializable()]
        public class TextBlock
        {
            /// <summary>
            /// XmlAttribute makes XmlSerializer write Index and Text as attributes.
            /// </summary>
            [XmlAttribute, DataMember]
            public int Index { get; set; }

            [XmlAttribute, DataMember]
            public string Text { get; set; }
        }

        public UpdateTextFilterContent()
        {
            Texts = new List<TextBlock>();
        }
    }
}
