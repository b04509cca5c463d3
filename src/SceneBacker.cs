using InControl;
using MyClasses;
using UnityEngine;
using Zenject;

/// <summary>
/// Help action back scene easier from a button such as back button
/// </summary>
public class SceneBacker : MonoBehaviour {
    /// <summary>
    /// Scene controler contain method for Scene process
    /// </summary>
    [Inject]
    protected ISceneController sceneController;
    
    /// <summary>
    /// call pop scene when back
    /// </summary>
	public void OnBack() {
        // PopScene does nothing when the stack is empty, so back on the first scene has no effect.
        this.sceneController.PopScene();
    }
}
