using UnityEngine;
using _Combo;

/// <summary>
/// Inherits IsFeatureAvailable from IFeature, so a store also answers feature queries.
/// </summary>
public interface IStore: IFeature
{
    /// <summary>
    /// 设置商店
    /// </summary>
    void Setup(StoreParameters storeParameters);

    /// <summary>
    /// 购买
    /// </summary>
    void Purchase(string orderToken, Order order, PurchaseOptions purchaseOptions);

    /// <summary>
    /// 获取商店代币
    /// </summary>
    string GetStore();
}
