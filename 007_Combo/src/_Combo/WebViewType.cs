/*
 * Kinds of web view, with explicit values 0 to 5.
 */
namespace _Combo
{
    public enum WebViewType
    {
        Announcement = 0,
        Complain = 1,
        GiftCode = 2,
        OtpCreateCaptcha = 3,
        PasswordCreateCaptcha = 4,
        LinkCreateCaptcha = 5
    }
}
