/*
 * Turns UI pointer events on one slide into callbacks. Every down, up, enter, exit and click goes
 * to itemClicked together with its kind. A down records the touch id mapped by
 * TouchPressureHelper. While that id is held, Update reports its pressure ratio to onDeepTouch
 * every frame, and an up reports the release and forgets the id.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using InControl;

public class SlideShowItem : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{

    public enum PointerEvent { DOWN, UP, ENTER, EXIT, CLICK, INFO };
    public delegate void OnItemClicked(SlideShowItem sender, PointerEvent evt, PointerEventData data);

    public delegate void OnDeepTouched(SlideShowItem sender, int pointerID, float ratio);
    public delegate void OnDeepTouchReleased(SlideShowItem sender, int pointerID);

    public OnItemClicked itemClicked;
    public OnDeepTouched onDeepTouch;
    public OnDeepTouchReleased onDeepTouchReleased;

    int current3DTouchID = -1;
    void Update()
    {
        // Handle Deep Touch
        if (TouchPressureHelper.Instance.touchPressureSupported && current3DTouchID >= 0)
        {
            // For example, a pressure of 3 against a maximum of 6 reports 0.5. This is reported
            // each frame, not just on change.
            float ratio = TouchPressureHelper.Instance.getPressure(current3DTouchID) / TouchPressureHelper.Instance.getMaximumPossiblePressure(current3DTouchID);
            if (onDeepTouch != null)
                onDeepTouch(this, current3DTouchID, ratio);
        }
    }

    void OnPointerEvent(PointerEvent evt, PointerEventData data)
    {
        switch (evt)
        {
            // Only a down starts pressure reporting. An exit does not clear the id, so reporting
            // goes on after the pointer leaves until it is lifted.
            case PointerEvent.DOWN:
                current3DTouchID = TouchPressureHelper.Instance.getTouchID(data.pointerId);
                break;
            case PointerEvent.UP:
                // The release callback gets the id before it is reset to -1.
                if (onDeepTouchReleased != null)
                    onDeepTouchReleased(this, current3DTouchID);
                current3DTouchID = -1;
                break;
            case PointerEvent.ENTER:
                break;
            case PointerEvent.CLICK:
                break;

        }
        // Runs after the switch for every event kind, including down and up.
        if (itemClicked != null)
            itemClicked(this, evt, data);
    }


    public void OnPointerDown(PointerEventData eventData)
    {
        OnPointerEvent(PointerEvent.DOWN, eventData);
    }
    public void OnPointerUp(PointerEventData eventData)
    {
        OnPointerEvent(PointerEvent.UP, eventData);
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        OnPointerEvent(PointerEvent.ENTER, eventData);
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        OnPointerEvent(PointerEvent.EXIT, eventData);
    }
    public void OnPointerClick(PointerEventData eventData)
    {
        OnPointerEvent(PointerEvent.CLICK, eventData);
    }
}
