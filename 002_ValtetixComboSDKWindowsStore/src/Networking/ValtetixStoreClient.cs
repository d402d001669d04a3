/*
 * Sends the store's payment calls. Both public methods go through Post. Post builds the URL from
 * the configured endpoint and sends the order token and method as a Request body, with basic auth
 * from the game id and publishable key. It then turns the HTTP response into a ComboResponse and
 * passes it to onSuccess or onError. The default parameters are all empty strings, so Setup must
 * run before a request can carry an endpoint or credentials.
 */
using System;
using System.Collections.Generic;
using _Combo;
using _Core;
using UnityEngine;

namespace Valtetix.ComboSDK.Windows.Store.Networking
{
    /// <summary>
    /// Static client for the store API; requests are built as ComboClient builds them, from the
    /// parameters given to Setup.
    /// </summary>
    public static class ValtetixStoreClient
    {
        private static StoreParameters storeParameters = new StoreParameters("", "", "", "", "", "");

        public static void Setup(StoreParameters storeParameters)
        {
            ValtetixStoreClient.storeParameters = storeParameters;
        }

        public static void RequestPayment(string orderToken, string method, Action<ComboResponse<Model.RequestPayment.Response>> onSuccess, Action<InternalError> onError)
        {
            Post("RequestPayment", "/v1/client/request-payment", orderToken, method, onSuccess, onError);
        }

        public static void QueryPayment(string orderToken, string method, Action<ComboResponse<Model.QueryPayment.Response>> onSuccess, Action<InternalError> onError)
        {
            Post("QueryPayment", "/v1/client/query-payment", orderToken, method, onSuccess, onError);
        }

        /// <summary>
        /// T follows from the caller's callback type, and operationName appears only in the failure
        /// log.
        /// </summary>
        private static void Post<T>(string operationName, string path, string orderToken, string method, Action<ComboResponse<T>> onSuccess, Action<InternalError> onError)
        {
            string url = storeParameters.Endpoint + path;
            HttpRequest.Post(new HttpRequestOptions
                {
                    url = url,
                    headers = Headers(),
                    body = new Model.Request()
                    {
                        orderToken = orderToken,
                        paymentMethod = method
                    },
                    auth = new HttpBasicAuth(storeParameters.GameId, storeParameters.PublishableKey)
                },
                (httpResp) =>
                {
                    Log.D(httpResp.ToString());
                    ComboResponse<T> resp = ComboResponse<T>.CreateResponse(httpResp, url);
                    // Each response ends in exactly one of the two callbacks.
                    if (resp.IsSuccess)
                    {
                        onSuccess(resp);
                        return;
                    }

                    Log.I($"Failed to {operationName}, error = {resp.Error.Message}");
                    onError(resp.Error);
                }
            );
        }

        /// <summary>
        /// Built anew for each request, so the timestamp header reflects the moment of sending.
        /// </summary>
        private static Dictionary<string, string> Headers()
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Accept-Language", I18n.GetLanguageCode());
            headers.Add("x-timestamp-unix", Utils.UnixTimeStamp());
            headers.Add("x-game-distro", storeParameters.Distro);
            headers.Add("x-game-platform", "windows");
            // Combines three versions into one value, shaped like "combo-sdk-windows/X
            // combo-sdk-unity/Y (unity/Z)".
            headers.Add("x-sdk-version", $"combo-sdk-windows/{Version.Version.SDKVersion} combo-sdk-unity/{storeParameters.UnitySdkVersion} (unity/{storeParameters.UnityVersion})");
            // Falls back to the game id when the application identifier is empty.
            headers.Add("x-bundle-id", String.IsNullOrEmpty(Application.identifier) ? storeParameters.GameId : Application.identifier);
            headers.Add("x-bundle-version", Application.version);
            headers.Add("x-device-id", Device.UUID);
            // Device name and model are URL-encoded, so characters such as spaces or non-ASCII
            // letters travel as percent escapes.
            headers.Add("x-device-name", HttpUtils.UrlEncode(Device.DeviceName));
            headers.Add("x-device-model", HttpUtils.UrlEncode(Device.Model));
            headers.Add("x-os-type", Device.OSType);
            headers.Add("x-os-version", Device.OSVersion);
            return headers;
        }
    }
}
