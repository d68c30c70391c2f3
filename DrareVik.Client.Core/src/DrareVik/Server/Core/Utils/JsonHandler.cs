using Newtonsoft.Json;

namespace DrareVik.Server.Core.Utils
{
    public static class JsonHandler
    {
        /// <summary>A JSON object as a dictionary of its members, e.g. a message keyed by language code.</summary>
        public static Dictionary<string, object> JsonToDictionary(string json)
            => JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
    }
}
