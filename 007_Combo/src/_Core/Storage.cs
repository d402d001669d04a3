using UnityEngine;

namespace _Core
{
    /// <summary>
    /// Local storage; UserPrefs keeps values in PlayerPrefs, and save = true writes them to disk at
    /// once.
    /// </summary>
    public static class Storage
    {
        public static class UserPrefs
        {
            public static bool HasKey(string key)
            {
                return PlayerPrefs.HasKey(key);
            }

            public static string GetString(string key)
            {
                return PlayerPrefs.GetString(key);
            }

            public static void SetString(string key, string value, bool save = false)
            {
                PlayerPrefs.SetString(key, value);
                if (save) PlayerPrefs.Save();
            }

            public static int GetInt(string key)
            {
                return PlayerPrefs.GetInt(key);
            }

            public static void SetInt(string key, int value, bool save = false)
            {
                PlayerPrefs.SetInt(key, value);
                if (save) PlayerPrefs.Save();
            }

            /// <summary>
            /// Kept as an int, 1 for true; a missing key reads false.
            /// </summary>
            public static bool GetBool(string key)
            {
                return PlayerPrefs.GetInt(key) != 0;
            }

            public static void SetBool(string key, bool value, bool save = false)
            {
                SetInt(key, value ? 1 : 0, save);
            }

            public static void DeleteKey(string key)
            {
                PlayerPrefs.DeleteKey(key);
            }
        }
    }
}
