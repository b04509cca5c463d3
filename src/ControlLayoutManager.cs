/*
 * Configures the on-screen touch controls (a stick used as a d-pad, the A/B/C and X/Y/Z buttons,
 * three C buttons and Start) from saved player preferences. OnEnable loads sprite sets into the
 * controllerStyles slots, may pick the UI camera, chooses default positions for the screen's
 * aspect ratio, then calls ApplyControllerLayout. That method reads the saved layout, style,
 * positions, sides, opacity and scales and writes them onto the controls, and can be called again
 * later to re-read them. The default position vectors and the style array are the state these
 * methods share.
 */
using UnityEngine;
using InControl;

public class ControlLayoutManager : MonoBehaviour
{
	/// <summary>
	/// Kept as set in the inspector unless Initialize finds a PlayGameScene and an object named
	/// "UICamera" with a Camera, in which case that camera replaces it.
	/// </summary>
	public Camera touchCamera;

	public TouchStickControl dPad;
	public TouchButtonControl btnA, btnB, btnC, btnX, btnY, btnZ;
	public TouchButtonControl btnC1, btnC2, btnC3;
	public TouchButtonControl buttonStart;

	/// <summary>
	/// Indexed by the integer value of GraphicsType. LoadTextures writes the LQ and HQ slots into
	/// the existing array, so it must already be large enough for both indices.
	/// </summary>
	public ControllerStyle[] controllerStyles;

	/// <summary>
	/// Both are replaced in LoadTextures from the joystick sprite list and are only put on the
	/// stick when the HQ style is selected.
	/// </summary>
	public Sprite stickKnob;
	public Sprite stickRing;

	/// <summary>
	/// Base sizes for the stick ring, the stick knob, the A/B/C buttons and the other buttons.
	/// ApplyControllerLayout multiplies each by that control's saved scale, which defaults to 1.
	/// </summary>
	[HideInInspector]
	public float dPadRingSize = 0.06f;

	[HideInInspector]
	public float dPadKnobSize = 0.05f;
	
	[HideInInspector]
	public float bigButtonSize = 0.027f;
	
	[HideInInspector]
	public float smallButtonSize = 0.0216f;
	
	/// <summary>
	/// Fallback positions used when no offset is saved, as fractions of screen width (x, measured
	/// from the anchored side) and height (y, from the bottom). ApplyControllerLayout calls
	/// SelectDefaultParameters before reading them, so these initial values are always overwritten
	/// first.
	/// </summary>
	[HideInInspector]
	public Vector2 DPAD_DEF = new Vector2(0.1409224f, 0.1879883f);
	[HideInInspector]
	public Vector2 BTNA_DEF = new Vector2(0.3194363f, 0.100293f);
	[HideInInspector]
	public Vector2 BTNB_DEF = new Vector2(0.1879027f, 0.1628906f);
	[HideInInspector]
	public Vector2 BTNC_DEF = new Vector2(0.0563689f, 0.2255859f);
	
	[HideInInspector]
	public Vector2 BTNX_DEF = new Vector2(0.2399124f, 0.2860352f);
	[HideInInspector]
	public Vector2 BTNY_DEF = new Vector2(0.1411179f, 0.3487304f);
	[HideInInspector]
	public Vector2 BTNZ_DEF = new Vector2(0.04233704f, 0.4114258f);
	
	[HideInInspector]
	public Vector2 BTNC1_DEF = new Vector2(0.2399124f, 0.2860352f);
	[HideInInspector]
	public Vector2 BTNC2_DEF = new Vector2(0.1411179f, 0.3487304f);
	[HideInInspector]
	public Vector2 BTNC3_DEF = new Vector2(0.04233704f, 0.4114258f);


	const string key_dpad = "dpad";
	
	const string key_btn_a = "btn_a";
	const string key_btn_b = "btn_b";
	const string key_btn_c = "btn_c";
	
	const string key_btn_x = "btn_x";
	const string key_btn_y = "btn_y";
	const string key_btn_z = "btn_z";
	
	const string key_btn_c1 = "btn_c1";
	const string key_btn_c2 = "btn_c2";
	const string key_btn_c3 = "btn_c3";
	
	const int _LEFT = 0;
	const int _RIGHT = 1;
	
