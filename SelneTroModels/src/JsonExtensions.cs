using Newtonsoft.Json;

namespace SelneTro.Models
{
    public static class JsonExtensions
    {
        /// <summary>
        /// Text of an object as the engine reads it; DataContract types give their DataMember members only.
        /// </summary>
        public static string ToJSON(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }
}
