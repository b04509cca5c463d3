/*
 * Runs the scene that decides which consent dialog to show, then moves on to the "ChooseGame"
 * scene once consent exists. Start picks the path: the age gate when online and neither age nor
 * consent is recorded, the legal prompt when the legal reference or the age has changed, and
 * otherwise the scene change when consent was accepted. Each dialog opens from a coroutine that
 * first waits for the scene controller to report a current scene. Update watches for a lost
 * connection while the gate is still needed and swaps the gate for a no-internet dialog whose
 * callback reopens it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;


public class AgeGateScene : BaseGameScene {

    public BaseGameDialog prefabDialogAgeGate;
    public BaseGameDialog prefabDialogGDPRLegalPrompt;
    public BaseGameDialog prefabDialogGDPRMoreInfo;
    DialogAgeGate dialogAgeGate;
    DialogConfirmation dialogNoInternet;

    /// <summary>
    /// gameManager is inherited and may be unset here; a scene search fills it so Start, Update and
    /// the dialog helpers can use it.
    /// </summary>
    void OnEnable(){
		if (gameManager == null) {
			gameManager = (GameManager)FindObjectOfType (typeof(GameManager));
		}
	}

	void Start () {

        // Offline, with nothing updated and no consent, none of these branches runs, and Update
        // shows the no-internet dialog instead.
        if (GameConfigs.AgeChanged == false
            && GameConfigs.ConsentAccepted == false
            && NetworkManager.Instance.IsConnect == true)
        {
			StartCoroutine (DisplayAgeGateDialog ());
		} else if (GameConfigs.LegalReferenceUpdated == true || GameConfigs.AgeChanged == true) {
            
            StartCoroutine(DisplayDialogGDPRLegalPrompt());
        }else if (GameConfigs.ConsentAccepted) {
			string sceneId = string.Empty;
			sceneId = "ChooseGame";
			FindObjectOfType<SceneOpener> ().OpenScene (sceneId);
		}
	}

    /// <summary>
    /// Takes a string so it can be handed to CreateNoInternetDialog as its callback; offline it
    /// returns at once, and an already open gate is closed first so only one exists.
    /// </summary>
    void showAgeGate(string data)
    {
        if (NetworkManager.Instance.IsConnect == false)
        {
            return;
        }
        if (dialogAgeGate != null)
        {
            CloseDialog(dialogAgeGate);
        }

        dialogAgeGate = (DialogAgeGate)gameManager.DIALOG_OPENER.OpenDialog(prefabDialogAgeGate);
        dialogAgeGate.closeAction = OnAgeGateSubmit;
        dialogAgeGate.CanBeClosedByPhysicalBackBtn = false;
        dialogAgeGate.CanBeClosedIndirectly = false;
    }

    IEnumerator DisplayAgeGateDialog()
    {
        // Opening waits, checked every 0.5 s, until the scene controller reports a current scene.
        while (sceneController.CurrentGameScene == null)
        {
            yield return new WaitForSeconds(0.5f);
        }

        showAgeGate(string.Empty);
    }

    IEnumerator DisplayDialogGDPRLegalPrompt()
    {
        while (sceneController.CurrentGameScene == null)
        {
            yield return new WaitForSeconds(0.5f);
        }

        var dialogGDPRLegalPrompt = (DialogGDPRLegalPrompt)gameManager.DIALOG_OPENER.OpenDialog(prefabDialogGDPRLegalPrompt);
       
        dialogGDPRLegalPrompt.CanBeClosedByPhysicalBackBtn = false;
        dialogGDPRLegalPrompt.CanBeClosedIndirectly = false;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.T))
        {
           gameManager.CreateConfirmationDialog("1", "2", "3");
        }
      
        // Once dialogNoInternet holds a dialog, this class never clears it, so the no-internet
        // dialog is created at most once.
        if (GameConfigs.AgeChanged == false
             && GameConfigs.ConsentAccepted == false
             && NetworkManager.Instance.IsConnect == false
            && dialogNoInternet == null)
        {
            if (dialogAgeGate != null)
            {
                CloseDialog(dialogAgeGate);
            }
            dialogNoInternet = gameManager.CreateNoInternetDialog(showAgeGate);
        }
    }
    
    public override void OnBecomeForeground()
    {
        base.OnBecomeForeground();
    }

    public override void OnBecomeBackground()
    {
        base.OnBecomeBackground();
    }

    /// <summary>
    /// Opens the legal prompt without setting its close flags as DisplayDialogGDPRLegalPrompt does.
    /// </summary>
    void OnAgeGateSubmit(string data = "")
    {
        gameManager.DIALOG_OPENER.OpenDialog(prefabDialogGDPRLegalPrompt);
    }
}
