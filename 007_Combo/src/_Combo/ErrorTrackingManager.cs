/*
 * Fans error reports out to a set of error-tracking backends, each created by reflection from a
 * module name. Setup resolves names to modules, instantiates backends into a map, then calls Setup
 * and applies build tags on each, guarded by a flag so it completes once. SetUser, SetBreadcrumbs,
 * CaptureMessage and CaptureException iterate that map, so they do nothing before Setup or when no
 * module loaded. CaptureException drops errors whose cause disables tracking and sends internal
 * errors as grouped messages rather than exceptions.
 */
using System;
using System.Collections.Generic;
using Sentry;
using _Core;

namespace _Combo
{
    public class ErrorTrackingManager : Singleton<ErrorTrackingManager>
    {
        bool initialized = false;
        /// <summary>
        /// Keyed by module, so a name listed twice creates a second backend that replaces the first
        /// rather than adding a duplicate.
        /// </summary>
        Dictionary<Module, IErrorTracking> errorTrackingMap = new Dictionary<Module, IErrorTracking>();

        private void LoadModules(List<string> modules)
        {
            List<Module> loadModules = new List<Module>();
            foreach (string module in modules)
            {
                // Unrecognised names become null and are skipped; ConvertToModule recognises only
                // "sentry".
                Module? converResult = ConvertToModule(module);
                if (!converResult.HasValue)
                {
                    continue;
                }
                loadModules.Add(converResult.Value);
            }

            foreach (Module module in loadModules)
            {
                IErrorTracking errorTracking = Singleton<Reflector>.Instance.CreateModules<IErrorTracking>(module);
                if (errorTracking == null)
                {
                    Log.E(string.Format("Load {0} failed!", module));
                    // Returns rather than continues, so modules after a failed one are not loaded,
                    // while those already added stay in the map.
                    return;
                }
                errorTrackingMap[module] = errorTracking;
            }
        }

        public void Setup(List<string> modules)
        {
            // The flag is set only at the end of Setup, so the module list from the first
            // completed call is the one that stays in effect.
            if (initialized)
            {
                Log.I("Already initialized, skipping setup");
                return;
            }

            LoadModules(modules);
            Dictionary<string, string> tags = CreateBuildInTags();

            foreach (var errorTracking in errorTrackingMap.Values)
            {
                errorTracking.Setup();
                errorTracking.SetTags(tags);
            }

            initialized = true;
        }

        public void SetUser(UserModel user)
        {
            if (user == null)
            {
                return;
            }

            foreach (var errorTrackingBase in errorTrackingMap.Values)
            {
                // Each backend gets the combo id as its user identity and the identity provider as
                // a tag.
                errorTrackingBase.SetUser(user.comboId);
                errorTrackingBase.SetTags(new Dictionary<string, string>
                {
                    { "combo.idp", user.idp }
                });
            }
        }

        public void SetBreadcrumbs(List<EventBreadcrumb> breadcrumbs)
        {
            foreach (var errorTracking in errorTrackingMap.Values)
            {
                errorTracking.SetBreadcrumbs(breadcrumbs);
            }
        }

        public void CaptureMessage(string message, SentryLevel level, EventScope eventScope = null)
        {
            foreach (var errorTracking in errorTrackingMap.Values)
            {
                errorTracking.CaptureMessage(message, level, eventScope);
            }
        }

        public void CaptureException(Exception error, Action<EventScope> callback = null)
        {
            if (ShouldTracking(error) == false)
            {
                return;
            }

            string name = error.GetType().Name;
            InternalError internalError = error as InternalError;
            if (internalError != null)
            {
                ThirdPartyError thirdPartyError = internalError.Cause as ThirdPartyError;
                if (thirdPartyError != null)
                {
                    if (string.IsNullOrEmpty(thirdPartyError.ModuleName) == false)
                    {
                        // For example, an InternalError caused by a ThirdPartyError with
                        // ModuleName "x" is named "ThirdPartyError | x"; otherwise the name is the
                        // thrown type's own name.
                        name = thirdPartyError.GetType().Name + " | " + thirdPartyError.ModuleName;
                    }
                }
            }

            foreach (var errorTracking in errorTrackingMap.Values)
            {
                // A fresh scope is built per backend, so the callback runs once per backend and no
                // backend sees another's changes.
                EventScope scope = new EventScope();
                if (callback != null)
                {
                    callback.Invoke(scope);
                }

                InternalError inErr = error as InternalError;
                if (inErr != null)
                {
                    // Using the name as the only fingerprint groups all reports with the same name
                    // together, whatever their detail messages.
                    scope.TagMap["combo.sdk.error"] = name;
                    scope.Fingerprint = new List<string>() { name };
                    string message = name + "\n" + inErr.DetailMessage;
                    // Internal errors go out as error-level messages with the detail appended, not
                    // as exceptions.
                    errorTracking.CaptureMessage(message, SentryLevel.Error, scope);
                }
                else
                {
                    errorTracking.CaptureException(error, scope);
                }
            }
        }

        private Dictionary<string, string> CreateBuildInTags()
        {
            string version = "1.20.2";
            Dictionary<string, string> dict = new Dictionary<string, string>{
                { "combo.sdk.windows_sdk", version },
            };
            return dict;
        }

        private Module? ConvertToModule(string module)
        {
            if (module == "sentry")
            {
                return Module.Sentry;
            }
            return null;
        }

        // 上报错误时，可以通过error判断是否要过滤
        private bool ShouldTracking(Exception error)
        {
            // Errors that are not InternalError are always tracked; for internal errors, only a
            // BaseCause cause can turn tracking off through EnableTracking.
            if (!(error is InternalError inError))
            {
                return true;
            }

            if (!(inError is InternalError internalError))
            {
                return true;
            }
            if (!(internalError.Cause is BaseCause cause))
            {
                return true;
            }
            return cause.EnableTracking;
        }
    }
}
