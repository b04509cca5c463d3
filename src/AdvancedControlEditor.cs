/*
 * Runs the on-screen control layout editor by passing each operation to ten ButtonDragger handles
 * (a d-pad and nine buttons) and their matching SpriteRenderers. On its first enable it stores
 * each handle's reset origin from ControlLayoutManager's normalized defaults. It then restores
 * side, position and scale from PlayerPrefs and applies the stored opacity and style.
 * ApplySettings saves each handle plus the style and layout indexes, while reset, side-switch,
 * scale and visibility calls change only the live scene. Positions are kept as screen fractions
 * measured from the left edge for left-side handles and from the right edge otherwise, so
 * GetOffset and ButtonDragger's save routine must use the same convention.
 */
using Proto;
using UnityEngine;

public class AdvancedControlEditor : MonoBehaviour
{
    /// <summary>
    /// Written by the ButtonDragger collision callbacks; true while some tagged pair of buttons
    /// sits closer than the overlap limit, and cleared on any collision exit.
    /// </summary>
    public bool hasButtonOverlap = false;
    public ButtonDragger dPad;
	public ButtonDragger btnA;
	public ButtonDragger btnB;
	public ButtonDragger btnC;
	public ButtonDragger btnX;
	public ButtonDragger btnY;
	public ButtonDragger btnZ;
	public ButtonDragger btnC1;
	public ButtonDragger btnC2;
	public ButtonDragger btnC3;
	public SpriteRenderer dPadSprite;
	public SpriteRenderer btnASprite;
	public SpriteRenderer btnBSprite;
	public SpriteRenderer btnCSprite;
	public SpriteRenderer btnXSprite;
	public SpriteRenderer btnYSprite;
	public SpriteRenderer btnZSprite;
	public SpriteRenderer btnC1Sprite;
	public SpriteRenderer btnC2Sprite;
	public SpriteRenderer btnC3Sprite;

	public ControlLayoutManager controlLayoutManager;

	/// <summary>
	/// 6 is the only value the code singles out: it keeps X, Y and Z active in ShowLayout and
	/// visible in SetAllButtonsVisibility; ApplySettings saves it under KEY_BUTTON_LAYOUT.
	/// </summary>
	public int currentButtonLayout = 6;

	public GameObject panel;

	[HideInInspector]
	public int controllerStyleIndex = 0;
	public const int MODERN = 0;
	public const int ARCADE = 1;
	
	/// <summary>
	/// Makes OnEnable load origins and saved config only once, so later re-enables keep the edits
	/// made since then.
	/// </summary>
	private bool initialised = false;

