/*
 * Internal record of error, message and detailMessage strings, the same three values that
 * Result.CreateFail accepts.
 */
using System;

namespace Combo
{
    [Serializable]
    internal class _Error : Serializable
    {
        public string error;
        public string message;
        public string detailMessage;
    }
}
