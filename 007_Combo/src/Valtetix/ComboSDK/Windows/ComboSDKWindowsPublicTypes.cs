/*
 * Declares the public option, result and error types that the Windows SDK exchanges with the game.
 * Results are wrapped in ComboSDKResult<T>, which holds either a value or a ComboSDKError. Setup
 * options are turned into the internal SetupOptions before they reach Combo.
 */
using System.Collections.Generic;
using _Combo;
namespace Valtetix.ComboSDK.Windows
{
    public class ComboSDKPaymentOptions
    {
        public string orderToken;
    }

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
        /// Starts as false, so a result that is never filled in reports no new announcements.
        /// </summary>
        public bool NewAnnouncementsAvailable = false;
    }

    public class ComboSDKOpenAnnouncementsResult { }

    public class ComboSDKCheckAnnouncementsOptions
    {
        public string Profile { get; set; }
        /// <summary>
        /// Defaults to 0 when the game does not set a level.
        /// </summary>
        public int Level { get; set; } = 0;
    }

    public class ComplainResult { }

    public class RedeemGiftCodeOptions
    {
        public string GitfCode { get; set; }
        public int ServerId { get; set; }
        public string RoleId { get; set; }
        public string RoleName { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }

    public class RedeemGiftCodeResult { }

    public class ComboSDKSetupOptions
    {
        public string gameId;
        public string publishableKey;
        public string endpoint;
        /// <summary>
        /// Starts as an empty dictionary, but Extra also copes with it being set to null.
        /// </summary>
        public Dictionary<string, object> extra = new Dictionary<string, object>();

        /// <summary>
        /// The Unity layer writes its versions into extra as "combo_sdk_unity_version" and
        /// "unity_version".
        /// </summary>
        public SetupOptions ToSetupOptions()
        {
            return new SetupOptions
            {
                gameId = gameId,
                publishableKey = publishableKey,
                endpoint = endpoint,
                unitySdkVersion = Extra("combo_sdk_unity_version"),
                unityVersion = Extra("unity_version")
            };
        }

        private string Extra(string key)
        {
            // Returns null when extra is null, the key is missing or the stored value is null;
            // otherwise it returns ToString() of the value, so an int 5 stored as "unity_version"
            // becomes "5".
            return extra != null && extra.TryGetValue(key, out var value) ? value?.ToString() : null;
        }
    }

    /// <summary>
    /// Outcome handed to the game: a value on success, a ComboSDKError on failure.
    /// </summary>
    public class ComboSDKResult<T>
    {
        public T value;
        /// <summary>
        /// Private, so callers read it only through GetError; Success leaves it null.
        /// </summary>
        private ComboSDKError error;

        public static ComboSDKResult<T> Success(T value)
        {
            return new ComboSDKResult<T> { value = value };
        }

        public static ComboSDKResult<T> Failure(ComboSDKError error)
        {
            return new ComboSDKResult<T> { error = error };
        }

        public bool IsSuccess()
        {
            // Success is decided only by error being null, not by value, so Success(null) still
            // counts as success.
            return error == null;
        }

        public T Get()
        {
            // On a failure this returns default(T), for example null for class results.
            return value;
        }

        public ComboSDKError GetError()
        {
            return error;
        }
    }

    public class ComboSDKError
    {
        /// <summary>
        /// One of the ComboSDKErrorType codes.
        /// </summary>
        public string Error { get; private set; }
        public string Message { get; private set; }
        public string DetailMessage { get; private set; }

        /// <summary>
        /// Error is the code that Convert derives from error.Cause, while Message and DetailMessage
        /// are copied unchanged from the internal error.
        /// </summary>
        public static ComboSDKError Create(InternalError error)
        {
            return new ComboSDKError
            {
                Error = ComboSDKErrorType.Convert(error.Cause),
                Message = error.Message,
                DetailMessage = error.DetailMessage
            };
        }
    }

    public class ComboSDKOpenAnnouncementsOptions
    {
        public string Profile { get; set; }
        public int Level { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class ComplainOptions
    {
        public string TargetType { get; set; }
        public string TargetId { get; set; }
        public string TargetName { get; set; }
        public string Category { get; set; }
        public string ServerId { get; set; }
        public string RoleId { get; set; }
        public string RoleName { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
