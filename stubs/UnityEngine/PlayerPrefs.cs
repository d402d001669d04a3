// Unity engine stand-in: PlayerPrefs (a JSON file under persistentDataPath), Application, SystemInfo and Debug.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;
        static bool dirty;

        static PlayerPrefs() => AppDomain.CurrentDomain.ProcessExit += (s, e) => { if (dirty) Save(); };

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (values == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    values = File.Exists(loadedFrom)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(loadedFrom)) ?? new Dictionary<string, object>()
                        : new Dictionary<string, object>();
                }
                return values;
            }
        }

        public static bool HasKey(string key)
        {
            lock (typeof(PlayerPrefs)) return Values.ContainsKey(key);
        }

        public static string GetString(string key) => GetString(key, "");

        public static string GetString(string key, string defaultValue)
        {
            lock (typeof(PlayerPrefs)) return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        }

        public static int GetInt(string key) => GetInt(key, 0);

        public static int GetInt(string key, int defaultValue)
        {
            lock (typeof(PlayerPrefs)) return Values.TryGetValue(key, out var v) && v is long l ? (int)l : defaultValue;
        }

        public static void SetString(string key, string value) => Set(key, value ?? "");

        public static void SetInt(string key, int value) => Set(key, (long)value);

        static void Set(string key, object value)
        {
            lock (typeof(PlayerPrefs))
            {
                Values[key] = value;
                dirty = true;
            }
        }

        public static void DeleteKey(string key)
        {
            lock (typeof(PlayerPrefs)) dirty |= Values.Remove(key);
        }

        /// <summary>Writes the preferences to disk; like the engine, unsaved changes are also written on quit.</summary>
        public static void Save()
        {
            lock (typeof(PlayerPrefs))
            {
                var json = JsonConvert.SerializeObject(Values, Formatting.Indented);
                File.WriteAllText(FilePath, json);
                dirty = false;
            }
        }
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        LinuxPlayer = 13,
    }

    public enum SystemLanguage
    {
        Chinese = 6,
        English = 10,
        French = 14,
        German = 15,
        Japanese = 22,
        Korean = 23,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42,
    }

    public static class Application
    {
        static readonly Assembly entry = Assembly.GetEntryAssembly();

        /// <summary>
        /// The product and company names come from the entry assembly and a fixed string here,
        /// whereas Unity takes both from the project's Player settings, and so do identifier and
        /// version below.
        /// </summary>
        public static string productName => entry?.GetName().Name ?? "UnityPlayer";

        const string companyName = "DefaultCompany";

        public static string identifier => "com." + companyName + "." + productName;

        public static string version => entry?.GetName().Version?.ToString(3) ?? "1.0.0";

        /// <summary>
        /// A fixed value, unlike Unity, which reports the engine version actually running.
        /// </summary>
        public static string unityVersion => "2021.3.0f1";

        /// <summary>
        /// Never yields WindowsEditor, whereas Unity reports the editor platform when running in
        /// the editor.
        /// </summary>
        public static RuntimePlatform platform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
            : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        public static SystemLanguage systemLanguage
        {
            get
            {
                var c = CultureInfo.CurrentUICulture;
                switch (c.TwoLetterISOLanguageName)
                {
                    case "zh": return c.Name.Contains("Hant") || c.Name.EndsWith("TW") || c.Name.EndsWith("HK") ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                    case "en": return SystemLanguage.English;
                    case "fr": return SystemLanguage.French;
                    case "de": return SystemLanguage.German;
                    case "ja": return SystemLanguage.Japanese;
                    case "ko": return SystemLanguage.Korean;
                    default: return SystemLanguage.Unknown;
                }
            }
        }

        /// <summary>UNITY_PERSISTENT_DATA_PATH overrides it; else &lt;local app data&gt;/&lt;company&gt;/&lt;product&gt;. Created on demand.</summary>
        public static string persistentDataPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                {
                    // Unity on Windows uses the LocalLow folder rather than local app data.
                    var root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                    if (string.IsNullOrEmpty(root))
                        root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
                    path = Path.Combine(root, companyName, productName);
                }
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Only prints the address, whereas Unity opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("Application.OpenURL: " + url);
    }

    public static class SystemInfo
    {
        static string deviceId;

        /// <summary>Stable per machine: /etc/machine-id when present, else an id kept in persistentDataPath.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (deviceId != null) return deviceId;
                if (File.Exists("/etc/machine-id"))
                    deviceId = File.ReadAllText("/etc/machine-id").Trim();
                if (string.IsNullOrEmpty(deviceId))
                {
                    var file = Path.Combine(Application.persistentDataPath, "device-id");
                    if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                    deviceId = File.ReadAllText(file).Trim();
                }
                return deviceId;
            }
        }

        public static string deviceName => Environment.MachineName;

        public static string deviceModel => RuntimeInformation.OSArchitecture + " PC";

        public static string operatingSystem => RuntimeInformation.OSDescription;
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message);

        /// <summary>
        /// Writes to standard output just as Log does, whereas Unity records it with warning
        /// severity.
        /// </summary>
        public static void LogWarning(object message) => Console.Out.WriteLine(message);

        public static void LogError(object message) => Console.Error.WriteLine(message);

        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }
}
