/*
 * Wraps each client endpoint of a backend service in a static call that builds a JSON body and
 * sends it over HTTP with basic authentication and a shared set of device headers. The outcome
 * comes back through callbacks. Setup stores the game, distribution, key and endpoint in static
 * fields that later calls read, so it has to run first. Each response passes through
 * ComboResponse.CreateResponse, which sorts it into success, HTTP error, network error or unknown
 * failure and wraps either the parsed body or an InternalError. Most calls send failures to
 * HandleError for logging before invoking a separate error callback. GetParameters and
 * GetDownloadUrl instead hand every outcome to their single callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Text;
using _Core;
using Newtonsoft.Json;
using Sentry;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Scripting;

namespace _Combo
{
    /// <summary>
    /// A plain error shape with error and message fields; [Preserve] stops Unity's managed code
    /// stripping from removing the type.
    /// </summary>
    [Preserve]
    public class ErrorResp
    {
        public string error;
        public string message;
    }

    /// <summary>
    /// All state lives in the static fields at the bottom of the class, so every call in the
    /// process shares one configuration.
    /// </summary>
    static class ComboClient
    {
        /// <summary>
        /// Overwrites all six configuration fields at once, and calling it again replaces the
        /// configuration for every later request. Until it runs the fields are empty strings, so
        /// URLs would start with just /v1 and the basic auth would carry empty credentials.
        /// </summary>
        public static void Setup(string gameId, string distro, string publishableKey, string endpoint, string unitySdkVersion, string unityVersion)
        {
            ComboClient.gameId = gameId;
            ComboClient.distro = distro;
            ComboClient.publishableKey = publishableKey;
            ComboClient.endpoint = endpoint;
            ComboClient.unitySdkVersion = unitySdkVersion;
            ComboClient.unityVersion = unityVersion;
        }

        /// <summary>
        /// Fetches the server-side parameter map for the configured game and distribution. There is
        /// no error callback: onResp receives the response whether it succeeded or not, so the
        /// caller must check IsSuccess before reading Data.
        /// </summary>
        public static void GetParameters(Action<ComboResponse<Dictionary<string, string>>> onResp)
        {
            // Both values come from Setup; if Setup has not been called yet they are empty
            // strings.
            GetParameters.Request requestBody = new()
            {
                gameId = gameId,
                distro = distro,
            };

            string url = RequestUrl("/client/parameters");
            // The game id and distribution are passed as the body of a GET request.
            HttpRequest.Get(
                new HttpRequestOptions
                {
                    url = url,
                    headers = Headers(),
                    body = requestBody,
                    auth = new HttpBasicAuth(gameId, publishableKey)
                },
                (httpResp) =>
                {
                    // Both branches write the same debug line, so every response is logged
                    // whatever its outcome.
                    if (httpResp.IsSuccess)
                    {
                        Log.D(httpResp.ToString());
                    }
                    else
                    {
                        Log.D(httpResp.ToString());
                    }

                    // CreateResponse parses the body as GetParameters.Response, and the lambda
                    // keeps only its parameters dictionary. Callers therefore see a ComboResponse
                    // of the dictionary itself, not of the wrapper.
                    onResp(ComboResponse<Dictionary<string, string>>.CreateResponse<GetParameters.Response>(url, httpResp, (data) => data.parameters));
                }
            );
        }

        /// <summary>
        /// Follows the same pattern as GetParameters against /client/download and unwraps the
        /// download_url field into a plain string. Failures also reach onResp rather than a
        /// separate error callback.
        /// </summary>
        public static void GetDownloadUrl(Action<ComboResponse<string>> onResp)
        {
            GetDownloadUrl.Request requestBody = new()
            {
                gameId = gameId,
                distro = distro,
            };

            string url = RequestUrl("/client/download");
            HttpRequest.Get(new HttpRequestOptions
                {
                    url = url,
                    headers = Headers(),
                    body = requestBody,
                    auth = new HttpBasicAuth(gameId, publishableKey)
                },
                (httpResp) =>
                {
                    if (httpResp.IsSuccess)
                    {
                        Log.D(httpResp.ToString());
                    }
                    else
                    {
                        Log.D(httpResp.ToString());
                    }

                    onResp(ComboResponse<string>.CreateResponse<GetDownloadUrl.Response>(url, httpResp, (data) => data.downloadUrl));
                }
            );
        }

        /// <summary>
        /// Exchanges a client-side credential for a user session. The idp name is read from the
        /// credential before sending, and ToServerCredential turns the credential into its server
        /// shape, so credential must be non-null. On success onResp receives a UserModel; on any
        /// failure HandleError logs without a toast and onError receives the error.
        /// </summary>
        public static void SignIn(Credential credential, Action<ComboResponse<UserModel>> onResp, Action<InternalError> onError)
        {
            // Kept in a local so the closure below can copy it into the UserModel; the parsed
            // response is not consulted for it.
            string idp = AttributeUtils.GetIdp(credential);
            string url = RequestUrl("/client/sign-in");

            // A POST with the idp and the converted credential as its body, authenticated with the
            // game id and publishable key like the other calls here.
            HttpRequest.Post(new HttpRequestOptions
                {
                    url = url,
                    headers = Headers(),
                    body = new SignInParameters.Request()
                    {
                        idp = idp,
                        credential = ToServerCredential(credential)
                    },
                    auth = new HttpBasicAuth(gameId, publishableKey)
                },
                (httpResp) =>
                {
                    if (httpResp.IsSuccess)
                    {
                        Log.D(httpResp.ToString());
                    }
                    else
                    {
                        Log.D(httpResp.ToString());
                    }


                    // The converter builds the UserModel from the parsed SignInParameters.Response
                    // together with the idp captured above. It runs only for a successful HTTP
                    // response.
                    ComboResponse<UserModel> comboResp = ComboResponse<UserModel>.CreateResponse<SignInParameters.Response>(url, httpResp, (data) =>
                        {
                            UserModel userModel = new UserModel()
                            {
                                comboId = data.comboId,
                                idp = idp,
                                externalId = data.externalId,
                                externalName = data.externalName,
                                identityToken = data.identityToken,
                                expiresAt = data.expiresAt,
                                realNameRequired = data.realNameRequired,
                                realNameTicket = data.realNameTicket
                            };

                            // fangchenmiTtl is copied only when the server sent one; when it is
                            // missing, the field keeps whatever default UserModel gives it.
                            if (data.fangchenmiTtl != null)
                            {
                                userModel.fangchenmiTtl = data.fangchenmiTtl;
                            }

                            return userModel;
                        }
                    );


                    // Exactly one of onResp and onError runs for each response.
                    if (comboResp.IsSuccess)
                    {
                        onResp(comboResp);
                        return;
                    }
                    
                    // The false argument suppresses the toast, so the failure is only logged
                    // before onError receives it.
                    HandleError("SignIn", comboResp.Error, false);
                    onError(comboResp.Error);
                }
            );
        }

        /// <summary>
        /// Confirms an order token with the server for a given store and store context. Request and
        /// Response here are the namespace-level confirm-order types, not the nested ones used by
        /// other endpoints. Failures are logged without a toast and passed to onError.
        /// </summary>
        public static void ConfirmOrder(string orderToken, string store, StoreContext context, Action<ComboResponse<Response>> onResp, Action<InternalError> onError)
        {
            Request requestBody = new()
            {
                orderToken = orderToken,
                store = store,
                context = context
            };

            string url = RequestUrl("/client/confirm-order");
            HttpRequest.Post(
                new HttpRequestOptions
                {
                    auth = new HttpBasicAuth(gameId, publishableKey),
                    url = url,
                    headers = Headers(),
                    body = requestBody,
                },
                (httpResp) =>
                {
                    if (httpResp.IsSuccess)
                    {
                        Log.D(httpResp.ToString());
                    }
                    else
                    {
                        Log.D(httpResp.ToString());
                    }

                    // This overload deserializes the body straight into Response, using an
                    // identity conversion.
                    ComboResponse<Response> comboResp = ComboResponse<Response>.CreateResponse(httpResp, url);
                    if (comboResp.IsSuccess)
                    {
                        onResp(comboResp);
                        return;
                    }

                    HandleError("ConfirmOrder", comboResp.Error, false);
                    onError(comboResp.Error);
                }
            );
        }

        /// <summary>
        /// Resolves a short link against an endpoint and version supplied by the caller rather than
        /// the configured ones. The basic auth and headers still come from Setup.
        /// </summary>
        public static void OpenShortLink(string endpoint, string version, string link, Action<ComboResponse<ShortLink.Response>> onResp, Action<InternalError> onError)
        {
            ShortLink.Request requestBody = new();
            // Unlike RequestUrl, this inserts the slashes itself, so version is passed without a
            // leading slash. For example, endpoint E, version v1 and link abc give E/v1/link/abc.
            string url = $"{endpoint}/{version}/link/{link}";
            HttpRequest.Get(
                new HttpRequestOptions
                {
                    auth = new HttpBasicAuth(gameId, publishableKey),
                    url = url,
                    headers = Headers(),
                    body = requestBody,
                },
                (httpResp) =>
                {
                    if (httpResp.IsSuccess)
                    {
                        Log.D(httpResp.ToString());
                    }
                    else
                    {
                        Log.D(httpResp.ToString());
                    }

                    ComboResponse<ShortLink.Response> comboResp = ComboResponse<ShortLink.Response>.CreateResponse(httpResp, url);
                    if (comboResp.IsSuccess)
                    {
                        onResp(comboResp);
                        return;
                    }

                    HandleError("OpenShortLink", comboResp.Error, false);
                    onError(comboResp.Error);
                }
            );
        }
        
        /// <summary>
        /// Looks up a goto link the same way as OpenShortLink, but also accepts a redirect as an
        /// answer.
        /// </summary>
        public static void GetGoToLink(string endpoint, string version, string link, Action<ComboResponse<GoToLink.Response>> onResp, Action<InternalError> onError)
        {
            // Sends the same newly constructed ShortLink request as OpenShortLink.
            ShortLink.Request requestBody = new();
            string url = $"{endpoint}/{version}/goto/{link}";
            HttpRequest.Get(
                new HttpRequestOptions
                {
                    auth = new HttpBasicAuth(gameId, publishableKey),
                    url = url,
                    headers = Headers(),
                    body = requestBody,
                },
                (httpResp) =>
                {
                    if (httpResp.IsSuccess)
                    {
                        Log.D(httpResp.ToString());
                    }
                    else
                    {
                        Log.D(httpResp.ToString());
                    }

                    // Built before the redirect check so that onResp always receives a
                    // ComboResponse, whatever CreateResponse made of the status.
                    ComboResponse<GoToLink.Response> comboResp = ComboResponse<GoToLink.Response>.CreateResponse(httpResp, url);
                    // A non-empty redirect location takes precedence over the success check.
                    // onResp then runs even if comboResp holds an error, so in this path a caller
                    // cannot assume Data is set.
                    if (!String.IsNullOrEmpty(httpResp.GetRedirectLocation()))
                    {
                        onResp(comboResp);
                        return;
                    }
                    
                    // Without a redirect, routing falls back to the usual success or HandleError
                    // path.
                    if (comboResp.IsSuccess)
                    {
                        onResp(comboResp);
                        return;
                    }

                    HandleError("GoToLink", comboResp.Error, false);
                    onError(comboResp.Error);
                }
            );
        }

        /// <summary>
        /// Asks whether new announcements exist. All four filters are optional, each is sent only
        /// when it is given, and they travel in the query string rather than in a body.
        /// </summary>
        public static void CheckAnnouncements(
            Action<ComboResponse<CheckAnnouncements.Response>> onResp,
            Action<InternalError> onError,
            int? lastTime = null,
            int? lastLevel = null,
            string comboId = null,
            int? level = null)
        {
            string queryString = GetCheckAnnouncementsUrl(lastTime, lastLevel, comboId, level);

            // With no filters the query string is empty and the URL ends in a bare '?'. For
            // example, lastTime 100 and level 3 give
            // .../client/check-announcements?last_time=100&level=3.
            string url = RequestUrl("/client/check-announcements") + $"?{queryString}";
            // body is null because all inputs travel in the query string.
            HttpRequest.Get(
                new HttpRequestOptions
                {
                    auth = new HttpBasicAuth(gameId, publishableKey),
                    url = url,
                    headers = Headers(),
                    body = null,
                },
                (httpResp) =>
                {
                    if (httpResp.IsSuccess)
                    {
                        Log.D(httpResp.ToString());
                    }
                    else
                    {
                        Log.D(httpResp.ToString());
                    }

                    ComboResponse<CheckAnnouncements.Response> comboResp = ComboResponse<CheckAnnouncements.Response>.CreateResponse(httpResp, url);
                    if (comboResp.IsSuccess)
                    {
                        onResp(comboResp);
                        return;
                    }

                    HandleError("CheckAnnouncements", comboResp.Error, false);
                    onError(comboResp.Error);
                }
            );
        }

        /// <summary>
        /// Links another provider's credential to the account behind identityToken. The credential
        /// goes through the same ToServerCredential conversion as SignIn, so an unrecognised
        /// credential type leaves the credential field null.
        /// </summary>
        public static void LinkIdentity(string identityToken, string idp, Credential credential, Action<ComboResponse<LinkIdentity.Response>> onResp, Action<InternalError> onError)
        {
            // idp comes from the caller here, whereas SignIn derives it from the credential.
            LinkIdentity.Request requestBody = new()
            {
                identityToken = identityToken,
                idp = idp,
                credential = ToServerCredential(credential),
            };

            string url = RequestUrl("/client/link-identity");
            HttpRequest.Post(
                new HttpRequestOptions
                {
                    auth = new HttpBasicAuth(gameId, publishableKey),
                    url = url,
                    headers = Headers(),
                    body = requestBody,
                },
                (httpResp) =>
                {
                    if (httpResp.IsSuccess)
                    {
                        Log.D(httpResp.ToString());
                    }
                    else
                    {
                        Log.D(httpResp.ToString());
                    }

                    ComboResponse<LinkIdentity.Response> comboResp = ComboResponse<LinkIdentity.Response>.CreateResponse(httpResp, url);
                    if (comboResp.IsSuccess)
                    {
                        onResp(comboResp);
                        return;
                    }

                    HandleError("LinkIdentity", comboResp.Error, false);
                    onError(comboResp.Error);
                }
            );
        }

        /// <summary>
        /// Checks whether an external id is already known for an idp. Unlike the other calls, its
        /// failures show a toast through HandleError. onError takes no argument, so the caller
        /// learns only that the call failed, not why.
        /// </summary>
        public static void IdentityExists(string idp, string externalId, Action<ComboResponse<IdentityExists.Response>> onResp, Action onError)
        {
            IdentityExists.Request requestBody = new IdentityExists.Request()
            {
                idp = idp,
                externalId = externalId,
            };

            string url = RequestUrl("/client/identity-exists");
            HttpRequest.Get(
                new HttpRequestOptions
                {
                    auth = new HttpBasicAuth(gameId, publishableKey),
                    url = url,
                    headers = Headers(),
                    body = requestBody,
                },
                (httpResp) =>
                {
                    if (httpResp.IsSuccess)
                    {
                        Log.D(httpResp.ToString());
                    }
                    else
                    {
                        Log.D(httpResp.ToString());
                    }

                    ComboResponse<IdentityExists.Response> comboResp = ComboResponse<IdentityExists.Response>.CreateResponse(httpResp, url);
                    if (comboResp.IsSuccess)
                    {
                        onResp(comboResp);
                        return;
                    }

                    // true makes HandleError show a toast for network or server errors; this is
                    // the only call here that passes true.
                    HandleError("IdentityExists", comboResp.Error, true);
                    onError();
                }
            );
        }

        /// <summary>
        /// Requests a complaint ticket for a target, tagged with the player's server and role.
        /// serverId is a string here, while the gift-code calls take an int, matching their request
        /// classes.
        /// </summary>
        public static void CreateComplainTicket(string identityToken, string targetType, string targetId, string targetName, string serverId, string roleId, string roleName, Action<ComboResponse<CreateComplainTicket.Response>> onResp,
            Action<InternalError> onError)
        {
            string url = RequestUrl("/client/create-complain-ticket");
            HttpRequest.Post(
                new HttpRequestOptions
                {
                    url = url,
                    headers = Headers(),
                    body = new CreateComplainTicket.Request()
                    {
                        identityToken = identityToken,
                        targetType = targetType,
                        targetId = targetId,
                        targetName = targetName,
                        serverId = serverId,
                        roleId = roleId,
                        roleName = roleName,
                    },
                    auth = new HttpBasicAuth(gameId, publishableKey),
                },
                (httpResp) =>
                {
                    if (httpResp.IsSuccess)
                    {
                        Log.D(httpResp.ToString());
                    }
                    else
                    {
                        Log.D(httpResp.ToString());
                    }

                    ComboResponse<CreateComplainTicket.Response> comboResp = ComboResponse<CreateComplainTicket.Response>.CreateResponse(httpResp, url);
                    if (comboResp.IsSuccess)
                    {
                        onResp(comboResp);
                        return;
                    }

                    HandleError("CreateComplainTicket", comboResp.Error, false);
                    onError(comboResp.Error);
                }
            );
        }

        /// <summary>
        /// Requests a ticket for the gift-code flow, with the same success and error routing as the
        /// other POST calls.
        /// </summary>
        public static void CreateGiftCodeTicket(string identityToken, int serverId, string roleId, string roleName, Action<ComboResponse<CreateGiftCodeTicket.Response>> onResp, Action<InternalError> onError)
        {
            string url = RequestUrl("/client/create-gift-code-ticket");
            HttpRequest.Post(
                new HttpRequestOptions
                {
                    url = url,
                    headers = Headers(),
                    body = new CreateGiftCodeTicket.Request()
                    {
                        identityToken = identityToken,
                        serverId = serverId,
                        roleId = roleId,
                        roleName = roleName,
                    },
                    auth = new HttpBasicAuth(gameId, publishableKey),
                },
                (httpResp) =>
                {
                    if (httpResp.IsSuccess)
                    {
                        Log.D(httpResp.ToString());
                    }
                    else
                    {
                        Log.D(httpResp.ToString());
                    }

                    ComboResponse<CreateGiftCodeTicket.Response> comboResp = ComboResponse<CreateGiftCodeTicket.Response>.CreateResponse(httpResp, url);
                    if (comboResp.IsSuccess)
                    {
                        onResp(comboResp);
                        return;
                    }

                    HandleError("CreateGiftCodeTicket", comboResp.Error, false);
                    onError(comboResp.Error);
                }
            );
        }

        /// <summary>
        /// Redeems a gift code for the given role. The response type has no fields, so the outcome
        /// is carried only by IsSuccess and the status code.
        /// </summary>
        public static void RedeemGiftCode(string identityToken, string giftCode, int serverId, string roleId, string roleName, Action<ComboResponse<RedeemGiftCode.Response>> onResp, Action<InternalError> onError)
        {
            string url = RequestUrl("/client/redeem-gift-code");
            HttpRequest.Post(
                new HttpRequestOptions
                {
                    url = url,
                    headers = Headers(),
                    body = new RedeemGiftCode.Request()
                    {
                        identityToken = identityToken,
                        giftCode = giftCode,
                        serverId = serverId,
                        roleId = roleId,
                        roleName = roleName,
                    },
                    auth = new HttpBasicAuth(gameId, publishableKey),
                },
                (httpResp) =>
                {
                    if (httpResp.IsSuccess)
                    {
                        Log.D(httpResp.ToString());
                    }
                    else
                    {
                        Log.D(httpResp.ToString());
                    }

                    ComboResponse<RedeemGiftCode.Response> comboResp = ComboResponse<RedeemGiftCode.Response>.CreateResponse(httpResp, url);
                    if (comboResp.IsSuccess)
                    {
                        onResp(comboResp);
                        return;
                    }

                    HandleError("RedeemGiftCode", comboResp.Error, false);
                    onError(comboResp.Error);
                }
            );
        }

        /// <summary>
        /// Builds the CheckAnnouncements query string from whichever filters are set. Pairs are
        /// added in the fixed order last_time, last_level, combo_id, level and then joined with
        /// '&amp;'.
        /// </summary>
        private static string GetCheckAnnouncementsUrl(int? lastTime = null, int? lastLevel = null, string comboId = null, int? level = null)
        {
            // A new dictionary is made on each call, so repeated calls never share filters.
            Dictionary<string, string> inputParams = new Dictionary<string, string>();
            if (lastTime != null)
            {
                inputParams.Add("last_time", lastTime.Value.ToString());
            }
            if (lastLevel != null)
            {
                inputParams.Add("last_level", lastLevel.Value.ToString());
            }
            // comboId is skipped when it is empty as well as when it is null. The int filters are
            // skipped only when null, so a zero is still sent.
            if (!String.IsNullOrEmpty(comboId))
            {
                inputParams.Add("combo_id", comboId);
            }
            if (level != null)
            {
                inputParams.Add("level", level.Value.ToString());
            }
            // For example, lastLevel 2 and comboId abc give last_level=2&combo_id=abc, and no
            // filters give an empty string.
            return String.Join("&", inputParams.Select(kvp => $"{kvp.Key}={kvp.Value}"));
        }

        /// <summary>
        /// Maps a client-side credential to the server-side class with the same fields. A null
        /// credential throws at the GetType call.
        /// </summary>
        private static ServerCredential.Credential ToServerCredential(Credential credential)
        {
            // Matching uses exact type equality rather than 'is', so a subclass of one of these
            // three credential types falls through.
            if (credential.GetType() == typeof(ValtetixCredential))
            {
                ValtetixCredential valtetixCredential = (ValtetixCredential)credential;
                return new ServerCredential.Valtetix()
                {
                    userId = valtetixCredential.userId,
                    token = valtetixCredential.token,
                };
            }
            else if (credential.GetType() == typeof(TaptapCredential))
            {
                TaptapCredential taptapCredential = (TaptapCredential)credential;
                return new ServerCredential.TapTap()
                {
                    kid = taptapCredential.kid,
                    macKey = taptapCredential.macKey,
                    ageRange = taptapCredential.ageRange,
                };
            }
            else if (credential.GetType() == typeof(LenovoCredential))
            {
                LenovoCredential lenovoCredential = (LenovoCredential)credential;
                return new ServerCredential.Lenovo()
                {
                    st = lenovoCredential.st,
                    isAuthened = lenovoCredential.isAuthened,
                    age = lenovoCredential.age,
                };
            }

            // Any other credential type maps to null.
            return null;
        }

        /// <summary>
        /// Plain concatenation with no separators. Endpoint E and path /client/sign-in give
        /// E/v1/client/sign-in, and an endpoint ending in a slash would produce a doubled slash.
        /// </summary>
        private static string RequestUrl(string path)
        {
            return endpoint + version + path;
        }

        /// <summary>
        /// Logs a failed call and can also show a toast. The network check and the server check are
        /// separate ifs, and an error that converts to neither kind is neither logged nor shown.
        /// </summary>
        private static void HandleError(string operationName, InternalError error, bool isShowToast = true)
        {
            ServerError serverError = error.Convert<ServerError>();
            if (error.Convert<NetworkError>() != null)
            {
                if (isShowToast)
                {
                    // A network failure shows a localized generic message, while a server failure
                    // shows the server's own error message; both toasts use a duration of 3.
                    Singleton<UIController>.Instance.ShowToast(I18n.T("network_error"), 3);
                }

                Log.I($"Failed to {operationName}, status_code = NetworkError, error = {error.Message}");
            }

            if (serverError != null)
            {
                if (isShowToast)
                {
                    Singleton<UIController>.Instance.ShowToast(serverError.ErrorMsg, 3);
                }

                Log.I($"Failed to {operationName}, status_code = ServerError, error = {serverError.Error}, error_message = {serverError.ErrorMsg}");
            }
        }

        /// <summary>
        /// Builds a new header set on each call, so x-timestamp-unix reflects the moment the
        /// request is built, not the moment Setup ran.
        /// </summary>
        private static Dictionary<string, string> Headers()
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Accept-Language", I18n.GetLanguageCode());
            headers.Add("x-timestamp-unix", Utils.UnixTimeStamp());
            headers.Add("x-game-distro", distro);
            headers.Add("x-game-platform", "windows");
            headers.Add("x-sdk-version", $"combo-sdk-windows/1.20.2 combo-sdk-unity/{unitySdkVersion} (unity/{unityVersion})");
            // Falls back to the game id when Unity reports no application identifier.
            headers.Add("x-bundle-id", String.IsNullOrEmpty(Application.identifier) ? gameId : Application.identifier);
            headers.Add("x-bundle-version", Application.version);
            headers.Add("x-device-id", Device.UUID);
            // The device name and model are URL-encoded before they go into header values; the OS
            // fields are sent as they are.
            headers.Add("x-device-name", HttpUtils.UrlEncode(Device.DeviceName));
            headers.Add("x-device-model", HttpUtils.UrlEncode(Device.Model));
            headers.Add("x-os-type", Device.OSType);
            headers.Add("x-os-version", Device.OSVersion);
            return headers;
        }

        /// <summary>
        /// Configuration written by Setup; these stay empty strings until it runs.
        /// </summary>
        private static string gameId = "";
        private static string distro = "";
        private static string publishableKey = "";
        private static string endpoint = "";
        private static string unitySdkVersion = "";
        private static string unityVersion = "";
        /// <summary>
        /// The API version prefix that RequestUrl inserts between endpoint and path. Setup does not
        /// change it, and the link calls take their own version argument instead.
        /// </summary>
        private static string version = "/v1";
    }

    /// <summary>
    /// The result of one HTTP call: a status code, a trace id, and either the converted data or an
    /// InternalError.
    /// </summary>
    public class ComboResponse<T>
    {
        public int StatusCode { get; private set; }
        public string TraceId { get; private set; }
        
        /// <summary>
        /// Holds either the data or the error; Data, Error and IsSuccess all read through it.
        /// </summary>
        private Result<T, InternalError> result;

        /// <summary>
        /// A shortcut for endpoints whose parsed body is already the wanted type: U equals T and
        /// the conversion returns its input.
        /// </summary>
        public static ComboResponse<T> CreateResponse(HttpResponse response, string url = "")
        {
            return CreateResponse<T>(url, response, (resp) => resp);
        }

        /// <summary>
        /// Classifies the response in a fixed order: success, then HTTP error, then network error,
        /// then a catch-all. Only the success path runs dataConvertor, and only the success and
        /// HTTP-error paths read the x-trace-id header.
        /// </summary>
        public static ComboResponse<T> CreateResponse<U>(string url, HttpResponse response, Func<U, T> dataConvertor)
        {
            if (response.IsSuccess)
            {
                // The body is parsed as U, the raw response type, before dataConvertor maps it to
                // T; an exception from parsing or from the converter is not caught here.
                U data = response.Body.ToJson<U>();
                string traceId = "";
                response.Headers.TryGetValue("x-trace-id", out traceId);
                return new ComboResponse<T>
                {
                    StatusCode = response.StatusCode,
                    TraceId = traceId,
                    result = Result<T, InternalError>.CreateSuccess(dataConvertor(data)),
                };
            }

            // For an HTTP error the trace id is read the same way as on success, and the body is
            // parsed as an error object.
            if (response.IsHttpError)
            {
                string traceId = "";
                response.Headers.TryGetValue("x-trace-id", out traceId);
                try
                {
                    // Parses the server's error body for its error and message fields.
                    _ServerError err = response.Body.ToJson<_ServerError>();
                    return new ComboResponse<T>
                    {
                        StatusCode = response.StatusCode,
                        TraceId = traceId,
                        result = Result<T, InternalError>.CreateFail(new InternalError(new ServerError(response.StatusCode, url, err.error, err.message, traceId)))
                    };
                }
                catch (Exception)
                {
                    // Fallback for when the error body cannot be parsed, for example a non-JSON
                    // page. The error keeps its status code and trace id but gets empty error and
                    // message texts.
                    return new ComboResponse<T>
                    {
                        StatusCode = response.StatusCode,
                        TraceId = traceId,
                        result = Result<T, InternalError>.CreateFail(new InternalError(new ServerError(response.StatusCode, url, "", "", traceId)))
                    };
                }
            }

            // A network error gets no trace id, since no response headers are read on this path.
            if (response.IsNetworkError)
            {
                return new ComboResponse<T>
                {
                    StatusCode = response.StatusCode,
                    TraceId = null,
                    result = Result<T, InternalError>.CreateFail(new InternalError(new NetworkError(url, response.Error))),
                };
            }

            // Reached when the response is none of the three kinds. StatusCode stays 0, TraceId
            // stays null, and the error carries a localized unknown-error message.
            return new ComboResponse<T>
            {
                result = Result<T, InternalError>.CreateFail(new InternalError(I18n.T("unknown_error")))
            };
        }

        /// <summary>
        /// Data, Error and IsSuccess forward to the wrapped result; IsSuccess tells which of Data
        /// or Error is meaningful.
        /// </summary>
        public T Data
        {
            get { return this.result.Data; }
        }

        public InternalError Error
        {
            get { return this.result.Error; }
        }

        public bool IsSuccess
        {
            get { return this.result.IsSuccess; }
        }

        /// <summary>
        /// Matches the error and message keys of an error response body and is used only inside
        /// CreateResponse.
        /// </summary>
        [Serializable]
        private class _ServerError
        {
            public string error;
            public string message;
        }
    }
}
