using System.Net;

namespace _Core
{
    public static class HttpUtils
    {
        /// <summary>
        /// Form URL encoding (a space becomes "+"); null stays null.
        /// </summary>
        public static string UrlEncode(string value)
        {
            return WebUtility.UrlEncode(value);
        }
    }
}
