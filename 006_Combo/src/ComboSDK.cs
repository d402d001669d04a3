/*
 * A public static facade over the platform layer for game code. Nearly every member passes its
 * arguments and callback straight to the matching Native member, and the same Native member
 * returns the value or delivers the Result. There are three exceptions. GetGameId reads
 * Configuration. GetVersion returns a literal. UpdateGame builds its own options. No state is kept
 * here, so calls need no set order. Setup happens separately in Initializer before the first scene
 * loads, so these methods assume it has already been started.
 */
using System.Collections.Generic;
using Combo.Platform;

namespace Combo
{
    public static class ComboSDK
    {
        public static void Login(System.Action<Result<LoginResult>> callback)
        {
            Native.Login(callback);
        }

        public static LoginInfo GetLoginInfo()
        {
            return Native.GetLoginInfo();
        }

        public static void Logout(System.Action<Result<LogoutResult>> callback)
        {
            Native.Logout(callback);
        }

        public static void OnKickOut(System.Action<Result<KickOutResult>> callback)
        {
            Native.OnKickOut(callback);
        }

        public static void Purchase(PurchaseOptions opts, System.Action<Result<PurchaseResult>> callback)
        {
            Native.Purchase(opts, callback);
        }

        /// <summary>
        /// Native.PreloadAd has an empty body, so this callback is not invoked. ShowAd and Share
        /// behave the same way.
        /// </summary>
        public static void PreloadAd(PreloadAdOptions opts, System.Action<Result<PreloadAdResult>> callback)
        {
            Native.PreloadAd(opts, callback);
        }

        public static void ShowAd(ShowAdOptions opts, System.Action<Result<ShowAdResult>> callback)
        {
            Native.ShowAd(opts, callback);
        }

        public static void Share(ShareOptions opts, System.Action<Result<ShareResult>> callback)
        {
            Native.Share(opts, callback);
        }

        /// <summary>
        /// Native returns a new empty array here, never null.
        /// </summary>
        public static ShareTarget[] GetAvailableShareTargets()
        {
            return Native.GetAvailableShareTargets();
        }

        public static void ReportCreateRole(RoleInfo roleInfo)
        {
            Native.ReportCreateRole(roleInfo);
        }

        public static void ReportEnterGame(RoleInfo roleInfo)
        {
            Native.ReportEnterGame(roleInfo);
        }

        /// <summary>
        /// Reads Configuration.Instance, not Native. It throws FileNotFoundException or
        /// ArgumentException if the settings asset is missing or incomplete.
        /// </summary>
        public static string GetGameId()
        {
            return Configuration.Instance.GameId;
        }

        public static string GetDeviceId()
        {
            return Native.GetDeviceId();
        }

        public static string GetDistro()
        {
            return Native.GetDistro();
        }

        /// <summary>
        /// The version of this C# layer, hard-coded. It is the same literal that Initializer sends
        /// as combo_sdk_unity_version. GetVersionNative asks the platform layer instead, so the two
        /// can differ.
        /// </summary>
        public static string GetVersion()
        {
            return "1.20.2";
        }

        public static string GetVersionNative()
        {
            return Native.GetVersion();
        }

        public static void GetDownloadUrl(System.Action<Result<DownloadUrlResult>> callback)
        {
            Native.GetDownloadUrl(callback);
        }

        public static bool IsFeatureAvailable(Feature feature)
        {
            return Native.IsFeatureAvailable(feature);
        }

        public static void OpenAppSettings()
        {
            Native.OpenAppSettings();
        }

        public static void ContactSupport()
        {
            Native.ContactSupport();
        }

        public static void OpenGameUrl(GameUrl url)
        {
            Native.OpenGameUrl(url);
        }

        public static void OpenShortLink(string shortLink, Dictionary<string, string> gameData, System.Action<Result<OpenShortLinkResult>> callback)
        {
            Native.OpenShortLink(shortLink, gameData, callback);
        }

        public static void CheckAnnouncements(CheckAnnouncementsOptions opts, System.Action<Result<CheckAnnouncementsResult>> callback)
        {
            Native.CheckAnnouncements(opts, callback);
        }

        public static void OpenAnnouncements(OpenAnnouncementsOptions opts, System.Action<Result<OpenAnnouncementsResult>> callback)
        {
            Native.OpenAnnouncements(opts, callback);
        }

        public static void Complain(ComplainOptions opts, System.Action<Result<ComplainResult>> callback)
        {
            Native.Complain(opts, callback);
        }

        /// <summary>
        /// Both the getter and the setter pass straight through to Native, which stores nothing
        /// itself and forwards to NativeWindows.
        /// </summary>
        public static LanguagePreference LanguagePreference
        {
            get => Native.LanguagePreference;
            set => Native.LanguagePreference = value;
        }

        /// <summary>
        /// Read-only and recomputed by Native on every access.
        /// </summary>
        public static string LanguageCode => Native.LanguageCode;

        public static void RedeemGiftCode(RedeemGiftCodeOptions opts, System.Action<Result<RedeemGiftCodeResult>> callback)
        {
            Native.RedeemGiftCode(opts, callback);
        }

        /// <summary>
        /// Takes no options from the caller. A fresh, empty UpdateGameOptions is built for each
        /// call. Native.UpdateGame ignores it and does not invoke the callback.
        /// </summary>
        public static void UpdateGame(System.Action<Result<UpdateGameResult>> callback)
        {
            Native.UpdateGame(new UpdateGameOptions(), callback);
        }

        /// <summary>
        /// Native returns null for both GetVariant and GetSubvariant, so callers must handle null.
        /// </summary>
        public static string GetVariant()
        {
            return Native.GetVariant();
        }

        public static string GetSubvariant()
        {
            return Native.GetSubvariant();
        }

        /// <summary>
        /// Native.Quit has an empty body, so this callback does not fire.
        /// </summary>
        public static void Quit(System.Action<Result<QuitResult>> callback)
        {
            Native.Quit(callback);
        }

        /// <summary>
        /// The options are handed to Native.PromoPseudoPurchase, whose body is empty, so nothing
        /// happens.
        /// </summary>
        public static void PromoPseudoPurchase(PromoPseudoPurchaseOptions opts)
        {
            Native.PromoPseudoPurchase(opts);
        }

        /// <summary>
        /// Native.ResetGuest returns false unconditionally.
        /// </summary>
        public static bool ResetGuest()
        {
            return Native.ResetGuest();
        }

        /// <summary>
        /// Groups the account members under GalnoNor. Each one forwards to the Native member of the
        /// same name.
        /// </summary>
        public static class GalnoNor
        {
            public static string UserId => Native.UserId;

            public static void ManageAccount()
            {
                Native.ManageAccount();
            }

            public static void ChangePassword()
            {
                Native.ChangePassword();
            }

            public static void DeleteAccount()
            {
                Native.DeleteAccount();
            }
        }
    }
}
