// Stand-in for TapTap's anti-addiction SDK: its start-up settings.
namespace TapTap.AntiAddiction.Model
{
    public class AntiAddictionConfig
    {
        public string gameId;
        public bool showSwitchAccount;
        public bool useAgeRange;
    }
}
