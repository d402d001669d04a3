/*
 * Defines the JSON shapes for confirming an order. The request carries an order token, a store
 * name and a store context. The response carries the order, the store and store-specific purchase
 * options. PurchaseOptionsConverter chooses the concrete purchase-options subclass according to
 * which keys appear in the JSON.
 */
using System;
using _Core;
using Newtonsoft.Json;

namespace _Combo
{
    public class StoreContext : Serializable
    {
    }

    /// <summary>
    /// Base type for store-specific purchase options; the converter returns a bare instance of it
    /// when neither known key is present.
    /// </summary>
    public class PurchaseOptions : Serializable
    {
    }

    public class ValtetixPurchaseOptions : PurchaseOptions
    {
        [JsonProperty("payment_methods")]
        public string[] paymentMethods;
    }

    public class LenovoPCPurchaseOptions : PurchaseOptions
    {
        [JsonProperty("notify_url")]
        public string notifyUrl;

        [JsonProperty("extra_common_param")]
        public string extraCommonParam;
    }

    public class Order : Serializable
    {
        [JsonProperty("order_id")]
        public string orderId;

        [JsonProperty("product_id")]
        public string productId;

        [JsonProperty("product_name")]
        public string productName;

        [JsonProperty("quantity")]
        public int quantity;

        [JsonProperty("currency")]
        public string currency;

        [JsonProperty("amount")]
        public int amount;

        [JsonProperty("status")]
        public string status;
    }

    /// <summary>
    /// This namespace-level Request and Response are the confirm-order pair used by
    /// ComboClient.ConfirmOrder.
    /// </summary>
    public class Request : Serializable
    {
        [JsonProperty("order_token")]
        public string orderToken;

        [JsonProperty("store")]
        public string store;

        [JsonProperty("context")]
        public StoreContext context;
    }

    public class Response : Serializable
    {
        [JsonProperty("order")]
        public Order order;

        [JsonProperty("store")]
        public string store;

        /// <summary>
        /// The converter attribute lets this base-typed field be filled with whichever subclass
        /// matches the received keys.
        /// </summary>
        [JsonProperty("purchase_options")]
        [JsonConverter(typeof(PurchaseOptionsConverter))]
        public PurchaseOptions purchaseOptions;
    }

    class PurchaseOptionsConverter : JsonConverter
    {
        /// <summary>
        /// Matches only the base type exactly; it is the attribute on Response.purchaseOptions that
        /// applies this converter.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(PurchaseOptions);
        }

        /// <summary>
        /// Chooses the subclass by which keys are present. payment_methods is checked first, so a
        /// body with both keys becomes Valtetix options. A body with neither key gives an empty
        /// base object.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Loads the whole object first so its keys can be inspected before a type is chosen.
            var json = Newtonsoft.Json.Linq.JObject.Load(reader);
            if (json["payment_methods"] != null)
            {
                // Passing the active serializer keeps its settings for the subclass's fields.
                return json.ToObject<ValtetixPurchaseOptions>(serializer);
            }
            if (json["notify_url"] != null)
            {
                return json.ToObject<LenovoPCPurchaseOptions>(serializer);
            }
            return new PurchaseOptions();
        }

        /// <summary>
        /// Serializes the value with a fresh default serializer instead of the one passed in, so
        /// the runtime subclass is written under its own JsonProperty names.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // With an empty converter list, WriteTo applies no extra converters while writing the
            // token.
            JsonConverter[] converters = { };
            Newtonsoft.Json.Linq.JToken.FromObject(value).WriteTo(writer, converters);
        }
    }
}
