/*
 * Pages that OpenGameUrl can open; the values are implicit, 0 through 4.
 */
namespace _Combo
{
    public enum GameUrl
    {
        USER_AGREEMENT,
        PRIVACY_POLICY,
        PRIVACY_CHILDREN,
        THIRD_PARTY,
        FANGCHENMI
    }
}
