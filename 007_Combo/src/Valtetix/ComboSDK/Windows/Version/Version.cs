/*
 * Holds the SDK version string as a compile-time constant.
 */
namespace Valtetix.ComboSDK.Windows.Version
{
	public static class Version
	{
		public const string SDKVersion = "1.20.2";
	}
}
