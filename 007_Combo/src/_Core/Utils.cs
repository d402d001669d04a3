using System;

namespace _Core
{
    public static class Utils
    {
        /// <summary>
        /// Current Unix time in seconds.
        /// </summary>
        public static string UnixTimeStamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
        }
    }
}
