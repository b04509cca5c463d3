/// <summary>
/// The scene stack: the scene on screen, and changing, pushing and popping scenes. SceneController
/// on the gameCore object implements it.
/// </summary>
public interface ISceneController
{
    BaseGameScene CurrentGameScene { get; }

    string GetLastSceneName();
    void DestroyLastScene();
    void PopScene();
    void PushScene(string sceneName);
    void PushScene(string sceneName, string data);
    void PushScene(string sceneName, float duration);
    void ChangeScene(string sceneName);
    void ChangeScene(string sceneName, string data);
}
