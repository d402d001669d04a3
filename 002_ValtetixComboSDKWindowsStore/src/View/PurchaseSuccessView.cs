/*
 * Final page shown after a paid result. It appears when a GoToViewCommand of type PAY_SUCCESS
 * arrives, fills in the product text and keeps the order. Its cancel button reports the success
 * with that order id before closing the whole pay view.
 */
using _Combo;
using _Combo.Events;
using _Core;
using UnityEngine;
using UnityEngine.UI;

namespace Valtetix.ComboSDK.Windows.Store.View
{
    public class PurchaseSuccessView : MonoBehaviour
    {
        // 取消按钮
        public Button cancelBtn;
        // 标题
        public Text titleText;
        // 支付成功标题
        public Text paymentSuccessText;
        // 提示语
        public Text tipText;
        // 商品名称
        public Text productNameTxt;
        // 商品价值
        public Text productValueTxt;

        // 订单数据
        private Order order;
        
        void Awake()
        {
            EventSystem.Register(this);
            // Starts hidden, with registration done first so that only GoToViewCommand decides
            // when it shows.
            this.gameObject.SetActive(false);
        }
        
        private void Start()
        {
            titleText.text = I18n.T("payment_qrcode_title");
            paymentSuccessText.text = I18n.T("payment_successful_title");
            tipText.text = I18n.T("payment_successful_text");
            cancelBtn.onClick.AddListener(OnClose);
        }
        
        void OnDestroy()
        {
            EventSystem.UnRegister(this);
            this.cancelBtn.onClick.RemoveListener(OnClose);
        }
        
        // 关闭当前页面
        public void OnClose()
        {
            // order comes from the last PAY_SUCCESS command, so OnClose relies on ShowPayView
            // having run first.
            Event<PurchaseSuccessEvent>.Invoke(new PurchaseSuccessEvent()
            {
                orderId = order.orderId
            });
            
            Event<ClosePayViewCommand>.Invoke();
        }
        
        [_Core.EventSystem.BindEvent]
        public void ShowPayView(GoToViewCommand action)
        {
            // Any other page type hides this one, so only one page is visible at a time.
            if (action.type != PayViewType.PAY_SUCCESS)
            {
                this.gameObject.SetActive(false);
                return;
            }
            
            this.gameObject.SetActive(true);
            productNameTxt.text = action.productName;
            productValueTxt.text = action.productValue;
            order = action.order;
        }
    }
}
