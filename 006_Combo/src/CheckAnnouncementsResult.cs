/*
 * Payload for CheckAnnouncements callbacks, holding one boolean, newAnnouncementsAvailable.
 */
using System;

namespace Combo
{
    [Serializable]
    public class CheckAnnouncementsResult : Serializable
    {
        public bool newAnnouncementsAvailable;
    }
}
