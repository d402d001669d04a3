/*
 * Connects the account window's commands to the remote account client and turns each reply into
 * the next step. Most request handlers follow one pattern: show the loading overlay, call
 * AccountClient, and hide the overlay in the callbacks. On success they check for an account being
 * deleted, record the login through GalnoNorManager, then either go to a real-name view or close
 * the window with userCancel false. Failures usually send RefreshViewCommand, which enables the
 * token view's enter button again. OnCreate picks the first view once the window's Start fires,
 * which needs OnRegister to have subscribed it.
 */
using _Combo;
using _Core;
using Valtetix.ComboSDK.Windows.Account.Model.Net;
using Valtetix.ComboSDK.Windows.Account.Model.VO;
using Valtetix.ComboSDK.Windows.Account.Net.v1;
using _Combo.Events;
using Valtetix.ComboSDK.Windows.TapTap;
using UnityEngine;

namespace Valtetix.ComboSDK.Windows.Account.View
{
    // PureMVC 的代码风格
    public class GalnoNorViewMediator : Mediator
    {
        /// <summary>
        /// Registers for bound commands as soon as it is constructed; OnRemove undoes this.
        /// </summary>
        public GalnoNorViewMediator(object viewComponent) : base(viewComponent)
        {
            EventSystem.Register(this);
        }

        /// <summary>
        /// Null if the view component is not a GalnoNorView.
        /// </summary>
        public GalnoNorView accountView => ViewComponent as GalnoNorView;

        public override void OnRegister()
        {
            // GalnoNorView raises OnCreate from Start, so the first-view choice waits until the
            // window is live.
            accountView.OnCreate += OnCreate;
            
            Log.I("GalnoNorViewMediator.OnRegister");
        }

        /// <summary>
        /// Chooses the first screen in priority order: GalnoNor auto-login, then TapTap auto-login,
        /// then the phone view when no history is stored, otherwise the token view. For example,
        /// with both auto-logins off and two saved accounts, the TOKEN view opens.
        /// </summary>
        public void OnCreate()
        {
            var records = Singleton<UserHistoryManager>.Instance.GetUserHistories();

            if (GalnoNorManager.GetInstance().GetAutoLoginEnabled())
            {
                AutoLogin();
                return;
            }
            
            if (TapTapManager.GetInstance().GetAutoLoginEnabled())
            {
                // TapTap login runs through its own manager, and the window is still shown with
                // ShowLoginViewCommand, which GalnoNorView handles by activating itself.
                TapTapManager.GetInstance().AutoLogin();
                Event<ShowLoginViewCommand>.Invoke();
                return;
            }

            if (records.Count == 0)
            {
                Event<GoToViewCommand>.Invoke(new GoToViewCommand()
                {
                    viewType = GalnoNorViewType.PHONE
                });
                return;
            }

            Event<GoToViewCommand>.Invoke(new GoToViewCommand()
            {
                viewType = GalnoNorViewType.TOKEN
            });
        }

        public override void OnRemove()
        {
            accountView.OnCreate -= OnCreate;
            EventSystem.UnRegister(this);

            Log.I("GalnoNorViewMediator.OnRemove");
        }

        /// <summary>
        /// Sends the stored user's id and token as a TokenLoginCommand, which VerifyLoginToken in
        /// this class handles like a manual token login.
        /// </summary>
        public void AutoLogin()
        {
            var user = GalnoNorManager.GetInstance().GetAutoLoginUser();
            Event<TokenLoginCommand>.Invoke(new TokenLoginCommand()
            {
                userId = user.userId,
                token = user.token
            });
        }

        // 远程请求相关的回调 下发命令
        [EventSystem.BindEvent]
        public void CreateCaptcha(CreateCaptchaCommand action)
        {
            Log.I("GalnoNorViewMediator.CreateCaptchaCommand");
            Singleton<UIController>.Instance.ShowLoading(0.5f);
            // On success the response data goes to the command's own callback; on failure its
            // OnFail runs with no error detail.
            AccountClient.CreateCaptcha(
                account: action.account,
                action: action.action,
                (AccountResponse<CreateCaptchaResponse> resp) => { action.OnSuccess(resp.Data); },
                () => { action.OnFail(); });
        }

