/*
 * Response model of the query-payment call. paymentStatus carries the string from the JSON field
 * payment_status.
 */
using _Core;
using Newtonsoft.Json;

namespace Valtetix.ComboSDK.Windows.Store.Networking.Model.QueryPayment
{
    public class Response : Serializable
    {
        /// <summary>
        /// "paid" or "pending".
        /// </summary>
        [JsonProperty("payment_status")]
        public string paymentStatus;
    }

    public enum PaymentStatus
    {
        PAID,
    }
}
