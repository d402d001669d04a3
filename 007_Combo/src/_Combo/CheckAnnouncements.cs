/*
 * JSON types for the announcement check; the request is empty because ComboClient sends its
 * filters in the query string.
 */
using _Core;
using Newtonsoft.Json;

namespace _Combo
{
    class CheckAnnouncements
    {
        public class Request : Serializable
        {
        }

        public class Response : Serializable
        {
            [JsonProperty("new_announcements_available")]
            public bool newAnnouncementsAvailable;
        }
    }
}
