/*
 * Empty result for a successful short-link open; it is marked serializable and carries no fields.
 */
using _Combo;
using _Core;
namespace Valtetix.ComboSDK.Windows
{
    [System.Serializable]
    public class OpenShortLinkResult : Serializable { }
}
