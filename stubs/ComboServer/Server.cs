// Game-server stand-in: the SDK's client, link, account and store APIs over HttpListener, state in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Encodings.Web;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;

namespace ComboServer
{
    public class Server
    {
        class Failure : Exception
        {
            public readonly int Status;
            public readonly string Code;
            public Failure(int status, string code, string message) : base(message) { Status = status; Code = code; }
        }

        record Session(string GameId, string ComboId, long ExpiresAt);

        const long TokenLifetime = 7 * 24 * 3600;
        static readonly JsonSerializerOptions Output = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        readonly JsonArray games, shortLinks, users;
        readonly object gate = new object();
        readonly Dictionary<string, string> comboIds = new Dictionary<string, string>();
        readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        readonly Dictionary<string, string> orderStatus = new Dictionary<string, string>();
        readonly HashSet<string> redeemed = new HashSet<string>();
        readonly HashSet<string> captchas = new HashSet<string>();
        readonly Dictionary<string, string> otps = new Dictionary<string, string>();
        readonly Dictionary<string, (JsonObject User, string Device, string Otp)> grants = new Dictionary<string, (JsonObject, string, string)>();
        HttpListener listener;

        public string BaseUrl { get; private set; }

        public Server(string dataFilePath = null)
        {
            string path = dataFilePath ?? Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "data.json");
            var data = JsonNode.Parse(File.ReadAllText(path), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            games = data["games"].AsArray();
            shortLinks = data["short_links"]?.AsArray() ?? new JsonArray();
            users = data["users"]?.AsArray() ?? new JsonArray();
        }

        public void Start(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            BaseUrl = $"http://127.0.0.1:{port}";
            var current = listener;
            Task.Run(async () =>
            {
                while (current.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = await current.GetContextAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Handle(ctx));
                }
            });
        }

        public void Stop()
        {
            if (listener == null) return;
            listener.Stop();
            listener.Close();
            listener = null;
        }

        /// <summary>For tests: the order is paid as if the player had scanned its QR code.</summary>
        public void MarkOrderPaid(string orderToken)
        {
            lock (gate) orderStatus[orderToken] = "paid";
        }

