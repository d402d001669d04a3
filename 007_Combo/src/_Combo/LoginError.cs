/*
 * Represents a login failure reported by a third-party module. It holds an error type, the module
 * name, and an optional third-party code, message and cause. GetMessage turns the type into
 * localized user text. ToString builds a multi-line log string and skips the optional parts that
 * are missing. Tracking is on by default, but the constructor argument or the settable
 * EnableTracking can turn it off.
 */
using System;

namespace _Combo
{
    public class LoginError : ThirdPartyError
    {
        /// <summary>
        /// The UNKNOWN_ERROR default falls into the default branch of GetMessageByType.
        /// </summary>
        public LoginErrorType errorType = LoginErrorType.UNKNOWN_ERROR; // 错误类型
        public override String ModuleName { get; }
        public override int? ThirdPartyCode { get; }
        public override String ThirdPartyMessage { get; }
        public override Exception Cause { get; }
        public override Boolean EnableTracking { get; set; }

        public LoginError(String moduleName, LoginErrorType errorType = LoginErrorType.UNKNOWN_ERROR, int? thirdPartyCode = null, String thirdPartyMessage = "", Exception cause = null, Boolean enableTracking = true)
        {
            this.errorType = errorType;
            this.ModuleName = moduleName;
            this.ThirdPartyCode = thirdPartyCode;
            this.ThirdPartyMessage = thirdPartyMessage;
            this.Cause = cause;
            this.EnableTracking = enableTracking;
        }

        public override String GetMessage()
        {
            return GetMessageByType(this.errorType, this.ThirdPartyCode);
        }

        public override String ToString()
        {
            var str = "LoginError" +
                      string.Format("\ntype = {0}", this.errorType) +
                      "\nmoduleName = '" + this.ModuleName + "'";
            // The code line is written only when a code exists. The message line is written only
            // when the text is non-empty.
            if (this.ThirdPartyCode != null)
            {
                str += string.Format("\nthirdPartyCode = '{0}'", this.ThirdPartyCode);
            }
            if (!String.IsNullOrEmpty(this.ThirdPartyMessage))
            {
                str += "\nthirdPartyMessage = '" + this.ThirdPartyMessage + "'";
            }
            if (Cause != null)
            {
                str += string.Format("\ncause = {0}", Cause);
            }
            return str;
        }

        /// <summary>
        /// Three types map to their own translation keys. Every other type gets the unknown_error
        /// text, with the third-party code appended in parentheses when one exists. For example,
        /// UNKNOWN_ERROR with code 1001 yields the unknown_error text followed by "(1001)".
        /// </summary>
        private String GetMessageByType(LoginErrorType errorType, int? ThirdPartyCode = null)
        {
            switch (errorType)
            {
                case LoginErrorType.REAL_NAME_NOT_SUPPORT:
                    return _Core.I18n.T("real_name_required_error");
                case LoginErrorType.FEATURE_NOT_AVAILABLE:
                    return _Core.I18n.T("unsupported_login_method_error");
                case LoginErrorType.ACCOUNT_INVALID:
                    return _Core.I18n.T("credential_expired_error");
                default:
                    // The code is shown only in this branch; the three named types ignore it.
                    if (ThirdPartyCode != null)
                    {
                        return $"{_Core.I18n.T("unknown_error")}({ThirdPartyCode})";
                    }
                    return _Core.I18n.T("unknown_error");
            }
        }
    }
}
