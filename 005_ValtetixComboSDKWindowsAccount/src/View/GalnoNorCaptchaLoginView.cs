/*
 * Drives the form for logging in with a mobile number and a one-time code. Pressing the get-code
 * button validates the number and the agreement toggle, then requests a captcha. The reply either
 * opens a captcha web view, whose answer returns through the CaptchaResult event, or leads
 * straight to the login-code request. A successful code request stores its action in vo and starts
 * a 60-second resend countdown, while failures re-enable the button. Awake registers the view with
 * the event system so CaptchaResult is delivered, and OnDestroy undoes that along with every
 * listener Start added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Valtetix.ComboSDK.Windows.Account.Model.Net;
using Valtetix.ComboSDK.Windows.Account.Model.VO;
using Valtetix.ComboSDK.Windows.Account.Net.v1;
using _Core;
using UnityEngine;
using UnityEngine.UI;

namespace Valtetix.ComboSDK.Windows.Account.View
{
    public class GalnoNorCaptchaLoginView : MonoBehaviour
    {
        public Button getOTPBtn;
        public Button clearBtn;
        public Text countdownTxt;
        public InputField phoneNumber;
        public InputField captcha;
        public Text captchaPlaceHolder;
        public Toggle privacyToggle;

        /// <summary>
        /// Handle of the running countdown, kept so UpdateCountdown(false) can stop it; null when
        /// none is running.
        /// </summary>
        private Coroutine countdownCoroutine;

        private const int MOBILE_LENGTH = 11;

        private const int CAPTCHA_LENGTH = 6;

        public PhoneLoginVO vo = new();

        void Awake()
        {
            captchaPlaceHolder.text = _Core.I18n.T("mobile_otp_placeholder");
            countdownTxt.text = _Core.I18n.T("mobile_send_otp_button");
            _Core.EventSystem.Register(this);
        }
        void Start()
        {
            getOTPBtn.onClick.AddListener(OnGetOTP);
            captcha.onValueChanged.AddListener(OnInputFieldValueChanged);
            clearBtn.onClick.AddListener(ClearCaptcha);
            clearBtn.gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            getOTPBtn.onClick.RemoveListener(OnGetOTP);
            captcha.onValueChanged.RemoveListener(OnInputFieldValueChanged);
            clearBtn.onClick.RemoveListener(ClearCaptcha);
            _Core.EventSystem.UnRegister(this);
        }

        /// <summary>
        /// Passing true starts a fresh 60-second countdown. Passing false stops any running
        /// countdown and restores the button with its initial send label.
        /// </summary>
        public void UpdateCountdown(bool isRun)
        {
            if (isRun)
            {
                countdownCoroutine = StartCoroutine(StartCountdown(60));
            }
            else
            {
                if (countdownCoroutine != null)
                {
                    StopCoroutine(countdownCoroutine);
                    countdownCoroutine = null;
                }
                SetGetOTPButtonState(true);
            }
        }

        /// <summary>
        /// Measures elapsed real time instead of counting ticks, so the label stays correct even
        /// when frames or the one-second waits run long. Time.timeScale does not affect it.
        /// </summary>
        private IEnumerator StartCountdown(int totalTime)
        {
            SetGetOTPButtonState(enabled: false);
            var remainingTime = totalTime;
            var startTime = Time.realtimeSinceStartup;
            var countdownDuration = remainingTime;
            while (remainingTime > 0)
            {
                var elapsedTime = Time.realtimeSinceStartup - startTime;
                // Rounds up so the label never shows 0s early. After 0.3 s of 60 it shows
                // ceil(59.7) = 60, and after 60.2 s it gets ceil(-0.2) = 0, which ends the loop.
                remainingTime = Mathf.CeilToInt(countdownDuration - elapsedTime);
                if (remainingTime <= 0)
                {
                    // Reaching zero re-enables the button with the resend label. The loop
                    // condition then fails, so the coroutine finishes after this frame.
                    SetGetOTPButtonState(enabled: true, _Core.I18n.T("mobile_resend_otp_button"));
                    yield return null;
                }
                else
                {
                    countdownTxt.text = remainingTime + "s";
                    yield return new WaitForSecondsRealtime(1);
                }
            }
        }

        /// <summary>
        /// Enabling uses the given retry text, or the initial send label when that text is null or
        /// empty, and colours the label with a fixed RGB value. Disabling turns the label black and
        /// blocks clicks.
        /// </summary>
        private void SetGetOTPButtonState(bool enabled, string retryText = "")
        {
            if (enabled)
            {
                getOTPBtn.interactable = true;
                if (string.IsNullOrEmpty(retryText))
                {
                    countdownTxt.text = _Core.I18n.T("mobile_send_otp_button");
                }
                else
                {
                    countdownTxt.text = retryText;
                }
                countdownTxt.color = new Color(0.267f, 0.361f, 0.921f);
            }
            else
            {
                countdownTxt.color = Color.black;
                getOTPBtn.interactable = false;
            }
        }

        /// <summary>
        /// Stops at the first failed check, each of which shows its own toast. The button stays
        /// disabled while the captcha request is in flight, so further clicks cannot start a second
        /// request.
        /// </summary>
        public void OnGetOTP()
        {
            if (!CheckMobile())
            {
                return;
            }

            if (!privacyToggle.isOn)
            {
                _Combo.UIController.Instance.ShowToast(_Core.I18n.T("agreements_required_toast"), 3);
                return;
            }

            getOTPBtn.interactable = false;


            _Core.Event<CreateCaptchaCommand>.Invoke(new CreateCaptchaCommand
            {
                account = phoneNumber.text,
                action = GalnoNorPhoneLoginViewTypeCode.ConvertToModule(GalnoNorPhoneLoginViewType.CAPTCHA),
                OnSuccess = (resp) =>
                {
                    getOTPBtn.interactable = true;
                    // An empty captcha id ends the flow with a toast; the button was already
                    // re-enabled just above.
                    if (resp.captchaId == "")
                    {
                        _Core.Singleton<_Combo.UIController>.Instance.ShowToast(_Core.I18n.T("create_captcha_id_null_toast"), 3);
                        return;
                    }

                    // When both provider and config are present, the captcha is shown in a web
                    // view and the code request waits for CaptchaResult. Otherwise the code is
                    // requested right away with the captcha id alone.
                    if (!string.IsNullOrEmpty(resp.captchaProvider) && !string.IsNullOrEmpty(resp.captchaConfig))
                    {
                        Dictionary<string, string> dict = new Dictionary<string, string>
                        {
                            { "captcha_id", resp.captchaId },
                            { "captcha_provider", resp.captchaProvider },
                            { "captcha_config", resp.captchaConfig }
                        };
                        // Each value is URL-encoded, and each key=value pair is joined with "&".
                        // The final URL therefore carries captcha_id, captcha_provider,
                        // captcha_config and lang as query parameters after the captcha URL and
                        // "?".
                        var query = string.Join("&", dict.Select(kv => $"{kv.Key}={WebUtility.UrlEncode(kv.Value)}"));
                        Dictionary<string, string> dictV2 = new Dictionary<string, string>
                        {
                            { "lang", _Core.I18n.GetLanguageCode() },
                        };
                        var queryV2 = string.Join("&", dictV2.Select(kv => $"{kv.Key}={WebUtility.UrlEncode(kv.Value)}"));
                        var Url = _Combo.GlobalParameters.Instance.GalnoNorCaptchaUrl + "?" + query + "&" + queryV2;
                        _Combo.UIController.Instance.ShowWebViewV2(Url, _Combo.WebViewType.OtpCreateCaptcha, 100, 100, false, 0.6);
                    }
                    else
                    {
                        _Core.Event<CreateLoginOTPCommand>.Invoke(new CreateLoginOTPCommand
                        {
                            mobile = phoneNumber.text,
                            captchaId = resp.captchaId,
                            OnSuccess = (action) =>
                            {
                                vo.otpAction = action;
                                UpdateCountdown(true);
                                _Combo.UIController.Instance.HideLoading();
                            },
                            OnFail = () =>
                            {
                                UpdateCountdown(false);
                                _Combo.UIController.Instance.HideLoading();
                            }
                        });
                    }
                },
                OnFail = () =>
                {
                    getOTPBtn.interactable = true;
                    UpdateCountdown(false);
                    _Combo.UIController.Instance.HideLoading();
                }
            });
        }

        /// <summary>
        /// Ignores results from other web view types, so only the OTP captcha web view leads to a
        /// code request here. Both the captcha id and the solved result travel with that request.
        /// </summary>
        [_Core.EventSystem.BindEvent]
        public void CaptchaResult(_Combo.ReceiveCaptchaResult result)
        {
            if (result.webViewType != _Combo.WebViewType.OtpCreateCaptcha)
            {
                return;
            }

            _Core.Event<CreateLoginOTPCommand>.Invoke(new CreateLoginOTPCommand
            {
                mobile = phoneNumber.text,
                captchaId = result.captchaId,
                captchaResult = result.captchaResult,
                OnSuccess = (action) =>
                {
                    vo.otpAction = action;
                    UpdateCountdown(true);
                    _Combo.UIController.Instance.HideLoading();
                },
                OnFail = () =>
                {
                    UpdateCountdown(false);
                    _Combo.UIController.Instance.HideLoading();
                }
            });
        }

        /// <summary>
        /// Checks length only, not content, so any six characters pass. An empty field or any other
        /// length shows a toast and returns false.
        /// </summary>
        public bool CheckCaptcha()
        {
            if (string.IsNullOrEmpty(captcha.text))
            {
                _Core.Singleton<_Combo.UIController>.Instance.ShowToast(_Core.I18n.T("otp_required_toast"), 3);
                return false;
            }

            if (captcha.text.Length != CAPTCHA_LENGTH)
            {
                _Core.Singleton<_Combo.UIController>.Instance.ShowToast(_Core.I18n.T("otp_invalid_toast"), 3);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same pattern as CheckCaptcha with an exact length of 11; a 10-character entry, for
        /// example, shows the invalid-mobile toast.
        /// </summary>
        public bool CheckMobile()
        {
            if (string.IsNullOrEmpty(phoneNumber.text))
            {
                _Core.Singleton<_Combo.UIController>.Instance.ShowToast(_Core.I18n.T("mobile_required_toast"), 3);
                return false;
            }

            if (phoneNumber.text.Length != MOBILE_LENGTH)
            {
                _Core.Singleton<_Combo.UIController>.Instance.ShowToast(_Core.I18n.T("mobile_invalid_toast"), 3);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows the clear button only while the code field holds text. ClearCaptcha empties the
        /// field by setting its text, which raises this handler again and hides the button.
        /// </summary>
        private void OnInputFieldValueChanged(String value)
        {
            clearBtn.gameObject.SetActive(!string.IsNullOrEmpty(value));
        }

        private void ClearCaptcha()
        {
            captcha.text = "";
        }
    }
}
