/*
 * Response type for goto links, holding the web_url field; the request type is empty.
 */
using _Core;
using Newtonsoft.Json;

namespace _Combo
{
    class GoToLink
    {
        public class Request : Serializable
        {
        }

        public class Response : Serializable
        {
            [JsonProperty("web_url")]
            public string webUrl;
        }
    }
}
