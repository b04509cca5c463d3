/*
 * Groups ten ButtonOverlay references, one each for the d-pad and nine buttons, for Inspector
 * assignment.
 */
using UnityEngine;

public class AdvancedControlOverlay : MonoBehaviour
{
	public ButtonOverlay dPad;
	public ButtonOverlay btnA;
	public ButtonOverlay btnB;
	public ButtonOverlay btnC;
	public ButtonOverlay btnX;
	public ButtonOverlay btnY;
	public ButtonOverlay btnZ;
	public ButtonOverlay btnC1;
	public ButtonOverlay btnC2;
	public ButtonOverlay btnC3;
}
