/*
 * Typed bodies that AccountResponse deserializes from successful replies, one class per endpoint
 * plus a shared User. JsonProperty maps snake_case keys such as real_name_required onto camelCase
 * fields. Fields without the attribute read keys of the same name. A key missing from the JSON
 * leaves its field at the default, so flags such as realNameRequired or deviceGrantRequired read
 * false and strings read null. Preserve keeps Unity's stripping from removing these
 * reflection-filled types.
 */
using UnityEngine.Scripting;
using _Core;

namespace Valtetix.ComboSDK.Windows.Account.Model.Net
{
    [Preserve]
    public class CreateCaptchaResponse : Serializable
    {
        [Newtonsoft.Json.JsonProperty("captcha_id")]
        public string captchaId;
        [Newtonsoft.Json.JsonProperty("captcha_provider")]
        public string captchaProvider;
        [Newtonsoft.Json.JsonProperty("captcha_config")]
        public string captchaConfig;
    }

    [Preserve]
    public class CreateLoginOTPResponse : Serializable
    {
        public string action;
    }

    [Preserve]
    public class LoginWithOTPResponse : Serializable
    {
        public User user;
        [Newtonsoft.Json.JsonProperty("real_name_required")]
        public bool realNameRequired;
    }

    [Preserve]
    public class User : Serializable
    {
        [Newtonsoft.Json.JsonProperty("user_id")]
        public string userId;
        public string token;
        public string mobile;
        [Newtonsoft.Json.JsonProperty("real_name")]
        public string realName;
        [Newtonsoft.Json.JsonProperty("identity_card")]
        public string identityCard;
        /// <summary>
        /// hasPassword and deleteAfter are declared as strings, not as a bool or a date, so callers
        /// must interpret the text themselves.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("has_password")]
        public string hasPassword;
        public string status;
        [Newtonsoft.Json.JsonProperty("delete_after")]
        public string deleteAfter;
    }

    [Preserve]
    public class VerifyLoginTokenResponse : Serializable
    {
        public User user;
        [Newtonsoft.Json.JsonProperty("real_name_required")]
        public bool realNameRequired;
    }

    [Preserve]
    public class AuthRealNameResponse : Serializable
    {
        public User user;
    }

    [Preserve]
    public class LoginWithPasswordResponse : Serializable
    {
        public User user;
        [Newtonsoft.Json.JsonProperty("device_grant_required")]
        public bool deviceGrantRequired;
        [Newtonsoft.Json.JsonProperty("device_grant_ticket")]
        public string deviceGrantTicket;
        [Newtonsoft.Json.JsonProperty("real_name_required")]
        public bool realNameRequired;
    }

    [Preserve]
    public class CreateDeviceGrantOTPResponse : Serializable
    {
        public string mobile;
    }

    /// <summary>
    /// Returns only a userId and token rather than a User, which is the same pair that
    /// VerifyLoginTokenRequest takes.
    /// </summary>
    [Preserve]
    public class GrantDeviceWithOTPResponse : Serializable
    {
        [Newtonsoft.Json.JsonProperty("user_id")]
        public string userId;
        public string token;
    }
}
