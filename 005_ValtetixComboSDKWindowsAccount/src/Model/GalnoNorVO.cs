/*
 * Plain field-only value classes for account views. They carry a user id and token, a masked
 * mobile, an OTP action, a device-grant ticket and a linked Credential. None of them has behavior,
 * so every reference field stays null until a caller sets it.
 */
using _Combo;

namespace Valtetix.ComboSDK.Windows.Account.Model.VO
{
    public class UserHistoryVO
    {
        public string userId;
        public string token;
        public string mobileMask;
    }

    public class RealNameVO
    {
        public string userId;
        public string token;
    }

    public class PhoneLoginVO
    {
        public string otpAction;
    }

    public class PasswordLoginVO
    {
        public string mobile;
        public string deviceGrantTicket;
    }

    public class LinkRealNameVO
    {
        public string userId;
        public string token;
        public Credential linkCredential;
    }
}
