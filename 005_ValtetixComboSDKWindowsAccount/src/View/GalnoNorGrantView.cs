/*
 * Implements the new-device grant panel, which shows itself for a GRANT GoToViewCommand and hides
 * for any other. Show fills in the mobile and clears the code. The get-code button disables itself
 * and sends CreateDeviceGrantOTPCommand with the grant ticket. On success it shows the returned
 * mobile and runs a 60-second countdown that re-enables the button. Submit requires a code of
 * exactly CAPTCHA_LENGTH characters and sends GrantDeviceWithOTPCommand. Close sends a user-cancel
 * CloseWindowCommand.
 */
using _Core;
using _Combo;
using Valtetix.ComboSDK.Windows.Account.Model.VO;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Valtetix.ComboSDK.Windows.Account.View
{
    /// <summary>
    /// Device grant form after a password login on a new device; vo holds the mobile and the grant
    /// ticket that the one-time code is requested and checked with.
    /// </summary>
    public class GalnoNorGrantView : MonoBehaviour
    {
        public Text mobileTxt;
        public Text countdownTxt;
        public Text captchaPlaceHolder;
        public Text submitText;
        public InputField captcha;
        public Button getOTPBtn;
        public Button submitBtn;
        public Button closeBtn;
        public Image mask;

        private const int CAPTCHA_LENGTH = 6;

        //变量
        public PasswordLoginVO vo;

        void Awake()
        {
            // Registered before the object is deactivated below and unregistered only in
            // OnDestroy, so the registration lasts while the panel is hidden.
            EventSystem.Register(this);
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
            // Start runs the first time the object becomes active, so the button listeners are
            // attached on the first Show.
            this.getOTPBtn.onClick.AddListener(this.OnGetOTP);
            this.submitBtn.onClick.AddListener(this.OnSubmit);
            this.closeBtn.onClick.AddListener(this.OnClose);
        }

        [EventSystem.BindEvent]
        private void OnGoToView(GoToViewCommand action)
        {
            // Every GoToViewCommand either shows this panel or hides it.
            if (action.viewType != GalnoNorViewType.GRANT)
            {
                Hide();
                return;
            }

            // The cast requires a GRANT command to carry a PasswordLoginVO.
            this.vo = (PasswordLoginVO)action.vo;
            Show();
        }

        public void OnGetOTP()
        {
            // Stays disabled until the countdown ends or the request fails, so codes cannot be
            // requested twice in a row.
            this.getOTPBtn.interactable = false;
            EventSystem.Invoke(new CreateDeviceGrantOTPCommand
            {
                ticket = vo.deviceGrantTicket,
                OnSuccess = (mobile) =>
                {
                    // The mobile returned by the request replaces the one Show took from vo.
                    this.mobileTxt.text = mobile;
                    StartCoroutine(Countdown(60));
                    // The loading indicator is closed on both success and failure.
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
            if (string.IsNullOrEmpty(this.captcha.text))
            {
                UIController.Instance.ShowToast(I18n.T("otp_required_toast"), 3f);
                return;
            }
            // The length must match exactly. For example, a 5-character code gets the invalid
            // toast.
            if (this.captcha.text.Length != CAPTCHA_LENGTH)
            {
                UIController.Instance.ShowToast(I18n.T("otp_invalid_toast"), 3f);
                return;
            }
            // A granted device goes on through the token login, like any saved account.
            EventSystem.Invoke(new GrantDeviceWithOTPCommand
            {
                ticket = vo.deviceGrantTicket,
                otp = this.captcha.text
            });
        }

        public void OnClose()
        {
            EventSystem.Invoke(new CloseWindowCommand
            {
                userCancel = true
            });
        }

        private IEnumerator Countdown(int seconds)
        {
            // With 60, the text shows "60s" down to "1s", one real-time second apart.
            // WaitForSecondsRealtime ignores Time.timeScale, so a paused game does not stop the
            // countdown.
            for (var left = seconds; left > 0; left--)
            {
                this.countdownTxt.text = left + "s";
                yield return new WaitForSecondsRealtime(1);
            }
            // Only after the countdown ends does the button come back, now labelled as resend.
            this.countdownTxt.text = I18n.T("mobile_resend_otp_button");
            this.getOTPBtn.interactable = true;
        }

        public void Show()
        {
            gameObject.SetActive(true);
            this.mask.color = new Color(0, 0, 0, 0.3f);
            // vo must already be set by OnGoToView, since Show reads vo.mobile directly.
            this.mobileTxt.text = vo.mobile;
            this.captcha.text = "";
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
