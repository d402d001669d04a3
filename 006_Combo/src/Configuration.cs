/*
 * Holds the project's SDK settings as a Unity ScriptableObject asset and exposes them through a
 * lazily cached static Instance. The first read of Instance loads the asset from Resources by
 * ConfigName, stores it, and then validates GameId, PublishableKey and Endpoint. Any missing asset
 * or empty value throws, which halts the Initializer and ComboSDK.GetGameId. Later reads return
 * the cached object without loading again.
 */
using System;
using UnityEngine;
using System.IO;

namespace Combo
{
    public class Configuration : ScriptableObject
    {
        internal const string ConfigRootFolder = "ComboSDK";
        internal const string ConfigName = "ComboSDKSettings";
        public readonly static string EndpointChina = "https://api.gamesdk.example";
        private static Configuration instance;

        [field: SerializeField]
        public string GameId { get; set; }
        [field: SerializeField]
        public string PublishableKey { get; set; }

        [field: SerializeField]
        public string IOSComboSDK { get; set; }
        [field: SerializeField]
        public bool EnableIOSPostBuild { get; set; } = true;

        [field: SerializeField]
        public bool EnableKeepRenderingOnPause { get; set; } = false;

        [field: SerializeField]
        public string WindowsComboSDKJsonPath { get; set; }

        /// <summary>
        /// Defaults to EndpointChina. CheckParameters rejects it if it is set to null or empty.
        /// </summary>
        [field: SerializeField]
        public string Endpoint { get; set; } = EndpointChina;


        /// <summary>
        /// Joins the two constants. For example, it gives
        /// Assets/ComboSDK/Resources/ComboSDKSettings.asset. Because the file sits under a
        /// Resources folder, Resources.Load(ConfigName) can find it at run time by name alone.
        /// </summary>
        public static string GetConfigPath()
        {
            return $"Assets/{ConfigRootFolder}/Resources/{ConfigName}.asset";
        }

        public static Configuration Instance
        {
            get
            {
                if (instance == null)
                {
                    // The 'as' cast gives null for an asset of another type, and that then takes
                    // the same not-found path.
                    instance = Resources.Load(ConfigName) as Configuration;
                    if (instance == null)
                    {
                        throw new FileNotFoundException($"The ComboSDKSettings asset was not found. Please Open Menu: ComboSDK/Wizard");
                    }
                    CheckParameters();
                }
                return instance;
            }
        }

        /// <summary>
        /// Checked in order, so only the first empty field is reported. Each failure throws
        /// ArgumentException from inside the Instance getter.
        /// </summary>
        private static void CheckParameters()
        {
            if (string.IsNullOrEmpty(instance.GameId))
            {
                throw new ArgumentException("The Game Id of ComboSDKSettings cannot be null or empty");
            }
            if (string.IsNullOrEmpty(instance.PublishableKey))
            {
                throw new ArgumentException("The PublishableKey of ComboSDKSettings cannot be null or empty");
            }
            if (string.IsNullOrEmpty(instance.Endpoint))
            {
                throw new ArgumentException("The Endpoint of ComboSDKSettings cannot be null or empty");
            }
        }
    }
}
