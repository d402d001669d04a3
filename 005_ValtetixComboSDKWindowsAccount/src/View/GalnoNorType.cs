/*
 * View identifiers and event payload classes for the account views. Each class derives from
 * Event<T> over itself, so each one is a distinct event type. Its fields carry request data and,
 * for some, success and failure callbacks. Both enums start at 1, so a default value of 0 names no
 * member.
 */
using System;
using _Combo;
using _Core;

namespace Valtetix.ComboSDK.Windows.Account.View
{
    public enum GalnoNorViewType
    {
        PHONE = 1,
        TOKEN = 2,
        WELCOME = 3,
        REALNAME = 4,
        GRANT = 5,
        LINK = 6,
        LINK_REALNAME = 7,
    }

    public enum GalnoNorPhoneLoginViewType
    {
        CAPTCHA = 1,
        PASSWORD = 2,
    }

    public class RealNameCommand : Event<RealNameCommand>
    {
        public string userId;
        public string token;
        public string realName;
        public string identityCard;
        public bool encrypted;
    }

    public class CreateCaptchaCommand : Event<CreateCaptchaCommand>
    {
        public string account;
        public string action;
        /// <summary>
        /// OnSuccess receives the whole captcha response, while CreateLoginOTPCommand and
        /// CreateDeviceGrantOTPCommand hand back a single string.
        /// </summary>
        public System.Action<Model.Net.CreateCaptchaResponse> OnSuccess;
        public System.Action OnFail;
    }

    public class CreateLoginOTPCommand : Event<CreateLoginOTPCommand>
    {
        public string mobile;
        public string captchaId;
        public string captchaResult;
        public System.Action<string> OnSuccess;
        public System.Action OnFail;
    }

    public class DeleteUserHistoryCommand : Event<DeleteUserHistoryCommand>
    {
        public string userId;
    }

    /// <summary>
    /// Has no fields; raising the event is the whole signal.
    /// </summary>
    public class RefreshViewCommand : Event<RefreshViewCommand>
    {
    }

    public class GoToViewCommand : Event<GoToViewCommand>
    {
        public GalnoNorViewType viewType;
        /// <summary>
        /// Untyped, so the receiver has to cast it according to viewType, and a mismatched pair
        /// fails only at runtime.
        /// </summary>
        public object vo;
    }

    public class PasswordLoginCommand : Event<PasswordLoginCommand>
    {
        public string username;
        public string password;
        public bool encrypted;
        public string captchaId;
        public string captchaResult;
    }

    public class CreateDeviceGrantOTPCommand : Event<CreateDeviceGrantOTPCommand>
    {
        public string ticket;
        public System.Action<string> OnSuccess;
        public System.Action OnFail;
    }

    public class GrantDeviceWithOTPCommand : Event<GrantDeviceWithOTPCommand>
    {
        public string ticket;
        public string otp;
    }

    public class LinkIdentityCommand : Event<LinkIdentityCommand>
    {
        public string mobile;
        public string otp;
        public string action;
        /// <summary>
        /// The Credential to link; LinkRealNameCommand carries the same type as linkCredential.
        /// </summary>
        public Credential credential;
    }

    public class LinkIdentitySuccessCommand : Event<LinkIdentitySuccessCommand>
    {
        public Credential credential;
    }

    public class ShowLoginViewCommand : Event<ShowLoginViewCommand>
    {
    }

    public class LinkRealNameCommand : Event<LinkRealNameCommand>
    {
        public string userId;
        public string token;
        public string realName;
        public string identityCard;
        public bool encrypted;
        public Credential linkCredential;
    }
}
