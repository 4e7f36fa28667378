using Newtonsoft.Json;

namespace SelneTro.Common.Utls
{
    public static class StringExtensions
    {
        public static T FromJSON<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// "true" in any case is true; anything else, null included, is false.
        /// </summary>
        public static bool ToBoolean(this string value)
        {
            bool result;
            return bool.TryParse(value, out result) && result;
        }
    }
}
