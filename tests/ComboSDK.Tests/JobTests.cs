/*
 * Tests each public job through Combo.ComboSDK, with Sdk.Call running player frames until the
 * callback answers. The SDK's singletons, sign-in, fetched parameters, user prefs and settings
 * asset all outlive a test. So a test that depends on them either sets them first, as SignIn and
 * SignOut do, or changes them only for its own span and restores them in finally or through
 * WithParameter. Some tests reach past the public API by reflection to drop a singleton and rerun
 * its setup, as a fresh start of the program would.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Combo;
using Newtonsoft.Json;
using TapTap.Login;
using Xunit;
using Api = Combo.ComboSDK;

namespace ComboSDK.Tests
{
    /// <summary>One test a job, through the game's entry point Combo.ComboSDK against the server stand-in.</summary>
    public class JobTests
    {
        public JobTests() => Sdk.Start();

        [Fact]
        public void StartSetsUpFromTheSettingsAssetAndRefusesABlankKey()
        {
            // A blank key is written to the asset. RunInitializer invokes the initializer by
            // reflection, so its ArgumentException arrives wrapped in TargetInvocationException.
            Sdk.WriteSettings("");
            try
            {
                var refused = Assert.Throws<TargetInvocationException>(Sdk.RunInitializer);
                Assert.Contains("PublishableKey", Assert.IsType<ArgumentException>(refused.InnerException).Message);
            }
            finally
            {
                // A fresh core answers public calls only once the initializer has set it up.
                Sdk.Restart(typeof(_Combo.Combo));
                // Initialize writes the demo-key asset back before rerunning the initializer, so
                // the blank key does not reach later tests.
                Sdk.Initialize();
            }
        }

        [Fact]
        public void SignInHoldsServerComboIdUntilLogout()
        {
            // Starting signed out makes Login a full sign-in rather than one on top of a session
            // left by an earlier test.
            Sdk.SignOut();
            var login = Sdk.Login();
            Assert.True(login.IsSuccess, login.Error?.DetailMessage);
            var comboId = login.Data.loginInfo.comboId;
            Assert.StartsWith("combo-", comboId);
            Assert.Equal(comboId, Api.GetLoginInfo().comboId);

            Assert.Equal(comboId, Sdk.Logout().Data.comboId);
            // After logout, comboId is empty rather than null, which Assert.Empty requires.
            Assert.Empty(Api.GetLoginInfo().comboId);
        }

        [Fact]
        public void CancelledSignInEndsInUserCancelled()
        {
            Sdk.SignOut();
            TapLogin.CancelNextLogin();
            Assert.Equal("USER_CANCELLED", Sdk.Login().Error.ErrorType);
            Assert.Empty(Api.GetLoginInfo().comboId);
        }

        [Fact]
        public void DownloadUrlComesFromTheServer()
        {
            var result = Sdk.Call<Result<DownloadUrlResult>>(cb => Api.GetDownloadUrl(cb));
            Assert.Equal("https://www.example.com/download/demo-game", result.Data.downloadUrl);
        }

        [Fact]
        public void ContactSupportIsAvailableOnlyWithASupportUrl()
        {
            Assert.True(Api.IsFeatureAvailable(Feature.CONTACT_SUPPORT));
            // WithParameter empties galnonor_support_url in the fetched values for the action
            // only, and the availability check sees the change at once.
            Sdk.WithParameter("galnonor_support_url", "", () => Assert.False(Api.IsFeatureAvailable(Feature.CONTACT_SUPPORT)));
        }

        [Theory]
        [InlineData("demo-news", null)]
        [InlineData("other-news", "INVALID_SHORT_LINK")]
        [InlineData("demo-role-card", "INVALID_GAME_DATA")]
        public void ShortLinkOpensThisGamesLinkOnceItsGameDataIsGiven(string link, string error)
        {
            Sdk.SignIn();
            var stdout = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // Game data is passed as null. demo-news opens its page, another game's link gives
                // INVALID_SHORT_LINK, and demo-role-card gives INVALID_GAME_DATA.
                var result = Sdk.Call<Result<OpenShortLinkResult>>(cb => Api.OpenShortLink(link, null, cb));
                Assert.Equal(error, result.Error?.ErrorType);
            }
            finally
            {
                Console.SetOut(stdout);
            }
            Assert.Equal(error == null, output.ToString().Contains("Application.OpenURL: https://www.example.com/news"));
        }

        [Fact]
        public void CheckAnnouncementsComparesWithTheProfilesLastOpen()
        {
            const string key = "combosdk_check_announcement";
            // With no record under the key, every profile counts as having new announcements.
            _Core.Storage.UserPrefs.DeleteKey(key);
            Assert.True(HasNewAnnouncements("p1"));
            // What AnnouncementManager saves once an announcements page has loaded for a profile.
            var opened = new Dictionary<string, _Combo.LastAnnouncementInfo>
            {
                ["p1"] = new _Combo.LastAnnouncementInfo { LastTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), LastLevel = 10 }
            };
            // p1 is recorded as opened just now at level 10, the level it is checked at, so p1 has
            // nothing new. p2 has no entry and still has new announcements.
            _Core.Storage.UserPrefs.SetString(key, JsonConvert.SerializeObject(opened), true);
            try
            {
                Assert.False(HasNewAnnouncements("p1"));
                Assert.True(HasNewAnnouncements("p2"));
            }
            finally
            {
                _Core.Storage.UserPrefs.DeleteKey(key);
            }
        }

        static bool HasNewAnnouncements(string profile)
        {
            var options = new CheckAnnouncementsOptions { Profile = profile, Level = 10 };
            return Sdk.Call<Result<CheckAnnouncementsResult>>(cb => Api.CheckAnnouncements(options, cb)).Data.newAnnouncementsAvailable;
        }

        [Fact]
        public void GiftCodeRedeemsOnceForTheSignedInPlayer()
        {
            Sdk.SignOut();
            // Signed out, redeeming fails as UNKNOWN_ERROR. Signed in, the first redeem succeeds,
            // and a repeat of the same code or an unknown code is refused as SERVER_ERROR.
            Assert.Equal("UNKNOWN_ERROR", Redeem("WELCOME2026").Error.ErrorType);
            Sdk.SignIn();
            Assert.True(Redeem("WELCOME2026").IsSuccess);
            Assert.Equal("SERVER_ERROR", Redeem("WELCOME2026").Error.ErrorType);
            Assert.Equal("SERVER_ERROR", Redeem("NO-SUCH-CODE").Error.ErrorType);
        }

        static Result<RedeemGiftCodeResult> Redeem(string code) =>
            Sdk.Call<Result<RedeemGiftCodeResult>>(cb => Api.RedeemGiftCode(new RedeemGiftCodeOptions { GiftCode = code, ServerId = 1, RoleId = "r1" }, cb));

        [Theory]
        [InlineData("i18n", LanguagePreference.English, "en")]
        [InlineData("i18n", LanguagePreference.ChineseSimplified, "zh-cn")]
        [InlineData("cn", LanguagePreference.English, "zh-cn")]
        [InlineData("en", LanguagePreference.ChineseSimplified, "en")]
        public void LanguagePreferenceIsKeptAndTheModePicksTheLanguage(string mode, LanguagePreference preference, string code)
        {
            // Mode i18n follows the preference, while cn gives zh-cn and en gives en whatever the
            // preference. The preference itself is kept in every row.
            Sdk.WithParameter("sdk_language_mode", mode, () =>
            {
                Api.LanguagePreference = preference;
                var manager = Sdk.CoreType("LanguageManager");
                // The LanguageManager singleton is dropped and a new one's Setup is invoked by
                // reflection, so the language code is worked out again from the changed mode. The
                // preference still reads back afterwards, so it is not held only in the dropped
                // instance.
                Sdk.Restart(manager);
                var restarted = typeof(_Core.Singleton<>).MakeGenericType(manager).GetProperty("Instance").GetValue(null);
                manager.GetMethod("Setup").Invoke(restarted, null);
                Assert.Equal(preference, Api.LanguagePreference);
                Assert.Equal(code, Api.LanguageCode);
            });
            // Puts the preference back for later tests once WithParameter has restored the mode.
            Api.LanguagePreference = LanguagePreference.FollowSystem;
        }

        [Fact]
        public void DeviceDistroVersionAndGameIdDescribeThisInstall()
        {
            // The device id must be non-empty and the same on every call.
            Assert.NotEmpty(Api.GetDeviceId());
            Assert.Equal(Api.GetDeviceId(), Api.GetDeviceId());
            Assert.Equal("windows", Api.GetDistro());
            Assert.Equal(Api.GetVersion(), Api.GetVersionNative());
            Assert.Equal(Sdk.GameId, Api.GetGameId());
        }
    }
}
