/*
 * Data contract with an ID and a nested content object whose In, Out, Resource and MltService
 * strings are serialized; the constructor presets MltService to "picbuf".
 */
using System.Runtime.Serialization;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// 获取PicBox显示内容 实体类
    /// </summary>
    [DataContract, System.SerializableAttribute()]
    public class PicBoxExtContent
    {
        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public PropertyInfo Content { get; set; }

        [DataContract, System.Serializable()]
        public class PropertyInfo
        {
            /// <summary>
            /// Carries no DataMember, so data contract serialization leaves the source model out.
            /// </summary>
            public MaterialModel RawData { get; set; }

            [DataMember]
            public string In { get; set; }

            [DataMember]
            public string Out { get; set; }

            [DataMember]
            public string Resource { get; set; }

            [DataMember]
            public string MltService { get; set; }

        }

        public PicBoxExtContent()
        {
            Content = new PropertyInfo() { MltService = "picbuf"};
        }
    }
}