	void OnEnable()
	{
		if (initialised) return;

		// Falls back to a scene search when nothing is assigned in the Inspector; if none exists,
		// the next line throws.
		if (controlLayoutManager == null) controlLayoutManager = FindObjectOfType<ControlLayoutManager>();

		// The d-pad default is measured from the left edge, so its x fraction is used as is:
		// DPAD_DEF.x 0.1 on a 1920 px screen gives 192 px.
		Vector3 dpad_offset = new Vector3(Screen.width * controlLayoutManager.DPAD_DEF.x,Screen.height * controlLayoutManager.DPAD_DEF.y ,0);
		dPad.SetOrigin(Camera.main.ScreenToWorldPoint(dpad_offset));

		// Button defaults are measured from the right edge, so x is mirrored: BTNA_DEF.x 0.2 on
		// 1920 px gives 1920 * 0.8 = 1536 px, which is 384 px from the right.
		Vector3 btn_a_offset = new Vector3(Screen.width * (1f - controlLayoutManager.BTNA_DEF.x), Screen.height * controlLayoutManager.BTNA_DEF.y, 0);
		btnA.SetOrigin(Camera.main.ScreenToWorldPoint(btn_a_offset));
		
		Vector3 btn_b_offset = new Vector3(Screen.width * (1f - controlLayoutManager.BTNB_DEF.x), Screen.height * controlLayoutManager.BTNB_DEF.y, 0);
		btnB.SetOrigin(Camera.main.ScreenToWorldPoint(btn_b_offset));
		
		Vector3 btn_c_offset = new Vector3(Screen.width * (1f - controlLayoutManager.BTNC_DEF.x), Screen.height * controlLayoutManager.BTNC_DEF.y ,0);
		btnC.SetOrigin(Camera.main.ScreenToWorldPoint(btn_c_offset));

		Vector3 btn_x_offset = new Vector3(Screen.width * (1f - controlLayoutManager.BTNX_DEF.x), Screen.height * controlLayoutManager.BTNX_DEF.y, 0);
		btnX.SetOrigin(Camera.main.ScreenToWorldPoint(btn_x_offset));
		
		Vector3 btn_y_offset = new Vector3(Screen.width * (1f - controlLayoutManager.BTNY_DEF.x), Screen.height * controlLayoutManager.BTNY_DEF.y, 0);
		btnY.SetOrigin(Camera.main.ScreenToWorldPoint(btn_y_offset));
		
		Vector3 btn_z_offset = new Vector3(Screen.width * (1f - controlLayoutManager.BTNZ_DEF.x), Screen.height * controlLayoutManager.BTNZ_DEF.y ,0);
		btnZ.SetOrigin(Camera.main.ScreenToWorldPoint(btn_z_offset));


		Vector3 btn_c1_offset = new Vector3(Screen.width * (1f - controlLayoutManager.BTNC1_DEF.x), Screen.height * controlLayoutManager.BTNC1_DEF.y ,0);
		btnC1.SetOrigin(Camera.main.ScreenToWorldPoint(btn_c1_offset));
		
		Vector3 btn_c2_offset = new Vector3(Screen.width * (1f - controlLayoutManager.BTNC2_DEF.x), Screen.height * controlLayoutManager.BTNC2_DEF.y ,0);
		btnC2.SetOrigin(Camera.main.ScreenToWorldPoint(btn_c2_offset));
		
		Vector3 btn_c3_offset = new Vector3(Screen.width * (1f - controlLayoutManager.BTNC3_DEF.x), Screen.height * controlLayoutManager.BTNC3_DEF.y ,0);
		btnC3.SetOrigin(Camera.main.ScreenToWorldPoint(btn_c3_offset));

		// The origins above are only reset targets; the saved config decides where each handle is
		// placed now.
		SetPositionFromConfig();
		UpdateOpacity(PlayerPrefs.GetFloat("KEY_CONTROLLER_OPACITY",1));

		initialised = true;

		// Called after initialised is set; GetInt without a default returns 0 when no style was
		// saved, so the style falls back to index 0.
		SetControllerStyle(PlayerPrefs.GetInt("KEY_CONTROLLER_STYLE"));
	}

	/// <summary>
	/// Each handle writes its offset, scale ratio and side under its own keyName; nothing is saved
	/// until this runs.
	/// </summary>
	public void ApplySettings()
	{
		dPad.SavePosition();
		btnA.SavePosition();
		btnB.SavePosition();
		btnC.SavePosition();
		btnX.SavePosition();
		btnY.SavePosition();
		btnZ.SavePosition();
		btnC1.SavePosition();
		btnC2.SavePosition();
		btnC3.SavePosition();
		PlayerPrefs.SetInt("KEY_CONTROLLER_STYLE", controllerStyleIndex);
		PlayerPrefs.SetInt("KEY_BUTTON_LAYOUT", currentButtonLayout);
	}

	/// <summary>
	/// Each handle flips back to its origin side when needed, moves to its origin and returns to
	/// ratio index 0.
	/// </summary>
	public void ResetButtonPosition()
	{
		dPad.ResetPosition();
		btnA.ResetPosition();
		btnB.ResetPosition();
		btnC.ResetPosition();
		btnX.ResetPosition();
		btnY.ResetPosition();
		btnZ.ResetPosition();
		btnC1.ResetPosition();
		btnC2.ResetPosition();
		btnC3.ResetPosition();
	}

	/// <summary>
	/// Every handle ends at its original size and its overlay label shows 1.0; each handle's ratio
	/// index is left as it was.
	/// </summary>
	public void ResetButtonScale()
	{
		dPad.Scale(1);
		btnA.Scale(1);
		btnB.Scale(1);
		btnC.Scale(1);
		btnX.Scale(1);
		btnY.Scale(1);
		btnZ.Scale(1);
		btnC1.Scale(1);
		btnC2.Scale(1);
		btnC3.Scale(1);
	}

