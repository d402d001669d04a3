/*
 * JSON types for the download-URL call; distro has no JsonProperty attribute, so Newtonsoft writes
 * it under its field name.
 */
using _Core;
using Newtonsoft.Json;

namespace _Combo
{
    class GetDownloadUrl
    {
        public class Request : Serializable
        {
            [JsonProperty("game_id")]
            public string gameId;
            
            public string distro;
        }

        public class Response : Serializable
        {
            [JsonProperty("download_url")]
            public string downloadUrl;
        }
    }
}
