using System.Collections.Generic;

namespace Combo
{
    /// <summary>
    /// Options for Native.Setup; extra carries additional values (versions, distinct id) with the
    /// setup request.
    /// </summary>
    public class SetupOptions
    {
        public string gameId;
        public string publishableKey;
        public string endpoint;
        public Dictionary<string, object> extra = new Dictionary<string, object>();
    }
}