	/// <summary>
	/// Every handle is mirrored across world x = 0 and its side flipped, which also recomputes its
	/// drag bounds.
	/// </summary>
	public void SwitchSide()
	{
		dPad.SwitchSide();
		btnA.SwitchSide();
		btnB.SwitchSide();
		btnC.SwitchSide();
		btnX.SwitchSide();
		btnY.SwitchSide();
		btnZ.SwitchSide();
		btnC1.SwitchSide();
		btnC2.SwitchSide();
		btnC3.SwitchSide();
	}

	/// <summary>
	/// OnMouseDrag ignores movement while this is false, but taps still reach OnMouseUp, so size
	/// cycling keeps working.
	/// </summary>
	public void SetDraggableStatus(bool status)
	{
		dPad.IsDraggable = status;
		btnA.IsDraggable = status;
		btnB.IsDraggable = status;
		btnC.IsDraggable = status;
		btnX.IsDraggable = status;
		btnY.IsDraggable = status;
		btnZ.IsDraggable = status;
		btnC1.IsDraggable = status;
		btnC2.IsDraggable = status;
		btnC3.IsDraggable = status;
	}

	

	/// <summary>
	/// The side defaults to "L" for the d-pad and "R" for the buttons; any stored value other than
	/// "L" counts as right. Scale comes from scaledSize, so it follows whatever ratio index the
	/// handle holds at that moment.
	/// </summary>
	public void SetPositionFromConfig()
	{
		dPad.side = PlayerPrefs.GetString(dPad.keyName + "_side", "L") == "L" ? ButtonDragger.Side.LEFT : ButtonDragger.Side.RIGHT;
		dPad.transform.localPosition = Camera.main.ScreenToWorldPoint(GetOffset(dPad, controlLayoutManager.DPAD_DEF));
		dPad.transform.localScale = dPad.scaledSize;

		btnA.side = PlayerPrefs.GetString(btnA.keyName + "_side", "R") == "L" ? ButtonDragger.Side.LEFT : ButtonDragger.Side.RIGHT;
		btnA.transform.localPosition = Camera.main.ScreenToWorldPoint(GetOffset(btnA, controlLayoutManager.BTNA_DEF));
		btnA.transform.localScale = btnA.scaledSize;
		
		btnB.side = PlayerPrefs.GetString(btnB.keyName + "_side", "R") == "L" ? ButtonDragger.Side.LEFT : ButtonDragger.Side.RIGHT;
		btnB.transform.localPosition = Camera.main.ScreenToWorldPoint(GetOffset(btnB, controlLayoutManager.BTNB_DEF));
		btnB.transform.localScale = btnB.scaledSize;
		
		btnC.side = PlayerPrefs.GetString(btnC.keyName + "_side", "R") == "L" ? ButtonDragger.Side.LEFT : ButtonDragger.Side.RIGHT;
		btnC.transform.localPosition = Camera.main.ScreenToWorldPoint(GetOffset(btnC, controlLayoutManager.BTNC_DEF));
		btnC.transform.localScale = btnC.scaledSize;
		
		btnX.side = PlayerPrefs.GetString(btnX.keyName + "_side", "R") == "L" ? ButtonDragger.Side.LEFT : ButtonDragger.Side.RIGHT;
		btnX.transform.localPosition = Camera.main.ScreenToWorldPoint(GetOffset(btnX, controlLayoutManager.BTNX_DEF));
		btnX.transform.localScale = btnX.scaledSize;
		
		btnY.side = PlayerPrefs.GetString(btnY.keyName + "_side", "R") == "L" ? ButtonDragger.Side.LEFT : ButtonDragger.Side.RIGHT;
		btnY.transform.localPosition = Camera.main.ScreenToWorldPoint(GetOffset(btnY, controlLayoutManager.BTNY_DEF));
		btnY.transform.localScale = btnY.scaledSize;
		
		btnZ.side = PlayerPrefs.GetString(btnZ.keyName + "_side", "R") == "L" ? ButtonDragger.Side.LEFT : ButtonDragger.Side.RIGHT;
		btnZ.transform.localPosition = Camera.main.ScreenToWorldPoint(GetOffset(btnZ, controlLayoutManager.BTNZ_DEF));
		btnZ.transform.localScale = btnZ.scaledSize;


		btnC1.side = PlayerPrefs.GetString(btnC1.keyName + "_side", "R") == "L" ? ButtonDragger.Side.LEFT : ButtonDragger.Side.RIGHT;
		btnC1.transform.localPosition = Camera.main.ScreenToWorldPoint(GetOffset(btnC1, controlLayoutManager.BTNC1_DEF));
		btnC1.transform.localScale = btnC1.scaledSize;
		
		btnC2.side = PlayerPrefs.GetString(btnC2.keyName + "_side", "R") == "L" ? ButtonDragger.Side.LEFT : ButtonDragger.Side.RIGHT;
		btnC2.transform.localPosition = Camera.main.ScreenToWorldPoint(GetOffset(btnC2, controlLayoutManager.BTNC2_DEF));
		btnC2.transform.localScale = btnC2.scaledSize;
		
		btnC3.side = PlayerPrefs.GetString(btnC3.keyName + "_side", "R") == "L" ? ButtonDragger.Side.LEFT : ButtonDragger.Side.RIGHT;
		btnC3.transform.localPosition = Camera.main.ScreenToWorldPoint(GetOffset(btnC3, controlLayoutManager.BTNC3_DEF));
		btnC3.transform.localScale = btnC3.scaledSize;

	}

