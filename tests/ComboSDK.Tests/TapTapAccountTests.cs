/*
 * Saves five sign-ins, with u2 given twice, and checks that the history keeps only three users,
 * newest first, each once.
 */
using System.Linq;
using Valtetix.ComboSDK.Windows.Account;
using Valtetix.ComboSDK.Windows.Account.Model.Net;
using Xunit;

namespace ComboSDK.Tests
{
    /// <summary>The own-account sign-in history.</summary>
    public class TapTapAccountTests
    {
        [Fact]
        public void UserHistoryKeepsNewestThreeOnceEach()
        {
            Sdk.Start();
            foreach (var id in new[] { "u1", "u2", "u3", "u4", "u2" })
            {
                UserHistoryManager.Instance.SaveUserHistory(new User { userId = id, token = "t-" + id, mobile = "138****" + id });
            }
            var users = UserHistoryManager.Instance.GetUserHistories();
            // Order u1, u2, u3, u4, u2: the repeat moves u2 to the front, and u1, the oldest,
            // drops out.
            Assert.Equal(new[] { "u2", "u4", "u3" }, users.Select(u => u.userId));
            Assert.Equal("t-u2", users[0].token);
        }
    }
}
