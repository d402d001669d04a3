// Stand-in for Sentry's Unity integration: its options asset and the start that hands on to SentrySdk.Init.
using UnityEngine;

namespace Sentry.Unity
{
    /// <summary>
    /// The options asset (Resources "Sentry/SentryOptions"); RuntimeOptionsConfiguration is the
    /// Resources path of the game's SentryRuntimeOptionsConfiguration asset.
    /// </summary>
    public class ScriptableSentryUnityOptions : ScriptableObject
    {
        public string RuntimeOptionsConfiguration;
    }

    public static class SentryInitialization
    {
        /// <summary>
        /// Runs before the game's initializers: lets the configured asset set the options, then
        /// starts Sentry when it is enabled and has a DSN.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        public static void Init()
        {
            var options = new SentryUnityOptions();
            var scriptableOptions = Resources.Load<ScriptableSentryUnityOptions>("Sentry/SentryOptions");
            if (scriptableOptions != null && !string.IsNullOrEmpty(scriptableOptions.RuntimeOptionsConfiguration))
            {
                var configuration = Resources.Load<SentryRuntimeOptionsConfiguration>(scriptableOptions.RuntimeOptionsConfiguration);
                configuration?.Configure(options);
            }
            if (options.Enabled && !string.IsNullOrEmpty(options.Dsn))
            {
                SentrySdk.Init(options);
            }
        }
    }
}
