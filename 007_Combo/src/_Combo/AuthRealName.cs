/*
 * Defines the JSON request and response for a real-name check. The request sends a ticket, a real
 * name, an identity card number and an encrypted flag. The response returns an identity token and
 * its expiry.
 */
using _Core;
using Newtonsoft.Json;

namespace _Combo
{
    class AuthRealName
    {
        public class Request : Serializable
        {
            [JsonProperty("ticket")]
            public string ticket;

            [JsonProperty("real_name")]
            public string realName;

            [JsonProperty("identity_card")]
            public string identityCard;

            [JsonProperty("encrypted")]
            public bool encrypted;
        }

        public class Response : Serializable
        {
            [JsonProperty("identity_token")]
            public string identityToken;
            
            [JsonProperty("expires_at")]
            public int expiresAt;
        }
    }
}
