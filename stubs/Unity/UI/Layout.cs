// Stand-in for the Unity engine (UnityEngine.UI layout: ScrollRect, layout groups, LayoutElement, CanvasScaler): settings kept as data, no layout pass; ScrollRect follows drags.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour { }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;
        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);
        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour
    {
        [SerializeField] float m_PreferredWidth = -1f;
        [SerializeField] float m_PreferredHeight = -1f;
        public virtual float preferredWidth { get { return m_PreferredWidth; } set { m_PreferredWidth = value; } }
        public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }

        [SerializeField] ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] float m_ScaleFactor = 1f;
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] float m_MatchWidthOrHeight;

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = Mathf.Max(0.01f, value); } }
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }
        public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }
    }

    /// <summary>
    /// Keeps the scroll position as normalized values (0 = left/bottom, 1 = right/top). A drag moves it by the
    /// pointer movement over the part of the content that does not fit the viewport, clamped to [0, 1].
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [SerializeField] RectTransform m_Content;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] Vector2 m_Position;

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        /// <summary>
        /// This value is only stored, and the content RectTransform is never moved. Unity's
        /// ScrollRect moves the content to match a set value and works out the value it returns
        /// from where the content lies.
        /// </summary>
        public Vector2 normalizedPosition { get { return m_Position; } set { m_Position = value; } }
        public float horizontalNormalizedPosition { get { return m_Position.x; } set { m_Position = new Vector2(value, m_Position.y); } }
        public float verticalNormalizedPosition { get { return m_Position.y; } set { m_Position = new Vector2(m_Position.x, value); } }

        public virtual void OnBeginDrag(PointerEventData eventData) { }

        public virtual void OnDrag(PointerEventData eventData)
        {
            // Each pointer delta is applied at once and clamped, and the begin and end hooks do
            // nothing. Unity's ScrollRect tracks a drag from where it started and, in its default
            // elastic mode, lets the content go past its ends and spring back.
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            RectTransform view = m_Viewport != null ? m_Viewport : GetComponent<RectTransform>();
            if (view == null) return;
            Rect c = m_Content.rect, v = view.rect;
            // Dragging the content left shows what lies to its right: the position grows.
            if (m_Horizontal && c.width > v.width)
                horizontalNormalizedPosition = Mathf.Clamp01(m_Position.x - eventData.delta.x / (c.width - v.width));
            if (m_Vertical && c.height > v.height)
                verticalNormalizedPosition = Mathf.Clamp01(m_Position.y - eventData.delta.y / (c.height - v.height));
        }

        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
