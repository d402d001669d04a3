/*
 * Main payment page: it shows the product, offers the methods allowed for the order, and for
 * Weixin or Alipay displays a QR code and polls the payment result. The order reaches it through
 * ShowTextInfo before Start, so Init can pick the buttons and the default method. Selecting a
 * method either requests a code through ValtetixStoreManager, which answers with a QRCodeCommand,
 * or redraws a cached one. A polling coroutine then queries every two seconds until a paid result
 * arrives via OnQueryResult, the page closes, or 60 seconds pass after the code expires. The close
 * and reorder paths report cancel, success or failure to the SDK.
 */
using System;
using System.Collections;
using _Combo;
using _Combo.Events;
using _Core;
using Valtetix.ComboSDK.Windows.Store.Networking;
using Valtetix.ComboSDK.Windows.Store.Networking.Model.QueryPayment;
using Valtetix.ComboSDK.Windows.Store.Tools;
using UnityEngine;
using UnityEngine.UI;
using Response = Valtetix.ComboSDK.Windows.Store.Networking.Model.QueryPayment.Response;

namespace Valtetix.ComboSDK.Windows.Store.View
{
    public class QRCodePayView : MonoBehaviour
    {
        // 二维码工具类
        private QRCodeTool codeTool = new QRCodeTool();

        // 取消按钮
        public Button cancelBtn;
        // 微信付款按钮
        public Button wxBtn;
        // 支付宝付款按钮
        public Button alipayBtn;
        // 沙盒付款按钮
        public Button sandboxBtn;
        // 过期面板
        public GameObject expiredPanel;
        // 沙盒页面
        public GameObject sandboxPanel;
        // 二维码区域
        public GameObject qrAndTipPanel;
        // 分组按钮
        public GameObject groupBtnPanel;
        // 沙盒按钮区域
        public RectTransform sandboxRectTransform;
        
        // 标题
        public Text titleText;
        // 微信按钮文本
        public Text wxBtnText;
        // 支付宝按钮文本
        public Text alipayBtnText;
        // 沙盒按钮文本
        public Text sandboxBtnText;
        // 商品名称
        public Text productNameText;
        // 商品金额
        public Text productValueText;
        // 支付提示语
        public Text payTipText;
        // 订单失效文本
        public HyperlinkText reorderText;
        // 过期文本提示
        public Text expiredText;
        // 过期图片
        public Image expiredImage;

        // 二维码图片
        public RawImage QRCodeImg;
        
        // 按钮选中背景图
        public Sprite selectedSprite;
        // 按钮背景图
        public Sprite normalSprite;
        
        // 支付可用方式
        private string [] methods;

        // 关闭后停止微信支付状态轮询
        private bool stopWeixinPolling = false;
        // 关闭后停止支付宝支付状态轮询
        private bool stopAlipayPolling = false;
        // 微信支付状态查询
        private bool isWeixinPolling = false;
        // 支付宝查询支付状态查询
        private bool isAlipayPolling = false;
        
        // 支付二维码深层链接的发行时间
        private long pollingTime;
        // 微信支付二维码有效期
        private long weixinTargetTime;
        // 支付宝支付二维码有效期
        private long alipayTargetTime;
        
        // 微信支付二维码url
        private string weixinUrl;
        // 支付宝支付二维码url
        private string alipayUrl;
        // 支付方式
        private string method = ValtetixStoreManager.Instance.GetPaymentMethod(PaymentMethods.WEIXIN_NATIVE);
        
        // 订单对象
        private Order order;
        // orderToken对象
        private string orderToken;

        /// <summary>
        /// Registering in Awake rather than Start binds the handlers before Start runs Init, which
        /// needs the data ShowTextInfo stores.
        /// </summary>
        void Awake()
        {
            EventSystem.Register(this);
        }
        
