/*
 * Implements the link panel, which shows and resets for a LINK GoToViewCommand and hides for any
 * other. Getting a code first checks the mobile length and sends CreateCaptchaCommand. Its result
 * either opens a web captcha page, whose answer comes back through CaptchaResult, or goes straight
 * to CreateLoginOTP. CreateLoginOTP stores the returned action in otpAction and starts a 60-second
 * countdown. Submit needs a valid mobile, a stored otpAction and a 6-character code. It then
 * disables itself and sends LinkIdentityCommand with vo as the credential. Close emits
 * LinkIdentityFailedEvent, then a user-cancel CloseWindowCommand.
 */
using _Core;
using _Combo;
using _Combo.Events;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Valtetix.ComboSDK.Windows.Account.View
{
    /// <summary>
    /// Links a third-party sign-in to an own account by mobile and one-time code; vo is the
    /// credential to link, supplied by the GoToViewCommand that opens it.
    /// </summary>
    public class GalnoNorLinkView : MonoBehaviour
    {
        public Text titleTxt;
        public Text phoneNumberPlaceHolder;
        public Text captchaPlaceHolder;
        public Text countdownTxt;
        public Text submitText;
        public InputField phoneNumber;
        public InputField captcha;
        public Button getOTPBtn;
        public Button submitBtn;
        public Button closeBtn;
        public Image mask;

        /// <summary>
        /// Only the length is checked, not the characters.
        /// </summary>
        private const int MOBILE_LENGTH = 11;
        private const int CAPTCHA_LENGTH = 6;
        /// <summary>
        /// Null until a code request succeeds, and reset by Show. Submit refuses to run without it,
        /// so no code can be submitted before one has been sent in this session of the panel.
        /// </summary>
        private string otpAction;

        //变量
        public Credential vo;

        void Awake()
        {
            // Registered before the object is deactivated below and kept until OnDestroy.
            EventSystem.Register(this);
            this.titleTxt.text = I18n.T("login_title");
            this.phoneNumberPlaceHolder.text = I18n.T("login_or_register_mobile_placeholder");
            this.captchaPlaceHolder.text = I18n.T("mobile_otp_placeholder");
            this.countdownTxt.text = I18n.T("mobile_send_otp_button");
            this.submitText.text = I18n.T("login_submit_button");
            gameObject.SetActive(false);
        }

        void OnDestroy()
        {
            this.getOTPBtn.onClick.RemoveListener(this.OnGetOTP);
            this.submitBtn.onClick.RemoveListener(this.OnSubmit);
            this.closeBtn.onClick.RemoveListener(this.OnClose);
            EventSystem.UnRegister(this);
        }

        void Start()
        {
            this.getOTPBtn.onClick.AddListener(this.OnGetOTP);
            this.submitBtn.onClick.AddListener(this.OnSubmit);
            this.closeBtn.onClick.AddListener(this.OnClose);
        }

        [EventSystem.BindEvent]
        private void OnGoToView(GoToViewCommand action)
        {
            if (action.viewType != GalnoNorViewType.LINK)
            {
                Hide();
                return;
            }

            // The cast requires a LINK command to carry a Credential.
            this.vo = (Credential)action.vo;
            Show();
        }

        public void OnGetOTP()
        {
            // Validated before any request is sent.
            if (!Check(this.phoneNumber, MOBILE_LENGTH, "mobile_required_toast", "mobile_invalid_toast"))
            {
                return;
            }
            // Re-enabled only by a failed request or by the end of the countdown.
            this.getOTPBtn.interactable = false;
            // As on the phone login view: a captcha provider means the web captcha is solved first.
            EventSystem.Invoke(new CreateCaptchaCommand
            {
                account = this.phoneNumber.text,
                action = GalnoNorPhoneLoginViewTypeCode.ConvertToModule(GalnoNorPhoneLoginViewType.CAPTCHA),
                OnSuccess = (resp) =>
                {
                    // An empty captcha id stops the flow with a toast.
                    if (resp.captchaId == "")
                    {
                        UIController.Instance.ShowToast(I18n.T("create_captcha_id_null_toast"), 3f);
                        return;
                    }
                    // The web captcha is used only when both provider and config are present.
                    // Otherwise the code is requested directly with no captcha result.
                    if (!string.IsNullOrEmpty(resp.captchaProvider) && !string.IsNullOrEmpty(resp.captchaConfig))
                    {
                        // Each value is URL-encoded, so a value such as "a b" goes out as "a+b"
                        // and pairs are joined with "&".
                        var query = string.Join("&", new Dictionary<string, string>
                        {
                            { "captcha_id", resp.captchaId },
                            { "captcha_provider", resp.captchaProvider },
                            { "captcha_config", resp.captchaConfig },
                            { "lang", I18n.GetLanguageCode() }
                        }.Select(kv => $"{kv.Key}={WebUtility.UrlEncode(kv.Value)}"));
                        // The LinkCreateCaptcha type tags the page, so its answer is matched back
                        // to this view in CaptchaResult.
                        UIController.Instance.ShowWebViewV2(GlobalParameters.Instance.GalnoNorCaptchaUrl + "?" + query, WebViewType.LinkCreateCaptcha, 100, 100, false, 0.6);
                    }
                    else
                    {
                        CreateLoginOTP(resp.captchaId, null);
                    }
                },
                OnFail = () =>
                {
                    this.getOTPBtn.interactable = true;
                    UIController.Instance.HideLoading();
                }
            });
        }

        [EventSystem.BindEvent]
        public void CaptchaResult(ReceiveCaptchaResult result)
        {
            // Answers from web views of other types are ignored here.
            if (result.webViewType != WebViewType.LinkCreateCaptcha) return;
            CreateLoginOTP(result.captchaId, result.captchaResult);
        }

        /// <summary>
        /// Shared by both captcha paths. captchaResult is null when no web captcha was shown.
        /// </summary>
        private void CreateLoginOTP(string captchaId, string captchaResult)
        {
            EventSystem.Invoke(new CreateLoginOTPCommand
            {
                mobile = this.phoneNumber.text,
                captchaId = captchaId,
                captchaResult = captchaResult,
                OnSuccess = (action) =>
                {
                    // Kept for the submit, which sends it back as the action of
                    // LinkIdentityCommand.
                    this.otpAction = action;
                    StartCoroutine(Countdown(60));
                    UIController.Instance.HideLoading();
                },
                OnFail = () =>
                {
                    this.getOTPBtn.interactable = true;
                    UIController.Instance.HideLoading();
                }
            });
        }

        public void OnSubmit()
        {
            if (!Check(this.phoneNumber, MOBILE_LENGTH, "mobile_required_toast", "mobile_invalid_toast"))
            {
                return;
            }
            // Checks run in order: mobile, then whether a code was sent, then the code itself.
            if (string.IsNullOrEmpty(this.otpAction))
            {
                UIController.Instance.ShowToast(I18n.T("otp_not_sent_toast"), 3f);
                return;
            }
            if (!Check(this.captcha, CAPTCHA_LENGTH, "otp_required_toast", "otp_invalid_toast"))
            {
                return;
            }
            // Turned back on only by a RefreshViewCommand.
            this.submitBtn.interactable = false;
            EventSystem.Invoke(new LinkIdentityCommand
            {
                mobile = this.phoneNumber.text,
                otp = this.captcha.text,
                action = this.otpAction,
                credential = vo
            });
        }

        /// <summary>
        /// Closing gives up the link, so the linked provider is signed out as well.
        /// </summary>
        public void OnClose()
        {
            // The credential that was being linked goes with the failure event.
            EventSystem.Invoke(new LinkIdentityFailedEvent
            {
                linkCredential = vo
            });
            EventSystem.Invoke(new CloseWindowCommand
            {
                userCancel = true
            });
        }

        [EventSystem.BindEvent]
        public void Refresh(RefreshViewCommand action = null)
        {
            this.submitBtn.interactable = true;
        }

        private bool Check(InputField field, int length, string requiredKey, string invalidKey)
        {
            // Yields the required key for empty text, the invalid key for a wrong length, and null
            // when valid. For example, a 10-character mobile yields mobile_invalid_toast.
            var key = string.IsNullOrEmpty(field.text) ? requiredKey : field.text.Length != length ? invalidKey : null;
            if (key != null)
            {
                UIController.Instance.ShowToast(I18n.T(key), 3f);
            }
            return key == null;
        }

        private IEnumerator Countdown(int seconds)
        {
            // With 60, the text shows "60s" down to "1s" in real-time seconds, unaffected by
            // Time.timeScale.
            for (var left = seconds; left > 0; left--)
            {
                this.countdownTxt.text = left + "s";
                yield return new WaitForSecondsRealtime(1);
            }
            this.countdownTxt.text = I18n.T("mobile_resend_otp_button");
            this.getOTPBtn.interactable = true;
        }

        public void Show()
        {
            gameObject.SetActive(true);
            this.mask.color = new Color(0, 0, 0, 0.3f);
            // Clearing otpAction and both fields makes each opening start the code flow again.
            this.otpAction = null;
            this.phoneNumber.text = "";
            this.captcha.text = "";
            // Also re-enables submit in case an earlier submit left it disabled.
            Refresh();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
