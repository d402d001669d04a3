/*
 * Exposes the Valtetix store to the Combo SDK. Setup hands the parameters to the networking
 * client. Purchase spawns the payment prefab once and announces the order to its views through a
 * ProductInfoCommand. The remaining members report the store id and that purchasing is the one
 * supported feature.
 */
using System;
using Valtetix.ComboSDK.Windows.Store.Networking;
using Valtetix.ComboSDK.Windows.Store.View;
using UnityEngine;
using UnityEngine.Scripting;
using _Combo;
using _Core;
using Object = UnityEngine.Object;

namespace Valtetix.ComboSDK.Windows.Store
{
    [Preserve]
    public class ValtetixStore : _Core.Singleton<ValtetixStore>, IStore, IFeature
    {
        private GameObject storePrefab;

        public ValtetixStore() : base()
        {
        }
        
        public void Setup(StoreParameters storeParameters)
        {
            ValtetixStoreClient.Setup(storeParameters);
        }
        
        public void Purchase(string orderToken, Order order, PurchaseOptions purchaseOptions)
        {
            // The cast throws InvalidCastException unless the caller passed a
            // ValtetixPurchaseOptions; no root is given here, so the prefab is instantiated at the
            // scene root.
            Purchase(orderToken, order, (ValtetixPurchaseOptions) purchaseOptions);
        }

        private void Purchase(string orderToken, Order order, ValtetixPurchaseOptions valtetixPurchaseOptions, GameObject root = null)
        {
            // storePrefab doubles as the guard: while it holds a view, further purchases only log.
            if (storePrefab == null)
            {
                storePrefab = Object.Instantiate(Resources.Load("Prefabs/PayView")) as GameObject;
                if (root != null)
                {
                    if (root.GetComponent<Canvas>() != null)
                    {
                        Log.E("Do not attach valtetixStore prefab to Canvas Component!!!");
                        return;
                    }
                    storePrefab.transform.SetParent(root.transform, false);
                }
                Log.I("Add ComboSDK ValtetixStore Prefabs");
                // Sent right after Instantiate so the views in the prefab, already registered in
                // Awake, receive the order token, the order and the allowed methods.
                Event<ProductInfoCommand>.Invoke(new ProductInfoCommand
                {
                    orderToken = orderToken,
                    order = order,
                    valtetixPurchaseOptions = valtetixPurchaseOptions
                });
            }
            else
            {
                Log.I("Prefab already exists, not creating a new one.");
            }
        }

        public string GetStore()
        {
            return "valtetix";
        }

        public bool IsFeatureAvailable(Feature feature)
        {
            return feature == Feature.PURCHASE;
        }
    }
}
