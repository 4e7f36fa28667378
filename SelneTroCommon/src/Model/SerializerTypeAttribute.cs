/*
 * Marks a class with the kind of serializer provider it implements, held in ProviderType.
 */
using System;

namespace SelneTro.Common.Model
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SerializerTypeAttribute: Attribute
    {
        public SerializerProviderType ProviderType { get; set; }
    }
}