        [EventSystem.BindEvent]
        public void CreateLoginOTP(CreateLoginOTPCommand action)
        {
            Log.I("GalnoNorViewMediator.CreateLoginOTP");
            Singleton<UIController>.Instance.ShowLoading(0f);
            AccountClient.CreateLoginOTP(
                mobile: action.mobile,
                captchaId: action.captchaId,
                (AccountResponse<CreateLoginOTPResponse> resp) =>
                {
                    // Confirms the SMS was sent, then passes the action returned by the server to
                    // the command's callback.
                    Singleton<UIController>.Instance.ShowToast(I18n.T("otp_sent_sms_toast"), 3);
                    action.OnSuccess(resp.Data.action);
                },
                () => { action.OnFail(); },
                action.captchaResult);
        }
        
        [EventSystem.BindEvent]
        public void DeleteUserHistory(DeleteUserHistoryCommand action)
        {
            Log.I("GalnoNorViewMediator.DeleteUserHistory");
            GalnoNorManager.GetInstance().Logout(action.userId);
            var records = Singleton<UserHistoryManager>.Instance.GetUserHistories();
            if (records.Count == 0)
            {
                Event<GoToViewCommand>.Invoke(new GoToViewCommand()
                {
                    viewType = GalnoNorViewType.PHONE
                });
            }
            else
            {
                Event<GoToViewCommand>.Invoke(new GoToViewCommand()
                {
                    viewType = GalnoNorViewType.TOKEN
                });
            }

            Singleton<UserHistoryManager>.Instance.SetUserHistories(records);
        }

        /// <summary>
        /// Completes a phone-plus-OTP login. A reply with an empty token and status "deleting"
        /// means the account is being deleted, so the window closes and the deletion dialog opens
        /// instead of a login being recorded.
        /// </summary>
        [EventSystem.BindEvent]
        public void LoginWithOTP(PhoneLoginCommand action)
        {
            Singleton<UIController>.Instance.ShowLoading(0.3f);
            AccountClient.LoginWithOTP(
                new LoginWithOTPRequest()
                {
                    mobile = action.mobile,
                    otp = action.otp,
                    action = action.action
                },
                (AccountResponse<LoginWithOTPResponse> resp) =>
                {
                    Singleton<UIController>.Instance.HideLoading();
                    if (string.IsNullOrEmpty(resp.Data.user.token) && resp.Data.user.status == "deleting")
                    {
                        DeteleAccountDialog();
                        return;
                    }
                    // The login is recorded before branching, so a user sent on to real-name
                    // verification is already logged in with realNameRequired set.
                    GalnoNorManager.GetInstance().Login(new User()
                    {
                        userId = resp.Data.user.userId,
                        token = resp.Data.user.token,
                        mobile = resp.Data.user.mobile,
                    }, resp.Data.realNameRequired);
                    if (resp.Data.realNameRequired)
                    {
                        // The real-name view receives the id and token so that its RealNameCommand
                        // can call AuthRealName for the same user.
                        Event<GoToViewCommand>.Invoke(new GoToViewCommand()
                        {
                            viewType = GalnoNorViewType.REALNAME,
                            vo = new RealNameVO()
                            {
                                userId = resp.Data.user.userId,
                                token = resp.Data.user.token
                            }
                        });
                        return;
                    }

                    // userCancel false marks a finished login, so LoginCancel raises no cancel
                    // event while GalnoNorView still destroys the window.
                    Event<CloseWindowCommand>.Invoke(new CloseWindowCommand()
                    {
                        userCancel = false
                    });
                }, 
                () =>
                {
                    // Failure hides the overlay and refreshes, which lets the token view enable
                    // its enter button again.
                    Singleton<UIController>.Instance.HideLoading();
                    Event<RefreshViewCommand>.Invoke();
                });
        }

