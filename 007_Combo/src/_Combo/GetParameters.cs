/*
 * JSON types for fetching parameters: a game id and distribution go in, and a string-to-string map
 * comes out, read from the parameters key by field name.
 */
using System.Collections.Generic;
using _Core;
using Newtonsoft.Json;

namespace _Combo
{
    class GetParameters
    {
        public class Request : Serializable
        {
            [JsonProperty("game_id")]
            public string gameId;
            
            [JsonProperty("distro")]
            public string distro;
        }

        public class Response : Serializable
        {
            public Dictionary<string, string> parameters;
        }
    }
}
