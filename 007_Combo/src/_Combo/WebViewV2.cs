/*
 * Shows a page in a scaled, initially hidden CanvasWebViewPrefab and reports the outcome through
 * events: LoadFailed when loading fails, and LoadSuccess when a close message ends the view.
 * Callers set url, size, type, resolution, loading indicator and background through the setters
 * before Start runs. Start first opens a throwaway web view only to read the default
 * navigator.userAgent and sets a global user agent with an SDK suffix. It then creates the visible
 * view, wires its progress and message events and loads url. Page messages use the commands
 * closeEvent, close, open_in_browser, list, open_short_link and captcha_result; close goes through
 * CloseView so LoadSuccess is raised at most once.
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
    [ViewPrefab("Prefabs/ComboAnnouncementsView")]
    class WebViewV2 : View<WebViewV2> {
        // webview 画布
        public RectTransform webviewRect;

        // reload btn
        public Button reloadBtn;

        // error 文字
        public Text reloadText;

        // error 提示页
        public CanvasRenderer errorPanel;

        public string url = "";

        /// <summary>
        /// A percentage of webviewRect's size, applied as scale in Start; 0 or anything outside 0
        /// to 100 falls back to 80.
        /// </summary>
        public int width = 80; // 默认 80

        public int height = 80; // 默认 80

        public bool isShowLoading = false;

        private CanvasWebViewPrefab  canvasWebViewPrefab;

        /// <summary>
        /// Set by the first CloseView call so that later close messages raise no second
        /// LoadSuccess.
        /// </summary>
        private bool isSuccess;

        private WebViewType webViewType;

        /// <summary>
        /// Stays 0 unless SetResolution is called; it is narrowed to float when applied.
        /// </summary>
        private double resolution;

        /// <summary>
        /// Inverted when applied: true turns the web view's default background off, which the code
        /// uses for a transparent background.
        /// </summary>
        private bool backgroundEnable;
        
        private async void Start() { 
            _Core.EventSystem.Register(this);
            // 设置 UA 后缀
            IWebView _webview = Web.CreateWebView();

            // A throwaway 100x100 view that loads about:blank, waits for the load, reads
            // navigator.userAgent and is disposed before the visible view exists.
            await _webview.Init(100, 100);
            _webview.LoadUrl("about:blank");
            await _webview.WaitForNextPageLoadToFinish();
            var userAgent = await _webview.ExecuteJavaScript("navigator.userAgent");
            _webview.Dispose();
            
            // The suffix is appended directly, with no separating space.
            Web.SetUserAgent(userAgent + "combo-sdk-windows/1.20.2");
            
            // A zero on either side resets both: width 0 and height 50 give 80 by 80, while width
            // 120 and height 50 give 80 by 50, which is a scale of (0.8, 0.5).
            if (width == 0 || height == 0) {
                width = 80;
                height = 80;
            }

            if (width < 0 || width > 100) {
                width = 80;
            }

            if (height < 0 || height > 100) {
                height = 80;
            }

            webviewRect.localScale = new Vector2(width / 100.0f, height / 100.0f);

            canvasWebViewPrefab = CanvasWebViewPrefab.Instantiate();
            // Kept hidden until a Finished progress event, so a partly loaded page is not shown.
            canvasWebViewPrefab.Visible = false;

            canvasWebViewPrefab.Resolution = (float)resolution;

            if (isShowLoading) {
                // The loading indicator is hidden again on Finished or Failed.
                Singleton<UIController>.Instance.ShowLoading(0.5f);
            }

            canvasWebViewPrefab.transform.SetParent(webviewRect, false);

            reloadText.text = I18n.T("webview_reload_button");

            await canvasWebViewPrefab.WaitUntilInitialized();

            // 设置背景透明
            canvasWebViewPrefab.WebView.SetDefaultBackgroundEnabled(!backgroundEnable);

            // Handlers are attached right before LoadUrl, so the first page's progress events are
            // seen.
            canvasWebViewPrefab.WebView.MessageEmitted += MessageEmitted;
            canvasWebViewPrefab.WebView.LoadProgressChanged += ProgressChanged;
            canvasWebViewPrefab.WebView.LoadUrl(url);

            var listener = FindObjectOfType<NativeKeyboardListener>();
            if (listener != null)
            {
                listener.enabled = true;
            }

            Input.imeCompositionMode = IMECompositionMode.On;
        }

        private void OnDestroy() {
            // Unregisters what Start registered and detaches the two web view handlers.
            _Core.EventSystem.UnRegister(this);
            canvasWebViewPrefab.WebView.MessageEmitted -= MessageEmitted;
            canvasWebViewPrefab.WebView.LoadProgressChanged -= ProgressChanged;
        }

        public void ProgressChanged(object sender, ProgressChangedEventArgs eventArgs) {
            // A failed load ends the view: the loading indicator is hidden, LoadFailed is raised
            // and the view is destroyed at once, without LoadSuccess.
            if (eventArgs.Type == ProgressChangeType.Failed) {
                Singleton<UIController>.Instance.HideLoading();
                errorPanel.gameObject.SetActive(true);
                
                Event<LoadFailed>.Invoke();
                Destroy();
                return;
            }

            // Only Finished reveals the view; other progress types change nothing here.
            if (eventArgs.Type == ProgressChangeType.Finished) {
                Singleton<UIController>.Instance.HideLoading();
                errorPanel.gameObject.SetActive(false);
                canvasWebViewPrefab.Visible = true;
            }
        }

        public void MessageEmitted(object sender, EventArgs<string> eventArgs) {
            try {
                if (eventArgs.Value == "closeEvent") {
                    // Routed through CloseView so IME shutdown, LoadSuccess and destruction stay
                    // in one place.
                    CloseView();
                    return;
                }
                // Malformed JSON and null or mismatched args all throw into the catch below; an
                // unknown cmd is ignored.
                Command command = JsonConvert.DeserializeObject<Command>(eventArgs.Value);
                
                if (command.cmd == "close") {
                    CloseView();
                }
                else if (command.cmd == "open_in_browser") {
                    string url = ((OpenInBrowserArgs)command.args).url;
                    // Only absolute http or https URLs are opened in the system browser.
                    if (IsWebUrl(url)) {
                        Application.OpenURL(url);
                    }
                    else {
                        Log.E("Unsupported url for open_in_browser: " + url);
                    }
                }
                else if (command.cmd == "list") {
                    JSCallback callback = new JSCallback { // JavaScript 回调结构体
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
                    // replace the empty callback.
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

                        // Double serialization makes the payload a quoted JavaScript string, so
                        // the page callback receives the JSON as text.
                        string callStr = "window.handleComboCallback(" + JsonConvert.SerializeObject(JsonConvert.SerializeObject(callback)) + ")";
                        canvasWebViewPrefab.WebView.ExecuteJavaScript(callStr, null);
                    });
                }
                else if (command.cmd == "captcha_result") {
                    CaptchaResultArgs args = (CaptchaResultArgs)command.args;
                    // Carries webViewType so listeners can tell which view produced the result;
                    // this path closes directly and raises no LoadSuccess.
                    Event<ReceiveCaptchaResult>.Invoke(new ReceiveCaptchaResult() { webViewType = webViewType, captchaId = args.captchaId, captchaResult = args.captchaResult});
                    CloseIME();
                    Destroy();
                }
            }
            catch (Exception e) {
                // Any exception from a handler branch is logged and reported, and the view stays
                // open.
                Log.E("Invalid JSON message: " + e.Message);
                InternalError internalError = new InternalError(e);
                ErrorTrackingManager.Instance.CaptureException(internalError, null);
            }
        }

        /// <summary>
        /// Setters must run before Start: size, resolution, loading and background are read early,
        /// and url is read only after the web view is initialized.
        /// </summary>
        public void SetUrl(string url) {
            this.url = url;
        }

        public void SetWidth(int width) {
            this.width = width;
        }

        public void SetHeight(int height) {
            this.height = height;
        }

        public void SetType(WebViewType webViewType) {
            this.webViewType = webViewType;
        }


        public void SetIsShowLoading(bool isShowLoading) {
            this.isShowLoading = isShowLoading;
        }

        public void SetResolution(double resolution) {
            this.resolution = resolution;
        }

        public void SetDefaultBackgroundEnabled(bool enable) {
            backgroundEnable = enable;
        }

        protected override IEnumerator OnShow() {
            yield return null;
        }

        protected override IEnumerator OnHide() {
            yield return null;
        }

        /// <summary>
        /// Disables the keyboard listener and IME and clears the UI selection.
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

        private static bool IsWebUrl(string url) {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
                   && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        private void CloseView() {
            // 防止 X 按钮关闭 web 时，抛出两次事件
            if (isSuccess) {
                return;
            }

            // Set before the event is raised, so a close that arrives during LoadSuccess handling
            // returns early.
            isSuccess = true;

            CloseIME();

            Event<LoadSuccess>.Invoke(new LoadSuccess { webViewType = webViewType });

            Destroy();
        }
    }
}
