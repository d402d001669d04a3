/*
 * Coordinates login, logout, account linking and play-time limits across identity providers that
 * are loaded per module. Setup fills idpEntities from module names through Reflector. Login asks
 * the first registered provider, or a chosen one, to start, and the outcome comes back through the
 * event handlers that EventSystem.Register binds. LoginSuccess signs in with ComboClient, stores
 * the user and credential, and may link a second identity. ShowWelcomeView then hands the user to
 * loginFinishedAction. The credential and user fields are shared state that Logout, the feature
 * checks and the welcome flow all read, so a Login overload with an action must run before results
 * arrive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using _Core;
using _Combo.Events;

namespace _Combo
{
    internal class IdPManager : Singleton<IdPManager>
    {
        /// <summary>
        /// Set by the Login overloads that take an action and overwritten by each such call, so
        /// only the latest caller receives the result. ShowWelcomeView invokes it directly.
        /// </summary>
        private System.Action<ComboResult<UserModel>> loginFinishedAction;
        /// <summary>
        /// Stored by KickOut(action) and invoked by KickOut(bool) after logging out.
        /// </summary>
        private System.Action<ComboResult<bool>> kickOutAction;
        /// <summary>
        /// Providers keyed by Module. The first entry in enumeration order is the default provider
        /// for Login() and for identity linking.
        /// </summary>
        private Dictionary<Module, IdP> idpEntities = new Dictionary<Module, IdP>();
        /// <summary>
        /// LoginSuccess replaces this object with the SignIn response, while logout empties it in
        /// place with Clear. A reference taken from GetUser therefore sees the clearing but not a
        /// later replacement.
        /// </summary>
        private UserModel user = new UserModel();
        /// <summary>
        /// The last credential seen by IdentityExists or LoginSuccess. Logout maps it to the
        /// provider that should be logged out.
        /// </summary>
        private Credential credential;

        /// <summary>
        /// Result of the latest identity-exists check. LoginSuccess skips linking when it is true.
        /// </summary>
        private bool existLinkAccount;

        IdPManager()
        {
            // Binds the methods marked BindEvent on this singleton to their events.
            EventSystem.Register(this);
        }

        /// <summary>
        /// Unknown module names are dropped. For example, ["galnonor", "unknown", "lenovo_pc"]
        /// yields GalnoNor and Lenovo.
        /// </summary>
        public void Setup(List<string> modules, SetupOptions opts)
        {
            List<Module> packageIdPs = new List<Module>();
            foreach (string module in modules)
            {
                if(ConvertToModule(module) != null) packageIdPs.Add((Module)ConvertToModule(module)!);
            }
            foreach (Module idp in packageIdPs)
            {
                var idProvider = Singleton<Reflector>.Instance.CreateModules<IdP>(idp);
                // A provider that fails to load ends Setup at that point. Modules before it stay
                // registered and modules after it are never set up; for example, a TapTap failure
                // in [GalnoNor, TapTap, Lenovo] leaves only GalnoNor.
                if (idProvider == null)
                {
                    Log.E($"Load {idp} idp failed!");
                    return;
                }
                idProvider.Setup(opts);
                // Assigning through the indexer lets a repeated module name replace the earlier
                // provider instead of throwing.
                idpEntities[idp] = idProvider;
            }
        }

        /// <summary>
        /// Takes no callback, so results reach whatever loginFinishedAction an earlier call left.
        /// With no providers, the failure goes out as a LoginFailedEvent, which LoginFailed
        /// forwards to that action.
        /// </summary>
        public void Login()
        {
            if (idpEntities == null || idpEntities.Values == null || idpEntities.Values.Any() == false)
            {
                var err = new InternalError(new FeatureNotAvailableError("Login"));
                Event<LoginFailedEvent>.Invoke(new LoginFailedEvent() { error = err });
                return;
            }
            idpEntities.First().Value.Login();
        }

        public void Login(System.Action<ComboResult<UserModel>> action)
        {
            // The action is stored before the provider check, so even the no-provider failure,
            // raised as an event, reaches this caller.
            this.loginFinishedAction = action;
            if (idpEntities == null || idpEntities.Values == null || idpEntities.Values.Any() == false)
            {
                var err = new InternalError(new FeatureNotAvailableError("Login"));
                Event<LoginFailedEvent>.Invoke(new LoginFailedEvent() { error = err });
                return;
            }
            idpEntities.First().Value.Login();
        }

        /// <summary>
        /// Targets one provider. If it is not registered, only an error is logged and the action is
        /// never invoked.
        /// </summary>
        public void Login(LocalIdP idp, System.Action<ComboResult<UserModel>> action)
        {
            this.loginFinishedAction = action;
            var module = ConvertToModule(idp);
            // ConvertToModule maps unknown LocalIdP values to GalnoNor, so those requests
            // use the Valtetix provider if it is registered.
            if (idpEntities.TryGetValue(module, out var idProvider))
            {
                idProvider.Login();
            }
            else
            {
                Log.E($"Login failed: {module} don't have idp entity!");
            }
        }

        public void Logout() 
        {            
            // The provider is chosen from the idp string of the stored credential. The user is
            // cleared and the timer callback removed whether or not a provider matched.
            var idp = AttributeUtils.GetIdp(credential);
            var module = ConvertToIdp(idp);
            if (idpEntities.TryGetValue((Module)module, out var idProvider)) { idProvider.Logout(); }
            user.Clear();
            // Removes OnCountdownFinished, so a running play-time timer no longer kicks the user
            // out.
            CancelAntiAddictionTimer();
        }

        public void KickOut(System.Action<ComboResult<bool>> action)
        {
            // Only registers the callback; KickOut(bool) fires it.
            kickOutAction = action;
        }

        public void KickOut(bool shouldExit) 
        {
            // Logs out first, then reports success carrying shouldExit. OnCountdownFinished passes
            // false.
            Logout();
            kickOutAction?.Invoke(ComboResult<bool>.CreateSuccess(shouldExit));
        }

        public void Logout(System.Action<ComboResult<UserModel>> action)
        {
            var idp = AttributeUtils.GetIdp(credential);
            var module = ConvertToIdp(idp);
            if (idpEntities.TryGetValue((Module)module, out var idProvider)) { idProvider.Logout(); }
            // The snapshot is taken before Clear because Clear empties the shared user object. Its
            // idp comes from the credential rather than from the user.
            var idpCopy = idp;
            var UserCopy = new UserModel()
            {
                comboId = user.comboId,
                idp = idpCopy,
                identityToken = user.identityToken,
                externalId = user.externalId,
                externalName = user.externalName,
                expiresAt = user.expiresAt,
                realNameRequired = user.realNameRequired,
                realNameTicket = user.realNameTicket
            };
            user.Clear();
            CancelAntiAddictionTimer();
            action.Invoke(ComboResult<UserModel>.CreateSuccess(UserCopy));
        }


        /// <summary>
        /// Returns the live object, not a copy.
        /// </summary>
        public UserModel GetUser()
        {
            return user;
        }

        public bool IsFeatureAvailable(Feature feature)
        {
            switch (feature)
            {
                case Feature.GALNONOR:
                    // The dictionary indexer throws KeyNotFoundException when no GalnoNor
                    // provider was registered.
                    if (credential is ValtetixCredential && idpEntities[Module.GalnoNor].IsFeatureAvailable(feature))
                        return true;
                    return false;
                case Feature.CONTACT_SUPPORT:
                    // Support is available if any registered provider offers it, and false when
                    // none is registered.
                    return idpEntities.Values.Any(idProvider => idProvider.IsFeatureAvailable(feature));
                default: return false;
            }
        }

        /// <summary>
        /// Saves the credential and asks the server whether this idp and externalId already have an
        /// account. If so, a LoginSuccessEvent carrying the credential drives sign-in. If not, the
        /// credential goes to the first provider to be linked.
        /// </summary>
        public void IdentityExists(string idp, string externalId, Credential credential)
        {
            this.credential = credential;
            ComboClient.IdentityExists(
                idp: idp,
                externalId: externalId,
                onResp: result =>
                {
                    // An unsuccessful result that doesn't trigger onError leaves the login flow
                    // where it is.
                    if (result.IsSuccess)
                    {
                        var data = result.Data;
                        existLinkAccount = data.exists;
                        if (data.exists)
                        {
                            Event<LoginSuccessEvent>.Invoke(new LoginSuccessEvent()
                            {
                                credential = credential
                            });
                        }
                        else
                        {
                            // Uses the first registered provider, not one matched to the
                            // credential.
                            idpEntities.First().Value.LinkIdentity(credential);
                        }
                    }
                },
                onError: () =>
                {
                    // On a request error the login view closes and the session is logged out.
                    Event<CloseLoginViewEvent>.Invoke();
                    Logout();
                }
            );
            

        }

        /// <summary>
        /// On success the welcome flow runs for the primary credential, and then the linked
        /// provider's own session is logged out. On error an alert explains the server error, and
        /// confirming it restarts login.
        /// </summary>
        public void LinkIdentity(string identityToken, string idp, Credential linkCredential)
        {
            ComboClient.LinkIdentity(
                identityToken: identityToken,
                idp: idp,
                credential: linkCredential,
                onResp: result =>
                {
                    if (result.IsSuccess)
                    {
                        // Uses the stored primary credential rather than linkCredential, so the
                        // welcome view names the signed-in account.
                        ShowWelcomeView(credential);
                        var linkIdp = AttributeUtils.GetIdp(linkCredential);
                        var module = ConvertToIdp(linkIdp);
                        // A linked idp other than valtetix, taptap or lenovo raises
                        // LoginFailedEvent after the welcome flow has already started.
                        if (module == null)
                        {
                            var err = new InternalError(new FeatureNotAvailableError("Login"));
                            Event<LoginFailedEvent>.Invoke(new LoginFailedEvent() { error = err });
                            return;
                        }
                        if (idpEntities.TryGetValue((Module)module, out var idProvider))
                        {
                            idProvider.Logout();
                        }
                    }
                },
                onError: err =>
                {
                    Singleton<ErrorTrackingManager>.Instance.CaptureException(err);
                    // The user id is captured now because user.Clear below runs before the alert
                    // is confirmed.
                    var userId = user.externalId;
                    var serverError = err.Convert<ServerError>();
                    var code = serverError.Error;
                    Singleton<UIController>.Instance.ShowAlertView(
                        title: I18n.T("common_dialog_title"),
                        message: serverError.ErrorMsg,
                        confirmText: I18n.T("acknowledge_button"),
                        onConfirm: () =>
                        {
                            // On confirm the session is restarted, and the stored history for the
                            // captured user id is deleted.
                            Logout();
                            Login();
                            Event<DeleteUserHistoryEvent>.Invoke(
                                new DeleteUserHistoryEvent()
                                {
                                    userId = userId
                                }
                            );
                        }
                    );
                    // Clears the user immediately, while the alert is still open.
                    user.Clear();
                }
            );
        }


        /// <summary>
        /// Reached from a provider or from IdentityExists. It stores the credential, signs in with
        /// the server and replaces the user with the response.
        /// </summary>
        [EventSystem.BindEvent]
        public void LoginSuccess(LoginSuccessEvent e)
        {
            credential = e.credential;
            ComboClient.SignIn(e.credential,
                onResp: resp =>
                {
                    user = resp.Data;
                    // Linking happens only for a non-Valtetix second credential that the identity
                    // check found unbound.
                    if (e.linkCredential != null && e.linkCredential is not ValtetixCredential && !existLinkAccount)
                    {
                        LinkIdentity(identityToken: user.identityToken, idp: AttributeUtils.GetIdp(e.linkCredential), linkCredential: e.linkCredential);
                    }
                    else
                    {
                        // A non-null fangchenmiTtl means limited play time. The welcome flow waits
                        // for the alert to be confirmed, but the timer starts at once with the TTL
                        // in seconds.
                        if (user.fangchenmiTtl != null)
                        {
                            Singleton<UIController>.Instance.ShowAlertView(
                                title: I18n.T("common_dialog_title"),
                                message: I18n.T("fangchenmi_time_dialog_text"),
                                confirmText: I18n.T("acknowledge_button"),
                                onConfirm: () =>
                                {
                                    ShowWelcomeView(credential);
                                }
                            );
                            StartAntiAddictionTimer(user.fangchenmiTtl.Value);
                        }
                        else
                        {
                            ShowWelcomeView(credential);
                        }
                    }
                },
                onError: err =>
                {
                    Singleton<ErrorTrackingManager>.Instance.CaptureException(err);
                    var serverErr = err.Convert<ServerError>();
                    // A null error code becomes "", which matches none of the codes below and so
                    // takes the toast path.
                    var code = serverErr.Error ?? "";
                    // These four restriction codes wait for the user to acknowledge an alert
                    // before logout and a new login. Any other error shows a toast and restarts
                    // login at once.
                    if (code == "game_age_restricted" || code == "fangchenmi_time_restricted" || code == "fangchenmi_age_restricted" || code == "access_denied")
                    {
                        Singleton<UIController>.Instance.ShowAlertView(
                            title: I18n.T("common_dialog_title"),
                            message: serverErr.ErrorMsg,
                            confirmText: I18n.T("acknowledge_button"),
                            onConfirm: () =>
                            {
                                Logout();
                                Login();
                            }
                        );
                    }
                    else
                    {
                        Singleton<UIController>.Instance.ShowToast(serverErr.ErrorMsg, 3);
                        Logout();
                        Login();
                    }
                }
            );
        }

        [EventSystem.BindEvent]
        public void LoginCancel(LoginCancelEvent e)
        {
            // A cancellation is reported as a failure, with UserCancelled wrapped in
            // InternalError.
            var err = new InternalError(I18n.T("user_cancelled_error"), new UserCancelled());
            loginFinishedAction?.Invoke(ComboResult<UserModel>.CreateFail(err));
        }

        [EventSystem.BindEvent]
        public void LoginFailed(LoginFailedEvent e)
        {
            // The error is tracked before it is forwarded, so it is captured even when no action
            // is set.
            Singleton<ErrorTrackingManager>.Instance.CaptureException(e.error);
            this.loginFinishedAction?.Invoke(ComboResult<UserModel>.CreateFail(e.error));
        }
        
        [EventSystem.BindEvent]
        public void CheckLinkIdentity(CheckLinkIdentityEvent e)
        {
            // Entry point of the identity check; the idp string is derived from the credential.
            IdentityExists(AttributeUtils.GetIdp(e.credential), e.externalId, e.credential);
        }

        [EventSystem.BindEvent]
        public void LinkIdentityFailed(LinkIdentityFailedEvent e) 
        {
            // Logs out only the linked provider. The user and the timer are left untouched.
            var linkIdp = AttributeUtils.GetIdp(e.linkCredential);
            var module = ConvertToIdp(linkIdp);
            if (idpEntities.TryGetValue((Module)module, out var idProvider))
            {
                idProvider.Logout();
            }
        }

        /// <summary>
        /// Tells the provider of this credential that sign-in finished, through OnSignIn(true).
        /// </summary>
        private void SingIn(Credential credential)
        {
            var idp = AttributeUtils.GetIdp(credential);
            var module = ConvertToIdp(idp);
            if (idpEntities.TryGetValue((Module)module, out var idProvider)) { idProvider.OnSignIn(true); }
        }

        /// <summary>
        /// Maps the LocalIdP enum; Valtetix corresponds to Module.GalnoNor.
        /// </summary>
        private Module ConvertToModule(LocalIdP idp)
        {
            switch (idp)
            {
                case LocalIdP.Valtetix:
                    return Module.GalnoNor;
                case LocalIdP.TapTap:
                    return Module.TapTap;
                case LocalIdP.Lenovo:
                    return Module.Lenovo;
                default:
                    // Any other LocalIdP falls back to the Valtetix account module.
                    return Module.GalnoNor;
            }
        }

        /// <summary>
        /// Maps module names from Setup. Anything other than the three names gives null, and Setup
        /// skips it.
        /// </summary>
        private Module? ConvertToModule(string module)
        {
            switch (module)
            {
                case "galnonor":
                    return Module.GalnoNor;
                case "taptap":
                    return Module.TapTap;
                case "lenovo_pc":
                    return Module.Lenovo;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps credential idp strings. The name "valtetix" maps to GalnoNor, and unmatched strings
        /// give null.
        /// </summary>
        private Module? ConvertToIdp(string idp)
        {
            switch (idp)
            {
                case "valtetix":
                    return Module.GalnoNor;
                case "taptap":
                    return Module.TapTap;
                case "lenovo":
                    return Module.Lenovo;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Last step of a login. It hands the user to loginFinishedAction, sets the error-tracking
        /// user and calls SingIn. With GalnoNorHideAccountSwitcher set this happens at once;
        /// otherwise a welcome view waits for enter game, or for switch account, which logs out and
        /// logs in again. Credentials of any other type match no case, so no result is delivered.
        /// </summary>
        private void ShowWelcomeView(Credential credential)
        {
            switch (credential)
            {
                case ValtetixCredential valtetixCredential:
                    if (Singleton<GlobalParameters>.Instance.GalnoNorHideAccountSwitcher)
                    {
                        loginFinishedAction.Invoke(ComboResult<UserModel>.CreateSuccess(user));
                        Singleton<ErrorTrackingManager>.Instance.SetUser(user);
                        SingIn(credential);
                    }
                    else
                    {
                        Singleton<UIController>.Instance.ShowWelcomeView(
                            userName: valtetixCredential.mobile,
                            onSwitchAccount: () =>
                            {
                                Logout();
                                Login();
                            },
                            onEnterGame: () =>
                            {
                                loginFinishedAction.Invoke(
                                    ComboResult<UserModel>.CreateSuccess(user)
                                );
                                Singleton<ErrorTrackingManager>.Instance.SetUser(user);
                                SingIn(credential);
                            },
                            credential
                        );
                    }
                    break;
                case TaptapCredential taptapCredential:
                    // Only the TapTap path closes the login view first.
                    Event<CloseLoginViewEvent>.Invoke();
                    if (Singleton<GlobalParameters>.Instance.GalnoNorHideAccountSwitcher)
                    {
                        loginFinishedAction.Invoke(ComboResult<UserModel>.CreateSuccess(user));
                        Singleton<ErrorTrackingManager>.Instance.SetUser(user);
                        SingIn(credential);
                    }
                    else
                    {
                        Singleton<UIController>.Instance.ShowWelcomeView(
                            userName: taptapCredential.name,
                            onSwitchAccount: () =>
                            {
                                Logout();
                                Login();
                            },
                            onEnterGame: () =>
                            {
                                loginFinishedAction.Invoke(
                                    ComboResult<UserModel>.CreateSuccess(user)
                                );
                                Singleton<ErrorTrackingManager>.Instance.SetUser(user);
                                SingIn(credential);
                            },
                            credential
                        );
                    }
                    break;
                case LenovoCredential lenovoCredential:
                    if (Singleton<GlobalParameters>.Instance.GalnoNorHideAccountSwitcher)
                    {
                        loginFinishedAction.Invoke(ComboResult<UserModel>.CreateSuccess(user));
                        Singleton<ErrorTrackingManager>.Instance.SetUser(user);
                        SingIn(credential);
                    }
                    else
                    {
                        Singleton<UIController>.Instance.ShowWelcomeView(
                            userName: user.externalName.Substring(0, 3) + "******" + user.externalName.Substring(9),
                            onSwitchAccount: () =>
                            {
                                Logout();
                                Login();
                            },
                            onEnterGame: () =>
                            {
                                loginFinishedAction.Invoke(
                                    ComboResult<UserModel>.CreateSuccess(user)
                                );
                                Singleton<ErrorTrackingManager>.Instance.SetUser(user);
                                SingIn(credential);
                            },
                            credential
                        );
                    }
                    break;
            }
        }

        private void StartAntiAddictionTimer(int time)
        {
            var symbol = "fangchenmiTtl";
            // The timer instance is looked up by the "fangchenmiTtl" key and given the TTL as a
            // float number of seconds.
            var countdownTimer = CountdownTimer.GetInstance(key: symbol, timeInSeconds: (float)time);
            // Subscribes under the same key, so CancelAntiAddictionTimer can remove this handler.
            countdownTimer.SubscribeOnCountdownFinished(symbol, OnCountdownFinished);
            countdownTimer.Start();
        }

        private void CancelAntiAddictionTimer()
        {
            var symbol = "fangchenmiTtl";
            var countdownTimer = CountdownTimer.GetInstance(symbol);
            // No timer exists for the key if no sign-in has started one. Cancelling only
            // unsubscribes the handler and doesn't stop the timer.
            if (countdownTimer == null) return;
            countdownTimer.UnsubscribeOnCountdown(symbol, OnCountdownFinished);
        }

        private void OnCountdownFinished()
        {
            // The alert counts down 10 seconds, and confirming it kicks the user out with
            // shouldExit false.
            Singleton<UIController>.Instance.ShowAlertView(
                title: I18n.T("common_dialog_title"),
                message: I18n.T("fangchenmi_time_dialog_text"),
                confirmText: I18n.T("acknowledge_button"),
                onConfirm: () =>
                {
                    KickOut(false);
                },
                countdownSeconds: 10
            );
        }
    }
}
