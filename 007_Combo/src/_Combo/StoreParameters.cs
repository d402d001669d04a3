/*
 * Immutable bundle of the values a store needs for its Setup. All six are set once in the
 * constructor and exposed read-only. They are not checked, so null or empty values pass through as
 * given.
 */
namespace _Combo
{
    /// <summary>
    /// Settings handed to every store's Setup.
    /// </summary>
    public class StoreParameters
    {
        public string Endpoint { get; }
        public string GameId { get; }
        public string PublishableKey { get; }
        public string Distro { get; }
        public string UnitySdkVersion { get; }
        public string UnityVersion { get; }

        public StoreParameters(string endpoint, string gameId, string publishableKey, string distro, string unitySdkVersion, string unityVersion)
        {
            Endpoint = endpoint;
            GameId = gameId;
            PublishableKey = publishableKey;
            Distro = distro;
            UnitySdkVersion = unitySdkVersion;
            UnityVersion = unityVersion;
        }
    }
}