        /// <summary>
        /// Password login adds a device-grant step. When the server asks for it, the user goes to
        /// the GRANT view with the mobile and grant ticket, and no login is recorded yet.
        /// </summary>
        [EventSystem.BindEvent]
        public void LoginWithPassword(PasswordLoginCommand action)
        {
            Singleton<UIController>.Instance.ShowLoading(0.3f);
            AccountClient.LoginWithPassword(
                new LoginWithPasswordRequest()
                {
                    username = action.username,
                    password = action.password,
                    encrypted = action.encrypted,
                    captchaId = action.captchaId,
                    captchaResult = action.captchaResult
                },
                (AccountResponse<LoginWithPasswordResponse> resp) =>
                {
                    Singleton<UIController>.Instance.HideLoading();
                    if (string.IsNullOrEmpty(resp.Data.user.token) && resp.Data.user.status == "deleting")
                    {
                        DeteleAccountDialog();
                        return;
                    }

                    if (resp.Data.deviceGrantRequired)
                    {
                        Event<GoToViewCommand>.Invoke(new GoToViewCommand()
                        {
                            viewType = GalnoNorViewType.GRANT,
                            vo = new PasswordLoginVO()
                            {
                                mobile = resp.Data.user.mobile,
                                deviceGrantTicket = resp.Data.deviceGrantTicket
                            }
                        });
                        return;
                    }

                    // Reached only when no device grant is needed, so deviceGrantRequired is false
                    // in this call.
                    GalnoNorManager.GetInstance().PasswordLogin(
                        new User()
                        {
                            userId = resp.Data.user.userId,
                            token = resp.Data.user.token,
                            mobile = resp.Data.user.mobile,
                        },
                        resp.Data.deviceGrantRequired,
                        resp.Data.realNameRequired);
                    
                    // The real-name branch comes after PasswordLogin, matching the OTP flow: the
                    // user is recorded first, then sent to verification.
                    if (resp.Data.realNameRequired)
                    {
                        Event<GoToViewCommand>.Invoke(new GoToViewCommand()
                        {
                            viewType = GalnoNorViewType.REALNAME,
                            vo = new RealNameVO()
                            {
                                userId = resp.Data.user.userId,
                                token = resp.Data.user.token
                            }
                        });
                        return;
                    }

                    // 如果无需设备授权也不需要实名认证，直接关闭账号视图
                    if (!resp.Data.deviceGrantRequired && !resp.Data.realNameRequired)
                    {
                        Event<CloseWindowCommand>.Invoke(new CloseWindowCommand()
                        {
                            userCancel = false
                        });
                        return;
                    }
                }, () =>
                {
                    Singleton<UIController>.Instance.HideLoading();
                    Event<RefreshViewCommand>.Invoke();
                });
        }


        /// <summary>
        /// Requests an SMS code for a device-grant ticket and passes the mobile returned by the
        /// server to the caller.
        /// </summary>
        [EventSystem.BindEvent]
        public void CreateDeviceGrantOTP(CreateDeviceGrantOTPCommand action)
        {
            Singleton<UIController>.Instance.ShowLoading(0f);
            Log.I("GalnoNorViewMediator.CreateDeviceGrantOTP");
            AccountClient.CreateDeviceGrantOTP(
                new CreateDeviceGrantOTPRequest()
                {
                    ticket = action.ticket
                },
                (AccountResponse<CreateDeviceGrantOTPResponse> resp) =>
                {
                    Singleton<UIController>.Instance.ShowToast(I18n.T("otp_sent_sms_toast"), 3);
                    action.OnSuccess(resp.Data.mobile);
                }, (ErrorResponse error) =>
                {
                    action.OnFail();
                    // When the failure callback carries no error, only OnFail runs. An
                    // invalid_ticket error also refreshes the view and sends the user back to the
                    // phone view to start again.
                    if (error != null && error.error == "invalid_ticket")
                    {
                        Event<RefreshViewCommand>.Invoke();
                        Event<GoToViewCommand>.Invoke(new GoToViewCommand()
                        {
                            viewType = GalnoNorViewType.PHONE
                        });
                    }
                });
        }

        [EventSystem.BindEvent]
        public void GrantDeviceWithOTP(GrantDeviceWithOTPCommand action)
        {
            Singleton<UIController>.Instance.ShowLoading(0.3f);
            AccountClient.GrantDeviceWithOTP(
                new GrantDeviceWithOTPRequest()
                {
                    ticket = action.ticket,
                    otp = action.otp
                },
                (AccountResponse<GrantDeviceWithOTPResponse> resp) =>
                {
                    Singleton<UIController>.Instance.HideLoading();
                    // A granted device becomes a TokenLoginCommand with the returned credentials,
                    // so it finishes through VerifyLoginToken like any token login.
                    if (resp.IsSuccess)
                    {
                        Event<TokenLoginCommand>.Invoke(new TokenLoginCommand()
                        {
                            userId = resp.Data.userId,
                            token = resp.Data.token
                        });
                    }
                }, (ErrorResponse error) =>
                {
                    Singleton<UIController>.Instance.HideLoading();
                    // Here OnFail is not called; errors other than invalid_ticket only hide the
                    // overlay.
                    if (error != null && error.error == "invalid_ticket")
                    {
                        Event<RefreshViewCommand>.Invoke();
                        Event<GoToViewCommand>.Invoke(new GoToViewCommand()
                        {
                            viewType = GalnoNorViewType.PHONE
                        });
                    }
                });
        }
        
