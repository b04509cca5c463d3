using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using InControl;
using MyClasses;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Events;

/// <summary>
/// Responsible for controlling changing scene
/// </summary>
public class SceneController : MonoBehaviour, ISceneController {
    /// <summary>
    /// Data struct to hold information regard Scene status when changing from one to another
    /// </summary>
    protected struct SceneStackItem {
        public string sceneName;
        public string sceneData;

        public SceneStackItem(string sceneName, string data) {
            this.sceneName = sceneName;
            this.sceneData = data;
        }
    }
    
    /// <summary>
    /// Current scene referece, every event sent from this scene will be processed
    /// </summary>
    protected BaseGameScene currentGameScene = null;
    public BaseGameScene CurrentGameScene {
        get { return currentGameScene; }
    }

    /// <summary>
    /// Store total scene from start until now as a stack
    /// </summary>
    protected Stack<SceneStackItem> sceneStack = new Stack<SceneStackItem>();
    public bool IsInGame { get { return currentGameScene.IsGame; } }

    /// <summary>
    /// Data send from old Scene
    /// </summary>
    protected string currentSceneData;
    public Animator animColoFade, animMenuAlpha;
    public AnimationClip fadeColorAnimationClip;
    public AnimationClip fadeAlphaAnimationClip;
    /// <summary>
    /// Audio Controller to control/play sound
    /// </summary>
    public AudioController audioController;

    /// <summary>
    /// Set once sceneLoaded has called the handler.
    /// </summary>
    private bool sceneLoadedHandled;

    /// <summary>
    /// sceneLoaded fires after OnEnable and before Start, so for the first scene it has usually
    /// called the handler already; only when it has not is the handler called by hand. Any other
    /// start scene goes through ChangeScene, so it loads through Transition.
    /// </summary>
    private void Start() {
        if (SceneManager.GetActiveScene().buildIndex == 0) {
            if (!sceneLoadedHandled) {
                OnLevelFinishedLoading(SceneManager.GetActiveScene(), LoadSceneMode.Single);
            }
        }
        else {
			ChangeScene(SceneManager.GetSceneAt(0).name);
        }
    }

    private void OnEnable() {
        SceneManager.sceneLoaded += OnLevelFinishedLoading;
    }

    private void OnDisable() {
        SceneManager.sceneLoaded -= OnLevelFinishedLoading;
    }

