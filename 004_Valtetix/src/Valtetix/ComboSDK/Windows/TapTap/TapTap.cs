/*
 * Windows TapTap identity provider for the combo SDK. Setup fills Config and then initializes
 * TapTapManager, and Login, Logout and sign-in results are forwarded to that manager, which also
 * stores whether auto-login is on.
 */
using System;
using _Core;
using _Combo;
using UnityEngine.Scripting;

namespace Valtetix.ComboSDK.Windows.TapTap
{
    public static class Config
    {
        public static String gameId;
        public static String clientId;
        /// <summary>
        /// Only gameId comes from the caller; clientId is read from GlobalParameters, so
        /// TaptapClientId must be set there before Setup, since TapTapManager.Init passes it to
        /// both SDKs.
        /// </summary>
        public static void Init(string gameId)
        {
            Config.gameId = gameId;
            clientId = Singleton<GlobalParameters>.Instance.TaptapClientId;
        }
    }

    [Preserve]
    public class TapTap : Singleton<TapTap>, IdP, IFeature
    {
        /// <summary>
        /// Config.Init must run before Init, because TapTapManager.Init reads Config.clientId.
        /// </summary>
        public void Setup(SetupOptions opts)
        {
            Config.Init(opts.gameId);
            Init();
        }

        public void OnSignIn(bool isSuccess)
        {
            // 如果登录成功，开启自动登录
            TapTapManager.GetInstance().SetAutoLoginEnabled(isSuccess);
        }
        public void Login()
        {
            TapTapManager.GetInstance().Login();
        }
        public void Logout()
        {
            TapTapManager.GetInstance().Logout();
            // TapTap 登出后，关闭自动登录
            TapTapManager.GetInstance().SetAutoLoginEnabled(false);
        }
        public void LinkIdentity(Credential credential)
        {
            // NOP
        }

        private void Init()
        {
            TapTapManager.GetInstance().Init();
        }
        public bool IsFeatureAvailable(Feature feature)
        {
            // Contact support is offered only when an account support URL is set; an empty string
            // turns the feature off.
            return feature == Feature.CONTACT_SUPPORT
                && Singleton<GlobalParameters>.Instance.GalnoNorSupportUrl != "";
        }
    }
}
