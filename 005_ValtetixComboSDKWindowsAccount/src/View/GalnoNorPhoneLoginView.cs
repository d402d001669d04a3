/*
 * Drives the phone-number login screen, which has two modes: a one-time code (CAPTCHA) and a
 * password. The captcha and password child panels validate their own fields. OnEnterGame checks
 * the mobile number and then dispatches on loginType, which the tab buttons set. Code login sends
 * a PhoneLoginCommand at once. Password login first sends a CreateCaptchaCommand, and then either
 * logs in directly or opens a captcha web view; the result of that web view comes back through
 * CaptchaResult. The view shows and hides itself when it receives a GoToViewCommand. It turns the
 * enter button off while a login is sent, and Refresh turns it back on.
 */
using _Core;
using _Combo;
using Valtetix.ComboSDK.Windows.TapTap;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Valtetix.ComboSDK.Windows.Account.Model.Net;
using Valtetix.ComboSDK.Windows.Account.Model.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Valtetix.ComboSDK.Windows.Account.View
{
    public class GalnoNorPhoneLoginView : MonoBehaviour
    {
        /// <summary>
        /// Exact length required by CheckMobile: 11 characters pass, while 10 or 12 characters get
        /// the invalid-mobile toast.
        /// </summary>
        const int MOBILE_LENGTH = 11;
        public Button closeBtn;
        public Button enterGameBtn;
        public Button backBtn;
        public Button taptapLoginBtn;
        public Button clearBtn;
        public Button captchaBtn;
        public Button passwordBtn;
        public Toggle privacyToggle;
        public Text enterGameText;
        public HyperlinkText privacyText;
        public Text loginNumberText;
        public Text loginText;
        public Text captchaBtnText;
        public Text passwordBtnText;
        public Text phoneNumberPlaceHolder;
        public Text passwordPlaceHolder;
        public Text otherLoginText;
        public InputField phoneNumber;
        public Color normalColor;
        public Color selectedColor;
        /// <summary>
        /// Selects the branch in OnEnterGame; the tab handlers set it, and Clear resets it to
        /// CAPTCHA through OnOpenCaptchaPanel.
        /// </summary>
        private GalnoNorPhoneLoginViewType loginType = GalnoNorPhoneLoginViewType.CAPTCHA;
        public GalnoNorCaptchaLoginView galnoNorCaptchaPanelView;
        public GalnoNorPasswordLoginView galnoNorPasswordPanelView;
        public GameObject otherLoginTypePanel;
        public GameObject logoImage;

        public GameObject privacy;
        public GameObject captchaPanel;
        public GameObject passwordPanel;
        public GameObject toggleLoginBtnPanel;
        public Image mask;
        private void Awake()
        {
            // Registers with EventSystem; the BindEvent-marked methods below are the handlers for
            // the commands this view receives.
            EventSystem.Register(this);
            this.enterGameText.text = I18n.T("login_submit_button");
            this.phoneNumberPlaceHolder.text = I18n.T("login_or_register_mobile_placeholder");
            this.loginText.text = I18n.T("login_title");
            this.captchaBtnText.text = I18n.T("login_otp_tab");
            this.passwordBtnText.text = I18n.T("login_password_tab");
            this.passwordPlaceHolder.text = I18n.T("password_placeholder");
            this.otherLoginText.text = I18n.T("login_other_methods_text");
            // The view starts hidden until a GoToViewCommand for PHONE calls Show.
            gameObject.SetActive(false);
            // The other-login panel appears only when the "taptap" module is configured and TapTap
            // login is not disabled.
            if (IsContainsOtherModules() && !GlobalParameters.Instance.TaptapDisableTapLogin)
            {
                otherLoginTypePanel.gameObject.SetActive(true);
            }

            if (GlobalParameters.Instance.GalnoNorHideLogo)
            {
                logoImage.gameObject.SetActive(false);
                loginText.gameObject.SetActive(true);
            }

            // When password login is disabled, hiding the tab buttons leaves the view in
            // code-login mode, because Clear always reopens the captcha panel.
            if (GlobalParameters.Instance.GalnoNorDisablePasswordLogin)
            {
                this.toggleLoginBtnPanel.gameObject.SetActive(false);
            }
        }
        void Start()
        {
            this.closeBtn.onClick.AddListener(this.OnClose);
            this.enterGameBtn.onClick.AddListener(this.OnEnterGame);
            this.backBtn.onClick.AddListener(this.OnBack);
            this.captchaBtn.onClick.AddListener(this.OnOpenCaptchaPanel);
            this.passwordBtn.onClick.AddListener(this.OnOpenPasswordPanel);
            this.clearBtn.onClick.AddListener(this.OnClearPhoneNum);
            this.taptapLoginBtn.onClick.AddListener(this.TapTapLogin);
            this.phoneNumber.onValueChanged.AddListener(this.OnPhoneFieldChanged);
        }
        void OnDestroy()
        {
            this.enterGameBtn.onClick.RemoveListener(this.OnEnterGame);
            this.closeBtn.onClick.RemoveListener(this.OnClose);
            this.backBtn.onClick.RemoveListener(this.OnBack);
            this.captchaBtn.onClick.RemoveListener(this.OnOpenCaptchaPanel);
            this.passwordBtn.onClick.RemoveListener(this.OnOpenPasswordPanel);
            this.clearBtn.onClick.RemoveListener(this.OnClearPhoneNum);
            this.taptapLoginBtn.onClick.RemoveListener(this.TapTapLogin);
            this.phoneNumber.onValueChanged.RemoveListener(this.OnPhoneFieldChanged);
            EventSystem.UnRegister(this);
        }
        [EventSystem.BindEvent]
        private void OnGoToView(GoToViewCommand action)
        {
            // Every other view type hides this one, so a single GoToViewCommand both switches away
            // from this view and brings in the target view.
            if (action.viewType != GalnoNorViewType.PHONE)
            {
                Hide();
                return;
            }

            Show();
        }

        [EventSystem.BindEvent]
        public void Refresh(RefreshViewCommand action = null)
        {
            // Re-enables the enter button that the login paths turn off before sending a command.
            this.enterGameBtn.interactable = true;
        }

        private void OnPhoneFieldChanged(string newValue)
        {
            // Shows the clear button on every change, even when the new value is empty.
            this.clearBtn.gameObject.SetActive(true);
        }

        public void OnOpenCaptchaPanel()
        {
            this.loginNumberText.text = I18n.T("login_or_register_mobile_placeholder");
            this.captchaPanel.SetActive(true);
            this.captchaBtn.GetComponentInChildren<Text>().color = this.selectedColor;
            this.passwordPanel.SetActive(false);
            this.passwordBtn.GetComponentInChildren<Text>().color = this.normalColor;
            this.loginType = GalnoNorPhoneLoginViewType.CAPTCHA;
        }
        public void OnOpenPasswordPanel()
        {
            // Password mode uses a different number label from code mode, and loginType moves to
            // PASSWORD so OnEnterGame takes the password branch.
            this.loginNumberText.text = I18n.T("mobile_placeholder");
            this.captchaBtn.GetComponentInChildren<Text>().color = this.normalColor;
            this.passwordPanel.SetActive(true);
            this.passwordBtn.GetComponentInChildren<Text>().color = this.selectedColor;
            this.loginType = GalnoNorPhoneLoginViewType.PASSWORD;
        }
        public void OnEnterGame()
        {
            // The mobile number is checked through the captcha panel's CheckMobile in both modes.
            if (!this.galnoNorCaptchaPanelView.CheckMobile())
            {
                return;
            }
            switch (this.loginType)
            {
                case GalnoNorPhoneLoginViewType.CAPTCHA:
                    this.CapChaLogin();
                    break;
                case GalnoNorPhoneLoginViewType.PASSWORD:
                    this.LoginWithPassword();
                    break;
            }
        }
        public void CapChaLogin()
        {
            // An empty otpAction means no code has been requested yet, so there is nothing to
            // verify against.
            if (string.IsNullOrEmpty(this.galnoNorCaptchaPanelView.vo.otpAction))
            {
                UIController.Instance.ShowToast(I18n.T("otp_not_sent_toast"), 3f);
                return;
            }

            if (!this.galnoNorCaptchaPanelView.CheckCaptcha())
            {
                return;
            }
            if (!this.privacyToggle.isOn)
            {
                UIController.Instance.ShowToast(I18n.T("agreements_required_toast"), 3f);
                return;
            }
            // Disabled before the command is sent, to block repeat submits until Refresh turns the
            // button back on.
            this.enterGameBtn.interactable = false;
            EventSystem.Invoke(new PhoneLoginCommand
            {
                mobile = this.phoneNumber.text,
                otp = this.galnoNorCaptchaPanelView.captcha.text,
                action = this.galnoNorCaptchaPanelView.vo.otpAction
            });
        }
        /// <summary>
        /// Checks the password and the agreement toggle, then asks for a captcha with the
        /// "login-with-password" action. The server reply decides whether a web challenge comes
        /// before the PasswordLoginCommand.
        /// </summary>
        public void LoginWithPassword()
        {
            if (!this.galnoNorPasswordPanelView.CheckPassword())
            {
                return;
            }
            if (!this.privacyToggle.isOn)
            {
                UIController.Instance.ShowToast(I18n.T("agreements_required_toast"), 3f);
                return;
            }
            EventSystem.Invoke(new CreateCaptchaCommand
            {
                account = this.phoneNumber.text,
                action = GalnoNorPhoneLoginViewTypeCode.ConvertToModule(GalnoNorPhoneLoginViewType.PASSWORD),
                OnSuccess = (resp) =>
                {
                    // An empty captchaId stops the login with a toast, and the enter button stays
                    // enabled.
                    if (resp.captchaId == "")
                    {
                        UIController.Instance.ShowToast(I18n.T("create_captcha_id_null_toast"), 3f);
                        return;
                    }

                    // A challenge is needed only when both provider and config are present. In
                    // that case PasswordLoginCommand is sent later, from CaptchaResult, once the
                    // web view reports back.
                    if (!string.IsNullOrEmpty(resp.captchaProvider) && !string.IsNullOrEmpty(resp.captchaConfig))
                    {
                        var args = new Dictionary<string, string>
                        {
                            { "captcha_id", resp.captchaId },
                            { "captcha_provider", resp.captchaProvider },
                            { "captcha_config", resp.captchaConfig }
                        };
                        // Each value is URL-encoded and the pairs are joined with "&". For
                        // example, the final URL has the form
                        // GalnoNorCaptchaUrl?captcha_id=…&captcha_provider=…&captcha_config=…&lang=…,
                        // and a space in a value becomes "+".
                        var queryString = string.Join("&", args.Select(kv => $"{kv.Key}={WebUtility.UrlEncode(kv.Value)}"));
                        var queryString2 = string.Join("&", new Dictionary<string, string>
                        {
                            { "lang", I18n.GetLanguageCode() }
                        }.Select(kv => $"{kv.Key}={WebUtility.UrlEncode(kv.Value)}"));
                        var url = GlobalParameters.Instance.GalnoNorCaptchaUrl + "?" + queryString + "&" + queryString2;
                        UIController.Instance.ShowWebViewV2(url, WebViewType.PasswordCreateCaptcha, 100, 100, false, 0.6, true);
                    }
                    else
                    {
                        // With no challenge, the login goes ahead at once, using the issued
                        // captchaId and no captchaResult.
                        this.enterGameBtn.interactable = false;
                        EventSystem.Invoke(new PasswordLoginCommand
                        {
                            username = this.phoneNumber.text,
                            password = this.galnoNorPasswordPanelView.password.text,
                            encrypted = false,
                            captchaId = resp.captchaId
                        });
                    }
                },
                OnFail = () =>
                {
                    // On failure only the loading indicator is hidden; no toast is shown here.
                    UIController.Instance.HideLoading();
                }
            });
        }

        [EventSystem.BindEvent]
        public void CaptchaResult(ReceiveCaptchaResult result)
        {
            // Results from web views of other types are ignored, so only a captcha opened by
            // LoginWithPassword leads to a password login.
            if (result.webViewType != WebViewType.PasswordCreateCaptcha) return;
            this.enterGameBtn.interactable = false;
            // Reads the phone and password fields as they are now, so edits made while the
            // challenge was open are what get sent.
            EventSystem.Invoke(new PasswordLoginCommand
            {
                username = this.phoneNumber.text,
                password = this.galnoNorPasswordPanelView.password.text,
                encrypted = false,
                captchaId = result.captchaId,
                captchaResult = result.captchaResult,
            });

        }

        public void OnClose()
        {
            EventSystem.Invoke(new CloseWindowCommand
            {
                userCancel = true
            });
        }
        public void Show()
        {
            // Darkens the background mask to 30% opaque black.
            this.mask.color = new Color(0, 0, 0, 0.3f);
            // Clear runs before the hideEula branch, so a hidden agreement still ends with the
            // toggle on even though Clear turns it off.
            this.Clear();
            if (Config.hideEula)
            {
                this.privacy.gameObject.SetActive(false);
                this.privacyToggle.isOn = true;
            }
            // The back button, which goes to the TOKEN view, appears only when user history holds
            // at least one user.
            this.backBtn.gameObject.SetActive(UserHistoryManager.Instance.GetUsers().Count != 0);
            this.Refresh(null);
            gameObject.SetActive(true);
            // Placeholders "0" and "2" receive the agreement and policy URLs, and "1" and "3"
            // receive their display texts. The same URLs are the keys for the click actions set
            // below.
            this.privacyText.text = I18n.T("login_agreements_default_text",
                new Dictionary<string, object>()
                {
                    { "0", Config.userAgreement },
                    { "1", I18n.T("login_user_agreements_text") },
                    { "2", Config.privacyPolicy },
                    { "3", I18n.T("login_privacy_policy_text") }
                });

            StartCoroutine(SetHyperlinkActionsDelayed());
        }

        private System.Collections.IEnumerator SetHyperlinkActionsDelayed()
        {
            // Waits one frame after the text is set before attaching the link handlers.
            yield return null;

            this.privacyText.SetHyperlinkClickActions(new Dictionary<string, System.Action<string>>
            {
                { Config.userAgreement, link => UIController.Instance.ShowWebView(link, true, null) },
                { Config.privacyPolicy, link => UIController.Instance.ShowWebView(link, true, null) },
            });
        }
        /// <summary>
        /// Resets the inputs, stops the captcha countdown, turns the agreement toggle off and
        /// returns to code mode, so each Show starts fresh.
        /// </summary>
        private void Clear()
        {
            this.galnoNorCaptchaPanelView.UpdateCountdown(false);
            this.phoneNumber.text = "";
            this.galnoNorCaptchaPanelView.captcha.text = "";
            this.galnoNorPasswordPanelView.password.text = "";
            this.privacyToggle.isOn = false;
            this.OnOpenCaptchaPanel();
        }
        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void OnBack()
        {
            EventSystem.Invoke(new GoToViewCommand
            {
                viewType = GalnoNorViewType.TOKEN
            });
        }

        public void OnClearPhoneNum()
        {
            // Setting the text fires OnPhoneFieldChanged, which shows the clear button, so hiding
            // it must come after this line.
            this.phoneNumber.text = "";
            this.clearBtn.gameObject.SetActive(false);
        }

        /// <summary>
        /// Same two checks as the captcha panel's CheckMobile: it must not be empty and must have
        /// exactly MOBILE_LENGTH characters. It shows a toast and returns false on failure.
        /// </summary>
        public bool CheckMobile()
        {
            if (string.IsNullOrEmpty(this.phoneNumber.text))
            {
                UIController.Instance.ShowToast(I18n.T("mobile_required_toast"), 3f);
                return false;
            }

            if (this.phoneNumber.text.Length != MOBILE_LENGTH)
            {
                UIController.Instance.ShowToast(I18n.T("mobile_invalid_toast"), 3f);
                return false;
            }

            return true;
        }
        public void TapTapLogin()
        {
            if (!this.privacyToggle.isOn)
            {
                UIController.Instance.ShowToast(I18n.T("agreements_required_toast"), 3f);
                return;
            }
            // The agreement toggle must be on. This view hides itself right after starting the
            // TapTap login.
            TapTap.TapTap.Instance.Login();
            Hide();
        }

        private bool IsContainsOtherModules()
        {
            if (Configuration.Instance.Modules.Contains("taptap"))
            {
                return true;
            }

            return false;
        }
    }

    public static class GalnoNorPhoneLoginViewTypeCode
    {
        /// <summary>
        /// Maps a login mode to the action string sent with CreateCaptchaCommand. Any other value
        /// falls back to the one-time-code action.
        /// </summary>
        public static string ConvertToModule(GalnoNorPhoneLoginViewType type)
        {
            switch (type)
            {
                case GalnoNorPhoneLoginViewType.CAPTCHA:
                    return "create-login-otp";
                case GalnoNorPhoneLoginViewType.PASSWORD:
                    return "login-with-password";
                default:
                    return "create-login-otp";
            }
        }
    }
}
