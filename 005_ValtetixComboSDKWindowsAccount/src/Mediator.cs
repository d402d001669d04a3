/*
 * Base mediator that holds the view component it was built for and provides empty, overridable
 * hooks for registration and removal.
 */
namespace Valtetix.ComboSDK.Windows.Account
{
    public class Mediator : IMediator
    {
        protected object m_viewComponent;


        public Mediator(object viewComponent = null)
        {
            this.ViewComponent = viewComponent;
        }
        

        public virtual void OnRegister()
        {
        }

        public virtual void OnRemove()
        {
        }


        public virtual object ViewComponent
        {
            get { return m_viewComponent; }
            set { m_viewComponent = value; }
        }
    }
}