	/// <summary>
	/// Defaults for screens within 0.01 of a 4:3 ratio, as fractions of screen width and height.
	/// </summary>
	const float DPAD_DEFAULT_X_4_3 = 0.1409224f;
	const float DPAD_DEFAULT_Y_4_3 = 0.1879883f;
	const float BTNA_DEFAULT_X_4_3 = 0.3194363f;
	const float BTNA_DEFAULT_Y_4_3 = 0.100293f;
	const float BTNB_DEFAULT_X_4_3 = 0.1879027f;
	const float BTNB_DEFAULT_Y_4_3 = 0.1628906f;
	const float BTNC_DEFAULT_X_4_3 = 0.0563689f;
	const float BTNC_DEFAULT_Y_4_3 = 0.2255859f;
	const float BTNX_DEFAULT_X_4_3 = 0.3194363f;
	const float BTNX_DEFAULT_Y_4_3 = 0.2857422f;
	const float BTNY_DEFAULT_X_4_3 = 0.1879027f;
	const float BTNY_DEFAULT_Y_4_3 = 0.3484875f;
	const float BTNZ_DEFAULT_X_4_3 = 0.0563689f;
	const float BTNZ_DEFAULT_Y_4_3 = 0.4111328f;
	const float BTNC1_DEFAULT_X_4_3 = 0.3194363f;
	const float BTNC1_DEFAULT_Y_4_3 = 0.2857422f;
	const float BTNC2_DEFAULT_X_4_3 = 0.1879027f;
	const float BTNC2_DEFAULT_Y_4_3 = 0.3484875f;
	const float BTNC3_DEFAULT_X_4_3 = 0.0563689f;
	const float BTNC3_DEFAULT_Y_4_3 = 0.4111328f;
	
	/// <summary>
	/// Defaults for every other ratio. The x fractions are about three quarters of the 4:3 ones,
	/// which keeps the same distance when measured in screen heights: btnA gets 0.3194363 × 4/3 ≈
	/// 0.426 here and 0.2399125 × 16/9 ≈ 0.427.
	/// </summary>
	const float DPAD_DEFAULT_X_16_9 = 0.105838f;
	const float DPAD_DEFAULT_Y_16_9 = 0.1881836f;
	const float BTNA_DEFAULT_X_16_9 = 0.2399125f;
	const float BTNA_DEFAULT_Y_16_9 = 0.1003906f;
	const float BTNB_DEFAULT_X_16_9 = 0.1411179f;
	const float BTNB_DEFAULT_Y_16_9 = 0.1630859f;
	const float BTNC_DEFAULT_X_16_9 = 0.04233704f;
	const float BTNC_DEFAULT_Y_16_9 = 0.2257812f;
	const float BTNX_DEFAULT_X_16_9 = 0.2399124f;
	const float BTNX_DEFAULT_Y_16_9 = 0.2860352f;
	const float BTNY_DEFAULT_X_16_9 = 0.1411179f;
	const float BTNY_DEFAULT_Y_16_9 = 0.3487304f;
	const float BTNZ_DEFAULT_X_16_9 = 0.04233704f;
	const float BTNZ_DEFAULT_Y_16_9 = 0.4114258f;
	const float BTNC1_DEFAULT_X_16_9 = 0.2399124f;
	const float BTNC1_DEFAULT_Y_16_9 = 0.2860352f;
	const float BTNC2_DEFAULT_X_16_9 = 0.1411179f;
	const float BTNC2_DEFAULT_Y_16_9 = 0.3487304f;
	const float BTNC3_DEFAULT_X_16_9 = 0.04233704f;
	const float BTNC3_DEFAULT_Y_16_9 = 0.4114258f;


	/// <summary>
	/// Order matters. The styles must be filled before ApplyControllerLayout indexes them, and the
	/// stick sprites must be loaded before the HQ branch assigns them. Runs on every enable, so the
	/// controls are rebuilt from preferences each time.
	/// </summary>
	void OnEnable ()
	{
		LoadTextures ();
		Initialize ();
		SelectDefaultParameters ();
		ApplyControllerLayout ();
	}
    /// <summary>
    /// Builds the two styles from the image controller's sprite lists and stores them by
    /// GraphicsType. The modern list goes into the LQ slot and the arcade list into the HQ slot.
    /// The lists are copied to arrays, and each array needs at least 29 entries in the order the
    /// ControllerStyle constructor expects.
    /// </summary>
    public void LoadTextures()
    {
        ControllerStyle modern = new ControllerStyle(MyImageController.Instance.m_ListSpriteModern.ToArray());
        controllerStyles[(int)GraphicsType.LQ] = modern;

        ControllerStyle arcade = new ControllerStyle(MyImageController.Instance.m_ListSpriteArcade.ToArray());
        controllerStyles[(int)GraphicsType.HQ] = arcade;

        // In the joystick list, index 1 is taken as the knob and index 0 as the ring, so that list
        // needs at least two entries.
        stickKnob = MyImageController.Instance.m_ListSpriteJoy[1];
        stickRing = MyImageController.Instance.m_ListSpriteJoy[0];
    }
    
	/// <summary>
	/// Only looks for the UI camera while a PlayGameScene object exists. Without one, or if
	/// "UICamera" is not found, touchCamera stays as it was.
	/// </summary>
	void Initialize ()
	{
		if (FindObjectOfType<PlayGameScene> ()) {
			GameObject uiCamera = GameObject.Find ("UICamera");
			if (uiCamera != null) {
				touchCamera = uiCamera.GetComponent<Camera> ();
			}
		}
	}
	
