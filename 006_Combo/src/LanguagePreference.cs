namespace Combo
{
    /// <summary>
    /// Same values as the desktop library's LanguagePreference, so one casts to the other.
    /// </summary>
    public enum LanguagePreference
    {
        FollowSystem = 0,
        ChineseSimplified = 1,
        English = 2
    }
}
