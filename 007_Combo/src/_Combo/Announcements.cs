/*
 * Tracks, per profile, when announcements were last opened and at what level, asks the server
 * whether newer announcements exist, and opens the announcement web view. CheckAnnouncements reads
 * the stored per-profile record from user prefs and sends its time and level to ComboClient.
 * OpenAnnouncements builds a query-string URL and shows it in a web view. The success or failure
 * of that web view comes back later through the bound LoadSuccess and LoadFailed events. On
 * success the profile's record is rewritten, so the next check is measured from that moment. Setup
 * must run first, since it registers the event handlers and supplies the game id and distro used
 * in the URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _Core;
using Newtonsoft.Json;
using Valtetix.ComboSDK.Windows;

namespace _Combo
{
    /// <summary>
    /// One per-profile record kept in user prefs: LastTime is Unix seconds when announcements last
    /// loaded, and LastLevel is the level passed in at that moment.
    /// </summary>
    public class LastAnnouncementInfo
    {
        public long LastTime { get; set; }
        public int LastLevel { get; set; }
    }

    /// <summary>
    /// Holds the most recent callbacks in fields, so a second check or open call made before the
    /// first answers replaces the earlier callback.
    /// </summary>
    internal class AnnouncementManager : Singleton<AnnouncementManager>
    {
        // 缓存设置参数
        private string gameId = "";
        /// <summary>
        /// Both this and gameId are sent as query parameters in GetUrl.
        /// </summary>
        private string distro = "";
        private Action<ComboResult<ComboSDKCheckAnnouncementsResult>> checkAnnouncementsResult;
        private Action<ComboResult<ComboSDKOpenAnnouncementsResult>> openAnnouncesResult;
        /// <summary>
        /// The user-prefs key holds a JSON object that maps a profile name to a
        /// LastAnnouncementInfo.
        /// </summary>
        private const string checkAnnouncementsPrefKey = "combosdk_check_announcement";
        /// <summary>
        /// Used whenever the options carry a null or empty Profile, so those calls share one stored
        /// record.
        /// </summary>
        private const string defaultProfile = "#SHARED";

        /// <summary>
        /// Kept so that LoadAnnouncementSuccess, which arrives later and carries no options, knows
        /// which profile and level to save.
        /// </summary>
        private ComboSDKOpenAnnouncementsOptions lastOptions;

        /// <summary>
        /// Registering with EventSystem is what routes LoadSuccess and LoadFailed to the BindEvent
        /// methods below.
        /// </summary>
        public void Setup(string gameId, string distro)
        {
            EventSystem.Register(this);
            this.gameId = gameId;
            this.distro = distro;
        }

        // 检查更新公告
        public void CheckAnnouncements(ComboSDKCheckAnnouncementsOptions opts, Action<ComboResult<ComboSDKCheckAnnouncementsResult>> action)
        {
            checkAnnouncementsResult = action;
            // Stays a zeroed record (time 0, level 0) when nothing was ever saved. When a saved
            // map exists but lacks this profile, TryGetValue sets it to null, and null time and
            // level are then sent.
            var lastInfo = new LastAnnouncementInfo();
            if (Storage.UserPrefs.HasKey(checkAnnouncementsPrefKey))
            {
                var lastAnnouncementsInfo = JsonConvert.DeserializeObject<Dictionary<string, LastAnnouncementInfo>>(Storage.UserPrefs.GetString(checkAnnouncementsPrefKey));
                var profile = "";
                if (string.IsNullOrEmpty(opts.Profile))
                {
                    profile = defaultProfile;
                }
                else
                {
                    profile = opts.Profile;
                }

                lastAnnouncementsInfo.TryGetValue(profile, out lastInfo);
            }

            // Turns the client's response into the SDK result: on success only
            // newAnnouncementsAvailable is copied across, and otherwise the response's error is
            // passed on.
            void Result(ComboResponse<CheckAnnouncements.Response> result)
            {
                if (result.IsSuccess)
                {
                    checkAnnouncementsResult?.Invoke(
                        ComboResult<ComboSDKCheckAnnouncementsResult>.CreateSuccess(
                            new ComboSDKCheckAnnouncementsResult
                            {
                                NewAnnouncementsAvailable = result.Data.newAnnouncementsAvailable
                            }
                        )
                    );
                }
                else
                {
                    checkAnnouncementsResult?.Invoke(ComboResult<ComboSDKCheckAnnouncementsResult>.CreateFail(result.Error));
                }
            }

            // Covers failures reported separately from a response, passing the InternalError
            // straight to the caller.
            void Error(InternalError error)
            {
                checkAnnouncementsResult?.Invoke(ComboResult<ComboSDKCheckAnnouncementsResult>.CreateFail(error));
            }

            ComboClient.CheckAnnouncements(
                Result,
                Error,
                (int?)lastInfo?.LastTime,
                lastInfo?.LastLevel,
                Combo.Instance.GetLoginInfo().comboId,
                opts.Level
            );
        }

        // 打开公告Webview
        public void OpenAnnouncements(ComboSDKOpenAnnouncementsOptions opts, Action<ComboResult<ComboSDKOpenAnnouncementsResult>> action)
        {
            // The options are stored before the URL check, so even a call that fails here replaces
            // lastOptions.
            openAnnouncesResult = action;
            lastOptions = opts;
            // A missing announcements URL from the fetched global parameters fails at once with an
            // invalid-arguments error, and no web view is opened.
            if (string.IsNullOrEmpty(GlobalParameters.Instance.GameAnnouncementsUrl))
            {
                var argsError = new InvalidArgumentsError(
                    "announcement",
                    "",
                    InvalidArgumentsErrorType.INVALID_ANNOUNCEMENTS_URL);
                var error = new InternalError(I18n.T("announcements_url_error"), argsError);
                openAnnouncesResult?.Invoke(ComboResult<ComboSDKOpenAnnouncementsResult>.CreateFail(error));
                return;
            }

            try
            {
                // Success is not reported here. It comes later, from LoadAnnouncementSuccess once
                // the page loads.
                UIController.Instance.ShowWebViewV2(
                    GetUrl(opts.Level.ToString()),
                    WebViewType.Announcement,
                    opts.Width,
                    opts.Height
                );
            }
            catch (InternalError e)
            {
                openAnnouncesResult?.Invoke(ComboResult<ComboSDKOpenAnnouncementsResult>.CreateFail(e));
            }
        }

        /// <summary>
        /// Reports failure to the stored open callback for every LoadFailed event it receives.
        /// </summary>
        [EventSystem.BindEvent]
        public void LoadAnnouncementFailed(LoadFailed evt)
        {
            var error = new InternalError(I18n.T("announcements_open_error"));
            openAnnouncesResult?.Invoke(ComboResult<ComboSDKOpenAnnouncementsResult>.CreateFail(error));
        }

        [EventSystem.BindEvent]
        public void LoadAnnouncementSuccess(LoadSuccess evt)
        {
            // Other web views raise the same event, so only announcement loads update the saved
            // record and fire the callback.
            if (evt.webViewType != WebViewType.Announcement)
            {
                return;
            }
            var profile = "";
            if (string.IsNullOrEmpty(lastOptions.Profile))
            {
                profile = defaultProfile;
            }
            else
            {
                profile = lastOptions.Profile;
            }
            // Only a page that actually loaded counts as seen, so the timestamp is written here
            // and not when the view was opened.
            SaveLastAnnouncementInfo(profile, lastOptions.Level);
            openAnnouncesResult?.Invoke(ComboResult<ComboSDKOpenAnnouncementsResult>.CreateSuccess(new ComboSDKOpenAnnouncementsResult()));
        }

        // 构建公告url
        private string GetUrl(string level = null)
        {
            // Example: game id "g1", distro "d", language "en", a logged-in comboId "c9" and level
            // 3 give "?game_id=g1&distro=d&lang=en&comboId=c9&level=3" after the base URL.
            var urlParams = new Dictionary<string, string>
            {
                { "game_id", gameId },
                { "distro", distro },
                { "lang", I18n.GetLanguageCode() }
            };
            var comboId = Combo.Instance.GetLoginInfo().comboId;
            if (!String.IsNullOrEmpty(comboId))
            {
                urlParams.Add("comboId", comboId);
            }
            if (!String.IsNullOrEmpty(level))
            {
                urlParams.Add("level", level.ToString());
            }

            // Only values are URL-encoded. Keys are fixed ASCII names.
            var queryString = String.Join("&", urlParams.Select(kv => kv.Key + "=" + System.Net.WebUtility.UrlEncode(kv.Value)));

            return GlobalParameters.Instance.GameAnnouncementsUrl
             + "?" + queryString;
        }

        // 保存Info信息
        private void SaveLastAnnouncementInfo(string profile, int level)
        {
            // Reads the full map so that other profiles' records survive the rewrite. A
            // deserialised null is replaced with an empty map.
            var lastAnnouncementsInfo = JsonConvert.DeserializeObject<Dictionary<string, LastAnnouncementInfo>>(Storage.UserPrefs.GetString(checkAnnouncementsPrefKey));
            if (lastAnnouncementsInfo == null)
            {
                lastAnnouncementsInfo = new Dictionary<string, LastAnnouncementInfo>();
            }
            // Both branches store a fresh record with the current UTC time in seconds and the
            // given level.
            if (lastAnnouncementsInfo.ContainsKey(profile))
            {
                lastAnnouncementsInfo[profile] = new LastAnnouncementInfo()
                {
                    LastTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    LastLevel = level
                };
            }
            else
            {
                lastAnnouncementsInfo.Add(profile, new LastAnnouncementInfo()
                {
                    LastTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                    LastLevel = level
                });
            }

            Storage.UserPrefs.SetString(checkAnnouncementsPrefKey, JsonConvert.SerializeObject(lastAnnouncementsInfo), true);
        }
    }
}
