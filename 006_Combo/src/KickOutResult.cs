/*
 * Payload for OnKickOut callbacks, holding a boolean shouldExit.
 */
using System;

namespace Combo
{
    [Serializable]
    public class KickOutResult : Serializable
    {
        public bool shouldExit;
    }
}
