/*
 * Reads and writes objects as UTF-8 XML files with XmlSerializer, behind the ISerializer
 * interface. A write goes through XmlSerializeInternal into a temporary file, which replaces the
 * target only when serialization succeeds. A read loads the whole file as text and then
 * deserializes it from an in-memory stream. Read failures come back as null, and serialization
 * errors inside the writer come back as false after they are logged through the injected logger.
 */
using SelneTro.Common.Base;
using SelneTro.Common.Model;
using SelneTro.Common.Log4Net;
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace SelneTro.Common.Utls
{
    /// <summary>
    /// Declares this class as the XmlSerializer provider kind.
    /// </summary>
    [SerializerType(ProviderType = SerializerProviderType.XmlSerializer)]
    public class XSerializer : ISerializer
    {
        #region Construct
        

        private ILog m_logger;

        public XSerializer(ILog in_logger)
        {
            m_logger = in_logger;
        }

        #endregion


        /// <summary>
        /// File-level errors, such as a missing or empty file, are logged and give null. Parse
        /// errors are caught deeper in XmlDeserialize and also give null, but they are not logged.
        /// </summary>
        public T DeSerialize<T>(string filePath) where T : class
        {
            try
            {
                return XmlDeserializeFromFile<T>(filePath, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                m_logger.Log(LogType.Error, ex.Message, ex);
                return default(T);
            }
           
        }
        /// <summary>
        /// Returns false on an empty path or a serialization failure; the object is written to a
        /// temp file that then replaces the target, so a failure leaves the old file as it was.
        /// </summary>
        public bool Serialize(object obj,string filePath) {

            return XmlSerializeToFile(obj, filePath,Encoding.UTF8);

        }




        private void XmlSerializeInternal(Stream stream, object o, Encoding encoding)
        {
            if (o == null)
                throw new ArgumentNullException("o");
            if (encoding == null)
                throw new ArgumentNullException("encoding");

            // The serializer is built from the runtime type, so a derived object is written with
            // its own members.
            XmlSerializer ser = new XmlSerializer(o.GetType());
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.NewLineChars = "\r\n";
            settings.Encoding = encoding;
            settings.IndentChars = "    ";
            // No XML declaration is written, so the file starts directly at the root element.
            settings.OmitXmlDeclaration = true;

            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            // Registering only an empty prefix-to-namespace pair stops the serializer from adding
            // the xsi and xsd namespace declarations to the root element.
            ns.Add("", "");

            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                ser.Serialize(writer, o,ns);
                writer.Close();
            }
        }

        private bool XmlSerializeToFile(object o, string path, Encoding encoding)
        {
            if (string.IsNullOrEmpty(path)) { return false; }

            string tempPath = path + ".tmp";
            using (FileStream fs = new FileStream(tempPath, FileMode.Create, FileAccess.Write)) {
                try
                {
                    XmlSerializeInternal(fs, o, encoding);
                }
                catch (Exception ex)
                {
                    m_logger.Log(LogType.Error, ex.Message, ex);
                    // The stream is closed before the delete because an open handle would block
                    // deleting the temporary file.
                    fs.Close();
                    File.Delete(tempPath);
                    return false;
                }
            }
            // File.Move fails when the destination already exists, so the old file is removed
            // first. Between these two calls, no file sits at the target path.
            if (File.Exists(path))
                File.Delete(path);
            File.Move(tempPath, path);
            return true;
        }

        private T XmlDeserializeFromFile<T>(string path, Encoding encoding) 
        {
            if (string.IsNullOrEmpty(path)) { throw new ArgumentNullException("path"); }
            if (encoding == null) { throw new ArgumentNullException("encoding"); }

            // The whole file is read as text before parsing, so an empty file reaches the check in
            // XmlDeserialize.
            string xml = File.ReadAllText(path, encoding);
            return XmlDeserialize<T>(xml, encoding);
        }

        private T XmlDeserialize<T>(string s, Encoding encoding)
        {
            // An empty string throws here, outside the try block, so DeSerialize catches it and
            // logs it.
            if (string.IsNullOrEmpty(s)) { throw new ArgumentNullException("s"); }
            if (encoding == null) { throw new ArgumentNullException("encoding"); }

            try
            {
                XmlSerializer mySerializer = new XmlSerializer(typeof(T));
                // The text is encoded back into bytes so that the StreamReader can read it with
                // the same encoding.
                using (var ms = new MemoryStream(encoding.GetBytes(s)))
                {
                    using (var sr = new StreamReader(ms, encoding))
                    {
                        return (T)mySerializer.Deserialize(sr);
                    }
                }
            }
            catch (Exception)
            {
                return default(T);
            }
        }
       

    }

}
