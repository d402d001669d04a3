/*
 * Request bodies that AccountClient posts as JSON, one class for each account endpoint. Fields
 * without a JsonProperty attribute go out under their own names, such as mobile or otp. Attributed
 * fields are renamed to snake_case keys, such as captcha_id or user_id. Preserve stops Unity's
 * code stripping from removing these types and their fields, which the serializer reaches by
 * reflection.
 */
using Newtonsoft.Json;
using UnityEngine.Scripting;
using _Core;

namespace Valtetix.ComboSDK.Windows.Account.Model.Net
{
    [Preserve]
    public class CreateCaptchaRequest : Serializable
    {
        public string account;
        /// <summary>
        /// 验证码场景
        /// </summary>
        public string action;
    }

    [Preserve]
    public class CreateLoginOTPRequest : Serializable
    {
        public string mobile;
        public string profile;
        /// <summary>
        /// CreateLoginOTP fills captchaId from its caller and leaves captchaResult null when the
        /// caller passes nothing, because that parameter defaults to null.
        /// </summary>
        [JsonProperty("captcha_id")]
        public string captchaId;
        [JsonProperty("captcha_result")]
        public string captchaResult;
    }

    [Preserve]
    public class LoginWithOTPRequest : Serializable
    {
        public string mobile;
        public string otp;
        public string action;
    }

    [Preserve]
    public class VerifyLoginTokenRequest : Serializable
    {
        [JsonProperty("user_id")]
        public string userId;
        public string token;
    }

    [Preserve]
    public class AuthRealNameRequest : Serializable
    {
        [JsonProperty("user_id")]
        public string userId;
        public string token;
        [JsonProperty("real_name")]
        public string realName;
        [JsonProperty("identity_card")]
        public string identityCard;
        /// <summary>
        /// A plain boolean sent next to the name and card fields; this class does no encryption
        /// itself, so the caller has to keep the flag and the field contents consistent.
        /// </summary>
        public bool encrypted;
    }

    [Preserve]
    public class LoginWithPasswordRequest: Serializable
    {
        public string username;
        public string password;
        public bool encrypted;
        [JsonProperty("captcha_id")]
        public string captchaId;
        [JsonProperty("captcha_result")]
        public string captchaResult;
    }

    [Preserve]
    public class CreateDeviceGrantOTPRequest : Serializable
    {
        public string ticket;
    }

    [Preserve]
    public class GrantDeviceWithOTPRequest : Serializable
    {
        public string ticket;
        public string otp;
    }
}
