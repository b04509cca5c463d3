/*
 * Instantiates a dialog prefab, hands it the injected scene controller, game manager and audio
 * controller, then calls OnOpen with the stored data string. It returns null, creating nothing,
 * unless the current game scene exists and has finished loading. The two-argument overload
 * overwrites the stored prefab and data, so later parameterless calls reuse them.
 */
using UnityEngine;
using Zenject;
using MyClasses;

public class DialogOpener : MonoBehaviour
{
    [Inject]
    protected ISceneController sceneController;
    [Inject]
    protected GameManager gameManager;
    [Inject]
    protected AudioController audioController;
    public BaseGameDialog dialogPrefab;
    public string dialogData;

    public virtual BaseGameDialog OpenDialog()
    {
        if (sceneController == null)
            return null;
        if (sceneController.CurrentGameScene == null)
            return null;

        if (!sceneController.CurrentGameScene.IsLoaded)
            return null;

        GameObject dialog = Instantiate(dialogPrefab.gameObject);
        dialog.SetActive(true);
        // Scale starts at zero, so the new dialog stays invisible until something scales it up.
        dialog.transform.localScale = Vector3.zero;
        BaseGameDialog baseDialog = dialog.GetComponent<BaseGameDialog>();
        baseDialog.SceneController = sceneController;
        baseDialog.GameManager = gameManager;
        baseDialog.AudioController = audioController;
        baseDialog.OnOpen(dialogData);
        return baseDialog;
    }

    public virtual BaseGameDialog OpenDialog(BaseGameDialog customPrefab, string customData = null)
    {
        dialogPrefab = customPrefab;
        dialogData = customData;
        return this.OpenDialog();
    }
}
