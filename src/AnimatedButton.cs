/*
 * A UI button that acts on a left-button pointer press rather than a click, and only while
 * interactable is true and the behaviour is active. It fires the Animator's Pressed trigger, then
 * raises onClick 0.1 seconds later. The Animator is fetched in Start, so Press depends on Start
 * having run.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEventsystems = UnityEngine.EventSystems;

public class AnimatedButton : UnityEventsystems.UIBehaviour, UnityEventsystems.IPointerDownHandler
{
    private Animator m_animator;

    public bool interactable = true;

    [SerializeField]
    private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

    protected override void Start()
    {
        base.Start();
        m_animator = GetComponent<Animator>();
    }

    public ButtonClickedEvent onClick
    {
        get { return m_OnClick; }
        set { m_OnClick = value; }
    }

    public virtual void OnPointerDown(UnityEventsystems.PointerEventData eventData)
    {
        if (eventData.button != UnityEventsystems.PointerEventData.InputButton.Left || !interactable)
            return;

        Press();
    }

    private void Press()
    {
        if (!IsActive())
            return;

        m_animator.SetTrigger("Pressed");
        // Invoke looks the method up by name, so renaming InvokeOnClickAction stops the delayed
        // onClick call without a compile error.
        Invoke("InvokeOnClickAction", 0.1f);
    }

    private void InvokeOnClickAction()
    {
        m_OnClick.Invoke();
    }

    [System.Serializable]
    public class ButtonClickedEvent : UnityEvent
    { }
}
