/*
 * JSON types for linking an identity. The request sends the session identity token, the idp and a
 * server-shaped credential. The response returns the linked account's ids and name.
 */
using _Core;
using Newtonsoft.Json;

namespace _Combo
{
    class LinkIdentity
    {
        public class Request : Serializable
        {
            [JsonProperty("identity_token")]
            public string identityToken;

            public string idp;

            /// <summary>
            /// Declared as the base type so that any ServerCredential subclass, or null, can be
            /// assigned.
            /// </summary>
            public ServerCredential.Credential credential;
        }

        public class Response : Serializable
        {
            [JsonProperty("combo_id")]
            public string comboId;

            [JsonProperty("linked_idp")]
            public string linkedIdp;

            [JsonProperty("linked_external_id")]
            public string linkedExternalId;

            [JsonProperty("linked_external_name")]
            public string linkedExternalName;
        }
    }
}