        /// <summary>
        /// Checks a stored id and token with the server. Success follows the same deleting check,
        /// login record and real-name branch as OTP login.
        /// </summary>
        [EventSystem.BindEvent]
        public void VerifyLoginToken(TokenLoginCommand action)
        {
            Singleton<UIController>.Instance.ShowLoading(0.3f);
            AccountClient.VerifyLoginToken(
                new VerifyLoginTokenRequest()
                {
                    userId = action.userId, token = action.token,
                },
                (AccountResponse<VerifyLoginTokenResponse> resp) =>
                {
                    Singleton<UIController>.Instance.HideLoading();
                    if (string.IsNullOrEmpty(resp.Data.user.token) && resp.Data.user.status == "deleting")
                    {
                        DeteleAccountDialog();
                        return;
                    }
                    GalnoNorManager.GetInstance().Login(new User()
                    {
                        userId = resp.Data.user.userId,
                        token = resp.Data.user.token,
                        mobile = resp.Data.user.mobile,
                    }, resp.Data.realNameRequired);
                    
                    if (resp.Data.realNameRequired)
                    {
                        Event<GoToViewCommand>.Invoke(new GoToViewCommand()
                        {
                            viewType = GalnoNorViewType.REALNAME,
                            vo = new RealNameVO()
                            {
                                userId = resp.Data.user.userId,
                                token = resp.Data.user.token
                            }
                        });
                        return;
                    }

                    Event<CloseWindowCommand>.Invoke(new CloseWindowCommand()
                    {
                        userCancel = false
                    });
                }, 
                (ErrorResponse error, string userId) =>
                {
                    Singleton<UIController>.Instance.HideLoading();
                    // invalid_token means the saved credential was rejected. Its history entry is
                    // removed with DeleteUserHistoryCommand, and auto-login is turned off so
                    // OnCreate will not retry it. The phone view is requested last, after the
                    // navigation done by DeleteUserHistory. Any other error only refreshes the
                    // view, so the user can try again.
                    if (error != null && error.error == "invalid_token")
                    {
                        Event<DeleteUserHistoryCommand>.Invoke(new DeleteUserHistoryCommand()
                        {
                            userId = userId
                        });
                        GalnoNorManager.GetInstance().SetAutoLoginEnabled(false);
                        Event<RefreshViewCommand>.Invoke();
                        Event<GoToViewCommand>.Invoke(new GoToViewCommand()
                        {
                            viewType = GalnoNorViewType.PHONE
                        });
                    }
                    else
                    {
                        Event<RefreshViewCommand>.Invoke();
                    }
                });
        }

        /// <summary>
        /// Closes the window as a non-cancel close, then offers two ways out. Switching account
        /// logs out and starts a new login. The website button opens the configured URL in a web
        /// view and starts a new login from that view's callback.
        /// </summary>
        private void DeteleAccountDialog()
        {
            Event<CloseWindowCommand>.Invoke(new CloseWindowCommand()
            {
                userCancel = false
            });
            Singleton<UIController>.Instance.ShowAlertView(
                title: I18n.T("login_account_deleting_dialog_title"), 
                message: I18n.T("login_account_deleting_dialog_text"), 
                cancelText: I18n.T("switch_account_button"), 
                confirmText: I18n.T("open_galnonor_website_button"),
                style: AlertViewStyle.OK_CANCEL,
                onCancel:() =>
                {
                    Singleton<GalnoNor>.Instance.Logout();
                    Singleton<GalnoNor>.Instance.Login();
                },
                onConfirm:() =>
                {
                    Singleton<UIController>.Instance.ShowWebView(
                        Singleton<GlobalParameters>.Instance.GalnoNorWebsiteUrl,
                        true,
                        ()=>
                        {
                            Singleton<GalnoNor>.Instance.Login();
                        });
                });
        }

