using _Core;

namespace _Combo
{

    /// <summary>
    /// Cause (原因) 是所有错误类型的基类
    /// </summary>
    public abstract class BaseCause : System.Exception
    {
        protected BaseCause() { }

        /// <summary>
        /// 获取 Cause 的本地化文本，用于用户弹框展示，如“参数错误，请重试”
        /// </summary>
        /// <returns>Cause 的本地化文本</returns>
        public abstract string GetMessage();

        /// <summary>
        /// 是否将该 Cause 上报 Sentry
        /// </summary>
        public virtual bool EnableTracking { get; set; }
    }

    /// <summary>
    /// 三方错误
    /// </summary>
    public abstract class ThirdPartyError : BaseCause
    {
        /// <summary>
        /// 默认值为 true
        /// </summary>
        public override bool EnableTracking { get; set; } = true;

        /// <summary>
        /// 获取 Cause，用于追溯真正的原因
        /// e.g.
        ///     1. cause is InternalError => cause is BaseCause -> UnityError | ThirdPartyError ...
        ///     2. cause is InternalError => Exception | ...
        /// </summary>
        /// <returns>导致错误的最本质的原因</returns>
        public abstract System.Exception Cause { get; }

        /// <summary>
        /// 获取当三方模块名称 ，如 Account、Store、Lenovo
        /// </summary>
        /// <returns>
        /// 三方模块名称
        /// </returns>
        public abstract string ModuleName { get; }

        /// <summary>
        /// 获取三方接口返回的状态码
        /// </summary>
        /// <returns>
        /// 三方接口返回的 Code
        /// </returns>
        public abstract int? ThirdPartyCode { get; }

        /// <summary>
        /// 获取三方接口返回的错误信息
        /// </summary>
        /// <returns>
        /// 三方接口返回的 Message
        /// </returns>
        public abstract string ThirdPartyMessage { get; }

        /// <summary>
        /// 额外追踪信息
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> Extra { get; set; }
    }

    /// <summary>
    /// Raised when login or purchase has no registered provider or store for the request.
    /// </summary>
    public class FeatureNotAvailableError : BaseCause
    {
        /// <summary>
        /// 功能名称
        /// </summary>
        public string Feature { get; set; }

        public FeatureNotAvailableError(string feature)
        {
            Feature = feature;
        }

        public override string GetMessage()
        {
            return I18n.T("feature_unavailable_error");
        }

        public override string ToString()
        {
            return $"FeatureNotAvailableError" +
                $"\nfeature = {Feature}";
        }
    }

    /// <summary>
    /// SDK 初始化失败
    /// </summary>
    public class InitializedError : BaseCause
    {
        public InitializedErrorType type;
        public System.Exception Cause { get; set; }

        public InitializedError(InitializedErrorType type, bool enableTracking = true, System.Exception cause = null)
        {
            this.type = type;
            EnableTracking = enableTracking;
            Cause = cause;
        }

        public override string GetMessage()
        {
            // The error type's number is passed as placeholder "0" in the localised message.
            var properties = new System.Collections.Generic.Dictionary<string, object>
            {
                {"0", (int)type}
            };
            return I18n.T("sdk_init_error", properties);
        }

        /// <summary>
        /// The getter always returns false, so initialisation errors are never tracked, even if
        /// enableTracking was true; the setter inherited from BaseCause still stores the value.
        /// </summary>
        public override bool EnableTracking { get => false; }

        public override string ToString()
        {
            var str = $"InitializedError" +
                $"\ntype = {type}";

            if (Cause != null)
            {
                str += $"\ncause = {Cause}";
            }
            return str;
        }
    }
}
