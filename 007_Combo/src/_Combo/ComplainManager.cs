/*
 * Opens an in-app complaint page for the logged-in user and reports the outcome through a single
 * stored callback. Setup registers the instance for web-view events and captures the game id and
 * complaint base URL, so it must run before Complain. Complain checks the URL, requests a ticket
 * from the server, builds a query string from the ticket and options, and shows a complaint web
 * view. Success arrives later through the bound LoadSuccess event, while failures are reported as
 * soon as a step fails or when LoadFailed is raised.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Sentry;
using _Core;
using Valtetix.ComboSDK.Windows;

namespace _Combo
{
    class ComplainManager : Singleton<ComplainManager>
    {
        string gameId = "";
        string complainUrl = "";
        /// <summary>
        /// Holds only the most recent caller's callback; a second Complain call replaces it, so any
        /// later event from an earlier request is delivered to the newer callback.
        /// </summary>
        Action<ComboResult<ComplainResult>> complainResult;

        public void Setup(string gameId)
        {
            EventSystem.Register(this);
            this.gameId = gameId;
            // Read once here, so Complain uses the URL value as it was at Setup; if that value is
            // empty, every Complain call fails immediately.
            this.complainUrl = Singleton<GlobalParameters>.Instance.GameComplainUrl;
        }

        public void Complain(ComplainOptions opts, Action<ComboResult<ComplainResult>> action)
        {
            // Stored before any check so that every failure path below, including the asynchronous
            // ones, can report through it.
            this.complainResult = action;
            if (string.IsNullOrEmpty(this.complainUrl))
            {
                InvalidArgumentsError invalidArgsError = new InvalidArgumentsError(
                    "complain",
                    "",
                    InvalidArgumentsErrorType.INVALID_COMPLAIN_URL
                );
                InternalError e = new InternalError(
                    I18n.T("complain_url_error"),
                    invalidArgsError
                );
                this.complainResult?.Invoke(ComboResult<ComplainResult>.CreateFail(e));
                return;
            }
            // The lambda runs only once a ticket has been obtained; login and request failures
            // inside CreateComplainTicket report directly and never reach it.
            this.CreateComplainTicket(opts, (ticket) =>
            {
                try
                {
                    string url = GetUrl(ticket, opts);
                    Log.I("complain url: " + url);
                    // No success is reported here; it is reported when the web view raises
                    // LoadSuccess with the Complain type.
                    Singleton<UIController>.Instance.ShowWebViewV2(url, WebViewType.Complain, opts.Width, opts.Height, true);
                }
                catch (InternalError e)
                {
                    complainResult?.Invoke(ComboResult<ComplainResult>.CreateFail(e));
                }
            });
        }

        private void CreateComplainTicket(
            ComplainOptions opts,
            Action<string> callback
        )
        {
            bool isLogin = Singleton<IdPManager>.Instance.GetUser().IsLogin();
            if (!isLogin)
            {
                InternalError e = new InternalError(I18n.T("login_required_error"));
                this.complainResult?.Invoke(ComboResult<ComplainResult>.CreateFail(e));
                return;
            }
            ComboClient.CreateComplainTicket(
                Singleton<IdPManager>.Instance.GetUser().identityToken,
                opts.TargetType,
                opts.TargetId,
                opts.TargetName,
                opts.ServerId,
                opts.RoleId,
                opts.RoleName,
                (ComboResponse<CreateComplainTicket.Response> result) =>
                {
                    // Only a successful response hands the ticket on to the caller's continuation.
                    if (result.IsSuccess)
                    {
                        string ticket = result.Data.ticket;
                        Log.I("CreateComplainTicket success: " + ticket);
                        callback.Invoke(ticket);
                    }
                },
                (InternalError err) =>
                {
                    complainResult?.Invoke(ComboResult<ComplainResult>.CreateFail(err));
                }
            );
        }

        [EventSystem.BindEvent]
        public void LoadComplainFailed(LoadFailed evt)
        {
            InternalError e = new InternalError(I18n.T("complain_open_error"));
            this.complainResult?.Invoke(ComboResult<ComplainResult>.CreateFail(e));
        }

        [EventSystem.BindEvent]
        public void LoadComplainSuccess(LoadSuccess evt)
        {
            // Other web views also raise LoadSuccess, so this filter keeps them from completing a
            // complaint.
            if (evt.webViewType != WebViewType.Complain)
            {
                return;
            }
            complainResult?.Invoke(ComboResult<ComplainResult>.CreateSuccess(new ComplainResult()));
        }

        string GetUrl(string ticket, ComplainOptions opts)
        {
            var kvMap = new Dictionary<string, string>
            {
                { "game_id", gameId },
                { "ticket", ticket },
                { "target_type", opts.TargetType },
                { "target_id", opts.TargetId },
                { "target_name", opts.TargetName },
                { "lang", I18n.GetLanguageCode() }
            };
            if (!string.IsNullOrEmpty(opts.Category))
            {
                kvMap.Add("category", opts.Category);
            }
            // Pairs are joined in insertion order without encoding, giving for example
            // game_id=g1&ticket=t1&target_type=a&target_id=b&target_name=c&lang=en, with category
            // appended last when it is set.
            string load = string.Join("&", kvMap.Select(kv => $"{kv.Key}={kv.Value}"));
            return $"{this.complainUrl}?{load}";
        }
    }
}
