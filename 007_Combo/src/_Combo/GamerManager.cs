/*
 * Resolves a game short link on the server and opens its target for a logged-in user, either in
 * the system browser or in an in-game web view. OpenShortLink stores the caller's callback, checks
 * login and asks the server for link metadata. That metadata decides whether a weixin-type link
 * may proceed, checked against installed programs in the registry, and whether the link belongs to
 * this game. GotoLink then verifies that the caller supplied every game data key the link
 * requires, builds a query from the identity token, game data and language, and asks the server
 * for the final URL to open. Setup must run first to fill in the endpoint and game id that both
 * server calls use.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using Microsoft.Win32;
using _Core;
using Valtetix.ComboSDK.Windows;

namespace _Combo
{
    class GamerManager : Singleton<GamerManager>
    {
        string endpoint = "";
        string gameId = "";
        readonly string version = "v1";

        /// <summary>
        /// Event registration happens at construction rather than in Setup, so it is tied to the
        /// singleton instance.
        /// </summary>
        GamerManager()
        {
            EventSystem.Register(this);
        }

        public void Setup(string gameId)
        {
            this.gameId = gameId;
            this.endpoint = Singleton<GlobalParameters>.Instance.GameGamerApiEndpoint;
        }

        /// <summary>
        /// Shared by OpenShortLink and GotoLink; each OpenShortLink call replaces it, so only the
        /// latest caller is notified.
        /// </summary>
        Action<ComboResult<OpenShortLinkResult>> OpenShortLinkAction;
        public void OpenShortLink(
            string link,
            Dictionary<string, string> gameData,
            Action<ComboResult<OpenShortLinkResult>> action
        )
        {
            this.OpenShortLinkAction = action;

            bool isLogin = Singleton<IdPManager>.Instance.GetUser().IsLogin();
            if (!isLogin)
            {
                InternalError e = new InternalError(I18n.T("login_required_error"));
                this.OpenShortLinkAction?.Invoke(ComboResult<OpenShortLinkResult>.CreateFail(e));
                return;
            }

            ComboClient.OpenShortLink(
                endpoint,
                version,
                link,
                (ComboResponse<ShortLink.Response> resp) =>
                {
                    try
                    {
                        ShortLink.Response data = resp.Data;
                        // A weixin-type link fails early when no matching installed program is
                        // found, before the game id is compared.
                        if (data.linkType == "weixin" && !IsWeChatInstalled())
                        {
                            InternalError e = new InternalError(I18n.T("weixin_not_installed_error"));
                            this.OpenShortLinkAction?.Invoke(ComboResult<OpenShortLinkResult>.CreateFail(e));
                            return;
                        }
                        // Links that belong to another game are rejected as invalid arguments
                        // instead of being opened.
                        if (gameId == data.gameId)
                        {
                            GotoLink(link, gameData, data);
                        }
                        else
                        {
                            InvalidArgumentsError invalidArgsError = new InvalidArgumentsError(
                                "shortLink",
                                link,
                                InvalidArgumentsErrorType.INVALID_SHORT_LINK
                            );
                            InternalError e = new InternalError(I18n.T("short_link_invalid_error"), invalidArgsError);
                            this.OpenShortLinkAction?.Invoke(ComboResult<OpenShortLinkResult>.CreateFail(e));
                        }
                    }
                    catch (InternalError e)
                    {
                        this.OpenShortLinkAction?.Invoke(ComboResult<OpenShortLinkResult>.CreateFail(e));
                    }
                },
                (InternalError error) =>
                {
                    this.OpenShortLinkAction?.Invoke(ComboResult<OpenShortLinkResult>.CreateFail(error));
                }
            );
        }

        /// <summary>
        /// Reports through the callback stored by OpenShortLink, using the metadata from that call
        /// to validate game data and choose how to open the link.
        /// </summary>
        public void GotoLink(string link, Dictionary<string, string> gameData, ShortLink.Response response)
        {
            // 校验game data
            List<string> missingKeys = GetMissingGameData(gameData, response);
            if (missingKeys.Count != 0)
            {
                // For required keys ["roleId","serverId"] and game data holding only roleId,
                // expected becomes "Missing: serverId".
                string expected = "Missing: " + string.Join(", ", missingKeys) + "";
                InvalidArgumentsError invalidArgsError = new InvalidArgumentsError(
                    "gameData",
                    expected,
                    InvalidArgumentsErrorType.INVALID_GAME_DATA
                );
                InternalError e = new InternalError(I18n.T("short_link_game_data_error") + ", miss:" + string.Join(", ", missingKeys), invalidArgsError);
                this.OpenShortLinkAction?.Invoke(ComboResult<OpenShortLinkResult>.CreateFail(e));
                return;
            }

            // 跳转链接
            string url = GetUrl(link, gameData);
            ComboClient.GetGoToLink(
                endpoint,
                version,
                url,
                (ComboResponse<GoToLink.Response> resp) =>
                {
                    // The open mode from the first response decides how the URL from this second
                    // response is shown: a weixin link always goes to the browser and returns
                    // without invoking the success callback, "browser" opens externally, and
                    // anything else uses the web view with or without a navigation bar.
                    if (response.linkType == "weixin")
                    {
                        // 微信跳转必须通过浏览器打开
                        UnityEngine.Application.OpenURL(resp.Data.webUrl);
                        return;
                    }
                    else
                    {
                        if (response.openWith == "browser")
                        {
                            UnityEngine.Application.OpenURL(resp.Data.webUrl);
                        }
                        else
                        {

                            if (response.showNavigationBar)
                            {
                                Singleton<UIController>.Instance.ShowWebView(resp.Data.webUrl, true);
                            }
                            else
                            {
                                Singleton<UIController>.Instance.ShowWebView(resp.Data.webUrl, false);
                            }
                        }
                    }
                    // Reached only for the browser and web-view branches.
                    OpenShortLinkResult result = new OpenShortLinkResult();
                    this.OpenShortLinkAction?.Invoke(ComboResult<OpenShortLinkResult>.CreateSuccess(result));
                },
                 (InternalError error) =>
                 {
                     this.OpenShortLinkAction?.Invoke(ComboResult<OpenShortLinkResult>.CreateFail(error));
                 }
             );
        }

        List<string> GetMissingGameData(
            Dictionary<string, string> gameData,
            ShortLink.Response response
        )
        {
            // A null dictionary is treated as empty, so every required key is then reported
            // missing.
            Dictionary<string, string> finalGameData = gameData ?? new Dictionary<string, string>();
            // 获取缺失的 gameData 键
            List<string> missingKeys = response.requiredGameData
                .Except(finalGameData.Keys)
                .ToList();
            // Except yields distinct keys under the default case-sensitive comparer, so a required
            // key listed twice is reported once, and keys differing only in case count as missing.
            return missingKeys;
        }

        string GetUrl(string link, Dictionary<string, string> gameData)
        {
            // Uses the current login's identity token; values in all three query parts are
            // URL-encoded, but keys are not.
            string token = Singleton<Combo>.Instance.GetLoginInfo().identityToken;
            var authQueryMap = new Dictionary<string, string>
            {
                { "id_token", token },
            };
            // The auth, game data and language parts are each joined with &, and game data keys
            // get a "game." prefix.
            string authQuery = string.Join(
                "&",
                authQueryMap.Select(kv => $"{kv.Key}={WebUtility.UrlEncode(kv.Value)}")
            );
            // 将 gameData 加入到 url 参数中
            string gameDataQuery = string.Join(
                "&",
                 (gameData ?? new Dictionary<string, string>()).Select(kv => $"game.{kv.Key}={WebUtility.UrlEncode(kv.Value)}")
            );
            // 添加SDK相关信息参数
            string sdkVarQueryDelimiter = "&";
            var sdkQueryMap = new Dictionary<string, string>{
                // 添加多语言参数
                { "lang", I18n.GetLanguageCode() }
            };
            string sdkVarQuery = string.Join(
                sdkVarQueryDelimiter,
                sdkQueryMap.Select(kv => $"{kv.Key}={WebUtility.UrlEncode(kv.Value)}")
            );
            return link + "?" + authQuery + "&" + gameDataQuery + "&" + sdkVarQuery;
        }

        public bool IsWeChatInstalled()
        {
            string[] registryPaths = new string[]
            {
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
            };

            foreach (string path in registryPaths)
            {
                // Both the native and the 32-bit views of the machine-wide uninstall list are
                // scanned, and a path that cannot be opened is skipped.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
                {
                    if (key == null) continue;

                    try
                    {
                        foreach (string subKeyName in key.GetSubKeyNames())
                        {
                            using (RegistryKey subKey = key.OpenSubKey(subKeyName))
                            {
                                // Subkeys that cannot be opened or have no DisplayName are
                                // skipped; a display name containing either of the two name
                                // strings returns true at once.
                                object displayName = subKey?.GetValue("DisplayName");
                                if (displayName != null &&
                                    (displayName.ToString().Contains("WeChat") ||
                                     displayName.ToString().Contains("微信")))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure while enumerating one path is logged, and the scan moves on to
                        // the next path.
                        Log.E(e.Message);
                    }
                }
            }

            // Only the local-machine hive is searched, so programs registered under the current
            // user alone are not found.
            return false;
        }
    }
}
