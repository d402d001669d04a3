// The start: does what the Unity player does for this plug-in, then calls one ComboSDK member per input line.
using System.Collections.Concurrent;
using System.Reflection;
using Combo;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using UnityEngine;

// Used only for data in Print, so enums print by name instead of by number.
var serializer = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new StringEnumConverter() } });
// The reader thread fills this and the main loop drains it, hence a concurrent queue.
var lines = new ConcurrentQueue<string>();
var running = true;
// Holds the name of the command being run. Reply copies it, so a late callback prints under its
// own command, while Show reads it at call time.
var current = "";
// While a callback is awaited, the next line waits for it (at most until waitUntil), so piped input runs in turn.
DateTime? waitUntil = null;

// Declared before it is assigned, so the help entry's lambda can refer to the table.
Dictionary<string, (string Usage, Action<string[]> Run)> commands = null;
// In each Usage, every word starting with '<' is a required argument, and Execute counts these;
// "[...]" words are optional key=value pairs.
commands = new()
{
    ["login"] = ("", a => ComboSDK.Login(Reply<LoginResult>())),
    ["logout"] = ("", a => ComboSDK.Logout(Reply<LogoutResult>())),
    ["login-info"] = ("", a => Show(ComboSDK.GetLoginInfo())),
    ["kick-out"] = ("(registers the handler; its result prints when the SDK kicks out)", a =>
    {
        // wait: false, so input is not held back until the kick-out fires; Show(null) acknowledges
        // at once.
        ComboSDK.OnKickOut(Reply<KickOutResult>(wait: false));
        Show(null);
    }),
    ["purchase"] = ("<orderToken>", a => ComboSDK.Purchase(new PurchaseOptions { orderToken = a[0] }, Reply<PurchaseResult>())),
    ["download-url"] = ("", a => ComboSDK.GetDownloadUrl(Reply<DownloadUrlResult>())),
    ["feature"] = ("<" + string.Join('|', Enum.GetNames<Feature>()) + ">", a => Show(ComboSDK.IsFeatureAvailable(Enum.Parse<Feature>(a[0], true)))),
    ["contact-support"] = ("", a => Done(ComboSDK.ContactSupport)),
    ["game-url"] = ("<" + string.Join('|', Enum.GetNames<GameUrl>()) + ">", a => Done(() => ComboSDK.OpenGameUrl(Enum.Parse<GameUrl>(a[0], true)))),
    ["short-link"] = ("<link> [key=value ...]", a => ComboSDK.OpenShortLink(a[0], Pairs(a[1..]), Reply<OpenShortLinkResult>())),
    ["check-announcements"] = ("[Profile=..] [Level=..]", a => ComboSDK.CheckAnnouncements(Options<CheckAnnouncementsOptions>(a), Reply<CheckAnnouncementsResult>())),
    ["open-announcements"] = ("[Profile=..] [Level=..] [Width=..] [Height=..]", a => ComboSDK.OpenAnnouncements(Options<OpenAnnouncementsOptions>(a), Reply<OpenAnnouncementsResult>())),
    ["complain"] = ("[TargetType=..] [TargetId=..] [TargetName=..] [Category=..] [ServerId=..] [RoleId=..] [RoleName=..] [Width=..] [Height=..]", a =>
        ComboSDK.Complain(Options<ComplainOptions>(a), Reply<ComplainResult>())),
    ["redeem"] = ("<code> [ServerId=..] [RoleId=..] [RoleName=..]", a =>
        ComboSDK.RedeemGiftCode(Options<RedeemGiftCodeOptions>(a[1..].Append("GiftCode=" + a[0])), Reply<RedeemGiftCodeResult>())),
    ["language"] = ("[" + string.Join('|', Enum.GetNames<LanguagePreference>()) + "]", a =>
    {
        // With no argument, the preference is left as it is; names match ignoring case.
        if (a.Length > 0) ComboSDK.LanguagePreference = Enum.Parse<LanguagePreference>(a[0], true);
        Show(new { preference = ComboSDK.LanguagePreference, code = ComboSDK.LanguageCode });
    }),
    ["device-id"] = ("", a => Show(ComboSDK.GetDeviceId())),
    ["distro"] = ("", a => Show(ComboSDK.GetDistro())),
    ["version"] = ("", a => Show(new { version = ComboSDK.GetVersion(), native = ComboSDK.GetVersionNative() })),
    ["game-id"] = ("", a => Show(ComboSDK.GetGameId())),
    ["user-id"] = ("", a => Show(ComboSDK.GalnoNor.UserId)),
    ["manage-account"] = ("", a => Done(ComboSDK.GalnoNor.ManageAccount)),
    ["change-password"] = ("", a => Done(ComboSDK.GalnoNor.ChangePassword)),
    ["delete-account"] = ("", a => Done(ComboSDK.GalnoNor.DeleteAccount)),
    // What Windows does not do: these return at once and their callbacks never fire.
    ["preload-ad"] = ("", a => Done(() => ComboSDK.PreloadAd(new PreloadAdOptions(), Reply<PreloadAdResult>(wait: false)))),
    ["show-ad"] = ("", a => Done(() => ComboSDK.ShowAd(new ShowAdOptions(), Reply<ShowAdResult>(wait: false)))),
    ["share-targets"] = ("", a => Show(ComboSDK.GetAvailableShareTargets())),
    ["report-create-role"] = ("", a => Done(() => ComboSDK.ReportCreateRole(new RoleInfo()))),
    ["report-enter-game"] = ("", a => Done(() => ComboSDK.ReportEnterGame(new RoleInfo()))),
    ["update-game"] = ("", a => Done(() => ComboSDK.UpdateGame(Reply<UpdateGameResult>(wait: false)))),
    ["quit-game"] = ("", a => Done(() => ComboSDK.Quit(Reply<QuitResult>(wait: false)))),
    ["app-settings"] = ("", a => Done(ComboSDK.OpenAppSettings)),
    ["promo-pseudo-purchase"] = ("", a => Done(() => ComboSDK.PromoPseudoPurchase(new PromoPseudoPurchaseOptions()))),
    ["reset-guest"] = ("", a => Show(ComboSDK.ResetGuest())),
    ["variant"] = ("", a => Show(new { variant = ComboSDK.GetVariant(), subvariant = ComboSDK.GetSubvariant() })),
    ["help"] = ("", a => Show(commands.Select(c => (c.Key + " " + c.Value.Usage).Trim()))),
    ["quit"] = ("", a => running = false),
};

