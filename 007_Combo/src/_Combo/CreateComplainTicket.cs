/*
 * JSON request and response for creating a complaint ticket. The request names the target and the
 * player's server and role alongside the identity token. The response returns a ticket string.
 */
using _Core;
using Newtonsoft.Json;

namespace _Combo
{
    class CreateComplainTicket
    {
        public class Request : Serializable
        {
            [JsonProperty("identity_token")]
            public string identityToken;

            [JsonProperty("target_type")]
            public string targetType;

            [JsonProperty("target_id")]
            public string targetId;

            [JsonProperty("target_name")]
            public string targetName;

            /// <summary>
            /// server_id is a string here, unlike the int used by the gift-code requests.
            /// </summary>
            [JsonProperty("server_id")]
            public string serverId;

            [JsonProperty("role_id")]
            public string roleId;

            [JsonProperty("role_name")]
            public string roleName;
        }

        public class Response : Serializable
        {
            [JsonProperty("ticket")]
            public string ticket;
        }
    }
}