	/// <summary>
	/// Picks the default set from the current width/height ratio. For example, 1024×768 gives
	/// 1.3333, which is within 0.01 of 4/3, so the 4:3 set is used. 1920×1080 gives 1.7778 and
	/// 2560×1600 gives 1.6, and both fall to the 16:9 set.
	/// </summary>
	void SelectDefaultParameters ()
	{
		float _ratio = (float)Screen.width / (float)Screen.height;
		// The tolerance absorbs small differences from odd pixel sizes, such as 2048×1536 versus
		// 2048×1535 (1.3342, still within 0.01).
		if (Mathf.Abs (_ratio - (4f / 3f)) <= 0.01f) {
			DPAD_DEF.x = DPAD_DEFAULT_X_4_3;
			DPAD_DEF.y = DPAD_DEFAULT_Y_4_3;
			
			BTNA_DEF.x = BTNA_DEFAULT_X_4_3;
			BTNA_DEF.y = BTNA_DEFAULT_Y_4_3;
			BTNB_DEF.x = BTNB_DEFAULT_X_4_3;
			BTNB_DEF.y = BTNB_DEFAULT_Y_4_3;
			BTNC_DEF.x = BTNC_DEFAULT_X_4_3;
			BTNC_DEF.y = BTNC_DEFAULT_Y_4_3;
			
			BTNX_DEF.x = BTNX_DEFAULT_X_4_3;
			BTNX_DEF.y = BTNX_DEFAULT_Y_4_3;
			BTNY_DEF.x = BTNY_DEFAULT_X_4_3;
			BTNY_DEF.y = BTNY_DEFAULT_Y_4_3;
			BTNZ_DEF.x = BTNZ_DEFAULT_X_4_3;
			BTNZ_DEF.y = BTNZ_DEFAULT_Y_4_3;
			
			BTNC1_DEF.x = BTNC1_DEFAULT_X_4_3;
			BTNC1_DEF.y = BTNC1_DEFAULT_Y_4_3;
			BTNC2_DEF.x = BTNC2_DEFAULT_X_4_3;
			BTNC2_DEF.y = BTNC2_DEFAULT_Y_4_3;
			BTNC3_DEF.x = BTNC3_DEFAULT_X_4_3;
			BTNC3_DEF.y = BTNC3_DEFAULT_Y_4_3;
		} else {
			DPAD_DEF.x = DPAD_DEFAULT_X_16_9;
			DPAD_DEF.y = DPAD_DEFAULT_Y_16_9;
			BTNA_DEF.x = BTNA_DEFAULT_X_16_9;
			BTNA_DEF.y = BTNA_DEFAULT_Y_16_9;
			BTNB_DEF.x = BTNB_DEFAULT_X_16_9;
			BTNB_DEF.y = BTNB_DEFAULT_Y_16_9;
			BTNC_DEF.x = BTNC_DEFAULT_X_16_9;
			BTNC_DEF.y = BTNC_DEFAULT_Y_16_9;
			
			BTNX_DEF.x = BTNX_DEFAULT_X_16_9;
			BTNX_DEF.y = BTNX_DEFAULT_Y_16_9;
			BTNY_DEF.x = BTNY_DEFAULT_X_16_9;
			BTNY_DEF.y = BTNY_DEFAULT_Y_16_9;
			BTNZ_DEF.x = BTNZ_DEFAULT_X_16_9;
			BTNZ_DEF.y = BTNZ_DEFAULT_Y_16_9;
			
			BTNC1_DEF.x = BTNC1_DEFAULT_X_16_9;
			BTNC1_DEF.y = BTNC1_DEFAULT_Y_16_9;
			BTNC2_DEF.x = BTNC2_DEFAULT_X_16_9;
			BTNC2_DEF.y = BTNC2_DEFAULT_Y_16_9;
			BTNC3_DEF.x = BTNC3_DEFAULT_X_16_9;
			BTNC3_DEF.y = BTNC3_DEFAULT_Y_16_9;
		}
	}

