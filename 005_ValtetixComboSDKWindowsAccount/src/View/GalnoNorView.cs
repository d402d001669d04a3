/*
 * Acts as the root component of the account window. It raises OnCreate from Start for its mediator
 * to react to, checks one frame later that the scene has a UI EventSystem, and destroys the whole
 * window when a close command or close event arrives. It also turns a switch-account event into
 * the phone view and passes a delete-history event to the user history store.
 */
using System.Collections;
using System.Collections.Generic;
using _Combo.Events;
using _Core;
using Valtetix.ComboSDK.Windows.Account.Model.Net;
using Valtetix.ComboSDK.Windows.Account.Model.VO;
using Valtetix.ComboSDK.Windows.Account.Net.v1;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;
using EventSystem = _Core.EventSystem;

namespace Valtetix.ComboSDK.Windows.Account.View
{
    [RequireComponent(typeof(__RegisterMediator))]
    [Register(typeof(GalnoNorViewMediator))]
    public class GalnoNorView : MonoBehaviour
    {
        public event System.Action OnCreate;

        private void Awake()
        {
            EventSystem.Register(this);
        }

        private void Start()
        {
            OnCreate?.Invoke();
            StartCoroutine(AttachEventSystemCoroutine());
        }

        /// <summary>
        /// Waits one frame so that an EventSystem created by another object during startup is found
        /// rather than duplicated; without any EventSystem, the window's buttons would get no
        /// input.
        /// </summary>
        IEnumerator AttachEventSystemCoroutine()
        {
            yield return null;
            if (Object.FindObjectOfType<UnityEngine.EventSystems.EventSystem>() == null)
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

        private void OnDestroy()
        {
            Log.I("Bye Bye...");
            EventSystem.UnRegister(this);
        }

        [EventSystem.BindEvent]
        void OnCloseWindow(CloseWindowCommand action)
        {
            Object.Destroy(gameObject);
        }
        
        /// <summary>
        /// Performs the same teardown as the CloseWindowCommand overload; the overload is chosen by
        /// parameter type.
        /// </summary>
        [EventSystem.BindEvent]
        void OnCloseWindow(CloseLoginViewEvent evt)
        {
            Object.Destroy(gameObject);
        }

        [EventSystem.BindEvent]
        public void OnShowView(ShowLoginViewCommand evt)
        {
            this.gameObject.SetActive(true);
        }

        [EventSystem.BindEvent]
        public void LoginSwitchAccount(LoginSwitchAccountEvent e)
        {
            Event<GoToViewCommand>.Invoke(new GoToViewCommand()
            {
                viewType = GalnoNorViewType.PHONE,
            });
        }

        [EventSystem.BindEvent]
        public void DeleteUserHistory(DeleteUserHistoryEvent e)
        {
            Singleton<UserHistoryManager>.Instance.DeleteUserHistory(e.userId);
        }
    }
}
