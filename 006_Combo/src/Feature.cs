namespace Combo
{
    /// <summary>
    /// Same values as the desktop library's Feature, so one casts to the other.
    /// </summary>
    public enum Feature
    {
        UPDATE_GAME = 0,
        QUIT = 1,
        PRODUCT_QUANTITY = 2,
        GALNONOR = 3,
        CONTACT_SUPPORT = 4,
    }
}
