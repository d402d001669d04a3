using System.Linq;
using TapTap.Login;
using Valtetix.ComboSDK.Windows;
using Valtetix.ComboSDK.Windows.Account;
using Valtetix.ComboSDK.Windows.Account.Model.Net;
using Xunit;

namespace ComboSDK.Tests
{
    /// <summary>TapTap sign-in (first module of the bundled config) and the own-account history.</summary>
    public class TapTapAccountTests
    {
        static ComboSDKResult<ComboSDKLoginResult> Login() =>
            Sdk.Call<ComboSDKResult<ComboSDKLoginResult>>(cb => ComboSDKWindows.Instance.Login(cb));

        [Fact]
        public void TapTapSignInHoldsServerComboIdUntilLogout()
        {
            Sdk.Start();
            var login = Login();
            Assert.True(login.IsSuccess(), login.GetError()?.Message);
            var comboId = login.Get().loginInfo.comboId;
            Assert.StartsWith("combo-", comboId);
            Assert.Equal(comboId, ComboSDKWindows.Instance.GetLoginInfo().comboId);

            var logout = Sdk.Call<ComboSDKResult<ComboSDKLogoutResult>>(cb => ComboSDKWindows.Instance.Logout(cb));
            Assert.Equal(comboId, logout.Get().comboId);
            Assert.Empty(ComboSDKWindows.Instance.GetLoginInfo().comboId);
        }

        [Fact]
        public void CancelledTapTapSignInEndsInUserCancelled()
        {
            Sdk.Start();
            TapLogin.CancelNextLogin();
            var login = Login();
            Assert.False(login.IsSuccess());
            Assert.Equal(ComboSDKErrorType.UserCancelled, login.GetError().Error);
        }

        [Fact]
        public void UserHistoryKeepsNewestThreeOnceEach()
        {
            Sdk.Start();
            foreach (var id in new[] { "u1", "u2", "u3", "u4", "u2" })
            {
                UserHistoryManager.Instance.SaveUserHistory(new User { userId = id, token = "t-" + id, mobile = "138****" + id });
            }
            var users = UserHistoryManager.Instance.GetUserHistories();
            Assert.Equal(new[] { "u2", "u4", "u3" }, users.Select(u => u.userId));
            Assert.Equal("t-u2", users[0].token);
        }
    }
}
