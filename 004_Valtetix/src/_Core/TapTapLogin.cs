/*
 * Calls the TapTap login SDK through reflection and converts its results into this code's types.
 * LoginAsync and GetAccessToken call a static SDK method that returns a Task, await it, read its
 * Result property, call ToJson on the token object and deserialize that JSON into
 * TapTapLoginResult. Their outcomes go to the onSuccess and onError callbacks rather than being
 * thrown. GetProfile follows the same path for the profile and returns it, or returns null when
 * the type or method is missing. The three types are resolved once, when the class is first used.
 */
using UnityEngine;
using System.Threading.Tasks;
using System;
using System.Reflection;
using _Combo;
using Newtonsoft.Json;

namespace _Core
{
    static class TapTapLogin
    {
        public static System.Type tapLoginType = Assembly.Load("TapTap.Login.Runtime")
            .GetType("TapTap.Login.TapLogin");

        public static System.Type tapExceptionType = Assembly.Load("TapTap.Common.Runtime")
            .GetType("TapTap.Common.TapException");

        public static System.Type tapErrorCodeType = Assembly.Load("TapTap.Common.Runtime")
            .GetType("TapTap.Common.TapErrorCode");

        /// <summary>
        /// isCn and roundCorner are passed by position to TapLogin.Init, and the method is matched
        /// on exactly the parameter types string, bool, bool.
        /// </summary>
        public static void Init(string clientID, bool isCn, bool roundCorner)
        {
            if (tapLoginType == null)
            {
                Log.W("Failed to get type TapLogin");
                return;
            }
            MethodInfo method = tapLoginType.GetMethod("Init", BindingFlags.Public | BindingFlags.Static, null, new Type[] { typeof(string), typeof(bool), typeof(bool) }, null);
            if (method != null)
            {
                method.Invoke(null, new object[] { clientID, isCn, roundCorner });
            }
            else
            {
                Log.W("Failed to get method Init");
            }
        }

        public static async Task LoginAsync(Action<TapTapLoginResult> onSuccess, Action<InternalError> onError)
        {
            // If the TapLogin type is missing, neither callback is called, so the caller raises no
            // event.
            if (tapLoginType == null)
            {
                Log.W("Failed to get type TapLogin");
                return;
            }
            MethodInfo method = tapLoginType.GetMethod("Login", BindingFlags.Public | BindingFlags.Static, null, new Type[] { }, null);
            if (method != null)
            {
                try
                {
                    // The returned task is awaited as a plain Task, and its Result is read by
                    // reflection because its generic type is only known at run time.
                    Task loginTask = (Task)method.Invoke(null, null);
                    await loginTask;
                    object accessToken = loginTask.GetType().GetProperty("Result").GetValue(loginTask);
                    string result = (string)accessToken.GetType().GetMethod("ToJson").Invoke(accessToken, null);
                    Log.I("TapTap login success");
                    // onSuccess runs inside the try, so any exception it throws synchronously is
                    // handled by the catch below as a login error.
                    onSuccess?.Invoke(JsonConvert.DeserializeObject<TapTapLoginResult>(result));
                }
                catch (Exception e)
                {
                    // await rethrows the task's own exception, so a TapException from the SDK task
                    // arrives unwrapped. The type must match exactly, so a subclass of
                    // TapException falls through to the generic branch.
                    if (e.GetType() == tapExceptionType)
                    {
                        int errorCode = (int)tapExceptionType.GetField("code", BindingFlags.Instance | BindingFlags.Public).GetValue(e);
                        string errorMessage = (string)tapExceptionType.GetField("message", BindingFlags.Instance | BindingFlags.Public).GetValue(e);
                        Log.I(string.Format("encounter exception:{0} message:{1}", errorCode, errorMessage));
                        // The cancel code is taken by name from the SDK's TapErrorCode enum and
                        // compared as an int. A match becomes UserCancelled, which TapTapManager
                        // reports as a cancellation rather than a failure.
                        object loginCanceled = Enum.Parse(tapErrorCodeType, "ERROR_CODE_LOGIN_CANCEL");
                        
                        if (errorCode.Equals(Convert.ToInt32(loginCanceled)))
                        {
                            onError(new InternalError(new UserCancelled()));
                        }
                        else
                        {
                            LoginError injectedError = new LoginError("taptap", LoginErrorType.UNKNOWN_ERROR, errorCode, errorMessage);
                            onError(new InternalError(errorMessage, injectedError));
                        }
                        
                    }
                    else
                    {
                        Log.E(e);
                        onError(new InternalError(e.Message, new LoginError("taptap", LoginErrorType.UNKNOWN_ERROR, default, "")));
                    }
                    
                }

            }
            else
            {
                // A missing Login method does call onError, unlike a missing type.
                Log.W("Failed to get method Init");
                onError(new InternalError("Failed to get method Init", new LoginError("taptap", LoginErrorType.UNKNOWN_ERROR, default, "")));
            }
        }

