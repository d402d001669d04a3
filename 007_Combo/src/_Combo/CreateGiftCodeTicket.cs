/*
 * JSON request and response for the gift-code ticket call. The request identifies the player by
 * identity token, server and role, and the response returns a ticket.
 */
using _Core;
using Newtonsoft.Json;

namespace _Combo
{
    class CreateGiftCodeTicket
    {
        public class Request : Serializable
        {
            [JsonProperty("identity_token")]
            public string identityToken;

            /// <summary>
            /// Sent as a JSON number.
            /// </summary>
            [JsonProperty("server_id")]
            public int serverId;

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
