/*
 * Hosts a Vuplex CanvasWebViewPrefab inside webviewRect, with an optional navigation bar for back,
 * forward and refresh and an error panel with a reload button. Callers set url, navigation bar
 * visibility and the close action before Start. Start creates the web view, waits for it to
 * initialize, wires the progress and message events and loads the url. The page talks back by
 * posting either the bare string closeEvent or a JSON Command whose cmd selects close,
 * open_in_browser, list, open_short_link or captcha_result; replies are sent by calling
 * window.handleComboCallback. Opening the view enables the native keyboard listener and IME, and
 * every close path turns them off first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Security;
using System.Runtime.CompilerServices;
using _Core;
using Newtonsoft.Json;
using Valtetix.ComboSDK.Windows;
using UnityEngine;
using UnityEngine.UI;
using Vuplex.WebView;
using Vuplex.WebView.Internal;
using Application = UnityEngine.Application;
using Event = _Core.Event;
using EventSystem = UnityEngine.EventSystems.EventSystem;
using RectTransform = UnityEngine.RectTransform;


namespace _Combo {
    /// <summary>
    /// Awake reads the button and text fields without null checks, so each one must be assigned on
    /// this prefab.
    /// </summary>
    [ViewPrefab("Prefabs/ComboWebView")]
    class WebView : View<WebView> {
        // 导航栏
        public CanvasRenderer navigationBar;

        // web
        public RectTransform comboWebviewRect;

        // web 布局器
        public LayoutElement contentLayout;

        // error 文字
        public Text reloadText;

        // close btn
        public Button closeBtn;

        // back btn
        public Button backBtn;

        // forward btn
        public Button forwardBtn;

        // refresh btn
        public Button refreshBtn;

        // reload btn
        public Button reloadBtn;

        // webview 画布
        public RectTransform webviewRect;

        // 错误提示页
        public CanvasRenderer errorPanel;

        private CanvasWebViewPrefab canvasWebViewPrefab;

        public string url = "";

        // 展示导航栏
        public bool showNavigationBar;

        /// <summary>
        /// Only the close button runs this; closes requested by the page skip it.
        /// </summary>
        System.Action onCloaseAction;

        /// <summary>
        /// The first await hands control back to Unity, so handlers are attached and url is read
        /// only after the web view finishes initializing; a SetUrl call made before then still
        /// applies.
        /// </summary>
        private async void Start() {
            // 设置导航栏
            if (!showNavigationBar) {
                navigationBar.gameObject.SetActive(false);
            }
            else {
                var height = comboWebviewRect.rect.height;
                // The content area keeps at least 95% of the container height; for example, 600 px
                // gives a minimum of 570.
                contentLayout.minHeight = (float)(height * 0.95);
            }

            canvasWebViewPrefab = CanvasWebViewPrefab.Instantiate();
            canvasWebViewPrefab.transform.SetParent(webviewRect, false);
            canvasWebViewPrefab.DragMode = DragMode.DragWithinPage;

            await canvasWebViewPrefab.WaitUntilInitialized();
            canvasWebViewPrefab.WebView.MessageEmitted += MessageEmitted;
            canvasWebViewPrefab.WebView.LoadProgressChanged += ProgressChanged;
            canvasWebViewPrefab.WebView.LoadUrl(url);

            // Enabled here and disabled again by CloseIME, together with the IME mode switch
            // below.
            var listener = FindObjectOfType<NativeKeyboardListener>();
            if (listener != null)
            {
                listener.enabled = true;
            }

            Input.imeCompositionMode = IMECompositionMode.On;
        }

        private void Awake() {
            // IME state is cleared and the caller is notified before the view is destroyed.
            closeBtn.onClick.AddListener(() => {
                CloseIME();
                onCloaseAction?.Invoke();
                Destroy();
            });
            backBtn.onClick.AddListener(() => { canvasWebViewPrefab.WebView.GoBack(); });
            forwardBtn.onClick.AddListener(() => { canvasWebViewPrefab.WebView.GoForward(); });
            refreshBtn.onClick.AddListener(() => { canvasWebViewPrefab.WebView.Reload(); });
            reloadBtn.onClick.AddListener(() => { canvasWebViewPrefab.WebView.Reload(); });

            // 默认不可交互
            backBtn.interactable = false;
            forwardBtn.interactable = false;

            reloadText.text = I18n.T("webview_reload_button");
        }

        private void OnDestroy() {
            closeBtn.onClick.RemoveListener(() => {
                CloseIME();
                onCloaseAction?.Invoke();
                Destroy();
            });
            backBtn.onClick.RemoveListener(() => { canvasWebViewPrefab.WebView.GoBack(); });
            forwardBtn.onClick.RemoveListener(() => { canvasWebViewPrefab.WebView.GoForward(); });
            refreshBtn.onClick.RemoveListener(() => { canvasWebViewPrefab.WebView.Reload(); });
            reloadBtn.onClick.RemoveListener(() => { canvasWebViewPrefab.WebView.Reload(); });


            // Detaches the two web view handlers attached in Start.
            canvasWebViewPrefab.WebView.LoadProgressChanged -= ProgressChanged;
            canvasWebViewPrefab.WebView.MessageEmitted -= MessageEmitted;
        }

        private async void ProgressChanged(object sender, ProgressChangedEventArgs eventArgs) {
            // Failed shows the error panel, and Finished or Updated hides it; other progress types
            // leave it as it is.
            if (eventArgs.Type == ProgressChangeType.Failed) {
                errorPanel.gameObject.SetActive(true);
            }

            if (eventArgs.Type == ProgressChangeType.Finished || eventArgs.Type == ProgressChangeType.Updated) {
                errorPanel.gameObject.SetActive(false);
            }

            // 是否可以后退、前进
            var canGoBack = await canvasWebViewPrefab.WebView.CanGoBack();
            // History is queried after every progress event, so the buttons follow navigation made
            // inside the page as well as navigation made with the buttons.
            ChangeButtonInteractable(canGoBack, backBtn);

            var canGoForward = await canvasWebViewPrefab.WebView.CanGoForward();
            ChangeButtonInteractable(canGoForward, forwardBtn);
        }

        public void MessageEmitted(object sender, EventArgs<string> eventArgs) {
            try {
                // The bare string closeEvent is matched before parsing because it is not JSON.
                if (eventArgs.Value == "closeEvent") {
                    CloseIME();
                    Destroy();
                    return;
                }
                // Each branch casts command.args to its own argument type, so null or mismatched
                // args throw and land in the catch below, as does malformed JSON. A cmd that
                // matches no branch is ignored.
                Command command = JsonConvert.DeserializeObject<Command>(eventArgs.Value);
                
                if (command.cmd == "close") {
                    CloseIME();
                    Destroy();
                }
                else if (command.cmd == "open_in_browser") {
                    string url = ((OpenInBrowserArgs)command.args).url;
                    // Only absolute http or https addresses reach the system browser; a relative
                    // path or any other scheme is logged and dropped.
                    if (IsWebUrl(url)) {
                        Application.OpenURL(url);
                    }
                    else {
                        Log.E("Unsupported url for open_in_browser: " + url);
                    }
                }
                else if (command.cmd == "list") { 
                    JSCallback callback = new JSCallback() { // JavaScript 回调结构体
                        cmd = "list",
                        response = new ListJSResponse {
                            supportedCmds = new[] { "close", "open_in_browser", "list", "open_short_link", "captcha_result" }
                        }
                    };
                    string callStr = "window.handleComboCallback('" + JsonConvert.SerializeObject(callback) + "')";
                    canvasWebViewPrefab.WebView.ExecuteJavaScript(callStr, null);
                }
                else if (command.cmd == "open_short_link") {
                    OpenShortLinkArgs args = (OpenShortLinkArgs)command.args;
                    JSCallback callback = new JSCallback(); // JavaScript 回调结构体
                    // The reply is built when OpenShortLink reports back, and both branches
                    // replace the empty callback created above.
                    GamerManager.Instance.OpenShortLink(args.shortLink, args.gameData, (result) => {
                        if (result.IsSuccess) {
                            callback = new JSCallback { // JavaScript 回调结构体
                                cmd = "open_short_link",
                                response = new OpenShortLinkJSSuccessResponse {
                                    error = ""
                                }
                            };
                        } else {
                            ComboSDKError error = ComboSDKError.Create(result.Error);
                            callback = new JSCallback { // JavaScript 回调结构体
                                cmd = "open_short_link",
                                response = new OpenShortLinkJSFailResponse {
                                    error = error.Error ?? "",
                                    UserMessage = error.Message ?? "",
                                    DeveloperMessage = HttpUtils.UrlEncode(error.DetailMessage) ?? ""
                                }
                            };
                        }

                        // Serializing twice turns the JSON into a quoted, escaped JavaScript
                        // string literal, so {"a":1} is sent as "{\"a\":1}" and
                        // handleComboCallback receives a string.
                        string callStr = "window.handleComboCallback(" + JsonConvert.SerializeObject(JsonConvert.SerializeObject(callback)) + ")";
                        canvasWebViewPrefab.WebView.ExecuteJavaScript(callStr, null);
                    });
                }
                else if (command.cmd == "captcha_result") {
                    CaptchaResultArgs args = (CaptchaResultArgs)command.args;
                    // The result leaves the view as an event, and the view then closes without
                    // running the close action.
                    Event<ReceiveCaptchaResult>.Invoke(new ReceiveCaptchaResult() { captchaId = args.captchaId, captchaResult = args.captchaResult });
                    CloseIME();
                    Destroy();
                }
            }
            catch (Exception e) {
                // Any failure in the handler, not only a parsing error, is logged and reported to
                // error tracking; the view stays open.
                Log.E("Invalid JSON message: " + e.Message);
                InternalError internalError = new InternalError(e);
                ErrorTrackingManager.Instance.CaptureException(internalError, null);
            }
        }

        /// <summary>
        /// Setters take effect only before Start reads the fields: showNavigationBar is read at
        /// once, and url is read after initialization.
        /// </summary>
        public void SetUrl(string url) {
            this.url = url;
        }

        public void SetShowNavigationBar(bool showNavigationBar) {
            this.showNavigationBar = showNavigationBar;
        }

        public void SetCloseAction(System.Action action) {
            this.onCloaseAction = action;
        }

        /// <summary>
        /// Show and hide do nothing beyond waiting one frame.
        /// </summary>
        protected override IEnumerator OnShow() {
            yield return null;
        }

        protected override IEnumerator OnHide() {
            yield return null;
        }

        private static bool IsWebUrl(string url) {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
                   && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        private void ChangeButtonInteractable(bool interactable, Button button) {
            button.interactable = interactable;
        }

        /// <summary>
        /// Turns off the keyboard listener and IME and clears the UI selection so no input field
        /// keeps focus.
        /// </summary>
        private void CloseIME() {
            var listener = FindObjectOfType<NativeKeyboardListener>();
            if (listener != null)
            {
                listener.enabled = false;    
            }

            Input.imeCompositionMode = UnityEngine.IMECompositionMode.Off;
            EventSystem.current.SetSelectedGameObject(null);
        }
    }
}
