using UnityEngine;
using _Combo;

/// <summary>
/// SDK 注册 IP 执行的基本操作
/// </summary>
public interface IdP: IFeature
{
    /// <summary>
    /// 设置 IdP，首个使用 SDK 的账号体系
    /// </summary>
    void Setup(SetupOptions opts);

    /// <summary>
    /// 登录
    /// </summary>
    void Login();

    /// <summary>
    /// 退出登录
    /// </summary>
    void Logout();

    /// <summary>
    /// 登录成功或取消后的回调
    /// </summary>
    /// <param name="isSuccess">是否登录成功</param>
    void OnSignIn(bool isSuccess);

    /// <summary>
    /// 关联账号
    /// </summary>
    void LinkIdentity(Credential credential);
}
