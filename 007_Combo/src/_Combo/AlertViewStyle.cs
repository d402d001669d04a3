namespace _Combo
{
    /// <summary>
    /// Button layout of an alert: confirm only, or confirm and cancel.
    /// </summary>
    public enum AlertViewStyle
    {
        OK,
        OK_CANCEL
    }
}
