/*
 * Empty payload for Share callbacks. Success carries no data.
 */
using System;

namespace Combo
{
    [Serializable]
    public class ShareResult : Serializable
    {
    }
}