	void Update ()
	{
	}
	
	
	/// <summary>
	/// Logs each control's screen position as fractions, in the same form as the default constants:
	/// the d-pad measured from the left edge, the buttons from the right edge, all heights from the
	/// bottom. Projects localPosition through the main camera.
	/// </summary>
	public void PrintOffsetByScreenPercent ()
	{
		Vector3 _dPadWorldPosition = UnityEngine.Camera.main.WorldToScreenPoint (dPad.transform.localPosition);
		Vector3 _btnAWorldPosition = UnityEngine.Camera.main.WorldToScreenPoint (btnA.transform.localPosition);
		Vector3 _btnBWorldPosition = UnityEngine.Camera.main.WorldToScreenPoint (btnB.transform.localPosition);
		Vector3 _btnCWorldPosition = UnityEngine.Camera.main.WorldToScreenPoint (btnC.transform.localPosition);
		Vector3 _btnXWorldPosition = UnityEngine.Camera.main.WorldToScreenPoint (btnX.transform.localPosition);
		Vector3 _btnYWorldPosition = UnityEngine.Camera.main.WorldToScreenPoint (btnY.transform.localPosition);
		Vector3 _btnZWorldPosition = UnityEngine.Camera.main.WorldToScreenPoint (btnZ.transform.localPosition);
		Vector3 _btnC1WorldPosition = UnityEngine.Camera.main.WorldToScreenPoint (btnC1.transform.localPosition);
		Vector3 _btnC2WorldPosition = UnityEngine.Camera.main.WorldToScreenPoint (btnC2.transform.localPosition);
		Vector3 _btnC3WorldPosition = UnityEngine.Camera.main.WorldToScreenPoint (btnC3.transform.localPosition);
		
		PhoenixDebug.LogErrorFormat ("CTRL LAYOUT", "dPad Percentage: {0} | {1}", _dPadWorldPosition.x / Screen.width, _dPadWorldPosition.y / Screen.height);
		// Subtracting from 1 turns a left-origin screen x into distance from the right edge. A
		// button at x = 1800 on a 1920-wide screen logs 1 − 0.9375 = 0.0625.
		PhoenixDebug.LogErrorFormat ("CTRL LAYOUT", "btnA Percentage: {0} | {1}", 1 - _btnAWorldPosition.x / Screen.width, _btnAWorldPosition.y / Screen.height);
		PhoenixDebug.LogErrorFormat ("CTRL LAYOUT", "btnB Percentage: {0} | {1}", 1 - _btnBWorldPosition.x / Screen.width, _btnBWorldPosition.y / Screen.height);
		PhoenixDebug.LogErrorFormat ("CTRL LAYOUT", "btnC Percentage: {0} | {1}", 1 - _btnCWorldPosition.x / Screen.width, _btnCWorldPosition.y / Screen.height);
		PhoenixDebug.LogErrorFormat ("CTRL LAYOUT", "btnX Percentage: {0} | {1}", 1 - _btnXWorldPosition.x / Screen.width, _btnXWorldPosition.y / Screen.height);
		PhoenixDebug.LogErrorFormat ("CTRL LAYOUT", "btnY Percentage: {0} | {1}", 1 - _btnYWorldPosition.x / Screen.width, _btnYWorldPosition.y / Screen.height);
		PhoenixDebug.LogErrorFormat ("CTRL LAYOUT", "btnZ Percentage: {0} | {1}", 1 - _btnZWorldPosition.x / Screen.width, _btnZWorldPosition.y / Screen.height);
		PhoenixDebug.LogErrorFormat ("CTRL LAYOUT", "btnC1 Percentage: {0} | {1}", 1 - _btnC1WorldPosition.x / Screen.width, _btnC1WorldPosition.y / Screen.height);
		PhoenixDebug.LogErrorFormat ("CTRL LAYOUT", "btnC2 Percentage: {0} | {1}", 1 - _btnC2WorldPosition.x / Screen.width, _btnC2WorldPosition.y / Screen.height);
		PhoenixDebug.LogErrorFormat ("CTRL LAYOUT", "btnC3 Percentage: {0} | {1}", 1 - _btnC3WorldPosition.x / Screen.width, _btnC3WorldPosition.y / Screen.height);
	}

