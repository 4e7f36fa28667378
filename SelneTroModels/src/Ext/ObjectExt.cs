/*
 * Turns an object's public instance properties into a name-to-value dictionary by reading each
 * getter through reflection. One method takes every readable property, the other only those marked
 * as data members. Keys are looked up without regard to case, and isIgnoreNull drops entries whose
 * value is null.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace SelneTro.Models.Ext
{
    /// <summary>
    /// 转化为Dic
    /// </summary>
    public static class ObjectExt
    {
        /// <summary>
        /// Transforms an obj instance into a map based on its properties.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="isIgnoreNull"></param>
        /// <returns></returns>
        public static Dictionary<string, object> ToDictionary2(this object obj, bool isIgnoreNull = false)
        {
            // A null object yields null rather than an empty map.
            if (obj == null)
            {
                return null;
            }

            // Because keys ignore case, two properties whose names differ only in case make Add
            // throw.
            var map = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var propertyInfo in obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                MethodInfo mi = propertyInfo.GetGetMethod();
                if (mi != null && mi.IsPublic)
                {
                    if (mi.Invoke(obj, new object[] { }) == null && isIgnoreNull)
                    {
                        continue;
                    }
                    map.Add(propertyInfo.Name, mi.Invoke(obj, new object[] { }));
                }
            }

            return map;
        }

        public static Dictionary<string, object> ToDictionaryByDataMember(this object obj, bool isIgnoreNull = false)
        {
            var map = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
            foreach (var propertyInfo in obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                MethodInfo mi = propertyInfo.GetGetMethod();
                if (mi != null && mi.IsPublic)
                {
                    if (mi.Invoke(obj, new object[] { }) == null && isIgnoreNull)
                    {
                        continue;
                    }

                    // Only properties that carry DataMemberAttribute directly are included. When
                    // its Name is set it becomes the key, so a member named "gain" is stored under
                    // "gain" rather than under the property name.
                    DataMemberAttribute attr = propertyInfo.GetCustomAttribute<DataMemberAttribute>(false);
                    if (attr != null)
                    {
                        map.Add(attr.Name ?? propertyInfo.Name, mi.Invoke(obj, new object[] { }));
                    }
                }
            }
            return map;
        }
    }
}
