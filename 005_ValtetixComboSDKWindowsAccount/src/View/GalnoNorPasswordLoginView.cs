/*
 * Runs the password tab of the phone login screen. Start masks the field, wires the visibility
 * toggle, the clear button and the reset-password button, and sets the button label. The clear
 * button is shown only while the field holds text. GalnoNorPhoneLoginView calls CheckPassword
 * before it starts a password login, and reads the password field directly when it builds the
 * login command.
 */
using _Core;
using _Combo;
using Valtetix.ComboSDK.Windows;
using Valtetix.ComboSDK.Windows.Account.Model.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Valtetix.ComboSDK.Windows.Account.View
{
    /// <summary>
    /// Password panel shown inside the phone login view; it only checks the entered password and
    /// leaves sending it to GalnoNorPhoneLoginView.
    /// </summary>
    public class GalnoNorPasswordLoginView : MonoBehaviour
    {
        public Button togglePasswordVisibilityBtn;
        public Button clearBtn;
        public Button setPasswordBtn;
        public InputField password;
        public Sprite invisibleImg;
        public Sprite visibleImg;
        public Text passwordText;
        /// <summary>
        /// Inclusive lower bound for CheckPassword: a 7-character password is rejected and an
        /// 8-character one passes. No upper bound is checked.
        /// </summary>
        const int PASSWORD_MIN_LENGTH = 8;

        private void Start()
        {
            // With the Password content type, the field also starts with the Password input type,
            // so TogglePasswordVisibility's first click switches to plain text.
            this.password.contentType = InputField.ContentType.Password;
            this.togglePasswordVisibilityBtn.onClick.AddListener(this.TogglePasswordVisibility);
            this.password.onValueChanged.AddListener(this.OnInputFieldValueChanged);
            this.clearBtn.onClick.AddListener(this.ClearPassword);
            this.setPasswordBtn.onClick.AddListener(() =>
            {
                OpenSetPassword(Config.forgetPassword);
            });
            // Hidden at start because the field begins empty; OnInputFieldValueChanged shows it
            // once text is typed.
            this.clearBtn.gameObject.SetActive(false);
            this.passwordText.text = I18n.T("login_reset_password_button");
        }


        void OnDestroy()
        {
            this.togglePasswordVisibilityBtn.onClick.RemoveListener(this.TogglePasswordVisibility);
            this.password.onValueChanged.RemoveListener(this.OnInputFieldValueChanged);
            this.clearBtn.onClick.RemoveListener(this.ClearPassword);
            this.setPasswordBtn.onClick.RemoveListener(() =>
            {
                OpenSetPassword(Config.forgetPassword);
            });
        }
        /// <summary>
        /// Shows a toast and returns false for empty or too-short input, so the caller can return
        /// without sending anything. Example: "abc" fails the length test with the invalid-password
        /// toast, and "" fails the first test with the required toast.
        /// </summary>
        public bool CheckPassword()
        {
            if (string.IsNullOrEmpty(this.password.text))
            {
                UIController.Instance.ShowToast(I18n.T("password_required_toast"), 3f);
                return false;
            }

            if (this.password.text.Length < PASSWORD_MIN_LENGTH)
            {
                UIController.Instance.ShowToast(I18n.T("password_invalid_toast"), 3f);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Switches between masked and plain display and sets the matching icon: visibleImg while
        /// the text is shown, invisibleImg while it is masked.
        /// </summary>
        public void TogglePasswordVisibility()
        {
            if (password.inputType == InputField.InputType.Password)
            {
                password.inputType = InputField.InputType.Standard;
                togglePasswordVisibilityBtn.image.sprite = visibleImg;
            }
            else
            {
                password.inputType = InputField.InputType.Password;
                togglePasswordVisibilityBtn.image.sprite = invisibleImg;
            }

            // Redraws the label right away, so the switch between masked and plain text shows
            // without waiting for the next edit.
            password.ForceLabelUpdate();
        }

        private void OnInputFieldValueChanged(string value)
        {
            clearBtn.gameObject.SetActive(!string.IsNullOrEmpty(value));
        }

        private void ClearPassword()
        {
            // Setting the text to empty fires OnInputFieldValueChanged, which hides the clear
            // button, so no separate hide is needed here.
            password.text = "";
        }

        private void OpenSetPassword(string url)
        {
            UIController.Instance.ShowWebView(url, true, null);
        }
    }
}
