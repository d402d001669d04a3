/*
 * SDK capabilities checked through IsFeatureAvailable, with explicit values 0 to 6.
 */
namespace _Combo
{
    public enum Feature
    {
        UPDATE_GAME = 0,
        QUIT = 1,
        PRODUCT_QUANTITY = 2,
        GALNONOR = 3,
        CONTACT_SUPPORT = 4,
        LINK_IDENTITY = 5,
        PURCHASE = 6,
    }
}
