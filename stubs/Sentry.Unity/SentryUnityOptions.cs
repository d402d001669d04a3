// Stand-in for Sentry's Unity integration: the Unity options on top of the Sentry package's options.
using System.Collections.Generic;
using UnityEngine;

namespace Sentry.Unity
{
    public class SentryUnityOptions : SentryOptions
    {
        public bool Enabled { get; set; } = true;
        public bool WindowsNativeSupportEnabled { get; set; }
        public bool AttachScreenshot { get; set; }
        public Dictionary<LogType, bool> AddBreadcrumbsForLogType { get; set; } = new Dictionary<LogType, bool>();

        public SentryUnityOptions()
        {
            // One scope for the whole game, as in a Unity player.
            IsGlobalModeEnabled = true;
        }

        /// <summary>The stand-in has no Unity log integration, so there is nothing to remove.</summary>
        public void DisableUnityApplicationLoggingIntegration()
        {
        }

        /// <summary>The stand-in has no ANR watchdog, so there is nothing to remove.</summary>
        public void DisableAnrIntegration()
        {
        }
    }
}
