using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using _Combo;

namespace _Core
{
    /// <summary>
    /// Localised texts, one flat key-to-text JSON table per language in Resources/I18n/&lt;code&gt;;
    /// "{name}" in a text is replaced by args[name], and a missing key returns the key itself.
    /// </summary>
    public static class I18n
    {
        private static readonly Dictionary<string, Dictionary<string, string>> tables = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// English until LanguageManager picks the language, as its own fallback does.
        /// </summary>
        private static string languageCode = "en";

        public static string T(string key, Dictionary<string, object> args = null)
        {
            var table = GetTable(languageCode);
            if (table == null || !table.TryGetValue(key, out var text))
            {
                text = key;
            }
            if (args != null)
            {
                foreach (var arg in args)
                {
                    text = text.Replace("{" + arg.Key + "}", Convert.ToString(arg.Value));
                }
            }
            return text;
        }

        public static string GetLanguageCode()
        {
            return languageCode;
        }

        public static void SetLanguageCode(LanguageCode code)
        {
            languageCode = code == LanguageCode.CN ? "zh-cn" : "en";
        }

        public static bool IsLanguageSupported(string isoCode)
        {
            return !string.IsNullOrEmpty(isoCode) && GetTable(isoCode) != null;
        }

        private static Dictionary<string, string> GetTable(string code)
        {
            lock (tables)
            {
                if (!tables.TryGetValue(code, out var table))
                {
                    var asset = Resources.Load<TextAsset>("I18n/" + code);
                    table = asset == null ? null : JsonConvert.DeserializeObject<Dictionary<string, string>>(asset.text);
                    tables[code] = table;
                }
                return table;
            }
        }
    }
}
