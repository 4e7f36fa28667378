/*
 * Deep-copies objects by serializing them to JSON with Newtonsoft and deserializing the result as
 * T. A custom resolver makes every property the default resolver creates take part in the copy.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Reflection;

namespace SelneTro.Common.Utls
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// 深copy
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T DeepCopy<T>(this object obj)
        {
            // Strings and value types are not copied and give default(T); for example,
            // DeepCopy<int>() on 5 returns 0. A null obj throws when GetType is called.
            if (obj is string || obj.GetType().IsValueType)
                return default(T);
            try
            {
                var settings = new JsonSerializerSettings { ContractResolver = new AllPropertiesResolver() };
                // Any serialization or conversion failure returns default(T) instead of throwing.
                return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj, settings), settings);
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }

    class AllPropertiesResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            // Clears the ignore flag so properties that would otherwise be skipped, such as those
            // marked JsonIgnore, are copied as well.
            property.Ignored = false;
            return property;
        }
    }
}
