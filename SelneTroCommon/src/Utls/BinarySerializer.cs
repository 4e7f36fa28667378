/*
 * Stores an object graph in a file with BinaryFormatter and reads it back. Failures are logged
 * through the injected logger rather than thrown. Serialize and DeSerialize use the same format,
 * so a file written by one can be read by the other.
 */
namespace SelneTro.Common.Utls
{
    using Base;
    using Log4Net;
    using Model;
    using System;
    using System.IO;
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
        /// Returns null when the file is missing, when opening or deserializing throws (the
        /// exception is logged), or when the stored object is not a T.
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
                        local = new BinaryFormatter().Deserialize(stream) as T;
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

        public bool Serialize(object obj, string filePath)
        {
            // A null obj is logged as a warning and returns false without touching the file.
            if (obj == null)
            {
                this.m_logger.Log(LogType.Warn, "Serialize obj is null", null);
                return false;
            }
            try
            {
                // FileMode.Create replaces any existing file, so a failure after this point has
                // already lost the old contents.
                using (FileStream stream = new FileStream(filePath, FileMode.Create))
                {
                    new BinaryFormatter().Serialize(stream, obj);
                    stream.Flush();
                }
                return true;
            }
            catch (Exception exception)
            {
                // Removes the partly written file so a later DeSerialize does not read a broken
                // stream.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                this.m_logger.Log(LogType.Error, exception.Message, exception);
                return false;
            }
        }
    }
}
