/*
 * Wires the account module into the SDK. Config copies settings out of the shared global
 * parameters, and GalnoNor, a preserved singleton, acts as the identity provider and feature
 * checker. Setup must run first, since it fills Config and then hands Config.endpoint to
 * AccountClient.Setup. Login shows the account UI by instantiating a resource prefab once, and
 * LinkIdentity switches that UI to its link view through an event. Logout and OnSignIn only toggle
 * the stored auto-login flag through GalnoNorManager.
 */
using System;
using Newtonsoft.Json;
using Valtetix.ComboSDK.Windows.Account.Model;
using Valtetix.ComboSDK.Windows.Account.Model.Net;
using Valtetix.ComboSDK.Windows.Account.Model.VO;
using Valtetix.ComboSDK.Windows.Account.Net.v1;
using Valtetix.ComboSDK.Windows.Account.View;
using UnityEngine;
using UnityEngine.Scripting;


namespace Valtetix.ComboSDK.Windows.Account
{
    /// <summary>
    /// Static settings shared by the whole account module; every field stays null or false until
    /// Init runs, which happens from GalnoNor.Setup.
    /// </summary>
    public static class Config
    {   
        public static string endpoint;
        public static string gameId;
        public static bool hideEula;
        public static bool hideCloseButton;
        public static string userAgreement;
        public static string privacyPolicy;
        public static string realNameNotice;
        public static string realNameFurtherNotice;
        public static string forgetPassword;

        /// <summary>
        /// Reads each value from the GlobalParameters singleton at call time, so later changes to
        /// those parameters are not seen until Init runs again. The two real-name notice links are
        /// fixed strings instead.
        /// </summary>
        public static void Init(string gameId)
        {
            Config.gameId = gameId;
            Config.endpoint = _Core.Singleton<_Combo.GlobalParameters>.Instance.GalnoNorAPIEndPoint;
            Config.hideEula = _Core.Singleton<_Combo.GlobalParameters>.Instance.GalnoNorHideEula;
            Config.hideCloseButton = _Core.Singleton<_Combo.GlobalParameters>.Instance.GalnoNorHideCloseButton;
            Config.userAgreement = _Core.Singleton<_Combo.GlobalParameters>.Instance.GalnoNorAgreementUrl;
            Config.privacyPolicy = _Core.Singleton<_Combo.GlobalParameters>.Instance.GalnoNorPrivacyUrl;
            Config.realNameNotice = "https://www.nppa.gov.cn/xxfb/tzgs/202108/t20210830_666285.html";
            Config.realNameFurtherNotice = "https://www.nppa.gov.cn/xxfb/tzgs/201911/t20191119_666184.html";
            Config.forgetPassword = _Core.Singleton<_Combo.GlobalParameters>.Instance.GalnoNorForgetPasswordUrl;
        }
    }

    /// <summary>
    /// Preserve keeps Unity's managed code stripping from removing this class in stripped builds.
    /// </summary>
    [Preserve]
    public class GalnoNor : _Core.Singleton<GalnoNor>, IdP, IFeature
    {
        private GameObject accountPrefab;
        public void Setup(_Combo.SetupOptions opts)
        {
            Config.Init (opts.gameId);
            AccountClient.Setup (Config.endpoint, opts.unitySdkVersion, opts.unityVersion);
        }

        public void Login () {
            Login (null);
        }

        public void Logout ()
        {
            GalnoNorManager.GetInstance().SetAutoLoginEnabled(false);
        }

        public void OnSignIn(bool isSuccess)
        {
            GalnoNorManager.GetInstance().SetAutoLoginEnabled(isSuccess);
        }

        public void LinkIdentity(_Combo.Credential credential)
        {
            _Core.Event<GoToViewCommand>.Invoke(new GoToViewCommand { viewType = GalnoNorViewType.LINK, vo = credential });
        }

        /// <summary>
        /// Creates the account UI at most once per GalnoNor instance, and the public Login passes
        /// no root, so the prefab stays at the scene root. When the given root carries a Canvas,
        /// the prefab has already been created and kept. It is left unparented, and a later call
        /// only logs that it exists.
        /// </summary>
        private void Login (GameObject root = null) {
            if (accountPrefab == null)
            {
                accountPrefab = UnityEngine.Object.Instantiate(Resources.Load("Prefabs/GalnoNor")) as GameObject;
                if (root != null)
                {
                    if (root.GetComponent<Canvas>() != null)
                    {
                        _Core.Log.E("Do not attach account prefab to Canvas Component!!!");
                        return;
                    }
                    // Passing false keeps the prefab's local position, rotation and scale rather
                    // than its world transform.
                    accountPrefab.transform.SetParent(root.transform, false);
                }
                _Core.Log.I("Add ComboSDK Account Prefabs");
            }
            else
            {
                _Core.Log.I("Prefab already exists, not creating a new one.");
            }
        }

        /// <summary>
        /// Only GALNONOR and CONTACT_SUPPORT can report true, and every other feature is
        /// unavailable. Contact support counts as available whenever the support URL is not the
        /// empty string.
        /// </summary>
        public bool IsFeatureAvailable(_Combo.Feature feature)
        {
            switch (feature)
            {
                case _Combo.Feature.GALNONOR:
                    {
                        return !_Core.Singleton<_Combo.GlobalParameters>.Instance.GalnoNorDisableSdkApi;
                    }
                case _Combo.Feature.CONTACT_SUPPORT:
                    {
                        return _Core.Singleton<_Combo.GlobalParameters>.Instance.GalnoNorSupportUrl != "";
                    }
                default:
                    return false;
            }
        }
    }
}
