/*
 * Declares the purchase events; success carries the orderId, and failure carries the
 * InternalError.
 */
using _Core;

namespace _Combo.Events
{
    public class PurchaseSuccessEvent : Event<PurchaseSuccessEvent>
    {
        public string orderId;
    }

    public class PurchaseCancelEvent : Event<PurchaseCancelEvent> { }

    public class PurchaseFailedEvent : Event<PurchaseFailedEvent>
    {
        public InternalError error;
    }
}
