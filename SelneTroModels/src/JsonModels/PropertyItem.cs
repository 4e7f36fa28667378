using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

namespace SelneTro.Models.JsonModels
{
    /// <summary>
    /// One effect or transition parameter as the project file (XML) holds it: the XML serializer
    /// cannot write the Property dictionary itself.
    /// </summary>
    [Serializable]
    public class PropertyItem
    {
        [XmlAttribute]
        public string Key { get; set; }

        [XmlAttribute]
        public string Value { get; set; }

        public static PropertyItem[] From(Dictionary<object, object> property)
        {
            return property?.Select(p => new PropertyItem
            {
                Key = Convert.ToString(p.Key, CultureInfo.InvariantCulture),
                Value = Convert.ToString(p.Value, CultureInfo.InvariantCulture)
            }).ToArray();
        }

        public static Dictionary<object, object> ToProperty(PropertyItem[] items)
        {
            return items?.ToDictionary(i => (object)i.Key, i => (object)i.Value);
        }
    }
}
