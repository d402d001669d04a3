/*
 * Contract for a mediator that holds a settable view object and gets register and remove hooks.
 */
namespace Valtetix.ComboSDK.Windows.Account
{
    public interface IMediator
    {
        object ViewComponent
        {
            get;
            set;
        }

        void OnRegister();
        void OnRemove();
    }
}
