/*
 * Loads the SDK configuration once, when the type is first used, from a bundled Resources text
 * asset named "ComboSDK", parsing it as strict JSON. When the asset is missing or parsing fails,
 * Instance is null and the cause is kept for GetLastException, which Combo uses to pick its error
 * kind.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using _Core;

namespace _Combo
{
    public class Configuration : Serializable
    {
        /// <summary>
        /// The static readonly initialiser means the load runs only once. A failed load stays null
        /// for the rest of the process.
        /// </summary>
        private static readonly Configuration instance = Load();
        public static Configuration Instance => instance;

        /// <summary>
        /// Set only when loading fails. It stays null after a successful load.
        /// </summary>
        private static Exception Exception;

        private static Configuration Load()
        {
            var textAsset = Resources.Load<TextAsset>("ComboSDK");
            if (textAsset == null)
            {
                Exception = new System.IO.FileNotFoundException("ComboSDK file not found");
                Log.E(Exception);
                return null;
            }
            try
            {
                // Unknown JSON members raise errors, and marking errors as unhandled makes the
                // deserialiser throw. Any bad field therefore ends in the catch below instead of
                // being skipped.
                var settings = new JsonSerializerSettings
                {
                    MissingMemberHandling = MissingMemberHandling.Error,
                    Error = (sender, args) => { args.ErrorContext.Handled = false; }
                };
                return JsonConvert.DeserializeObject<Configuration>(textAsset.text, settings);
            }
            catch (Exception e)
            {
                Exception = e;
                Log.E(Exception);
                return null;
            }
        }

        public static Exception GetLastException()
        {
            return Exception;
        }

        [JsonProperty("distro")]
        public string Distro { get; private set; } = "";

        /// <summary>
        /// Read from the JSON key "domains". It lists the modules passed to the error-tracking, IdP
        /// and store managers.
        /// </summary>
        [JsonProperty("domains")]
        public List<string> Modules { get; private set; } = new List<string>();

        [JsonProperty("parameters")]
        public Dictionary<string, string> Parameters { get; private set; } = new Dictionary<string, string>();
    }
}