        void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            int status = 200;
            string location = null;
            JsonNode answer;
            try
            {
                string path = req.Url.AbsolutePath;
                int v1 = path.IndexOf("/v1/", StringComparison.Ordinal);
                if (v1 < 0) throw new Failure(404, "not_found", "Unknown path");
                string route = path.Substring(v1 + 4);
                JsonObject input = Input(req);
                lock (gate)
                {
                    if (route.StartsWith("client/")) answer = Client(route.Substring(7), req, input);
                    else if (route.StartsWith("link/")) answer = ShortLink(Game(req), route.Substring(5));
                    else if (route.StartsWith("goto/")) { answer = GoTo(Game(req), route.Substring(5), input, out location); status = 302; }
                    else answer = Account(route, req, input);
                }
            }
            catch (Failure f)
            {
                status = f.Status;
                answer = new JsonObject { ["error"] = f.Code, ["message"] = f.Message };
            }
            catch (Exception e)
            {
                status = 500;
                answer = new JsonObject { ["error"] = "internal_error", ["message"] = e.Message };
            }
            Console.WriteLine($"[ComboServer] {req.HttpMethod} {req.Url.PathAndQuery} -> {status}");
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(answer.ToJsonString(Output));
                var resp = ctx.Response;
                resp.StatusCode = status;
                resp.ContentType = "application/json; charset=utf-8";
                resp.Headers["x-trace-id"] = Guid.NewGuid().ToString("N");
                if (location != null) resp.RedirectLocation = location;
                resp.ContentLength64 = bytes.Length;
                resp.OutputStream.Write(bytes, 0, bytes.Length);
                resp.Close();
            }
            catch (Exception) { }
        }

        // GET bodies travel as the query string and POST bodies as JSON; both end up in one object.
        static JsonObject Input(HttpListenerRequest req)
        {
            var input = new JsonObject();
            if (req.HasEntityBody)
            {
                string text = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
                if (text.Trim().Length > 0)
                {
                    try { input = JsonNode.Parse(text).AsObject(); }
                    catch (Exception) { throw new Failure(400, "invalid_request", "The body is not a JSON object"); }
                }
            }
            var query = HttpUtility.ParseQueryString(req.Url.Query.TrimStart('?').TrimEnd('?', '&'));
            foreach (string key in query.AllKeys.Where(k => k != null && !input.ContainsKey(k))) input[key] = query[key];
            return input;
        }

        JsonNode Client(string method, HttpListenerRequest req, JsonObject input)
        {
            var game = Game(req);
            string gameId = S(game, "id");
            switch (method)
            {
                case "parameters":
                    CheckDistro(game, input);
                    var parameters = new JsonObject();
                    foreach (var kv in game["parameters"].AsObject())
                    {
                        string value = S(kv.Value, null);
                        parameters[kv.Key] = value.StartsWith("/") ? BaseUrl + value : value;
                    }
                    return new JsonObject { ["parameters"] = parameters };
                case "download":
                    CheckDistro(game, input);
                    return new JsonObject { ["download_url"] = S(game, "download_url") };
                case "sign-in":
                    return SignIn(game, input);
                case "link-identity":
                {
                    var session = Identity(gameId, input);
                    string idp = S(input, "idp");
                    var (externalId, externalName) = External(idp, input["credential"]);
                    string key = idp + ":" + externalId;
                    if (comboIds.TryGetValue(key, out string owner) && owner != session.ComboId)
                        throw new Failure(409, "identity_already_linked", "This account is already linked to another player");
                    comboIds[key] = session.ComboId;
                    return new JsonObject { ["combo_id"] = session.ComboId, ["linked_idp"] = idp, ["linked_external_id"] = externalId, ["linked_external_name"] = externalName };
                }
                case "identity-exists":
                    return new JsonObject { ["exists"] = comboIds.ContainsKey(S(input, "idp") + ":" + S(input, "external_id")) };
                case "check-announcements":
                    return new JsonObject { ["new_announcements_available"] = NewAnnouncements(game, input) };
                case "create-complain-ticket":
                    Identity(gameId, input);
                    return new JsonObject { ["ticket"] = "complain-" + Random(16) };
                case "create-gift-code-ticket":
                    Identity(gameId, input);
                    return new JsonObject { ["ticket"] = "gift-" + Random(16) };
                case "redeem-gift-code":
                {
                    var session = Identity(gameId, input);
                    string code = S(input, "gift_code");
                    if (!game["gift_codes"].AsArray().Any(c => S(c, null) == code))
                        throw new Failure(404, "invalid_gift_code", "The gift code does not exist");
                    if (!redeemed.Add(session.ComboId + ":" + code))
                        throw new Failure(409, "gift_code_already_redeemed", "The gift code has already been redeemed");
                    return new JsonObject();
                }
                case "confirm-order":
                    return ConfirmOrder(game, input);
                case "request-payment":
                {
                    var order = Order(game, S(input, "order_token"));
                    string token = S(order, "token"), paymentMethod = S(input, "payment_method");
                    if (!game["payment_methods"].AsArray().Any(m => S(m, null) == paymentMethod))
                        throw new Failure(400, "invalid_payment_method", "The payment method is not available");
                    if (Status(token) == "paid") throw new Failure(409, "order_paid", "The order is already paid");
                    long expire = Now() + 900;
                    string derived = Hash(token, paymentMethod).Substring(0, 20);
                    var args = new JsonObject();
                    if (paymentMethod == "weixin_native") { args["code_url"] = "weixin://wxpay/bizpayurl?pr=" + derived; args["time_expire"] = expire; }
                    else if (paymentMethod == "alipay_qr_code") { args["qr_code"] = "https://qr.alipay.example/" + derived; args["time_expire"] = expire; }
                    else orderStatus[token] = "paid";
                    return new JsonObject { ["payment_args"] = args };
                }
                case "query-payment":
                    return new JsonObject { ["payment_status"] = Status(S(Order(game, S(input, "order_token")), "token")) };
            }
            throw new Failure(404, "not_found", "Unknown client method " + method);
        }

        JsonNode SignIn(JsonObject game, JsonObject input)
        {
            string idp = S(input, "idp");
            var credential = input["credential"];
            var (externalId, externalName) = External(idp, credential);
            string key = idp + ":" + externalId;
            if (!comboIds.TryGetValue(key, out string comboId)) comboIds[key] = comboId = "combo-" + Hash(key).Substring(0, 16);

            int? age = null;
            bool realNameRequired = false;
            if (idp == "valtetix")
            {
                var user = users.First(u => S(u, "user_id") == externalId);
                realNameRequired = string.IsNullOrEmpty(S(user, "real_name"));
                age = realNameRequired ? null : Age(S(user, "identity_card"));
            }
            else if (idp == "taptap")
            {
                int range = (int)(L(credential, "age_range") ?? -1);
                age = range >= 0 ? range : null;
            }
            else if (idp == "lenovo")
            {
                realNameRequired = S(credential, "is_authened") != "true";
                age = realNameRequired ? null : (int)(L(credential, "age") ?? 0);
            }

            string identityToken = "idt-" + Random(24);
            var session = sessions[identityToken] = new Session(S(game, "id"), comboId, Now() + TokenLifetime);
            return new JsonObject
            {
                ["combo_id"] = comboId,
                ["external_id"] = externalId,
                ["external_name"] = externalName,
                ["identity_token"] = identityToken,
                ["real_name_ticket"] = realNameRequired ? "rnt-" + Random(16) : "",
                ["expires_at"] = session.ExpiresAt,
                ["real_name_required"] = realNameRequired,
                ["fangchenmi_ttl"] = age < 18 ? (long?)(L(game, "minor_play_seconds") ?? 3600) : null,
            };
        }

        // The external account a credential stands for: a Valtetix user must hold its current token.
        (string, string) External(string idp, JsonNode credential)
        {
            if (credential == null) throw new Failure(400, "invalid_credential", "The credential is missing");
            switch (idp)
            {
                case "valtetix":
                    var user = users.FirstOrDefault(u => S(u, "user_id") == S(credential, "user_id"));
                    if (user == null || string.IsNullOrEmpty(S(user, "token")) || S(user, "token") != S(credential, "token"))
                        throw new Failure(401, "invalid_credential", "The account token is invalid or expired");
                    return (S(user, "user_id"), Mask(S(user, "mobile"), 3, 4));
                case "taptap":
                    string kid = S(credential, "kid");
                    if (string.IsNullOrEmpty(kid) || string.IsNullOrEmpty(S(credential, "mac_key")))
                        throw new Failure(401, "invalid_credential", "The TapTap token is invalid");
                    return (kid, "TapTap-" + kid.Substring(0, Math.Min(6, kid.Length)));
                case "lenovo":
                    string st = S(credential, "st");
                    if (string.IsNullOrEmpty(st)) throw new Failure(401, "invalid_credential", "The Lenovo token is invalid");
                    string id = "lenovo-" + Hash(st).Substring(0, 16);
                    return (id, "Lenovo-" + id.Substring(7, 6));
            }
            throw new Failure(400, "invalid_idp", "Unknown identity provider " + idp);
        }

        Session Identity(string gameId, JsonObject input)
        {
            if (sessions.TryGetValue(S(input, "identity_token") ?? "", out var session) && session.GameId == gameId && session.ExpiresAt > Now())
                return session;
            throw new Failure(401, "invalid_identity_token", "The identity token is invalid or expired");
        }

        // New when an announcement appeared since the last look, or the level has risen past one's minimum.
        static bool NewAnnouncements(JsonObject game, JsonObject input)
        {
            long? lastTime = L(input, "last_time"), lastLevel = L(input, "last_level"), level = L(input, "level");
            return game["announcements"].AsArray().Any(a =>
            {
                long published = L(a, "published_at") ?? 0, minLevel = L(a, "min_level") ?? 0;
                if (published > Now() || minLevel > (level ?? long.MaxValue)) return false;
                return lastTime == null || published > lastTime || (lastLevel != null && minLevel > lastLevel);
            });
        }

        JsonNode ConfirmOrder(JsonObject game, JsonObject input)
        {
            var order = Order(game, S(input, "order_token"));
            string store = S(input, "store"), token = S(order, "token");
            if (Status(token) == "paid") throw new Failure(409, "order_paid", "The order is already paid");
            JsonObject options;
            if (store == "valtetix") options = new JsonObject { ["payment_methods"] = game["payment_methods"].DeepClone() };
            else if (store == "lenovo_pc") options = new JsonObject { ["notify_url"] = S(game, "lenovo_notify_url"), ["extra_common_param"] = S(order, "order_id") };
            else throw new Failure(400, "invalid_store", "Unknown store " + store);
            var answer = new JsonObject();
            foreach (string field in new[] { "order_id", "product_id", "product_name", "quantity", "currency", "amount" }) answer[field] = order[field]?.DeepClone();
            answer["status"] = Status(token);
            return new JsonObject { ["order"] = answer, ["store"] = store, ["purchase_options"] = options };
        }

        JsonObject Order(JsonObject game, string token)
        {
            var order = game["orders"].AsArray().FirstOrDefault(o => S(o, "token") == token);
            return order?.AsObject() ?? throw new Failure(404, "order_not_found", "The order does not exist");
        }

        string Status(string orderToken) => orderStatus.TryGetValue(orderToken, out string s) ? s : "pending";

        JsonNode ShortLink(JsonObject game, string link)
        {
            var found = FindLink(link);
            var answer = new JsonObject { ["show_navigation_bar"] = false, ["required_game_data"] = new JsonArray() };
            foreach (var kv in found.Where(kv => kv.Key != "link" && kv.Key != "web_url")) answer[kv.Key] = kv.Value?.DeepClone();
            return answer;
        }

        // Redirects to the link's page with the game data and language given; the identity token stays here.
        JsonNode GoTo(JsonObject game, string link, JsonObject input, out string location)
        {
            var found = FindLink(link);
            Identity(S(game, "id"), new JsonObject { ["identity_token"] = S(input, "id_token") });
            var query = input.Where(kv => kv.Key != "id_token").Select(kv => kv.Key + "=" + Uri.EscapeDataString(S(kv.Value, null)));
            location = S(found, "web_url") + "?" + string.Join("&", query);
            return new JsonObject { ["web_url"] = location };
        }

        JsonObject FindLink(string link) =>
            shortLinks.FirstOrDefault(l => S(l, "link") == link)?.AsObject() ?? throw new Failure(404, "short_link_not_found", "The short link does not exist");

        JsonNode Account(string method, HttpListenerRequest req, JsonObject input)
        {
            switch (method)
            {
                case "create-captcha":
                    string captchaId = "captcha-" + Random(16);
                    captchas.Add(captchaId);
                    return new JsonObject { ["captcha_id"] = captchaId, ["captcha_provider"] = "", ["captcha_config"] = "" };
                case "create-login-otp":
                {
                    string mobile = S(input, "mobile");
                    if (!Regex.IsMatch(mobile ?? "", @"^1\d{10}$")) throw new Failure(400, "invalid_mobile", "The mobile number is invalid");
                    UseCaptcha(input);
                    otps[mobile] = Otp(mobile);
                    return new JsonObject { ["action"] = UserBy("mobile", mobile) != null ? "login" : "register" };
                }
                case "login-with-otp":
                {
                    string mobile = S(input, "mobile");
                    if (!otps.TryGetValue(mobile ?? "", out string otp) || otp != S(input, "otp")) throw new Failure(400, "invalid_otp", "The verification code is wrong or expired");
                    otps.Remove(mobile);
                    var user = UserBy("mobile", mobile);
                    if (user == null)
                    {
                        user = new JsonObject { ["user_id"] = "u-" + (10001 + users.Count), ["mobile"] = mobile, ["password"] = "", ["real_name"] = "", ["identity_card"] = "", ["device_grant"] = false };
                        users.Add(user);
                    }
                    user["token"] = "tok-" + Random(24);
                    return LoggedIn(user);
                }
                case "verify-login-token":
                    return LoggedIn(Token(input));
                case "auth-real-name":
                {
                    var user = Token(input);
                    string realName = S(input, "real_name"), card = S(input, "identity_card");
                    if (string.IsNullOrWhiteSpace(realName) || !Regex.IsMatch(card ?? "", @"^\d{17}[\dXx]$") || Age(card) == null)
                        throw new Failure(400, "invalid_identity", "The name or identity card number is invalid");
                    user["real_name"] = realName;
                    user["identity_card"] = card;
                    return new JsonObject { ["user"] = UserJson(user) };
                }
                case "login-with-password":
                {
                    UseCaptcha(input);
                    var user = UserBy("mobile", S(input, "username"));
                    if (user == null || string.IsNullOrEmpty(S(user, "password")) || S(user, "password") != S(input, "password"))
                        throw new Failure(400, "invalid_password", "The mobile number or password is wrong");
                    string device = req.Headers["x-device-id"] ?? "";
                    bool grantRequired = user["device_grant"]?.GetValue<bool>() == true && !(user["granted_devices"]?.AsArray().Any(d => S(d, null) == device) ?? false);
                    string ticket = "";
                    if (grantRequired) grants[ticket = "grant-" + Random(16)] = (user, device, null);
                    else user["token"] = "tok-" + Random(24);
                    var answer = LoggedIn(user);
                    if (grantRequired) answer["user"]["token"] = "";
                    answer["device_grant_required"] = grantRequired;
                    answer["device_grant_ticket"] = ticket;
                    return answer;
                }
                case "create-device-grant-otp":
                {
                    var grant = Grant(input);
                    grants[S(input, "ticket")] = (grant.User, grant.Device, Otp(S(grant.User, "mobile")));
                    return new JsonObject { ["mobile"] = Mask(S(grant.User, "mobile"), 3, 4) };
                }
                case "grant-device-with-otp":
                {
                    var grant = Grant(input);
                    if (grant.Otp == null || grant.Otp != S(input, "otp")) throw new Failure(400, "invalid_otp", "The verification code is wrong or expired");
                    grants.Remove(S(input, "ticket"));
                    if (grant.User["granted_devices"] == null) grant.User["granted_devices"] = new JsonArray();
                    grant.User["granted_devices"].AsArray().Add(grant.Device);
                    grant.User["token"] = "tok-" + Random(24);
                    return new JsonObject { ["user_id"] = S(grant.User, "user_id"), ["token"] = S(grant.User, "token") };
                }
            }
            throw new Failure(404, "not_found", "Unknown account method " + method);
        }

        void UseCaptcha(JsonObject input)
        {
            if (!captchas.Remove(S(input, "captcha_id") ?? "")) throw new Failure(400, "invalid_captcha", "The captcha is invalid or expired");
        }

        JsonObject UserBy(string field, string value) => users.FirstOrDefault(u => value != null && S(u, field) == value)?.AsObject();

        JsonObject Token(JsonObject input)
        {
            var user = UserBy("user_id", S(input, "user_id"));
            if (user == null || string.IsNullOrEmpty(S(user, "token")) || S(user, "token") != S(input, "token"))
                throw new Failure(401, "invalid_token", "The login has expired, please log in again");
            return user;
        }

        (JsonObject User, string Device, string Otp) Grant(JsonObject input) =>
            grants.TryGetValue(S(input, "ticket") ?? "", out var grant) ? grant : throw new Failure(400, "invalid_ticket", "The device grant ticket is invalid");

        static JsonObject LoggedIn(JsonObject user) =>
            new JsonObject { ["user"] = UserJson(user), ["real_name_required"] = string.IsNullOrEmpty(S(user, "real_name")) };

        static JsonObject UserJson(JsonObject user) => new JsonObject
        {
            ["user_id"] = S(user, "user_id"),
            ["token"] = S(user, "token") ?? "",
            ["mobile"] = S(user, "mobile"),
            ["real_name"] = string.IsNullOrEmpty(S(user, "real_name")) ? "" : Mask(S(user, "real_name"), 1, 0),
            ["identity_card"] = string.IsNullOrEmpty(S(user, "identity_card")) ? "" : Mask(S(user, "identity_card"), 3, 4),
            ["has_password"] = string.IsNullOrEmpty(S(user, "password")) ? "false" : "true",
            ["status"] = "active",
            ["delete_after"] = "",
        };

        // The code would go out by SMS; here it is written to the console.
        static string Otp(string mobile)
        {
            string otp = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            Console.WriteLine($"[ComboServer] SMS to {mobile}: verification code {otp}");
            return otp;
        }

        JsonObject Game(HttpListenerRequest req)
        {
            string header = req.Headers["Authorization"] ?? "";
            string pair = "";
            if (header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                try { pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())); }
                catch (FormatException) { }
            }
            var game = games.FirstOrDefault(g => S(g, "id") + ":" + S(g, "publishable_key") == pair);
            return game?.AsObject() ?? throw new Failure(401, "unauthorized", "Invalid game id or publishable key");
        }

        static void CheckDistro(JsonObject game, JsonObject input)
        {
            if (S(input, "game_id") != S(game, "id") || S(input, "distro") != S(game, "distro"))
                throw new Failure(404, "distro_not_found", "No such game distro");
        }

        static int? Age(string identityCard)
        {
            if (identityCard == null || identityCard.Length != 18) return null;
            if (!DateTime.TryParseExact(identityCard.Substring(6, 8), "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out var birth)) return null;
            var today = DateTime.UtcNow.Date;
            int age = today.Year - birth.Year;
            return birth.AddYears(age) > today ? age - 1 : age;
        }

        static string S(JsonNode node, string key)
        {
            var value = key == null ? node : node?[key];
            if (value == null) return null;
            return value.GetValueKind() == JsonValueKind.String ? value.GetValue<string>() : value.ToJsonString().ToLowerInvariant();
        }

        static long? L(JsonNode node, string key) => long.TryParse(S(node, key), out long n) ? n : null;

        static long Now() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        static string Mask(string s, int keepStart, int keepEnd) =>
            s.Length <= keepStart + keepEnd ? s : s.Substring(0, keepStart) + new string('*', s.Length - keepStart - keepEnd) + s.Substring(s.Length - keepEnd);

        static string Random(int length) => Convert.ToHexString(RandomNumberGenerator.GetBytes(length / 2)).ToLowerInvariant();

        static string Hash(params string[] parts) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(string.Join(":", parts)))).ToLowerInvariant();
    }
}
