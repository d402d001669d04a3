using Valtetix.ComboSDK.Windows.Account.Model.VO;
using _Core;

namespace Valtetix.ComboSDK.Windows.Account.View
{
    public class PhoneLoginCommand : Event<PhoneLoginCommand>
    {
        /// <summary>
        /// 手机号
        /// </summary>
        public string mobile;

        /// <summary>
        /// 短信验证码
        /// </summary>
        public string otp;

        /// <summary>
        /// 动作，可用于判断是否合法 { "register", "login", "login_or_register" }
        /// </summary>
        public string action;
    }

    /// <summary>
    /// Raised both when the player closes the window and when a login flow finishes; userCancel
    /// tells these apart.
    /// </summary>
    public class CloseWindowCommand : Event<CloseWindowCommand>
    {
        /// <summary>
        /// 是否是用户自行关闭
        /// </summary>
        public bool userCancel;
    }

    /// <summary>
    /// Raised by saved-account tap, auto-login and device grant; the mediator verifies the token
    /// with the server.
    /// </summary>
    public class TokenLoginCommand : Event<TokenLoginCommand>
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string userId;

        /// <summary>
        /// 登录令牌
        /// </summary>
        public string token;
    }
}
