/*
 * Implements the real-name form of the linking flow, which shows for a LINK_REALNAME
 * GoToViewCommand and hides for any other. Submit strips spaces from both fields, checks them in a
 * fixed order, disables itself, and sends LinkRealNameCommand with the user id, token and link
 * credential from vo. Any RefreshViewCommand, or Show, enables submit again. Close emits
 * LinkIdentityFailedEvent with the credential, then a user-cancel CloseWindowCommand.
 */
using _Core;
using _Combo;
using _Combo.Events;
using Valtetix.ComboSDK.Windows.Account.Model.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Valtetix.ComboSDK.Windows.Account.View
{
    /// <summary>
    /// Real-name form of the linking flow; like GalnoNorRealNameView, but vo also carries the
    /// credential being linked, which goes along with the submit.
    /// </summary>
    public class GalnoNorLinkRealNameView : MonoBehaviour
    {
        public Text titleTxt;
        public Text nameText;
        public Text idText;
        public Text submitText;
        public InputField nameField;
        public InputField idField;
        public Button submitBtn;
        public Button closeBtn;
        public Image mask;

        //变量
        public LinkRealNameVO vo;

        void Awake()
        {
            // Registered before the object is deactivated below, and kept until OnDestroy, so the
            // hidden form stays registered.
            EventSystem.Register(this);
            this.titleTxt.text = I18n.T("real_name_title");
            this.nameText.text = I18n.T("real_name_placeholder");
            this.idText.text = I18n.T("identity_card_placeholder");
            this.submitText.text = I18n.T("real_name_submit_button");
            gameObject.SetActive(false);
        }

        void OnDestroy()
        {
            this.closeBtn.onClick.RemoveListener(this.OnClose);
            this.submitBtn.onClick.RemoveListener(this.OnSubmit);
            EventSystem.UnRegister(this);
        }

        void Start()
        {
            this.closeBtn.onClick.AddListener(this.OnClose);
            this.submitBtn.onClick.AddListener(this.OnSubmit);
        }

        [EventSystem.BindEvent]
        private void OnGoToView(GoToViewCommand action)
        {
            if (action.viewType != GalnoNorViewType.LINK_REALNAME)
            {
                Hide();
                return;
            }

            // The cast requires a LINK_REALNAME command to carry a LinkRealNameVO.
            this.vo = (LinkRealNameVO)action.vo;
            Show();
        }

        public void OnSubmit()
        {
            // Removes every space, not just the ends. For example, "a b" becomes "ab", and the
            // length checks apply to the stripped text.
            string realName = this.nameField.text.Replace(" ", "");
            string identityCard = this.idField.text.Replace(" ", "");

            // The same checks as GalnoNorRealNameView, in the same order.
            if (!Check(!string.IsNullOrEmpty(realName), "real_name_required_toast")
                || !Check(realName.Length >= 2, "real_name_invalid_toast")
                || !Check(!string.IsNullOrEmpty(identityCard), "identity_card_required_toast")
                || !Check(identityCard.Length >= 18, "identity_card_invalid_toast"))
            {
                // Reached at the first failed check. The || chain stops there, so only one toast
                // shows. An empty name, for instance, gives the required toast without the ID
                // being checked. The ID only needs at least 18 characters, so 19 also passes.
                return;
            }
            // Turned back on only by a RefreshViewCommand.
            this.submitBtn.interactable = false;
            // User id and token come from vo, and the stripped inputs go in unchanged.
            EventSystem.Invoke(new LinkRealNameCommand
            {
                userId = vo.userId,
                token = vo.token,
                realName = realName,
                identityCard = identityCard,
                encrypted = false,
                linkCredential = vo.linkCredential,
            });
        }

        /// <summary>
        /// Returns its condition as given and shows the toast only when it is false.
        /// </summary>
        private bool Check(bool valid, string toastKey)
        {
            if (!valid)
            {
                UIController.Instance.ShowToast(I18n.T(toastKey), 3f);
            }
            return valid;
        }

        /// <summary>
        /// Closing gives up the link, so the linked provider is signed out as well.
        /// </summary>
        public void OnClose()
        {
            // vo must have been set by OnGoToView, because vo.linkCredential is read here.
            EventSystem.Invoke(new LinkIdentityFailedEvent
            {
                linkCredential = vo.linkCredential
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

        public void Show()
        {
            gameObject.SetActive(true);
            this.mask.color = new Color(0, 0, 0, 0.3f);
            // Show re-enables submit but leaves the fields' previous text in place.
            Refresh();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
