using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Valtetix.ComboSDK.Windows;
using Xunit;

namespace ComboSDK.Tests
{
    /// <summary>
    /// Starts the server stand-in on a free loopback port and the SDK against it, once per run.
    /// </summary>
    public static class Sdk
    {
        public const string GameId = "demo-game";
        public const string PublishableKey = "pk_demo";
        private static ComboServer.Server server;

        public static ComboServer.Server Server
        {
            get { Start(); return server; }
        }

        public static void Start()
        {
            if (server != null) return;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            server = new ComboServer.Server();
            server.Start(port);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "combo-tests-" + Guid.NewGuid().ToString("N")));
            WriteSettings(PublishableKey);
            Player.Start();
            Assert.True(Setup(PublishableKey).IsSuccess());
        }

        /// <summary>The game's ComboSDKSettings asset, read by the Unity layer's initializer.</summary>
        public static void WriteSettings(string publishableKey)
        {
            var settings = new { type = "Combo.Configuration", fields = new { GameId, PublishableKey = publishableKey, Endpoint = server.BaseUrl } };
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "ComboSDKSettings.asset.json"), Newtonsoft.Json.JsonConvert.SerializeObject(settings));
        }

        public static ComboSDKResult<ComboSDKSetupResult> Setup(string publishableKey, string gameId = GameId)
        {
            var options = new ComboSDKSetupOptions { gameId = gameId, publishableKey = publishableKey, endpoint = server.BaseUrl };
            return Call<ComboSDKResult<ComboSDKSetupResult>>(cb => ComboSDKWindows.Instance.Setup(options, cb));
        }

        /// <summary>Makes the call and runs frames until its callback answers.</summary>
        public static T Call<T>(Action<Action<T>> call, float timeoutSeconds = 10f) where T : class
        {
            T result = null;
            call(r => result = r);
            Assert.True(Player.RunUntil(() => result != null, timeoutSeconds), "the callback never came");
            return result;
        }

        /// <summary>Drops the SDK's singletons of the given types, as a restart of the program would.</summary>
        public static void Restart(params Type[] types)
        {
            foreach (var type in types)
            {
                var singleton = typeof(_Core.Singleton<>).MakeGenericType(type);
                singleton.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }

        /// <summary>The bundled configuration's module list; tests may reorder it before a setup.</summary>
        public static List<string> Modules => _Combo.Configuration.Instance.Modules;
    }
}
