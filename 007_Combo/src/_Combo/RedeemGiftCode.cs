/*
 * JSON request for redeeming a gift code for one role on one server; the response type is empty,
 * so only the call's status matters.
 */
using _Core;
using Newtonsoft.Json;

namespace _Combo
{
    class RedeemGiftCode
    {
        public class Request : Serializable
        {
            [JsonProperty("identity_token")]
            public string identityToken;

            [JsonProperty("gift_code")]
            public string giftCode;

            /// <summary>
            /// An int here, as in the gift-code ticket request.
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
        }
    }
}
