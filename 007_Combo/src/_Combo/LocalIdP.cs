namespace _Combo
{
    /// <summary>
    /// Valtetix is 0, so it is also the enum's default value.
    /// </summary>
    public enum LocalIdP
    {
        Valtetix = 0,
        TapTap = 1,
        Lenovo = 2,
    }
}
