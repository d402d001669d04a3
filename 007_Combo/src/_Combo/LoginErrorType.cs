/*
 * Kinds of login failure, with explicit values 0 to 3 and UNKNOWN_ERROR last.
 */
namespace _Combo
{
    public enum LoginErrorType
    {
        REAL_NAME_NOT_SUPPORT = 0,
        FEATURE_NOT_AVAILABLE = 1,
        ACCOUNT_INVALID = 2,
        UNKNOWN_ERROR = 3
    }
}
