// Stand-in for TapTap's common SDK: error codes carried by TapException.
namespace TapTap.Common
{
    public enum TapErrorCode
    {
        ERROR_CODE_UNDEFINED = 80000,
        ERROR_CODE_UNINITIALIZED = 80001,
        ERROR_CODE_LOGIN_CANCEL = 80002
    }
}