        // Start is called before the first frame update
        void Start()
        {
            titleText.text = I18n.T("payment_qrcode_title");
            wxBtnText.text = I18n.T("weixin_pay_button");
            alipayBtnText.text = I18n.T("alipay_button");
            sandboxBtnText.text = I18n.T("sandbox_payment_button");
            expiredText.text = I18n.T("payment_qrcode_expired_text_above_qrcode");
            reorderText.text = I18n.T("payment_qrcode_expired_text");
            
            cancelBtn.onClick.AddListener(OnClose);
            wxBtn.onClick.AddListener(OnWeixinPay);
            alipayBtn.onClick.AddListener(OnAlipayPay);
            sandboxBtn.onClick.AddListener(OnSandboxPay);
            
            // Init runs after the texts and listeners are set because it may call OnWeixinPay or
            // OnAlipayPay at once, and it depends on methods and order already set by
            // ShowTextInfo.
            Init();
        }

        void OnDestroy()
        {
            EventSystem.UnRegister(this);
            this.cancelBtn.onClick.RemoveListener(OnClose);
            this.wxBtn.onClick.RemoveListener(OnWeixinPay);
            this.alipayBtn.onClick.RemoveListener(OnAlipayPay);
            this.sandboxBtn.onClick.RemoveListener(OnSandboxPay);
        }
         
        // 关闭当前页面
        public void OnClose()
        {
            // Polling stops at once, but the page stays open until the status query returns; the
            // callback's outcome decides which SDK event is raised.
            stopWeixinPolling = true;
            stopAlipayPolling = true;
            // method is the last selected one, so only that method's status is queried.
            ValtetixStoreClient.QueryPayment(this.orderToken, method,
                result =>
                {
                    if (result.Data.paymentStatus == "pending")
                    {
                        Event<PurchaseCancelEvent>.Invoke();
                    }

                    else if (result.Data.paymentStatus == "paid")
                    {
                        Event<PurchaseSuccessEvent>.Invoke(new PurchaseSuccessEvent()
                        {
                            orderId = order.orderId
                        });
                    }
                    else
                    {
                        // Any status other than pending or paid counts as a failure; the final
                        // StoreError argument is true here, while the expired-order path passes
                        // false.
                        var error = new InternalError(I18n.T("iap_payment_failed"), new StoreError(order, "valtetix_store", null, "", null, true));
                        Event<PurchaseFailedEvent>.Invoke(new PurchaseFailedEvent()
                        {
                            error = error
                        });
                    }
                    
                    // Closing is published in both callbacks after the purchase outcome, so
                    // PayView is destroyed only once the result is known.
                    Event<ClosePayViewCommand>.Invoke(new ClosePayViewCommand());
                },
                err =>
                {
                    Event<PurchaseFailedEvent>.Invoke(new PurchaseFailedEvent()
                    {
                        error = err
                    });
                    
                    Event<ClosePayViewCommand>.Invoke(new ClosePayViewCommand());
                }
            );
        }

        // 重新发起订单
        public void OnNewOrder()
        {
            // Reached through the reorder link installed by SetHyperlinkActionsDelayed; it reports
            // the expired order as failed and then closes the prefab.
            var error = new InternalError(I18n.T("order_expired_toast"), new StoreError(order, "valtetix_store", null, "", null, false));
            Event<PurchaseFailedEvent>.Invoke(new PurchaseFailedEvent()
            {
                error = error
            });
            
            Event<ClosePayViewCommand>.Invoke(new ClosePayViewCommand());

            stopWeixinPolling = true;
            stopAlipayPolling = true;
        }
        
        // 选择微信支付
        public void OnWeixinPay()
        {
            // Shows the QR area even when Init opened on the sandbox panel, and marks Weixin as
            // the selected button.
            qrAndTipPanel.gameObject.SetActive(true);
            method = ValtetixStoreManager.Instance.GetPaymentMethod(PaymentMethods.WEIXIN_NATIVE);
            wxBtn.GetComponent<Image>().sprite = selectedSprite;
            alipayBtn.GetComponent<Image>().sprite = normalSprite;
            sandboxBtn.GetComponent<Image>().sprite = normalSprite;
            payTipText.text = I18n.T("weixin_pay_qrcode_text");
            
            // A code is requested only while none is cached; later selections redraw the cached
            // URL, and ShowQRCode(QRCodeCommand) fills the cache when the server replies.
            if (string.IsNullOrEmpty(weixinUrl))
            {
                ValtetixStoreManager.Instance.RequestPayment(orderToken,method);
            }
            else
            {
                ShowQRCode( method, weixinUrl);
            }
        }

