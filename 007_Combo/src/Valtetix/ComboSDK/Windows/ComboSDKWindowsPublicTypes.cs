using _Combo;
namespace Valtetix.ComboSDK.Windows
{
    public class ComboSDKPaymentOptions
    {
        public string orderToken;
    }

    /// <summary>
    /// Empty result types mean the success itself is the whole message.
    /// </summary>
    public class ComboSDKSetupResult { }

    public class ComboSDKPaymentResult
    {
        public string orderId;
    }

    public class ComboSDKLoginInfo
    {
        public string comboId;
        public string identityToken;
    }

    public class ComboSDKLoginResult
    {
        public ComboSDKLoginInfo loginInfo;
    }

    public class ComboSDKLogoutResult
    {
        public string comboId;
    }

    public class ComboSDKKickOutResult
    {
        public bool shouldExit;
    }

    public class ComboSDKDownloadUrlResult
    {
        public string downloadUrl;
    }

    public class ComboSDKCheckAnnouncementsResult {
        /// <summary>
        /// Stays false unless the success path sets it.
        /// </summary>
        public bool NewAnnouncementsAvailable = false;
    }

    public class ComboSDKOpenAnnouncementsResult { }

    public class ComboSDKCheckAnnouncementsOptions
    {
        public string Profile { get; set; }
        /// <summary>
        /// Defaults to 0 when the game leaves it unset.
        /// </summary>
        public int Level { get; set; } = 0;
    }

    public class ComplainResult { }

    public class RedeemGiftCodeOptions
    {
        /// <summary>
        /// Property names here are public surface; renaming any breaks game code that sets them.
        /// </summary>
        public string GitfCode { get; set; }
        public int ServerId { get; set; }
        public string RoleId { get; set; }
        public string RoleName { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }

    public class RedeemGiftCodeResult { }
}
