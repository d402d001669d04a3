using System;
using System.Collections.Generic;
using Sentry;
using _Combo;

/// <summary>
/// Error-reporting contract. CaptureMessage takes SentryLevel directly, so every implementation
/// depends on the Sentry package. The optional extra and eventScope parameters default to null, so
/// implementations must handle null. Setup should run before the setters and captures.
/// </summary>
public interface IErrorTracking
{
    /// <summary>
    /// 初始化
    /// </summary>
    void Setup();

    /// <summary>
    /// 设置全局标签
    /// </summary>
    /// <param name="tagMap">标签集合</param>
    void SetTags(Dictionary<string, string> tagMap);

    /// <summary>
    /// 设置当前设备上下文信息
    /// </summary>
    /// <param name="id">唯一标识ID</param>
    /// <param name="extra">差异化附加字段</param>
    void SetUser(string id, Dictionary<string, string> extra = null);

    /// <summary>
    /// 设置事件轨迹
    /// </summary>
    /// <param name="breadcrumbs">事件轨迹记录路径</param>
    void SetBreadcrumbs(List<EventBreadcrumb> breadcrumbs);

    /// <summary>
    /// 设置当前设备上下文信息
    /// </summary>
    /// <param name="contextMap">上下文信息</param>
    void SetContexts(Dictionary<string, object> contextMap);

    /// <summary>
    /// 设置当前设备附加上下文信息
    /// </summary>
    /// <param name="extra">差异化附加字段</param>
    void SetExtra(Dictionary<string, string> extra);

    /// <summary>
    /// 当前设备指纹信息
    /// </summary>
    /// <param name="fingerprint">差异化当前设备指纹信息</param>
    void SetFingerprint(List<string> fingerprint);

    /// <summary>
    /// 上报自定义错误信息
    /// </summary>
    /// <param name="message">上报自定义错误信息</param>
    /// <param name="eventLevel">错误信息等级</param>
    /// <param name="eventScope">错误信息上下文信息</param>
    void CaptureMessage(string message, SentryLevel eventLevel, EventScope eventScope = null);

    /// <summary>
    /// 上报自定义错误信息
    /// </summary>
    /// <param name="exception">错误异常</param>
    /// <param name="eventScope">错误信息上下文信息</param>
    void CaptureException(Exception exception, EventScope eventScope = null);
}
