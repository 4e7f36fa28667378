/*
 * Saves an object graph to a file with BinaryFormatter and reads it back as a given class type,
 * reporting failures through the injected logger instead of throwing. For each read, a binder
 * built from the requested type first collects the types reachable through that type's serialized
 * fields. It then checks every type name met in the file against that set. A refused type raises a
 * SerializationException, which the read method catches like any other error, so the caller gets
 * null.
 */
namespace SelneTro.Common.Utls
{
    using Base;
    using Log4Net;
    using Model;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;

    [SerializerType(ProviderType=SerializerProviderType.BinaryFormatter)]
    public class BinarySerializer : ISerializer
    {
        private ILog m_logger;

        public BinarySerializer(ILog in_logger)
        {
            this.m_logger = in_logger;
        }

        /// <summary>
        /// Returns null when the file is absent, when reading or binding throws (the error is
        /// logged), or when the stored root object is not a T.
        /// </summary>
        public T DeSerialize<T>(string filePath) where T: class
        {
            T local;
            try
            {
                if (!File.Exists(filePath))
                {
                    local = default(T);
                }
                else
                {
                    using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                    {
                        // Only the types that T's fields name are read back; any other type in the file
                        // is refused before it is built.
                        local = new BinaryFormatter { Binder = new ExpectedTypesBinder(typeof(T)) }.Deserialize(stream) as T;
                    }
                }
            }
            catch (Exception exception)
            {
                this.m_logger.Log(LogType.Error, exception.Message, exception);
                local = default(T);
            }
            return local;
        }

        /// <summary>
        /// Returns true only when the whole graph was written; a null object is logged as a warning
        /// and no file is touched.
        /// </summary>
        public bool Serialize(object obj, string filePath)
        {
            if (obj == null)
            {
                this.m_logger.Log(LogType.Warn, "Serialize obj is null", null);
                return false;
            }
            try
            {
                // FileMode.Create overwrites any existing file at the path, truncating it first.
                using (FileStream stream = new FileStream(filePath, FileMode.Create))
                {
                    new BinaryFormatter().Serialize(stream, obj);
                    stream.Flush();
                }
                return true;
            }
            catch (Exception exception)
            {
                // Whatever file is at the path is removed, so a failed write leaves no partly
                // written file behind.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                this.m_logger.Log(LogType.Error, exception.Message, exception);
                return false;
            }
        }

        /// <summary>
        /// Binds the root type, the types its serialized fields name (with their element and generic
        /// argument types) and the classes derived from them, and the generic collections of
        /// System.Collections.Generic over those; any other type throws.
        /// </summary>
        private sealed class ExpectedTypesBinder : SerializationBinder
        {
            private readonly HashSet<Type> m_expected = new HashSet<Type>();

            public ExpectedTypesBinder(Type root)
            {
                this.Add(root);
            }

            /// <summary>
            /// Arrays are never put in the set themselves, only their element type, which matches
            /// how IsExpected unwraps them.
            /// </summary>
            private void Add(Type type)
            {
                if (type.IsArray)
                {
                    this.Add(type.GetElementType());
                    return;
                }
                // The set doubles as the visited list: a type already present returns here, so
                // self-referencing or mutually referencing types end the recursion.
                if (type.IsGenericParameter || !this.m_expected.Add(type))
                {
                    return;
                }
                foreach (Type argument in type.GetGenericArguments())
                {
                    this.Add(argument);
                }
                // A type that writes itself (ISerializable) does not write its fields.
                if (typeof(ISerializable).IsAssignableFrom(type))
                {
                    return;
                }
                // Fields are read per declaring class with DeclaredOnly while walking up BaseType,
                // so private fields declared on base classes are included too.
                for (Type declaring = type; declaring != null; declaring = declaring.BaseType)
                {
                    foreach (FieldInfo field in declaring.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!field.IsNotSerialized)
                        {
                            this.Add(field.FieldType);
                        }
                    }
                }
            }

            private bool IsExpected(Type type)
            {
                if (type.IsArray)
                {
                    return this.IsExpected(type.GetElementType());
                }
                // Primitives and string are always accepted. Any class in the set other than
                // object also admits its subclasses, e.g. a field of type Shape lets a Circle
                // derived from Shape through; object and interfaces admit nothing extra.
                if (type.IsPrimitive || type == typeof(string) || this.m_expected.Contains(type)
                    || this.m_expected.Any(e => e.IsClass && e != typeof(object) && e.IsAssignableFrom(type)))
                {
                    return true;
                }
                // A generic collection passes only when it comes from the assembly of object and
                // every type argument passes this check, so Dictionary<string, Item> is bound when
                // Item is in the set even if no field names that exact type.
                return type.IsGenericType && type.Assembly == typeof(object).Assembly && type.Namespace == "System.Collections.Generic"
                    && type.GetGenericArguments().All(this.IsExpected);
            }

            /// <summary>
            /// Type.GetType returns null for a name it cannot resolve; that and a refused type both
            /// throw, stopping the read before the object is built.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type == null || !this.IsExpected(type))
                {
                    throw new SerializationException("Unexpected type in the file: " + typeName);
                }
                return type;
            }
        }
    }
}
