/*
 * Options for CheckAnnouncements: a string Profile and an integer Level.
 */
using System;

namespace Combo
{
    public class CheckAnnouncementsOptions : Serializable
    {
        public string Profile { get; set; }
        public int Level { get; set; }
    }
}
