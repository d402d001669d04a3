/*
 * Chooses the SDK display language and applies it through I18n.SetLanguageCode. A fixed
 * SdkLanguageMode of "cn" or "en" takes priority. Otherwise the stored preference decides, and
 * FollowSystem or an unmatched preference falls back to the device language. If the device
 * language has no texts, a default tied to SdkLUIMode is used. Setup loads the preference from
 * user prefs and SetLanguagePreference saves it, and both then rerun the same check.
 */
using _Core;
using UnityEngine;

namespace _Combo
{
    internal class LanguageManager : Singleton<LanguageManager>
    {
        private LanguagePreference? language;
        private const string languagePrefKey = "combosdk_language_preference";

        public void Setup()
        {
            var value = Storage.UserPrefs.GetInt(languagePrefKey);
            // The stored int is cast straight to the enum. A value that names no member matches no
            // case in CheckLanguagePreference, so it behaves like FollowSystem.
            language = (LanguagePreference)value;

            Log.I("local prepence: " + System.Enum.GetName(typeof(LanguagePreference), language));

            CheckLanguageMode();
        }

        public void SetLanguagePreference(LanguagePreference language)
        {
            Log.I("Call SetLanguagePreference(): " + System.Enum.GetName(typeof(LanguagePreference), language));
            this.language = language;

            // Stored as an int under the same key that Setup reads.
            Storage.UserPrefs.SetInt(languagePrefKey, (int)language, true);

            CheckLanguageMode();
        }

        public LanguagePreference GetLanguagePreference()
        {
            // The field is null only before Setup or SetLanguagePreference, and in that case the
            // enum's default is returned.
            return language ?? default;
        }

        private void CheckLanguageMode() {
            switch (Singleton<GlobalParameters>.Instance.SdkLanguageMode)
            {
                case "cn":
                    I18n.SetLanguageCode(LanguageCode.CN);
                    break;
                case "en":
                    I18n.SetLanguageCode(LanguageCode.EN);
                    break;
                // "i18n" and any unrecognised mode both defer to the user preference.
                case "i18n":
                default:
                    CheckLanguagePreference();
                    break;
            }
        }

        private void CheckLanguagePreference()
        {
            Log.I("Call CheckLanguagePreference()");
            switch (this.language)
            {
                // FollowSystem breaks out of the switch instead of returning, so the
                // system-language check below runs.
                case LanguagePreference.FollowSystem:
                    break;
                case LanguagePreference.ChineseSimplified:
                    I18n.SetLanguageCode(LanguageCode.CN);
                    return;
                case LanguagePreference.English:
                    I18n.SetLanguageCode(LanguageCode.EN);
                    return;
            }
            CheckSystemLanguage();
        }

        private void CheckSystemLanguage()
        {
            Log.I("Call CheckSystemLanguage()");
            if (IsSystemLanguageSupported())
            {
                I18n.SetLanguageCode(GetLanguageCode());
            }
            else
            {
                // An unsupported system language falls back to CN when SdkLUIMode is "china", and
                // to EN otherwise.
                var defaultLanguage = LanguageCode.EN;
                if (Singleton<GlobalParameters>.Instance.SdkLUIMode == "china") {
                    defaultLanguage = LanguageCode.CN;
                }
                I18n.SetLanguageCode(defaultLanguage);
            }
        }

        private bool IsSystemLanguageSupported()
        {
            // 判断是否存在文案
            if (I18n.IsLanguageSupported(GetISOLanguageCode()))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only Simplified Chinese and English get a code to check against I18n.
        /// </summary>
        private string GetISOLanguageCode()
        {
            switch (Application.systemLanguage)
            {
                case SystemLanguage.ChineseSimplified:
                    return "zh-cn";
                case SystemLanguage.English:
                    return "en";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Every language other than Simplified Chinese maps to EN. This is reached only after
        /// IsSystemLanguageSupported has passed.
        /// </summary>
        private LanguageCode GetLanguageCode()
        {
            switch (Application.systemLanguage)
            {
                case SystemLanguage.ChineseSimplified:
                    return LanguageCode.CN;
                default:
                    return LanguageCode.EN;
            }
        }
    }
}
