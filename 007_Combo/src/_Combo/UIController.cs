/*
 * Builds each view through Open, fills it with setters and then calls Show, so a view is
 * configured before its OnShow coroutine starts. Toasts and loading overlays are kept to one at a
 * time by first destroying any open instance, while web views and alerts can stack. Timed steps,
 * such as hiding a toast or leaving the welcome banner, run as realtime coroutines on the view
 * itself, so they stop if that view is destroyed first.
 */
using System;
using System.Collections;
using _Core;
using UnityEngine;

namespace _Combo
{
    /// <summary>
    /// Opens the SDK's views. A view whose prefab cannot be loaded is logged and skipped, except
    /// ShowWebViewV2, which throws InternalError for its callers to report.
    /// </summary>
    public class UIController : Singleton<UIController>
    {
        private const float welcomeSeconds = 3f;

        /// <summary>
        /// duration counts from the end of the fade-in, not from the call. The toast then fades out
        /// and destroys itself.
        /// </summary>
        public void ShowToast(string message, float duration = 3f)
        {
            ToastView.DestroyAll();
            var view = Open<ToastView>();
            if (view == null) return;
            view.SetMessage(message);
            view.Show(new ViewCallbacks
            {
                AfterShow = () => view.StartCoroutine(After(duration, () => view.Hide(new ViewCallbacks { AfterHide = view.Destroy })))
            });
        }

        public void ShowWebView(string url, bool showNavigationBar, Action onClose = null)
        {
            var view = Open<WebView>();
            if (view == null) return;
            view.SetUrl(url);
            view.SetShowNavigationBar(showNavigationBar);
            view.SetCloseAction(onClose);
            view.Show();
        }

        /// <summary>
        /// Unlike the other Show methods, this one creates the view directly instead of going
        /// through Open. A load failure therefore surfaces as an InternalError that wraps the
        /// cause.
        /// </summary>
        public void ShowWebViewV2(string url, WebViewType type, int width, int height, bool isShowLoading = false, double resolution = 1.0, bool defaultBackgroundEnabled = false)
        {
            WebViewV2 view;
            try
            {
                view = WebViewV2.Instantiate();
            }
            catch (Exception e)
            {
                throw new InternalError(e);
            }
            view.SetUrl(url);
            view.SetType(type);
            view.SetWidth(width);
            view.SetHeight(height);
            view.SetIsShowLoading(isShowLoading);
            view.SetResolution(resolution);
            view.SetDefaultBackgroundEnabled(defaultBackgroundEnabled);
            view.Show();
        }

        /// <summary>
        /// The confirm button is always shown. Only AlertViewStyle.OK_CANCEL reveals the cancel
        /// button, and a positive countdownSeconds makes confirm fire by itself.
        /// </summary>
        public void ShowAlertView(string title, string message, string confirmText, Action onConfirm = null, AlertViewStyle style = AlertViewStyle.OK, string cancelText = null, Action onCancel = null, int countdownSeconds = 0)
        {
            var view = Open<AlertView>();
            if (view == null) return;
            view.SetContent(title, message);
            view.SetConfirm(confirmText, onConfirm, countdownSeconds);
            view.SetCancel(style, cancelText, onCancel);
            view.Show();
        }

        /// <summary>
        /// The banner stays for a few seconds; the game is entered once it has hidden, unless the
        /// player switched account first.
        /// </summary>
        public void ShowWelcomeView(string userName, Action onSwitchAccount, Action onEnterGame, Credential credential)
        {
            var view = Open<WelcomeView>();
            if (view == null) return;
            // Both callbacks capture this flag. It stops onEnterGame from running when the player
            // switches account after the hide has already started.
            var switched = false;
            view.SetUserName(userName);
            view.SetImage(credential);
            view.SetSwitchAccountCallback(() =>
            {
                switched = true;
                view.Destroy();
                onSwitchAccount?.Invoke();
            });
            view.Show(new ViewCallbacks
            {
                AfterShow = () => view.StartCoroutine(After(welcomeSeconds, () => view.Hide(new ViewCallbacks
                {
                    AfterHide = () =>
                    {
                        if (switched) return;
                        view.Destroy();
                        onEnterGame?.Invoke();
                    }
                })))
            });
        }

        /// <summary>
        /// With delaySeconds 0.5, input is blocked at once and the spinner appears after half a
        /// second. HideLoading removes the overlay whether or not the spinner has appeared yet.
        /// </summary>
        public void ShowLoading(float delaySeconds)
        {
            LoadingView.DestroyAll();
            var view = Open<LoadingView>();
            if (view == null) return;
            view.SetDelay(delaySeconds);
            view.Show();
        }

        public void HideLoading()
        {
            LoadingView.DestroyAll();
        }

        /// <summary>
        /// Any exception during instantiation is logged with the view's type name and turned into
        /// null. Each caller checks for null before use.
        /// </summary>
        private static T Open<T>() where T : View<T>
        {
            try
            {
                return View<T>.Instantiate();
            }
            catch (Exception e)
            {
                Log.E($"Failed to open {typeof(T).Name}: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Waits in realtime, so a Time.timeScale of 0 does not hold back the action.
        /// </summary>
        private static IEnumerator After(float seconds, Action action)
        {
            yield return new WaitForSecondsRealtime(seconds);
            action();
        }
    }
}
