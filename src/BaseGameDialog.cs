using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using DG.Tweening;
using System;
using System.Linq;
using InControl;

/// <summary>
/// Base for pop-up dialogs. The current scene keeps them on a stack, and the dialog forwards its
/// close requests to that stack.
/// </summary>
public abstract class BaseGameDialog : BaseGameScene
{
	[Serializable] public class BaseGameDialogCloseEvent : UnityEvent <string>{}

	[SerializeField]
	protected BaseGameDialogCloseEvent onCloseEvent = new BaseGameDialogCloseEvent();// Note that each child can have one public Unity Event that can be used to handle their own on close event.

    public bool ClosePreviousDialogs;

	public const string BUTTON_ACTION_POSITIVE = "BUTTON_ACTION_POSITIVE"; // Ok/Done/Right?
	public const string BUTTON_ACTION_NEGATIVE = "BUTTON_ACTION_NEGATIVE"; // Cancel/No/Wrong/Close
	public const string BUTTON_ACTION_CLOSE = "BUTTON_ACTION_CLOSE";
	public const string NO_SFX = "NO_SFX";
	public const string CLOSE_PREVIOUS_DIALOGS = "CLOSE_PREVIOUS_DIALOGS";

	private bool canBeClosedIndirectly = true;
	private bool canBeClosedByPhysicalBackBtn = true;

	public bool CanBeClosedByPhysicalBackBtn { get { return canBeClosedByPhysicalBackBtn; } set { canBeClosedByPhysicalBackBtn = value; } }
	public bool CanBeClosedIndirectly { get { return canBeClosedIndirectly; } set { canBeClosedIndirectly = value; } }

    public delegate void OnClosePopDialogAction(GameObject sender);
    public OnClosePopDialogAction onClosePopDialogAction;
    public Action <string> closeAction;

	public override void OnLoaded(string data)
	{
		// Event call-out.
		if (this.onLoadEvent != null)
			this.onLoadEvent.Invoke(data);
	}

	public virtual void OnCloseClicked(params string [] dataArray)
	{
		// Joins the parts with commas, so the flag checks made later with Contains still match any
		// single part.
		this.OnCloseClicked(string.Join(",", dataArray));
	}

	public virtual void OnCloseClicked(string data)
	{
        // This can run before Start has resolved the controller, so it looks one up here as well.
        if (sceneController == null)
        {
            sceneController = FindObjectOfType<SceneController>();
        }
		// Either the field or CLOSE_PREVIOUS_DIALOGS anywhere in the data closes the whole stack.
		// Dialogs that cannot be closed indirectly are kept.
		if (ClosePreviousDialogs || (data != null && data.Contains(CLOSE_PREVIOUS_DIALOGS))) {
            sceneController.CurrentGameScene.CloseAllDialog(this, data);
		} else {
			sceneController.CurrentGameScene.CloseDialog(this, data);
		}
	}

	public virtual void OnDoneClicked(string data = "")
	{
        // The scene closes this only if it is the top dialog. The select sound plays either way.
        sceneController.CurrentGameScene.CloseDialog(this, data);
        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.SELECT);
        }
	}

	/// <summary>
	/// Called by GameScene dialog stack management. Activate dialog from here.
	/// </summary>
	/// <param name="data">Data.</param>
	public virtual void OnOpen(string data)
	{
        // This can run before Start has resolved the controller, so it looks one up here as well.
        if (sceneController == null)
        {
            sceneController = FindObjectOfType<SceneController>();
        }
        Animator anim = GetComponent<Animator>();
        if (anim == null)
        {
            // Without an Animator the dialog scales up to full size. If the prefab starts at a
            // smaller scale, this is what makes it appear.
            this.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack);
        }
        else
        {
            PhoenixDebug.Log("Dialog is using animator");
        }
		// Touch controls are switched off after the dialog is pushed, so input does not reach what
		// lies under it.
		sceneController.CurrentGameScene.AddDialog(this, data);
		TouchManager.ControlsEnabled = false;
		TouchManager.Instance.enableControlsOnTouch = false;
        // NO_SFX can sit anywhere in the data, for example "BUTTON_ACTION_CLOSE,NO_SFX".
        if (data != null && data.Contains(NO_SFX)) {
            return;
        }
        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.OPEN);
        }
	}

	/// <summary>
	/// Called by GameScene dialog stack management. Deactivate dialog from here, and invoke any event needed here,
	/// e.g. for result popup, invoke resultAction.
	/// 
	/// </summary>
	/// <param name="data">
	/// Data.
	/// </param>
	public virtual void OnClose(string data)
	{
		PhoenixDebug.Log(string.Format("DIALOG {0} ON CLOSE", this.gameObject.name));
		// data is used without a null check below, so callers must pass a string, even an empty
		// one.
		if (this.onCloseEvent != null) {
			this.onCloseEvent.Invoke(data);
		}
		// closeAction and the close sound run only when the data carries BUTTON_ACTION_CLOSE.
		// onCloseEvent runs every time.
		if (data.Contains(BUTTON_ACTION_CLOSE)) {
			if (closeAction != null) {
				closeAction(data);
			}
            if (!data.Contains(NO_SFX))
            {
                if (gameManager.SOUND_ENABLE)
                {
                    AudioController.PlaySfx(SFX_ID.CLOSE);
                }
            }
		}
        Animator anim = GetComponent<Animator>();
        if (anim != null)
        {
            // Close plays only from the Open state, so closing again during the close animation
            // does not restart it.
            if (anim.GetCurrentAnimatorStateInfo(0).IsName("Open"))
            {
                anim.Play("Close");
            }
        }
	}

    void Start()
    {
        if (sceneController == null)
        {
            sceneController = FindObjectOfType<SceneController>();
        }
    }
}