        // 选择支付宝支付
        public void OnAlipayPay()
        {
            qrAndTipPanel.gameObject.SetActive(true);
            method = ValtetixStoreManager.Instance.GetPaymentMethod(PaymentMethods.ALIPAY_QR_CODE);
            alipayBtn.GetComponent<Image>().sprite = selectedSprite;
            wxBtn.GetComponent<Image>().sprite = normalSprite;
            sandboxBtn.GetComponent<Image>().sprite = normalSprite;
            payTipText.text = I18n.T("alipay_qrcode_text");
            
            // Same caching rule as for Weixin, using alipayUrl.
            if (string.IsNullOrEmpty(alipayUrl))
            {
                ValtetixStoreManager.Instance.RequestPayment(orderToken,method);
            }
            else
            {
                ShowQRCode( method, alipayUrl);
            }
        }

        // 选择沙盒支付
        public void OnSandboxPay()
        {
            // The sandbox pays on a separate page, so this only records the method and hands the
            // product text to SandboxView; this page then hides itself in ShowPayView because the
            // type is not PAY_FORM, which also halts its coroutines.
            method = ValtetixStoreManager.Instance.GetPaymentMethod(PaymentMethods.VALTETIX_SANDBOX);
            sandboxBtn.GetComponent<Image>().sprite = selectedSprite;
            wxBtn.GetComponent<Image>().sprite = normalSprite;
            alipayBtn.GetComponent<Image>().sprite = normalSprite;
            Event<GoToViewCommand>.Invoke(new GoToViewCommand()
            {
                type = PayViewType.PAY_SANDBOX,
                productName = productNameText.text,
                productValue = productValueText.text
            });
        }
        
        [_Core.EventSystem.BindEvent]
        public void OnQueryResult(QueryPaymentResultSCommand action)
        {
            // Stops both polling loops before switching to the success page, and passes order on
            // because PurchaseSuccessView needs its id when closed.
            if (action.status == PaymentStatus.PAID)
            {
                stopWeixinPolling = true;
                stopAlipayPolling = true;
                Event<GoToViewCommand>.Invoke(new GoToViewCommand()
                {
                    type = PayViewType.PAY_SUCCESS,
                    order = order,
                    productName = productNameText.text,
                    productValue = productValueText.text
                });
            }
        }
        
        [_Core.EventSystem.BindEvent]
        public void ShowTextInfo(ProductInfoCommand action)
        {
            orderToken = action.orderToken;
            methods = action.valtetixPurchaseOptions.paymentMethods;
            order = action.order;
            productNameText.text = action.order.productName;
            // amount is divided by 100.0 and printed with two decimals, so an amount of 648 shows
            // as ￥6.48.
            productValueText.text = "￥" + (action.order.amount / 100.0).ToString("F2");
        }
        
        [_Core.EventSystem.BindEvent]
        public void ShowPayView(GoToViewCommand action)
        {
            // Hides this page while the sandbox or success page is shown; on a return to PAY_FORM
            // the product text is restored from the command.
            if (action.type != PayViewType.PAY_FORM)
            {
                this.gameObject.SetActive(false);
                return;
            }
            
            this.gameObject.SetActive(true);
            productNameText.text = action.productName;
            productValueText.text = action.productValue;
        }
        
