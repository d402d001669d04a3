/*
 * Shows the saved-account login panel: a dropdown of stored accounts listed by masked mobile, plus
 * enter, switch-account and close buttons. The panel stays hidden until a GoToViewCommand for the
 * TOKEN view arrives, and it hides itself for any other view. Its buttons only raise commands for
 * other handlers: token login, close, go to the phone view, and delete history. The enter button
 * is disabled on click and is enabled again only when Refresh runs, which happens on a
 * RefreshViewCommand or on the next Show.
 */
using _Combo;
using _Core;
using Valtetix.ComboSDK.Windows.Account.Model.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Valtetix.ComboSDK.Windows.Account.View
{
    public class GalnoNorTokenLoginView : MonoBehaviour
    {
        public Button closeBtn;
        public Button enterGameBtn;
        public Button otherAccountBtn;
        public Dropdown dropdown;
        
        public Text loginText;
        public Text enterGameText;
        public Text otherAccountText;
        public GameObject logoImage;
        public Image mask;
        /// <summary>
        /// Registers with the event system before deactivating and unregisters only in OnDestroy,
        /// so the inactive panel still receives commands and can show itself later.
        /// </summary>
        private void Awake()
        {
            EventSystem.Register(this);
            loginText.text = I18n.T("login_title");
            enterGameText.text = I18n.T("login_submit_button");
            otherAccountText.text = I18n.T("login_other_accounts_button");
            gameObject.SetActive(false);
            // With the logo hidden, the title text is switched on in its place.
            if (Singleton<GlobalParameters>.Instance.GalnoNorHideLogo)
            {
                logoImage.gameObject.SetActive(false);
                loginText.gameObject.SetActive(true);
            }
        }

        void Start()
        {
            closeBtn.onClick.AddListener(this.OnClose);
            enterGameBtn.onClick.AddListener(this.OnEnterGame);
            otherAccountBtn.onClick.AddListener(this.OnLoginOtherAccount);
        }

        /// <summary>
        /// Removes the same listeners that Start added and the registration made in Awake.
        /// </summary>
        private void OnDestroy()
        {
            closeBtn.onClick.RemoveListener(this.OnClose);
            enterGameBtn.onClick.RemoveListener(this.OnEnterGame);
            otherAccountBtn.onClick.RemoveListener(this.OnLoginOtherAccount);
            EventSystem.UnRegister(this);
        }

        [EventSystem.BindEvent]
        void OnGoToView(GoToViewCommand action)
        {
            if (action.viewType != GalnoNorViewType.TOKEN)
            {
                this.Hide();
                return;
            }
            this.Show();
        }

        /// <summary>
        /// Asks before forgetting a saved account. In the dialog callback, the option whose text
        /// equals mobileMask is dropped from the dropdown. A DeleteUserHistoryCommand is then sent
        /// with the user id that history lookup finds for that mask.
        /// </summary>
        public void ClickDropdowItem(string mobileMask)
        {
            Alert.Show(
                message: I18n.T("login_delete_credential_dialog_text"),
                title: I18n.T("login_delete_credential_dialog_title"),
                cancelClick: () =>
                {
                    var item = dropdown.options.Find(o => string.Equals(o.text, mobileMask));
                    dropdown.options.Remove(item);
                    dropdown.Hide();
                    dropdown.RefreshShownValue();
                    var userId = Singleton<UserHistoryManager>.Instance.FindUserHistory(mobileMask).userId;
                    Event<DeleteUserHistoryCommand>.Invoke(new DeleteUserHistoryCommand()
                    {
                        userId = userId
                    });
                });
        }
        
        public void OnEnterGame()
        {
            // Repeated clicks send no further login until Refresh enables the button again.
            enterGameBtn.interactable = false;
            // dropdown.value is the index of the selected option, and Refresh builds the options
            // in GetUsers order, so index 0 is the first returned record.
            var u_record = Singleton<UserHistoryManager>.Instance.FindUserHistory(dropdown.value);
            Event<TokenLoginCommand>.Invoke(new TokenLoginCommand()
            {
                userId = u_record.userId,
                token = u_record.token
            });
        }

        public void OnClose()
        {
            Event<CloseWindowCommand>.Invoke(new CloseWindowCommand()
            {
                userCancel = true
            });
        }

        public void Show()
        {
            gameObject.SetActive(true);

            // Dims the background behind the panel with black at 30% opacity.
            mask.color = new Color(0, 0, 0, 0.3f);
                
            Refresh();
        }

        [EventSystem.BindEvent]
        public void Refresh(RefreshViewCommand action = null)
        {
            var records = Singleton<UserHistoryManager>.Instance.GetUsers();

            dropdown.ClearOptions();
            
            var options = new System.Collections.Generic.List<Dropdown.OptionData>(records.Count);
            
            records.ForEach((UserHistoryVO record) =>
            {
                options.Add(new Dropdown.OptionData(record.mobileMask));
            });
            dropdown.options = options;
            enterGameBtn.interactable = true;
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void OnLoginOtherAccount()
        {
            Event<GoToViewCommand>.Invoke(new GoToViewCommand()
            {
                viewType = GalnoNorViewType.PHONE
            });
        }
    }
}
