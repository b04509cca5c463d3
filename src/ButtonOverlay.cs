/*
 * Places a label and background over a target object every frame and shifts both diagonally by
 * baseOffset times the scale ratio.
 */
using UnityEngine.UI;
using UnityEngine;
using Proto;

public class ButtonOverlay : MonoBehaviour
{
	public GameObject target;
	public Image bg;
	public Text text;
	public float baseOffset;
	// Update is called once per frame
	void Update ()
	{	if (target)
		{
			this.transform.position = target.transform.position;
		}
		
	}

	public void ScaleOffsetWithRatio(float ratio)
	{
		bg.transform.localPosition = new Vector3(baseOffset * ratio, baseOffset * ratio, 0);
		text.transform.localPosition = new Vector3(baseOffset * ratio, baseOffset * ratio, 0);
		// Ratio 1 shows "1.0" rather than the float's default "1"; 1.2 shows "1.2".
		text.text = ratio == 1 ? "1.0" : ratio.ToString();
	}
}
