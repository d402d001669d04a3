/*
 * Two language codes, CN and EN, with implicit values 0 and 1.
 */
namespace _Combo
{
    public enum LanguageCode
    {
        CN,
        EN
    }
}
