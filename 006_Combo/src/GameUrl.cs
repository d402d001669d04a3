namespace Combo
{
    /// <summary>
    /// Same order as the desktop library's GameUrl, so one casts to the other.
    /// </summary>
    public enum GameUrl
    {
        USER_AGREEMENT,
        PRIVACY_POLICY,
        PRIVACY_CHILDREN,
        THIRD_PARTY,
        FANGCHENMI
    }
}
