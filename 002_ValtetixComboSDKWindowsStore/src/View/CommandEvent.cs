/*
 * Payload classes for the in-process events that link ValtetixStore, ValtetixStoreManager and the
 * pay views; each is published with Event<T>.Invoke and delivered to methods marked BindEvent.
 */
using _Combo;
using PaymentStatus = Valtetix.ComboSDK.Windows.Store.Networking.Model.QueryPayment.PaymentStatus;
namespace Valtetix.ComboSDK.Windows.Store.View
{
    public class ProductInfoCommand : _Core.Event<ProductInfoCommand>
    {
        public string orderToken;
        public Order order;
        public ValtetixPurchaseOptions valtetixPurchaseOptions;
    }
    public class QRCodeCommand : _Core.Event<QRCodeCommand>
    {
        // 使用的支付方式：
        // 微信支付：PaymentMethods.WEIXIN_NATIVE
        // 支付宝支付：PaymentMethods.ALIPAY_QR_CODE
        public PaymentMethods paymentMethod;
        // 微信支付或支付宝付款二维码URL
        public string url;
        // 二维码授权失效时间
        public int timeExpire;
    }
    
    /// <summary>
    /// Each of the three pages shows itself only when type names it and hides otherwise, so one
    /// command switches the visible page.
    /// </summary>
    public class GoToViewCommand : _Core.Event<GoToViewCommand>
    {
        public PayViewType type;
        public Order order;
        public string productName;
        public string productValue;
    }
    
    public class QueryPaymentResultSCommand : _Core.Event<QueryPaymentResultSCommand>
    {
        // 支付状态
        public PaymentStatus status;
    }
    
    // 关闭支付页面命令
    public class ClosePayViewCommand : _Core.Event<ClosePayViewCommand>
    {
        
    }
}
