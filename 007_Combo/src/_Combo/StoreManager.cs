/*
 * Runs purchases for an order token through store providers loaded per module. Setup fills
 * storeDic. Purchase confirms the order with the server for the first store, and that store then
 * carries out the payment. The payment outcome comes back through events bound in the constructor,
 * which hand it to the callback saved by the latest Purchase call. The last confirmed order is
 * kept so that failures can be tracked with its details.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using _Core;
using _Combo.Events;

namespace _Combo
{
    internal class StoreManager : Singleton<StoreManager>
    {
        StoreManager()
        {
            // Binds the BindEvent methods below to their purchase events.
            EventSystem.Register(this);
        }
        /// <summary>
        /// Overwritten by each Purchase call, so only the latest caller receives the result.
        /// </summary>
        private Action<ComboResult<Valtetix.ComboSDK.Windows.ComboSDKPaymentResult>> PurchaseFinishedAction;
        public string store;
        /// <summary>
        /// Set by ConfirmOrder and null until the first confirmation. PurchaseFail reads it for
        /// tracking.
        /// </summary>
        private Order order;
        public Dictionary<Module, IStore> storeDic = new Dictionary<Module, IStore>();

        /// <summary>
        /// Unknown module names are dropped. A provider that fails to load ends Setup at that
        /// point, leaving only the stores registered before it.
        /// </summary>
        public void Setup(List<string> modules, StoreParameters storeParameters)
        {
            List<Module> packageStore = new List<Module>();
            foreach (string module in modules)
            {
                if (ConvertToModule(module) != null) packageStore.Add((Module)ConvertToModule(module)!);
            }
            foreach (Module module in packageStore)
            {
                IStore storeProvider = Singleton<Reflector>.Instance.CreateModules<IStore>(module);
                if (storeProvider == null)
                {
                    Log.E($"Load {module} store failed!");
                    return;
                }
                storeProvider.Setup(storeParameters);
                storeDic[module] = storeProvider;
            }
        }

        public void Purchase(string orderToken, Action<ComboResult<Valtetix.ComboSDK.Windows.ComboSDKPaymentResult>> action)
        {
            this.PurchaseFinishedAction = action;
            // With no store, the failure is raised as a PurchaseFailedEvent, which PurchaseFail
            // forwards to the action.
            if (storeDic == null || storeDic.Values == null || storeDic.Values.Any() == false)
            {
                var err = new InternalError(new FeatureNotAvailableError("Purchase"));
                Event<PurchaseFailedEvent>.Invoke(new PurchaseFailedEvent() { error = err });
                return;
            }
            // The purchase itself starts inside ConfirmOrder, so this callback has nothing to do.
            ConfirmOrder(orderToken, storeDic.Values.First(), result =>
            {

            });
        }

        /// <summary>
        /// On a response it passes the order data to the action, saves the order, and then asks the
        /// store to purchase with the token, order and options. On an error it raises
        /// PurchaseFailedEvent.
        /// </summary>
        private void ConfirmOrder(string orderToken, IStore store, Action<Response> action)
        {
            ComboClient.ConfirmOrder(
                orderToken: orderToken,
                store: store.GetStore(),
                context: null,
                onResp: result =>
                {
                    action.Invoke(new Response()
                    {
                        order = result.Data.order,
                        store = result.Data.store,
                        purchaseOptions = result.Data.purchaseOptions
                    });
                    order = result.Data.order;
                    store.Purchase(orderToken, result.Data.order, result.Data.purchaseOptions);
                },
                onError: err =>
                {
                    Event<PurchaseFailedEvent>.Invoke(new PurchaseFailedEvent()
                    {
                        error = err
                    });
                }
            );
        }

        /// <summary>
        /// Reports whether the first registered store supports product quantity, and false when
        /// none is registered.
        /// </summary>
        public bool IsAvailableProductQuantity() 
        {
            if (storeDic == null || storeDic.Values == null || storeDic.Values.Any() == false)
            {
                return false;
            }
            return storeDic.Values.First().IsFeatureAvailable(Feature.PRODUCT_QUANTITY);
        }

        [EventSystem.BindEvent]
        public void PurchaseCancel(PurchaseCancelEvent e)
        {
            // A cancellation is reported as a failure, with UserCancelled wrapped in
            // InternalError.
            var err = new InternalError(I18n.T("user_cancelled_error"), new UserCancelled());

            PurchaseFinishedAction?.Invoke(ComboResult<Valtetix.ComboSDK.Windows.ComboSDKPaymentResult>.CreateFail(err));
        }

        [EventSystem.BindEvent]
        public void PurchaseSuccess(PurchaseSuccessEvent e)
        {
            // Only the order id from the event is passed back.
            var result = new Valtetix.ComboSDK.Windows.ComboSDKPaymentResult()
            {
                orderId = e.orderId
            };

            PurchaseFinishedAction?.Invoke(ComboResult<Valtetix.ComboSDK.Windows.ComboSDKPaymentResult>.CreateSuccess(result));
        }

        [EventSystem.BindEvent]
        public void PurchaseFail(PurchaseFailedEvent e)
        {
            // Tracking attaches the last confirmed order as a context map, which is empty when no
            // order was confirmed.
            Singleton<ErrorTrackingManager>.Instance.CaptureException(e.error, callback => {
                callback.ContextMap["Order"] = ToDictionaty(order);

            });
            PurchaseFinishedAction?.Invoke(ComboResult<Valtetix.ComboSDK.Windows.ComboSDKPaymentResult>.CreateFail(e.error));
        }

        /// <summary>
        /// Only "valtetix_store" and "lenovo_pc" name stores; any other name gives null.
        /// </summary>
        private Module? ConvertToModule(string module)
        {
            switch (module)
            {
                case "valtetix_store":
                    return Module.ValtetixStore;
                case "lenovo_pc":
                    return Module.Lenovo;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Copies seven order fields into a map for error tracking; a null order yields an empty
        /// map.
        /// </summary>
        private Dictionary<string, object> ToDictionaty(Order order)
        {
            if (order == null)
            {
                return new Dictionary<string, object>();
            }
            var result = new Dictionary<string, object>();
            result.Add("orderId", order.orderId);
            result.Add("productId", order.productId);
            result.Add("productName", order.productName);
            result.Add("quantity", order.quantity);
            result.Add("currency", order.currency);
            result.Add("amount", order.amount);
            result.Add("status", order.status);
            return result;
        }
    }
}
