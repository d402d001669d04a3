using Newtonsoft.Json;
using System;

namespace _Core
{
    /// <summary>
    /// Base for all options and results; JSON round trip via Newtonsoft.
    /// </summary>
    [Serializable]
    public abstract class Serializable
    {
        public string ToJson()
        {
            try
            {
                string value = JsonConvert.SerializeObject(this);
                return value;
            }
            catch (Exception e)
            {
                // Any serializer error becomes a SerializationException naming the type.
                throw new SerializationException(e.Message, this.GetType().Name, "json");
            }
        }

        public static T FromJson<T>(string json) where T : Serializable
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception e)
            {
                // Includes the raw JSON, so failures show the input.
                throw new SerializationException(e.Message, json, typeof(T).Name);
            }
        }
    }
}
