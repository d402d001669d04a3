// Stand-in for TapTap's common SDK: the error the sign-in SDK throws.
using System;

namespace TapTap.Common
{
    public class TapException : Exception
    {
        public int code;
        public string message;

        public TapException(int code, string message) : base(message)
        {
            this.code = code;
            this.message = message;
        }
    }
}
