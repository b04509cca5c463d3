// Stand-in for the Unity engine (UnityEngine.EventSystems): UIBehaviour, EventSystem, pointer event data and the handler interfaces; events are raised by StandIn.UI for the host.
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of every UI component: the lifecycle messages are virtual so UI classes and project subclasses can extend them.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public abstract class AbstractEventData { }

    public class BaseEventData : AbstractEventData
    {
        protected readonly EventSystem m_EventSystem;
        public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public int pointerId { get; set; }
        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public bool dragging { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        /// <summary>The camera of the canvas that got the press; null for screen-space overlay canvases, as here.</summary>
        public Camera pressEventCamera { get; set; }
    }

    /// <summary>Keeps the selected object. The first enabled EventSystem is `current`.</summary>
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        GameObject m_Selected;

        public static EventSystem current
        {
            get { return systems.Count > 0 ? systems[0] : null; }
            set
            {
                if (value == null) return;
                systems.Remove(value);
                systems.Insert(0, value);
            }
        }

        public GameObject firstSelectedGameObject { get; set; }
        public GameObject currentSelectedGameObject { get { return m_Selected; } }

        /// <summary>
        /// Only stores the object. Unity's EventSystem also sends a deselect event to the previous
        /// selection and a select event to the new one.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            m_Selected = selected;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!systems.Contains(this)) systems.Add(this);
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
            base.OnDisable();
        }
    }
}