	private void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode) {
        sceneLoadedHandled = true;
        try
        {
            StartCoroutine(OnNewSceneLoaded(scene.buildIndex));
        }
        catch (Exception e) {
            PhoenixDebug.LogError(e.ToString());
        }
	}

    /// <summary>
    /// Each scene must contain a BaseGameScene, otherwise OnLoaded below throws. An EventSystem and
    /// an InControlInputModule are created if missing.
    /// </summary>
    IEnumerator OnNewSceneLoaded(int level) {
        // Event system checking
        EventSystem evt = FindObjectOfType<EventSystem>();
        InControlInputModule input = FindObjectOfType<InControlInputModule>();
        GameObject eventSystemObject = null;
        if (evt == null) {
            eventSystemObject = new GameObject("EventSystem");
            evt = eventSystemObject.AddComponent<EventSystem>();
        }
        else {
            eventSystemObject = evt.gameObject;
        }
        if (input == null) {
            input = eventSystemObject.AddComponent<InControlInputModule>();
            input.forceModuleActive = true;
        }
        // Input stays off for one second after the load, so clicks made during the transition do
        // not reach the new scene.
        input.enabled = false;
        yield return new WaitForSeconds(1f);
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects()) {
            // The first root object tagged "Canvas" is activated and supplies the scene. If it has
            // no BaseGameScene, the search below is used instead.
            if (root.CompareTag("Canvas")) {
                root.SetActive(true);
                currentGameScene = root.GetComponent<BaseGameScene>();
                break;
            }
        }
        if (currentGameScene == null) {
            currentGameScene = FindObjectOfType<BaseGameScene>();
        }
        PhoenixDebug.LogFormat("curentGameScene loaded {0}", currentGameScene);
        // currentSceneData was set by Push, Pop or Change before the load began.
        currentGameScene.OnLoaded(currentSceneData);
        currentGameScene.OnBecomeForeground();
        if (input != null)
            input.enabled = true;
    }

    /// <summary>
    /// Get last scene name
    /// </summary>
    /// <returns>Scene name</returns>
    public string GetLastSceneName() {
        // Returns null when the stack is empty.
        if (sceneStack.Count == 0) {
            return null;
        }
        return sceneStack.Peek().sceneName;
    }

    /// <summary>
    /// Pop to last scene and destroy it
    /// </summary>
    public void DestroyLastScene() {
        // Drops the top entry without loading anything, so the next PopScene goes one scene
        // further back.
        if (sceneStack.Count > 0) {
            sceneStack.Pop();
        }
    }

    /// <summary>
    /// Pop to last scene, delete only current object
    /// </summary>
    public void PopScene() {
        if (sceneStack.Count > 0) {
            // Restores the data the earlier scene had when it was left.
            SceneStackItem poppedItem = sceneStack.Pop();
            currentSceneData = poppedItem.sceneData;

            string lastSceneName = poppedItem.sceneName;
            Transition.LoadLevel(lastSceneName, 0.5f, Color.black, audioController);
        }
    }

    /// <summary>
    /// Push new scene to stack
    /// </summary>
    /// <param name="sceneName">Scene to be loaded</param>
    /// <param name="data">Data send to new Scene</param>
    /// <param name="duration">Duration time, also time for trasition effect</param>
    /// <param name="color">Color of Transition effect</param>
    public void PushScene(string sceneName, string data, float duration, Color color) {
        string currentSceneName = SceneManager.GetActiveScene().name;
        // Stores the scene being left together with its data, so a later pop returns to it in the
        // same state.
        SceneStackItem item = new SceneStackItem(currentSceneName, currentSceneData);
        sceneStack.Push(item);
        currentSceneData = data;
        Transition.LoadLevel(sceneName, duration, color, audioController);
    }

    /// <summary>
    /// Push new scene to stack, no Data from old Scene
    /// </summary>
    /// <param name="sceneName"></param>
    public void PushScene(string sceneName) {
        this.PushScene(sceneName, null, 0.5f, Color.black);
    }

    /// <summary>
    /// Push new scene to stack, no Data from old Scene, setting duration
    /// </summary>
    /// <param name="sceneName"></param>
    /// <param name="duration">Duration time, also time for trasition effect</param>
    public void PushScene(string sceneName, float duration) {
        this.PushScene(sceneName, null, duration, Color.black);
    }

    /// <summary>
    /// Push new scene to stack, with Data from old Scene
    /// </summary>
    /// <param name="sceneName">Scene to be loaded</param>
    /// <param name="data">Data send to new Scene</param>
    public void PushScene(string sceneName, string data) {
        this.PushScene(sceneName, data, .5f, Color.black);
    }

    /// <summary>
    /// Change scene without Data, will not add new scene to stack
    /// </summary>
    /// <param name="sceneName">Scene to be loaded</param>
    public void ChangeScene(string sceneName) {
        this.ChangeScene(sceneName, null);
    }

    /// <summary>
    /// Change scene with Data, using infor of old scene send to new Scene
    /// </summary>
    /// <param name="sceneName">Scene to be loaded</param>
    /// <param name="data">Data send to new Scene</param>
    public void ChangeScene(string sceneName, string data) {
        // The stack is left untouched, so a later pop skips this scene and returns to whatever was
        // pushed before.
        currentSceneData = data;
        Transition.LoadLevel(sceneName, .5f, Color.black, audioController);
    }
}
