/*
 * Payload for Logout callbacks, holding the comboId string.
 */
using System;

namespace Combo
{
    [Serializable]
    public class LogoutResult : Serializable
    {
        public string comboId;
    }
}
