/*
 * Adapts the Combo platform API to the Windows ComboSDK: each static method forwards to
 * ComboSDKWindows.Instance or, for the user id and the account pages, to GalnoNorManager.
 * Asynchronous calls copy the caller's options into the matching Windows option type. They then
 * turn the SDK result into Result<T>.Success holding a new Combo result object, or Result<T>.Fail
 * carrying the SDK error's code, message and detail message. Enum values cross between the Combo
 * and _Combo types by numeric cast. Login also sets the Sentry user id, and Login and Logout sign
 * ThinkingData analytics in and out.
 */
using System;
using System.Collections.Generic;
using Valtetix.ComboSDK.Windows;
using Valtetix.ComboSDK.Windows.Account;

namespace Combo.Platform
{
    public class NativeWindows
    {
        /// <summary>
        /// Copies game id, publishable key, endpoint and extra into the Windows options. On success
        /// the callback receives an empty SetupResult, because the value returned by Get is read
        /// but none of it is passed on. On failure the SDK error's code, message and detail become
        /// a Combo Error, the same mapping every callback in this class uses.
        /// </summary>
        public static void Setup(SetupOptions opts, Action<Result<SetupResult>> callback)
        {
            var options = new ComboSDKSetupOptions
            {
                gameId = opts.gameId,
                publishableKey = opts.publishableKey,
                endpoint = opts.endpoint,
                extra = opts.extra
            };

            ComboSDKWindows.Instance.Setup(options, (result) =>
            {
                if (result.IsSuccess())
                {
                    result.Get();
                    callback(new Result<SetupResult>.Success(new SetupResult()));
                }
                else
                {
                    var error = result.GetError();
                    callback(new Result<SetupResult>.Fail(new Error(error.Error, error.Message, error.DetailMessage)));
                }
            });
        }

        /// <summary>
        /// On success the comboId is passed to ThinkingData as the login account and set as the
        /// Sentry user id, both before the callback runs. Events raised inside the callback
        /// therefore already carry the user. The callback gets a new LoginResult into which only
        /// comboId and identityToken are copied.
        /// </summary>
        public static void Login(Action<Result<LoginResult>> callback)
        {
            ComboSDKWindows.Instance.Login((result) =>
                {
                    if (result.IsSuccess())
                    {
                        var value = result.Get();

                        if (result != null)
                        {
                            ThinkingData.Analytics.TDAnalytics.Login(value.loginInfo.comboId, "");
                            Sentry.SentrySdk.ConfigureScope((scope) =>
                            {
                                scope.User.Id = value.loginInfo.comboId;
                            });
                        }

                        var nativeValue = new LoginResult
                        {
                            loginInfo = new LoginInfo
                            {
                                comboId = value.loginInfo.comboId,
                                identityToken = value.loginInfo.identityToken
                            }
                        };

                        callback(new Result<LoginResult>.Success(nativeValue));
                    }
                    else
                    {
                        var error = result.GetError();
                        callback(new Result<LoginResult>.Fail(new Error(error.Error, error.Message, error.DetailMessage)));
                    }
                }
            );
        }

        /// <summary>
        /// On success ThinkingData is logged out before the result value is read. The callback then
        /// receives the comboId reported by the SDK.
        /// </summary>
        public static void Logout(Action<Result<LogoutResult>> callback)
        {
            ComboSDKWindows.Instance.Logout((result) =>
                {
                    if (result.IsSuccess())
                    {
                        ThinkingData.Analytics.TDAnalytics.Logout("");
                        
                        var value = result.Get();
                        var nativeValue = new LogoutResult
                        {
                            comboId = value.comboId,
                        };
                        callback(new Result<LogoutResult>.Success(nativeValue));
                    }
                    else
                    {
                        var error = result.GetError();
                        callback(new Result<LogoutResult>.Fail(new Error(error.Error, error.Message, error.DetailMessage)));
                    }
                }
            );
        }

        /// <summary>
        /// Hands the callback to the SDK's KickOut. On success it receives shouldExit copied from
        /// the SDK's value.
        /// </summary>
        public static void OnKickOut(Action<Result<KickOutResult>> callback)
        {
            ComboSDKWindows.Instance.KickOut(result =>
                {
                    if (result.IsSuccess())
                    {
                        var value = result.Get();
                        var nativeValue = new KickOutResult { shouldExit = value.shouldExit };
                        callback(new Result<KickOutResult>.Success(nativeValue));
                    }
                    else
                    {
                        var error = result.GetError();
                        callback(new Result<KickOutResult>.Fail(new Error(error.Error, error.Message, error.DetailMessage)));
                    }
                }
            );
        }

