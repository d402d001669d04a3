/*
 * Empty options that ComboSDK.UpdateGame creates fresh for every call.
 */
namespace Combo
{
    public class UpdateGameOptions : Serializable
    {
    }
}
