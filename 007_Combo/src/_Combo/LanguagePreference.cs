/*
 * Language choice that ComboSDKWindows gets and sets; FollowSystem is 0 and so is the default.
 */
namespace _Combo
{
    public enum LanguagePreference
    {
        FollowSystem = 0,
        ChineseSimplified = 1,
        English = 2
    }
}
