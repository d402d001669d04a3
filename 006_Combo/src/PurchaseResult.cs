/*
 * Payload for Purchase callbacks, holding the orderId string.
 */
using System;

namespace Combo
{
    [Serializable]
    public class PurchaseResult : Serializable
    {
        public string orderId;
    }
}
