namespace Valtetix.ComboSDK.Windows.Lenovo
{
    /// <summary>
    /// Return codes of LGSDKLogin: 0 and 20 mean the result comes through the init callback.
    /// </summary>
    public enum LenovoLoginResultCode
    {
        RESULT_CODE0_SUCCESS = 0,
        RESULT_CODE10_LOGIN_BREAK = 10,
        RESULT_CODE20_LOGIN_CALLBACK = 20,
        RESULT_CODE30_ARGUMENTSERROR = 30,
    }

    /// <summary>
    /// Return codes of LGSDKPay: 0 means the result comes through the pay callback.
    /// </summary>
    public enum LenovoPurchaseResultCode
    {
        RESULT_CODE0_SUCESS_PAY = 0,
        RESULT_CODE30_ARGUMENTSERROR = 30,
    }
}
