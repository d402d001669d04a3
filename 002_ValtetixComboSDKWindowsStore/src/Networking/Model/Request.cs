using _Core;
using Newtonsoft.Json;

namespace Valtetix.ComboSDK.Windows.Store.Networking.Model
{
    /// <summary>
    /// The body of both request-payment and query-payment.
    /// </summary>
    public class Request : Serializable
    {
        [JsonProperty("order_token")]
        public string orderToken;

        [JsonProperty("payment_method")]
        public string paymentMethod;
    }
}
