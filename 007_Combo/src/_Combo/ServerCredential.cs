/*
 * Server-side credential shapes, one per provider, each a subclass of the nested Credential base
 * with snake_case JSON keys. ComboClient.ToServerCredential fills them from the matching
 * client-side credentials.
 */
using _Core;
using Newtonsoft.Json;

namespace _Combo
{
    class ServerCredential
    {
        internal class Valtetix : Credential
        {
            [JsonProperty("user_id")]
            public string userId;

            [JsonProperty("token")]
            public string token;
        }

        internal class TapTap : Credential
        {
            [JsonProperty("kid")]
            public string kid;

            [JsonProperty("mac_key")]
            public string macKey;

            [JsonProperty("age_range")]
            public int ageRange;
        }

        internal class Lenovo : Credential
        {
            [JsonProperty("st")]
            public string st;

            [JsonProperty("is_authened")]
            public bool isAuthened;

            [JsonProperty("age")]
            public int age;
        }

        /// <summary>
        /// This nested base is named Credential but is distinct from the client-side Credential
        /// type that ComboClient also uses; it derives from _Core.Serializable by its full name.
        /// </summary>
        internal class Credential : _Core.Serializable
        {
        }
    }
}
