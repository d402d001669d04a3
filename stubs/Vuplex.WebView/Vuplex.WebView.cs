// Stand-in for the Vuplex 3D WebView embedded browser: no page is rendered; loads report Finished.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Vuplex.WebView
{
    public enum DragMode
    {
        DragToScroll,
        DragWithinPage,
        Disabled
    }

    public enum ProgressChangeType
    {
        Started,
        Updated,
        Finished,
        Failed
    }

    public class EventArgs<T> : EventArgs
    {
        public readonly T Value;

        public EventArgs(T value)
        {
            Value = value;
        }
    }

    public class ProgressChangedEventArgs : EventArgs
    {
        public readonly ProgressChangeType Type;

        public ProgressChangedEventArgs(ProgressChangeType type)
        {
            Type = type;
        }
    }

    public interface IWebView
    {
        event EventHandler<EventArgs<string>> MessageEmitted;
        event EventHandler<ProgressChangedEventArgs> LoadProgressChanged;
        Task Init(int width, int height);
        void LoadUrl(string url);
        Task WaitForNextPageLoadToFinish();
        void GoBack();
        void GoForward();
        void Reload();
        Task<bool> CanGoBack();
        Task<bool> CanGoForward();
        void ExecuteJavaScript(string javaScript, Action<string> callback);
        Task<string> ExecuteJavaScript(string javaScript);
        void SetDefaultBackgroundEnabled(bool enabled);
        void Dispose();
    }

    public static class Web
    {
        public static IWebView CreateWebView()
        {
            return new StandInWebView();
        }

        /// <summary>
        /// This stub does nothing here, whereas the real Web.SetUserAgent sets the user agent for
        /// the web views it creates.
        /// </summary>
        public static void SetUserAgent(string userAgent) { }
    }

    /// <summary>
    /// Renders nothing and has no script engine: a load finishes at once, scripts return "".
    /// </summary>
    internal class StandInWebView : IWebView
    {
        public event EventHandler<EventArgs<string>> MessageEmitted;
        public event EventHandler<ProgressChangedEventArgs> LoadProgressChanged;

        public Task Init(int width, int height) => Task.CompletedTask;

        /// <summary>
        /// The url is ignored and both load events fire before this returns, whereas the real web
        /// view loads the address and reports progress as it goes.
        /// </summary>
        public void LoadUrl(string url) => Reload();

        public Task WaitForNextPageLoadToFinish() => Task.CompletedTask;

        public void GoBack() { }

        public void GoForward() { }

        public void Reload()
        {
            LoadProgressChanged?.Invoke(this, new ProgressChangedEventArgs(ProgressChangeType.Started));
            LoadProgressChanged?.Invoke(this, new ProgressChangedEventArgs(ProgressChangeType.Finished));
        }

        public Task<bool> CanGoBack() => Task.FromResult(false);

        public Task<bool> CanGoForward() => Task.FromResult(false);

        public void ExecuteJavaScript(string javaScript, Action<string> callback) => callback?.Invoke("");

        public Task<string> ExecuteJavaScript(string javaScript) => Task.FromResult("");

        public void SetDefaultBackgroundEnabled(bool enabled) { }

        public void Dispose() { }
    }

    public class CanvasWebViewPrefab : MonoBehaviour
    {
        public IWebView WebView { get; private set; }
        public DragMode DragMode { get; set; }
        public bool Visible { get; set; } = true;
        public float Resolution { get; set; } = 1f;

        public static CanvasWebViewPrefab Instantiate()
        {
            var prefab = new GameObject("CanvasWebViewPrefab").AddComponent<CanvasWebViewPrefab>();
            prefab.WebView = Web.CreateWebView();
            return prefab;
        }

        /// <summary>
        /// This completes at once with a zero-size web view, whereas the real prefab waits until
        /// its web view has been created.
        /// </summary>
        public Task WaitUntilInitialized()
        {
            return WebView.Init(0, 0);
        }
    }
}

namespace Vuplex.WebView.Internal
{
    public class NativeKeyboardListener : UnityEngine.MonoBehaviour
    {
    }
}
