using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CommonCommunicationUtility
{
    /// <summary>
    /// JSON checks and reading, through Json.NET.
    /// </summary>
    public static class JSONHelper
    {
        /// <summary>
        /// True when the text is one well-formed JSON value.
        /// </summary>
        public static bool IsValidJson(string text)
        {
            try
            {
                JToken.Parse(text);
                return true;
            }
            catch (JsonReaderException)
            {
                return false;
            }
        }

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
