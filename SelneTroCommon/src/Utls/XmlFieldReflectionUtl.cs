/*
 * Fills the public instance properties marked with XmlFieldAttribute from a dictionary keyed by
 * each attribute's alias. Each matching value string is converted according to the property's
 * type. Strings are copied as they are. DateTime values are tried as text first and then as a
 * file-time number. Enums use Enum.Parse, and any other type uses a public static Parse(string)
 * found by reflection. Properties without the attribute, or whose alias has no key, are left
 * unchanged.
 */
using SelneTro.Common.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace SelneTro.Common.Utls
{
    public static class XmlFieldReflectionUtl
    {
        public static void SetXmlAttributes(object fieldsHolder, Dictionary<string, string> attributes)
        {
            var properties=fieldsHolder.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public);
            string value = string.Empty;
            foreach (var prop in properties)
            {
                // Inherited attributes are not read. The attribute also disallows multiple use, so
                // at most one can be present.
                object[] attrs = prop.GetCustomAttributes(typeof(XmlFieldAttribute), false);
                if(attrs.Length == 1)
                {
                    var attr = (XmlFieldAttribute)attrs[0];
                    if (attributes.TryGetValue(attr.Alias, out value)) {
                        if (prop.PropertyType == typeof(string))
                        {
                            prop.SetValue(fieldsHolder, value, null);
                        }
                        else if(prop.PropertyType == typeof(DateTime))
                        {
                            DateTime dt = DateTime.MaxValue;
                            long lv = long.MaxValue;
                            // The value is tried as a 64-bit Windows file time only if text
                            // parsing fails. FromFileTime turns that number into local time. An
                            // out-of-range number throws inside the try block, and the property is
                            // then left unchanged.
                            if (DateTime.TryParse(value, out dt))
                            {
                                prop.SetValue(fieldsHolder, dt, null);
                            }
                            else if (long.TryParse(value, out lv))
                            {
                                try
                                {
                                    dt = DateTime.FromFileTime(lv);
                                    prop.SetValue(fieldsHolder, dt, null);
                                }
                                catch { };
                            }
                        }
                        else if (prop.PropertyType.IsEnum)
                        {
                            // Enum.Parse throws on a name or number it cannot read. That exception
                            // leaves the method, so later properties are not set.
                            object ev = Enum.Parse(prop.PropertyType, value);
                            if (ev != null)
                            {
                                prop.SetValue(fieldsHolder, ev);
                            }
                        }
                        else
                        {
                            // nameof(int.Parse) is only the string "Parse", so types such as int,
                            // double or Guid match. A failure inside Parse comes out of Invoke
                            // wrapped in a TargetInvocationException.
                            MethodInfo parse = prop.PropertyType.GetMethod(nameof(int.Parse), new[] { typeof(string) });
                            if (parse != null)
                            {
                                var val = parse.Invoke(null, new object[] { value });
                                if (val != null)
                                {
                                    prop.SetValue(fieldsHolder, val);
                                }
                            }
                        }
                    }
                }
            }
        }
        
    }
}
