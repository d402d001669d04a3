using System.Collections;
using UnityEngine;

namespace _Combo {
    /// <summary>
    /// Full-screen overlay that blocks input at once; its spinner appears only after the delay, so
    /// quick requests do not flash it.
    /// </summary>
    [ViewPrefab("Prefabs/ComboLoadingView")]
    class LoadingView : View<LoadingView> {
        public GameObject spinner;

        private float delaySeconds;

        public void SetDelay(float delaySeconds) {
            this.delaySeconds = delaySeconds;
        }

        protected override IEnumerator OnShow() {
            spinner.SetActive(false);
            if (delaySeconds > 0) {
                yield return new WaitForSecondsRealtime(delaySeconds);
            }
            spinner.SetActive(true);
        }

        protected override IEnumerator OnHide() {
            yield return null;
        }
    }
}
