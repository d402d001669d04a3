namespace Combo
{
    /// <summary>
    /// Ad display status; Windows has no ads.
    /// </summary>
    public enum ShowAdStatus
    {
    }
}
