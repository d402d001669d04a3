/*
 * Acts as the SDK's public entry point: it runs setup, tracks whether initialisation finished, and
 * forwards each feature call to its manager. Setup validates the arguments, needs the bundled
 * Configuration, configures ComboClient, and then fetches global parameters. When that fetch
 * succeeds, every feature manager is set up. Calls made before initialisation succeeds are not run
 * at once: ProcessAction queues each API action together with a fallback that reports a
 * configuration error. The queued API actions run once parameters arrive. If the fetch fails, or
 * Setup was never called, the fallbacks run instead. A call made after a failure triggers a new
 * parameter fetch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using _Core;
using Valtetix.ComboSDK.Windows;


namespace _Combo
{
    public class Combo : Singleton<Combo>
    {
        /// <summary>
        /// NotCalled and InitFailure both make ProcessAction start a parameter fetch. Initializing
        /// means a fetch is already in flight, so calls only queue. InitSuccess runs calls
        /// directly.
        /// </summary>
        private enum InitStatus
        {
            NotCalled,
            Initializing,
            InitSuccess,
            InitFailure,
        }

        /// <summary>
        /// Used whenever options.endpoint is null or empty, both for ComboClient and for the store
        /// parameters.
        /// </summary>
        private string defaultEndpoint = "https://api.valtetix.com";
        private SetupOptions setupOptions;
        private Action<ComboResult> setupFinishedAction;
        private InitStatus initStatus = InitStatus.NotCalled;
        /// <summary>
        /// methodQueue holds the real API calls waiting for initialisation. callbackQueue holds, in
        /// matching order, the fallbacks that fail those same calls with a configuration error.
        /// </summary>
        private MethodQueue methodQueue = new MethodQueue();
        private MethodQueue callbackQueue = new MethodQueue();

        /// <summary>
        /// The callback is stored as well as used here, because parameter fetches started later by
        /// ProcessAction report to it too.
        /// </summary>
        public void Setup(SetupOptions options, Action<ComboResult> action)
        {
            // Replies from background threads are handed back to this (the main) thread.
            TempDispatcher.Initialize();
            LanguageManager.Instance.Setup();

            setupFinishedAction = action;
            initStatus = InitStatus.Initializing;
            // Stored before validation so that GetParametersAction can read endpoint, game id and
            // keys when it runs later.
            setupOptions = options;
            string gameId = options.gameId;
            string publishableKey = options.publishableKey;
            string endpoint = options.endpoint;
            try
            {
                CheckoutSetupArguments(gameId, publishableKey, endpoint);
            }
            catch (InternalError e)
            {
                // Argument errors end setup right away with InitFailure, and the message comes
                // from the InternalError thrown by CheckoutSetupArguments.
                initStatus = InitStatus.InitFailure;
                action(ComboResult.CreateFail(e));
                return;
            }

            var configuration = Configuration.Instance;
            // Configuration.Instance is null when the bundled file was missing or failed to parse.
            // The cause stays in Configuration.GetLastException.
            if (configuration == null)
            {
                initStatus = InitStatus.InitFailure;
                var initializedError = new InitializedError(
                    InitializedErrorType.CONFIGURATION_FILE_NOT_EXIST,
                    true
                );
                var error = new InternalError(initializedError);
                action(ComboResult.CreateFail(error));
                Log.E(error.Message);
                return;
            }
            ErrorTrackingManager.Instance.Setup(configuration.Modules);
            var url = string.IsNullOrEmpty(endpoint) ? defaultEndpoint : endpoint;
            ComboClient.Setup(
                gameId,
                configuration.Distro,
                publishableKey,
                url,
                options.unitySdkVersion,
                options.unityVersion
            );
            // The success callback is not fired here. It fires once the parameter fetch completes.
            GetParametersAction();
        }

        private void CheckoutSetupArguments(string gameId, string publishableKey, string endpoint)
        {
            // Collects every empty argument so that one error names them all. For example, both
            // empty gives "GameId & PublishableKey".
            var emptyNameList = new List<string>();
            if (string.IsNullOrEmpty(gameId))
            {
                emptyNameList.Add("GameId");
            }
            if (string.IsNullOrEmpty(publishableKey))
            {
                emptyNameList.Add("PublishableKey");
            }
            if (emptyNameList.Count > 0)
            {
                var argsName = string.Join(" & ", emptyNameList);
                Log.E($"{argsName} can't be empty, please checkout ComboSDKSetupOptions.");
                var invalidArgsError = new InvalidArgumentsError(
                    "setupArguments",
                    argsName,
                    InvalidArgumentsErrorType.INVALID_ARGUMENTS
                );
                throw new InternalError(argsName, invalidArgsError);
            }
        }

        /// <summary>
        /// Fetches global parameters and, on success, sets up every manager and drains queued
        /// calls. It is also the retry path ProcessAction uses after a failure.
        /// </summary>
        private void GetParametersAction()
        {
            Log.I($"GetParametersAction() called");
            // Reached when a feature is used before Setup. The fallbacks report configuration
            // errors, the queued API calls are discarded, and no fetch is started.
            if (initStatus == InitStatus.NotCalled)
            {
                callbackQueue.ExecuteAll();
                methodQueue.RemoveAll();
                return;
            }
            initStatus = InitStatus.Initializing;
            GlobalParameters.Instance.Setup(
                () =>
                {
                    Log.I($"Get parameters success");
                    var configuration = Configuration.Instance;
                    // The local HTTP server starts only if the fetched parameters enable it.
                    if (GlobalParameters.Instance.SdkLocalhostHttpServerEnabled)
                    {
                        HttpServer.Instance.StartServer();
                    }
                    IdPManager.Instance.Setup(configuration.Modules, setupOptions);
                    StoreManager.Instance.Setup(
                        configuration.Modules,
                        new StoreParameters(
                            endpoint: string.IsNullOrEmpty(setupOptions.endpoint) ? defaultEndpoint : setupOptions.endpoint,
                            gameId: setupOptions.gameId,
                            publishableKey: setupOptions.publishableKey,
                            distro: configuration.Distro,
                            unitySdkVersion: setupOptions.unitySdkVersion,
                            unityVersion: setupOptions.unityVersion
                        )
                    );
                    LanguageManager.Instance.Setup();
                    GamerManager.Instance.Setup(setupOptions.gameId);
                    AnnouncementManager.Instance.Setup(setupOptions.gameId, configuration.Distro);
                    ComplainManager.Instance.Setup(setupOptions.gameId);
                    RedeemGiftCodeManager.Instance.Setup();
                    // The setup callback fires before the status becomes InitSuccess and before
                    // queued calls drain. Calls it makes go through ProcessAction while the status
                    // is still Initializing.
                    setupFinishedAction(ComboResult.CreateSuccess());
                    initStatus = InitStatus.InitSuccess;
                    // Queued calls run in the order they were made, now that the managers they use
                    // are set up.
                    methodQueue.ExecuteAll();
                },
                (InternalError e) =>
                {
                    Log.I($"Get parameters failed, error = {e}");
                    // Every waiting caller is failed through its fallback, and the matching API
                    // actions are dropped so they never run.
                    callbackQueue.ExecuteAll();
                    methodQueue.RemoveAll();
                    setupFinishedAction(ComboResult.CreateFail(e));
                    ErrorTrackingManager.Instance.CaptureException(e);
                    initStatus = InitStatus.InitFailure;
                }
            );
        }

        // 登录
        public void Login(
            Action<ComboResult<UserModel>> action
        )
        {
            Log.I($"Login() Called");
            // The API call only runs after initialisation succeeds. The IdP result is passed
            // through unchanged.
            Action apiAction = () =>
            {
                IdPManager.Instance.Login(
                    (ComboResult<UserModel> result) =>
                    {
                        action(result);
                    }
                );
            };
            // Runs in place of the API call if initialisation does not succeed, reporting why the
            // configuration is unusable.
            Action callbackAction = () =>
            {
                action(ComboResult<UserModel>.CreateFail(GetConfigurationError()));
            };
            ProcessAction(apiAction, callbackAction);
        }

        // 登出
        public void Logout(
            Action<ComboResult<UserModel>> action
        )
        {
            Log.I($"Logout() Called");
            Action apiAction = () =>
            {
                IdPManager.Instance.Logout(
                    (ComboResult<UserModel> result) =>
                    {
                        action(result);
                    }
                );
            };
            Action callbackAction = () =>
            {
                action(ComboResult<UserModel>.CreateFail(GetConfigurationError()));
            };
            ProcessAction(apiAction, callbackAction);
        }

        // 登录状态失效踢账号
        public void KickOut(
            Action<ComboResult<bool>> action
        )
        {
            Log.I($"KickOut() Called");
            Action apiAction = () =>
            {
                IdPManager.Instance.KickOut(
                    (ComboResult<bool> result) =>
                    {
                        action(result);
                    }
                );
            };
            Action callbackAction = () =>
            {
                action(ComboResult<bool>.CreateFail(GetConfigurationError()));
            };
            ProcessAction(apiAction, callbackAction);
        }

        // 获取登录用户信息
        public UserModel GetLoginInfo() => IdPManager.Instance.GetUser();

        // get distro
        public string GetDistro() => Configuration.Instance.Distro;

        // 购买
        public void Purchase(string orderToken, Action<ComboResult<ComboSDKPaymentResult>> action)
        {
            Log.I($"Purchase() Called");
            Action apiAction = () =>
            {
                StoreManager.Instance.Purchase(
                    orderToken,
                    (ComboResult<ComboSDKPaymentResult> result) =>
                    {
                        // HandleResult rebuilds the result as success with the same data or
                        // failure with the same error.
                        HandleResult(result, action);
                    }
                );
            };
            Action callbackAction = () =>
            {
                action(ComboResult<ComboSDKPaymentResult>.CreateFail(GetConfigurationError()));
            };
            ProcessAction(apiAction, callbackAction);
        }

        // 获取参数
        public Dictionary<string, string> GetParameters() => GlobalParameters.Instance.GetParameters();

        // 是否支持功能
        public bool IsFeatureAvailable(Feature feature)
        {
            // Update and quit always report false. Product quantity is decided by the store, and
            // the two IdP features are decided by the identity provider. Any other feature is
            // false.
            switch (feature)
            {
                case Feature.UPDATE_GAME:
                    {
                        return false;
                    }
                case Feature.QUIT:
                    {
                        return false;
                    }
                case Feature.PRODUCT_QUANTITY:
                    {
                        return StoreManager.Instance.IsAvailableProductQuantity();
                    }
                case Feature.GALNONOR:
                    {
                        return IdPManager.Instance.IsFeatureAvailable(feature);
                    }
                case Feature.CONTACT_SUPPORT:
                    {
                        return IdPManager.Instance.IsFeatureAvailable(feature);
                    }
                default:
                    {
                        return false;
                    }
            }
        }

        // 获取最新下载链接
        public void GetDownloadUrl(Action<ComboResult<ComboSDKDownloadUrlResult>> action)
        {
            Log.I($"GetDownloadUrl() Called");
            Action apiAction = () =>
            {
                // Converts the client's string response into a download URL result, or passes its
                // error on.
                ComboClient.GetDownloadUrl(
                    (ComboResponse<string> result) =>
                    {
                        if (result.IsSuccess)
                        {
                            var urlResult = new ComboSDKDownloadUrlResult
                            {
                                downloadUrl = result.Data
                            };
                            action(ComboResult<ComboSDKDownloadUrlResult>.CreateSuccess(urlResult));
                        }
                        else
                        {
                            action(ComboResult<ComboSDKDownloadUrlResult>.CreateFail(result.Error));
                        }
                    }
                );
            };
            Action callbackAction = () =>
            {
                action(ComboResult<ComboSDKDownloadUrlResult>.CreateFail(GetConfigurationError()));
            };
            ProcessAction(apiAction, callbackAction);
        }

        // 获取用户的语言设置
        public LanguagePreference GetLanguagePreference() => LanguageManager.Instance.GetLanguagePreference();

        // 设置用户的语言设置
        public void SetLanguagePreference(LanguagePreference language) => LanguageManager.Instance.SetLanguagePreference(language);

        // 获取当前的语言Code
        public string GetLanguageCode() => I18n.GetLanguageCode();

        // 处理Result
        private void HandleResult<T>(ComboResult<T> result, Action<ComboResult<T>> action)
        {
            if (result.IsSuccess)
            {
                action(ComboResult<T>.CreateSuccess(result.Data));
            }
            else
            {
                action(ComboResult<T>.CreateFail(result.Error));
            }
        }


        // 处理Action
        private void ProcessAction(Action apiAction, Action callbackAction)
        {
            if (initStatus == InitStatus.InitSuccess)
            {
                apiAction();
                return;
            }
            Log.I($"Init not completed, enqueuing action, init status = {initStatus}");
            methodQueue.Enqueue(apiAction);
            callbackQueue.Enqueue(callbackAction);
            if (initStatus != InitStatus.Initializing)
            {
                GetParametersAction();
            }
        }

        // 获取配置文件异常
        private InternalError GetConfigurationError()
        {
            // Chooses the error kind from what the configuration loader recorded: nothing recorded
            // gives INIT_FAILED, a missing file gives CONFIGURATION_FILE_NOT_EXIST, and any other
            // exception gives LOAD_CONFIGURATION_FILE_ERROR.
            var exception = Configuration.GetLastException();
            if (exception == null)
            {
                return new InternalError(
                        new InitializedError(
                            InitializedErrorType.INIT_FAILED,
                            true
                        )
                    );
            }
            // The comparison is on the exact type, so a subclass of FileNotFoundException would be
            // classed as a load error.
            if (exception.GetType() == typeof(System.IO.FileNotFoundException))
            {
                return new InternalError(
                        new InitializedError(
                            InitializedErrorType.CONFIGURATION_FILE_NOT_EXIST,
                            true,
                            exception
                        )
                    );
            }
            return new InternalError(
                        new InitializedError(
                            InitializedErrorType.LOAD_CONFIGURATION_FILE_ERROR,
                            true,
                            exception
                        )
                    );
        }

        // 支持联系客服入口
        public void ContactSupport()
        {
            // Opens the support URL from the fetched parameters, bypassing the initialisation
            // queue.
            UIController.Instance.ShowWebView(
                GlobalParameters.Instance.GalnoNorSupportUrl,
                true
            );
        }

        // 游戏内部Url
        public void OpenGameUrl(GameUrl gameUrl)
        {
            // Maps each GameUrl value to its URL from the fetched parameters. For a value that is
            // not mapped, TryGetValue leaves url null and that null is passed to ShowWebView.
            var urlDict = new Dictionary<GameUrl, string>();
            urlDict.Add(GameUrl.USER_AGREEMENT, GlobalParameters.Instance.GameUrlUserAgreement);
            urlDict.Add(GameUrl.PRIVACY_POLICY, GlobalParameters.Instance.GameUrlPrivacyPolicy);
            urlDict.Add(GameUrl.PRIVACY_CHILDREN, GlobalParameters.Instance.GameUrlPrivacyChildren);
            urlDict.Add(GameUrl.THIRD_PARTY, GlobalParameters.Instance.GameUrlThirdParty);
            urlDict.Add(GameUrl.FANGCHENMI, GlobalParameters.Instance.GameUrlFangchenmi);
            urlDict.TryGetValue(gameUrl, out var url);
            UIController.Instance.ShowWebView(url, true);
        }

        // 打开短链公告
        public void OpenShortLink(string shortLink, Dictionary<string, string> gameData, Action<ComboResult<OpenShortLinkResult>> action)
        {
            Log.I($"OpenShortLink() Called");
            Action apiAction = () =>
            {
                GamerManager.Instance.OpenShortLink(
                    shortLink,
                    gameData,
                    (ComboResult<OpenShortLinkResult> result) =>
                    {
                        HandleResult(result, action);
                    }
                );
            };
            Action callbackAction = () =>
            {
                action(ComboResult<OpenShortLinkResult>.CreateFail(GetConfigurationError()));
            };
            ProcessAction(apiAction, callbackAction);
        }

        // 检查公告
        public void CheckAnnouncements(ComboSDKCheckAnnouncementsOptions opts, Action<ComboResult<ComboSDKCheckAnnouncementsResult>> action)
        {
            Log.I($"CheckAnnouncements() Called");
            Action apiAction = () =>
            {
                // The manager's result is reported through HandleResult, so a success carries only
                // the new-announcements flag.
                AnnouncementManager.Instance.CheckAnnouncements(
                    opts,
                    (ComboResult<ComboSDKCheckAnnouncementsResult> result) =>
                    {
                        HandleResult(result, action);
                    }
                );
            };
            Action callbackAction = () =>
            {
                action(ComboResult<ComboSDKCheckAnnouncementsResult>.CreateFail(GetConfigurationError()));
            };
            ProcessAction(apiAction, callbackAction);
        }

        // 打开公告
        public void OpenAnnouncements(ComboSDKOpenAnnouncementsOptions opts, Action<ComboResult<ComboSDKOpenAnnouncementsResult>> action)
        {
            Log.I($"OpenAnnouncements() Called");
            Action apiAction = () =>
            {
                // Success here means the web view loaded, and that arrives later through
                // AnnouncementManager's event handler.
                AnnouncementManager.Instance.OpenAnnouncements(
                    opts,
                    (ComboResult<ComboSDKOpenAnnouncementsResult> result) =>
                    {
                        HandleResult(result, action);
                    }
                );
            };
            Action callbackAction = () =>
            {
                action(ComboResult<ComboSDKOpenAnnouncementsResult>.CreateFail(GetConfigurationError()));
            };
            ProcessAction(apiAction, callbackAction);
        }

        // 客诉
        public void Complain(ComplainOptions opts, Action<ComboResult<ComplainResult>> action)
        {
            Log.I($"Complain() Called");
            Action apiAction = () =>
            {
                ComplainManager.Instance.Complain(
                    opts,
                    (ComboResult<ComplainResult> result) =>
                    {
                        HandleResult(result, action);
                    }
                );
            };
            Action callbackAction = () =>
            {
                action(ComboResult<ComplainResult>.CreateFail(GetConfigurationError()));
            };
            ProcessAction(apiAction, callbackAction);
        }

        // 激活兑换码
        public void RedeemGiftCode(RedeemGiftCodeOptions opts, Action<ComboResult<RedeemGiftCodeResult>> action)
        {
            Log.I($"RedeemGiftCode() Called");
            Action apiAction = () =>
            {
                RedeemGiftCodeManager.Instance.RedeemGiftCode(
                    opts,
                    (ComboResult<RedeemGiftCodeResult> result) =>
                    {
                        HandleResult(result, action);
                    }
                );
            };
            Action callbackAction = () =>
            {
                action(ComboResult<RedeemGiftCodeResult>.CreateFail(GetConfigurationError()));
            };
            ProcessAction(apiAction, callbackAction);
        }
    }
}
