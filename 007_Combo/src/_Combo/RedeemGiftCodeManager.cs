/*
 * Redeems game gift codes for the signed-in user. When the options carry a code, it is redeemed
 * directly on the server. Otherwise a server-issued ticket opens a gift-code web page. Every
 * outcome goes to the callback saved by the latest RedeemGiftCode call, including outcomes from
 * the web view load events bound in Setup. Setup must run first so that the events are bound and
 * giftCodeUrl is read from global parameters.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using _Core;
using _Combo.Events;

namespace _Combo
{
    internal class RedeemGiftCodeManager : Singleton<RedeemGiftCodeManager>
    {
        /// <summary>
        /// Overwritten by each RedeemGiftCode call, so only the latest caller hears the results.
        /// The direct path, ticket errors and web view events all use it.
        /// </summary>
        private System.Action<ComboResult<Valtetix.ComboSDK.Windows.RedeemGiftCodeResult>> redeemGiftCodeResult;
        private string giftCodeUrl = "";

        public void Setup()
        {
            EventSystem.Register(this);
            giftCodeUrl = Singleton<GlobalParameters>.Instance.GameGiftCodeUrl;
        }

        public void RedeemGiftCode(Valtetix.ComboSDK.Windows.RedeemGiftCodeOptions opts, Action<ComboResult<Valtetix.ComboSDK.Windows.RedeemGiftCodeResult>> action)
        {
            redeemGiftCodeResult = action;
            // Without a logged-in user, a failure is reported and no request is made.
            if (Singleton<IdPManager>.Instance.GetUser().IsLogin() == false)
            {
                var error = new InternalError(I18n.T("login_required_error"), null);
                redeemGiftCodeResult?.Invoke(ComboResult<Valtetix.ComboSDK.Windows.RedeemGiftCodeResult>.CreateFail(error));
                return;
            }

            // A non-empty GitfCode selects the direct server redemption.
            if (opts.GitfCode != null && opts.GitfCode != "")
            {
                ComboClient.RedeemGiftCode(
                    identityToken: Singleton<IdPManager>.Instance.GetUser().identityToken,
                    giftCode: opts.GitfCode,
                    serverId: opts.ServerId,
                    roleId: opts.RoleId,
                    roleName: opts.RoleName,
                    onResp: result =>
                    {
                        // An unsuccessful result that doesn't trigger onError invokes no callback.
                        if (result.IsSuccess)
                        {
                            redeemGiftCodeResult?.Invoke(ComboResult<Valtetix.ComboSDK.Windows.RedeemGiftCodeResult>.CreateSuccess(new Valtetix.ComboSDK.Windows.RedeemGiftCodeResult()));
                            Log.I("RedeemGiftCode success");
                        }
                    },
                    onError: err =>
                    {
                        redeemGiftCodeResult?.Invoke(ComboResult<Valtetix.ComboSDK.Windows.RedeemGiftCodeResult>.CreateFail(err));
                    }
                );
            }
            else
            {
                // The web path needs a configured URL. Without one, the failure wraps an
                // InvalidArgumentsError of type INVALID_GIFT_CODE_URL.
                if (string.IsNullOrEmpty(giftCodeUrl))
                {
                    var invalidArgumentsError = new InvalidArgumentsError("giftCode", "", InvalidArgumentsErrorType.INVALID_GIFT_CODE_URL);
                    var err = new InternalError(I18n.T("gift_code_url_error"), invalidArgumentsError);
                    redeemGiftCodeResult?.Invoke(ComboResult<Valtetix.ComboSDK.Windows.RedeemGiftCodeResult>.CreateFail(err));
                    return;
                }

                // After a ticket is issued, the web view opens. Success is reported later by
                // LoadRedeemGiftCodeSuccess when the page loads, not here.
                CreateGiftCodeTicket(opts, (ticket) =>
                {
                    try
                    {
                        string url = GetUrl(ticket, opts);
                        Log.I($"giftCode url: {giftCodeUrl}");
                        Singleton<UIController>.Instance.ShowWebViewV2(url, WebViewType.GiftCode, opts.Width, opts.Height, true);
                    }
                    catch (InternalError err)
                    {
                        // An InternalError thrown while building the URL or showing the view is
                        // returned as a failure.
                        redeemGiftCodeResult?.Invoke(ComboResult<Valtetix.ComboSDK.Windows.RedeemGiftCodeResult>.CreateFail(err));
                    }
                });
            }
        }

        /// <summary>
        /// Passes the ticket to the callback on success. A server error goes straight to
        /// redeemGiftCodeResult instead.
        /// </summary>
        private void CreateGiftCodeTicket(Valtetix.ComboSDK.Windows.RedeemGiftCodeOptions opts, Action<string> callback)
        {
            ComboClient.CreateGiftCodeTicket(
                identityToken: Singleton<IdPManager>.Instance.GetUser().identityToken,
                serverId: opts.ServerId,
                roleId: opts.RoleId,
                roleName: opts.RoleName,
                onResp: result =>
                {
                    if (result.IsSuccess)
                    {
                        var ticket = result.Data.ticket;
                        Log.I("CreateGiftCodeTicket success");
                        callback.Invoke(ticket);
                    }
                },
                onError: err =>
                {
                    redeemGiftCodeResult?.Invoke(ComboResult<Valtetix.ComboSDK.Windows.RedeemGiftCodeResult>.CreateFail(err));
                }
            );
        }

        /// <summary>
        /// Every LoadFailed event is reported as a gift-code failure, whatever the web view type.
        /// </summary>
        [EventSystem.BindEvent]
        public void LoadComplainFailed(LoadFailed evt)
        {
            var err = new InternalError(I18n.T("gift_code_open_error"), null);
            redeemGiftCodeResult?.Invoke(ComboResult<Valtetix.ComboSDK.Windows.RedeemGiftCodeResult>.CreateFail(err));
        }

        [EventSystem.BindEvent]
        public void LoadRedeemGiftCodeSuccess(LoadSuccess evt)
        {
            // Successful loads of other web view types are ignored.
            if (evt.webViewType != WebViewType.GiftCode)
            {
                return;
            }
            redeemGiftCodeResult?.Invoke(ComboResult<Valtetix.ComboSDK.Windows.RedeemGiftCodeResult>.CreateSuccess(new Valtetix.ComboSDK.Windows.RedeemGiftCodeResult()));
        }

        /// <summary>
        /// Builds the web page URL. For example, ticket "abc" with language "en" gives giftCodeUrl
        /// followed by "?ticket=abc&amp;lang=en", with the values inserted as they are.
        /// </summary>
        private string GetUrl(string ticket, Valtetix.ComboSDK.Windows.RedeemGiftCodeOptions opts)
        {
            var dictionary = new Dictionary<string, string>
            {
                { "ticket", ticket },
                { "lang", I18n.GetLanguageCode() },
            };
            string query = string.Join("&", dictionary.Select(kv => kv.Key + "=" + kv.Value));
            string url = $"{this.giftCodeUrl}?{query}";
            return url;
        }
    }
}
