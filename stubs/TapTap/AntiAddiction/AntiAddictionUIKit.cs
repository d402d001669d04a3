// Stand-in for TapTap's anti-addiction SDK: every signed-in user is answered as a verified adult.
using System;
using TapTap.AntiAddiction.Model;

namespace TapTap.AntiAddiction
{
    public static class AntiAddictionUIKit
    {
        private static AntiAddictionConfig config;
        private static Action<int, string> callback;

        public static int AgeRange { get; private set; } = -1;

        public static void Init(AntiAddictionConfig config)
        {
            AntiAddictionUIKit.config = config;
        }

        public static void SetAntiAddictionCallback(Action<int, string> callback)
        {
            AntiAddictionUIKit.callback = callback;
        }

        /// <summary>Answers 500 (adult verified) through the callback.</summary>
        public static void StartupWithTapTap(string userIdentifier)
        {
            AgeRange = config != null && config.useAgeRange ? 18 : -1;
            callback?.Invoke(500, "");
        }

        public static void Exit()
        {
            AgeRange = -1;
        }
    }
}
