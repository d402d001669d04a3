using System;
using _Core;

namespace _Combo
{
    /// <summary>
    /// Two-button question: the cancel-side button runs cancelClick, the other only closes.
    /// </summary>
    public static class Alert
    {
        public static void Show(string message, string title = null, Action cancelClick = null)
        {
            Singleton<UIController>.Instance.ShowAlertView(
                title: title ?? "",
                message: message,
                confirmText: I18n.T("cancel_button"),
                style: AlertViewStyle.OK_CANCEL,
                cancelText: I18n.T("confirm_button"),
                onCancel: cancelClick
            );
        }
    }
}
