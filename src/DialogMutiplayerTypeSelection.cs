/*
 * Lets the player pick online or local multiplayer and opens the same multiplayer dialog prefab
 * for both, passing "ONLINE" or "LOCAL" as its data; DialogMultiplayer.OnOpen treats any string
 * other than "ONLINE" as local.
 */
using UnityEngine;

public class DialogMutiplayerTypeSelection : BaseGameDialog {
    #region Public Members
    public BaseGameDialog prefabDialogMultiplayerDorbetor;

    public GameObject OnlineMulButton;
    public GameObject LocalMulButton;
    #endregion
    #region Private Members
    GameObject mCanvas;
#endregion

    // Use this for initialization
    void Start() {

    }

    // Update is called once per frame
    void Update () {
		
	}

    #region Public Methods

    #region OnlineMultiplayerClicked
    /// <summary>
    /// Ignored while the main menu has locked all buttons; after opening the dialog it schedules
    /// lockAllButtons to be cleared after a 0.5 delay.
    /// </summary>
    public void OnOnlineMultiplayerClicked() {
        if (gameManager.MainMenuScene.lockAllButtons)
            return;

        this.GameManager.DIALOG_OPENER.OpenDialog(prefabDialogMultiplayerDorbetor, "ONLINE");

        gameManager.MainMenuScene.CallActionDelay(delegate ()
        {
            gameManager.MainMenuScene.lockAllButtons = false;
        }, 0.5f);
    }

    #endregion

    #region LocalMultiplayerClicked
    public void OnLocalMultiplayerClicked() {
        if (gameManager.MainMenuScene.lockAllButtons)
            return;

        this.GameManager.DIALOG_OPENER.OpenDialog(prefabDialogMultiplayerDorbetor, "LOCAL");

        gameManager.MainMenuScene.CallActionDelay(delegate ()
        {
            gameManager.MainMenuScene.lockAllButtons = false;
        }, 0.5f);
    }

    #endregion
    #endregion
}
