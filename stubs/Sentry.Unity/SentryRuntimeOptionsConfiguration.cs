// Stand-in for Sentry's Unity integration: the game's own code that sets the options at start.
using UnityEngine;

namespace Sentry.Unity
{
    public abstract class SentryRuntimeOptionsConfiguration : ScriptableObject
    {
        public abstract void Configure(SentryUnityOptions options);
    }
}
