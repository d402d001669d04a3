/*
 * Options for Purchase, holding the orderToken string passed to NativeWindows.
 */
namespace Combo
{
    public class PurchaseOptions : Serializable
    {
        public string orderToken;
    }
}
