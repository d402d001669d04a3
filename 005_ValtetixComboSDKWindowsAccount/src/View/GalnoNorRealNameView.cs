/*
 * Collects a real name and an identity card number for a user and sends them as a RealNameCommand.
 * The view appears when a GoToViewCommand names REALNAME and carries a RealNameVO; the userId and
 * token in that object go into the submitted command. Spaces are stripped from both fields as the
 * user types. OnSubmit checks that the fields are present and long enough, then disables its
 * button until a RefreshViewCommand turns it back on. Show fills an info text with two notice
 * links and attaches their click handlers one frame later.
 */
using Valtetix.ComboSDK.Windows.Account.Model.VO;
using _Core;
using _Combo;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace Valtetix.ComboSDK.Windows.Account.View
{
    public class GalnoNorRealNameView : MonoBehaviour
    {
        public Text titleTxt;
        public HyperlinkText infoTxt;
        public Text nameText;
        public Text idText;
        public Text submitText;
        public InputField nameField;
        public InputField idField;
        public Button submitBtn;
        public Button closeBtn;
        public Button nameClearBtn;
        public Button idClearBtn;
        public Image mask;

        //变量
        public RealNameVO vo;

        void Awake()
        {
            EventSystem.Register(this);
            this.titleTxt.text = I18n.T("real_name_title");
            this.nameText.text = I18n.T("real_name_placeholder");
            this.idText.text = I18n.T("identity_card_placeholder");
            this.submitText.text = I18n.T("real_name_submit_button");
            // Hidden until a REALNAME GoToViewCommand calls Show.
            gameObject.SetActive(false);
        }

        void OnDestroy()
        {
            this.closeBtn.onClick.RemoveListener(this.OnClose);
            this.submitBtn.onClick.RemoveListener(this.OnSubmit);
            this.nameField.onValueChanged.RemoveListener(this.OnNameFieldChanged);
            this.idField.onValueChanged.RemoveListener(this.OnIdFieldChanged);
            this.nameClearBtn.onClick.RemoveListener(this.OnNameClear);
            this.idClearBtn.onClick.RemoveListener(this.OnIdClear);
            EventSystem.UnRegister(this);
        }

        void Start()
        {
            this.closeBtn.onClick.AddListener(this.OnClose);
            this.submitBtn.onClick.AddListener(this.OnSubmit);
            this.nameField.onValueChanged.AddListener(this.OnNameFieldChanged);
            this.idField.onValueChanged.AddListener(this.OnIdFieldChanged);
            this.nameClearBtn.onClick.AddListener(this.OnNameClear);
            this.idClearBtn.onClick.AddListener(this.OnIdClear);
        }

        [EventSystem.BindEvent]
        private void OnGoToView(GoToViewCommand action)
        {
            if (action.viewType != GalnoNorViewType.REALNAME)
            {
                Hide();
                return;
            }

            // The command's vo must be a RealNameVO; for any other type the cast throws before
            // Show runs.
            this.vo = (RealNameVO)action.vo;
            Show();
        }

        private void OnNameFieldChanged(string newValue)
        {
            // Assigning the stripped text fires this handler again, but that pass finds no spaces
            // and the value stays the same. For example, "a b" becomes "ab".
            this.nameField.text = newValue.Replace(" ", "");
            this.nameClearBtn.gameObject.SetActive(true);
        }
        private void OnIdFieldChanged(string newValue)
        {
            this.idField.text = newValue.Replace(" ", "");
            this.idClearBtn.gameObject.SetActive(true);
        }

        public void OnNameClear()
        {
            // Clearing the text fires OnNameFieldChanged, which shows the clear button, so hiding
            // it has to come after this assignment.
            this.nameField.text = "";
            this.nameClearBtn.gameObject.SetActive(false);
        }

        public void OnIdClear()
        {
            this.idField.text = "";
            this.idClearBtn.gameObject.SetActive(false);
        }

        public void OnSubmit()
        {
            string realName = this.nameField.text;
            string identityCard = this.idField.text;

            if (string.IsNullOrEmpty(realName))
            {
                UIController.Instance.ShowToast(I18n.T("real_name_required_toast"), 3f);
                return;
            }

            // At least 2 characters are needed after spaces are stripped: "A" is rejected and "AB"
            // passes.
            if (realName.Length < 2)
            {
                UIController.Instance.ShowToast(I18n.T("real_name_invalid_toast"), 3f);
                return;
            }

            if (string.IsNullOrEmpty(identityCard))
            {
                UIController.Instance.ShowToast(I18n.T("identity_card_required_toast"), 3f);
                return;
            }
            // A minimum of 18 characters is required; a 17-character value gets the invalid toast.
            // Longer values are not rejected here.
            if (identityCard.Length < 18)
            {
                UIController.Instance.ShowToast(I18n.T("identity_card_invalid_toast"), 3f);
                return;
            }
            // Disabled to stop repeat submits; Refresh turns it back on when a RefreshViewCommand
            // arrives.
            this.submitBtn.interactable = false;
            EventSystem.Invoke(new RealNameCommand
            {
                userId = vo.userId,
                token = vo.token,
                realName = realName,
                identityCard = identityCard,
                encrypted = false,
            });
        }

        public void OnClose()
        {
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
            // 设置带链接的文本
            this.infoTxt.text = I18n.T("real_name_text",
                new Dictionary<string, object>()
                {
                    { "0", Config.realNameNotice },
                    { "1", I18n.T("fangchenmi_notification_text") },
                    { "2", Config.realNameFurtherNotice },
                    { "3", I18n.T("fangchenmi_notification_further_text") },
                });

            StartCoroutine(SetHyperlinkActionsDelayed());
        }

        private IEnumerator SetHyperlinkActionsDelayed()
        {
            // Waits one frame after the text is set before attaching the link handlers.
            yield return null;

            // 设置链接点击事件
            this.infoTxt.SetHyperlinkClickActions(new Dictionary<string, System.Action<string>>
            {
                { Config.realNameNotice, link => UIController.Instance.ShowWebView(link, true, null) },
                { Config.realNameFurtherNotice, link => UIController.Instance.ShowWebView(link, true, null) },
            });
        }
        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
