// Stand-in for the ThinkingData analytics SDK: per-app distinct id kept in a file, account id and super properties in memory.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ThinkingData.Analytics
{
    public static class TDAnalytics
    {
        private class Instance
        {
            public string distinctId;
            public string accountId;
            public readonly Dictionary<string, object> superProperties = new Dictionary<string, object>();
        }

        private static readonly Dictionary<string, Instance> instances = new Dictionary<string, Instance>();
        private static string defaultAppId;

        /// <summary>
        /// Starts the instance for appId; the first one started is the default, reached with an
        /// empty appId. The distinct id is read from, or first written to, a file.
        /// </summary>
        public static void Init(string appId, string serverUrl)
        {
            if (instances.ContainsKey(appId))
            {
                return;
            }
            string file = Path.Combine(Application.persistentDataPath, $"thinkingdata_{appId}_distinct_id");
            if (!File.Exists(file))
            {
                File.WriteAllText(file, Guid.NewGuid().ToString());
            }
            instances[appId] = new Instance { distinctId = File.ReadAllText(file).Trim() };
            defaultAppId ??= appId;
        }

        public static string GetDistinctId(string appId = "")
        {
            return Get(appId)?.distinctId;
        }

        public static void Login(string accountId, string appId = "")
        {
            Instance instance = Get(appId);
            if (instance != null)
            {
                instance.accountId = accountId;
            }
        }

        public static void Logout(string appId = "")
        {
            Instance instance = Get(appId);
            if (instance != null)
            {
                instance.accountId = null;
            }
        }

        public static void SetSuperProperties(Dictionary<string, object> superProperties, string appId = "")
        {
            Instance instance = Get(appId);
            if (instance != null)
            {
                foreach (var pair in superProperties)
                {
                    instance.superProperties[pair.Key] = pair.Value;
                }
            }
        }

        private static Instance Get(string appId)
        {
            instances.TryGetValue(string.IsNullOrEmpty(appId) ? defaultAppId ?? "" : appId, out Instance instance);
            return instance;
        }
    }
}
