/*
 * Empty payload for RedeemGiftCode callbacks. Success carries no data.
 */
using System;

namespace Combo
{
    [Serializable]
    public class RedeemGiftCodeResult : Serializable
    {
    }
}
