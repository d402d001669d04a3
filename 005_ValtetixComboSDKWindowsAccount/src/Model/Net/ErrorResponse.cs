/*
 * JSON error body with a code and a message; AccountClient parses failed replies into it for some
 * of its error callbacks.
 */
using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace Valtetix.ComboSDK.Windows.Account.Model.Net
{
    [Preserve]
    public class ErrorResponse
    {
        public string error;
        public string message;
    }
}