	/// <summary>
	/// Reads every layout preference and applies it to the controls. Steps run in this order:
	/// layout, stick style, positions, hiding of unused buttons, telling the PhoenixManager,
	/// sprites, opacity, then sizes. Values not found in PlayerPrefs fall back to the given
	/// defaults.
	/// </summary>
	public void ApplyControllerLayout ()
	{
		// A missing preference means the 3-button layout.
		int _currentLayout = PlayerPrefs.GetInt ("KEY_BUTTON_LAYOUT", (int) LayoutButton.Button3);
        PhoenixDebug.LogError("CONTROL", "LOAD BUTTON CONFIG: "+ _currentLayout);
		if (_currentLayout == (int) LayoutButton.Button3) {
			// Invoke calls the method by its string name after half a second, so renaming
			// Set3ButtonLayout silently stops this delayed call.
			Invoke ("Set3ButtonLayout", 0.5f);
		}
		
		// HQ turns the d-pad into a free analog stick with the loaded knob and ring sprites. LQ
		// snaps the stick to eight directions, clears the knob sprite and draws the style's d-pad
		// image as the ring. Any other stored value changes neither setting.
		int _controllerStyle = PlayerPrefs.GetInt ("KEY_CONTROLLER_STYLE", (int) GraphicsType.LQ);
		if (_controllerStyle == (int) GraphicsType.HQ) {
			dPad.snapAngles = TouchControl.SnapAngles.None;
			dPad.knob.IdleSprite = stickKnob;
			dPad.knob.BusySprite = stickKnob;
			dPad.ring.IdleSprite = stickRing;
			dPad.ring.BusySprite = stickRing;
		} else 
        if (_controllerStyle == (int) GraphicsType.LQ) {
			dPad.snapAngles = TouchControl.SnapAngles.Eight;
			dPad.knob.IdleSprite = null;
			dPad.knob.BusySprite = null;
			dPad.ring.IdleSprite = controllerStyles [_controllerStyle].dPad;
			dPad.ring.BusySprite = controllerStyles [_controllerStyle].dPad;
		}
		
		// Runs again here so the fallback positions match the screen ratio at the time of this
		// call, not only the ratio at enable.
		SelectDefaultParameters ();
		
		// Saved offsets are stored as screen fractions, not pixels, so they carry across
		// resolutions with the same aspect ratio.
		Vector3 _dPadPosition = new Vector3 (PlayerPrefs.GetFloat ("dpad_offset_x", DPAD_DEF.x), PlayerPrefs.GetFloat ("dpad_offset_y", DPAD_DEF.y), 0);
		string _dPadSide = PlayerPrefs.GetString ("dpad_side", "L");
		if (_dPadSide == "L"){
			dPad.Anchor = TouchControlAnchor.BottomLeft;
		} else {
			// On the right side the stored distance from the right edge is negated so that, from
			// the bottom-right anchor, the control moves inward toward the screen centre.
			_dPadPosition.x *= -1;
			dPad.Anchor = TouchControlAnchor.BottomRight;
		}
		dPad.OffsetUnitType = TouchUnitType.Pixels;
		// Converts the fractions to pixels for the current screen. With the 4:3 d-pad default on
		// 1024×768: 0.1409224 × 1024 ≈ 144.3 px across and 0.1879883 × 768 ≈ 144.4 px up.
		dPad.Offset = new Vector2 (_dPadPosition.x * Screen.width, _dPadPosition.y * Screen.height);

        // Buttons default to the right side, unlike the d-pad. For example, btnA's 16:9 default on
        // 1920×1080 becomes (−460.6, 108.4) pixels from the bottom-right corner.
        Vector3 _btnAPosition = new Vector3(PlayerPrefs.GetFloat("btn_a_offset_x", BTNA_DEF.x), PlayerPrefs.GetFloat("btn_a_offset_y", BTNA_DEF.y), 0);
		string _btnASide = PlayerPrefs.GetString ("btn_a_side", "R");
		if (_btnASide == "R"){
			_btnAPosition.x *= -1;
			btnA.Anchor = TouchControlAnchor.BottomRight;
		} else {
			btnA.Anchor = TouchControlAnchor.BottomLeft;
		}
		btnA.OffsetUnitType = TouchUnitType.Pixels;
		btnA.Offset = new Vector2 (_btnAPosition.x * Screen.width, _btnAPosition.y * Screen.height);
		
		Vector3 _btnBPosition = new Vector3 (PlayerPrefs.GetFloat ("btn_b_offset_x", BTNB_DEF.x), PlayerPrefs.GetFloat ("btn_b_offset_y", BTNB_DEF.y), 0);
        string _btnBSide = PlayerPrefs.GetString ("btn_b_side", "R");
		if (_btnBSide == "R"){
			_btnBPosition.x *= -1;
			btnB.Anchor = TouchControlAnchor.BottomRight;
		} else {
			btnB.Anchor = TouchControlAnchor.BottomLeft;
		}
		btnB.OffsetUnitType = TouchUnitType.Pixels;
		btnB.Offset = new Vector2 (_btnBPosition.x * Screen.width, _btnBPosition.y * Screen.height);
		
		Vector3 _btnCPosition = new Vector3 (PlayerPrefs.GetFloat ("btn_c_offset_x", BTNC_DEF.x), PlayerPrefs.GetFloat ("btn_c_offset_y", BTNC_DEF.y), 0);
		string _btnCSide = PlayerPrefs.GetString ("btn_c_side", "R");
		if (_btnCSide == "R"){
			_btnCPosition.x *= -1;
			btnC.Anchor = TouchControlAnchor.BottomRight;
		} else {
			btnC.Anchor = TouchControlAnchor.BottomLeft;
		}
		btnC.OffsetUnitType = TouchUnitType.Pixels;
		btnC.Offset = new Vector2 (_btnCPosition.x * Screen.width, _btnCPosition.y * Screen.height);
		
		// X, Y and Z are placed from preferences only for the 6-button layout. For every other
		// layout value they get fixed percent-unit offsets instead and keep their current anchors.
		if (_currentLayout == (int) LayoutButton.Button6) {
			Vector3 _btnXPosition = new Vector3 (PlayerPrefs.GetFloat ("btn_x_offset_x", BTNX_DEF.x), PlayerPrefs.GetFloat ("btn_x_offset_y", BTNX_DEF.y), 0);
			string _btnXSide = PlayerPrefs.GetString ("btn_x_side", "R");
			if (_btnXSide == "R"){
				_btnXPosition.x *= -1;
				btnX.Anchor = TouchControlAnchor.BottomRight;
			} else {
				btnX.Anchor = TouchControlAnchor.BottomLeft;
			}
			btnX.OffsetUnitType = TouchUnitType.Pixels;
			btnX.Offset = new Vector2 (_btnXPosition.x * Screen.width, _btnXPosition.y * Screen.height);
			
			Vector3 _btnYPosition = new Vector3 (PlayerPrefs.GetFloat ("btn_y_offset_x", BTNY_DEF.x), PlayerPrefs.GetFloat ("btn_y_offset_y", BTNY_DEF.y), 0);
			string _btnYSide = PlayerPrefs.GetString ("btn_y_side", "R");
			if (_btnYSide == "R"){
				_btnYPosition.x *= -1;
				btnY.Anchor = TouchControlAnchor.BottomRight;
			} else {
				btnY.Anchor = TouchControlAnchor.BottomLeft;
			}
			btnY.OffsetUnitType = TouchUnitType.Pixels;
			btnY.Offset = new Vector2 (_btnYPosition.x * Screen.width, _btnYPosition.y * Screen.height);
			
			Vector3 _btnZPosition = new Vector3 (PlayerPrefs.GetFloat ("btn_z_offset_x", BTNZ_DEF.x), PlayerPrefs.GetFloat ("btn_z_offset_y", BTNZ_DEF.y), 0);
			string _btnZSide = PlayerPrefs.GetString ("btn_z_side", "R");
			if (_btnZSide == "R"){
				_btnZPosition.x *= -1;
				btnZ.Anchor = TouchControlAnchor.BottomRight;
			} else {
				btnZ.Anchor = TouchControlAnchor.BottomLeft;
			}
			btnZ.OffsetUnitType = TouchUnitType.Pixels;
			btnZ.Offset = new Vector2 (_btnZPosition.x * Screen.width, _btnZPosition.y * Screen.height);
		} else {
			btnX.OffsetUnitType = TouchUnitType.Percent;
			btnX.Offset = new Vector2 (1.1f, 0);
			btnY.OffsetUnitType = TouchUnitType.Percent;
			btnY.Offset = new Vector2 (1.2f, 0);
			btnZ.OffsetUnitType = TouchUnitType.Percent;
			btnZ.Offset = new Vector2 (1.3f, 0);
		}
		
		// C1-C3 disabled
		btnC1.OffsetUnitType = TouchUnitType.Percent;
		btnC1.Offset = new Vector2 (1.1f, 0);
		btnC2.OffsetUnitType = TouchUnitType.Percent;
		btnC2.Offset = new Vector2 (1.2f, 0);
		btnC3.OffsetUnitType = TouchUnitType.Percent;
		btnC3.Offset = new Vector2 (1.3f, 0);

		// Unlike X, Y and Z, which stay active at their parked offsets, these three are also
		// deactivated. Sprites, colours and sizes are still assigned to them below.
		btnC1.gameObject.SetActive (false);
		btnC2.gameObject.SetActive (false);
		btnC3.gameObject.SetActive (false);

		// Passes the loaded layout value on if a PhoenixManager exists. For the 3-button layout
		// the delayed Set3ButtonLayout sends the same value again half a second later.
		PhoenixManager _phoenixManager = FindObjectOfType<PhoenixManager> ();
		if (_phoenixManager != null) {
			_phoenixManager.SetButtonLayout (_currentLayout);
		}
		
		// For the non-HQ style, the ring's eight directional pressed sprites are filled clockwise
		// from up: Up, Up-Right, Right, Down-Right, Down, Down-Left, Left, Up-Left. BusySprites
		// must therefore hold at least eight slots. The HQ stick leaves them untouched.
		if (_controllerStyle != (int) GraphicsType.HQ) {
			dPad.ring.IdleSprite = controllerStyles [_controllerStyle].dPad;
			dPad.ring.BusySprite = controllerStyles [_controllerStyle].dPad;
			dPad.ring.BusySprites [0] = controllerStyles [_controllerStyle].dPad_Up;
			dPad.ring.BusySprites [1] = controllerStyles [_controllerStyle].dPad_Up_Right;
			dPad.ring.BusySprites [2] = controllerStyles [_controllerStyle].dPad_Right;
			dPad.ring.BusySprites [3] = controllerStyles [_controllerStyle].dPad_Down_Right;
			dPad.ring.BusySprites [4] = controllerStyles [_controllerStyle].dPad_Down;
			dPad.ring.BusySprites [5] = controllerStyles [_controllerStyle].dPad_Down_Left;
			dPad.ring.BusySprites [6] = controllerStyles [_controllerStyle].dPad_Left;
			dPad.ring.BusySprites [7] = controllerStyles [_controllerStyle].dPad_Up_Left;
		} else {

		}
		
		// Every button takes its idle and pressed sprites from the selected style, whether that
		// style is HQ or LQ.
		btnA.button.IdleSprite = controllerStyles [_controllerStyle].buttonA;
		btnA.button.BusySprite = controllerStyles [_controllerStyle].buttonA_Pressed;
		btnB.button.IdleSprite = controllerStyles [_controllerStyle].buttonB;
		btnB.button.BusySprite = controllerStyles [_controllerStyle].buttonB_Pressed;
		btnC.button.IdleSprite = controllerStyles [_controllerStyle].buttonC;
		btnC.button.BusySprite = controllerStyles [_controllerStyle].buttonC_Pressed;
		
		btnX.button.IdleSprite = controllerStyles [_controllerStyle].buttonX;
		btnX.button.BusySprite = controllerStyles [_controllerStyle].buttonX_Pressed;
		btnY.button.IdleSprite = controllerStyles [_controllerStyle].buttonY;
		btnY.button.BusySprite = controllerStyles [_controllerStyle].buttonY_Pressed;
		btnZ.button.IdleSprite = controllerStyles [_controllerStyle].buttonZ;
		btnZ.button.BusySprite = controllerStyles [_controllerStyle].buttonZ_Pressed;
		
		btnC1.button.IdleSprite = controllerStyles [_controllerStyle].buttonC1;
		btnC1.button.BusySprite = controllerStyles [_controllerStyle].buttonC1_Pressed;
		btnC2.button.IdleSprite = controllerStyles [_controllerStyle].buttonC2;
		btnC2.button.BusySprite = controllerStyles [_controllerStyle].buttonC2_Pressed;
		btnC3.button.IdleSprite = controllerStyles [_controllerStyle].buttonC3;
		btnC3.button.BusySprite = controllerStyles [_controllerStyle].buttonC3_Pressed;
		
		// Start only receives sprites here. Its colour and size are not changed by this method.
		buttonStart.button.IdleSprite = controllerStyles [_controllerStyle].buttonStart;
		buttonStart.button.BusySprite = controllerStyles [_controllerStyle].buttonStart_Pressed;
		
		// Opacity becomes the alpha of a white tint, so the sprite colours are unchanged and only
		// the transparency follows the saved value. The default is 1, fully opaque.
		float _opacity = PlayerPrefs.GetFloat ("KEY_CONTROLLER_OPACITY", 1);
		dPad.ring.IdleColor = new Color (1, 1, 1, _opacity);
		dPad.ring.BusyColor = new Color (1, 1, 1, _opacity);
		dPad.knob.IdleColor = new Color (1, 1, 1, _opacity);
		dPad.knob.BusyColor = new Color (1, 1, 1, _opacity);
		btnA.button.IdleColor = new Color (1, 1, 1, _opacity);
		btnA.button.BusyColor = new Color (1, 1, 1, _opacity);
		btnB.button.IdleColor = new Color (1, 1, 1, _opacity);
		btnB.button.BusyColor = new Color (1, 1, 1, _opacity);
		btnC.button.IdleColor = new Color (1, 1, 1, _opacity);
		btnC.button.BusyColor = new Color (1, 1, 1, _opacity);
		btnX.button.IdleColor = new Color (1, 1, 1, _opacity);
		btnX.button.BusyColor = new Color (1, 1, 1, _opacity);
		btnY.button.IdleColor = new Color (1, 1, 1, _opacity);
		btnY.button.BusyColor = new Color (1, 1, 1, _opacity);
		btnZ.button.IdleColor = new Color (1, 1, 1, _opacity);
		btnZ.button.BusyColor = new Color (1, 1, 1, _opacity);
		btnC1.button.IdleColor = new Color (1, 1, 1, _opacity);
		btnC1.button.BusyColor = new Color (1, 1, 1, _opacity);
		btnC2.button.IdleColor = new Color (1, 1, 1, _opacity);
		btnC2.button.BusyColor = new Color (1, 1, 1, _opacity);
		btnC3.button.IdleColor = new Color (1, 1, 1, _opacity);
		btnC3.button.BusyColor = new Color (1, 1, 1, _opacity);
		
		
		// Each control's size is its base size times its own saved scale. A d-pad scale of 1.5
		// gives a ring of 0.06 × 1.5 = 0.09 and a knob of 0.05 × 1.5 = 0.075.
		float _dpadScale = PlayerPrefs.GetFloat ("dpad_scale", 1);
		dPad.ring.Size = new Vector2 (dPadRingSize * _dpadScale, dPadRingSize * _dpadScale);
		dPad.knob.Size = new Vector2 (dPadKnobSize * _dpadScale, dPadKnobSize * _dpadScale);

		// A, B and C use the larger base size. A scale of 2 gives 0.027 × 2 = 0.054.
		float _btnAScale = PlayerPrefs.GetFloat ("btn_a_scale", 1);
		btnA.button.Size = new Vector2 (bigButtonSize * _btnAScale, bigButtonSize * _btnAScale);
		
		float _btnBScale = PlayerPrefs.GetFloat ("btn_b_scale", 1);
		btnB.button.Size = new Vector2 (bigButtonSize * _btnBScale, bigButtonSize * _btnBScale);
		
		float _btnCScale = PlayerPrefs.GetFloat ("btn_c_scale", 1);
		btnC.button.Size = new Vector2 (bigButtonSize * _btnCScale, bigButtonSize * _btnCScale);
		
		// X, Y, Z and the C buttons use the smaller base size, 0.0216, which is 0.8 of the big
		// one.
		float _btnXScale = PlayerPrefs.GetFloat ("btn_x_scale", 1);
		btnX.button.Size = new Vector2 (smallButtonSize * _btnXScale, smallButtonSize * _btnXScale);
		
		float _btnYScale = PlayerPrefs.GetFloat ("btn_y_scale", 1);
		btnY.button.Size = new Vector2 (smallButtonSize * _btnYScale, smallButtonSize * _btnYScale);
		
		float _btnZScale = PlayerPrefs.GetFloat ("btn_z_scale", 1);
		btnZ.button.Size = new Vector2 (smallButtonSize * _btnZScale, smallButtonSize * _btnZScale);
		
		float _btnC1Scale = PlayerPrefs.GetFloat ("btn_c1_scale", 1);
		btnC1.button.Size = new Vector2 (smallButtonSize * _btnC1Scale, smallButtonSize * _btnC1Scale);
		
		float _btnC2Scale = PlayerPrefs.GetFloat ("btn_c2_scale", 1);
		btnC2.button.Size = new Vector2 (smallButtonSize * _btnC2Scale, smallButtonSize * _btnC2Scale);
		
		float _btnC3Scale = PlayerPrefs.GetFloat ("btn_c3_scale", 1);
		btnC3.button.Size = new Vector2 (smallButtonSize * _btnC3Scale, smallButtonSize * _btnC3Scale);
	}
	
