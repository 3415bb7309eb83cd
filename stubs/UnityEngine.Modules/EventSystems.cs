// Stand-in for UnityEngine.EventSystems: the current EventSystem's selection and the pointer event types.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public class EventSystem : MonoBehaviour
    {
        private static EventSystem _current;

        public static EventSystem current => _current != null ? _current : _current = Engine.Live<EventSystem>().GetEnumerator() is var e && e.MoveNext() ? e.Current : null;

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }
}
