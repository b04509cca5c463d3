/*
 * Frees memory, then loads the "Game" scene asynchronously with activation held back, logging
 * progress each frame until it reaches 0.9, and only then lets it activate.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class LoadingScene : MonoBehaviour
{
	void Start()
	{
		System.GC.Collect();
		Resources.UnloadUnusedAssets();
		StartCoroutine(LoadLevelWithProgress());
	}

	IEnumerator LoadLevelWithProgress()
	{
		AsyncOperation operation = SceneManager.LoadSceneAsync("Game");
			operation.allowSceneActivation = false;
		while (operation.progress < 0.9f)
        {
			PhoenixDebug.Log("Progress: " + operation.progress);
            yield return null;
        }
		operation.allowSceneActivation = true;
	}
}
