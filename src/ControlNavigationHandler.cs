/*
 * Drives controller navigation for UI screens. It keeps one persistent handler, loads a JSON table
 * that maps screen names to the index of the button to select first, and moves a highlight frame
 * onto whatever EventSystemV2 has selected. SetNewStateName must be called with a screen root
 * before any start selection is applied; it looks the screen up in the table and selects its start
 * button. Update watches the selection each frame while a non-touch device is active, playing a
 * select sound and moving the highlight, and hides the highlight otherwise. Buttons inside a
 * ScrollRect are scrolled in proportion to their position in the list.
 */
using UnityEngine;
using MiniJSON;
using System.Collections.Generic;
using Zenject;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using InControl;
using MyClasses;

public class ControlNavigationHandler : MonoBehaviour
{
	/// <summary>
	/// Template cloned once, on first use, into highLightObject; that single instance is then moved
	/// between buttons.
	/// </summary>
	[SerializeField] GameObject perfabHighlight;
	[Inject] protected GameManager gameManager;
	[Inject] protected AudioController audioController;

	public GameManager GameManager
	{
		get { return gameManager; }
		set { gameManager = value; }
	}

	public AudioController AudioController
	{
		get { return audioController; }
		set { audioController = value; }
	}

	// Use this for initialization
	void Awake()
	{
		DontDestroyOnLoad(this);

		// A later Awake on another copy overwrites _instance, so Instance returns the most
		// recently woken handler.
		_instance = this;
		LoadBaseData();
	}

	// Update is called once per frame
	void Update()
	{
		// Device names "None" and "Touch Input Device" count as no controller and route to the
		// hide branch below.
		if (EventSystemV2.ESV2 != null && InControl.InputManager.ActiveDevice.Name != "None" && InControl.InputManager.ActiveDevice.Name != "Touch Input Device")
		{
			// Reacts only when the selection differs from the last highlighted button, so the
			// sound plays once per move rather than every frame.
			if (EventSystemV2.ESV2.currentSelectedGameObject != null &&
				  currentButton != EventSystemV2.ESV2.currentSelectedGameObject)
			{
				if (gameManager.SOUND_ENABLE)
				{
					this.AudioController.PlaySfx(SFX_ID.SELECT);
				}

				UpdateHighLightObject(EventSystemV2.ESV2.currentSelectedGameObject);
			}
		}
		else
		{
			if (currentButton != null)
			{
				UpdateHighLightObject(null);
			}
		}
	}
	[SerializeField] Vector3 deltaClose;
	[SerializeField] Vector3 deltaSignUp;
	GameObject highLightObject;
	void UpdateHighLightObject(GameObject a_object)
	{
		currentButton = a_object;
		if (a_object == null)
		{
			if (highLightObject == null)
			{
				highLightObject = Instantiate(perfabHighlight);
			}
			highLightObject.SetActive(false);
			highLightObject.transform.SetParent(this.transform);
			// The event system may be gone already (this branch also runs without one).
			if (EventSystemV2.ESV2 != null)
			{
				EventSystemV2.ESV2.SetSelectedGameObject(null);
			}
		}
		else
		{
			if (highLightObject == null)
			{
				highLightObject = Instantiate(perfabHighlight);
			}
			highLightObject.SetActive(true);
			// Auto-scrolling is skipped while the screen is touched or the left mouse button is
			// held, and for the scene-level Canvas state.
			if (Input.touchCount == 0 && !Input.GetMouseButton(0) && currentState.name != "Canvas")
			{
				CheckAndScrollFocus(a_object);
			}
			highLightObject.transform.SetParent(a_object.transform);
			var rt = a_object.GetComponent<RectTransform>();
			highLightObject.GetComponent<RectTransform>().pivot = rt.pivot;
			// Anchors stretched over the parent make sizeDelta an amount added to the button's
			// size rather than an absolute size.
			highLightObject.GetComponent<RectTransform>().anchorMin = Vector2.zero;
			highLightObject.GetComponent<RectTransform>().anchorMax = Vector2.one;
			highLightObject.transform.localScale = Vector3.one;
			highLightObject.GetComponent<RectTransform>().position = a_object.transform.position;
			if (a_object.name == "Close")
			{
				var hrt1 = highLightObject.GetComponent<RectTransform>();
				hrt1.position += deltaClose;
			}
			else if (a_object.name == "SignUp")
			{
				var hrt1 = highLightObject.GetComponent<RectTransform>();
				hrt1.position += deltaSignUp;
			}
			// With sizeOver 15 and a 200x50 button, the highlight becomes 215x65, growing around
			// the copied pivot.
			highLightObject.GetComponent<RectTransform>().sizeDelta = Vector2.one * sizeOver;
		}
	}
	[SerializeField] int sizeOver = 15;
	private bool istouching = true;

