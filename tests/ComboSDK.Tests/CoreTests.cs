using System;
using _Combo;
using _Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Valtetix.ComboSDK.Windows;
using Xunit;

namespace ComboSDK.Tests
{
    /// <summary>The core's rules the jobs rest on: setup and its queue, error codes, server replies and wire types.</summary>
    public class CoreTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one; after the
        /// first call of the run it returns at once.
        /// </summary>
        public CoreTests() => Sdk.Start();

        [Theory]
        [InlineData("", Sdk.PublishableKey, "INVALID_ARGUMENTS")]
        [InlineData(Sdk.GameId, "pk_wrong", "SERVER_ERROR")]
        public void SetupRefusesAnEmptyGameIdAndAWrongKey(string gameId, string publishableKey, string error)
        {
            try
            {
                // An empty game id is refused as INVALID_ARGUMENTS, while a wrong key surfaces as
                // SERVER_ERROR.
                Assert.Equal(error, Sdk.Setup(publishableKey, gameId).GetError().Error);
            }
            finally
            {
                // Whatever this Setup left behind, Initialize writes the demo-key settings asset
                // back, reruns the initializer and waits until a public call succeeds.
                Sdk.Initialize();
            }
        }

        [Theory]
        [InlineData(Sdk.PublishableKey)]
        [InlineData("pk_wrong")]
        public void CallsMadeDuringSetupRunOnceItSucceedsOrFailWithTheSetupError(string publishableKey)
        {
            ComboSDKResult<ComboSDKDownloadUrlResult> queued = null;
            try
            {
                // The meanwhile action runs right after Setup starts and before any frame runs, so
                // GetDownloadUrl is issued while setup is still pending and has to wait in its
                // queue.
                var setup = Sdk.Setup(publishableKey, meanwhile: () => ComboSDKWindows.Instance.GetDownloadUrl(r => queued = r));
                Assert.True(Player.RunUntil(() => queued != null));
                if (setup.IsSuccess())
                {
                    Assert.Equal("https://www.example.com/download/demo-game", queued.Get().downloadUrl);
                }
                else
                {
                    // With the wrong key the queued call never runs: it fails with UnknownError
                    // and a detail naming INIT_FAILED, the type the InitializedError row of Causes
                    // converts to.
                    Assert.Equal(ComboSDKErrorType.UnknownError, queued.GetError().Error);
                    Assert.Contains("INIT_FAILED", queued.GetError().DetailMessage);
                }
                Assert.Equal(publishableKey == Sdk.PublishableKey, setup.IsSuccess());
            }
            finally
            {
                Sdk.Initialize();
            }
        }

        /// <summary>
        /// Every InvalidArgumentsError reason maps to its own name, and one built from a message
        /// alone gives INVALID_ARGUMENTS. Both InitializedError and a null cause fall back to
        /// UNKNOWN_ERROR.
        /// </summary>
        public static TheoryData<Exception, string> Causes => new()
        {
            { new InvalidArgumentsError("a", "", InvalidArgumentsErrorType.INVALID_SHORT_LINK), "INVALID_SHORT_LINK" },
            { new InvalidArgumentsError("a", "", InvalidArgumentsErrorType.INVALID_GAME_DATA), "INVALID_GAME_DATA" },
            { new InvalidArgumentsError("a", "", InvalidArgumentsErrorType.INVALID_ANNOUNCEMENTS_URL), "INVALID_ANNOUNCEMENTS_URL" },
            { new InvalidArgumentsError("a", "", InvalidArgumentsErrorType.INVALID_COMPLAIN_URL), "INVALID_COMPLAIN_URL" },
            { new InvalidArgumentsError("a", "", InvalidArgumentsErrorType.INVALID_GIFT_CODE_URL), "INVALID_GIFT_CODE_URL" },
            { new InvalidArgumentsError("a", "", InvalidArgumentsErrorType.INVALID_ARGUMENTS), "INVALID_ARGUMENTS" },
            { new InvalidArgumentsError("a"), "INVALID_ARGUMENTS" },
            { new LoginError("taptap"), "LOGIN_ERROR" },
            { new NetworkError(), "NETWORK_ERROR" },
            { new ServerError(500), "SERVER_ERROR" },
            { new StoreError(new Order(), "valtetix"), "STORE_ERROR" },
            { new UserCancelled(), "USER_CANCELLED" },
            { new InitializedError(InitializedErrorType.INIT_FAILED), "UNKNOWN_ERROR" },
            { null, "UNKNOWN_ERROR" },
        };

