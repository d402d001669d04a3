namespace Valtetix.ComboSDK.Windows.Store
{
    /// <summary>
    /// ValtetixStoreManager.GetPaymentMethod gives each its wire name.
    /// </summary>
    public enum PaymentMethods
    {
        WEIXIN_NATIVE,
        ALIPAY_QR_CODE,
        VALTETIX_SANDBOX,
    }
}