	private void CheckAndScrollFocus(GameObject a_object)
	{
		ScrollRect scrollRect = null;
		if (a_object.transform.parent.parent == null)
		{
			return;
		}
		scrollRect = a_object.transform.parent.parent.GetComponent<ScrollRect>();
		if (scrollRect != null)
		{
			// The button list is re-read only when a different ScrollRect is reached; it covers
			// Buttons under the focused button's parent.
			if (sr != scrollRect)
			{
				sr = scrollRect;
				buttons = a_object.transform.parent.GetComponentsInChildren<Button>();
			}
		}
		else
		{
			return;
		}
		if (buttons.Length <= 1)
		{
			return;
		}
		// A float index keeps the division fractional. With 5 buttons, index 0 gives 1 (top),
		// index 2 gives 1 - 2/4 = 0.5, and index 4 gives 0 (bottom).
		float buttonIndex = System.Array.IndexOf(buttons, a_object.GetComponent<Button>());
		sr.verticalNormalizedPosition = 1 - buttonIndex / (buttons.Length - 1);
	}
	private void OnChangeCamera(Scene scene, LoadSceneMode loadscenemode)
	{
		this.GetComponent<Canvas>().worldCamera = Camera.main;
	}

	#region "Control Navigation"
	public void SetNewStateName(GameObject a_state)
	{
		currentState = a_state;
		UpdateControlNavigate(currentState);
	}

	const string controlnavigationfile = "Configs/controlnavigationfile";
	GameObject currentState, currentButton;
	Dictionary<string, object> listBtnInStateDefault;
	private static ControlNavigationHandler _instance;
	public static ControlNavigationHandler Instance
	{
		get
		{
			return _instance;
		}
	}

	ScrollRect sr;
	Button[] buttons;

	bool LoadBaseData()
	{
		var config = Resources.Load(controlnavigationfile) as TextAsset;

		// An empty config turns navigation off for the whole session. A missing resource would
		// make config null and throw here.
		if (config.text == string.Empty)
		{
			this.gameObject.SetActive(false);
			return false;
		}

		// Expected shape is screen-name keys with integer start indexes, such as {"Options": 2}; a
		// top level that is not an object leaves the table null.
		listBtnInStateDefault = Json.Deserialize(config.text) as Dictionary<string, object>;
		if (listBtnInStateDefault == null)
		{
			return false;
		}

		return true;
	}

	bool UpdateControlNavigate(GameObject a_state)
	{
		Button[] allbuttons = a_state.GetComponentsInChildren<Button>();
		string statename = a_state.name;
		// The root Canvas stands for the whole scene, so it is looked up under the active scene's
		// name.
		if (statename == "Canvas")
		{
			statename = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
		}
		try
		{
			int startIndex = -1;
			// A missing key throws and is swallowed below, leaving the selection as it was; a
			// value that does not parse sets startIndex to 0 through TryParse.
			int.TryParse(listBtnInStateDefault[statename].ToString(), out startIndex);
			if (startIndex >= 0)
			{
				// Indexes past the end clamp to the last button, so index 7 with 3 buttons selects
				// index 2.
				if (startIndex > allbuttons.Length - 1)
				{
					startIndex = allbuttons.Length - 1;
				}
				if (InputManager.ActiveDevice.Name != "None")
				{
					EventSystemV2.ESV2.SetSelectedGameObject(allbuttons[startIndex].gameObject);
				}
				EventSystemV2.ESV2.firstSelectedGameObject = allbuttons[startIndex].gameObject;
			}
			else
			{
				// Cancel
				EventSystemV2.ESV2.SetSelectedGameObject(null);
				// A negative index in the table clears both the current and the first selection
				// for that screen.
				EventSystemV2.ESV2.firstSelectedGameObject = null;
			}
		}
		catch (System.Exception)
		{

		}

		return false;
	}
	#endregion
}
