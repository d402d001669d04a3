using _Core;

namespace _Combo
{
    /// <summary>
    /// Raised when a WebViewV2 closes after its page loaded.
    /// </summary>
    public class LoadSuccess : Event<LoadSuccess>
    {
        public WebViewType webViewType;
    }

    /// <summary>
    /// Raised when a WebViewV2 page fails to load.
    /// </summary>
    public class LoadFailed : Event<LoadFailed> { }

    /// <summary>
    /// Captcha answer handed from the web page to the login views.
    /// </summary>
    public class ReceiveCaptchaResult : Event<ReceiveCaptchaResult>
    {
        public WebViewType webViewType;
        public string captchaId;
        public string captchaResult;
    }
}