        [Theory]
        [MemberData(nameof(Causes))]
        public void ErrorTypeNamesEachKindOfCause(Exception cause, string errorType)
        {
            Assert.Equal(errorType, ComboSDKErrorType.Convert(cause));
        }

        [Theory]
        [InlineData(Sdk.PublishableKey, 200, null)]
        [InlineData("pk_wrong", 401, typeof(ServerError))]
        [InlineData(null, 0, typeof(NetworkError))]
        public void ComboResponseSortsSuccessHttpErrorAndNetworkError(string publishableKey, int status, Type cause)
        {
            // The null-key row is the network case. FreePort returns a loopback port whose
            // listener it has already stopped, so the request finds nothing listening and the
            // expected status is 0.
            var endpoint = publishableKey == null ? $"http://127.0.0.1:{Sdk.FreePort()}" : Sdk.Server.BaseUrl;
            var url = endpoint + "/v1/client/parameters?game_id=demo-game&distro=windows";
            HttpResponse http = null;
            HttpRequest.Get(new HttpRequestOptions { url = url, auth = new HttpBasicAuth(Sdk.GameId, publishableKey) }, r => http = r);
            Assert.True(Player.RunUntil(() => http != null));

            // CreateResponse sorts the raw reply. A 200 gives data and no error, a 401 wraps a
            // ServerError, and a failed connection wraps a NetworkError.
            var response = ComboResponse<JObject>.CreateResponse(http, url);
            Assert.Equal(status, response.StatusCode);
            Assert.Equal(cause == null, response.IsSuccess);
            // On success Error is null, so the ?. chain yields null and matches the null expected
            // cause.
            Assert.Equal(cause, response.Error?.Cause.GetType());
            if (cause == null) Assert.Equal("i18n", (string)response.Data["parameters"]["sdk_language_mode"]);
        }

        [Theory]
        [InlineData("{\"purchase_options\":{\"payment_methods\":[],\"notify_url\":\"n\"}}", typeof(ValtetixPurchaseOptions))]
        [InlineData("{\"purchase_options\":{\"notify_url\":\"n\"}}", typeof(LenovoPCPurchaseOptions))]
        [InlineData("{\"purchase_options\":{}}", typeof(PurchaseOptions))]
        [InlineData("{\"args\":{\"url\":\"u\",\"short_link\":\"s\"}}", typeof(OpenInBrowserArgs))]
        [InlineData("{\"args\":{\"short_link\":\"s\"}}", typeof(OpenShortLinkArgs))]
        [InlineData("{\"args\":{\"captcha_id\":\"c\"}}", typeof(CaptchaResultArgs))]
        [InlineData("{\"args\":{\"other\":\"o\"}}", null)]
        public void ConvertersPickTheSubclassByTheKeysPresent(string json, Type type)
        {
            // The key picks the root type: purchase_options is read through
            // Response.purchaseOptions and args through Command.args. Within a field the keys then
            // decide. For example, payment_methods with notify_url gives ValtetixPurchaseOptions,
            // notify_url alone gives LenovoPCPurchaseOptions, and neither gives the base
            // PurchaseOptions.
            Func<object> read = json.Contains("purchase_options")
                ? () => JsonConvert.DeserializeObject<Response>(json).purchaseOptions
                : () => JsonConvert.DeserializeObject<Command>(json).args;
            if (type == null)
            {
                // An args object with none of url, short_link or captcha_id matches no subclass,
                // so reading it throws.
                Assert.Throws<JsonSerializationException>(read);
            }
            else
            {
                Assert.IsType(type, read());
            }
        }
    }
}