	/// <summary>
	/// Reached only through the delayed Invoke. It looks up the PhoenixManager when it runs, not
	/// when it was scheduled, and does nothing if none exists then.
	/// </summary>
	void Set3ButtonLayout ()
	{
		PhoenixManager _phoenixManager = FindObjectOfType<PhoenixManager>();
		if (_phoenixManager != null) {
			_phoenixManager.SetButtonLayout((int) LayoutButton.Button3);
		}
	}
	
	/// <summary>
	/// One complete sprite set for the controls. Being serializable lets the controllerStyles array
	/// also be filled in the inspector, although LoadTextures replaces the LQ and HQ entries.
	/// </summary>
	[System.Serializable]
	public class ControllerStyle
	{
		public Sprite dPad;
		
		/// <summary>
		/// The eight direction sprites are read from the array in the order Up, Down, Left, Right,
		/// Up-Left, Up-Right, Down-Left, Down-Right. ApplyControllerLayout reorders them clockwise
		/// when it fills the ring.
		/// </summary>
		public Sprite dPad_Up;
		
		public Sprite dPad_Down;
		
		public Sprite dPad_Left;
		
		public Sprite dPad_Right;
		
		public Sprite dPad_Up_Left;

		public Sprite dPad_Up_Right;

		public Sprite dPad_Down_Left;

