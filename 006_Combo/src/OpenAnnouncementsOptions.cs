namespace Combo
{
    /// <summary>
    /// Options for opening announcements: the profile and level to show them for, and the view size.
    /// </summary>
    public class OpenAnnouncementsOptions : Serializable
    {
        public string Profile { get; set; }
        public int Level { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
