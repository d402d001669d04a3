/*
 * Request and response shapes for signing in with a provider credential. The response maps the
 * server's snake_case keys onto its fields.
 */
using _Core;
using Newtonsoft.Json;

namespace _Combo
{
    /// <summary>
    /// Signs in to the game with a provider's credential.
    /// </summary>
    class SignInParameters
    {
        public class Request : Serializable
        {
            public string idp;

            public ServerCredential.Credential credential;
        }

        public class Response : Serializable
        {
            [JsonProperty("combo_id")]
            public string comboId;

            [JsonProperty("external_id")]
            public string externalId;

            [JsonProperty("external_name")]
            public string externalName;

            [JsonProperty("identity_token")]
            public string identityToken;

            [JsonProperty("real_name_ticket")]
            public string realNameTicket;

            /// <summary>
            /// expiresAt is an int, so the server's value must fit in 32 bits.
            /// </summary>
            [JsonProperty("expires_at")]
            public int expiresAt;

            [JsonProperty("real_name_required")]
            public bool realNameRequired;

            /// <summary>
            /// This field is nullable, so an absent or null fangchenmi_ttl stays null instead of
            /// reading as 0.
            /// </summary>
            [JsonProperty("fangchenmi_ttl")]
            public int? fangchenmiTtl;
        }
    }
}
