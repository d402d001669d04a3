namespace Valtetix.ComboSDK.Windows.Store.View
{
    /// <summary>
    /// Which sub view of the pay window a GoToViewCommand shows.
    /// </summary>
    public enum PayViewType
    {
        PAY_FORM,
        PAY_SANDBOX,
        PAY_SUCCESS,
    }
}