        /// <summary>
        /// Returns null when the SDK reports no login info. Otherwise it returns a new LoginInfo
        /// with comboId and identityToken copied, so the caller does not share the SDK's object.
        /// </summary>
        public static LoginInfo GetLoginInfo()
        {
            var value = ComboSDKWindows.Instance.GetLoginInfo();
            if (value == null)
            {
                return null;
            }

            return new LoginInfo
            {
                comboId = value.comboId,
                identityToken = value.identityToken
            };
        }

        public static string GetVersion()
        {
            return ComboSDKWindows.Instance.GetVersion();
        }

        public static string GetDistro()
        {
            return ComboSDKWindows.Instance.GetDistro();
        }

        public static Dictionary<string, string> GetParameters()
        {
            return ComboSDKWindows.Instance.GetParameters();
        }

        public static string GetDeviceId()
        {
            return ComboSDKWindows.Instance.GetDeviceId();
        }

        /// <summary>
        /// Only the order token from PurchaseOptions reaches the SDK. On success the callback
        /// receives the SDK's orderId.
        /// </summary>
        public static void Purchase(PurchaseOptions options, Action<Result<PurchaseResult>> callback)
        {
            ComboSDKWindows.Instance.Purchase(options.orderToken, (result) =>
            {
                if (result.IsSuccess())
                {
                    var value = result.Get();
                    var nativeValue = new PurchaseResult
                    {
                        orderId = value.orderId
                    };
                    callback(new Result<PurchaseResult>.Success(nativeValue));
                }
                else
                {
                    var error = result.GetError();
                    callback(new Result<PurchaseResult>.Fail(new Error(error.Error, error.Message, error.DetailMessage)));
                }
            });
        }

        /// <summary>
        /// Reads the user from GalnoNorManager rather than ComboSDKWindows; user is
        /// dereferenced without a null check.
        /// </summary>
        public static string GetUserId()
        {
            var user = GalnoNorManager.GetInstance().GetUser();
            return user.userId;
        }

        /// <summary>
        /// The cast maps Feature to _Combo.Feature by underlying numeric value, not by name, so
        /// both enums must keep matching values. The same holds for the LanguagePreference and
        /// GameUrl casts below.
        /// </summary>
        public static bool IsFeatureAvailable(Feature feature)
        {
            return ComboSDKWindows.Instance.IsFeatureAvailable((_Combo.Feature)feature);
        }

        /// <summary>
        /// On success the callback receives the SDK's downloadUrl.
        /// </summary>
        public static void GetDownloadUrl(Action<Result<DownloadUrlResult>> callback)
        {
            ComboSDKWindows.Instance.GetDownloadUrl((result) =>
                {
                    if (result.IsSuccess())
                    {
                        var value = result.Get();
                        var nativeValue = new DownloadUrlResult
                        {
                            downloadUrl = value.downloadUrl,
                        };
                        callback(new Result<DownloadUrlResult>.Success(nativeValue));
                    }
                    else
                    {
                        var error = result.GetError();
                        callback(new Result<DownloadUrlResult>.Fail(new Error(error.Error, error.Message, error.DetailMessage)));
                    }
                }
            );
        }

        /// <summary>
        /// Cast back by numeric value, so an SDK value with no matching LanguagePreference member
        /// still converts and arrives as an unnamed number.
        /// </summary>
        public static LanguagePreference GetLanguagePreference()
        {
            return (LanguagePreference)ComboSDKWindows.Instance.GetLanguagePreference();
        }

        public static void SetLanguagePreference(LanguagePreference languagePreference)
        {
            ComboSDKWindows.Instance.SetLanguagePreference((_Combo.LanguagePreference)languagePreference);
        }

        public static string GetLanguageCode()
        {
            return ComboSDKWindows.Instance.GetLanguageCode();
        }

        public static void ContactSupport()
        {
            ComboSDKWindows.Instance.ContactSupport();
        }


        /// <summary>
        /// The three account pages all go through GalnoNorManager.LoginWithToken and differ only in
        /// the WebViewLandingPage value they pass.
        /// </summary>
        public static void ManageAccount()
        {
            GalnoNorManager.GetInstance().LoginWithToken(WebViewLandingPage.ManageAccount);
        }

        public static void ChangePassword()
        {
            GalnoNorManager.GetInstance().LoginWithToken(WebViewLandingPage.ChangePassword);
        }

        public static void DeleteAccount()
        {
            GalnoNorManager.GetInstance().LoginWithToken(WebViewLandingPage.DeleteAccount);
        }


        public static void OpenGameUrl(GameUrl gameUrl)
        {
            ComboSDKWindows.Instance.OpenGameUrl((_Combo.GameUrl)gameUrl);
        }

