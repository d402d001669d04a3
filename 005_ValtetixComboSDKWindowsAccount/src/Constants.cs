/*
 * Holds the SDK version string that AccountClient puts into its x-sdk-version header.
 */
namespace Valtetix.ComboSDK.Windows.Account
{
    public static class Constants
    {
        public const string Version = "1.20.2";
    }
}
