using System;

namespace Combo
{
    /// <summary>
    /// Error handed to the game's callbacks: ErrorType is the code (see ComboSDKErrorType), Message
    /// the readable text and DetailMessage the cause.
    /// </summary>
    public class Error : Exception
    {
        public string ErrorType { get; private set; }
        public string DetailMessage { get; private set; }

        public Error(string error, string message, string detailMessage) : base(message)
        {
            ErrorType = error;
            DetailMessage = detailMessage;
        }

        internal static Error CreateFromJson(string json)
        {
            var e = Serializable.FromJson<_Error>(json);
            return new Error(e.error, e.message, e.detailMessage);
        }
    }
}
