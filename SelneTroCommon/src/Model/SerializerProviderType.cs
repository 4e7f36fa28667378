namespace SelneTro.Common.Model
{
    /// <summary>
    /// Serialization formats; the members that name one format share its value.
    /// </summary>
    public enum SerializerProviderType
    {
        XmlSerializer = 0,
        XML = XmlSerializer,
        XMLSerializer = XmlSerializer,
        DataContractJsonSerializer = 1,
        Json = DataContractJsonSerializer,
        JSON = DataContractJsonSerializer,
        BinaryFormatter = 2,
        QuartzBinaryFormatter = BinaryFormatter,
    }
}
