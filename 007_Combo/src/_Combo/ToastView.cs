/*
 * Shows a message and fades the view's CanvasGroup in on show and out on hide. UIController sets
 * the message, shows the toast, then hides and destroys it after a delay.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace _Combo {
    /// <summary>
    /// Short message that fades in on show and fades out on hide.
    /// </summary>
    [ViewPrefab("Prefabs/ComboToastView")]
    class ToastView : View<ToastView> {
        public Text messageTxt;
        public float fadeDuration = 0.2f;

        public void SetMessage(string message) {
            messageTxt.text = message;
        }

        /// <summary>
        /// Lerps alpha over fadeDuration of scaled time and then snaps to the target. A
        /// Time.timeScale of 0 stalls the fade, and a fadeDuration of 0 or less sets the target at
        /// once.
        /// </summary>
        private IEnumerator Fade(float from, float to) {
            CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
            float elapsedTime = 0f;
            while (elapsedTime < fadeDuration) {
                canvasGroup.alpha = Mathf.Lerp(from, to, elapsedTime / fadeDuration);
                elapsedTime += Time.deltaTime;
                yield return null;
            }
            canvasGroup.alpha = to;
        }

        protected override IEnumerator OnShow() {
            yield return Fade(0f, 1f);
        }

        protected override IEnumerator OnHide() {
            yield return Fade(1f, 0f);
        }
    }
}