        /// <summary>
        /// After real-name verification the login is recorded with realNameRequired false and the
        /// window closes; a deleting account is caught first, as in the other login replies.
        /// </summary>
        [EventSystem.BindEvent]
        public void AuthRealName(RealNameCommand action)
        {
            Singleton<UIController>.Instance.ShowLoading(0.3f);
            AccountClient.AuthRealName(
                new AuthRealNameRequest()
                {
                    userId = action.userId,
                    token = action.token,
                    realName = action.realName,
                    identityCard = action.identityCard,
                    encrypted = action.encrypted
                },
                (AccountResponse<AuthRealNameResponse> data) =>
                {
                    Singleton<UIController>.Instance.HideLoading();
                    if (string.IsNullOrEmpty(data.Data.user.token) && data.Data.user.status == "deleting")
                    {
                        DeteleAccountDialog();
                        return;
                    }
                    GalnoNorManager.GetInstance().Login(new User()
                    {
                        userId = data.Data.user.userId,
                        token = data.Data.user.token,
                        mobile = data.Data.user.mobile,
                    }, false);
                    Event<CloseWindowCommand>.Invoke(new CloseWindowCommand()
                    {
                        userCancel = false
                    });
                }, () =>
                {
                    Singleton<UIController>.Instance.HideLoading();
                    Event<RefreshViewCommand>.Invoke();
                });
        }

        /// <summary>
        /// Works like the RealNameCommand overload, but passes linkCredential to Login so that the
        /// identity being linked goes along with the login.
        /// </summary>
        [EventSystem.BindEvent]
        public void AuthRealName(LinkRealNameCommand action)
        {
            Singleton<UIController>.Instance.ShowLoading(0.3f);
            AccountClient.AuthRealName(
                new AuthRealNameRequest()
                {
                    userId = action.userId,
                    token = action.token,
                    realName = action.realName,
                    identityCard = action.identityCard,
                    encrypted = action.encrypted
                },
                (AccountResponse<AuthRealNameResponse> data) =>
                {
                    Singleton<UIController>.Instance.HideLoading();
                    if (string.IsNullOrEmpty(data.Data.user.token) && data.Data.user.status == "deleting")
                    {
                        DeteleAccountDialog();
                        return;
                    }
                    GalnoNorManager.GetInstance().Login(new User()
                    {
                        userId = data.Data.user.userId,
                        token = data.Data.user.token,
                        mobile = data.Data.user.mobile,
                    }, false, action.linkCredential);
                    Event<CloseWindowCommand>.Invoke(new CloseWindowCommand()
                    {
                        userCancel = false
                    });
                }, () =>
                {
                    Singleton<UIController>.Instance.HideLoading();
                    Event<RefreshViewCommand>.Invoke();
                });
        }

        /// <summary>
        /// Only a user-initiated close raises LoginCancelEvent; every close this class sends itself
        /// passes userCancel false.
        /// </summary>
        [EventSystem.BindEvent]
        public void LoginCancel(CloseWindowCommand action)
        {
            if (!action.userCancel)
            {
                return;
            }
            
            Event<LoginCancelEvent>.Invoke();
        }
        
        /// <summary>
        /// Calls the OTP login endpoint with the credential to link as an extra argument, and
        /// passes the same credential to Login.
        /// </summary>
        [EventSystem.BindEvent]
        public void LinkIdentity(LinkIdentityCommand action)
        {
            Singleton<UIController>.Instance.ShowLoading(0.3f);
            AccountClient.LoginWithOTP(
                new LoginWithOTPRequest()
                {
                    mobile = action.mobile,
                    otp = action.otp,
                    action = action.action
                },
                (AccountResponse<LoginWithOTPResponse> resp) =>
                {
                    Singleton<UIController>.Instance.HideLoading();
                    if (string.IsNullOrEmpty(resp.Data.user.token) && resp.Data.user.status == "deleting")
                    {
                        DeteleAccountDialog();
                        return;
                    }
                    GalnoNorManager.GetInstance().Login(new User()
                    {
                        userId = resp.Data.user.userId,
                        token = resp.Data.user.token,
                        mobile = resp.Data.user.mobile,
                    }, resp.Data.realNameRequired, action.credential);
                    if (resp.Data.realNameRequired)
                    {
                        // LINK_REALNAME carries the credential forward so the later
                        // LinkRealNameCommand can pass it to Login again.
                        Event<GoToViewCommand>.Invoke(new GoToViewCommand()
                        {
                            viewType = GalnoNorViewType.LINK_REALNAME,
                            vo = new LinkRealNameVO()
                            {
                                userId = resp.Data.user.userId,
                                token = resp.Data.user.token,
                                linkCredential = action.credential
                            }
                        });
                        return;
                    }

                    Event<CloseWindowCommand>.Invoke(new CloseWindowCommand()
                    {
                        userCancel = false
                    });
                }, () =>
                {
                    Singleton<UIController>.Instance.HideLoading();
                    Event<RefreshViewCommand>.Invoke();
                }, action.credential);
        }
    }
}