        /// <summary>
        /// Passes the short link and game data through unchanged. Success yields an empty
        /// OpenShortLinkResult.
        /// </summary>
        public static void OpenShortLink(string shortLink, Dictionary<string, string> gameData, Action<Result<OpenShortLinkResult>> callback)
        {
            ComboSDKWindows.Instance.OpenShortLink(shortLink, gameData, (result) =>
            {
                if (result.IsSuccess())
                {
                    result.Get();

                    callback(new Result<OpenShortLinkResult>.Success(new OpenShortLinkResult()));
                }
                else
                {
                    var error = result.GetError();
                    callback(new Result<OpenShortLinkResult>.Fail(new Error(error.Error, error.Message,
                        error.DetailMessage)));
                }
            });
        }

        /// <summary>
        /// Copies Profile and Level into the Windows options. On success newAnnouncementsAvailable
        /// is taken from result.value rather than from the return of Get.
        /// </summary>
        public static void CheckAnnouncements(CheckAnnouncementsOptions opts, Action<Result<CheckAnnouncementsResult>> callback)
        {
            var winOpts = new ComboSDKCheckAnnouncementsOptions
            {
                Profile = opts.Profile,
                Level = opts.Level
            };
            
            ComboSDKWindows.Instance.CheckAnnouncements(winOpts, (result) =>
            {
                if (result.IsSuccess())
                {
                    result.Get();

                    callback(new Result<CheckAnnouncementsResult>.Success(new CheckAnnouncementsResult()
                    {
                        newAnnouncementsAvailable = result.value.NewAnnouncementsAvailable
                    }));
                }
                else
                {
                    var error = result.GetError();
                    callback(new Result<CheckAnnouncementsResult>.Fail(new Error(error.Error, error.Message,
                        error.DetailMessage)));
                }
            });
        }

        /// <summary>
        /// Works like CheckAnnouncements but also copies Width and Height. Success carries an empty
        /// OpenAnnouncementsResult.
        /// </summary>
        public static void OpenAnnouncements(OpenAnnouncementsOptions opts, Action<Result<OpenAnnouncementsResult>> callback)
        {
            var winOpts = new ComboSDKOpenAnnouncementsOptions
            {
                Profile = opts.Profile,
                Level = opts.Level,
                Width = opts.Width,
                Height = opts.Height
            };
            
            ComboSDKWindows.Instance.OpenAnnouncements(winOpts, (result) =>
            {
                if (result.IsSuccess())
                {
                    result.Get();

                    callback(new Result<OpenAnnouncementsResult>.Success(new OpenAnnouncementsResult()));
                }
                else
                {
                    var error = result.GetError();
                    callback(new Result<OpenAnnouncementsResult>.Fail(new Error(error.Error, error.Message,
                        error.DetailMessage)));
                }
            });
        }


        /// <summary>
        /// Every option field is copied one to one. The fully qualified name separates the Windows
        /// ComplainOptions from the ComplainOptions parameter type.
        /// </summary>
        public static void Complain(ComplainOptions opts, Action<Result<ComplainResult>> callback)
        {
            var winOpts = new global::Valtetix.ComboSDK.Windows.ComplainOptions
            {
                TargetType = opts.TargetType,
                TargetId = opts.TargetId,
                TargetName = opts.TargetName,
                Category = opts.Category,
                ServerId = opts.ServerId,
                RoleId = opts.RoleId,
                RoleName = opts.RoleName,
                Width = opts.Width,
                Height = opts.Height,
            };
            
            ComboSDKWindows.Instance.Complain(winOpts, result =>
            {
                if (result.IsSuccess())
                {
                    result.Get();
                    callback(new Result<ComplainResult>.Success(new ComplainResult()));
                }
                else
                {
                    var error = result.GetError();
                    callback(new Result<ComplainResult>.Fail(new Error(error.Error, error.Message, error.DetailMessage)));
                }
            });
        }

        /// <summary>
        /// Copies the gift code into the Windows field GitfCode along with the server, role and
        /// size values. Success carries an empty RedeemGiftCodeResult.
        /// </summary>
        public static void RedeemGiftCode(RedeemGiftCodeOptions opts, Action<Result<RedeemGiftCodeResult>> callback)
        {
            var winOpts = new global::Valtetix.ComboSDK.Windows.RedeemGiftCodeOptions
            {
                GitfCode = opts.GiftCode,
                ServerId = opts.ServerId,
                RoleId = opts.RoleId,
                RoleName = opts.RoleName,
                Width = opts.Width,
                Height = opts.Height
            };
            
            ComboSDKWindows.Instance.RedeemGiftCode(winOpts, result =>
            {
                if (result.IsSuccess())
                {
                    result.Get();
                    callback(new Result<RedeemGiftCodeResult>.Success(new RedeemGiftCodeResult()));
                }
                else
                {
                    var error = result.GetError();
                    callback(new Result<RedeemGiftCodeResult>.Fail(new Error(error.Error, error.Message, error.DetailMessage)));
                }
            });
        }
    }
}
