/*
 * Sandbox page for simulated payment. It stays hidden until a GoToViewCommand of type PAY_SANDBOX
 * arrives, and it takes the order token from ProductInfoCommand. On confirm it asks the server for
 * a sandbox payment. ValtetixStoreManager then queries the result once, and a paid answer moves
 * the flow to the success page via QRCodePayView.OnQueryResult. Cancel reports a cancelled
 * purchase and closes everything without querying.
 */
using _Combo;
using _Combo.Events;
using _Core;
using UnityEngine;
using UnityEngine.UI;

namespace Valtetix.ComboSDK.Windows.Store.View
{
    public class SandboxView : MonoBehaviour
    {
        // 取消按钮
        public Button cancelBtn;
        // 确认按钮
        public Button confirmBtn;
        // 标题
        public Text titleText;
        // 沙盒模拟付款提示
        public Text tipText;
        // 确认按钮文本
        public Text confirmText;
        // 商品名称
        public Text productNameTxt;
        // 商品价值
        public Text productValueTxt;

        /// <summary>
        /// Set by ShowTextInfo when the prefab is created; OnConfirm sends it with the request.
        /// </summary>
        private string orderToken;
        
        void Awake()
        {
            EventSystem.Register(this);
            this.gameObject.SetActive(false);
        }
        
        // Start is called before the first frame update
        void Start()
        {
            titleText.text = I18n.T("sandbox_payment_title");
            tipText.text = I18n.T("sandbox_payment_text");
            confirmText.text = I18n.T("confirm_payment_button");
            
            cancelBtn.onClick.AddListener(OnClose);
            confirmBtn.onClick.AddListener(OnConfirm);
        }

        void OnDestroy()
        {
            EventSystem.UnRegister(this);
            this.cancelBtn.onClick.RemoveListener(OnClose);
            this.confirmBtn.onClick.RemoveListener(OnConfirm);
        }
        
        // 关闭当前页面
        public void OnClose()
        {
            // Unlike the QR page, cancel here reports cancellation directly without asking the
            // server for the payment status.
            Event<PurchaseCancelEvent>.Invoke();
            Event<ClosePayViewCommand>.Invoke();
        }


        public void OnConfirm()
        {
            // A request failure or an unpaid result raises no event, so the page stays open and
            // the user may confirm again.
            ValtetixStoreManager.Instance.RequestPayment(orderToken, ValtetixStoreManager.Instance.GetPaymentMethod(PaymentMethods.VALTETIX_SANDBOX));
        }
        
        [_Core.EventSystem.BindEvent]
        public void ShowPayView(GoToViewCommand action)
        {
            // Other page types hide this view.
            if (action.type != PayViewType.PAY_SANDBOX)
            {
                this.gameObject.SetActive(false);
                return;
            }
            
            this.gameObject.SetActive(true);
            productNameTxt.text = action.productName;
            productValueTxt.text = action.productValue;
        }
        
        [_Core.EventSystem.BindEvent]
        public void ShowTextInfo(ProductInfoCommand action)
        {
            orderToken = action.orderToken;
        }
    }
}
