/*
 * A draggable handle for one on-screen control. Dragging moves it inside a screen-derived
 * rectangle on its side, a short tap cycles its size through four ratios, and contact with other
 * "acs_button" objects reports overlap to the editor. Position, side and ratio are saved under
 * keyName. CalculateBoundaries must run again after any change of side or ratio, and Scale and
 * SwitchSide both do this.
 */
using System;
using UnityEngine;

public class ButtonDragger : MonoBehaviour
{  
	public bool IsDraggable = true;
	public enum Side{LEFT,RIGHT}
	public Side side;
	public Side origin;
	public string keyName;
	public float radius = 0.3f;
	[HideInInspector]
	public float scaledRadius;
	public Vector3 originalPosition;
	public Vector3 originalScale;
	public AdvancedControlEditor advancedControlEditor;
	public ButtonOverlay overlay;
	public float XInnerLimit = 0.9f;
	public float XOutterLimit = 8.9f;
	public float YLowerLimit = -4.99f;
	public float YUpperLimit = 0.98f;

	/// <summary>
	/// A DateTime tick is 100 ns, so 1,500,000 ticks is 0.15 s; a press released sooner counts as a
	/// tap.
	/// </summary>
	const long CLICK_THRESHOLD = 1500000;

	Vector3 lastMousePosition;
	Vector3 currentMousePosition;
	float x;
	float y;
	public float upperBound;
	public float lowerBound;
	public float leftBound;
	public float rightBound;
	float otherButtonRadius;
	bool mousePressed = false;
	long lastPressedTime;

	/// <summary>
	/// Taps cycle 1 → 1.2 → 1.5 → 0.8 → 1; index 0 is the unscaled size.
	/// </summary>
	float[] scaleRatios = {1f,1.2f,1.5f,0.8f};
	int currentRatioIndex = 0;
	bool canVibrate = true;

	public float allowedGap = 0.1f;
	/// <summary>
	/// Centers closer than 85% of the summed radii count as overlap: two handles of radius 0.3
	/// touch at 0.6 and overlap below 0.51.
	/// </summary>
	const float OVERLAP_LIMIT = 0.85f;

	
	public float CurrentScaleRatio
	{
		get
		{
			return scaleRatios[currentRatioIndex];
		}
	}

	public Vector3 scaledSize
	{
		get
		{
			return new Vector3(CurrentScaleRatio * originalScale.x, CurrentScaleRatio * originalScale.y, 1);
		}
	}

	void OnEnable()
	{
		float lastScaleRatio = PlayerPrefs.GetFloat(keyName + "_scale", 1);
		for (int i = 0; i < scaleRatios.Length; i++)
		{
			// Exact float match; a saved value not in the table leaves the index unchanged.
			if (scaleRatios[i] == lastScaleRatio)
			{
				currentRatioIndex = i;
				break;
			}
		}

		if (overlay)
		{
			overlay.text.enabled = true;
			overlay.bg.enabled = true;
		}
	}

	void OnDisable()
	{
		if (overlay)
		{
			overlay.text.enabled = false;
			overlay.bg.enabled = false;
		}
	}

	void Start () 
	{
		CalculateBoundaries();
	}
	
	void Update () 
	{
		// Re-clamped every frame so that positions set by config loading, side switches or
		// rescaling are pulled back inside the bounds.
		x = Mathf.Clamp(transform.localPosition.x, leftBound, rightBound);
		y = Mathf.Clamp(transform.localPosition.y, lowerBound, upperBound);

		transform.localPosition = new Vector3(x, y, 0);
	}

	void OnMouseDrag()
	{
		
		Debug.Log("Dragging "+  gameObject.name);
		if (!IsDraggable)
		{
			return;
		}
		currentMousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		// Moving by the pointer delta keeps the grab offset instead of snapping the center to the
		// pointer.
		Vector3 delta = currentMousePosition - lastMousePosition;
		
		Vector3 pos = this.transform.position + delta;
		pos.x = Mathf.Clamp(pos.x, leftBound, rightBound);
		pos.y = Mathf.Clamp(pos.y, lowerBound, upperBound);

		transform.position = pos;
		lastMousePosition = currentMousePosition;
	}
	void OnMouseDown()
	{
		if (mousePressed)
		{
			return;
		}
		lastPressedTime = DateTime.UtcNow.Ticks;
		currentMousePosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
		lastMousePosition = currentMousePosition;
		mousePressed = true;
		if (canVibrate)
		{
			HapticTouch.Vibrate();
			canVibrate = false;
		}
	}

	void OnMouseUp()
	{
		// A drag released within the threshold also counts as a tap and changes the size.
		if (DateTime.UtcNow.Ticks - lastPressedTime < CLICK_THRESHOLD)
		{
			SwitchToNextSize();
		}

		mousePressed = false;
		canVibrate = true;
	}

	private void SwitchToNextSize()
	{
		currentRatioIndex ++;
		if (currentRatioIndex == scaleRatios.Length)
		{
			currentRatioIndex = 0;
		}
		Scale(scaleRatios[currentRatioIndex]);
	}

