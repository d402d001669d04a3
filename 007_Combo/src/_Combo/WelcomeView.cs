/*
 * Shows a welcome toast; callers set the greeting name, the credential sprite and the
 * switch-account callback. Start places the toast at a start point measured from the parent canvas
 * height. OnShow rebuilds the two sub-panel layouts and slides the toast toward its target, and
 * OnHide fades the whole view out through its CanvasGroup. The switch button only forwards clicks
 * to the stored callback.
 */
using System.Collections;
using System.Collections.Generic;
using _Core;
using UnityEngine;
using UnityEngine.UI;
using Application = UnityEngine.Application;
using Event = _Core.Event;

namespace _Combo {
    [ViewPrefab("Prefabs/ComboWelcomeView")]
    class WelcomeView : View<WelcomeView> {
        public Text welcomeTxt;
        public Button switchBtn;
        public float moveDuration = 0.3f;
        public float fadeDuration = 0.2f;

        public GameObject leftSubPanel;
        public GameObject rightSubPanel;
        public RectTransform toastTransform;

        public Image welcomeImage;
        public Image mobileImage;

        public Sprite taptapTexture;
        public Sprite valtetixTexture;


        private Vector3 startPosition;
        private Vector3 targetPosition;

        private System.Action OnSwitchAccount;

        public void SetUserName(string text) {
            welcomeTxt.text = I18n.T("login_welcome_banner_text", new Dictionary<string, object> { { "user", text } });
        }

        public void SetSwitchAccountCallback(System.Action callback) {
            OnSwitchAccount = callback;
        }

        /// <summary>
        /// The mobile icon is shown only for ValtetixCredential. Color alpha is 0 to 1, so 255 is
        /// clamped to fully opaque. Any other credential type leaves the sprites unchanged.
        /// </summary>
        public void SetImage(Credential credential) {
            if (credential is ValtetixCredential) {
                welcomeImage.sprite = valtetixTexture;
                Color col = mobileImage.color;
                col.a = 255;
                mobileImage.color = col;
            }
            else if (credential is TaptapCredential) {
                welcomeImage.sprite = taptapTexture;
                Color col = mobileImage.color;
                col.a = 0;
                mobileImage.color = col;
            }
        }

        private void Awake() {
            // The label Text must sit on the button's own GameObject; otherwise GetComponent
            // returns null and this line throws.
            switchBtn.gameObject.GetComponent<Text>().text = I18n.T("switch_account_button");
        }

        private void Start() {
            RectTransform canvasRect = GetComponentInParent<Canvas>().GetComponent<RectTransform>();
            // Offsets scale with canvas height: at 1000 px the toast starts at y = 60 and moves
            // toward y = -110.
            startPosition = new Vector2(0, canvasRect.rect.height * 0.06f);
            targetPosition = new Vector2(0, -canvasRect.rect.height * 0.11f);

            toastTransform.anchoredPosition = startPosition;
            
            switchBtn.onClick.AddListener(OnClickSwitchAccount);
            
        }
        
        private void OnDestroy()
        {
            switchBtn.onClick.RemoveListener(OnClickSwitchAccount);
        }

        private void OnClickSwitchAccount() {
            // Does nothing until SetSwitchAccountCallback has been called.
            OnSwitchAccount?.Invoke();
        }

        private IEnumerator MoveToTarget() {
            float elapsedTime = 0f;
            // t is computed before elapsedTime grows and there is no final snap, so the last
            // position set falls short of the target. With moveDuration 0.3 and 0.1 s frames, t
            // goes 0, then 1/3, then 2/3.
            while (elapsedTime < moveDuration) {
                float t = elapsedTime / moveDuration;
                toastTransform.anchoredPosition = Vector2.Lerp(startPosition, targetPosition, t); // 自下而上移动
                elapsedTime += Time.deltaTime;
                yield return null;
            }
        }

        private IEnumerator FadeOut() {
            // Needs a CanvasGroup on this GameObject.
            CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
            float elapsedTime = 0f;
            float startAlpha = canvasGroup.alpha;

            // Runs for moveDuration seconds and fades from the current alpha rather than from 1.
            while (elapsedTime < moveDuration) {
                float t = elapsedTime / moveDuration;
                canvasGroup.alpha = Mathf.Lerp(startAlpha, 0f, t); // 渐隐
                elapsedTime += Time.deltaTime;
                yield return null;
            }

            canvasGroup.alpha = 0f; // 确保最终透明度为0
        }

        protected override IEnumerator OnHide() {
            yield return FadeOut();
        }

        protected override IEnumerator OnShow() {
            // Layouts are rebuilt immediately so the panel sizes are current before the toast
            // moves.
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(leftSubPanel.GetComponent<RectTransform>());
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(rightSubPanel.GetComponent<RectTransform>());
            yield return MoveToTarget();
        }
    }
}
