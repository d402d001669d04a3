/*
 * Options for PromoPseudoPurchase, holding one integer Amount. Native ignores them.
 */
using System;

namespace Combo
{
    public class PromoPseudoPurchaseOptions : Serializable
    {
        public int Amount { get; set; }
    }
}
