/*
 * Setup payload. JsonProperty maps thinking_data_super_properties here. HandleSetup applies it
 * only when it is not null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Combo
{
    [Serializable]
    public class SetupResult : Serializable
    {
        [JsonProperty(PropertyName = "thinking_data_super_properties")]
        public Dictionary<string, object> thinkingDataSuperProperties;
    }
}