Player.Start();
// Runs on a background thread, so it does not keep the process alive. At end of input it queues
// "quit", so piped input stops the program after its last line.
new Thread(() =>
{
    while (Console.ReadLine() is { } line) lines.Enqueue(line);
    lines.Enqueue("quit");
}) { IsBackground = true }.Start();
Console.WriteLine("Type help for the commands.");
while (running)
{
    // A null waitUntil compares false, so this fires only while a reply is awaited. A callback
    // that arrives after the timeout still prints.
    if (waitUntil < DateTime.Now)
    {
        waitUntil = null;
        Print(current, null, new TimeoutException("no answer within 15 s"));
    }
    // At most one line runs per pass, and none while a reply is awaited; Player.Frame runs on
    // every pass.
    if (waitUntil == null && lines.TryDequeue(out var line)) Execute(line);
    Player.Frame();
    Thread.Sleep(10);
}

void Execute(string line)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) return;
    current = words[0];
    try
    {
        if (!commands.TryGetValue(current, out var command)) throw new ArgumentException("unknown command, type help");
        // For example, "short-link" needs one word ("<link>"), so "short-link" alone has 0
        // arguments and fails with the usage text.
        if (words.Length - 1 < command.Usage.Split(' ').Count(w => w.StartsWith('<'))) throw new ArgumentException($"usage: {current} {command.Usage}");
        command.Run(words[1..]);
    }
    catch (Exception e)
    {
        // Reply may already have set a deadline before the call threw, so it is cleared to keep
        // input from stalling for 15 s.
        waitUntil = null;
        // Reflection-wrapped errors are printed as their inner exception.
        Print(current, null, e is TargetInvocationException { InnerException: { } inner } ? inner : e);
    }
}

Action<Result<T>> Reply<T>(bool wait = true) where T : Serializable
{
    var command = current;
    // The deadline is set when the callback is created, which is before the SDK call runs.
    if (wait) waitUntil = DateTime.Now.AddSeconds(15);
    return r =>
    {
        waitUntil = null;
        // Data is read only on success; otherwise only the error is printed.
        Print(command, r.IsSuccess ? r.Data : null, r.Error);
    };
}

void Show(object data) => Print(current, data);

void Done(Action call)
{
    // If the call throws, Execute prints the error and this acknowledgement is skipped.
    call();
    Show(null);
}

void Print(string command, object data, Exception error = null)
{
    var o = new JObject { ["command"] = command };
    // Each call prints one JSON line, such as
    // {"command":"login","error":{"error":"TimeoutException","message":"no answer within 15 s"}};
    // Combo errors add their type and detail message.
    if (error is Combo.Error e) o["error"] = new JObject { ["error"] = e.ErrorType, ["message"] = e.Message, ["detailMessage"] = e.DetailMessage };
    else if (error != null) o["error"] = new JObject { ["error"] = error.GetType().Name, ["message"] = error.Message };
    else o["data"] = data == null ? JValue.CreateNull() : JToken.FromObject(data, serializer);
    Console.WriteLine(o.ToString(Formatting.None));
}

// Splits at the first '=' only: "a=b=c" gives key "a" and value "b=c", and "flag" gives value "".
// A repeated key makes ToDictionary throw, which Execute prints as the error.
static Dictionary<string, string> Pairs(IEnumerable<string> words) =>
    words.Select(w => w.Split('=', 2)).ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "");

// Json.NET converts the string values to the option fields' types, such as "800" into an int
// field; keys that match no field are ignored.
static T Options<T>(IEnumerable<string> words) => JObject.FromObject(Pairs(words)).ToObject<T>();
