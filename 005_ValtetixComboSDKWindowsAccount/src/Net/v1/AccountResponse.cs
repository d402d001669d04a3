/*
 * Turns a raw HttpResponse into either typed data or an InternalError, and keeps the status code
 * and the x-trace-id header. On success the body is deserialized to U and passed through a
 * converter to T. An HTTP error parses the error and message JSON into a ServerError, falling back
 * to empty strings when that fails. A network error becomes a NetworkError with no trace id. Any
 * other state becomes a localized unknown_error, and StatusCode stays 0.
 */
using System;
using _Combo;
using _Core;

namespace Valtetix.ComboSDK.Windows.Account.Net.v1
{
    class AccountResponse<T>
    {
        private Result<T, InternalError> result;
        public int StatusCode { get; private set; }
        public string TraceId { get; private set; }

        /// <summary>
        /// Identity-converter overload for bodies that already deserialize straight to T.
        /// </summary>
        public static AccountResponse<T> CreateResponse(HttpResponse response, string url = "")
        {
            return CreateResponse<T>(response, (T resp) =>
            {
                return resp;
            }, url);
        }

        public static AccountResponse<T> CreateResponse<U>(HttpResponse response, System.Func<U, T> dataConvertor, string url = "")
        {
            if (response.IsSuccess)
            {
                // 200
                var data = response.Body.ToJson<U>();
                // TryGetValue leaves traceId null when the header is absent.
                response.Headers.TryGetValue("x-trace-id", out string traceId);
                return new AccountResponse<T>
                {
                    StatusCode = response.StatusCode,
                    TraceId = traceId,
                    result = Result<T, InternalError>.CreateSuccess(dataConvertor(data))
                };
            }
            else if (response.IsHttpError)
            {
                // 400/500
                response.Headers.TryGetValue("x-trace-id", out string traceId);
                // The catch covers a body that is not this JSON shape, and also a null result,
                // where error.error would throw. Either way an HTTP error still yields a
                // ServerError with its status, URL and trace id.
                try
                {
                    var error = response.Body.ToJson<_ServerError>();
                    return new AccountResponse<T>
                    {
                        StatusCode = response.StatusCode,
                        TraceId = traceId,
                        result = Result<T, InternalError>.CreateFail(new InternalError(new ServerError(response.StatusCode, url, error.error, error.message, traceId)))
                    };
                }
                catch (Exception)
                {
                    return new AccountResponse<T>
                    {
                        StatusCode = response.StatusCode,
                        TraceId = traceId,
                        result = Result<T, InternalError>.CreateFail(new InternalError(new ServerError(response.StatusCode, url, "", "", traceId)))
                    };
                }
            }
            else if (response.IsNetworkError)
            {
                return new AccountResponse<T>
                {
                    StatusCode = response.StatusCode,
                    TraceId = null,
                    result = Result<T, InternalError>.CreateFail(new InternalError(new NetworkError(url, response.Error)))
                };
            }
            else
            {
                return new AccountResponse<T>
                {
                    result = Result<T, InternalError>.CreateFail(new InternalError(I18n.T("unknown_error", null)))
                };
            }
        }

        /// <summary>
        /// These read straight through to result; whether Data or Error is meaningful follows
        /// IsSuccess.
        /// </summary>
        public T Data => result.Data;
        public InternalError Error => result.Error;
        public bool IsSuccess => result.IsSuccess;

        /// <summary>
        /// Private mirror of the server's error JSON, read only in the HTTP-error branch.
        /// </summary>
        [Serializable]
        private class _ServerError
        {
            public string error;
            public string message;
        }
    }
}
