/*
 * Border message content with the fixed ID "border" and a nested PropertyInfo whose Resource
 * defaults to "black".
 */
using System;
using System.Runtime.Serialization;
using SelneTro.Models.Interfaces;

namespace SelneTro.Models.JsonModels
{
    [Serializable]
    [DataContract]
    public class BorderContent
    {
        [DataContract]
        [Serializable]
        public class PropertyInfo
        {
            /// <summary>
            /// Has no [DataMember], so UseBorder stays out of the message; only Resource is sent.
            /// </summary>
            public bool UseBorder { get; set; }
            [DataMember]
            public string Resource { get; set; }

            public PropertyInfo()
            {
                Resource = "black";
            }
        }
        [DataMember]
        public string ID { get; set; }
        [DataMember]
        public PropertyInfo Content { get; set; }

        public BorderContent()
        {
            // Content is created here, so Content.Resource can be read without a null check.
            Content = new PropertyInfo();
            ID = "border";
        }
    }
}
