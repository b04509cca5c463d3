/*
 * Makes a UI panel draggable inside a canvas and converts its position to and from ratios of the
 * canvas size. Ratios are measured from the bottom and from the left or right edge chosen by
 * anchored, with localPosition taken relative to the canvas centre. This makes InitPosition and
 * CalculateRatio inverses of each other. InitPosition also records the ratio the panel had before
 * being moved, which GetDefaultRatio returns.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CustomControlItem : MonoBehaviour, IDragHandler
{

    public enum ItemAnchor
    {
        BottomLeft,
        BottomRight
    }

    public ItemAnchor anchored;
    public RectTransform panelRectTransform;
    public RectTransform canvasRectTransform;
    /// <summary>
    /// Stays zero until InitPosition runs.
    /// </summary>
    private Vector2 defaultRatio = Vector2.zero;

    public CustomControlItem()
    {

    }
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void InitPosition(Vector2 ratio)
    {
        defaultRatio = CalculateRatio();
        // Both components at PositiveInfinity mean there is no position to apply. The panel stays
        // put, but its current ratio is still recorded above.
        if (ratio.x == float.PositiveInfinity && ratio.y == float.PositiveInfinity)
        {
            return;
        }

        var py = ratio.y * canvasRectTransform.rect.height;
        var px = ratio.x * canvasRectTransform.rect.width;
        var y = py - canvasRectTransform.rect.height / 2;
        float x = 0;

        // For example, on an 800 by 600 canvas a ratio of (0.25, 0.5) gives y = 0, and x = -200
        // when anchored bottom left or x = 200 when anchored bottom right.
        if (anchored == ItemAnchor.BottomLeft)
        {
            x = px - canvasRectTransform.rect.width / 2;
        }
        else
        {
            x = canvasRectTransform.rect.width / 2 - px;
        }

        panelRectTransform.localPosition = new Vector3(x, y, panelRectTransform.localPosition.z);
    }

    public void OnDrag(PointerEventData data)
    {
        if (panelRectTransform == null)
            return;

        var pos = ClampToWindow(data);

        Vector2 localPoint;

        // The clamped screen point is turned into a point in the canvas's local space. Assigning
        // the Vector2 sets the panel's local z to 0.
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(canvasRectTransform, pos, data.pressEventCamera, out localPoint))
        {
            panelRectTransform.localPosition = localPoint;
        }
    }

    Vector2 ClampToWindow(PointerEventData data)
    {
        Vector2 rawPointerPosition = data.position;

        Vector3[] canvasCorners = new Vector3[4];
        canvasRectTransform.GetWorldCorners(canvasCorners);

        float clampedX = Mathf.Clamp(rawPointerPosition.x, canvasCorners[0].x, canvasCorners[2].x);

        float clampedY = Mathf.Clamp(rawPointerPosition.y, canvasCorners[0].y, canvasCorners[2].y);

        return new Vector2(clampedX, clampedY);
    }

    public Vector2 CalculateRatio()
    {
        var fromBottom = ((panelRectTransform.localPosition.y + canvasRectTransform.rect.height / 2));
        var ratioY = fromBottom / canvasRectTransform.rect.height;

        float ratioX = 0;
        if (anchored == ItemAnchor.BottomLeft)
        {
            var fromLeft = (panelRectTransform.localPosition.x + canvasRectTransform.rect.width / 2);
            ratioX = fromLeft / canvasRectTransform.rect.width;
        }
        else
        {
            var fromRight = canvasRectTransform.rect.width / 2 - panelRectTransform.localPosition.x;
            ratioX = fromRight / canvasRectTransform.rect.width;
        }

        return new Vector2(ratioX, ratioY);
    }

    public Vector2 GetDefaultRatio()
    {
        return defaultRatio;
    }
}
