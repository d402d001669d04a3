/*
 * Wraps the internal _Combo.Combo singleton behind the public Windows SDK surface and translates
 * its results into public types. Each asynchronous call forwards to Combo with a lambda that turns
 * Combo's result into a ComboSDKResult and hands it to the caller's action. Some calls branch on
 * result.IsSuccess; others read result.Data inside a try and turn a caught _Combo.InternalError
 * into a Failure. ComboSDKErrorType.Convert then maps the error's Cause to one of a fixed set of
 * string codes. Synchronous getters either pass straight through to Combo or read Unity values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using _Core;
namespace Valtetix.ComboSDK.Windows
{

    /// <summary>
    /// Reached through Singleton&lt;ComboSDKWindows&gt;.Instance; it holds no state of its own and
    /// every call goes through Singleton&lt;_Combo.Combo&gt;.Instance.
    /// </summary>
    public class ComboSDKWindows : Singleton<ComboSDKWindows>
    {
        public void Setup(ComboSDKSetupOptions options, Action<ComboSDKResult<ComboSDKSetupResult>> action)
        {
            Log.I("ComboSDKWindows.Setup");
            // The options are converted with ToSetupOptions, so only gameId, publishableKey,
            // endpoint and the two version keys in extra reach Combo. The action gets an empty
            // ComboSDKSetupResult on success, or the error mapped by ComboSDKError.Create.
            Singleton<_Combo.Combo>.Instance.Setup(options.ToSetupOptions(), result =>
            {
                if (result.IsSuccess)
                {
                    action(ComboSDKResult<ComboSDKSetupResult>.Success(new ComboSDKSetupResult()));
                }
                else
                {
                    action(ComboSDKResult<ComboSDKSetupResult>.Failure(ComboSDKError.Create(result.Error)));
                }
            });
        }

        public void Login(Action<ComboSDKResult<ComboSDKLoginResult>> action)
        {
            Singleton<_Combo.Combo>.Instance.Login(result =>
            {
                // The try covers both reading result.Data and calling action, so an InternalError
                // raised in either place leads to a Failure call.
                try
                {
                    var user = result.Data;
                    // Only comboId and identityToken are copied out of the internal user, so any
                    // other fields Combo returns stay hidden from the game.
                    var loginResult = new ComboSDKLoginResult
                    {
                        loginInfo = new ComboSDKLoginInfo
                        {
                            comboId = user.comboId,
                            identityToken = user.identityToken
                        }
                    };
                    action(ComboSDKResult<ComboSDKLoginResult>.Success(loginResult));
                }
                catch (_Combo.InternalError error)
                {
                    action(ComboSDKResult<ComboSDKLoginResult>.Failure(ComboSDKError.Create(error)));
                }
            });
        }

        public void Logout(Action<ComboSDKResult<ComboSDKLogoutResult>> action)
        {
            Singleton<_Combo.Combo>.Instance.Logout(result =>
            {
                try
                {
                    var user = result.Data;
                    // The result carries just the comboId of the internal user in result.Data.
                    action(ComboSDKResult<ComboSDKLogoutResult>.Success(new ComboSDKLogoutResult { comboId = user.comboId }));
                }
                catch (_Combo.InternalError error)
                {
                    action(ComboSDKResult<ComboSDKLogoutResult>.Failure(ComboSDKError.Create(error)));
                }
            });
        }

        public void KickOut(Action<ComboSDKResult<ComboSDKKickOutResult>> action)
        {
            Singleton<_Combo.Combo>.Instance.KickOut(result =>
            {
                try
                {
                    // Here result.Data is used directly as a bool and becomes shouldExit.
                    action(ComboSDKResult<ComboSDKKickOutResult>.Success(new ComboSDKKickOutResult { shouldExit = result.Data }));
                }
                catch (_Combo.InternalError error)
                {
                    action(ComboSDKResult<ComboSDKKickOutResult>.Failure(ComboSDKError.Create(error)));
                }
            });
        }

        public ComboSDKLoginInfo GetLoginInfo()
        {
            // Synchronous: it reads the current user from Combo and copies comboId and
            // identityToken into a fresh public object on each call.
            var user = Singleton<_Combo.Combo>.Instance.GetLoginInfo();
            return new ComboSDKLoginInfo
            {
                comboId = user.comboId,
                identityToken = user.identityToken
            };
        }

        public Dictionary<string, string> GetParameters()
        {
            return Singleton<_Combo.Combo>.Instance.GetParameters();
        }

        public string GetDeviceId()
        {
            // Comes from Unity's SystemInfo rather than from Combo, so it is available even before
            // Setup.
            return SystemInfo.deviceUniqueIdentifier;
        }

        public string GetVersion()
        {
            // Holds the same literal as Version.SDKVersion; the two strings are separate, so both
            // must change together.
            return "1.20.2";
        }

        public string GetDistro()
        {
            return Singleton<_Combo.Combo>.Instance.GetDistro();
        }

        public void Purchase(string orderToken, Action<ComboSDKResult<ComboSDKPaymentResult>> action)
        {
            Singleton<_Combo.Combo>.Instance.Purchase(orderToken, result =>
            {
                try
                {
                    // On success only the orderId is taken from result.Data; an InternalError
                    // caught here is mapped the same way as in Login.
                    action(ComboSDKResult<ComboSDKPaymentResult>.Success(new ComboSDKPaymentResult { orderId = result.Data.orderId }));
                }
                catch (_Combo.InternalError error)
                {
                    action(ComboSDKResult<ComboSDKPaymentResult>.Failure(ComboSDKError.Create(error)));
                }
            });
        }

        public bool IsFeatureAvailable(_Combo.Feature feature)
        {
            // Pure pass-through; the Feature values are the _Combo enum, not a public copy.
            return Singleton<_Combo.Combo>.Instance.IsFeatureAvailable(feature);
        }

        public void GetDownloadUrl(Action<ComboSDKResult<ComboSDKDownloadUrlResult>> action)
        {
            Singleton<_Combo.Combo>.Instance.GetDownloadUrl(result =>
            {
                try
                {
                    action(ComboSDKResult<ComboSDKDownloadUrlResult>.Success(new ComboSDKDownloadUrlResult { downloadUrl = result.Data.downloadUrl }));
                }
                catch (_Combo.InternalError error)
                {
                    action(ComboSDKResult<ComboSDKDownloadUrlResult>.Failure(ComboSDKError.Create(error)));
                }
            });
        }

        public _Combo.LanguagePreference GetLanguagePreference()
        {
            return Singleton<_Combo.Combo>.Instance.GetLanguagePreference();
        }

        public void SetLanguagePreference(_Combo.LanguagePreference language)
        {
            Singleton<_Combo.Combo>.Instance.SetLanguagePreference(language);
        }

        public string GetLanguageCode()
        {
            return Singleton<_Combo.Combo>.Instance.GetLanguageCode();
        }

        public void ContactSupport()
        {
            Singleton<_Combo.Combo>.Instance.ContactSupport();
        }

        public void OpenGameUrl(_Combo.GameUrl gameUrl)
        {
            Singleton<_Combo.Combo>.Instance.OpenGameUrl(gameUrl);
        }

        public void OpenShortLink(string shortLink, Dictionary<string, string> gameData, Action<ComboSDKResult<OpenShortLinkResult>> action)
        {
            // The success result is an empty OpenShortLinkResult; short-link or game-data errors
            // reach the caller as INVALID_SHORT_LINK or INVALID_GAME_DATA through Convert.
            Singleton<_Combo.Combo>.Instance.OpenShortLink(shortLink, gameData, result =>
            {
                if (result.IsSuccess)
                {
                    action(ComboSDKResult<OpenShortLinkResult>.Success(new OpenShortLinkResult()));
                }
                else
                {
                    action(ComboSDKResult<OpenShortLinkResult>.Failure(ComboSDKError.Create(result.Error)));
                }
            });
        }

        public void CheckAnnouncements(ComboSDKCheckAnnouncementsOptions opts, Action<ComboSDKResult<ComboSDKCheckAnnouncementsResult>> action)
        {
            // The public options object is passed to Combo as is, with no conversion, and only
            // NewAnnouncementsAvailable is copied back.
            Singleton<_Combo.Combo>.Instance.CheckAnnouncements(opts, result =>
            {
                if (result.IsSuccess)
                {
                    var checkResult = new ComboSDKCheckAnnouncementsResult
                    {
                        NewAnnouncementsAvailable = result.Data.NewAnnouncementsAvailable
                    };
                    action(ComboSDKResult<ComboSDKCheckAnnouncementsResult>.Success(checkResult));
                }
                else
                {
                    action(ComboSDKResult<ComboSDKCheckAnnouncementsResult>.Failure(ComboSDKError.Create(result.Error)));
                }
            });
        }

        public void OpenAnnouncements(ComboSDKOpenAnnouncementsOptions opts, Action<ComboSDKResult<ComboSDKOpenAnnouncementsResult>> action)
        {
            // The same pattern as CheckAnnouncements, with an empty success result.
            Singleton<_Combo.Combo>.Instance.OpenAnnouncements(opts, result =>
            {
                if (result.IsSuccess)
                {
                    action(ComboSDKResult<ComboSDKOpenAnnouncementsResult>.Success(new ComboSDKOpenAnnouncementsResult()));
                }
                else
                {
                    action(ComboSDKResult<ComboSDKOpenAnnouncementsResult>.Failure(ComboSDKError.Create(result.Error)));
                }
            });
        }

        public void Complain(ComplainOptions opts, Action<ComboSDKResult<ComplainResult>> action)
        {
            // Success carries no data; failures such as INVALID_COMPLAIN_URL come through
            // result.Error.
            Singleton<_Combo.Combo>.Instance.Complain(opts, result =>
            {
                if (result.IsSuccess)
                {
                    action(ComboSDKResult<ComplainResult>.Success(new ComplainResult()));
                }
                else
                {
                    action(ComboSDKResult<ComplainResult>.Failure(ComboSDKError.Create(result.Error)));
                }
            });
        }

        public void RedeemGiftCode(RedeemGiftCodeOptions opts, Action<ComboSDKResult<RedeemGiftCodeResult>> action)
        {
            // Success carries no data; an invalid gift code URL maps to INVALID_GIFT_CODE_URL.
            Singleton<_Combo.Combo>.Instance.RedeemGiftCode(opts, result =>
            {
                if (result.IsSuccess)
                {
                    action(ComboSDKResult<RedeemGiftCodeResult>.Success(new RedeemGiftCodeResult()));
                }
                else
                {
                    action(ComboSDKResult<RedeemGiftCodeResult>.Failure(ComboSDKError.Create(result.Error)));
                }
            });
        }
    }

    /// <summary>
    /// These string codes are what ComboSDKError.Error holds and what the game compares against.
    /// </summary>
    public static class ComboSDKErrorType
    {
        public static string InvalidArguments = "INVALID_ARGUMENTS";
        public static string UserCancelled = "USER_CANCELLED";
        public static string NetworkError = "NETWORK_ERROR";
        public static string ServerError = "SERVER_ERROR";
        public static string LoginError = "LOGIN_ERROR";
        public static string StoreError = "STORE_ERROR";
        public static string UnknownError = "UNKNOWN_ERROR";
        public static string InvalidShortLink = "INVALID_SHORT_LINK";
        public static string InvalidGameData = "INVALID_GAME_DATA";
        public static string InvalidAnnouncementsUrl = "INVALID_ANNOUNCEMENTS_URL";
        public static string InvalidComplainUrl = "INVALID_COMPLAIN_URL";
        public static string InvalidGiftCodeUrl = "INVALID_GIFT_CODE_URL";

        /// <summary>
        /// Matches on the exception's runtime type in order. For example, an InvalidArgumentsError
        /// with errorType INVALID_COMPLAIN_URL returns "INVALID_COMPLAIN_URL", while a null cause
        /// matches no type pattern and returns "UNKNOWN_ERROR".
        /// </summary>
        public static string Convert(Exception cause)
        {
            switch (cause)
            {
                case _Combo.InvalidArgumentsError arguments_error:
                    // Only invalid-argument errors get finer codes, taken from their errorType.
                    switch (arguments_error.errorType)
                    {
                        case _Combo.InvalidArgumentsErrorType.INVALID_SHORT_LINK:
                            return InvalidShortLink;
                        case _Combo.InvalidArgumentsErrorType.INVALID_GAME_DATA:
                            return InvalidGameData;
                        case _Combo.InvalidArgumentsErrorType.INVALID_ANNOUNCEMENTS_URL:
                            return InvalidAnnouncementsUrl;
                        case _Combo.InvalidArgumentsErrorType.INVALID_COMPLAIN_URL:
                            return InvalidComplainUrl;
                        case _Combo.InvalidArgumentsErrorType.INVALID_GIFT_CODE_URL:
                            return InvalidGiftCodeUrl;
                        // INVALID_ARGUMENTS (3) and any value outside the enum fall here and give
                        // the generic "INVALID_ARGUMENTS".
                        default:
                            return InvalidArguments;

                    }
                case _Combo.LoginError loginError:
                    return LoginError;
                case _Combo.NetworkError networkError:
                    return NetworkError;
                case _Combo.ServerError serverError:
                    return ServerError;
                case _Combo.StoreError storeError:
                    return StoreError;
                case _Combo.UserCancelled userCancelled:
                    return UserCancelled;
                // Any exception type not listed above, including InternalError subclasses not
                // listed, becomes UNKNOWN_ERROR.
                default:
                    return UnknownError;

            }
        }
    }

}
