/*
 * Sends each account API call as a JSON POST and routes the reply to a success or a failure
 * callback. Setup must run first, because every URL is the stored endpoint with a path appended.
 * If endpoint is still null, the concatenation yields the bare path. Each call builds fresh
 * headers, logs the raw reply at debug level and wraps it in AccountResponse. On failure it hands
 * the error to HandleError, which may show a toast, before it invokes the caller's error callback.
 * Some calls also report the error to ErrorTrackingManager, and some pass back the parsed
 * ErrorResponse.
 */
using System;
using System.Collections.Generic;
using _Combo;
using _Core;
using Valtetix.ComboSDK.Windows.Account.Model.Net;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Valtetix.ComboSDK.Windows.Account.Net.v1
{
    /// <summary>
    /// Static, so its whole state lives in the three fields below and every caller shares it.
    /// </summary>
    static class AccountClient
    {
        /// <summary>
        /// Null until Setup runs; RequestUrl reads it on each call, and again inside each callback
        /// when it builds the URL handed to AccountResponse.
        /// </summary>
        static string endpoint = null;
        /// <summary>
        /// Starts as an empty string, so if Setup is skipped the sdk-version header reads
        /// "combo-sdk-unity/ (unity/)" after the Windows part.
        /// </summary>
        static string unitySdkVersion = "";
        static string unityVersion = "";

        /// <summary>
        /// Overwrites all three fields. Requests started afterwards use the new values, because
        /// URLs and headers are built per call and not cached.
        /// </summary>
        public static void Setup(string endpoint, string unitySdkVersion, string unityVersion)
        {
            AccountClient.endpoint = endpoint;
            AccountClient.unitySdkVersion = unitySdkVersion;
            AccountClient.unityVersion = unityVersion;
        }

        /// <summary>
        /// Posts the account and the captcha scene to /v1/create-captcha. onReceive gets the
        /// captcha id, provider and config. onError takes no arguments, so any message the user
        /// sees comes from HandleError.
        /// </summary>
        public static void CreateCaptcha(string account, string action, System.Action<AccountResponse<CreateCaptchaResponse>> onReceive, System.Action onError)
        {
            var body = new CreateCaptchaRequest();
            body.account = account;
            body.action = action;

            HttpRequest.Post(new HttpRequestOptions
            {
                url = RequestUrl("/v1/create-captcha"),
                body = body,
                headers = Headers()
            }, (HttpResponse resp) =>
            {
                if (resp.IsSuccess)
                {
                    Log.D(resp.ToString());
                }
                else
                {
                    Log.D(resp.ToString());
                }

                // The URL is passed on so that the ServerError or NetworkError that
                // AccountResponse builds records which endpoint failed.
                var response = AccountResponse<CreateCaptchaResponse>.CreateResponse(resp, RequestUrl("/v1/create-captcha"));
                if (response.IsSuccess)
                {
                    onReceive.Invoke(response);
                }
                else
                {
                    // HandleError runs before onError, so any toast is already showing when the
                    // caller reacts; this call does not report to ErrorTrackingManager.
                    HandleError("CreateCaptcha", response.Error);
                    onError.Invoke();
                }
            });
        }

        /// <summary>
        /// Requests a login OTP for mobile at /v1/create-login-otp. captchaResult is optional and
        /// stays null when omitted. Failures reach onError without details and are not sent to
        /// error tracking.
        /// </summary>
        public static void CreateLoginOTP(string mobile, string captchaId, System.Action<AccountResponse<CreateLoginOTPResponse>> onReceive, System.Action onError, string captchaResult = null)
        {
            var url = RequestUrl("/v1/create-login-otp");
            // The OTP profile is read from GlobalParameters at call time, not at Setup, so a
            // change to GalnoNorOtpProfile applies from the next request on.
            var profile = Singleton<GlobalParameters>.Instance.GalnoNorOtpProfile;
            var body = new CreateLoginOTPRequest();
            body.mobile = mobile;
            body.profile = profile;
            body.captchaId = captchaId;
            body.captchaResult = captchaResult;

            HttpRequest.Post(new HttpRequestOptions
            {
                url = url,
                body = body,
                headers = Headers()
            }, (HttpResponse resp) =>
            {
                if (resp.IsSuccess)
                {
                    Log.D(resp.ToString());
                }
                else
                {
                    Log.D(resp.ToString());
                }

                var response = AccountResponse<CreateLoginOTPResponse>.CreateResponse(resp, url);
                if (response.IsSuccess)
                {
                    onReceive.Invoke(response);
                }
                else
                {
                    HandleError("CreateLoginOTP", response.Error);
                    onError.Invoke();
                }
            });
        }

        /// <summary>
        /// Exchanges mobile, OTP and action for a User and a realNameRequired flag. On failure it
        /// runs HandleError, then records the error with ErrorTrackingManager, then calls onError
        /// with no details.
        /// </summary>
        public static void LoginWithOTP(LoginWithOTPRequest request, System.Action<AccountResponse<LoginWithOTPResponse>> onReceive, System.Action onError, Credential credential = null)
        {
            HttpRequest.Post(new HttpRequestOptions
            {
                url = RequestUrl("/v1/login-with-otp"),
                body = request,
                headers = Headers(),
            }, (HttpResponse resp) =>
            {
                if (resp.IsSuccess)
                {
                    Log.D(resp.ToString());
                }
                else
                {
                    Log.D(resp.ToString());
                }

                var response = AccountResponse<LoginWithOTPResponse>.CreateResponse(resp, RequestUrl("/v1/login-with-otp"));
                if (response.IsSuccess)
                {
                    onReceive.Invoke(response);
                }
                else
                {
                    HandleError("LoginWithOTP", response.Error);
                    Singleton<ErrorTrackingManager>.Instance.CaptureException(response.Error);
                    onError.Invoke();
                }
            });
        }

        /// <summary>
        /// Checks a stored userId and token pair. On failure onError receives the server body
        /// parsed as ErrorResponse together with the request's userId, so the caller can tell which
        /// saved account failed.
        /// </summary>
        public static void VerifyLoginToken(VerifyLoginTokenRequest request, System.Action<AccountResponse<VerifyLoginTokenResponse>> onReceive, System.Action<ErrorResponse, string> onError)
        {
            HttpRequest.Post(new HttpRequestOptions
            {
                url = RequestUrl("/v1/verify-login-token"),
                body = request,
                headers = Headers()
            }, (HttpResponse resp) =>
            {
                if (resp.IsSuccess)
                {
                    Log.D(resp.ToString());
                }
                else
                {
                    Log.D(resp.ToString());
                }

                var response = AccountResponse<VerifyLoginTokenResponse>.CreateResponse(resp, RequestUrl("/v1/verify-login-token"));
                if (response.IsSuccess)
                {
                    onReceive.Invoke(response);
                }
                else
                {
                    HandleError("verify-login-token", response.Error);
                    Singleton<ErrorTrackingManager>.Instance.CaptureException(response.Error);
                    // Parses the raw response body again instead of reading response.Error, so the
                    // caller gets the server's error and message fields directly.
                    onError.Invoke(resp.Body.ToJson<ErrorResponse>(), request.userId);
                }
            });
        }

        /// <summary>
        /// Submits the real name and identity card for a userId and token pair; success returns the
        /// updated User. Failures are toasted, tracked and then signalled without details.
        /// </summary>
        public static void AuthRealName(AuthRealNameRequest request, System.Action<AccountResponse<AuthRealNameResponse>> onReceive, System.Action onError)
        {
            HttpRequest.Post(new HttpRequestOptions
            {
                url = RequestUrl("/v1/auth-real-name"),
                body = request,
                headers = Headers()
            }, (HttpResponse resp) =>
            {
                if (resp.IsSuccess)
                {
                    Log.D(resp.ToString());
                }
                else
                {
                    Log.D(resp.ToString());
                }

                var response = AccountResponse<AuthRealNameResponse>.CreateResponse(resp, RequestUrl("/v1/auth-real-name"));
                if (response.IsSuccess)
                {
                    onReceive.Invoke(response);
                }
                else
                {
                    HandleError("auth-real-name", response.Error);
                    Singleton<ErrorTrackingManager>.Instance.CaptureException(response.Error);
                    onError.Invoke();
                }
            });
        }

        /// <summary>
        /// Posts username and password with optional captcha data. A successful reply carries user
        /// together with deviceGrantRequired, deviceGrantTicket and realNameRequired for the steps
        /// that follow. Failures are toasted, tracked and signalled without details.
        /// </summary>
        public static void LoginWithPassword(LoginWithPasswordRequest request, System.Action<AccountResponse<LoginWithPasswordResponse>> onReceive, System.Action onError)
        {
            HttpRequest.Post(new HttpRequestOptions
            {
                url = RequestUrl("/v1/login-with-password"),
                body = request,
                headers = Headers()
            }, (HttpResponse resp) =>
            {
                if (resp.IsSuccess)
                {
                    Log.D(resp.ToString());
                }
                else
                {
                    Log.D(resp.ToString());
                }

                var response = AccountResponse<LoginWithPasswordResponse>.CreateResponse(resp, RequestUrl("/v1/login-with-password"));
                if (response.IsSuccess)
                {
                    onReceive.Invoke(response);
                }
                else
                {
                    HandleError("login-with-password", response.Error);
                    Singleton<ErrorTrackingManager>.Instance.CaptureException(response.Error);
                    onError.Invoke();
                }
            });
        }

        /// <summary>
        /// Asks for a device-grant OTP for the ticket, and success returns a mobile. On failure,
        /// onError receives the body parsed as ErrorResponse, and nothing is sent to error
        /// tracking.
        /// </summary>
        public static void CreateDeviceGrantOTP(CreateDeviceGrantOTPRequest request, System.Action<AccountResponse<CreateDeviceGrantOTPResponse>> onReceive, System.Action<ErrorResponse> onError)
        {
            HttpRequest.Post(new HttpRequestOptions
            {
                url = RequestUrl("/v1/create-device-grant-otp"),
                body = request,
                headers = Headers()
            }, (HttpResponse resp) =>
            {
                if (resp.IsSuccess)
                {
                    Log.D(resp.ToString());
                }
                else
                {
                    Log.D(resp.ToString());
                }

                var response = AccountResponse<CreateDeviceGrantOTPResponse>.CreateResponse(resp, RequestUrl("/v1/create-device-grant-otp"));
                if (response.IsSuccess)
                {
                    onReceive.Invoke(response);
                }
                else
                {
                    HandleError("GrantDeviceWithOTP", response.Error);
                    onError.Invoke(resp.Body.ToJson<ErrorResponse>());
                }
            });
        }

        /// <summary>
        /// Submits the ticket with the OTP; success returns a userId and token. Failures pass the
        /// parsed ErrorResponse to onError without error tracking.
        /// </summary>
        public static void GrantDeviceWithOTP(GrantDeviceWithOTPRequest request, System.Action<AccountResponse<GrantDeviceWithOTPResponse>> onReceive, System.Action<ErrorResponse> onError)
        {
            HttpRequest.Post(new HttpRequestOptions
            {
                url = RequestUrl("/v1/grant-device-with-otp"),
                body = request,
                headers = Headers()
            }, (HttpResponse resp) =>
            {
                if (resp.IsSuccess)
                {
                    Log.D(resp.ToString());
                }
                else
                {
                    Log.D(resp.ToString());
                }

                var response = AccountResponse<GrantDeviceWithOTPResponse>.CreateResponse(resp, RequestUrl("/v1/grant-device-with-otp"));
                if (response.IsSuccess)
                {
                    onReceive.Invoke(response);
                }
                else
                {
                    HandleError("GrantDeviceWithOTP", response.Error);
                    onError.Invoke(resp.Body.ToJson<ErrorResponse>());
                }
            });
        }

        /// <summary>
        /// Plain concatenation with no slash handling: endpoint "E" and "/v1/auth-real-name" give
        /// "E/v1/auth-real-name", and an endpoint that ends in "/" gives "E//v1/auth-real-name".
        /// </summary>
        static string RequestUrl(string urlPath)
        {
            return endpoint + urlPath;
        }

        /// <summary>
        /// A new dictionary is built for every request, so the timestamp, language and device
        /// values are read at send time and no state is shared between calls.
        /// </summary>
        static Dictionary<string, string> Headers()
        {
            // With unitySdkVersion "A" and unityVersion "B", x-sdk-version reads
            // "combo-sdk-windows/1.20.2 combo-sdk-unity/A (unity/B)". x-bundle-id falls back to
            // the game id when Application.identifier is null or empty. Device name and model are
            // URL-encoded, because they can hold spaces or non-ASCII text that a raw header value
            // cannot carry.
            return new Dictionary<string, string>{
                {"Accept-Language", I18n.GetLanguageCode()},
                {"x-timestamp-unix", Utils.UnixTimeStamp()},
                {"x-game-id", Config.gameId},
                {"x-game-platform", "windows"},
                {"x-game-distro", Configuration.Instance.Distro},
                {"x-sdk-version", "combo-sdk-windows/" + Constants.Version + " combo-sdk-unity/" + unitySdkVersion + " (unity/" + unityVersion + ")"},
                {"x-bundle-id", string.IsNullOrEmpty(Application.identifier) ? Config.gameId : Application.identifier },
                {"x-bundle-version", Application.version},
                {"x-device-id", Device.UUID},
                {"x-device-name", HttpUtils.UrlEncode(Device.DeviceName)},
                {"x-device-model", HttpUtils.UrlEncode(Device.Model)},
                {"x-os-type", Device.OSType},
                {"x-os-version", Device.OSVersion}
            };
        }

        /// <summary>
        /// Tries to convert the error to a ServerError and to a NetworkError, and checks each
        /// result on its own. A network error shows the localized network_error toast, and a server
        /// error shows the server's message. Each logs at info level with operationName. An error
        /// that converts to neither, such as the unknown_error case in AccountResponse, gets no
        /// toast and no log here.
        /// </summary>
        static void HandleError(string operationName, InternalError error)
        {
            var serverError = error.Convert<ServerError>();
            var networkError = error.Convert<NetworkError>();
            if (networkError != null)
            {
                Singleton<UIController>.Instance.ShowToast(I18n.T("network_error"));
                Log.I($"Failed to {operationName}, status_code = NetworkError, error = {error.Message}");
            }
            if (serverError != null)
            {
                Singleton<UIController>.Instance.ShowToast(serverError.ErrorMsg);
                Log.I($"Failed to {operationName}, status_code = ServerError, error = {serverError.Error}, error_message = {serverError.ErrorMsg}");
            }
        }
    }
}
