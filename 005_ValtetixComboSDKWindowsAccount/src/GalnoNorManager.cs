/*
 * Keeps the signed-in account for the login flow. The current user lives in memory, the history of
 * recent users is persisted through UserHistoryManager, and the auto-login flag sits in UserPrefs.
 * Login and PasswordLogin always store and save the user first, and they raise LoginSuccessEvent
 * only when no real-name or device-grant step is pending. LoginWithToken then reuses the stored
 * user to open the account website in a web view.
 */
using System.Collections.Generic;
using Valtetix.ComboSDK.Windows.Account.Model.Net;
using Valtetix.ComboSDK.Windows.Account.Net.v1;
using _Core;

namespace Valtetix.ComboSDK.Windows.Account
{
    public class GalnoNorManager : _Core.Singleton<GalnoNorManager>
    {
        private static GalnoNorManager _instance;

        private User user;

        private const string autoLoginKey = "combosdk_galnonor_auto_login";

        private GalnoNorManager()
        {

        }

        /// <summary>
        /// Lazily creates the manager held in _instance. The constructor is private, so this method
        /// is how callers in this file obtain an instance.
        /// </summary>
        public static GalnoNorManager GetInstance()
        {
            if (_instance == null)
            {
                if (_instance == null)
                {
                    _instance = new GalnoNorManager();
                }
            }
            return _instance;
        }

        public User GetUser()
        {
            return user;
        }

        /// <summary>
        /// Returns the most recently saved user, since SaveUserHistory inserts at index 0. Returns
        /// null when no history is stored or it cannot be read.
        /// </summary>
        public User GetAutoLoginUser()
        {
            List<User> users = UserHistoryManager.Instance.GetUserHistories();
            if (users.Count == 0)
            {
                return null;
            }
            return users[0];
        }

        /// <summary>
        /// When realNameRequired is true the user is still kept and saved, but no success event
        /// fires here. linkCredential is carried on the event unchanged and is null unless given.
        /// </summary>
        public void Login(User user, bool realNameRequired, _Combo.Credential linkCredential = null)
        {
            this.user = user;
            UserHistoryManager.Instance.SaveUserHistory(user);
            if (!realNameRequired)
            {
                _Core.Event<_Combo.Events.LoginSuccessEvent>.Invoke(new _Combo.Events.LoginSuccessEvent
                {
                    credential = new _Combo.ValtetixCredential
                    {
                        userId = user.userId,
                        token = user.token,
                        mobile = user.mobile,
                    },
                    linkCredential = linkCredential,
                });
            }
        }

        public void PasswordLogin(User user, bool deviceGrantRequired, bool realNameRequired)
        {
            this.user = user;
            UserHistoryManager.Instance.SaveUserHistory(user);
            if (!realNameRequired && !deviceGrantRequired)
            {
                _Core.Event<_Combo.Events.LoginSuccessEvent>.Invoke(new _Combo.Events.LoginSuccessEvent
                {
                    credential = new _Combo.ValtetixCredential
                    {
                        userId = user.userId,
                        token = user.token,
                        mobile = user.mobile,
                    }
                });
            }
        }

        /// <summary>
        /// With no stored history there is nothing to delete, so the call only logs an error.
        /// </summary>
        public void Logout(string userId)
        {
            if (UserHistoryManager.Instance.GetUserHistories().Count == 0)
            {
                _Core.Log.E("Error remove user data: " + userId);
                return;
            }
            UserHistoryManager.Instance.DeleteUserHistory(userId);
        }

        public void SetAutoLoginEnabled(bool enabled)
        {
            _Core.Storage.UserPrefs.SetBool(autoLoginKey, enabled);
        }

        public bool GetAutoLoginEnabled()
        {
            return _Core.Storage.UserPrefs.GetBool(autoLoginKey);
        }

        /// <summary>
        /// Requires a current user, since GetUser() is dereferenced for both query values. For
        /// ChangePassword the URL ends
        /// "...?user_id=U&amp;token=T&amp;landing_page=change_password". A page that is missing
        /// from the table and is not ManageAccount gets an empty landing_page value.
        /// </summary>
        public void LoginWithToken(WebViewLandingPage page)
        {
            string action = "api/login-with-token";
            string url = _Core.Singleton<_Combo.GlobalParameters>.Instance.GalnoNorWebsiteUrl + "/" + action + "?user_id=" + GetUser().userId + "&token=" + GetUser().token;

            Dictionary<WebViewLandingPage, string> dcit = new Dictionary<WebViewLandingPage, string>
            {
                { WebViewLandingPage.ChangePassword, "change_password" },
                { WebViewLandingPage.DeleteAccount, "delete_account" }
            };

            // ManageAccount opens the site with no landing page; the others add theirs.
            if (page != WebViewLandingPage.ManageAccount)
            {
                dcit.TryGetValue(page, out string landingPageValue);
                url += "&landing_page=" + landingPageValue;
            }
            _Core.Singleton<_Combo.UIController>.Instance.ShowWebView(url, true);
        }
    }
}
