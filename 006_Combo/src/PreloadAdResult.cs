/*
 * Payload for PreloadAd callbacks, holding a placementId string.
 */
using System;

namespace Combo
{
    [Serializable]
    public class PreloadAdResult : Serializable
    {
        public string placementId;
    }
}
