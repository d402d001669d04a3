namespace Combo
{
    /// <summary>
    /// Options for the complaint form: what is complained about, by which role, and the view size.
    /// </summary>
    public class ComplainOptions : Serializable
    {
        public string TargetType { get; set; }
        public string TargetId { get; set; }
        public string TargetName { get; set; }
        public string Category { get; set; }
        public string ServerId { get; set; }
        public string RoleId { get; set; }
        public string RoleName { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
