using System.Collections.Generic;
using _Core;
using Newtonsoft.Json;

namespace _Combo
{
    /// <summary>
    /// Resolves a short link: the game it belongs to, how to open it and the game data it needs.
    /// </summary>
    class ShortLink
    {
        public class Request : Serializable
        {
        }

        public class Response : Serializable
        {
            [JsonProperty("game_id")]
            public string gameId;

            [JsonProperty("link_type")]
            public string linkType;

            [JsonProperty("open_with")]
            public string openWith;

            [JsonProperty("show_navigation_bar")]
            public bool showNavigationBar;

            [JsonProperty("required_game_data")]
            public List<string> requiredGameData = new List<string>();
        }
    }
}
