/*
 * Payload for ShowAd callbacks: a ShowAdStatus plus a token string.
 */
using System;

namespace Combo
{
    [Serializable]
    public class ShowAdResult : Serializable
    {
        public ShowAdStatus status;
        public string token;
    }
}
