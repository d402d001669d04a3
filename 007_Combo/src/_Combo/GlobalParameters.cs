/*
 * Merges two parameter sources into one lookup. Setup asks ComboClient for the server's map and
 * stores it. Each getter then rebuilds the merge from the bundled Configuration values plus that
 * stored map. Until Setup succeeds, reads see only the bundled values. The properties bind fixed
 * keys to string or bool reads.
 */
using System;
using System.Collections.Generic;
using _Core;

namespace _Combo
{
    /// <summary>
    /// Game parameters: the bundled Configuration.Parameters overlaid by those fetched from the
    /// server in Setup. Getters read "" (or false) for a key that neither source holds.
    /// </summary>
    public class GlobalParameters : Singleton<GlobalParameters>
    {
        /// <summary>
        /// Holds the server values from the last successful Setup. It starts empty, and a failed
        /// Setup leaves the previous map in place.
        /// </summary>
        private Dictionary<string, string> fetched = new Dictionary<string, string>();

        public void Setup(Action onSuccess, Action<InternalError> onFail)
        {
            ComboClient.GetParameters(resp =>
            {
                if (resp.IsSuccess)
                {
                    // A success with null Data is stored as an empty map, so GetParameters can
                    // always enumerate it.
                    fetched = resp.Data ?? new Dictionary<string, string>();
                    onSuccess();
                }
                else
                {
                    // On failure the response's error goes to onFail unchanged, and onSuccess is
                    // not called.
                    onFail(resp.Error);
                }
            });
        }

        public Dictionary<string, string> GetParameters()
        {
            // Returns a fresh copy on each call, so callers may change it without affecting later
            // reads. With no Configuration instance, or null Parameters, the copy starts empty.
            var parameters = new Dictionary<string, string>(Configuration.Instance?.Parameters ?? new Dictionary<string, string>());
            // Fetched entries overwrite bundled ones that share a key. For example, bundled {a:1,
            // b:2} plus fetched {b:3} gives {a:1, b:3}.
            foreach (var kv in fetched)
            {
                parameters[kv.Key] = kv.Value;
            }
            return parameters;
        }

        private string GetString(string key)
        {
            // A key that maps to null reads as "", the same as a missing key.
            return GetParameters().TryGetValue(key, out var value) && value != null ? value : "";
        }

        /// <summary>
        /// Bool values arrive as strings: "true"/"false" in any case; "" or anything else is false.
        /// </summary>
        private bool GetBool(string key)
        {
            // bool.TryParse ignores case and surrounding whitespace, so " TRUE " reads as true.
            // "1" and "yes" fail to parse and read as false, like a missing key.
            return bool.TryParse(GetString(key), out var value) && value;
        }

        /// <summary>
        /// Every property access performs the full copy and merge again, so reading many values
        /// repeats that work each time.
        /// </summary>
        public bool SdkLocalhostHttpServerEnabled => GetBool("sdk_localhost_http_server_enabled");
        public string SdkLanguageMode => GetString("sdk_language_mode");
        public string SdkLUIMode => GetString("sdk_lui_mode");

        public string GameUrlUserAgreement => GetString("game_url_user_agreement");
        public string GameUrlPrivacyPolicy => GetString("game_url_privacy_policy");
        public string GameUrlPrivacyChildren => GetString("game_url_privacy_children");
        public string GameUrlThirdParty => GetString("game_url_third_party");
        public string GameUrlFangchenmi => GetString("game_url_fangchenmi");
        public string GameAnnouncementsUrl => GetString("game_announcements_url");
        public string GameComplainUrl => GetString("game_complain_url");
        public string GameGamerApiEndpoint => GetString("game_gamer_api_endpoint");
        public string GameGiftCodeUrl => GetString("game_gift_code_url");

        public string TaptapClientId => GetString("taptap_client_id");
        public bool TaptapMustLinkGalnoNor => GetBool("taptap_must_link_galnonor");
        public bool TaptapDisableTapLogin => GetBool("taptap_disable_tap_login");

        public string LenovoPcAppId => GetString("lenovo_pc_app_id");
        public string LenovoPcCpId => GetString("lenovo_pc_cp_id");
        public string LenovoPcBizId => GetString("lenovo_pc_biz_id");
        public string LenovoPcKey => GetString("lenovo_pc_key");

        public string GalnoNorAPIEndPoint => GetString("galnonor_api_endpoint");
        public string GalnoNorSupportUrl => GetString("galnonor_support_url");
        public bool GalnoNorHideAccountSwitcher => GetBool("galnonor_hide_account_switcher");
        public bool GalnoNorHideEula => GetBool("galnonor_hide_eula");
        public bool GalnoNorHideCloseButton => GetBool("galnonor_hide_close_button");
        public string GalnoNorAgreementUrl => GetString("galnonor_agreement_url");
        public string GalnoNorPrivacyUrl => GetString("galnonor_privacy_url");
        public string GalnoNorForgetPasswordUrl => GetString("galnonor_forget_password_url");
        public bool GalnoNorDisableSdkApi => GetBool("galnonor_disable_sdk_api");
        public string GalnoNorWebsiteUrl => GetString("galnonor_website_url");
        public string GalnoNorOtpProfile => GetString("galnonor_otp_profile");
        public bool GalnoNorHideLogo => GetBool("galnonor_hide_logo");
        public bool GalnoNorDisablePasswordLogin => GetBool("galnonor_disable_password_login");
        public string GalnoNorCaptchaUrl => GetString("galnonor_captcha_url");
    }
}
