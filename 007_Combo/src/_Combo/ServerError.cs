/*
 * Captures an error reply from the server as a BaseCause: HTTP status, URL, error code, message
 * and trace id. The server's own message is shown to users when it has one.
 */
using System;

namespace _Combo
{
    public class ServerError : BaseCause
    {
        public int StatusCode { get; set; }
        // 请求URL
        public String Url { get; set; } = "";
        public String Error { get; set; } = "";
        public String ErrorMsg { get; set; } = "";
        public String TraceId { get; set; } = "";
        public Exception Cause { get; set; }

        public ServerError(int statusCode, String url = "", String error = "", String errorMsg = "", String traceId = "", Exception cause = null)
        {
            this.StatusCode = statusCode;
            this.Url = url;
            this.Error = error;
            this.ErrorMsg = errorMsg;
            this.TraceId = traceId;
            this.Cause = cause;
        }

        /// <summary>
        /// Client errors are not tracked. For example, 404 gives false, while 500 and 302 give
        /// true.
        /// </summary>
        public override Boolean EnableTracking => this.StatusCode < 400 || this.StatusCode >= 500;

        public override String GetMessage()
        {
            // Only an exactly empty ErrorMsg falls back to the localized server_error text.
            if (ErrorMsg != "")
            {
                return ErrorMsg;
            }
            return _Core.I18n.T("server_error");
        }

        public override String ToString()
        {
            // The URL and status are always written; the other fields are added only when
            // non-empty.
            var str = "ServerError" +
                      "\nurl = " + Url +
                      string.Format("\nstatusCode = '{0}'", StatusCode);
            if (!String.IsNullOrEmpty(Error))
            {
                str += "\nerror = '" + Error + "'";
            }
            if (!String.IsNullOrEmpty(ErrorMsg))
            {
                str += "\nerrorMsg = '" + ErrorMsg + "'";
            }
            if (!String.IsNullOrEmpty(TraceId))
            {
                str += "\ntraceId = '" + TraceId + "'";
            }
            if (Cause != null)
            {
                str += string.Format("\ncause = {0}", Cause);
            }
            return str;
        }
    }
}
