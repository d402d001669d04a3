/*
 * Starts the SDK at application launch through Unity's RuntimeInitializeOnLoadMethod hooks, so
 * game code never calls setup itself. Unity runs AfterAssembliesLoaded before BeforeSceneLoad, so
 * Sentry capture is installed before setup can fail. Setup builds SetupOptions from Configuration,
 * adds version and distinct-id extras, and hands them to Native.Setup. Native.Setup reports back
 * asynchronously through HandleSetup.
 */
using System.Collections.Generic;
using Combo.Core;
using Combo.Platform;
using UnityEngine;

namespace Combo
{
    internal class Initializer
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
        public static void SetupByAfterAssembliesLoaded()
        {
            Debug.Log("[ComboSDK] SetupByAfterAssembliesLoaded");

            // This will allow C# to catch Unity C# exceptions
            SentryManager.Setup();
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public static void SetupByBeforeSceneLoad()
        {
            Debug.Log("[ComboSDK] SetupByBeforeSceneLoad");

            // This will make sure the file for saving distinct id is loaded when SDK Setup
            ThinkingDataManager.Setup();
            // The first read of Configuration.Instance can throw here if the settings asset is
            // missing or invalid. In that case Native.Setup is never reached.
            var opts = new SetupOptions()
            {
                gameId = Configuration.Instance.GameId,
                publishableKey = Configuration.Instance.PublishableKey,
                endpoint = Configuration.Instance.Endpoint,
            };

            // Both helpers write into the same opts.extra dictionary before Setup sends it.
            PutExtraWithVersions(opts.extra);
            ThinkingDataManager.PutExtraWithDistinctId(opts.extra);
            Native.Setup(opts, HandleSetup);

            if (Configuration.Instance.EnableKeepRenderingOnPause)
            {
                Native.KeepRenderingOnPause();
            }
        }

        /// <summary>
        /// On success, super properties are forwarded only when present. On failure, the error is
        /// only reported to Sentry, with no retry or rethrow.
        /// </summary>
        private static void HandleSetup(Result<SetupResult> result)
        {
            if (result.IsSuccess)
            {
                Debug.Log("[ComboSDK] finished to setup");

                if (result.Data.thinkingDataSuperProperties != null)
                {
                    ThinkingDataManager.SetSuperProperties(result.Data.thinkingDataSuperProperties);
                }
            }
            else
            {
                Sentry.SentrySdk.CaptureException(result.Error);
            }
        }

        private static void PutExtraWithVersions(Dictionary<string, object> extra)
        {
            extra["unity_version"] = Application.unityVersion;
            // The same literal that ComboSDK.GetVersion returns.
            extra["combo_sdk_unity_version"] = "1.20.2";
        }
    }
}
