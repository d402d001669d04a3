/*
 * Root component of the payment prefab. It makes sure the scene can route UI input, and it
 * destroys the whole prefab, child views included, when a ClosePayViewCommand arrives.
 */
using System.Collections;
using _Core;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Valtetix.ComboSDK.Windows.Store.View
{
    internal class PayView : MonoBehaviour
    {
        public QRCodePayView qRCodePayView;
        public SandboxView sandboxView;
        public PurchaseSuccessView purchaseSuccessView;
        
        void Awake()
        {
            _Core.EventSystem.Register(this);
        }

        private void Start()
        {
            StartCoroutine(AttachEventSystemCoroutine());
        }

        private IEnumerator AttachEventSystemCoroutine()
        {
            // The lookup waits one frame after Start; without any EventSystem the buttons in the
            // child views would receive no clicks.
            yield return null;
            if (FindObjectOfType<UnityEngine.EventSystems.EventSystem>() == null)
            {
                Log.I("Attach EventSystem and StandaloneInputModule.");
                gameObject.AddComponent<UnityEngine.EventSystems.EventSystem>();
                gameObject.AddComponent<StandaloneInputModule>();
            }
            else
            {
                Log.I("Existed EventSystem.");
            }
        }

        void OnDestroy()
        {
            _Core.EventSystem.UnRegister(this);
        }

        [_Core.EventSystem.BindEvent]
        void OnCloseWindow(ClosePayViewCommand action)
        {
            // Destroying the root triggers OnDestroy in the child views, which unregister their
            // handlers and button listeners.
            GameObject.Destroy(gameObject);
        }
    }
}