	/// <summary>
	/// Returns a screen-pixel point from the stored fraction, or from the default if nothing is
	/// stored; y is measured from the bottom. Example: a right-side handle with offset_x 0.15 on a
	/// 2000 px wide screen gives x = 2000 * 0.85 = 1700.
	/// </summary>
	public Vector3 GetOffset(ButtonDragger button, Vector2 defaultOffset)
	{
		Vector3 offset;
		if (button.side == ButtonDragger.Side.LEFT)
		{
			offset = new Vector3(Screen.width * PlayerPrefs.GetFloat(button.keyName + "_offset_x", defaultOffset.x) , Screen.height * PlayerPrefs.GetFloat(button.keyName + "_offset_y", defaultOffset.y),0);
		}
		else
		{
			offset = new Vector3(Screen.width * (1f- PlayerPrefs.GetFloat(button.keyName + "_offset_x",defaultOffset.x)) , Screen.height * PlayerPrefs.GetFloat(button.keyName + "_offset_y",defaultOffset.y) ,0);
		}
		return offset;
	}

	/// <summary>
	/// The index is stored before the null check, so with no manager the index is still kept and
	/// only an error is logged; an index outside controllerStyles throws.
	/// </summary>
	public void SetControllerStyle(int index)
	{
		controllerStyleIndex = index;
		
		if (controlLayoutManager != null)
		{
			dPadSprite.sprite = controlLayoutManager.controllerStyles[index].dPad;
			btnASprite.sprite = controlLayoutManager.controllerStyles[index].buttonA;
			btnBSprite.sprite = controlLayoutManager.controllerStyles[index].buttonB;
			btnCSprite.sprite = controlLayoutManager.controllerStyles[index].buttonC;
			btnXSprite.sprite = controlLayoutManager.controllerStyles[index].buttonX;
			btnYSprite.sprite = controlLayoutManager.controllerStyles[index].buttonY;
			btnZSprite.sprite = controlLayoutManager.controllerStyles[index].buttonZ;
			btnC1Sprite.sprite = controlLayoutManager.controllerStyles[index].buttonC1;
			btnC2Sprite.sprite = controlLayoutManager.controllerStyles[index].buttonC2;
			btnC3Sprite.sprite = controlLayoutManager.controllerStyles[index].buttonC3;
		}
		else
		{
			PhoenixDebug.LogError("CONTROL","controlLayoutManager is null");
		}
	}

