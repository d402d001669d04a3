/*
 * Reads Sentry settings from the platform parameter map, turns them into Sentry.Unity options,
 * tags the global Sentry scope and forwards error-tracking calls to SentrySdk.
 * SentryManager.Configure is the Sentry.Unity runtime-options hook: it loads Parameters through
 * Native.GetParameters, where EmptyStringToBoolConverter lets several flags arrive as strings.
 * SentryManager.Setup, reached through SentryTracking.Setup, stamps variant, device and distro
 * tags onto the global scope. SentryTracking wraps each scope or capture call in SentrySdk, and
 * its Apply helper copies a per-event scope onto the scope of a single capture.
 */
using System;
using System.Collections.Generic;
using Sentry;
using Sentry.Unity;
using UnityEngine;
using Combo.Platform;
using Newtonsoft.Json;
using _Core;

namespace Combo.Core
{
    /// <summary>
    /// Reads a boolean that may arrive either as a real JSON boolean or as a string such as "true",
    /// "False" or "".
    /// </summary>
    public class EmptyStringToBoolConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            // 写入时默认输出为标准布尔值（true/false）
            writer.WriteValue((bool)value);
        }

        /// <summary>
        /// For string tokens, null or empty gives false and otherwise bool.TryParse decides
        /// case-insensitively, so "True" gives true. A string it cannot parse, like "yes", falls
        /// through to the exception. Boolean tokens pass through unchanged, and any other token,
        /// including a JSON null or a number such as 1, also throws.
        /// </summary>
        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue,
            JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.String)
            {
                // 获取 JSON 字符串值
                string strValue = reader.Value as string;

                // 若为空字符串或 null，强制转为 false
                if (string.IsNullOrEmpty(strValue))
                {
                    return false;
                }

                // 尝试解析字符串为布尔值
                if (bool.TryParse(strValue, out bool boolValue))
                {
                    return boolValue;
                }
            }

            // 处理已为标准布尔类型的情况
            else if (reader.TokenType == JsonToken.Boolean)
            {
                return reader.Value;
            }

            throw new JsonSerializationException("Unexpected token type for boolean value.");
        }

        /// <summary>
        /// Restricts the converter to bool targets when it is chosen by type.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(bool);
        }
    }

    public class SentryManager : SentryRuntimeOptionsConfiguration
    {
        /// <summary>
        /// Each JsonProperty name is the key read from the platform parameter map. The initial
        /// values on enabled, sendDefaultPiiEnabled and maxBreadcrumbs stay in place when
        /// deserialization does not set those fields.
        /// </summary>
        [Serializable]
        internal class Parameters
        {
            [JsonProperty("sentry_windows_dsn")] public string dsn;

            /// <summary>
            /// Through the converter an empty value reads as false, so an empty entry turns Sentry
            /// off instead of keeping the initial true.
            /// </summary>
            [JsonProperty("sentry_unity_enabled")] [JsonConverter(typeof(EmptyStringToBoolConverter))]
            public bool enabled = true;

            [JsonProperty("sentry_unity_debug_enabled")] [JsonConverter(typeof(EmptyStringToBoolConverter))]
            public bool debugEnabled;

            [JsonProperty("sentry_unity_attach_screenshot_enabled")]
            public bool attachScreenShotEnabled;

            // 发送默认信息开关，包括客户端的 IP，家目录名
            [JsonProperty("sentry_unity_send_default_pii_enabled")]
            [JsonConverter(typeof(EmptyStringToBoolConverter))]
            public bool sendDefaultPiiEnabled = true;

            /// <summary>
            /// Copied straight into options.MaxBreadcrumbs.
            /// </summary>
            [JsonProperty("sentry_unity_max_breadcrumbs")]
            public int maxBreadcrumbs = 100;

            /// <summary>
            /// Comma-separated LogType names, such as "Error, Exception", parsed by
            /// GetBreadcrumbsForLogType.
            /// </summary>
            [JsonProperty("sentry_unity_add_breadcrumb_log_types")]
            public string addBreadcrumbsForLogTypes;

            /// <summary>
            /// When false, Configure switches off the Unity application logging integration.
            /// </summary>
            [JsonProperty("sentry_unity_capture_logging_error_enabled")]
            public bool captureLoggingErrorEnabled;
        }

        /// <summary>
        /// Windows native support is turned on before the DSN check, so it is set even when
        /// Configure returns early. With an empty DSN every other option, the DSN included, is left
        /// as it was.
        /// </summary>
        public override void Configure(SentryUnityOptions options)
        {
            var parameters = Native.GetParameters<Parameters>();

            // Windows 平台需要这个
            options.WindowsNativeSupportEnabled = true;

            // 参数检查

            if (String.IsNullOrEmpty(parameters.dsn))
            {
                Log.E("The sentry dsn must be is not empty!");
                return;
            }

            // 设置参数
            Log.I($"Start sentry, dsn = {parameters.dsn}");
            options.Enabled = parameters.enabled;
            options.Debug = parameters.debugEnabled;
            options.AttachScreenshot = false;
            options.AttachStacktrace = true;
            options.SendDefaultPii = parameters.sendDefaultPiiEnabled;
            options.Dsn = parameters.dsn;
            options.AttachScreenshot = parameters.attachScreenShotEnabled;
            options.MaxBreadcrumbs = parameters.maxBreadcrumbs;
            if (!parameters.captureLoggingErrorEnabled)
            {
                options.DisableUnityApplicationLoggingIntegration();
            }

            // With an empty or unparseable list every LogType maps to false, so no log type adds
            // breadcrumbs.
            options.AddBreadcrumbsForLogType = GetBreadcrumbsForLogType(parameters.addBreadcrumbsForLogTypes);
            // ANR detection is switched off whatever the parameters say.
            options.DisableAnrIntegration();
        }

        /// <summary>
        /// Starts from a map with all five LogType values set to false, then sets true for each
        /// comma-separated token that, once trimmed, parses as a LogType name. For example, "
        /// Warning ,Error,foo" yields Warning and Error true and the rest false, and "foo" is
        /// skipped. Parsing is case-sensitive, so "error" is skipped too, and a repeated name just
        /// sets true again. Null or empty input returns the all-false map.
        /// </summary>
        internal static Dictionary<LogType, bool> GetBreadcrumbsForLogType(string logTypesCsv)
        {
            var forLogType = new Dictionary<LogType, bool>
            {
                { LogType.Log, false },
                { LogType.Warning, false },
                { LogType.Assert, false },
                { LogType.Error, false },
                { LogType.Exception, false }
            };

            if (string.IsNullOrEmpty(logTypesCsv)) return forLogType;

            // Iterate over the tokens in the string
            foreach (var logType in logTypesCsv.Split(','))
            {
                if (Enum.TryParse<LogType>(logType.Trim(), out var parsedLogType))
                {
                    forLogType[parsedLogType] = true;
                }
            }

            return forLogType;
        }

        /// <summary>
        /// Tags go onto the global scope, so every later event carries them. Variant and subvariant
        /// are set only when Native returns a non-empty string, while device id and distro are
        /// always set and the SDK version tag is a fixed string.
        /// </summary>
        internal static void Setup()
        {
            SentrySdk.ConfigureScope(scope =>
            {
                var variant = Native.GetVariant();
                if (variant is { Length: > 0 })
                {
                    scope.SetTag("combo.variant", variant);
                }

                var subvariant = Native.GetSubvariant();
                if (subvariant is { Length: > 0 })
                {
                    scope.SetTag("combo.subvariant", subvariant);
                }

                scope.SetTag("combo.device_id", Native.GetDeviceId());
                scope.SetTag("combo.distro", Native.GetDistro());
                scope.SetTag("combo.sdk.unity_version", "1.20.2");
            });
        }
    }

    /// <summary>
    /// The "sentry" error-tracking module, created by name by the desktop library's Reflector; it
    /// hands every call on to SentrySdk, which Sentry.Unity starts with SentryManager's options.
    /// </summary>
    public class SentryTracking : IErrorTracking
    {
        public void Setup()
        {
            SentryManager.Setup();
        }

        /// <summary>
        /// Each tag is written into the global scope, replacing any earlier value under the same
        /// key.
        /// </summary>
        public void SetTags(Dictionary<string, string> tagMap)
        {
            SentrySdk.ConfigureScope(scope => scope.SetTags(tagMap));
        }

        /// <summary>
        /// Sets the user id on the global scope and writes each extra pair into User.Other by key,
        /// so entries under other keys from earlier calls remain. A null extra sets only the id.
        /// </summary>
        public void SetUser(string id, Dictionary<string, string> extra = null)
        {
            SentrySdk.ConfigureScope(scope =>
            {
                scope.User.Id = id;
                foreach (var pair in extra ?? new Dictionary<string, string>())
                {
                    scope.User.Other[pair.Key] = pair.Value;
                }
            });
        }

        /// <summary>
        /// Each breadcrumb is added to the global scope in list order, and the null argument is the
        /// breadcrumb type.
        /// </summary>
        public void SetBreadcrumbs(List<_Combo.EventBreadcrumb> breadcrumbs)
        {
            foreach (var breadcrumb in breadcrumbs)
            {
                SentrySdk.AddBreadcrumb(breadcrumb.Message, breadcrumb.Category, null, breadcrumb.Extra, breadcrumb.Level);
            }
        }

        /// <summary>
        /// Contexts are set by key on the global scope, replacing any earlier value under the same
        /// key.
        /// </summary>
        public void SetContexts(Dictionary<string, object> contextMap)
        {
            SentrySdk.ConfigureScope(scope =>
            {
                foreach (var pair in contextMap)
                {
                    scope.Contexts[pair.Key] = pair.Value;
                }
            });
        }

        public void SetExtra(Dictionary<string, string> extra)
        {
            SentrySdk.ConfigureScope(scope =>
            {
                foreach (var pair in extra)
                {
                    scope.SetExtra(pair.Key, pair.Value);
                }
            });
        }

        /// <summary>
        /// Replaces the grouping fingerprint for every later event.
        /// </summary>
        public void SetFingerprint(List<string> fingerprint)
        {
            SentrySdk.ConfigureScope(scope => scope.SetFingerprint(fingerprint));
        }

        /// <summary>
        /// The scope callback applies eventScope to this one capture only, leaving the global scope
        /// as it was.
        /// </summary>
        public void CaptureMessage(string message, SentryLevel eventLevel, _Combo.EventScope eventScope = null)
        {
            SentrySdk.CaptureMessage(message, scope => Apply(scope, eventScope), eventLevel);
        }

        public void CaptureException(Exception exception, _Combo.EventScope eventScope = null)
        {
            SentrySdk.CaptureException(exception, scope => Apply(scope, eventScope));
        }

        /// <summary>
        /// Copies an optional per-capture EventScope onto the scope Sentry builds for a single
        /// event. A null eventScope leaves that scope untouched. Otherwise contexts, tags,
        /// breadcrumbs, extras, attachments and the fingerprint are applied in that order.
        /// </summary>
        private static void Apply(Scope scope, _Combo.EventScope eventScope)
        {
            if (eventScope == null)
            {
                return;
            }

            foreach (var pair in eventScope.ContextMap)
            {
                scope.Contexts[pair.Key] = pair.Value;
            }
            foreach (var pair in eventScope.TagMap)
            {
                // Tag values are stored as strings through ToString, and a null value stays null.
                scope.SetTag(pair.Key, pair.Value?.ToString());
            }
            foreach (var breadcrumb in eventScope.Breadcrumbs)
            {
                // The Breadcrumb constructor takes message, type, data, category and level, an
                // argument order that differs from SentrySdk.AddBreadcrumb in SetBreadcrumbs.
                scope.AddBreadcrumb(new Breadcrumb(breadcrumb.Message, null, breadcrumb.Extra, breadcrumb.Category, breadcrumb.Level));
            }
            foreach (var pair in eventScope.Extra)
            {
                scope.SetExtra(pair.Key, pair.Value);
            }
            foreach (var path in eventScope.Attachments)
            {
                // Each entry is a file path whose file is attached to this event.
                scope.AddAttachment(path);
            }
            // An empty list leaves the event's fingerprint as the global scope or Sentry's default
            // grouping sets it.
            if (eventScope.Fingerprint.Count > 0)
            {
                scope.SetFingerprint(eventScope.Fingerprint);
            }
        }
    }
}
