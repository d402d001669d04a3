/*
 * Returns an InternalError's Cause as type T, or null when the error, its cause, or the cause's
 * type does not match.
 */
using System;

namespace _Combo
{
    public static class ErrorExtensions
    {
        public static T Convert<T>(this InternalError error) where T : Exception
        {
            Exception exception = error?.Cause;
            if (exception != null && exception is T)
            {
                return (T)exception;
            }
            return null;
        }
    }
}
