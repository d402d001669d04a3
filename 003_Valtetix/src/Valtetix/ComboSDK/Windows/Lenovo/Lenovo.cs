/*
 * Adapts the Lenovo PC SDK to the combo SDK's identity, feature and store interfaces by forwarding
 * setup, login, logout and purchase to LenovoManager. Setup with SetupOptions initializes the
 * native SDK and registers its callbacks, so it has to run before login or purchase. Their results
 * arrive later as events raised by LenovoManager.
 */
using AOT;
using Valtetix.ComboSDK.Windows;
using _Combo;
using UnityEngine;
using UnityEngine.Scripting;

namespace Valtetix.ComboSDK.Windows.Lenovo
{
    [Preserve]
    public class Lenovo : _Core.Singleton<Lenovo>, IdP, IFeature, IStore
    {
        public void Setup(_Combo.SetupOptions opts)
        {
            Init();
        }

        public void Setup(StoreParameters storeParameters)
        {
        }


        #region IdP
        public void OnSignIn(bool isSuccess)
        {
            // 无须实现
        }

        public void Login()
        {
            _Core.Singleton<LenovoManager>.Instance.Login();
        }

        public void Logout()
        {
            _Core.Singleton<LenovoManager>.Instance.Logout();
        }
        #endregion

        #region IStore
        public void Purchase(string orderToken, _Combo.Order order, _Combo.PurchaseOptions purchaseOptions)
        {
            // The cast throws InvalidCastException when another options type is passed, so callers
            // must pass LenovoPCPurchaseOptions.
            _Combo.LenovoPCPurchaseOptions lenovoPCPurchaseOptions = (_Combo.LenovoPCPurchaseOptions)purchaseOptions;
            _Core.LenovoPurchaseRequest param;
            // Both branches build the same request from the order; the second also copies
            // extraCommonParam. totalFee uses integer division, so an amount of 1999 becomes 19
            // and any remainder below 100 is dropped.
            if (lenovoPCPurchaseOptions.extraCommonParam == null)
            {
                param = new _Core.LenovoPurchaseRequest
                {
                    notifyUrl = lenovoPCPurchaseOptions.notifyUrl,
                    outTradeNo = order.orderId,
                    totalFee = order.amount / 100,
                    subject = order.productName,
                };
            }
            else
            {
                param = new _Core.LenovoPurchaseRequest
                {
                    notifyUrl = lenovoPCPurchaseOptions.notifyUrl,
                    outTradeNo = order.orderId,
                    totalFee = order.amount / 100,
                    subject = order.productName,
                    extraCommonParam = lenovoPCPurchaseOptions.extraCommonParam,
                };
            }
            LenovoManager.GetInstance().Purchase(order, param);

        }

        public string GetStore()
        {
            return "lenovo_pc";
        }
        #endregion

        public bool IsFeatureAvailable(_Combo.Feature feature)
        {
            // Only LINK_IDENTITY is reported as available, yet LinkIdentity itself does nothing.
            return feature == _Combo.Feature.LINK_IDENTITY;
        }

        public void LinkIdentity(_Combo.Credential credential)
        {
        }

        private void Init()
        {
            _Core.Singleton<LenovoManager>.Instance.Init();
        }
    }
}
