// Stands in for Unity's EventSystems: the current EventSystem and its selection, event data, EventTrigger and the handler interfaces.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }

    public class EventTrigger : MonoBehaviour { }

    public class EventSystem : MonoBehaviour
    {
        static EventSystem _current;

        // Every UI scene holds one; with no scene here, the first caller gets a new one.
        public static EventSystem current
        {
            get => _current ? _current : _current = new GameObject("EventSystem").AddComponent<EventSystem>();
            set => _current = value;
        }

        public GameObject currentSelectedGameObject { get; private set; }

        void OnEnable()
        {
            if (!_current) _current = this;
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == currentSelectedGameObject) return;
            var e = new BaseEventData(this);
            if (currentSelectedGameObject)
                foreach (Selectable s in currentSelectedGameObject.GetComponents(typeof(Selectable))) s.OnDeselect(e);
            currentSelectedGameObject = selected;
            if (selected)
                foreach (Selectable s in selected.GetComponents(typeof(Selectable))) s.OnSelect(e);
        }

        // Nothing is drawn, so no pointer is over any UI and a raycast hits nothing.
        public bool IsPointerOverGameObject() => false;
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) => raycastResults.Clear();
    }
}
