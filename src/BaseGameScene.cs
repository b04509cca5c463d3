/*
 * Base scene behaviour that manages a stack of dialogs on one canvas, a dimming overlay beneath
 * the top dialog, sound helpers and a few system prompts. A dialog opened before the scene has
 * loaded is queued with its data and replayed by OnLoaded once isLoaded is set. A loaded AddDialog
 * sends the scene or the old top dialog to the background, pushes the new dialog, parents it to
 * the canvas and brings it forward. The close methods call OnClose, pop the stack, restore the
 * next dialog or the scene to the foreground and destroy the closed object after 0.5 seconds. The
 * update and location prompts poll every half second until a confirmation dialog can be created,
 * then wire its buttons to callbacks in this class.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using MyClasses;
using Zenject;

public abstract class BaseGameScene : MonoBehaviour {

	[Serializable] public class BaseGameSceneLoadEvent : UnityEvent <string>{}

	/// <summary>
	/// Set only by OnLoaded; until then AddDialog queues requests in preservedDialogs instead of
	/// showing them.
	/// </summary>
	protected bool isLoaded;
	/// <summary>
	/// Cleared when the first dialog is pushed over the scene, set again when the stack empties on
	/// close.
	/// </summary>
	protected bool isForeground;
    public Image background;
    public Canvas canvas;
    protected Image overlayImg;
    protected GameObject overlay;
    /// <summary>
    /// Static, so every scene's overlay uses the same colour; the 0.6 alpha is later multiplied by
    /// the renderer alpha that UpdateOverlay fades.
    /// </summary>
    public static Color overlayColor = new Color(0.03921569f, 0.03921569f, 0.03921569f, 0.6f);

	// Zenject
	[Inject] protected GameManager gameManager;
	[Inject] protected ISceneController sceneController;
	[Inject] protected AudioController audioController;

    protected GameSceneComponent gameSceneComponent;
	public bool IsLoaded { get { return isLoaded; } }
	public bool IsForeground { get { return isForeground; } }
	public virtual bool IsGame { get { return false; } }

    protected DialogConfirmation dialogForceUpdateNewVersion;
    protected bool isCallingShowDialogUpdate;

    protected DialogConfirmation dialogLocationDeclaration;
	protected bool isCallingLocationDeclaration;

	[SerializeField]
	protected BaseGameSceneLoadEvent onLoadEvent = new BaseGameSceneLoadEvent();

	/// <summary>
	/// Holds a deferred AddDialog request so it can be replayed later with the same data.
	/// </summary>
	protected struct DialogItem {
		public BaseGameDialog dialog;
		public string data;
	}

	/// <summary>
	/// The top is the foreground dialog; everything below it has been sent to the background and
	/// usually hidden.
	/// </summary>
	protected Stack <BaseGameDialog> dStack = new Stack <BaseGameDialog>();
	protected List <DialogItem> preservedDialogs = new List <DialogItem>();
	/// <summary>
	/// Scratch list used only inside CloseAllDialog and cleared before it returns.
	/// </summary>
	protected List <BaseGameDialog> restoredDialogs = new List <BaseGameDialog> ();

	public GameManager GameManager { get { return this.gameManager; } set { this.gameManager = value; } }
	public ISceneController SceneController { get { return this.sceneController; } set { this.sceneController = value; } }
	public AudioController AudioController { get { return this.audioController; } set { this.audioController = value; } }
	public GameSceneComponent GameSceneComponent { get { return this.gameSceneComponent; } set { this.gameSceneComponent = value; } }

	public void PlayMusic(AudioClip clip)
	{
        // Music and sfx are skipped when sound is off; StopMusic and SetMusicVolume run
        // regardless.
        if (!gameManager.SOUND_ENABLE)
        {
            return;
        }
		this.audioController.PlayMusic(clip);
	}

	public void StopMusic()
	{
		this.audioController.StopMusic();
	}

    public void SetMusicVolume(float value)
    {
        this.audioController.SetMusicValue(value);
    }

	public void PlaySfx(AudioClip clip)
	{
        if (!gameManager.SOUND_ENABLE)
        {
            return;
        }
		this.audioController.PlaySfx(clip);
	}

    #region Scene Events

	public interface IBaseGameSceneOnLoad {
		void OnSceneLoadFinished(string data = "");
	}

	public virtual void OnLoaded(string data){
        if (canvas == null)
        {
            // The canvas is looked up as a root object named "Canvas" when none is assigned;
            // failure is only logged.
            GameObject canvasObject = MyUtilities.FindRootObject("Canvas");
            if (canvasObject != null) {
                canvas = canvasObject.GetComponent <Canvas>();
            }
            if (canvas == null)
            {
                PhoenixDebug.LogError("Canvas == null");
            }
        }
		// Event call-out.
		if (this.onLoadEvent != null) {
			this.onLoadEvent.Invoke(data);
		}
		// isLoaded must be true before the replay below, otherwise AddDialog would add the items
		// back into the list being iterated and the foreach would throw.
		this.isLoaded = true;

		if (preservedDialogs.Count > 0) {
			foreach (var d in preservedDialogs) {
				AddDialog(d.dialog, d.data);
			}
			// Cleared so a second OnLoaded does not open the same dialogs again.
			preservedDialogs.Clear();
		}
	}

	public virtual void OnBackButtonPressed(){

	}

    #endregion

	public void AddDialog(BaseGameDialog dialog, string data)
	{
		// Before load, only the request is stored; no canvas lookup, overlay or lifecycle call
		// happens yet.
		if (!IsLoaded) {
			DialogItem dItem = new DialogItem () { dialog = dialog, data = data };
			preservedDialogs.Add (dItem);
			return;
		}

        if (canvas == null)
        {
            GameObject canvasObject = MyUtilities.FindRootObject("Canvas");
            if (canvasObject != null) {
                canvas = canvasObject.GetComponent <Canvas>();
            }
            if (canvas == null)
            {
                PhoenixDebug.LogError("Canvas == null");
            }
        }

        if (canvas != null)
        {
            if (dialog != null)
            {
                // With an empty stack the scene itself loses the foreground; otherwise the
                // previous top does and is deactivated, unless data equals "DoNotHideParent"
                // exactly (a longer string containing it still hides).
                if (dStack.Count == 0)
                {
                    OnBecomeBackground();
                }
                else
                {
                    dStack.Peek().OnBecomeBackground();
                    if (data != "DoNotHideParent")
                    {
                        dStack.Peek().OnHide();
                    }
                }

                dStack.Push(dialog);

                // Passing false keeps the dialog's local layout instead of preserving its world
                // position.
                dialog.transform.SetParent(canvas.transform, false);

                dialog.OnLoaded(data);
                dialog.OnBecomeForeground();
                dialog.OnShow();
            }
            else
            {
                PhoenixDebug.LogError("Cannot find BaseGameDialog in game object " + dialog.name);
            }

            // The overlay takes the dialog's current index and the dialog then moves last.
            // Example: children [A, B, D] with D new gives [A, B, Overlay, D], so only D sits
            // above the dim layer.
            UpdateOverlay(dialog.transform.GetSiblingIndex());
            dialog.transform.SetAsLastSibling();
        }
	}

    public Vector2 GetUIScreenSize()
    {
        if (canvas == null)
        {
            return Vector2.zero;
        }
        // A canvas without a CanvasScaler throws here; the catch logs it and returns zero.
        try
        {
            CanvasScaler scaler = canvas.GetComponent <CanvasScaler>();
            switch (scaler.uiScaleMode)
            {
                case CanvasScaler.ScaleMode.ConstantPixelSize:
                    {
                        // Constant pixel size draws each UI unit as scaleFactor screen pixels, so
                        // the screen pixels are divided by it; constant physical size multiplies
                        // them. Only ScaleWithScreenSize uses the reference resolution below.
                        return (new Vector2(Screen.width, Screen.height)) / scaler.scaleFactor;
                    }
                case CanvasScaler.ScaleMode.ConstantPhysicalSize:
                    {
                        return (new Vector2(Screen.width, Screen.height)) * scaler.scaleFactor;
                    }
                default:
                break;
            }

            // ScaleWithScreenSize path. Example: a 2400x1080 screen (aspect 2.222) with reference
            // 1280x720 gives (1280, 576) when matching width and (1600, 720) when matching height;
            // match 0.5 lerps to (1440, 648).
            float logWidth = Screen.width * 1.0f / Screen.height;
            float refX = scaler.referenceResolution.x;
            float refY = scaler.referenceResolution.y;
            float match = scaler.matchWidthOrHeight;

            Vector2 logWidthSize = new Vector2(refX, refX / logWidth);
            Vector2 logHeightSize = new Vector2(refY * logWidth, refY);

            return Vector2.Lerp(logWidthSize, logHeightSize, match);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return Vector2.zero;
        }
    }

    /// <summary>
    /// One overlay object per scene is created lazily and reused; index is ignored when the stack
    /// is empty.
    /// </summary>
    public void UpdateOverlay(int index)
    {
        if (dStack.Count > 0)
        {
            if (overlay == null)
            {
                // A 1x1 texture in overlayColor, turned into a sprite that is stretched to the
                // canvas size below.
                Texture2D texture = new Texture2D(1, 1);
                texture.SetPixel(0, 0, overlayColor);
                texture.Apply();
                overlay = new GameObject("Overlay");

                overlayImg = overlay.AddComponent <Image>();
                Rect rect = new Rect(0, 0, texture.width, texture.height);
                Sprite sprite = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f), 1);
                overlayImg.material.mainTexture = texture;
                overlayImg.sprite = sprite;
                Color c = overlayImg.color;
                overlayImg.color = c;
            }

            // The fade restarts from zero on every call, so each open or close that leaves dialogs
            // on the stack fades the dim layer in again over 0.4 seconds.
            overlayImg.canvasRenderer.SetAlpha(0.0f);
            overlayImg.CrossFadeAlpha(1.0f, 0.4f, false);
            // Blocking raycasts stops clicks from reaching UI under the open dialog.
            overlayImg.raycastTarget = true;
            overlay.transform.localScale = Vector3.one;
            overlay.GetComponent <RectTransform>().sizeDelta = canvas.GetComponent <RectTransform>().sizeDelta;
            overlay.transform.SetParent(canvas.transform, false);
            overlay.transform.SetSiblingIndex(index);
        }
        else if (overlay != null)
        {
            overlayImg.CrossFadeAlpha(0.0f, 0.2f, false);
            overlayImg.raycastTarget = false;
        }
    }

	/// <summary>
	/// Only the top dialog can be closed here; any other dialog, or a missing canvas, makes the
	/// call do nothing.
	/// </summary>
	public void CloseDialog(BaseGameDialog dialog, string data = "")
	{
		if (dStack.Count > 0 && dStack.Peek() == dialog && canvas != null)
        {
            dialog.OnClose(data);
			dStack.Pop();

			if (dStack.Count > 0) {
				UpdateOverlay(dStack.Peek().transform.GetSiblingIndex());
				dStack.Peek().transform.SetAsLastSibling();
				dStack.Peek().OnBecomeForeground();
				dStack.Peek().OnShow();

                // Moved last after the new top so the closing dialog stays drawn above it during
                // its close animation.
                dialog.transform.SetAsLastSibling();
			} else {
				UpdateOverlay(-1);
				OnBecomeForeground();
			}

			// The half-second delay leaves time for the Close animation started in OnClose.
			Destroy(dialog.gameObject, 0.5f);
		}
	}

	/// <summary>
	/// Used for the physical back button: a confirmation dialog gets its button handler instead of
	/// being popped here, and other dialogs close only when CanBeClosedByPhysicalBackBtn is true.
	/// </summary>
	public void CloseCurrentDialog(string data)
	{
		if (dStack.Count > 0 && canvas != null)
        {
            var currentDialog = dStack.Peek();
            if (currentDialog is DialogConfirmation)
            {
                (currentDialog as DialogConfirmation).OnButtonClicked();
            }
            else if (currentDialog.CanBeClosedByPhysicalBackBtn)
            {
                if (currentDialog.onClosePopDialogAction != null)
                {
                    // The callback receives this scene's GameObject, not the dialog's.
                    currentDialog.onClosePopDialogAction(gameObject);
                }

                currentDialog.OnClose(data);
                dStack.Pop();

                if (dStack.Count > 0)
                {
                    UpdateOverlay(dStack.Peek().transform.GetSiblingIndex());
                    dStack.Peek().transform.SetAsLastSibling();
                    dStack.Peek().OnBecomeForeground();
                    dStack.Peek().OnShow();
        
                    currentDialog.transform.SetAsLastSibling();
                }
                else
                {
                    UpdateOverlay(-1);
                    OnBecomeForeground();
                }

                Destroy(currentDialog.gameObject, 0.5f);
                // Any pending loading dialog is finished and cleared after a back-button close.
                if (GameManager.mLoadingDialog != null)
                {
                    GameManager.mLoadingDialog.FinishedLoading(string.Empty);
                    GameManager.mLoadingDialog = null;
                }
            }
		}
	}

	public void CloseAllDialog(BaseGameDialog dialog, string data)
	{
        // The close sound plays even when the guard below rejects the call.
        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.CLOSE);
        }
		// The top dialog is always closed, whatever its CanBeClosedIndirectly value. It is popped
		// here, so the loop below neither closes it again nor keeps it.
		if (dStack.Count > 0 && dStack.Peek() == dialog && canvas != null)
        {
            dialog.OnClose(data);
			Destroy(dialog.gameObject, 0.5f);
			dStack.Pop();
			// Lower dialogs are popped top first; those that refuse indirect closing are set aside
			// untouched.
			while (dStack.Count > 0) {
				dialog = dStack.Pop();
				if (dialog.CanBeClosedIndirectly) {
					dialog.OnClose(data);
					Destroy(dialog.gameObject, 0.5f);
				} else {
					restoredDialogs.Add(dialog);
				}
			}
			if (restoredDialogs.Count > 0) {
				// Pushing from the end restores the original order. Example: bottom-to-top [A, B,
				// C, D] with B and C kept gives restoredDialogs [C, B]; pushing B then C leaves C
				// on top.
				for (int n = restoredDialogs.Count - 1; n >= 0; n--) {
					dStack.Push(restoredDialogs[n]);
				}
				// Only the new top is shown; kept dialogs below it stay hidden until they reach
				// the top.
				var d = dStack.Peek();
				d.OnBecomeForeground();
				d.OnShow();
				UpdateOverlay(d.transform.GetSiblingIndex());
				d.transform.SetAsLastSibling();
				restoredDialogs.Clear();
				return;
			}
			UpdateOverlay(-1);
			OnBecomeForeground();
		}
	}

	public virtual void OnBecomeForeground()
	{
		this.isForeground = true;
        // Each foreground change registers this object with the controller-navigation handler.
        ControlNavigationHandler.Instance.SetNewStateName(this.gameObject);
	}

	public virtual void OnBecomeBackground()
	{
		this.isForeground = false;
	}

	public virtual void OnHide()
	{
		if (this.gameObject.activeInHierarchy == true) {
			this.gameObject.SetActive(false);
		}
	}

	public virtual void OnShow()
	{
		if (this.gameObject.activeInHierarchy == false) {
			this.gameObject.SetActive(true);
		}
	}

	public virtual void OnUpdateDialog()
	{
	}

	void Update()
	{
		// Runs every frame, giving subclasses a per-frame hook.
		OnUpdateDialog();
	}

	public void CallActionDelay(Action action, float delayInSeconds)
	{
		// The coroutine runs on this object, so Unity stops it if the object is deactivated (as
		// OnHide does) or destroyed, and the action never runs.
		StartCoroutine(coroutineCallAction(action, delayInSeconds));
	}

	IEnumerator coroutineCallAction(Action action, float delayInSeconds)
	{
		yield return new WaitForSeconds(delayInSeconds);
		action();
	}

	public IEnumerator ShowDialogUpdateNewVersion()
	{   
        isCallingShowDialogUpdate = true;
		PhoenixDebug.Log("ShowDialogUpdateNewVersion !!!");
        // Waits until a current scene exists before building the dialog.
        while (sceneController.CurrentGameScene == null)
        {
            yield return new WaitForSeconds(0.5f);
        }
		string title = MyLocalizationManager.LoadKey("_FORCED_UPDATE_HEADER");
		string content = string.Format(MyLocalizationManager.LoadKey("_FORCED_UPDATE_BODY"), "\n" + Application.productName);
		string btnText = MyLocalizationManager.LoadKey("_FORCED_UPDATE_BUTTON");
		dialogForceUpdateNewVersion = gameManager.CreateConfirmationDialog(string.Empty, title, content, null);
        // Creation is retried every half second until both a dialog opener and a dialog exist.
        while (gameManager.DIALOG_OPENER == null || dialogForceUpdateNewVersion == null)
        {
            yield return new WaitForSeconds(0.5f);
            dialogForceUpdateNewVersion = gameManager.CreateConfirmationDialog(string.Empty, title, content, null);
        }
        // The forced-update dialog cannot be dismissed with the back button.
        dialogForceUpdateNewVersion.CanBeClosedByPhysicalBackBtn = false;
        dialogForceUpdateNewVersion.txtPositiveButton.text = btnText;
        dialogForceUpdateNewVersion.confirmAction = ForceUpdateNewVerion;
		dialogForceUpdateNewVersion.closeAction = CloseUpdateDialogCallBack;
	}

	/// <summary>
	/// The url argument is ignored; the target comes from PlayerPrefs, and an empty stored value
	/// opens nothing while the flag is still cleared.
	/// </summary>
	void ForceUpdateNewVerion(string url)
	{
		isCallingShowDialogUpdate = false;
		string storeUrl = string.Empty;
		storeUrl = PlayerPrefs.GetString("KEY_URL_NEW_VERSION", storeUrl);
		if (storeUrl != string.Empty) {
            Application.OpenURL(storeUrl);
		}
	}

	void CloseUpdateDialogCallBack(string msg)
    {
		isCallingShowDialogUpdate = false;
	}

    /// <summary>
    /// Same polling pattern as the update prompt; its confirm button starts the native permission
    /// request.
    /// </summary>
    public IEnumerator ShowDialogLocationAccessDeclaration()
    {
		isCallingLocationDeclaration = true;
		PhoenixDebug.Log("PHX", "SHOW DIALOG REQUEST PERMISSION");
		string content = string.Format(MyLocalizationManager.LoadKey("_LOCATION_DECLARATION"), Application.productName);
		string btnText = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_OK");
		dialogLocationDeclaration = gameManager.CreateConfirmationDialog(string.Empty, content, false, ShowNativeRequestLocationDialog);
        while (gameManager.DIALOG_OPENER == null || dialogLocationDeclaration == null)
        {
            yield return new WaitForSeconds(0.5f);
            dialogLocationDeclaration = gameManager.CreateConfirmationDialog(string.Empty, content, false, ShowNativeRequestLocationDialog);
        }
        dialogLocationDeclaration.CanBeClosedByPhysicalBackBtn = false;
        dialogLocationDeclaration.txtPositiveButton.text = btnText;
    }

    public void ShowNativeRequestLocationDialog(string data = "")
    {
        // Subscribing before the request ensures the response is caught; OnPermissionResponded
        // removes the handler, so each request handles one response.
        AndroidPermissionGranter.PermissionRequestCallback += OnPermissionResponded;
        AndroidPermissionGranter.GrantPermission(AndroidPermissionGranter.Permission.ACCESS_COARSE_LOCATION);
    }

	public void OnPermissionResponded(string message)
    {
		AndroidPermissionGranter.PermissionRequestCallback -= OnPermissionResponded;
		PhoenixDebug.Log("PHX", "Location permission result: " + message);
		// Granted and denied both continue to the main menu; only denial leaves the ask flag at 1.
		// Never-ask-again shows settings instructions instead, and an unknown message does nothing
		// further.
		switch (message) {
			case "PERMISSION_GRANTED":
				PlayerPrefs.SetInt("KEY_SHOULD_ASK_FOR_LOCATION_PERMISSION", 0);
                gameManager.SplashScene.ContinueToMainMenu(string.Empty);
				break;
			case "PERMISSION_DENIED":
				PlayerPrefs.SetInt("KEY_SHOULD_ASK_FOR_LOCATION_PERMISSION", 1);
                gameManager.SplashScene.ContinueToMainMenu(string.Empty);
				break;
			case "PERMISSION_DENIED_NEVER_ASK_AGAIN":
                PlayerPrefs.SetInt("KEY_SHOULD_ASK_FOR_LOCATION_PERMISSION", 0); // Never delete this line.
                gameManager.SplashScene.ShowLocationSettingsInstruction();
				break;
			default:
				break;
		}
    }
}