	/// <summary>
	/// Each handle is reloaded from its saved "_scale" value, default 1; the argument plays no part
	/// in the result.
	/// </summary>
	public void SetControllerScale(int ratio)
	{
		dPad.Scale(PlayerPrefs.GetFloat(dPad.keyName + "_scale", 1));
		btnA.Scale(PlayerPrefs.GetFloat(btnA.keyName + "_scale", 1));
		btnB.Scale(PlayerPrefs.GetFloat(btnB.keyName + "_scale", 1));
		btnC.Scale(PlayerPrefs.GetFloat(btnC.keyName + "_scale", 1));
		btnX.Scale(PlayerPrefs.GetFloat(btnX.keyName + "_scale", 1));
		btnY.Scale(PlayerPrefs.GetFloat(btnY.keyName + "_scale", 1));
		btnZ.Scale(PlayerPrefs.GetFloat(btnZ.keyName + "_scale", 1));
		btnC1.Scale(PlayerPrefs.GetFloat(btnC1.keyName + "_scale", 1));
		btnC2.Scale(PlayerPrefs.GetFloat(btnC2.keyName + "_scale", 1));
		btnC3.Scale(PlayerPrefs.GetFloat(btnC3.keyName + "_scale", 1));
	}

	/// <summary>
	/// C1 to C3 are not touched here; X, Y and Z change only when layout 6 is active.
	/// </summary>
	public void SetAllButtonsVisibility(bool isVisible)
	{
		dPadSprite.enabled = isVisible;
		dPad.overlay.text.enabled = isVisible;
		dPad.overlay.bg.enabled = isVisible;

		btnASprite.enabled = isVisible;
		btnA.overlay.text.enabled = isVisible;
		btnA.overlay.bg.enabled = isVisible;

		btnBSprite.enabled = isVisible;
		btnB.overlay.text.enabled = isVisible;
		btnB.overlay.bg.enabled = isVisible;

		btnCSprite.enabled = isVisible;
		btnC.overlay.text.enabled = isVisible;
		btnC.overlay.bg.enabled = isVisible;

		if (currentButtonLayout == 6){
			btnXSprite.enabled = isVisible;
			btnX.overlay.text.enabled = isVisible;
			btnX.overlay.bg.enabled = isVisible;

			btnYSprite.enabled = isVisible;
			btnY.overlay.text.enabled = isVisible;
			btnY.overlay.bg.enabled = isVisible;

			btnZSprite.enabled = isVisible;
			btnZ.overlay.text.enabled = isVisible;
			btnZ.overlay.bg.enabled = isVisible;
		}

	}

	/// <summary>
	/// A white tint keeps each sprite's own colors and changes only alpha; the overlays keep their
	/// opacity.
	/// </summary>
	public void UpdateOpacity(float opacity)
	{
		dPadSprite.color = new Color(1,1,1,opacity);
		btnASprite.color = new Color(1,1,1,opacity);
		btnBSprite.color = new Color(1,1,1,opacity);
		btnCSprite.color = new Color(1,1,1,opacity);
		btnXSprite.color = new Color(1,1,1,opacity);
		btnYSprite.color = new Color(1,1,1,opacity);
		btnZSprite.color = new Color(1,1,1,opacity);
		btnC1Sprite.color = new Color(1,1,1,opacity);
		btnC2Sprite.color = new Color(1,1,1,opacity);
		btnC3Sprite.color = new Color(1,1,1,opacity);
		
	}

	/// <summary>
	/// X, Y and Z stay active only for layout 6, while C1 to C3 are hidden for every layout;
	/// deactivating a handle runs its OnDisable, which hides its overlay.
	/// </summary>
	public void ShowLayout(int layoutType)
	{
		currentButtonLayout = layoutType;
		btnX.gameObject.SetActive(layoutType == 6);
		btnY.gameObject.SetActive(layoutType == 6);
		btnZ.gameObject.SetActive(layoutType == 6);

		btnC1.gameObject.SetActive(false);
		btnC2.gameObject.SetActive(false);
		btnC3.gameObject.SetActive(false);
	}

	/// <summary>
	/// layoutType is not read; each overlay's offset and label are refreshed from its handle's
	/// current ratio.
	/// </summary>
	public void SetOverlayPosition(int layoutType)
	{
		dPad.ScaleOverlay();
		btnA.ScaleOverlay();
		btnB.ScaleOverlay();
		btnC.ScaleOverlay();
		btnX.ScaleOverlay();
		btnY.ScaleOverlay();
		btnZ.ScaleOverlay();
		btnC1.ScaleOverlay();
		btnC2.ScaleOverlay();
		btnC3.ScaleOverlay();
	}
}
