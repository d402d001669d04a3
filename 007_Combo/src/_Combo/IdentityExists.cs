/*
 * JSON types for the identity check; idp and exists use their field names as keys, while
 * external_id is mapped explicitly.
 */
using _Core;
using Newtonsoft.Json;

namespace _Combo
{
    class IdentityExists
    {
        public class Request : Serializable
        {
            public string idp;

            [JsonProperty("external_id")]
            public string externalId;
        }

        public class Response : Serializable
        {
            public bool exists;
        }
    }
}
