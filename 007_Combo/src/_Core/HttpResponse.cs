using System.Collections.Generic;
using Newtonsoft.Json;

namespace _Core
{
    /// <summary>
    /// One reply, in exactly one state: success (below 400, as the engine's web request counts it;
    /// an unfollowed redirect is an answer), HTTP error (400 and up) or network error (no reply;
    /// Error holds the reason).
    /// </summary>
    public class HttpResponse
    {
        private readonly string method;
        private readonly string url;

        public int StatusCode { get; }
        public Dictionary<string, string> Headers { get; }
        public HttpResponseBody Body { get; }
        public string Error { get; }

        public bool IsNetworkError => Error != null;
        public bool IsSuccess => !IsNetworkError && StatusCode < 400;
        public bool IsHttpError => !IsNetworkError && !IsSuccess;

        public HttpResponse(string method, string url, int statusCode, Dictionary<string, string> headers, string body, string error)
        {
            this.method = method;
            this.url = url;
            StatusCode = statusCode;
            Headers = headers;
            Body = new HttpResponseBody(body);
            Error = error;
        }

        /// <summary>
        /// The Location header of a redirect, or null when there is none.
        /// </summary>
        public string GetRedirectLocation()
        {
            return Headers.TryGetValue("Location", out var location) ? location : null;
        }

        public override string ToString()
        {
            if (IsNetworkError)
            {
                return $"{method} {url} network error: {Error}";
            }
            return $"{method} {url} {StatusCode}\n{Body}";
        }
    }

    public class HttpResponseBody
    {
        private readonly string text;

        public HttpResponseBody(string text)
        {
            this.text = text;
        }

        /// <summary>
        /// Parses the body from JSON into T.
        /// </summary>
        public T ToJson<T>()
        {
            return JsonConvert.DeserializeObject<T>(text);
        }

        public override string ToString()
        {
            return text;
        }
    }
}
