/*
 * Turns a chosen payment method into backend calls and view events. RequestPayment asks the server
 * for payment data. Depending on the method string, it then either publishes a QRCodeCommand with
 * the code URL and expiry or, for the sandbox, checks the result once straight away. QueryPayment
 * publishes a paid result as a QueryPaymentResultSCommand. GetPaymentMethod supplies the method
 * strings that both the calls and the views compare against.
 */
using Valtetix.ComboSDK.Windows.Store.Networking;
using Valtetix.ComboSDK.Windows.Store.Networking.Model.QueryPayment;
using Valtetix.ComboSDK.Windows.Store.Networking.Model.RequestPayment;
using Valtetix.ComboSDK.Windows.Store.View;
using UnityEngine;
using _Core;
using WeixinNativePaymentArgs = Valtetix.ComboSDK.Windows.Store.Networking.Model.RequestPayment.WeixinNativePaymentArgs;

namespace Valtetix.ComboSDK.Windows.Store
{
    public class ValtetixStoreManager : _Core.Singleton<ValtetixStoreManager>
    {
        /// <summary>
        /// Backing field for GetInstance, created on the first call.
        /// </summary>
        private static ValtetixStoreManager _instance;
        
        // The class constructor can be private
        private ValtetixStoreManager() { }
        
        // get an instance of the class
        // 获取实例
        public static ValtetixStoreManager GetInstance()
        {
            if (_instance == null)
            {
                if (_instance == null)
                {
                    // Only reachable from here, since the constructor is private.
                    _instance = new ValtetixStoreManager();
                }
            }
            return _instance;
        }
        
        /// <summary>
        /// 发起支付请求
        /// </summary>
        /// <param name="orderToken"></param>
        /// <param name="method">支付方式（包括以下几种）
        /// 微信原生扫码支付：weixin_native
        /// 支付宝二维码模拟器：alipay_qr_code
        /// Seayoo模拟器：valtetix_sandbox
        /// </param>
        public void RequestPayment(string orderToken, string method)
        {
            // Failures reach the empty error callback, so no view event is raised; a method string
            // matching none of the three branches likewise produces nothing.
            ValtetixStoreClient.RequestPayment(orderToken, method, resp =>
            {
                // 微信支付
                PaymentMethods methods = PaymentMethods.WEIXIN_NATIVE;
                if (method == GetPaymentMethod(PaymentMethods.WEIXIN_NATIVE))
                {
                    methods = PaymentMethods.WEIXIN_NATIVE;
                    // The response's paymentArgs is cast to the type matching the requested
                    // method; a payload of another type would throw inside the callback.
                    WeixinNativePaymentArgs paymentArgs = (WeixinNativePaymentArgs)resp.Data.paymentArgs;
                    // QRCodePayView.ShowQRCode(QRCodeCommand) receives this, caches the URL and
                    // expiry, and starts polling.
                    Event<QRCodeCommand>.Invoke(new QRCodeCommand
                    {
                        paymentMethod = methods,
                        url = paymentArgs.codeUrl,
                        timeExpire = paymentArgs.timeExpire
                    });
                }
                // 支付宝支付
                else if (method == GetPaymentMethod(PaymentMethods.ALIPAY_QR_CODE))
                {
                    methods = PaymentMethods.ALIPAY_QR_CODE;
                    AlipayQrCodePaymentArgs paymentArgs = (AlipayQrCodePaymentArgs)resp.Data.paymentArgs;
                    Event<QRCodeCommand>.Invoke(new QRCodeCommand
                    {
                        paymentMethod = methods,
                        url = paymentArgs.qrCode,
                        timeExpire = paymentArgs.timeExpire
                    });
                }
                // 模拟器Sandbox
                else if (method == GetPaymentMethod(PaymentMethods.VALTETIX_SANDBOX))
                {
                    methods = PaymentMethods.VALTETIX_SANDBOX;
                    // SandBox Poling
                    QueryPayment(orderToken, GetPaymentMethod(methods));
                }
            },
            error =>
            {
            });
        }
        
        /// <summary>
        ///  支付结果确认
        /// </summary>
        /// <param name="orderToken"></param>
        /// <param name="method"> 支付方式 </param>
        public void QueryPayment(string orderToken,string method)
        {
            // Only a status of exactly "paid" publishes an event; any other status, or an error,
            // is silent, so callers that poll simply ask again on their next tick.
            ValtetixStoreClient.QueryPayment( orderToken, method, result =>
            {
                if (result.Data.paymentStatus == "paid")
                {
                    PaymentStatus status = PaymentStatus.PAID;
                    Event<QueryPaymentResultSCommand>.Invoke(new QueryPaymentResultSCommand
                    {
                        status= status,
                    });
                }
            }, 
            error =>
            {
            });
        }
        
        /// <summary>
        /// 获取支付方式
        /// </summary>
        /// <param name="paymentMethods"></param>
        /// <returns></returns>
        public string GetPaymentMethod(PaymentMethods paymentMethods)
        {
            // 微信支付
            switch (paymentMethods)
            {
                // These strings are sent to the server and compared with the entries of
                // ValtetixPurchaseOptions.paymentMethods in QRCodePayView.Init, so they must match
                // both.
                case PaymentMethods.WEIXIN_NATIVE:
                    return "weixin_native";
                // 支付宝支付
                case PaymentMethods.ALIPAY_QR_CODE:
                    return "alipay_qr_code";
                // 模拟器Sandbox
                case PaymentMethods.VALTETIX_SANDBOX:
                    return "valtetix_sandbox";
            }

            // Any enum value without a case falls through to an empty string, which matches none
            // of the method comparisons elsewhere.
            return "";
        }
    }
}
