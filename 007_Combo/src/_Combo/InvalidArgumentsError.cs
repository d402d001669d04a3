/*
 * Describes a bad argument as a BaseCause that is always tracked. Its localized message names only
 * the argument. ToString also adds the value and any nested cause for logs.
 */
using System;
using System.Collections.Generic;

namespace _Combo
{
    public class InvalidArgumentsError : BaseCause
    {
        public override String GetMessage()
        {
            // The argument name is passed under the "param" key to fill the invalid_argument_error
            // translation.
            var arguments = new Dictionary<String, object> {
                { "param", Argument },
            };
            return _Core.I18n.T("invalid_argument_error", arguments);
        }

        public String Argument { get; set;}
        public String Value { get; set; } = "";
        public InvalidArgumentsErrorType? errorType;
        public Exception Cause { get; set; }

        public InvalidArgumentsError(String argument, String value = "", InvalidArgumentsErrorType? errorType=null, Exception cause = null)
        {
            this.Argument = argument;
            this.Value = value;
            // errorType stays null when none is given; the cast only unwraps the nullable.
            if(errorType != null) {
                this.errorType = (InvalidArgumentsErrorType)errorType;
            }
            this.Cause = cause;
        }

        public override Boolean EnableTracking => true;

        public override String ToString()
        {
            var str = "InvalidArgumentsError" +
                      "\nargument = '" + Argument + "'";
            // The value line is skipped when Value is null or empty.
            if (!String.IsNullOrEmpty(Value))
            {
                str += "\nvalue = '" + Value + "'";
            }
            if (Cause != null)
            {
                str += string.Format("\ncause = {0}", Cause);
            }
            return str;
        }
    }
}
