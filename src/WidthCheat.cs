/*
 * Only holds a HorizontalLayoutGroup reference; it has no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class WidthCheat : MonoBehaviour {
    public HorizontalLayoutGroup horizontalLayoutGroup;
}
