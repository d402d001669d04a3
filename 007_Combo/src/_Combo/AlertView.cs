/*
 * Runs a dialog whose text and handlers are set before Show, as UIController.ShowAlertView does in
 * content, confirm, cancel order. Start wires the two buttons and OnDestroy unwires them. Each
 * click destroys the view first and then calls its stored action. OnShow drives the optional
 * countdown and reuses the stored confirm label as the prefix of each tick.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace _Combo {
    /// <summary>
    /// Dialog with a confirm button and, in the OK_CANCEL style, a cancel button. With a countdown
    /// the confirm button counts down and confirms by itself at zero.
    /// </summary>
    [ViewPrefab("Prefabs/ComboAlertView")]
    class AlertView : View<AlertView> {
        public Text titleTxt;
        public Text messageTxt;
        public Button confirmBtn;
        public Text confirmTxt;
        public Button cancelBtn;
        public Text cancelTxt;

        /// <summary>
        /// The plain confirm label is kept apart from confirmTxt so each countdown tick can rebuild
        /// the text without stacking the previous number.
        /// </summary>
        private string confirmText;
        private Action onConfirm;
        private Action onCancel;
        private int countdownSeconds;

        public void SetContent(string title, string message) {
            titleTxt.text = title;
            messageTxt.text = message;
        }

        public void SetConfirm(string text, Action action, int countdownSeconds) {
            confirmText = text;
            confirmTxt.text = text;
            onConfirm = action;
            this.countdownSeconds = countdownSeconds;
        }

        public void SetCancel(AlertViewStyle style, string text, Action action) {
            // Every style except OK_CANCEL hides the cancel button, so its text and action are
            // stored but can't be reached.
            cancelBtn.gameObject.SetActive(style == AlertViewStyle.OK_CANCEL);
            cancelTxt.text = text;
            onCancel = action;
        }

        private void Start() {
            confirmBtn.onClick.AddListener(OnClickConfirm);
            cancelBtn.onClick.AddListener(OnClickCancel);
        }

        private void OnDestroy() {
            confirmBtn.onClick.RemoveListener(OnClickConfirm);
            cancelBtn.onClick.RemoveListener(OnClickCancel);
        }

        private void OnClickConfirm() {
            // The view is destroyed before the action runs, so an action that opens another dialog
            // does so after this one has been released.
            Destroy();
            onConfirm?.Invoke();
        }

        private void OnClickCancel() {
            Destroy();
            onCancel?.Invoke();
        }

        protected override IEnumerator OnShow() {
            // With countdownSeconds 3, the label reads confirmText(3), then (2), then (1), one
            // realtime second apart, so a Time.timeScale of 0 does not stall it. A value of 0 or
            // less skips the loop.
            for (var seconds = countdownSeconds; seconds > 0; seconds--) {
                confirmTxt.text = $"{confirmText}({seconds})";
                yield return new WaitForSecondsRealtime(1f);
            }
            // Only a positive countdown confirms by itself; with 0 the dialog waits for a click.
            if (countdownSeconds > 0) {
                OnClickConfirm();
            }
        }

        protected override IEnumerator OnHide() {
            yield return null;
        }
    }
}