        // 显示二维码
        [_Core.EventSystem.BindEvent]
        public void ShowQRCode(QRCodeCommand action)
        {
            // 防止二维码绘制未完成重复绘制
            if (!codeTool.isEncodeing())
            {
                // Skipped entirely while an earlier code is still being encoded, so a command
                // arriving then is dropped, URL included.
                if (action.paymentMethod == PaymentMethods.WEIXIN_NATIVE)
                {
                    weixinUrl = action.url;
                    weixinTargetTime = action.timeExpire;
                    // pollingTime is shared by both loops and set to the expiry of the code
                    // received last; polling ends 60 seconds after it.
                    pollingTime = weixinTargetTime;
                    isWeixinPolling = true;
                    isAlipayPolling = false;
                    // Started by name so the matching StopCoroutine(string) calls can end it.
                    StartCoroutine("WeixinPolling");
                }else if(action.paymentMethod == PaymentMethods.ALIPAY_QR_CODE){
                    alipayUrl = action.url;
                    alipayTargetTime = action.timeExpire;
                    pollingTime = alipayTargetTime;
                    isAlipayPolling = true;
                    isWeixinPolling = false;
                    StartCoroutine("AlipayPolling");
                    StopCoroutine("WeixinPolling");
                }
                
                // Encodes at 300 by 300 pixels; getQRCode then waits for the result and assigns it
                // to QRCodeImg.
                codeTool.EncodeQRCode(action.url,new Vector2Int(300,300));
                StartCoroutine(getQRCode());
            }
        }

        // 初始化页面
        private void Init()
        {
            // With no allowed methods the purchase fails immediately and the prefab closes before
            // any page is usable.
            if (methods == null || methods.Length == 0)
            {
                var error = new InternalError( I18n.T("iap_payment_method_unavailable_error"),new StoreError(order, "valtetix_store", null, "", null, true));
                Event<PurchaseFailedEvent>.Invoke(new PurchaseFailedEvent()
                {
                    error = error
                });
                Event<ClosePayViewCommand>.Invoke(new ClosePayViewCommand());
                return;
            }
            
            // Each flag is true only if the exact method string appears in methods; unknown
            // strings still count toward methods.Length below.
            bool weixinMethodIsAvailiable = Array.Exists(methods, e => e == ValtetixStoreManager.Instance.GetPaymentMethod(PaymentMethods.WEIXIN_NATIVE));
            bool alipayMethodIsAvailiable = Array.Exists(methods, e => e == ValtetixStoreManager.Instance.GetPaymentMethod(PaymentMethods.ALIPAY_QR_CODE));
            bool sandBoxMethodIsAvailiable = Array.Exists(methods, e => e == ValtetixStoreManager.Instance.GetPaymentMethod(PaymentMethods.VALTETIX_SANDBOX));
            
            wxBtn.gameObject.SetActive(weixinMethodIsAvailiable);
            alipayBtn.gameObject.SetActive(alipayMethodIsAvailiable);
            sandboxBtn.gameObject.SetActive(sandBoxMethodIsAvailiable);

            // The sandbox takes precedence over the QR methods when present, so the page opens on
            // the sandbox panel and no QR request is made.
            if (sandBoxMethodIsAvailiable)
            {
                qrAndTipPanel.gameObject.SetActive(false);
                sandboxPanel.gameObject.SetActive(true);
                // Length counts every entry, so with only the sandbox method the button row is
                // hidden, and with the sandbox plus one other entry the sandbox button is widened
                // to 280.
                if (methods.Length == 1)
                {
                    groupBtnPanel.SetActive(false);
                }else if (methods.Length == 2)
                {
                    sandboxRectTransform.sizeDelta = new Vector2(280, sandboxRectTransform.sizeDelta.y);
                }
            }
            else
            {
                sandboxPanel.gameObject.SetActive(false);
                qrAndTipPanel.gameObject.SetActive(true);
                // Without Weixin, Alipay is selected, which also happens when the list holds only
                // unrecognized strings; with both QR methods Weixin is the default.
                if (!weixinMethodIsAvailiable)
                {
                    method = ValtetixStoreManager.Instance.GetPaymentMethod(PaymentMethods.ALIPAY_QR_CODE);
                    OnAlipayPay();
                }
                else if (!alipayMethodIsAvailiable)
                {
                    method = ValtetixStoreManager.Instance.GetPaymentMethod(PaymentMethods.WEIXIN_NATIVE);
                    OnWeixinPay();
                }
                else
                {
                    OnWeixinPay();
                }
            }
        }

