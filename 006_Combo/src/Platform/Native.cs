/*
 * The platform layer behind ComboSDK and Initializer, bound here to NativeWindows. Supported
 * operations forward their arguments and callbacks to NativeWindows unchanged. Unsupported ones
 * either have empty bodies that never invoke the callback, or return fixed values: an empty array,
 * null, or false. GetGameId and GetParameters do their own work: one reads Configuration, the
 * other converts NativeWindows parameters into a typed object. Native holds no fields, so every
 * value is fetched fresh on each call.
 */
using System;
using System.Collections.Generic;
using Combo.Platform;

namespace Combo.Platform
{
    internal static class Native
    {
        internal static void Setup(SetupOptions opts, Action<Result<SetupResult>> callback)
        {
            NativeWindows.Setup(opts, callback);
        }

        internal static void Login(Action<Result<LoginResult>> callback)
        {
            NativeWindows.Login(callback);
        }

        internal static LoginInfo GetLoginInfo()
        {
            return NativeWindows.GetLoginInfo();
        }

        internal static void Logout(Action<Result<LogoutResult>> callback)
        {
            NativeWindows.Logout(callback);
        }

        internal static void Purchase(PurchaseOptions opts, Action<Result<PurchaseResult>> callback)
        {
            NativeWindows.Purchase(opts, callback);
        }

        internal static void PreloadAd(PreloadAdOptions opts, Action<Result<PreloadAdResult>> callback)
        {
            // Windows have not ads
        }

        internal static void ShowAd(ShowAdOptions opts, Action<Result<ShowAdResult>> callback)
        {
            // Windows have not ads
        }

        internal static void Share(ShareOptions opts, Action<Result<ShareResult>> callback)
        {
            // Windows don't support share function
        }

        internal static void ReportCreateRole(RoleInfo roleInfo)
        {
            // Windows don't support report create role method
        }

        internal static void ReportEnterGame(RoleInfo roleInfo)
        {
           // Windows don't support report enter game method
        }

        internal static void OnKickOut(Action<Result<KickOutResult>> callback)
        {
            NativeWindows.OnKickOut(callback);
        }

        internal static bool IsFeatureAvailable(Feature feature)
        {
            return NativeWindows.IsFeatureAvailable(feature);
        }

        internal static void UpdateGame(UpdateGameOptions opts, Action<Result<UpdateGameResult>> callback)
        {
            // Windows don't support update function
        }

        /// <summary>
        /// A new empty array on each call, never null, so callers can iterate it without a check.
        /// </summary>
        internal static ShareTarget[] GetAvailableShareTargets()
        {
            // Windows don't support share function
            return new ShareTarget[]{};
        }

        internal static string GetVariant()
        {
            // Windows don't support variant channel info
            return null;
        }

        internal static string GetSubvariant()
        {
            // Windows don't support variant channel info
            return null;
        }

        internal static void GetDownloadUrl(Action<Result<DownloadUrlResult>> callback)
        {
            NativeWindows.GetDownloadUrl(callback);
        }

        internal static void Quit(Action<Result<QuitResult>> callback)
        {
            // Android only
        }


        /// <summary>
        /// Initializer calls this when EnableKeepRenderingOnPause is set, so here that setting has
        /// no effect.
        /// </summary>
        internal static void KeepRenderingOnPause()
        {
            // Android only
        }

        internal static string GetGameId()
		{
			// Reads Configuration directly, so it can throw just as Configuration.Instance does.
			return Configuration.Instance.GameId;
		}

        internal static string GetDistro()
        {
            return NativeWindows.GetDistro();
        }

        internal static string GetVersion()
        {
            return NativeWindows.GetVersion();
        }

        /// <summary>
        /// Converts the string map to JSON and back into T. For example, {"a":"1"} fills member a
        /// of T with "1". A null map becomes {}, which yields a T with default values.
        /// </summary>
        internal static T GetParameters<T>()
        {
            var dict = NativeWindows.GetParameters() ?? new Dictionary<string, string>();
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(dict);
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }

        internal static string GetDeviceId()
        {
            return NativeWindows.GetDeviceId();
        }

        internal static void OpenAppSettings()
        {
            // Windows don't support open app settings
        }
        
        /// <summary>
        /// Fetched from NativeWindows on every read, never cached.
        /// </summary>
        static internal string UserId
		{
			get
			{
				return NativeWindows.GetUserId();
			}
		}
		
		static internal void ManageAccount()
		{
			NativeWindows.ManageAccount();
		}
		
		static internal void ChangePassword()
		{
			NativeWindows.ChangePassword();
		}
		
		static internal void DeleteAccount()
		{
			NativeWindows.DeleteAccount();
		}

        static internal void ContactSupport()
        {
            NativeWindows.ContactSupport();
        }

        static internal void OpenGameUrl(GameUrl url)
        {
            NativeWindows.OpenGameUrl(url);
        }

        static internal void OpenShortLink(string shortLink, Dictionary<string, string> gameData, Action<Result<OpenShortLinkResult>> callback)
        {
            NativeWindows.OpenShortLink(shortLink, gameData, callback);
        }

        static internal void CheckAnnouncements(CheckAnnouncementsOptions opts, Action<Result<CheckAnnouncementsResult>> callback)
        {
            NativeWindows.CheckAnnouncements(opts, callback);
        }

        static internal void OpenAnnouncements(OpenAnnouncementsOptions opts, Action<Result<OpenAnnouncementsResult>> callback)
        {
            NativeWindows.OpenAnnouncements(opts, callback);
        }

        static internal void Complain(ComplainOptions opts, Action<Result<ComplainResult>> callback)
        {
            NativeWindows.Complain(opts, callback);
        }

        /// <summary>
        /// Empty body, so the options are ignored.
        /// </summary>
        static internal void PromoPseudoPurchase(PromoPseudoPurchaseOptions opts)
        {
        }

        /// <summary>
        /// Both the getter and the setter go to NativeWindows, and nothing is stored here.
        /// </summary>
        static internal LanguagePreference LanguagePreference
        {
            get
            {
                return NativeWindows.GetLanguagePreference();
            }
            set
            {
                NativeWindows.SetLanguagePreference(value);
            }
        }

        static internal string LanguageCode
        {
            get
            {
                return NativeWindows.GetLanguageCode();
            }
        }

        /// <summary>
        /// Returns false unconditionally, without calling NativeWindows.
        /// </summary>
        static internal bool ResetGuest()
		{
			return false;
		}

        internal static void RedeemGiftCode(RedeemGiftCodeOptions opts, Action<Result<RedeemGiftCodeResult>> callback)
        {
            NativeWindows.RedeemGiftCode(opts, callback);
        }
    }
}
