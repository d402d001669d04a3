/*
 * Records a failed network request as a BaseCause that is always tracked. Users see only the fixed
 * localized network error text. ToString lists the URL, the detail message and the cause, each
 * only when present.
 */
using System;

namespace _Combo
{
    public class NetworkError : BaseCause
    {
        // 请求URL
        public String Url { get; set; } = "";
        /// <summary>
        /// This text never reaches users; only ToString includes it.
        /// </summary>
        public String DetailMessage { get; set; } = ""; // 错误信息
        public Exception Cause { get; set; }

        public override Boolean EnableTracking => true;

        public NetworkError(String url = "", String message = "", Exception cause = null)
        {
            this.Url = url;
            this.DetailMessage = message;
            this.Cause = cause;
        }

        public override String GetMessage()
        {
            return _Core.I18n.T("network_error");
        }

        public override String ToString()
        {
            var str = "NetworkError";
            if (!String.IsNullOrEmpty(Url))
            {
                str += "\nurl = " + Url;
            }
            if (!String.IsNullOrEmpty(DetailMessage))
            {
                str += "\nerrorMessage = " + DetailMessage;
            }
            if (Cause != null)
            {
                str += string.Format("\ncause = {0}", Cause);
            }
            return str;
        }
    }
}
