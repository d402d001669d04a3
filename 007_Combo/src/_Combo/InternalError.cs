/*
 * Wraps an exception as one error type whose Message is user-facing text. A BaseCause supplies its
 * own message, and any other cause gets the localized system error text. DetailMessage adds the
 * cause's text for logs.
 */
using System;

namespace _Combo
{
    public class InternalError : Exception
    {
        /// <summary>
        /// Overrides Exception.Message with a getter-only value that only the constructors set.
        /// </summary>
        public override String Message { get; } = "";

        public Exception Cause { get; private set; }

        public InternalError(Exception cause) : base(null, cause)
        {
            Cause = cause;
            if (cause is BaseCause baseCause)
            {
                Message = baseCause.GetMessage();
            }
            else
            {
                Message = _Core.I18n.T("system_error");
            }
        }
        /// <summary>
        /// Unlike the first constructor, this one uses the given text as-is and leaves the base
        /// InnerException unset; only Cause is stored.
        /// </summary>
        public InternalError(String errorMsg = "", Exception cause = null)
        {
            Message = errorMsg;
            Cause = cause;
        }

        public String DetailMessage
        {
            get
            {
                var str = "errorMessage = " + Message;

                if (Cause != null)
                {
                    str += string.Format("\ncause = {0}", Cause);
                }

                return str;
            }
        }
    }
}
