/*
 * Identifies SDK modules by fixed values 0 to 4.
 */
namespace _Combo
{
    public enum Module
    {
        GalnoNor = 0,
        ValtetixStore = 1,
        TapTap = 2,
        Sentry = 3,
        Lenovo = 4,
    }
}
