/*
 * Turns HttpRequestOptions into a request on one shared HttpClient and hands back an HttpResponse.
 * Get and Post go through Send, which starts SendAsync and queues the callback on TempDispatcher
 * once the task ends. SendAsync builds the URL (with the body as query for GET) or the JSON body
 * (for POST), then adds headers and auth. It copies the status, headers and text into the reply,
 * and any exception inside its try becomes a reply with status 0 and the exception message as
 * Error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using _Combo;

namespace _Core
{
    public class HttpRequestOptions
    {
        public string url;
        public Dictionary<string, string> headers;
        /// <summary>
        /// GET sends its fields as the query string, POST as the JSON body.
        /// </summary>
        public Serializable body;
        public HttpAuth auth;
    }

    /// <summary>
    /// Asynchronous HTTP calls whose reply reaches the callback on the main thread. Redirects are
    /// not followed, so a 3xx comes back as the reply itself, with its Location.
    /// </summary>
    public static class HttpRequest
    {
        /// <summary>
        /// Every call goes through this one client, so connections are pooled and reused between
        /// requests.
        /// </summary>
        private static readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        public static void Get(HttpRequestOptions options, Action<HttpResponse> callback)
        {
            Send(HttpMethod.Get, options, callback);
        }

        public static void Post(HttpRequestOptions options, Action<HttpResponse> callback)
        {
            Send(HttpMethod.Post, options, callback);
        }

        private static void Send(HttpMethod method, HttpRequestOptions options, Action<HttpResponse> callback)
        {
            SendAsync(method, options).ContinueWith(task =>
            {
                try
                {
                    // task.Result is read inside the queued lambda, so it and the callback run
                    // when the dispatcher executes them; this try covers only the queuing call
                    // itself.
                    TempDispatcher.RunOnMainThread(() => callback(task.Result));
                }
                catch (Exception e)
                {
                    Log.E(e);
                }
            });
        }

        private static async Task<HttpResponse> SendAsync(HttpMethod method, HttpRequestOptions options)
        {
            // Set before the try so the error reply can name the URL; if AppendQuery fails, it is
            // still the URL without the query.
            string url = options.url;
            try
            {
                if (method == HttpMethod.Get)
                {
                    url = AppendQuery(url, options.body);
                }
                var request = new HttpRequestMessage(method, url);
                if (method == HttpMethod.Post)
                {
                    // A POST without a body sends "{}".
                    request.Content = new StringContent(options.body?.ToJson() ?? "{}", Encoding.UTF8, "application/json");
                }
                foreach (var header in options.headers ?? new Dictionary<string, string>())
                {
                    // Headers that belong to the content, such as Content-Type, are refused here.
                    // The false result is ignored, so they are dropped.
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
                if (options.auth != null)
                {
                    request.Headers.TryAddWithoutValidation("Authorization", options.auth.Get());
                }

                using (var response = await client.SendAsync(request).ConfigureAwait(false))
                {
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var header in response.Headers.Concat(response.Content.Headers))
                    {
                        // Names compare case-insensitively, and several values are joined with ",
                        // ", so two Set-Cookie values a=1 and b=2 become "a=1, b=2". A content
                        // header overwrites a response header of the same name.
                        headers[header.Key] = string.Join(", ", header.Value);
                    }
                    string text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    // Any status, including 3xx, 4xx and 5xx, comes back as a normal reply.
                    return new HttpResponse(method.Method, url, (int)response.StatusCode, headers, text, null);
                }
            }
            catch (Exception e)
            {
                return new HttpResponse(method.Method, url, 0, new Dictionary<string, string>(), "", e.Message);
            }
        }

        /// <summary>
        /// The body's JSON fields (nulls left out) become URL-encoded query parameters.
        /// </summary>
        private static string AppendQuery(string url, Serializable body)
        {
            if (body == null) return url;
            // The body goes to JSON and back, so only serialized fields appear. Strings are used
            // raw and other values as compact JSON: 5 gives "5", true gives "true", and an object
            // gives its JSON text. Each name and value is then encoded.
            var query = string.Join("&", JObject.Parse(body.ToJson()).Properties()
                .Where(p => p.Value.Type != JTokenType.Null)
                .Select(p => HttpUtils.UrlEncode(p.Name) + "=" + HttpUtils.UrlEncode(
                    p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString(Formatting.None))));
            if (query == "") return url;
            if (!url.Contains("?")) return url + "?" + query;
            // With the query "a=1": "/p" gives "/p?a=1", "/p?x=2" gives "/p?x=2&a=1", and "/p?"
            // gives "/p?a=1".
            return url.EndsWith("?") || url.EndsWith("&") ? url + query : url + "&" + query;
        }
    }
}
