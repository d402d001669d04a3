/*
 * Bridges the native Lenovo game SDK (LGGameSDK) for login and payment, with JSON request and
 * result types. Init registers two static callbacks with the native SDK. Login and Purchase pass
 * JSON to the SDK and act on its immediate return codes. The callbacks later receive result JSON,
 * deserialize it and raise login or purchase events on the main thread through TempDispatcher.
 * State sits in static fields: the last login result, the last login and pay return codes, and the
 * order being paid, which the pay callback reads.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Valtetix.ComboSDK.Windows;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Scripting;
using AOT;

namespace _Core
{

    /// <summary>
    /// Serialized with Unity's JsonUtility in Login, which writes the public field names as JSON
    /// keys; the values come from GlobalParameters.
    /// </summary>
    [Preserve]
    public class LenovoLoginRequest : Serializable
    {
        public string appid;
        public string cpid;
        public string bizid;
        public string key;
    }

    [Preserve]
    public class Data : Serializable
    {
        /// <summary>
        /// JsonProperty names match the keys Newtonsoft reads from the login callback's data
        /// object; result holds a boolean as text.
        /// </summary>
        [JsonProperty("result")]
        public string result;
        [JsonProperty("tgt")]
        public string tgt;
        [JsonProperty("token")]
        public string token;
    }

    [Preserve]
    public class LenovoLoginResult : Serializable
    {
        /// <summary>
        /// age is kept as text and parsed to an int in InitCallback; reason is compared against a
        /// fixed text to detect a closed login window.
        /// </summary>
        [JsonProperty("age")]
        public string age;
        [JsonProperty("data")]
        public Data data;
        [JsonProperty("reason")]
        public string reason;
        [JsonProperty("retcode")]
        public string retcode;
    }

    [Preserve]
    public class LenovoPurchaseRequest : Serializable
    {
        /// <summary>
        /// Serialized with JsonUtility in Purchase and passed to the native pay call; totalFee
        /// comes from the order amount divided by 100.
        /// </summary>
        public string notifyUrl;
        public string outTradeNo;
        public int totalFee;
        public string subject;
        public string extraCommonParam;
        public string server;
        public string role;
    }

    [Preserve]
    public class LenovoPurchaseResult : Serializable
    {
        /// <summary>
        /// Maps the callback's PayCompleted key, which decides between the purchase success and
        /// failure events.
        /// </summary>
        [JsonProperty("PayCompleted")]
        public bool payCompleted;
    }
}

namespace Valtetix.ComboSDK.Windows.Lenovo
{

    [Preserve]
    public class LenovoManager : _Core.Singleton<LenovoManager>
    {
        /// <summary>
        /// All state is static, so it is shared by the Singleton instance and the one created by
        /// GetInstance.
        /// </summary>
        private static LenovoManager _instance;
        private static _Core.LenovoLoginResult lenovoLoginResult;

        private static int loginResult;
        private static int payResult;

        /// <summary>
        /// Set by Purchase before the native call, because SetPayCallback reads its orderId when
        /// raising events.
        /// </summary>
        private static _Combo.Order orderInfo;

        private LenovoManager()
        {
        }

        public static LenovoManager GetInstance()
        {
            _instance ??= new LenovoManager();
            return _instance;
        }

        /// <summary>
        /// Registers the static callbacks, then initializes the dispatcher they use to reach the
        /// main thread.
        /// </summary>
        public void Init()
        {
            _Core.LGGameSDK.LGSDKInit(InitCallback);
            _Core.LGGameSDK.LGSDKSetPayCallback(SetPayCallback);
            _Combo.TempDispatcher.Initialize();
        }

        public delegate bool InitCallbackDelegate(IntPtr in_param);

        /// <summary>
        /// MonoPInvokeCallback lets this static method be called from native code under AOT. The
        /// native SDK passes an ANSI JSON string that is deserialized before dispatching.
        /// </summary>
        [MonoPInvokeCallback(typeof(InitCallbackDelegate))]
        public static bool InitCallback(IntPtr in_param)
        {
            string result = Marshal.PtrToStringAnsi(in_param);

            lenovoLoginResult = JsonConvert.DeserializeObject<_Core.LenovoLoginResult>(result);

            _Combo.TempDispatcher.RunOnMainThread(() =>
            {
                // Success needs data.result to parse as true; null or non-boolean text takes the
                // failure branch. An age of "18" gives age 18 and isAuthened true, while text that
                // fails to parse leaves 0 and false.
                if (bool.TryParse(lenovoLoginResult.data.result, out var flag) && flag)
                {
                    int.TryParse(lenovoLoginResult.age, out int authen);
                    var lenovoCredential = new _Combo.LenovoCredential
                    {
                        st = lenovoLoginResult.data.token,
                        isAuthened = authen > 0,
                        age = authen,
                    };

                    _Core.Event<_Combo.Events.LoginSuccessEvent>.Invoke(new _Combo.Events.LoginSuccessEvent { credential = lenovoCredential });
                }
                else
                {
                    // Only this exact reason text becomes a cancel event. Any other reason is
                    // passed as the third-party message of an UNKNOWN_ERROR login failure.
                    if (lenovoLoginResult.reason == "loginwindow is closed by user!!")
                    {
                        _Core.Event<_Combo.Events.LoginCancelEvent>.Invoke();
                    }
                    else
                    {
                        var e = new _Combo.LoginError(
                        moduleName: "lenovo_pc",
                        errorType: _Combo.LoginErrorType.UNKNOWN_ERROR,
                        thirdPartyMessage: lenovoLoginResult.reason
                    );
                        _Core.Event<_Combo.Events.LoginFailedEvent>.Invoke(new _Combo.Events.LoginFailedEvent
                        {
                            error = new _Combo.InternalError(e)

                        });
                    }

                }

            });
 
            // Always returns true to the native caller; the events themselves fire later on the
            // main thread.
            return true;
        }

        public delegate bool SetPayCallbackDelegate(IntPtr in_param);

        [MonoPInvokeCallback(typeof(SetPayCallbackDelegate))]
        public static bool SetPayCallback(IntPtr in_param)
        {
            string result = Marshal.PtrToStringAnsi(in_param);
            _Core.LenovoPurchaseResult lenovoPayResult = JsonConvert.DeserializeObject<_Core.LenovoPurchaseResult>(result);
            // Events are raised only if the last LGSDKPay call returned RESULT_CODE0_SUCESS_PAY.
            // Otherwise the callback returns true without raising anything.
            if (payResult == (int)LenovoPurchaseResultCode.RESULT_CODE0_SUCESS_PAY)
            {
                _Combo.TempDispatcher.RunOnMainThread(() =>
                {
                    if (lenovoPayResult.payCompleted)
                    {
                        _Core.Event<_Combo.Events.PurchaseSuccessEvent>.Invoke(new _Combo.Events.PurchaseSuccessEvent { orderId = orderInfo.orderId });
                    }
                    else
                    {
                        var e = new _Combo.StoreError(
                        order: orderInfo,
                        moduleName: "lenovo_pc",
                        thirdPartyMessage: ""
                    );
                        _Core.Event<_Combo.Events.PurchaseFailedEvent>.Invoke(new _Combo.Events.PurchaseFailedEvent
                        {
                            error = new _Combo.InternalError(e)
                        });
                    }
                });
            }
            return true;
        }

        public void Login()
        {
            // The return code is stored and handled at once. RESULT_CODE10_LOGIN_BREAK raises a
            // failure with the localized sdk_init_error text, its argument "0" set to that code.
            // RESULT_CODE30_ARGUMENTSERROR raises a failure caused by InvalidArgumentsError. Codes
            // 0, 20 and any others raise nothing here.
            loginResult = _Core.LGGameSDK.LGSDKLogin(JsonUtility.ToJson(new _Core.LenovoLoginRequest
            {
                appid = _Core.Singleton<_Combo.GlobalParameters>.Instance.LenovoPcAppId,
                cpid = _Core.Singleton<_Combo.GlobalParameters>.Instance.LenovoPcCpId,
                bizid = _Core.Singleton<_Combo.GlobalParameters>.Instance.LenovoPcBizId,
                key = _Core.Singleton<_Combo.GlobalParameters>.Instance.LenovoPcKey
            }));

            switch (loginResult)
            {
                case (int)LenovoLoginResultCode.RESULT_CODE10_LOGIN_BREAK:
                    var exc = new _Combo.LoginError(
                        moduleName: "lenovo_pc",
                        errorType: _Combo.LoginErrorType.UNKNOWN_ERROR,
                        thirdPartyCode: (int)LenovoLoginResultCode.RESULT_CODE10_LOGIN_BREAK,
                        thirdPartyMessage: "",
                        cause: null
                    );
                    var args = new Dictionary<string, object>() {
                { "0", (int)LenovoLoginResultCode.RESULT_CODE10_LOGIN_BREAK }
            };
                    _Core.Event<_Combo.Events.LoginFailedEvent>.Invoke(new _Combo.Events.LoginFailedEvent
                    {
                        error = new _Combo.InternalError(_Core.I18n.T("sdk_init_error", args), exc)
                    });
                    break;
                case (int)LenovoLoginResultCode.RESULT_CODE30_ARGUMENTSERROR:
                    var argumentError = new _Combo.InvalidArgumentsError("login arguments");
                    var loginError = new _Combo.LoginError(
                        moduleName: "lenovo_pc",
                        errorType: _Combo.LoginErrorType.UNKNOWN_ERROR,
                        thirdPartyCode: (int)LenovoLoginResultCode.RESULT_CODE30_ARGUMENTSERROR,
                        thirdPartyMessage: "",
                        cause: argumentError
                    );
                    _Core.Event<_Combo.Events.LoginFailedEvent>.Invoke(new _Combo.Events.LoginFailedEvent
                    {
                        error = new _Combo.InternalError(loginError)

                    });
                    break;
                case (int)LenovoLoginResultCode.RESULT_CODE0_SUCCESS:
                case (int)LenovoLoginResultCode.RESULT_CODE20_LOGIN_CALLBACK:
                    break;
            }
        }

        public void Logout()
        {
            // Only clears the cached login result; the native SDK is not called.
            lenovoLoginResult = null;
        }

        public void Purchase(_Combo.Order order, _Core.LenovoPurchaseRequest lenovoPurchaseRequest)
        {
            
            string param = JsonUtility.ToJson(lenovoPurchaseRequest);
            orderInfo = order;
            // Only RESULT_CODE30_ARGUMENTSERROR raises a failure here. Other codes leave the
            // outcome to SetPayCallback, which checks payResult.
            payResult = _Core.LGGameSDK.LGSDKPay(param);

            switch (payResult)
            {
                case (int)LenovoPurchaseResultCode.RESULT_CODE30_ARGUMENTSERROR:
                    var argumentError = new _Combo.InvalidArgumentsError("login arguments");
                    var purchaseError = new _Combo.StoreError(
                        order: order,
                        moduleName: "lenovo_pc",
                        thirdPartyCode: (int)LenovoPurchaseResultCode.RESULT_CODE30_ARGUMENTSERROR,
                        thirdPartyMessage: "",
                        cause: argumentError
                    );
                    _Core.Event<_Combo.Events.PurchaseFailedEvent>.Invoke(new _Combo.Events.PurchaseFailedEvent
                    {
                        error = new _Combo.InternalError(purchaseError)
                    });
                    break;
            }
        }
    }
}
