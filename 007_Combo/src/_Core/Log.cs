/*
 * Writes Unity console messages prefixed with "[ComboSDK]" and the calling class name, using
 * Debug.Log, LogWarning or LogError by level, and renders non-string objects as JSON.
 */
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

namespace _Core
{
    public static class Log
    {
        public static void I(object message)
        {
            Debug.Log($"[ComboSDK] {Tag}: {ParseMessage(message)}");
        }

        public static void D(object message)
        {
            Debug.Log($"[ComboSDK] {Tag}: {ParseMessage(message)}");
        }

        public static void E(object message)
        {
            Debug.LogError($"[ComboSDK] {Tag}: {ParseMessage(message)}");
        }

        public static void W(object message)
        {
            Debug.LogWarning($"[ComboSDK] {Tag}: {ParseMessage(message)}");
        }

        private static string Tag
        {
            get
            {
                // Frame 0 is this getter, frame 1 is I, D, E or W, and frame 2 is their caller.
                // For example, Log.E called from SentryManager.Configure prints "[ComboSDK]
                // SentryManager: ...".
                Type declaringType = new StackTrace()?.GetFrame(2)?.GetMethod()?.ReflectedType;

                // Nested types generated for lambdas, iterators and generics carry these
                // characters, so the loop climbs to the enclosing class. If it runs out of
                // enclosing types the tag becomes "".
                while (declaringType?.Name?.Contains("__") == true ||
                       declaringType?.Name?.Contains("`") == true ||
                       declaringType?.Name?.Contains("<") == true ||
                       declaringType?.Name?.Contains(">") == true)
                {
                    declaringType = declaringType.ReflectedType;
                }

                return declaringType?.Name ?? "";
            }
        }

        /// <summary>
        /// Primitives and strings use ToString. Anything else is serialized to JSON, and if
        /// serialization throws, ToString is used instead.
        /// </summary>
        private static string ParseMessage(object message)
        {
            if (message.GetType().IsPrimitive || message is string)
            {
                return message.ToString();
            }

            try
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(message);
            }
            catch (Exception)
            {
                return message.ToString();
            }
        }
    }
}