        // 显示二维码
        private void ShowQRCode(string method, string url)
        {
            // 防止二维码绘制未完成重复绘制
            if (!codeTool.isEncodeing())
            {
                // Redraws a cached code without a new request; polling is restarted only if the
                // selected method's loop is not already flagged as running.
                codeTool.EncodeQRCode(url, new Vector2Int(300, 300));
                StartCoroutine(getQRCode());
                if (method == ValtetixStoreManager.Instance.GetPaymentMethod(PaymentMethods.WEIXIN_NATIVE))
                {
                    if (!isWeixinPolling)
                    {
                        StartCoroutine("WeixinPolling");
                        StopCoroutine("AlipayPolling");
                        isWeixinPolling = true;
                        isAlipayPolling = false;
                    }
                }else
                {
                    // Every method other than Weixin is treated as Alipay here.
                    if (!isAlipayPolling)
                    {
                        StartCoroutine("AlipayPolling");
                        StopCoroutine("WeixinPolling");
                        isAlipayPolling = true;
                        isWeixinPolling = false;
                    }
                }
            }
        }
        
        // 二维码生成，如果等待生成完成交给unity之后显示
        private IEnumerator getQRCode()
        {
            // Checks once per frame until the tool returns an image, then shows it.
            while (true)
            {
                if (codeTool.GetQRimage() != null)
                {
                    QRCodeImg.texture = codeTool.GetQRimage();
                    break;
                }
                yield return 0;
            }
        }

        // 微信支付状态轮询，二维码过期60秒后停止
        private IEnumerator WeixinPolling()
        {
            while (!stopWeixinPolling)
            {
                // Unix seconds, compared directly with the expiry from timeExpire. For example, a
                // code expiring at T shows the expired panel from T on; the loop still sends the
                // query of the tick at T+60, because the stop flag is only checked at the loop
                // top.
                long now = DateTimeOffset.Now.ToUnixTimeSeconds();
                if (now >= pollingTime + 60)
                {
                    stopWeixinPolling = true;
                }
                
                if (now >= weixinTargetTime)
                {
                    // 过期状态
                    expiredImage.gameObject.SetActive(true);
                    expiredText.gameObject.SetActive(true);
                    payTipText.gameObject.SetActive(false);
                    expiredPanel.SetActive(true);
                    // Runs on every two-second tick while expired, so the reorder link's action is
                    // set again each time.
                    StartCoroutine(SetHyperlinkActionsDelayed());
                }

                // Each tick sends one query; a paid answer comes back as a
                // QueryPaymentResultSCommand handled by OnQueryResult.
                ValtetixStoreManager.Instance.QueryPayment(orderToken,method);
                yield return new WaitForSeconds(2);
            }
        }

        // 支付宝支付状态轮询，二维码过期60秒后停止
        private IEnumerator AlipayPolling()
        {
            while (!stopAlipayPolling)
            {
                long now = DateTimeOffset.Now.ToUnixTimeSeconds();
                if (now >= pollingTime + 60)
                {
                    stopAlipayPolling = true;
                }
                
                if (now >= alipayTargetTime)
                {
                    // 过期状态
                    expiredImage.gameObject.SetActive(true);
                    expiredText.gameObject.SetActive(true);
                    payTipText.gameObject.SetActive(false);
                    expiredPanel.SetActive(true);
                    StartCoroutine(SetHyperlinkActionsDelayed());
                }
                else
                {
                    // Clears the expired UI while the Alipay code is still valid, for example
                    // after a fresh code has replaced an expired one.
                    expiredImage.gameObject.SetActive(false);
                    expiredText.gameObject.SetActive(false);
                    payTipText.gameObject.SetActive(true);
                    expiredPanel.SetActive(false);
                }

                ValtetixStoreManager.Instance.QueryPayment(orderToken,method);
                yield return new WaitForSeconds(2);
            }
        }
        
        // 文本设置监听重新发起订单
        private IEnumerator SetHyperlinkActionsDelayed()
        {
            // The click actions are installed one frame after the expired panel was activated.
            yield return null;
            // 存储行动的字典
            reorderText.SetHyperlinkClickActions(new System.Collections.Generic.Dictionary<string, Action<string>>
            {
                { "reorder", _ => OnNewOrder() }
            });
        }
    }
}
