/*
 * Deep-copies an object graph by serializing it into memory with BinaryFormatter and reading it
 * back as a new graph.
 */
namespace SelneTro.Common.Utls
{
    using System;
    using System.IO;
    using System.Runtime.Serialization.Formatters.Binary;

    public static class CloneUtl
    {
        public static T DeepClone<T>(T obj) where T: class
        {
            T local = default(T);
            using (Stream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                // Every type in the graph must be serializable, or this throws to the caller.
                formatter.Serialize(stream, obj);
                stream.Seek(0L, SeekOrigin.Begin);
                local = formatter.Deserialize(stream) as T;
                stream.Close();
            }
            // Forces a full garbage collection on every call.
            GC.Collect();
            return local;
        }
    }
}
