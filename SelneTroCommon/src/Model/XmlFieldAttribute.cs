/*
 * Tags one property with an alias and an optional description. XmlFieldReflectionUtl matches the
 * alias against dictionary keys to fill that property.
 */
using System;

namespace SelneTro.Common.Model
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class XmlFieldAttribute: Attribute
    {
        public XmlFieldAttribute(string alias,string description)
        {
            _alias = alias;
            _description = description;
        }

        /// <summary>
        /// The one-argument form sets the description to an empty string rather than null.
        /// </summary>
        public XmlFieldAttribute(string alias):this(alias,string.Empty)
        {

        }

        private readonly string _alias;
        public string Alias => _alias;

        private readonly string _description;
        public string Description => _description;
    }
}
