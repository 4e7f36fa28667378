using SelneTro.Common.Base;
using SelneTro.Common.Log4Net;
using SelneTro.Common.Model;
using SelneTro.Common.Utls;

namespace SelneTro.Common.Factory
{
    /// <summary>
    /// Hands out the serializer of a format; without a logger the file logger is used.
    /// </summary>
    public static class SerializerFactory
    {
        public static ISerializer GetSerilizer(SerializerProviderType providerType, ILog logger = null)
        {
            logger = logger ?? SolreVioLoger.Instance;
            switch (providerType)
            {
                case SerializerProviderType.XmlSerializer:
                    return new XSerializer(logger);
                case SerializerProviderType.BinaryFormatter:
                    return new BinarySerializer(logger);
                default:
                    return new JSerializer(logger);
            }
        }
    }
}