        public static void Logout()
        {
            if (tapLoginType == null)
            {
                Log.W("Failed to get type TapLogin");
                return;
            }
            MethodInfo method = tapLoginType.GetMethod("Logout", BindingFlags.Public | BindingFlags.Static);
            if (method != null)
            {
                method.Invoke(null, null);
                Log.I("Logout method invoked successfully.");
            }
            else
            {
                Log.E("Logout method not found.");
            }
        }

        /// <summary>
        /// Takes the same token path as LoginAsync, but the lookup and call sit inside one try.
        /// Every exception, cancellation codes included, becomes an UNKNOWN_ERROR carrying the
        /// exception's message.
        /// </summary>
        public static async Task GetAccessToken(Action<TapTapLoginResult> onSuccess, Action<InternalError> onError)
        {
            if (tapLoginType == null)
            {
                Log.W("Failed to get type TapLogin");
                return;
            }
            try
            {
                MethodInfo method = tapLoginType.GetMethod("GetAccessToken", BindingFlags.Public | BindingFlags.Static);
                if (method != null)
                {
                    Task loginTask = (Task)method.Invoke(null, null);
                    await loginTask;
                    object accessToken = loginTask.GetType().GetProperty("Result").GetValue(loginTask);
                    string result = (string)accessToken.GetType().GetMethod("ToJson").Invoke(accessToken, null);
                    Log.I("TapTap login success");
                    onSuccess?.Invoke(JsonConvert.DeserializeObject<TapTapLoginResult>(result));
                }
                else
                {
                    Log.E("GetAccessToken method not found.");
                    onError(new InternalError("GetAccessToken method not found.", new LoginError("taptap", LoginErrorType.UNKNOWN_ERROR, default, "")));
                }
            }
            catch (Exception e)
            {
                onError(new InternalError(e.Message, new LoginError("taptap", LoginErrorType.UNKNOWN_ERROR, default, "")));
            }
        }

        /// <summary>
        /// Unlike the other methods, this one has no try: an exception from the SDK task or from
        /// ToJson propagates to the awaiting caller.
        /// </summary>
        public static async Task<TapTapProfile> GetProfile() {
            if (tapLoginType == null)
            {
                Log.W("Failed to get type TapLogin");
                return null;
            }
            MethodInfo method = tapLoginType.GetMethod("GetProfile", BindingFlags.Public | BindingFlags.Static);
            if (method != null)
            {
                Task profileTask = (Task)method.Invoke(null, null);
                await profileTask;
                object profile = profileTask.GetType().GetProperty("Result").GetValue(profileTask);
                string result = (string)profile.GetType().GetMethod("ToJson").Invoke(profile, null);
                return JsonConvert.DeserializeObject<TapTapProfile>(result);
            }
            else
            {
                Console.WriteLine("FetchProfile 方法未找到");
                return null;
            }
        }
    }
}
