using _Combo;

/// <summary>
/// SDK 支持的功能
/// </summary>
public interface IFeature
{
    /// <summary>
    /// 功能是否被支持
    /// </summary>
    /// <param name="feature">功能类型，必填</param>
    bool IsFeatureAvailable(Feature feature);
}
