/// <summary>
/// Three web view landing pages with explicit values from 0 to 2.
/// </summary>
public enum WebViewLandingPage
{
    ManageAccount = 0,
    ChangePassword = 1,
    DeleteAccount = 2,
}
