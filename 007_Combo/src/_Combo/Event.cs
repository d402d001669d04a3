/*
 * Models the commands and replies exchanged as JSON through Newtonsoft.Json. A Command carries a
 * cmd name and an Args payload. On read, ArgsConverter picks the concrete Args subclass by looking
 * for a key that only that subclass has. JSCallback pairs a cmd with a JSResponse subclass for the
 * reply. Each subclass maps its fields to snake_case JSON names through JsonProperty.
 */
using System;
using System.Collections.Generic;

namespace _Combo
{
    [Serializable]
    public class Command
    {
        public String cmd;
        /// <summary>
        /// When args is null it is left out of the written JSON. When it is present, ArgsConverter
        /// decides which subclass to build on read.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore)]
        [Newtonsoft.Json.JsonConverter(typeof(ArgsConverter))]
        public Args args;
    }

    [Serializable]
    public class Args
    {
    }

    [Serializable]
    public class OpenInBrowserArgs : Args
    {
        public String url;
    }

    [Serializable]
    public class OpenShortLinkArgs : Args
    {
        [Newtonsoft.Json.JsonProperty("short_link")]
        public String shortLink;
        [Newtonsoft.Json.JsonProperty("game_data")]
        public Dictionary<String, String> gameData;
    }

    [Serializable]
    public class CaptchaResultArgs : Args
    {
        [Newtonsoft.Json.JsonProperty("captcha_id")]
        public String captchaId;
        [Newtonsoft.Json.JsonProperty("captcha_result")]
        public String captchaResult;
    }

    public class JSResponse
    {

    }

    public class ListJSResponse : JSResponse
    {
        [Newtonsoft.Json.JsonProperty("supported_cmds")]
        public String[] supportedCmds { get; set; }
    }

    public class OpenShortLinkJSSuccessResponse : JSResponse
    {
        public String error { get; set; }

    }

    public class OpenShortLinkJSFailResponse : JSResponse
    {
        public String error { get; set; }
        [Newtonsoft.Json.JsonProperty("user_message")]
        public String UserMessage { get; set; }
        [Newtonsoft.Json.JsonProperty("developer_message")]
        public String DeveloperMessage { get; set; }
    }

    public class JSCallback
    {
        public String cmd { get; set; }
        public JSResponse response { get; set; }
    }

    internal class ArgsConverter : Newtonsoft.Json.JsonConverter
    {
        public override Boolean CanConvert(Type objectType)
        {
            // Matches only the exact base Args type, not its subclasses.
            return objectType == typeof(Args);
        }

        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            // Load JObject from stream
            Newtonsoft.Json.Linq.JObject jObject = Newtonsoft.Json.Linq.JObject.Load(reader);

            // Create target object based on JObject
            if (jObject["url"] != null) return jObject.ToObject<OpenInBrowserArgs>(serializer);
            // The keys are tested in order and the first match wins, so an object holding both url
            // and short_link is read as OpenInBrowserArgs. An object with none of the three keys
            // throws.
            if (jObject["short_link"] != null) return jObject.ToObject<OpenShortLinkArgs>(serializer);
            if (jObject["captcha_id"] != null) return jObject.ToObject<CaptchaResultArgs>(serializer);

            // Throw exception if event is none of subclasses.
            throw new Newtonsoft.Json.JsonSerializationException("Unknown subclass of Args");
        }

        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            // Writes the concrete subclass through a default serializer, so subclass names such as
            // short_link and captcha_id appear in the JSON. The outer serializer's settings are
            // not passed in.
            Newtonsoft.Json.Linq.JToken.FromObject(value).WriteTo(writer);
        }
    }
}