	public void Scale(float ratio)
	{
		// A negative ratio means "reuse the current ratio".
		ratio = ratio < 0 ?scaleRatios[currentRatioIndex] : ratio;
		// At index 0 the original scale is used whatever the ratio is, while the overlay label
		// still shows the given ratio.
		if (currentRatioIndex != 0)
		{
			transform.localScale = new Vector3(originalScale.x * ratio, originalScale.y * ratio, 1);
			
		}
		else
		{
			transform.localScale = originalScale;
			
		}

		overlay.ScaleOffsetWithRatio(ratio);
		
		CalculateBoundaries();
	}
	
	bool IsOverlapWithOtherButton(Collision2D other)
	{
		// The contacted button's radius is read on every collision, since it may be another button
		// or have been resized since the last one.
		otherButtonRadius = other.gameObject.GetComponent<ButtonDragger>().scaledRadius;

		float touchDistance = (scaledRadius + otherButtonRadius);
		float distance = Vector3.Distance(transform.position , other.gameObject.transform.position);
		if (distance < touchDistance * OVERLAP_LIMIT)
		{
			return true;
		}
		return false;
	}
	void OnCollisionEnter2D(Collision2D other)
	{	
		// All handles share the editor's single flag, so the last callback to fire decides its
		// value.
		if (other.gameObject.tag.Equals("acs_button"))
		{
			advancedControlEditor.hasButtonOverlap = IsOverlapWithOtherButton(other);
		}
		
	}

	void OnCollisionStay2D(Collision2D other)
	{
		if (other.gameObject.tag.Equals("acs_button"))
		{
			advancedControlEditor.hasButtonOverlap = IsOverlapWithOtherButton(other);
		}
	}

	void OnCollisionExit2D(Collision2D other)
	{
		advancedControlEditor.hasButtonOverlap = false;
	}

	public void SetOrigin(Vector3 worldOrigin)
	{
		originalPosition = worldOrigin;
	}

	public void ResetPosition()
	{
		// The side is flipped first so that side and bounds match the origin before the handle is
		// placed.
		if (side != origin)
		{
			SwitchSide();
		}
		transform.localPosition = originalPosition;
		transform.localScale = originalScale;
		currentRatioIndex = 0;
	}

	public void SwitchSide()
	{
		transform.position = new Vector3(this.transform.position.x *-1, this.transform.position.y, this.transform.position.z);
		if (side == Side.LEFT)
		{
			this.side = Side.RIGHT;
		}
		else if (side == Side.RIGHT)
		{
			this.side = Side.LEFT;
		}
		CalculateBoundaries();
	}

	public void SavePosition()
	{
		Vector3 offset = GetOffSetVectorFromClosestAnchor();

		PlayerPrefs.SetFloat(this.keyName + "_offset_x", offset.x);
		PlayerPrefs.SetFloat(this.keyName + "_offset_y", offset.y);
		PlayerPrefs.SetFloat(this.keyName + "_scale", scaleRatios[currentRatioIndex]);
		PlayerPrefs.SetString(this.keyName + "_side", side == Side.LEFT ? "L" : "R");
	}

	Vector3 GetOffSetVectorFromClosestAnchor()
	{
		// Inverse of the editor's GetOffset: a right-side handle at screen x 1700 of 2000 stores
		// (2000 - 1700) / 2000 = 0.15.
		Vector3 screenPos = Camera.main.WorldToScreenPoint(transform.position);

		Vector3 screenSize = new Vector3(Screen.width, Screen.height, 0);

		Vector3 offset = new Vector3(0,0,0);
		if (side == Side.LEFT)
		{
			offset.x = screenPos.x / screenSize.x;
		}
		else
		{
			screenPos.x = screenSize.x - screenPos.x;
			offset.x = screenPos.x / screenSize.x;
		}
		offset.y = screenPos.y / screenSize.y;
		offset.z = 0;
		return offset;
	}

	/// <summary>
	/// The region runs from the left screen edge to 45% of the width and from the bottom to 61.7%
	/// of the height, and right-side handles mirror it across world x = 0. Each bound is moved
	/// inward by scaledRadius so the whole circle stays inside; radius 0.3 at ratio 1.5 gives an
	/// inset of 0.45.
	/// </summary>
	public void CalculateBoundaries()
	{
		scaledRadius = radius * scaleRatios[currentRatioIndex];
        
		Vector3 lowerLeft = Camera.main.ScreenToWorldPoint(new Vector3(0f, 0f, 0f));
		Vector3 upperRight = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width*0.45f, Screen.height*0.617f, 0f));
		
		if (side == Side.LEFT)
		{
			XOutterLimit = lowerLeft.x;
			XInnerLimit = upperRight.x;
			leftBound = XOutterLimit + scaledRadius;
			rightBound = XInnerLimit - scaledRadius;
		}
		else
		{
			XOutterLimit = lowerLeft.x * -1;
			XInnerLimit = upperRight.x * -1;
			leftBound = XInnerLimit + scaledRadius;
			rightBound = XOutterLimit - scaledRadius;
			
		}
		upperBound = upperRight.y - scaledRadius;
		lowerBound = lowerLeft.y + scaledRadius;

		
	}

	/// <summary>
	/// The overlay is set to follow this object, and the current ratio is applied so its offset and
	/// label match.
	/// </summary>
	public void AddOverlay(ButtonOverlay newOverlay)
	{
		this.overlay = newOverlay;
		this.overlay.target = this.gameObject;
		Scale(scaleRatios[currentRatioIndex]);
	}

	public void ScaleOverlay()
	{
		this.overlay.ScaleOffsetWithRatio(CurrentScaleRatio);
	}
}
