namespace SelneTro.Common.Base
{
    /// <summary>
    /// Reads and writes an object from and to a file in one format.
    /// </summary>
    public interface ISerializer
    {
        T DeSerialize<T>(string filePath) where T : class;

        bool Serialize(object obj, string filePath);
    }
}
