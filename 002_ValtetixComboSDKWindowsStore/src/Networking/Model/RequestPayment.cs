/*
 * Models the request-payment response. Its payment_args object is read by PaymentArgsConverter
 * into one of the PaymentArgs subclasses, chosen by which keys the JSON carries. Callers type-test
 * the result to learn which payment data they received.
 */
using System;
using _Core;
using Newtonsoft.Json;

namespace Valtetix.ComboSDK.Windows.Store.Networking.Model.RequestPayment
{
    public class Response : Serializable
    {
        [JsonProperty("payment_args")]
        [JsonConverter(typeof(PaymentArgsConverter))]
        public PaymentArgs paymentArgs;
    }

    /// <summary>
    /// The sandbox gets no arguments, so it stays this empty base.
    /// </summary>
    public class PaymentArgs : Serializable
    {
    }

    public class WeixinNativePaymentArgs : PaymentArgs
    {
        [JsonProperty("code_url")]
        public string codeUrl;

        /// <summary>
        /// Unix seconds.
        /// </summary>
        [JsonProperty("time_expire")]
        public int timeExpire;
    }

    public class AlipayQrCodePaymentArgs : PaymentArgs
    {
        [JsonProperty("qr_code")]
        public string qrCode;

        [JsonProperty("time_expire")]
        public int timeExpire;
    }

    /// <summary>
    /// Chooses the subclass by which key is present, as PurchaseOptionsConverter does.
    /// </summary>
    class PaymentArgsConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(PaymentArgs);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var json = Newtonsoft.Json.Linq.JObject.Load(reader);
            // code_url is tested before qr_code, so an object carrying both becomes
            // WeixinNativePaymentArgs. An object with neither becomes the empty base, and its
            // fields are dropped.
            if (json["code_url"] != null)
            {
                // The subclass is read with the caller's serializer, so that serializer's settings
                // apply to its fields.
                return json.ToObject<WeixinNativePaymentArgs>(serializer);
            }
            if (json["qr_code"] != null)
            {
                return json.ToObject<AlipayQrCodePaymentArgs>(serializer);
            }
            return new PaymentArgs();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The value is turned into a token by a default serializer and written with no
            // converters, so each subclass's fields go out under their own JsonProperty names.
            JsonConverter[] converters = { };
            Newtonsoft.Json.Linq.JToken.FromObject(value).WriteTo(writer, converters);
        }
    }
}
