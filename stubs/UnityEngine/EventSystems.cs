// Unity engine stand-in: UnityEngine.EventSystems (EventSystem, input module, pointer events).
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject { get; private set; }

        protected void Awake()
        {
            if (current == null) current = this;
        }

        protected void OnDestroy()
        {
            if (current == this) current = null;
        }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }

    public abstract class BaseInputModule : UIBehaviour
    {
    }

    /// <summary>
    /// Nothing reads input or calls IPointerClickHandler here, while Unity's input module
    /// dispatches pointer events each frame.
    /// </summary>
    public class StandaloneInputModule : BaseInputModule
    {
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }

        public Camera pressEventCamera { get; set; }
    }
}
