// Stand-in for UnityEngine.EventSystems: the current EventSystem's selection (with its select and deselect events) and the pointer event types.
using System.Linq;

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left,
            Right,
            Middle
        }

        public InputButton button { get; set; }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public class EventSystem : MonoBehaviour
    {
        private static EventSystem _current;

        public static EventSystem current => _current != null ? _current : _current = Engine.Live<EventSystem>().GetEnumerator() is var e && e.MoveNext() ? e.Current : null;

        public GameObject currentSelectedGameObject { get; private set; }

        private bool _selecting;

        /// <summary>Sends OnDeselect to the old selection's active handlers, then OnSelect to the new one's; a selection made while selecting is ignored.</summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            // Unity logs an error for a selection made while selecting; this stub returns without
            // one.
            if (_selecting || selected == currentSelectedGameObject) return;
            _selecting = true;
            var data = new BaseEventData();
            foreach (var handler in Handlers<IDeselectHandler>(currentSelectedGameObject)) handler.OnDeselect(data);
            currentSelectedGameObject = selected;
            foreach (var handler in Handlers<ISelectHandler>(currentSelectedGameObject)) handler.OnSelect(data);
            _selecting = false;
        }

        private static T[] Handlers<T>(GameObject go) =>
            go == null ? new T[0] : go.components.Where(c => c is T && (c is not Behaviour b || b.isActiveAndEnabled)).Cast<T>().ToArray();
    }
}
