namespace Combo
{
    /// <summary>
    /// Share targets; Windows offers none.
    /// </summary>
    public enum ShareTarget
    {
    }
}
