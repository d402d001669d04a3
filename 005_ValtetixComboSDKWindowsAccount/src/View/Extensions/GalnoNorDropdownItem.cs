/*
 * Unity row component whose delete button sends a ClickDropdowItem message with the row's text up
 * to this object and its ancestors. Awake attaches the click listener.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Valtetix.ComboSDK.Windows.Account.View.Extensions
{
    public class GalnoNorDropdownItem : MonoBehaviour
    {
        public Text txt;
        public Button deleteBtn;

        public void Awake()
        {
            deleteBtn.onClick.AddListener(OnClick);
        }

        /// <summary>
        /// An ordinary public method, not a Unity lifecycle callback, so the listener is removed
        /// only when someone calls it.
        /// </summary>
        public void Destroy()
        {
            deleteBtn.onClick.RemoveListener(OnClick);
        }

        public void OnClick()
        {
            SendMessageUpwards("ClickDropdowItem", txt.text);
        }
    }
}
