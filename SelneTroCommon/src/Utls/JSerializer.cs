/*
 * Reads and writes objects as JSON files through Newtonsoft's JsonSerializer with default
 * settings. Errors are logged through the injected ILog. They are turned into null or false
 * results instead of exceptions.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization.Json;

namespace SelneTro.Common.Utls
{
    [Model.SerializerType(ProviderType = Model.SerializerProviderType.DataContractJsonSerializer)]
    public class JSerializer : Base.ISerializer
    {
        private Base.ILog m_logger;
        public JSerializer(Base.ILog in_logger)
        {
            m_logger = in_logger;
        }

        /// <summary>
        /// 反序列化
        /// </summary>
        public T DeSerialize<T>(string filePath) where T : class
        {
            try
            {
                // A missing file returns null without logging anything.
                if (!System.IO.File.Exists(filePath))
                    return null;
                var serializer = JsonSerializer.Create();
                using (var sr = System.IO.File.OpenText(filePath))
                {
                    // The 'as' cast yields null if the deserialized value is not a T.
                    return serializer.Deserialize(sr, typeof(T)) as T;
                }
            }
            catch (Exception ex)
            {
                m_logger.Log(Log4Net.LogType.Fatal, ex.Message, ex);
                // Because T is constrained to class, this is null.
                return default(T);
            }
        }

        /// <summary>
        /// 序列化对象
        /// </summary>
        public bool Serialize(object obj, string filePath)
        {
            if (obj == null)
            {
                m_logger.Log(Log4Net.LogType.Error, "Serialize obj is null", null);
                return false;
            }
            try
            {
                var serializer = JsonSerializer.Create();
                // CreateText creates the file or truncates an existing one before writing.
                using (var sw = System.IO.File.CreateText(filePath))
                {
                    serializer.Serialize(sw, obj);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Removes a partly written file on failure so no truncated JSON is left behind.
                if (System.IO.File.Exists(filePath))
                    System.IO.File.Delete(filePath);
                m_logger.Log(Log4Net.LogType.Fatal, ex.Message, ex);
                return false;
            }

        }
    }
}