		public Sprite dPad_Down_Right;
		
		public Sprite buttonA;
		
		public Sprite buttonA_Pressed;
		
		public Sprite buttonB;
		
		public Sprite buttonB_Pressed;
		
		public Sprite buttonC;
		
		public Sprite buttonC_Pressed;
		
		public Sprite buttonX;
		
		public Sprite buttonX_Pressed;
		
		public Sprite buttonY;
		
		public Sprite buttonY_Pressed;
		
		public Sprite buttonZ;
		
		public Sprite buttonZ_Pressed;
		
		public Sprite buttonStart;
		
		public Sprite buttonStart_Pressed;
		
		public Sprite buttonC1;
		
		public Sprite buttonC1_Pressed;
		
		public Sprite buttonC2;
		
		public Sprite buttonC2_Pressed;
		
		public Sprite buttonC3;
		
		public Sprite buttonC3_Pressed;
		
		/// <summary>
		/// Maps array positions 0 to 28 to fields. An array shorter than 29 entries throws
		/// IndexOutOfRangeException partway through, and any extra entries are ignored.
		/// </summary>
		public ControllerStyle (Sprite[] listSprite)
		{
			dPad = listSprite[0];
			
			dPad_Up = listSprite[1];
			dPad_Down = listSprite[2];
			dPad_Left = listSprite[3];
			dPad_Right = listSprite[4];
			dPad_Up_Left = listSprite[5];
			dPad_Up_Right = listSprite[6];
			dPad_Down_Left = listSprite[7];
			dPad_Down_Right = listSprite[8];
			
			// From index 9 on, the sprites come in idle/pressed pairs: A, B, C, X, Y, Z, Start,
			// then C1 to C3.
			buttonA = listSprite[9];
			buttonA_Pressed = listSprite[10];
			
			buttonB = listSprite[11];
			buttonB_Pressed = listSprite[12];
			
			buttonC = listSprite[13];
			buttonC_Pressed = listSprite[14];
			
			buttonX = listSprite[15];
			buttonX_Pressed = listSprite[16];
			
			buttonY = listSprite[17];
			buttonY_Pressed = listSprite[18];
			
			buttonZ = listSprite[19];
			buttonZ_Pressed = listSprite[20];
			
			buttonStart = listSprite[21];
			buttonStart_Pressed = listSprite[22];
			
			buttonC1 = listSprite[23];
			buttonC1_Pressed = listSprite[24];
			
			buttonC2 = listSprite[25];
			buttonC2_Pressed = listSprite[26];
			
			buttonC3 = listSprite[27];
			buttonC3_Pressed = listSprite[28];
		}
	}
}
