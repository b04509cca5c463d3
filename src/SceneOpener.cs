/*
 * Switches scenes by name through the injected scene controller. OpenScene stores the target, then
 * either raises m_OnClick with itself or goes straight to OnOpenScene, which pushes onto the scene
 * stack or replaces the scene.
 */
using UnityEngine;
using Zenject;

public class SceneOpener : MonoBehaviour
{
    public bool isPush = false;
    [Inject]
    protected ISceneController sceneController;

    private string targetScene;

    [System.Serializable]
    public class SceneOpenerDelegate : UnityEngine.Events.UnityEvent<SceneOpener>
    {
    }

    [SerializeField]
    private SceneOpenerDelegate m_OnClick = new SceneOpenerDelegate();

    public void OpenScene(string targetScene)
    {
        PhoenixDebug.Log("OpenScene " + targetScene);
        this.targetScene = targetScene;
        // Only listeners set in the Inspector are counted; ones added with AddListener at runtime
        // do not stop the direct OnOpenScene call.
        if (m_OnClick.GetPersistentEventCount() > 0)
        {
            m_OnClick.Invoke(this);
        }
        else
        {
            OnOpenScene(isPush);
        }
    }

    public void OnOpenScene(bool isPush)
    {
        if (isPush)
        {
            sceneController.PushScene(targetScene);
        }
        else
        {
            sceneController.ChangeScene(targetScene);
        }
    }
}
