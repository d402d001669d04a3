using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Combo;
using UnityEngine;
using Valtetix.ComboSDK.Windows;
using Xunit;
using Api = Combo.ComboSDK;

namespace ComboSDK.Tests
{
    /// <summary>
    /// Starts the server stand-in on a free loopback port and the SDK against it, once per run, as the player does.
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

        /// <summary>Writes the settings asset, lets the runtime initializers set the SDK up from it and waits until they have.</summary>
        public static void Start()
        {
            if (server != null) return;
            server = new ComboServer.Server();
            server.Start(FreePort());
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "combo-tests-" + Guid.NewGuid().ToString("N")));
            WriteSettings(PublishableKey);
            Player.Start();
            WaitForSetup();
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>The game's ComboSDKSettings asset, read by the Unity layer's initializer.</summary>
        public static void WriteSettings(string publishableKey)
        {
            var settings = new { type = "Combo.Configuration", fields = new { GameId, PublishableKey = publishableKey, Endpoint = server.BaseUrl } };
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "ComboSDKSettings.asset.json"), Newtonsoft.Json.JsonConvert.SerializeObject(settings));
        }

        /// <summary>Runs the Unity layer's setup initializer again on the asset as it now stands, as a new start of the program would.</summary>
        public static void RunInitializer()
        {
            typeof(Combo.Configuration).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(Api).Assembly.GetType("Combo.Initializer").GetMethod("SetupByBeforeSceneLoad").Invoke(null, null);
        }

        /// <summary>Sets the SDK up again from a good asset.</summary>
        public static void Initialize()
        {
            WriteSettings(PublishableKey);
            RunInitializer();
            WaitForSetup();
        }

        /// <summary>A public call made during setup is queued until it ends; its answer shows the SDK is ready.</summary>
        static void WaitForSetup()
        {
            var first = Call<Result<DownloadUrlResult>>(cb => Api.GetDownloadUrl(cb));
            Assert.True(first.IsSuccess, first.Error?.DetailMessage);
        }

        public static ComboSDKResult<ComboSDKSetupResult> Setup(string publishableKey, string gameId = GameId, Action meanwhile = null)
        {
            var options = new ComboSDKSetupOptions { gameId = gameId, publishableKey = publishableKey, endpoint = server.BaseUrl };
            return Call<ComboSDKResult<ComboSDKSetupResult>>(cb =>
            {
                ComboSDKWindows.Instance.Setup(options, cb);
                meanwhile?.Invoke();
            });
        }

        /// <summary>Makes the call and runs frames until its callback answers.</summary>
        public static T Call<T>(Action<Action<T>> call, float timeoutSeconds = 10f) where T : class
        {
            T result = null;
            call(r => result = r);
            Assert.True(Player.RunUntil(() => result != null, timeoutSeconds), "the callback never came");
            return result;
        }

        /// <summary>Drops the SDK's singletons of the given types (and their event bindings), as a restart of the program would.</summary>
        public static void Restart(params Type[] types)
        {
            foreach (var type in types)
            {
                var field = typeof(_Core.Singleton<>).MakeGenericType(type).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static);
                if (field.GetValue(null) is { } instance) _Core.EventSystem.UnRegister(instance);
                field.SetValue(null, null);
            }
        }

        public static Type CoreType(string name) => typeof(_Combo.Combo).Assembly.GetType("_Combo." + name);

        /// <summary>Changes the bundled module list and sets the SDK up again with fresh sign-in and store managers.</summary>
        public static void UseModules(Action<List<string>> change)
        {
            Start();
            change(_Combo.Configuration.Instance.Modules);
            Restart(CoreType("IdPManager"), CoreType("StoreManager"));
            Initialize();
        }

        /// <summary>Runs the action with one server parameter changed in the fetched values, then puts it back.</summary>
        public static void WithParameter(string key, string value, Action action)
        {
            var fetched = (Dictionary<string, string>)typeof(_Combo.GlobalParameters)
                .GetField("fetched", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_Combo.GlobalParameters.Instance);
            var old = fetched[key];
            fetched[key] = value;
            try
            {
                action();
            }
            finally
            {
                fetched[key] = old;
            }
        }

        public static Result<LoginResult> Login() => Call<Result<LoginResult>>(cb => Api.Login(cb));

        public static Result<LogoutResult> Logout() => Call<Result<LogoutResult>>(cb => Api.Logout(cb));

        public static void SignIn()
        {
            if (string.IsNullOrEmpty(Api.GetLoginInfo().comboId)) Assert.True(Login().IsSuccess);
        }

        public static void SignOut()
        {
            if (!string.IsNullOrEmpty(Api.GetLoginInfo().comboId)) Assert.True(Logout().IsSuccess);
        }
    }
}
