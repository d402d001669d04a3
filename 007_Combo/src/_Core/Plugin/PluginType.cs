/*
 * Plugin categories Login and Payment, with implicit values 0 and 1.
 */
namespace _Core.Plugin
{
    public enum PluginType
    {
        Login,
        Payment
    }
}
